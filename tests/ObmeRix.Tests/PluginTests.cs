/*
 * Tests of the plug-in's host-side parts: a tip reminder's lasting dismissal, the progress
 * dialog's file count, the recent-reports OLE commands, the command line that the analyzer session
 * builds, and loading a report into the report window. They set process-wide state
 * (ProcessingEngine.PluginInstance, RunFromCommandLine, SettingsManager.Instance), so each test
 * saves the old value first and restores it in a finally block. The "Plugin host" collection keeps
 * these tests from running alongside other tests that read the same state. Files a test writes go
 * under a fresh random temp directory, which that test deletes when it ends.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.Analyzer.Integration;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;
using BelraVex.ObmeRix.Reminder;
using BelraVex.ObmeRix.UI.DynamicErrorList;
using CommandLine;
using Moq;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The plug-in's tests set the process-wide host (ProcessingEngine.PluginInstance) and settings
    /// (SettingsManager.Instance), which other tests read: they run alone.
    /// </summary>
    [CollectionDefinition("Plugin host", DisableParallelization = true)]
    public class PluginHostCollection
    {
    }

    /// <summary>
    /// Tests in the "Plugin host" collection. Each one builds the dialog, control, menu or session
    /// it checks by hand, with Moq standing in for the package host where one is needed.
    /// </summary>
    [Collection("Plugin host")]
    public class PluginTests
    {
        [Fact]
        public void ReminderDismissedForGoodStaysDismissedForThatTipOnly()
        {
            // A new Guid in the reference makes each run's tip unseen, so DontShowAgain starts
            // false even after earlier runs dismissed other tips.
            string reference = "Read more about the tip " + Guid.NewGuid() + " here.";
            using (var tip = new Bitmap(8, 8))
            using (var first = new ReminderDialog(tip, reference, "here", "https://127.0.0.1/tip", true))
            {
                Assert.False(first.DontShowAgain);
                // Dismisses this tip for good. The dialogs below show that the dismissal follows
                // the reference text, not the image or the link.
                first.DisableNotification();
            }

            using (var again = new ReminderDialog(null, reference, "here", "https://127.0.0.1/tip", true))
            using (var other = new ReminderDialog(null, reference + " (other)"))
            {
                // Same reference text with no image: dismissed. A reference with any suffix is a
                // different tip and still shows.
                Assert.True(again.DontShowAgain);
                Assert.False(other.DontShowAgain);
            }
        }

        /// <summary>
        /// The progress dialog's count as the analysis updates it: a count past the old total,
        /// with a larger new total, is shown as both.
        /// </summary>
        [Fact]
        public void ProgressDialogTakesACountPastItsOldTotal()
        {
            // The dialog's theming calls the host, so the mock returns an empty colour table and
            // hands every bitmap back unchanged.
            var host = new Mock<IObmeRixPlugin>();
            bool colorsFound;
            host.Setup(h => h.GetControlColors(out colorsFound)).Returns(new Hashtable());
            host.Setup(h => h.ApplyColorTheme(It.IsAny<Bitmap>(), It.IsAny<EVBENORColorIndexes>())).Returns((Bitmap b, EVBENORColorIndexes i) => b);
            // Saved so the finally block can put back whatever host other tests had set.
            IObmeRixPlugin before = ProcessingEngine.PluginInstance;
            ProcessingEngine.PluginInstance = host.Object;
            try
            {
                // The report window, which the dialog joins, as the tool window pane makes it.
                using (new DynamicErrorListControl())
                using (var dialog = new BelraVex.ObmeRix.UI.ExecutionDlg(new ManualResetEvent(false), null))
                {
                    // Sets the old total to 10 files.
                    dialog.SetInitialCount(10, 0, 0);
                    // A count of 20 is past the old total of 10. With the new maximum of 30, the
                    // label reads "20/30" and not a count capped at 10.
                    dialog.SetProgressBarValueAndMaximumAndUpdateFilesCountAndTimesLabels(false, 20, 30);
                    Assert.Equal("20/30", dialog.Controls.Find("label_files_c", true).Single().Text);
                }
            }
            finally
            {
                // When no host was set before, the mock is left in place instead of null.
                ProcessingEngine.PluginInstance = before ?? host.Object;
            }
        }

        /// <summary>
        /// The recent-reports list as the package builds it (PerformInitialize): each report is an OLE
        /// command of its own from id 8192 on, beside the hidden anchor command; clicking one hands
        /// its report to the package's handler, which opens it.
        /// </summary>
        [Fact]
        public void RecentReportCommandsFollowTheListAsItChanges()
        {
            // The list is stored in a temp directory of its own, deleted in finally, so no real
            // recent-reports file is read or written.
            string storage = Path.Combine(Path.GetTempPath(), "plugin-mru-" + Path.GetRandomFileName(), "RecentLogsVS.mru");
            var service = new Microsoft.VisualStudio.Shell.OleMenuCommandService(new System.ComponentModel.Design.ServiceContainer());
            // The hidden anchor command that the root item hangs the numbered report commands
            // beside.
            var anchor = new Microsoft.VisualStudio.Shell.OleMenuCommand(null, new System.ComponentModel.Design.CommandID(GuidList.guidObmeRixCmdSet, 4357)) { Visible = false };
            service.AddCommand(anchor);
            // Report commands get ids from 8192 upward, one per list position.
            var factory = new BelraVex.ObmeRix.Mru.OleMruMenuItemFactory(service, 8192);
            string opened = null;
            // At most 10 entries. The click handler records the file it is handed, which is how
            // the test sees which report a command opens.
            var recent = new BelraVex.ObmeRix.Mru.MruStripMenu(new BelraVex.ObmeRix.Mru.OleMruRootItem(anchor, service, factory),
                (number, file) => opened = file, new FileInfo(storage), 10, factory);
            Func<int, Microsoft.VisualStudio.Shell.OleMenuCommand> command =
                id => (Microsoft.VisualStudio.Shell.OleMenuCommand)service.FindCommand(new System.ComponentModel.Design.CommandID(GuidList.guidObmeRixCmdSet, id));
            string a = Path.GetFullPath("/reports/a.plog"), b = Path.GetFullPath("/reports/b.plog"), c = Path.GetFullPath("/reports/c.json");
            try
            {
                // After these four adds the list is a, c, b: adding a again moves it back to the
                // front instead of listing it twice.
                recent.AddFile(a);
                recent.AddFile(b);
                recent.AddFile(c);
                recent.AddFile(a);

                // The command text is the 1-based position, a space, then the path.
                Assert.Equal("1 " + a, command(8192).Text);
                // The second command, 8193, holds c, the second entry.
                command(8193).Invoke();
                Assert.Equal(c, opened);

                // A report that is gone is dropped (MruItemClickedEventHandler): the others move up
                // and the last command is hidden.
                recent.RemoveFile(1);
                // Removing index 1 (c) leaves a, b, so 8193 now opens b and shows position 2.
                command(8193).Invoke();
                Assert.Equal(b, opened);
                Assert.Equal("2 " + b, command(8193).Text);
                // Only two entries remain, so the third command, 8194, is hidden.
                Assert.False(command(8194).Visible);

                // Kept at shutdown, listed again at the next start.
                recent.SaveToFileStorage();
                // A second menu over the same anchor and storage file, as the package builds it at
                // the next start.
                var next = new BelraVex.ObmeRix.Mru.MruStripMenu(new BelraVex.ObmeRix.Mru.OleMruRootItem(anchor, service, factory),
                    (number, file) => opened = file, new FileInfo(storage), 10, factory);
                next.LoadFromFileStorage();
                // The saved order a, b comes back unchanged.
                Assert.Equal(new[] { a, b }, next.RootMenuItem.Select(item => item.Filename));
            }
            finally
            {
                // Checked first because the directory only exists if SaveToFileStorage got that
                // far.
                if (Directory.Exists(Path.GetDirectoryName(storage)))
                    Directory.Delete(Path.GetDirectoryName(storage), true);
            }
        }

        /// <summary>
        /// The analyze commands end in RemoteAnalyzerServiceSession.Execute, which starts the analyzer
        /// command line with the arguments PrepareAnalyzerProcess writes: they are parsed here by the
        /// command line's own arguments class, as strictly as its runner parses them.
        /// </summary>
        [Fact]
        public void AnalyzerSessionStartsTheCommandLineWithArgumentsItAccepts()
        {
            // The space in the directory name, and in "My App.sln", makes the arguments need
            // quoting, which the parse below then checks.
            string dir = Path.Combine(Path.GetTempPath(), "plugin session " + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string solution = Path.Combine(dir, "My App.sln");
            // Contents do not matter: the session only passes a solution file that exists.
            File.WriteAllText(solution, string.Empty);
            try
            {
                StartInfo start = Prepare("3f2a-pipe", "x64", "Release", solution, intermodular: true, modifiedFiles: true);
                // The process started is the analyzer command line, found by its file name alone.
                Assert.Equal(EnvironmentUtilsSpecific.EVBENORStudioCmdName, Path.GetFileName(start.FileName));
                AnalyzerArguments parsed = ParseAsTheCommandLine(start.Arguments);
                Assert.Equal("3f2a-pipe", parsed.PipeName);
                Assert.Equal(SettingsManager.Instance.FileName, parsed.SettingsPath);
                Assert.Equal("x64", parsed.Platform);
                Assert.Equal("Release", parsed.Configuration);
                Assert.Equal(solution, parsed.FilePath);
                Assert.True(parsed.IntermodularAnalysisCpp);
                Assert.True(parsed.AnalyzeModifiedFiles);

                // A solution that is not on disk is not passed as the target, nor are empty values.
                parsed = ParseAsTheCommandLine(Prepare("p", "", null, Path.Combine(dir, "gone.sln"), false, false).Arguments);
                // The second call passes an empty platform, a null configuration and a missing
                // solution. None of them appears in the arguments, so each parses as null.
                Assert.Null(parsed.FilePath);
                Assert.Null(parsed.Platform);
                Assert.Null(parsed.Configuration);
                Assert.False(parsed.IntermodularAnalysisCpp);
                Assert.False(parsed.AnalyzeModifiedFiles);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Holds the two start values copied out before the Process is disposed.
        /// </summary>
        private sealed class StartInfo
        {
            public string FileName, Arguments;
        }

        /// <summary>
        /// Calls the private PrepareAnalyzerProcess by reflection, with the arguments in its
        /// parameter order, and returns only the file name and argument string.
        /// </summary>
        private static StartInfo Prepare(string pipe, string platform, string configuration, string solution, bool intermodular, bool modifiedFiles)
        {
            using (var session = new RemoteAnalyzerServiceSession())
            using (var process = (Process)typeof(RemoteAnalyzerServiceSession)
                .GetMethod("PrepareAnalyzerProcess", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(session, new object[] { pipe, platform, configuration, solution, intermodular, modifiedFiles }))
            {
                return new StartInfo { FileName = process.StartInfo.FileName, Arguments = process.StartInfo.Arguments };
            }
        }

        /// <summary>
        /// Splits the way a process would receive the string: "My App.sln" stays one argument, and
        /// a backslash inside quotes keeps only the character after it.
        /// </summary>
        private static AnalyzerArguments ParseAsTheCommandLine(string arguments)
        {
            // Split as the process receives it: quoted values are one argument each.
            string[] args = Regex.Matches(arguments, @"""((?:\\.|[^\\""])*)""|(\S+)")
                .Cast<System.Text.RegularExpressions.Match>()
                .Select(m => m.Groups[1].Success ? Regex.Replace(m.Groups[1].Value, @"\\(.)", "$1") : m.Groups[2].Value)
                .ToArray();
            var parsed = new AnalyzerArguments();
            // No help output, no automatic version, and unknown arguments are errors. So any
            // argument the session writes that AnalyzerArguments does not declare makes the parse
            // fail.
            using (var parser = new Parser(settings => { settings.HelpWriter = null; settings.IgnoreUnknownArguments = false; settings.AutoVersion = false; }))
            {
                // The factory hands the parser this instance, so parsed holds the values once
                // parsing succeeds.
                var result = parser.ParseArguments(() => parsed, args);
                Assert.Equal(ParserResultType.Parsed, result.Tag);
            }
            return parsed;
        }

        /// <summary>
        /// The Open Report command (ObmeRix.LoadLog) hands the chosen file to ProcessingEngine.LoadLog,
        /// which reads it into the report window's model on a thread of its own. The host here stands
        /// in for the package (Visual Studio is not here): no solution is open, so the report's
        /// solution is handed to the IDE to open.
        /// </summary>
        [Fact]
        public void OpenReportCommandListsTheReportAndOpensItsSolution()
        {
            string dir = Path.Combine(Path.GetTempPath(), "plugin-report-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string solution = Path.Combine(dir, "app.sln");
            string source = Path.Combine(dir, "main.cpp");
            string report = Path.Combine(dir, "report.plog");
            File.WriteAllText(solution, string.Empty);
            // Two warnings with different codes and levels, which the report window must list
            // after loading.
            WriteReport(report, solution,
                new ErrorInfo("Identical sub-expressions.", source, "App") { ErrorCode = "V501", LineNumber = 10, Level = 1 },
                new ErrorInfo("Expression is always true.", source, "App") { ErrorCode = "V547", LineNumber = 20, Level = 2 });

            // The same mock host as in the progress test. OpenProjectInIDE is verified at the end
            // of the test.
            var host = new Mock<IObmeRixPlugin>();
            bool colorsFound;
            host.Setup(h => h.GetControlColors(out colorsFound)).Returns(new Hashtable());
            host.Setup(h => h.ApplyColorTheme(It.IsAny<Bitmap>(), It.IsAny<EVBENORColorIndexes>())).Returns((Bitmap b, EVBENORColorIndexes i) => b);
            IObmeRixPlugin before = ProcessingEngine.PluginInstance;
            // Saved with the host so both can be restored in finally.
            bool wasCommandLine = ProcessingEngine.Instance.RunFromCommandLine;
            ProcessingEngine.PluginInstance = host.Object;
            // Messages go to the log, not to modal boxes.
            ProcessingEngine.Instance.RunFromCommandLine = true;

            // Set on the UI thread and read only after Join, so the asserts run on the test
            // thread.
            Exception error = null;
            string[] listed = null;
            try
            {
                // WinForms needs a thread with a message loop for the form, the control and the
                // timer. This thread runs the whole load.
                var ui = new Thread(() =>
                {
                    try
                    {
                        using (var form = new System.Windows.Forms.Form())
                        {
                            // What the tool window pane (DynamicWindowPane.CreateControl) makes.
                            var control = new DynamicErrorListControl();
                            form.Controls.Add(control);
                            Thread loader = null;
                            // Records the thread that raises LogLoaded. The poll takes that
                            // thread's end as the end of the load.
                            control.LogLoaded += (s, e) => loader = Thread.CurrentThread;
                            var poll = new System.Windows.Forms.Timer { Interval = 100 };
                            var started = DateTime.Now;
                            // Every 100 ms on the UI thread. It stops on a finished load, or after
                            // one minute with a TimeoutException.
                            poll.Tick += (s, e) =>
                            {
                                if (loader != null && !loader.IsAlive)
                                {
                                    poll.Stop();
                                    // Sorted so the comparison does not depend on the order the
                                    // model keeps.
                                    listed = control.Plog.GetMessages(false).Select(m => m.ErrorCode).OrderBy(c => c).ToArray();
                                    form.Close();
                                }
                                else if (DateTime.Now - started > TimeSpan.FromMinutes(1))
                                {
                                    poll.Stop();
                                    error = new TimeoutException("the report was not loaded");
                                    form.Close();
                                }
                            };
                            // The load starts only once the form and its control are shown, as
                            // they would be in the tool window.
                            form.Shown += (s, e) => { ProcessingEngine.Instance.LoadLog(report); poll.Start(); };
                            // Blocks until one of the Tick branches closes the form.
                            System.Windows.Forms.Application.Run(form);
                        }
                    }
                    catch (Exception e)
                    {
                        // Caught here so that a failure on the UI thread surfaces through the
                        // Assert.Null below.
                        error = e;
                    }
                });
                // WinForms forms and timers need a single-threaded apartment.
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                ui.Join();
            }
            finally
            {
                ProcessingEngine.PluginInstance = before ?? host.Object;
                ProcessingEngine.Instance.RunFromCommandLine = wasCommandLine;
                Directory.Delete(dir, true);
            }

            Assert.Null(error);
            Assert.Equal(new[] { "V501", "V547" }, listed);
            // With no solution open, the report's solution path is handed to the IDE to open.
            host.Verify(h => h.OpenProjectInIDE(solution));
        }

        /// <summary>
        /// Writes the report as a DataSet in XML with its schema: a header table holding the
        /// solution path and report version, then the messages table.
        /// </summary>
        private static void WriteReport(string path, string solution, params ErrorInfo[] warnings)
        {
            using (var messages = new DataTable())
            using (var meta = new DataTable())
            using (var dataSet = new DataSet())
            {
                // Gives both tables the report's columns, so the rows below can be filled by
                // column name.
                DataTableUtils.CreateEVBENORDataTable(messages, meta, messages.DefaultView);
                foreach (var warning in warnings)
                    DataTableUtils.AppendErrorInfoToDataTable(messages, warning);
                var metaRow = meta.NewRow();
                metaRow[DataTableUtils.ReportHeaderSolutionPath] = solution;
                metaRow[DataTableUtils.ReportHeaderPlogVersion] = DataTableUtils.CurrentPlogVersion;
                meta.Rows.Add(metaRow);
                dataSet.Tables.Add(meta);
                dataSet.Tables.Add(messages);
                dataSet.WriteXml(path, XmlWriteMode.WriteSchema);
                // Detaches the two tables from the DataSet before the using blocks dispose all
                // three.
                dataSet.Tables.Clear();
            }
        }
    }
}
