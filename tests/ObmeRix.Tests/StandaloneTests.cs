using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Standalone;
using BelraVex.ObmeRix.UI.DynamicErrorList;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The tests that start the viewer's main window. The program has one FormMain at a time, which
    /// StandaloneTool.ParentMDIForm and DynamicErrorListControl.Instance name: these tests run one
    /// after another, apart from the others.
    /// </summary>
    [CollectionDefinition("Standalone main window", DisableParallelization = true)]
    public class StandaloneMainWindowCollection { }

    [Collection("Standalone main window")]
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
            FormMain shown = null;
            int shownWarnings = -1;
            try
            {
                WriteReport(plog,
                    new ErrorInfo("Possible null dereference.", @"C:\src\main.cpp", "App") { ErrorCode = "V522", LineNumber = 12, Level = 1 },
                    new ErrorInfo("Expression is always true.", @"C:\src\util.cpp", "App") { ErrorCode = "V547", LineNumber = 40, Level = 2 });

                RunViewer(plog, form =>
                {
                    shown = form;
                    shownWarnings = DynamicErrorListControl.Instance.VisibleRowsCount;
                });
            }
            finally
            {
                File.Delete(plog);
            }

            Assert.Same(shown, StandaloneTool.ParentMDIForm);
            Assert.Equal(2, shownWarnings);
        }

        /// <summary>
        /// A report listed in File > Recent Files opens in the output window when its entry is
        /// clicked; one that is gone is refused and dropped from the list.
        /// </summary>
        [Fact]
        public void RecentFilesMenuOpensAReportAndDropsOneThatIsGone()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string first = Path.Combine(dir, "first.plog"), second = Path.Combine(dir, "second.plog");
            string gone = Path.Combine(dir, "gone.plog");
            int listed = -1;
            bool goneListed = true;
            List<string> dialogs;
            try
            {
                WriteReport(first, new ErrorInfo("Possible null dereference.", @"C:\src\main.cpp", "App") { ErrorCode = "V522", LineNumber = 12, Level = 1 });
                WriteReport(second,
                    new ErrorInfo("Expression is always true.", @"C:\src\util.cpp", "App") { ErrorCode = "V547", LineNumber = 40, Level = 2 },
                    new ErrorInfo("Identical sub-expressions.", @"C:\src\util.cpp", "App") { ErrorCode = "V501", LineNumber = 44, Level = 1 },
                    new ErrorInfo("Variable assigned to itself.", @"C:\src\util.cpp", "App") { ErrorCode = "V570", LineNumber = 50, Level = 1 });

                dialogs = RunViewer(first, form =>
                {
                    // As earlier runs of the viewer left them.
                    form.RecentFilesMenu.AddFile(second);
                    form.RecentFilesMenu.AddFile(gone);
                    var recent = form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "&File")
                        .DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "Recent &Files");

                    Thread loader = null;
                    DynamicErrorListControl.Instance.LogLoaded += (sender, e) => loader = Thread.CurrentThread;
                    recent.DropDownItems.OfType<BelraVex.ObmeRix.Mru.ToolStripMruMenuItem>().Single(i => i.Filename == Path.GetFullPath(second)).PerformClick();
                    var waited = System.Diagnostics.Stopwatch.StartNew();
                    while ((loader == null || loader.IsAlive) && waited.Elapsed < TimeSpan.FromSeconds(30))
                    {
                        System.Windows.Forms.Application.DoEvents();
                        Thread.Sleep(10);
                    }
                    listed = DynamicErrorListControl.Instance.VisibleRowsCount;

                    recent.DropDownItems.OfType<BelraVex.ObmeRix.Mru.ToolStripMruMenuItem>().Single(i => i.Filename == Path.GetFullPath(gone)).PerformClick();
                    goneListed = recent.DropDownItems.OfType<BelraVex.ObmeRix.Mru.ToolStripMruMenuItem>().Any(i => i.Filename == Path.GetFullPath(gone));
                });
            }
            finally
            {
                Directory.Delete(dir, true);
            }

            Assert.Equal(3, listed);
            Assert.False(goneListed);
            Assert.Equal(new[] { string.Format(BelraVex.ObmeRix.UI.DynamicErrorList.Resources.FIleDoesNotExist, gone) }, dialogs);
        }

        /// <summary>
        /// Starts the viewer as StandaloneMain does with the report on its command line and runs the
        /// steps on the UI thread once the report is loaded and listed, then closes the window. The
        /// message boxes it shows meanwhile are answered No (OK where that is the only button), as a
        /// user would; their texts (or, for other dialogs, their type names) are returned.
        /// </summary>
        internal static List<string> RunViewer(string plog, Action<FormMain> steps)
        {
            Exception error = null;
            var dialogs = new List<string>();
            var ui = new Thread(() =>
            {
                try
                {
                    var form = new FormMain(plog);
                    var answer = new System.Windows.Forms.Timer { Interval = 200 };
                    answer.Tick += (sender, e) =>
                    {
                        // The navigate-to-ID dialog and the file dialogs (Mono's common dialog form) are the steps' own to fill in.
                        foreach (var dialog in System.Windows.Forms.Application.OpenForms.Cast<Form>()
                            .Where(f => f.Modal && !(f is BelraVex.ObmeRix.UI.NavigateToIDWindow) && f.GetType().DeclaringType != typeof(CommonDialog)).ToArray())
                        {
                            // Mono's message box form keeps its text here; other dialogs are named by their type.
                            var text = dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                            dialogs.Add(text?.GetValue(dialog) as string ?? dialog.GetType().Name);
                            dialog.DialogResult = DialogResult.No;
                        }
                    };
                    answer.Start();
                    bool started = false;
                    DynamicErrorListControl.Instance.LogLoaded += (sender, e) =>
                    {
                        // Raised on the loading thread before it refreshes the list: the steps
                        // run once that thread has ended (once: they may load reports too).
                        if (started)
                            return;
                        started = true;
                        var loader = Thread.CurrentThread;
                        ThreadPool.QueueUserWorkItem(state =>
                        {
                            loader.Join();
                            form.BeginInvoke(new Action(() =>
                            {
                                try
                                {
                                    steps(form);
                                }
                                catch (Exception e2)
                                {
                                    error = e2;
                                }
                                form.Close();
                            }));
                        });
                    };
                    var timeout = new System.Windows.Forms.Timer { Interval = 60000 };
                    timeout.Tick += (sender, e) => { error = new TimeoutException("the report was not listed"); form.Close(); };
                    timeout.Start();
                    System.Windows.Forms.Application.Run(form);
                    timeout.Dispose();
                    answer.Dispose();
                }
                catch (Exception e)
                {
                    error = error ?? e;
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            if (!ui.Join(TimeSpan.FromMinutes(2)))
                throw new TimeoutException("the viewer did not close");
            if (error != null)
                throw new Exception("On the UI thread: " + error, error);
            return dialogs;
        }

        /// <summary>A .plog as the analyzer writes it: the metadata (no solution named) and the warnings.</summary>
        internal static void WriteReport(string path, params ErrorInfo[] warnings)
        {
            using (var messages = new DataTable())
            using (var meta = new DataTable())
            using (var dataSet = new DataSet())
            {
                DataTableUtils.CreateEVBENORDataTable(messages, meta, messages.DefaultView);
                foreach (var warning in warnings)
                    DataTableUtils.AppendErrorInfoToDataTable(messages, warning);
                var metaRow = meta.NewRow();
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
