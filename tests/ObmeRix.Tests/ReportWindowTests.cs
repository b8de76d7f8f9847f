using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Standalone;
using BelraVex.ObmeRix.UI.DynamicErrorList;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The report window as the Standalone viewer shows it: FormMain opens a small report, and the
    /// tests act on the control the way a user does (tool-strip buttons, the grid, the context
    /// menu, Save), then check the rows, the source file, the suppress file and the saved report.
    /// </summary>
    public class ReportWindowTests
    {
        [Fact]
        public void LoadedReportListsItsWarnings()
        {
            int rows = 0;
            WithReport((control, grid, src) => rows = control.VisibleRowsCount);
            Assert.Equal(3, rows);
        }

        [Fact]
        public void LevelButtonHidesTheWarningsOfItsLevel()
        {
            int before = 0, after = 0;
            WithReport((control, grid, src) =>
            {
                before = control.VisibleRowsCount;
                control.toolstrip_L2Warnings.PerformClick();
                after = control.VisibleRowsCount;
            });
            Assert.Equal(3, before);
            Assert.Equal(2, after);
        }

        [Fact]
        public void HeaderSortOrdersTheRowsByLine()
        {
            int[] lines = null;
            WithReport((control, grid, src) =>
            {
                int lineColumn = GridColumnIndexes.Line;
                grid.SortRangeRows(new SourceGrid.Range(1, 0, grid.Rows.Count - 1, grid.Columns.Count - 1), lineColumn, false);
                lines = Enumerable.Range(1, grid.Rows.Count - 1)
                    .Select(r => (int)((DataRowView)grid.Rows.IndexToDataSourceRow(r))[(int)ColumnIndex.Line]).ToArray();
            });
            Assert.Equal(new[] { 30, 20, 10 }, lines);
        }

        [Fact]
        public void MarkingAFalseAlarmWritesTheMarkIntoTheSource()
        {
            string[] source = null;
            WithReport((control, grid, src) =>
            {
                SelectWarning(grid, "V501");
                Click(control, "markSelectedErrorsAsFalseAlarmsToolStripMenuItem");
                source = File.ReadAllLines(src);
            });
            Assert.EndsWith("//-V501", source[9]);
        }

        [Fact]
        public void SuppressingAWarningWritesTheSuppressFileAndHidesIt()
        {
            int after = 0;
            string[] suppressFiles = null;
            WithReport((control, grid, src) =>
            {
                SelectWarning(grid, "V547");
                Click(control, "addSelectedMessagesToSuppressionBaseToolStripMenuItem");
                after = control.VisibleRowsCount;
                suppressFiles = Directory.GetFiles(Path.GetDirectoryName(src), "*.suppress.json", SearchOption.AllDirectories);
            });
            Assert.Equal(2, after);
            Assert.NotEmpty(suppressFiles);
            Assert.Contains("V547", File.ReadAllText(suppressFiles[0]));
        }

        [Fact]
        public void SavedReportReadsBackEqual()
        {
            string saved = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".plog");
            try
            {
                bool result = false;
                WithReport((control, grid, src) => result = control.SaveXMLLog(saved));
                Assert.True(result);
                var read = new DataSet();
                read.ReadXml(saved);
                var codes = read.Tables.Cast<DataTable>().SelectMany(t => t.Rows.Cast<DataRow>())
                    .Where(r => r.Table.Columns.Contains("ErrorCode")).Select(r => (string)r["ErrorCode"]).OrderBy(c => c);
                Assert.Equal(new[] { "V501", "V522", "V547" }, codes);
            }
            finally
            {
                File.Delete(saved);
            }
        }

        [Fact]
        public void AReportThatDoesNotExistLeavesTheListAsItWas()
        {
            int after = -1;
            WithReport((control, grid, src) =>
            {
                control.LoadPLog(new object[] { Path.Combine(Path.GetTempPath(), "no-such-report.plog") });
                after = control.VisibleRowsCount;
            });
            Assert.Equal(3, after);
        }

        static void SelectWarning(EVBENORDataGrid grid, string code)
        {
            for (int r = 1; r < grid.Rows.Count; r++)
            {
                if ((string)((DataRowView)grid.Rows.IndexToDataSourceRow(r))[(int)ColumnIndex.ErrorCode] == code)
                {
                    grid.Selection.ResetSelection(false);
                    grid.Selection.FocusRow(r);
                    grid.Selection.SelectRow(r, true);
                    return;
                }
            }
            throw new InvalidOperationException(code + " is not listed");
        }

        static void Click(DynamicErrorListControl control, string menuItemName)
        {
            var item = (ToolStripMenuItem)control.ContextMenuStrip.Items.Find(menuItemName, true).First();
            item.PerformClick();
        }

        /// <summary>
        /// Writes a source file and a report of three warnings on it (levels 1, 2 and 1; lines 10,
        /// 20 and 30), starts the viewer with the report and runs the action on the UI thread once
        /// the report is listed. Messages go to the log (command-line mode), not to dialogs.
        /// </summary>
        static void WithReport(Action<DynamicErrorListControl, EVBENORDataGrid, string> action)
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string src = Path.Combine(dir, "main.cpp");
            string plog = Path.Combine(dir, "report.plog");
            File.WriteAllLines(src, Enumerable.Range(1, 40).Select(i => "int x" + i + " = " + i + ";"));
            WriteReport(plog,
                new ErrorInfo("Identical sub-expressions.", src, "App") { ErrorCode = "V501", LineNumber = 10, Level = 1 },
                new ErrorInfo("Expression is always true.", src, "App") { ErrorCode = "V547", LineNumber = 20, Level = 2 },
                new ErrorInfo("Possible null dereference.", src, "App") { ErrorCode = "V522", LineNumber = 30, Level = 1 });

            Exception error = null;
            try
            {
                var ui = new Thread(() =>
                {
                    FormMain form = null;
                    try
                    {
                        form = new FormMain(plog);
                        ProcessingEngine.Instance.RunFromCommandLine = true;
                        DynamicErrorListControl.Instance.LogLoaded += (sender, e) => form.BeginInvoke(new System.Action(() =>
                        {
                            try
                            {
                                var control = DynamicErrorListControl.Instance;
                                var grid = (EVBENORDataGrid)control.Controls.Find("EVBENORErrorList", true).First();
                                action(control, grid, src);
                            }
                            catch (Exception e2)
                            {
                                error = e2;
                            }
                            form.Close();
                        }));
                        var timeout = new System.Windows.Forms.Timer { Interval = 60000 };
                        timeout.Tick += (sender, e) => { error = new TimeoutException("the report was not listed"); form.Close(); };
                        timeout.Start();
                        System.Windows.Forms.Application.Run(form);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                });
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                ui.Join();
            }
            finally
            {
                Directory.Delete(dir, true);
            }
            Assert.Null(error);
        }

        static void WriteReport(string path, params ErrorInfo[] warnings)
        {
            using (var messages = new DataTable())
            using (var meta = new DataTable())
            using (var dataSet = new DataSet())
            {
                DataTableUtils.CreateEVBENORDataTable(messages, meta, messages.DefaultView);
                foreach (var warning in warnings)
                    DataTableUtils.AppendErrorInfoToDataTable(messages, warning);
                var metaRow = meta.NewRow();
                metaRow[DataTableUtils.ReportHeaderSolutionPath] = "app.sln";
                metaRow[DataTableUtils.ReportHeaderPlogVersion] = DataTableUtils.CurrentPlogVersion;
                meta.Rows.Add(metaRow);
                dataSet.Tables.Add(meta);
                dataSet.Tables.Add(messages);
                dataSet.WriteXml(path, XmlWriteMode.WriteSchema);
                dataSet.Tables.Clear();
            }
        }
    }
}
