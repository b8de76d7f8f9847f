using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Standalone;
using BelraVex.ObmeRix.UI.DynamicErrorList;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The report window as the Standalone viewer shows it: FormMain opens a small report, and the
    /// tests act on the control the way a user does (tool-strip buttons, the quick filter, the grid,
    /// the context menu, Save), then check the rows, the source file, the suppress file and the
    /// saved report.
    /// </summary>
    [Collection("Standalone main window")]
    public class ReportWindowTests
    {
        /// <summary>
        /// The grid lists the report's warnings; a row's message, file and line cells hold their text,
        /// drawn in a colour other than the cell's background; the Help button shows its text.
        /// </summary>
        [Fact]
        public void LoadedReportListsItsWarningsReadably()
        {
            int rows = 0;
            string message = null, file = null, line = null, help = null;
            bool readable = false;
            WithReport((form, control, grid, src) =>
            {
                rows = control.VisibleRowsCount;
                int row = GridRowOf(grid, "V547");
                message = CellText(grid, row, "Message");
                file = CellText(grid, row, "ShortFile");
                line = CellText(grid, row, "Line");
                var cell = grid.Columns.First(c => c.PropertyColumn?.Name == "Message").GetDataCell(row);
                readable = cell.View.ForeColor.ToArgb() != cell.View.BackColor.ToArgb();
                help = ((ToolStrip)control.Controls.Find("EVBENORToolStrip", true).First()).Items.Find("toolStripButton_Help", true).First().Text;
            });
            Assert.Equal(3, rows);
            Assert.Equal("Expression is always true.", message);
            Assert.Equal("main.cpp", file);
            Assert.Equal("20", line);
            Assert.True(readable);
            Assert.Equal("Help", help);
        }

        /// <summary>
        /// The level 2 button hides the level 2 warning; the General analysis button hides the
        /// warnings of that group; a quick-filter text (entered with Return) leaves the warnings
        /// whose message holds it.
        /// </summary>
        [Fact]
        public void LevelGroupAndQuickFiltersLeaveTheMatchingWarnings()
        {
            int afterLevel = 0, afterGroup = -1;
            string[] afterText = null;
            WithReport((form, control, grid, src) =>
            {
                control.toolstrip_L2Warnings.PerformClick();
                afterLevel = control.VisibleRowsCount;
                control.toolstrip_L2Warnings.PerformClick();

                var general = ((ToolStrip)control.Controls.Find("EVBENORToolStrip", true).First()).Items.Find("toolStripButton_Gen", true).First();
                general.PerformClick();
                afterGroup = control.VisibleRowsCount;
                general.PerformClick();

                var filters = (ToolStrip)control.Controls.Find("FiltersToolStrip", true).First();
                var box = (ToolStripTextBox)filters.Items.Find("QF_Messages", true).First();
                box.Text = "null";
                typeof(ToolStripControlHost).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(box, new object[] { new KeyEventArgs(Keys.Return) });
                afterText = Codes(grid);
            });
            Assert.Equal(2, afterLevel);
            Assert.Equal(0, afterGroup);
            Assert.Equal(new[] { "V522" }, afterText);
        }

        /// <summary>Sorting by the Line column orders the rows by line, then back the other way.</summary>
        [Fact]
        public void SortingByTheLineColumnOrdersTheRows()
        {
            int[] ascending = null, descending = null;
            WithReport((form, control, grid, src) =>
            {
                var range = new SourceGrid.Range(1, 0, grid.Rows.Count - 1, grid.Columns.Count - 1);
                grid.SortRangeRows(range, GridColumnIndexes.Line, true);
                ascending = Lines(grid);
                grid.SortRangeRows(range, GridColumnIndexes.Line, false);
                descending = Lines(grid);
            });
            Assert.Equal(new[] { 10, 20, 30 }, ascending);
            Assert.Equal(new[] { 30, 20, 10 }, descending);
        }

        /// <summary>
        /// A double-click on a warning has the viewer (the plug-in interface) open its file in an
        /// editor tab at its line.
        /// </summary>
        [Fact]
        public void DoubleClickOpensTheWarningsFileAtItsLine()
        {
            string opened = null;
            int caretLine = -1;
            WithReport((form, control, grid, src) =>
            {
                SelectWarning(grid, "V547");
                typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 100, 30, 0) });
                var page = form.ActiveDocument as EditorPage;
                opened = page?.Filename;
                caretLine = page?.Editor.CurrentLine ?? -1;
            });
            Assert.NotNull(opened);
            Assert.EndsWith("main.cpp", opened);
            Assert.Equal(19, caretLine);
        }

        /// <summary>
        /// Marking a warning as a false alarm puts the //-V mark at the end of its line; saved, the
        /// source file holds it.
        /// </summary>
        [Fact]
        public void MarkingAFalseAlarmWritesTheMarkIntoTheSource()
        {
            string[] source = null;
            var dialogs = WithReport((form, control, grid, src) =>
            {
                SelectWarning(grid, "V501");
                Click(control, "markSelectedErrorsAsFalseAlarmsToolStripMenuItem");
                // The mark goes into the file's editor tab; File > Save writes it.
                var file = form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "&File");
                file.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "&Save").PerformClick();
                source = File.ReadAllLines(src);
            });
            Assert.EndsWith("//-V501", source[9]);
            Assert.DoesNotContain("//-V", source[19]);
            // The report changed: closing the viewer asks whether to save it.
            Assert.Equal(new[] { BelraVex.ObmeRix.UI.DynamicErrorList.Resources.SaveModifiedLog }, dialogs);
        }

        /// <summary>Mark as important sets the selected warning's star; the same item again clears it.</summary>
        [Fact]
        public void MarkAsImportantTogglesTheSelectedWarningsStar()
        {
            bool marked = false, unmarked = true, othersMarked = true;
            WithReport((form, control, grid, src) =>
            {
                SelectWarning(grid, "V547");
                Click(control, "markSelecledMessagesAsImportantToolStripMenuItem");
                marked = Important(grid, "V547");
                othersMarked = Important(grid, "V501") || Important(grid, "V522");
                Click(control, "markSelecledMessagesAsImportantToolStripMenuItem");
                unmarked = Important(grid, "V547");
            });
            Assert.True(marked);
            Assert.False(othersMarked);
            Assert.False(unmarked);
        }

        /// <summary>Copy puts the selected warning on the clipboard: code, message, file and line.</summary>
        [Fact]
        public void CopyPutsTheSelectedWarningOnTheClipboard()
        {
            string copied = null;
            WithReport((form, control, grid, src) =>
            {
                SelectWarning(grid, "V547");
                Click(control, "copyToolStripMenuItem");
                copied = Clipboard.GetText();
            });
            Assert.Equal("V547 Expression is always true. main.cpp 20", copied.TrimEnd());
        }

        /// <summary>
        /// In a report naming no project, suppressing a warning while the viewer knows no suppress
        /// file asks for one (the user types its name in the save dialog and presses Save); the
        /// warning is written into that file and hidden from the list.
        /// </summary>
        [Fact]
        public void SuppressingAWarningAsksForTheSuppressFileWritesItAndHidesIt()
        {
            string[] after = null;
            string suppressed = null;
            var dialogs = WithReport((form, control, grid, src) =>
            {
                // In the temporary folder itself: Mono's file dialog opens in the last folder saved to,
                // and a later one does not close over a folder that is gone.
                string suppressFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".suppress.json");
                var answer = new System.Windows.Forms.Timer { Interval = 50 };
                answer.Tick += (sender, e) =>
                {
                    // Until the dialog is gone: a click before it is shown is not taken.
                    var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && f.GetType().DeclaringType == typeof(CommonDialog));
                    if (dialog == null)
                        return;
                    dialog.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = suppressFile;
                    dialog.Controls.OfType<Button>().Single(b => b.Text == "Save").PerformClick();
                };
                answer.Start();
                try
                {
                    SelectWarning(grid, "V547");
                    Click(control, "addSelectedMessagesToSuppressionBaseToolStripMenuItem");
                }
                finally
                {
                    answer.Dispose();
                    StandaloneTool.instance.SetSuppressFilePath(string.Empty);
                }
                after = Codes(grid);
                suppressed = File.Exists(suppressFile) ? File.ReadAllText(suppressFile) : null;
                File.Delete(suppressFile);
            }, project: "");
            Assert.Equal(new[] { "V501", "V522" }, after.OrderBy(c => c));
            Assert.Contains("V547", suppressed);
            Assert.DoesNotContain("V501", suppressed);
            Assert.Empty(dialogs);
        }

        /// <summary>
        /// Warnings that name a project cannot be suppressed from the viewer: it says so, asks for no
        /// suppress file and lists them all still.
        /// </summary>
        [Fact]
        public void SuppressingAWarningOfAProjectIsRefused()
        {
            string[] after = null;
            var dialogs = WithReport((form, control, grid, src) =>
            {
                SelectWarning(grid, "V547");
                Click(control, "addSelectedMessagesToSuppressionBaseToolStripMenuItem");
                after = Codes(grid);
            });
            Assert.Equal(new[] { "V501", "V522", "V547" }, after.OrderBy(c => c));
            Assert.Equal(new[] { BelraVex.ObmeRix.Standalone.ResourcesIndependent.CannotSuppress }, dialogs);
        }

        /// <summary>
        /// A suppressed warning, shown again with Show Suppressed Messages and removed from the
        /// suppress file, is taken out of that file and stays listed once the suppressed ones are
        /// hidden again.
        /// </summary>
        [Fact]
        public void UnsuppressingAWarningRemovesItFromTheSuppressFile()
        {
            string[] shown = null, after = null;
            string suppressed = null;
            var dialogs = WithReport((form, control, grid, src) =>
            {
                string suppressFile = Path.Combine(Path.GetDirectoryName(src), "App.suppress.json");
                StandaloneTool.instance.SetSuppressFilePath(suppressFile);
                try
                {
                    SelectWarning(grid, "V547");
                    Click(control, "addSelectedMessagesToSuppressionBaseToolStripMenuItem");
                    var showSuppressed = ((ToolStrip)control.Controls.Find("AdditionalActionsToolStrip", true).First())
                        .Items.Find("toolStripButtonShowRetiredMessages", true).First();
                    showSuppressed.PerformClick();
                    shown = Codes(grid);
                    SelectWarning(grid, "V547");
                    Click(control, "removeFromRetiredMessagesToolStripMenuItem");
                    showSuppressed.PerformClick();
                }
                finally
                {
                    StandaloneTool.instance.SetSuppressFilePath(string.Empty);
                }
                after = Codes(grid);
                suppressed = File.ReadAllText(suppressFile);
            }, project: "");
            Assert.Contains("V547", shown);
            Assert.Equal(new[] { "V501", "V522", "V547" }, after.OrderBy(c => c));
            Assert.DoesNotContain("V547", suppressed);
            Assert.Empty(dialogs);
        }

        /// <summary>
        /// The report saved as a .plog or a .json holds the same warnings: opened again in the
        /// viewer, it lists them as before.
        /// </summary>
        [Theory]
        [InlineData(".plog")]
        [InlineData(".json")]
        public void SavedReportReadsBackEqual(string extension)
        {
            string saved = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
            try
            {
                bool result = false;
                string[] before = null, after = null;
                WithReport((form, control, grid, src) =>
                {
                    before = Warnings(grid);
                    result = control.SaveXMLLog(saved);
                    control.LoadPLog(new object[] { saved });
                    after = Warnings(grid);
                });
                Assert.True(result);
                Assert.Equal(new[]
                {
                    "V501 10 Identical sub-expressions.",
                    "V522 30 Possible null dereference.",
                    "V547 20 Expression is always true."
                }, before);
                Assert.Equal(before, after);
            }
            finally
            {
                File.Delete(saved);
            }
        }

        /// <summary>
        /// Next and previous message walk the list, each opening the selected warning's file at its
        /// line.
        /// </summary>
        [Fact]
        public void NextAndPreviousMessageSelectAndOpenTheWarnings()
        {
            var selected = new System.Collections.Generic.List<string>();
            int caretLine = -1;
            WithReport((form, control, grid, src) =>
            {
                var strip = (ToolStrip)control.Controls.Find("EVBENORToolStrip", true).First();
                var next = strip.Items.Find("toolStripButton_NextMsg", true).First();
                var previous = strip.Items.Find("toolStripButton_PrevMsg", true).First();
                foreach (var button in new[] { next, next, previous })
                {
                    button.PerformClick();
                    var row = (DataRowView)grid.SelectedDataRows.Single();
                    selected.Add((string)row[(int)ColumnIndex.ErrorCode]);
                }
                caretLine = (form.ActiveDocument as EditorPage)?.Editor.CurrentLine ?? -1;
            });
            Assert.Equal(new[] { "V501", "V547", "V501" }, selected);
            Assert.Equal(9, caretLine);
        }

        /// <summary>
        /// Navigate to ID asks for a warning's ID and selects that warning; an ID no warning has is
        /// refused with a message.
        /// </summary>
        [Fact]
        public void NavigateToIDSelectsTheWarningOfThatID()
        {
            string selected = null;
            var dialogs = WithReport((form, control, grid, src) =>
            {
                int id = (int)((DataRowView)grid.Rows.IndexToDataSourceRow(GridRowOf(grid, "V522")))[(int)ColumnIndex.Order];
                foreach (int asked in new[] { id, 1000 })
                {
                    // As a user types the ID into the dialog and presses OK.
                    var answer = new System.Windows.Forms.Timer { Interval = 50 };
                    answer.Tick += (sender, e) =>
                    {
                        var dialog = Application.OpenForms.OfType<BelraVex.ObmeRix.UI.NavigateToIDWindow>().FirstOrDefault();
                        if (dialog == null)
                            return;
                        answer.Stop();
                        dialog.Controls.Find("textBox_ID", true).First().Text = asked.ToString();
                        ((Button)dialog.Controls.Find("button_ok", true).First()).PerformClick();
                    };
                    answer.Start();
                    Click(control, "navigateToIDToolStripMenuItem");
                    answer.Dispose();
                    if (asked == id)
                        selected = (string)((DataRowView)grid.SelectedDataRows.Single())[(int)ColumnIndex.ErrorCode];
                }
            });
            Assert.Equal("V522", selected);
            Assert.Equal(new[] { string.Format(BelraVex.ObmeRix.UI.DynamicErrorList.Resources.IDNotFound, 1000) }, dialogs);
        }

        /// <summary>
        /// A report file that does not exist is refused with a message, and the list stays as it was.
        /// </summary>
        [Fact]
        public void AReportThatDoesNotExistIsRefusedAndTheListStaysAsItWas()
        {
            int after = -1;
            var dialogs = WithReport((form, control, grid, src) =>
            {
                control.LoadPLog(new object[] { Path.Combine(Path.GetTempPath(), "no-such-report.plog") });
                after = control.VisibleRowsCount;
            });
            Assert.Equal(3, after);
            Assert.Equal(new[] { string.Format(BelraVex.ObmeRix.UI.DynamicErrorList.Resources.FIleDoesNotExist, Path.Combine(Path.GetTempPath(), "no-such-report.plog")) }, dialogs);
        }

        /// <summary>
        /// Best warnings shows every level; after a refresh while it is on, leaving it brings back
        /// the level buttons as the user had set them.
        /// </summary>
        [Fact]
        public void LeavingBestWarningsBringsBackTheUsersLevelButtons()
        {
            bool inMode = false, after = true;
            WithReport((form, control, grid, src) =>
            {
                var best = ((ToolStrip)control.Controls.Find("EVBENORToolStrip", true).First()).Items.Find("toolStripButtonShowBestWarnings", true).First();
                var level2 = control.toolstrip_L2Warnings;
                string uncheckedButtons = BelraVex.ObmeRix.SettingsManager.Instance.Settings.UncheckedButtons;
                if (level2.Checked)
                    level2.PerformClick();
                best.PerformClick();
                control.RefreshErrorList();
                inMode = level2.Checked;
                best.PerformClick();
                after = level2.Checked;
                // The viewer keeps the buttons' states in its settings: they are put back.
                level2.Checked = true;
                BelraVex.ObmeRix.SettingsManager.Instance.Settings.UncheckedButtons = uncheckedButtons;
                BelraVex.ObmeRix.SettingsManager.Instance.Save();
            });
            Assert.True(inMode);
            Assert.False(after);
        }

        static int GridRowOf(EVBENORDataGrid grid, string code)
        {
            for (int r = 1; r < grid.Rows.Count; r++)
                if ((string)((DataRowView)grid.Rows.IndexToDataSourceRow(r))[(int)ColumnIndex.ErrorCode] == code)
                    return r;
            throw new InvalidOperationException(code + " is not listed");
        }

        static string CellText(EVBENORDataGrid grid, int row, string property)
        {
            int column = grid.Columns.First(c => c.PropertyColumn?.Name == property).Index;
            var cell = grid.Columns[column].GetDataCell(row);
            return new SourceGrid.CellContext(grid, new SourceGrid.Position(row, column), cell).DisplayText;
        }

        static bool Important(EVBENORDataGrid grid, string code) =>
            (bool)((DataRowView)grid.Rows.IndexToDataSourceRow(GridRowOf(grid, code)))[(int)ColumnIndex.FavIcon];

        static string[] Codes(EVBENORDataGrid grid) => Enumerable.Range(1, grid.Rows.Count - 1)
            .Select(r => (string)((DataRowView)grid.Rows.IndexToDataSourceRow(r))[(int)ColumnIndex.ErrorCode]).ToArray();

        static string[] Warnings(EVBENORDataGrid grid) => Enumerable.Range(1, grid.Rows.Count - 1)
            .Select(r => (DataRowView)grid.Rows.IndexToDataSourceRow(r))
            .Select(w => w[(int)ColumnIndex.ErrorCode] + " " + w[(int)ColumnIndex.Line] + " " + w[(int)ColumnIndex.Message])
            .OrderBy(w => w).ToArray();

        static int[] Lines(EVBENORDataGrid grid) => Enumerable.Range(1, grid.Rows.Count - 1)
            .Select(r => (int)((DataRowView)grid.Rows.IndexToDataSourceRow(r))[(int)ColumnIndex.Line]).ToArray();

        static void SelectWarning(EVBENORDataGrid grid, string code)
        {
            int r = GridRowOf(grid, code);
            grid.Selection.ResetSelection(false);
            grid.Selection.FocusRow(r);
            grid.Selection.SelectRow(r, true);
        }

        static void Click(DynamicErrorListControl control, string menuItemName)
        {
            var item = (ToolStripMenuItem)control.ContextMenuStrip.Items.Find(menuItemName, true).First();
            item.PerformClick();
        }

        /// <summary>A warning with its ID, position and the hashes of its line and the lines around it, as the analyzer writes it.</summary>
        static ErrorInfo Warning(int id, string code, string message, string file, int line, uint level, string project)
        {
            string[] source = File.ReadAllLines(file);
            var warning = new ErrorInfo(message, file, project)
            {
                DefaultOrder = id, ErrorCode = code, LineNumber = line, Level = level, AnalyzerType = EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.General,
                CodePrev = ErrorInfo.GetHashCodeEVBENOR(source[line - 2]),
                CodeCurrent = ErrorInfo.GetHashCodeEVBENOR(source[line - 1]),
                CodeNext = ErrorInfo.GetHashCodeEVBENOR(source[line])
            };
            warning.Positions.Add(new SourceFilePosition(file, line));
            return warning;
        }

        /// <summary>
        /// Writes a source file and a report of three warnings on it (levels 1, 2 and 1; lines 10,
        /// 20 and 30; of the project given), starts the viewer with the report and runs the action on
        /// the UI thread once the report is listed.
        /// </summary>
        internal static List<string> WithReport(Action<FormMain, DynamicErrorListControl, EVBENORDataGrid, string> action, string project = "App")
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string src = Path.Combine(dir, "main.cpp");
            string plog = Path.Combine(dir, "report.plog");
            File.WriteAllLines(src, Enumerable.Range(1, 40).Select(i => "int x" + i + " = " + i + ";"));
            StandaloneTests.WriteReport(plog,
                Warning(1, "V501", "Identical sub-expressions.", src, 10, 1, project),
                Warning(2, "V547", "Expression is always true.", src, 20, 2, project),
                Warning(3, "V522", "Possible null dereference.", src, 30, 1, project));
            try
            {
                return StandaloneTests.RunViewer(plog, form =>
                {
                    var control = DynamicErrorListControl.Instance;
                    var grid = (EVBENORDataGrid)control.Controls.Find("EVBENORErrorList", true).First();
                    action(form, control, grid, src);
                });
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
