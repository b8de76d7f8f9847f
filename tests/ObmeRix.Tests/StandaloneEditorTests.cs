using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Action = System.Action;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.Standalone;
using BelraVex.ObmeRix.UI.DynamicErrorList;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The Standalone's editor and options, through the main window as the program runs them: a file
    /// opened at a warning's line, the Edit menu's find, go to line and zoom, the found place of a
    /// search result and the navigation history, find references over the .dpn beside a report, and
    /// the options dialog writing Settings.xml.
    /// </summary>
    [Collection("Standalone main window")]
    public class StandaloneEditorTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "saeditor" + Guid.NewGuid().ToString("N"));

        public StandaloneEditorTests()
        {
            Directory.CreateDirectory(_dir);
            // The viewer is the host, as in the program; the report window's colours are read from it
            // again (another test's host, registered before it, may have given none).
            Assert.Same(StandaloneTool.instance, ProcessingEngine.PluginInstance);
            ColorThemeManager.Manager.RescanColorTheme();
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>Runs the main window on a UI thread, does the steps once it is shown, then closes it.</summary>
        static void WithMainWindow(Action<FormMain> steps)
        {
            Exception error = null;
            var ui = new Thread(() =>
            {
                try
                {
                    var form = new FormMain(null);
                    form.Shown += (sender, e) => form.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            steps(form);
                        }
                        catch (Exception ex)
                        {
                            error = ex;
                        }
                        form.Close();
                    }));
                    System.Windows.Forms.Application.Run(form);
                }
                catch (Exception ex)
                {
                    error = error ?? ex;
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            if (!ui.Join(TimeSpan.FromMinutes(1)))
                throw new TimeoutException("the main window did not finish the steps");
            if (error != null)
                throw new Exception("On the UI thread: " + error, error);
        }

        /// <summary>
        /// As a user answering them with OK: closes each message box the program shows on this UI
        /// thread until disposed.
        /// </summary>
        static IDisposable AnswerMessageBoxes(Action answered)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                foreach (var box in System.Windows.Forms.Application.OpenForms.Cast<Form>()
                    .Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                {
                    box.Close();
                    answered();
                }
            };
            timer.Start();
            return timer;
        }

        static ToolStripMenuItem MenuItem(FormMain form, string menu, string item)
        {
            var top = form.MainMenuStrip.Items.Cast<ToolStripItem>().OfType<ToolStripMenuItem>().Single(i => i.Text == menu);
            return top.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == item);
        }

        string WriteSource()
        {
            string source = Path.Combine(_dir, "main.cpp");
            File.WriteAllText(source, "int main()\n{\n\tint counter = 0;\n\treturn counter;\n}\n");
            return source;
        }

        /// <summary>
        /// A warning's file opens in an editor tab at its line, holding the file's text; it goes to the
        /// recent files and the navigation history.
        /// </summary>
        [Fact]
        public void EditorOpensTheFileAtTheLine()
        {
            string source = WriteSource();
            WithMainWindow(form =>
            {
                Assert.True(StandaloneTool.instance.OpenFileInIDEAndNavigateTo(source, 3, 1));

                var page = Assert.IsType<EditorPage>(form.ActiveDocument);
                Assert.Equal(source, page.Filename);
                Assert.Equal(File.ReadAllText(source), page.Editor.Text);
                Assert.Equal(3, page.Editor.CurrentLine);
                Assert.Equal("\treturn counter;", StandaloneTool.instance.GetCurrentLineText(page.Editor));
                Assert.False(page.Modified);
                Assert.Equal(Path.GetFullPath(source), form.RecentFilesMenu.RootMenuItem.First().Filename);
                Assert.Equal(Tuple.Create(source, 3), form.NavigationHistory.GetCurrent());
            });
        }

        /// <summary>
        /// File → Save writes the editor tab and clears its modified mark; an edit after the save marks
        /// the tab modified again (so closing it asks to save).
        /// </summary>
        [Fact]
        public void AnEditAfterSavingMarksTheTabModifiedAgain()
        {
            string source = WriteSource();
            WithMainWindow(form =>
            {
                StandaloneTool.instance.OpenFileInIDEAndNavigateTo(source, 0, 0);
                var page = (EditorPage)form.ActiveDocument;
                page.Editor.InsertText(0, "// first\n");
                Assert.True(page.Modified);
                MenuItem(form, "&File", "&Save").PerformClick();
                Assert.False(page.Modified);
                Assert.StartsWith("// first\n", File.ReadAllText(source));

                page.Editor.InsertText(0, "// second\n");
                Assert.True(page.Modified);
                MenuItem(form, "&File", "&Save").PerformClick();
                Assert.StartsWith("// second\n// first\n", File.ReadAllText(source));
            });
        }

        /// <summary>
        /// "Close All But This" on the tab of a floating editor closes the other windows of its own
        /// pane only: the docked editor tab, active, stays open.
        /// </summary>
        [Fact]
        public void CloseAllButThisOnAFloatingTabKeepsTheDockedTabs()
        {
            string source = WriteSource(), other = Path.Combine(_dir, "other.cpp");
            File.WriteAllText(other, "int other;\n");
            WithMainWindow(form =>
            {
                StandaloneTool.instance.OpenFileInIDEAndNavigateTo(other, 0, 0);
                var floating = (EditorPage)form.ActiveDocument;
                floating.DockState = WeifenLuo.WinFormsUI.Docking.DockState.Float;
                StandaloneTool.instance.OpenFileInIDEAndNavigateTo(source, 0, 0);
                var docked = (EditorPage)form.ActiveDocument;
                Assert.NotSame(floating, docked);

                floating.TabPageContextMenuStrip.Items[1].PerformClick();
                Assert.False(docked.IsDisposed);
                Assert.NotNull(docked.DockPanel);
                Assert.Same(docked, form.ActiveDocument);
            });
        }

        /// <summary>
        /// The Edit menu on the active editor tab: Find selects the next place of the text, Go To Line
        /// puts the caret on the line asked for, the zoom changes the editor's and the status bar's zoom.
        /// </summary>
        [Fact]
        public void EditMenuFindsGoesToLineAndZooms()
        {
            string source = WriteSource();
            WithMainWindow(form =>
            {
                StandaloneTool.instance.OpenFileInIDEAndNavigateTo(source, 0, 0);
                var page = (EditorPage)form.ActiveDocument;

                MenuItem(form, "&Edit", "&Find...").PerformClick();
                var find = page.Editor.FindReplace.Value.Window;
                Assert.True(find.Visible);
                find.FindWhat = "counter";
                find.FindNext();
                Assert.Equal("counter", page.Editor.SelectedText);
                Assert.Equal(2, page.Editor.CurrentLine);
                find.Hide();

                var goTo = page.Editor.GoTo.Value;
                goTo.Shown += (sender, e) => goTo.BeginInvoke(new Action(() =>
                {
                    goTo.LineNumber = 4;
                    ((Button)goTo.AcceptButton).PerformClick();
                }));
                MenuItem(form, "&Edit", "&Go To Line...").PerformClick();
                Assert.Equal(3, page.Editor.CurrentLine);

                MenuItem(form, "&Edit", "Zoom &In").PerformClick();
                MenuItem(form, "&Edit", "Zoom &In").PerformClick();
                Assert.Equal(2, page.Editor.Zoom);
                Assert.Equal("Zoom +2", form.statusZoom.Text);
                MenuItem(form, "&Edit", "Reset &Zoom").PerformClick();
                Assert.Equal(0, page.Editor.Zoom);
                Assert.Equal("Zoom 0", form.statusZoom.Text);
            });
        }

        /// <summary>
        /// A result of find references selects the symbol found on its line; navigating backward goes
        /// to the line opened before.
        /// </summary>
        [Fact]
        public void SearchResultSelectsTheSymbolAndNavigatesBack()
        {
            string source = WriteSource();
            WithMainWindow(form =>
            {
                StandaloneTool.instance.OpenFileInIDEAndNavigateTo(source, 0, 0);
                var page = (EditorPage)form.ActiveDocument;
                // As the editor's find references shows it once a result comes in. The list raises its
                // events on the context it is made on; Mono's Windows Forms context sends to the first UI
                // thread of the process (another test's, gone), so here the list is made on this thread
                // without one.
                var context = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(null);
                var results = new ResultsListboxWindow("Results: 'counter'");
                SynchronizationContext.SetSynchronizationContext(context);
                results.Results.Add(new FindResult(source, "return counter;", 3, 8, 15, "counter"));
                results.Show(page.DockPanel);
                results.SelectedIndex = 0;
                results.ShowSelected();

                Assert.Equal("counter", page.Editor.SelectedText);
                Assert.Equal(3, page.Editor.CurrentLine);

                form.toolStripMenuItemNavigatePrevious.PerformClick();
                Assert.Equal(0, page.Editor.CurrentLine);
            });
        }

        /// <summary>
        /// The output window loading a report reads the .dpn beside it: find references then lists the
        /// places of a symbol in each file the .dpn names, find definitions its definition.
        /// </summary>
        [Fact]
        public void FindReferencesSearchTheFilesOfTheReportsDependencyFile()
        {
            string main = Path.Combine(_dir, "main.cpp"), header = Path.Combine(_dir, "counter.h");
            File.WriteAllLines(main, new[] { "#include \"counter.h\"", "int main() {", "\treturn counter_value + my_counter_value;", "}" });
            File.WriteAllLines(header, new[] { "struct counter_value_holder;", "#define counter_value 3" });
            string report = Path.Combine(_dir, "report.json");
            File.WriteAllText(report, "{ \"version\": 2, \"warnings\": [ { \"code\": \"V547\", \"level\": 2, \"message\": \"Expression is always true.\", " +
                "\"positions\": [ { \"file\": \"" + main + "\", \"line\": 3 } ] } ] }");
            using (var stream = File.Create(Path.Combine(_dir, "report.dpn")))
                ProtoBuf.Serializer.Serialize(stream, new List<KeyValuePair<long, HashSet<string>>>
                    { new KeyValuePair<long, HashSet<string>>(1, new HashSet<string> { main, header }) });

            WithMainWindow(form => DynamicErrorListControl.Instance.LoadPLog(new object[] { report }));

            var references = new SynchronizedBindingList<FindResult>();
            Assert.True(StandaloneWindowsTests.Search("FindAllReferences", main, "counter_value", references));
            Assert.Equal(new[] { main + "(3): return counter_value + my_counter_value;", header + "(2): #define counter_value 3" },
                references.Select(r => r.DisplayResult).OrderBy(r => r.Contains(".h(")).ToArray());
            Assert.Equal(8, references.Single(r => r.Filename == main).StartingColumn);

            var definitions = new SynchronizedBindingList<FindResult>();
            Assert.True(StandaloneWindowsTests.Search("FindDefinitions", main, "counter_value", definitions));
            Assert.Equal(header, definitions.Single().Filename);
            Assert.Equal(1, definitions.Single().StartingLine);
        }

        /// <summary>
        /// The options dialog's OK writes the changed setting to Settings.xml; the settings read back
        /// from it hold the change.
        /// </summary>
        [Fact]
        public void OptionsDialogSavesASettingThatIsReadBack()
        {
            string[] before = SettingsManager.Instance.Settings.FileMasks;
            try
            {
                int notices = 0;
                WithMainWindow(form =>
                {
                    var answer = AnswerMessageBoxes(() => notices++);
                    var dialog = OptionsDialog.instance;
                    dialog.Shown += (sender, e) => dialog.BeginInvoke(new Action(() =>
                    {
                        dialog.Controls.Find("fileMasks", true).Single().Text = "generated_*.cpp\r\nsrc/";
                        ((Button)dialog.AcceptButton).PerformClick();
                    }));
                    StandaloneTool.instance.OpenDontCheckFilesPage();
                    answer.Dispose();
                    Assert.Equal(DialogResult.OK, dialog.DialogResult);
                });

                // "src/" names only a folder: the dialog drops it with a notice.
                Assert.Equal(1, notices);

                SettingsManager.Instance.Settings.FileMasks = new string[0];
                SettingsManager.Instance.Load("");
                Assert.Equal(new[] { "generated_*.cpp" }, SettingsManager.Instance.Settings.FileMasks);
            }
            finally
            {
                SettingsManager.Instance.Settings.FileMasks = before;
                SettingsManager.Instance.Save("");
            }
        }
    }
}
