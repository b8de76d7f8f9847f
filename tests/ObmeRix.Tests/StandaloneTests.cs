using System;
using System.Data;
using System.IO;
using System.Threading;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Standalone;
using BelraVex.ObmeRix.UI.DynamicErrorList;
using Xunit;

namespace ObmeRix.Tests
{
    public class StandaloneTests
    {
        /// <summary>
        /// The viewer started with a report on its command line: FormMain becomes the main window
        /// the Standalone's classes reach, and the output window lists the report's warnings.
        /// </summary>
        [Fact]
        public void FormMainStartsWithTheReportOfItsCommandLineAndShowsItsWarnings()
        {
            string plog = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".plog");
            FormMain form = null;
            int shownWarnings = -1;
            Exception error = null;
            try
            {
                WriteReport(plog,
                    new ErrorInfo("Possible null dereference.", @"C:\src\main.cpp", "App") { ErrorCode = "V522", LineNumber = 12, Level = 1 },
                    new ErrorInfo("Expression is always true.", @"C:\src\util.cpp", "App") { ErrorCode = "V547", LineNumber = 40, Level = 2 });

                var ui = new Thread(() =>
                {
                    try
                    {
                        form = new FormMain(plog);
                        DynamicErrorListControl.Instance.LogLoaded += (sender, e) => form.BeginInvoke(new Action(() =>
                        {
                            shownWarnings = DynamicErrorListControl.Instance.VisibleRowsCount;
                            form.Close();
                        }));
                        var timeout = new System.Windows.Forms.Timer { Interval = 60000 };
                        timeout.Tick += (sender, e) => form.Close();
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
                File.Delete(plog);
            }

            Assert.Null(error);
            Assert.Same(form, StandaloneTool.ParentMDIForm);
            Assert.Equal(2, shownWarnings);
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
