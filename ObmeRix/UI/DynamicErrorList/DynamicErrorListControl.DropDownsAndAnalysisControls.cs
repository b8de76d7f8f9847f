/*
 * Runs the error grid's tool strip. Quick-filter boxes reject wildcard characters, and pressing
 * Enter in the project box applies that filter. One drop-down lists the analyzed source files of
 * the single selected row, resolved to absolute paths, and opens the one that is clicked. Another
 * drop-down lets the user check which suppress files are shown; their checked states live in a
 * path-to-bool dictionary that is rewritten when the drop-down closes, after which the filters are
 * reapplied and the row selection restored. After a DPI or screen change, the window frame is
 * hidden and shown again, and the next paint re-docks the scroll bars and tool strip. The
 * progress, pause and stop buttons forward to the execution dialog or the processing engine.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;
using BelraVex.PlogConverter;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;
using BelraVex.ObmeRix.Plog;
using BelraVex.ObmeRix.UI.Notification;
using SourceGrid;
using SourceGrid.Cells.Controllers;
using SourceGrid.Selection;
using Image = System.Drawing.Image;
using Control = System.Windows.Forms.Control;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    public partial class DynamicErrorListControl : System.Windows.Forms.UserControl
    {
        #region code to implement multiselect with SHIFT and CTRL keys

        /// <summary>
        /// Only Enter is handled here; every other key falls through to default text box handling.
        /// </summary>
        private void QF_Projects_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Surpress repeated beep Windows.Forms.Control.OnKeyDown
                e.SuppressKeyPress = true;

                // QFilterProjects is passed by ref, so QFilters_Apply can replace the stored
                // project filter value itself.
                QFilters_Apply(sender, ref QFilterProjects);

                // Focus leaves from QFilterTextBox after applying filters
                FiltersToolStrip.Focus();
            }
        }

        /// <summary>
        /// Setting Handled for '*' or '?' keeps the typed character out of the box, so wildcards
        /// cannot be typed into the message filter.
        /// </summary>
        private void QF_Messages_KeyPress(Object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.Equals('*') || e.KeyChar.Equals('?'))
            {
                e.Handled = true;
                return;
            }

        }

        /// <summary>
        /// Same wildcard rejection as the message filter, applied to the code filter box.
        /// </summary>
        private void QF_Codes_KeyPress(Object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.Equals('*') || e.KeyChar.Equals('?'))
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Same wildcard rejection, applied to the CWE filter box.
        /// </summary>
        private void QF_CWE_KeyPress(Object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.Equals('*') || e.KeyChar.Equals('?'))
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Same wildcard rejection, applied to the SAST filter box.
        /// </summary>
        private void QF_SAST_KeyPress(Object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.Equals('*') || e.KeyChar.Equals('?'))
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Same wildcard rejection for the file filter box; with nothing after the if, no return is
        /// needed.
        /// </summary>
        private void QF_Files_KeyPress(Object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.Equals('*') || e.KeyChar.Equals('?'))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same wildcard rejection for the project filter box, which also has the Enter handler
        /// above.
        /// </summary>
        private void QF_Projects_KeyPress(Object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.Equals('*') || e.KeyChar.Equals('?'))
            {
                e.Handled = true;
                return;
            }
        }
        #endregion
        #region FiltersManager Only the RowChanged event should occurred, but not Row Becoming * Invalid like other events like Select (Click) event
        /// <summary>
        /// Array.BinarySearch needs StopKeys sorted in ascending order. A non-negative index means
        /// the pressed key is a stop key, which resets the cyclic navigation history. A key not in
        /// the array gives a negative complement index, so the history is kept.
        /// </summary>
        private void OnRowChangedByKeyDown(Object sender, PreviewKeyDownEventArgs e)
        {
            int keycode = e.KeyValue;
            int stopKeyIndex = Array.BinarySearch(CyclicNavigationHistory.Instance.StopKeys, keycode);

            if (stopKeyIndex >= 0 && stopKeyIndex < CyclicNavigationHistory.Instance.StopKeys.Length)
            {
                CyclicNavigationHistory.Instance.Reset();
            }
        }
        #endregion

        #region Open Analized Source Files menu logic
        /// <summary>
        /// Rebuilds the item list every time the drop-down opens, so it always reflects the current
        /// grid selection.
        /// </summary>
        private void toolStripButtonOpenAnalyzedSourceFiles_DropDownOpening(object sender, EventArgs e)
        {
            var dropDownButton = sender as ToolStripDropDownButton;
            if (dropDownButton == null)
                return;
            OpenAnalyzedSourceFilesFillDropDown(dropDownButton);
        }

        /// <summary>
        /// Acts only when exactly one row is selected. With zero or several rows, or a non-string
        /// value in column 17, the drop-down stays empty because the close handler cleared it.
        /// </summary>
        private void OpenAnalyzedSourceFilesFillDropDown(ToolStripDropDownItem dropDown)
        {
            // A null selection becomes an empty array, so the length test fails instead of
            // throwing.
            var selectedDataRows = (object[])EVBENORErrorList.SelectedDataRows ?? new object[0];

            if (selectedDataRows.Length == 1)
            {
                var selectedRow = (DataRowView)selectedDataRows.First();
                if (selectedRow == null)
                    return;

                // Column 17 is read by fixed position. Reordering the table's columns would make
                // this read a different field.
                var analyzedSrcFilesColumnValue = selectedRow.Row.ItemArray[17]; // Analysed Src Files column

                if (analyzedSrcFilesColumnValue is DBNull || !(analyzedSrcFilesColumnValue is string))
                    return;

                var analyzedSrcFilesColumnString = (string)analyzedSrcFilesColumnValue;

                // All paths transformed to abs.

                dropDown.DropDownItems.Clear();

                var analyzedSrcFileItems = new List<ToolStripMenuItem>();

                ProcessingEngine.PluginInstance.GetProjectGroupDirectory();

                // This root is used to resolve the relative paths stored in the column into
                // absolute ones.
                var activeSourceTreeRoot =  PathUtilsSpecific.GetActiveSourceTreeRoot(
                        ProcessingEngine.PluginInstance.GetProjectGroupFilename(), SettingsManager.Instance.Settings,
                        ProcessingEngine.PluginInstance.IsUseSolutionDirAsSourceTreeRoot());

                // The column holds paths joined by '*'. For example, "src/a.cpp*src/b.h" yields
                // two menu items. An empty string yields one item with an empty name.
                foreach (var analyzedSrcFilePath in analyzedSrcFilesColumnString.Split('*'))
                {
                    // targetPathWithFile Abs
                    var targetPathWithFile = PathUtils.TransformPathToAbsolute(analyzedSrcFilePath, activeSourceTreeRoot) ?? string.Empty;
                    // The item's Text shows only the file name, while its Name holds the full
                    // absolute path that the click handlers open. A null transform result becomes
                    // an empty path.
                    analyzedSrcFileItems.Add(new ToolStripMenuItem(Path.GetFileName(targetPathWithFile), null, null, targetPathWithFile));
                }

                if (analyzedSrcFileItems.Count > 0)
                {
                    dropDown.DropDownItems.AddRange(analyzedSrcFileItems.ToArray());
                }
            }
        }

        /// <summary>
        /// Clearing on close keeps stale items from showing before the next opening repopulates the
        /// list.
        /// </summary>
        private void toolStripButtonOpenAnalyzedSourceFiles_DropDownClosed(object sender, EventArgs e)
        {
            var dropDownButton = sender as ToolStripDropDownButton;
            if (dropDownButton != null)
            {
                dropDownButton.DropDownItems.Clear();
            }
        }

        private void toolStripButtonOpenAnalyzedSourceFiles_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Opens the path stored in the clicked item's Name at position 0, 0.
            ProcessingEngine.Instance.OpenRelativePathAndPerformNavigation(e.ClickedItem.Name, 0, 0);
        }

        /// <summary>
        /// Same action as the tool strip button, for the menu version of the drop-down.
        /// </summary>
        private void openAnalyzedSourceFilesMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            ProcessingEngine.Instance.OpenRelativePathAndPerformNavigation(e.ClickedItem.Name, 0, 0);
        }
        #endregion

        #region Displayed Suppress Files menu logic
        /// <summary>
        /// Toggles the clicked file's check mark. The Closing handler cancels the close, so several
        /// files can be toggled in one opening.
        /// </summary>
        private void toolStripButtonOpenDisplayedSuppressFiles_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            var dropDownButton = sender as ToolStripDropDownButton;
            if (dropDownButton == null)
                return;

            var menuItem = e.ClickedItem as SuppressFileToolStripMenuItem;
            if (menuItem == null)
                return;

            menuItem.Checked = !menuItem.Checked;
        }

        /// <summary>
        /// Fills the list from the cached dictionary, with unknown files checked by default. The
        /// "process all" label prefix is "Deselect" when every file item is checked and "Select"
        /// otherwise.
        /// </summary>
        private void toolStripButtonOpenDisplayedSuppressFiles_DropDownOpening(object sender, EventArgs e)
        {
            var dropDownButton = sender as ToolStripDropDownButton;
            if (dropDownButton == null)
                return;

            ReFillDropDownItemsDisplayedSuppressFiles(dropDownButton.DropDownItems, checkedBackupField: toolStripButtonOpenDisplayedSuppressFiles_ActualItmes, defaultCheckedValue: true, checkedOnItemClick: false, getProcessAllItemTextPrefix: dropDownItems =>
            {
                var allChecked = dropDownItems
                    .OfType<SuppressFileToolStripMenuItem>()
                    .All(item => item.Checked);

                return allChecked ? "Deselect" : "Select";
            }, needCheckOrUnckeckAllItems: true);
        }

        /// <summary>
        /// With an explicit path list, that list is used. Otherwise the cached dictionary keys are
        /// used, limited to files that still exist.
        /// </summary>
        private static void ReFillDropDownItemsDisplayedSuppressFiles(
            ToolStripItemCollection dropDownItems,
            IEnumerable<string> suppressedFilesFromSuppressedMessages = null,
            Dictionary<string, bool> checkedBackupField = null,
            bool defaultCheckedValue = false,
            bool checkedOnItemClick = true,
            Func<ToolStripItemCollection, string> getProcessAllItemTextPrefix = null, bool needCheckOrUnckeckAllItems = false)
        {
            dropDownItems.Clear();

            var items = suppressedFilesFromSuppressedMessages ??
                        checkedBackupField?.Keys?.Where(File.Exists) ?? Enumerable.Empty<string>();

            foreach (var suppressPath in items)
            {
                dropDownItems.Add(new SuppressFileToolStripMenuItem(suppressPath, checkedBackupField, checkedOnItemClick, defaultCheckedValue));
            }

            // Bulk items are added only when there is more than one file. For three files, one of
            // them primary, the order is: process-all, separator, process-all-primary, separator,
            // then the three files. With a single file, only that file is listed.
            if (getProcessAllItemTextPrefix != null && items.Count() > 1)
            {
                dropDownItems.Insert(0, new SuppressFileToolStripMenuItemProcessAllToSuppressFiles(getProcessAllItemTextPrefix, dropDownItems, needCheckOrUnckeckAllItems));
                dropDownItems.Insert(1, new ToolStripSeparator { Size = new Size(500, 6) });

                if (dropDownItems
                    .OfType<SuppressFileToolStripMenuItem>()
                    .Where(e => e.IsPrimarySuppressFile)
                    .Any())
                {
                    dropDownItems.Insert(2, new SuppressFileToolStripMenuItemProcessAllToPrimarySuppressFiles(getProcessAllItemTextPrefix, dropDownItems, needCheckOrUnckeckAllItems));
                    dropDownItems.Insert(3, new ToolStripSeparator { Size = new Size(500, 6) });
                }
            }
        }

        /// <summary>
        /// Adds a path only if it is not cached yet and exists on disk, and marks it checked.
        /// Entries already cached keep their check state.
        /// </summary>
        public void AddSuppressPathsForMessagesFromTableIfExistsToDisplayedSuppressFilesMemoryCache(params string[] suppressPaths)
        {
            foreach (var suppressPath in suppressPaths.Distinct(EnvironmentUtils.OSDependentPathComparer))
            {
                if (!this.toolStripButtonOpenDisplayedSuppressFiles_ActualItmes.ContainsKey(suppressPath) && File.Exists(suppressPath))
                {
                    this.toolStripButtonOpenDisplayedSuppressFiles_ActualItmes.Add(suppressPath, true);
                }
            }
        }

        /// <summary>
        /// Drops a cached path only once its file no longer exists on disk. Paths not in the cache
        /// are ignored.
        /// </summary>
        public void RemoveSuppressPathForMessagesFromTableIfNotExistsFromDisplayedSuppressFilesMemoryCache(params string[] suppressPaths)
        {
            foreach (var suppressPath in suppressPaths.Distinct(EnvironmentUtils.OSDependentPathComparer))
            {
                if (this.toolStripButtonOpenDisplayedSuppressFiles_ActualItmes.ContainsKey(suppressPath) && !File.Exists(suppressPath))
                {
                    this.toolStripButtonOpenDisplayedSuppressFiles_ActualItmes.Remove(suppressPath);
                }
            }
        }

        public void ClearDisplayedSuppressFilesMemoryCache()
        {
            this.toolStripButtonOpenDisplayedSuppressFiles_ActualItmes.Clear();
        }

        /// <summary>
        /// The grid's selected row indices are captured before filtering so they can be restored
        /// afterwards. The cache is then rebuilt from the menu items' check states, so any entry
        /// without an item in this opening is dropped.
        /// </summary>
        private void toolStripButtonOpenDisplayedSuppressFiles_DropDownClosed(object sender, EventArgs e)
        {
            var dropDownButton = sender as ToolStripDropDownButton;
            if (dropDownButton == null)
                return;

            int[] selection = null;
            // The selection region can be null. In that case the selection stays null and is
            // passed on to RestoreSelection as is.
            var selectionRangeRegion = this.EVBENORErrorList.Selection.GetSelectionRegion();
            if (selectionRangeRegion != null)
            {
                selection = selectionRangeRegion.GetRowsIndex();
            }

            this.ClearDisplayedSuppressFilesMemoryCache();
            foreach (var item in dropDownButton.DropDownItems.OfType<SuppressFileToolStripMenuItem>())
            {
                toolStripButtonOpenDisplayedSuppressFiles_ActualItmes.Add(item.FullAbsolutePathToSuppressFile, item.Checked);
            }
            dropDownButton.DropDownItems.Clear();

            // Display only checked items
            ApplyUIFilters();
            DumpTestData();
            RestoreSelection(selection);
        }

        /// <summary>
        /// Cancelling only item-click closes lets the user keep toggling. Clicking elsewhere or
        /// pressing Escape still closes the drop-down and triggers the save above.
        /// </summary>
        private void toolStripButtonOpenDisplayedSuppressFiles_DropDownClosing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            // Should prevent hiding dropdown after in-ToolStripButtonOpenDisplayedSuppressFiles-Dropdown-ItemClick
            if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
                e.Cancel = true;
        }

        #endregion

        /// <summary>
        /// Runs once per DPI change. isPaintDisabled is set to true here and reset to false only by
        /// DpiChanging, so later paints skip this block.
        /// </summary>
        private void RestoreDynamicErrorListDisplay(object sender, PaintEventArgs e)
        {
            if (!this.isPaintDisabled && this.isDpiChanged)
            {
                #region set Grid Scroll, etc. default values because of Paint Event

                // This problem is related to SourceGrid
                // The problem is that the Grid's scrollbars aren't reset properly when the tool window is destroyed & recreated with another DPI

                isPaintDisabled = true;
                DrawingControl.SuspendDrawing(this);

                // Setting Dock to None and back to its original value forces the parent container
                // to recompute its layout and size.
                var currentDockLeft = EVBENORErrorList.HScrollBar.Parent.Dock;
                EVBENORErrorList.HScrollBar.Parent.Dock = DockStyle.None;
                EVBENORErrorList.HScrollBar.Parent.Dock = currentDockLeft;

                // re-Dock-it (to correct set-s grid's width)
                var currentDockRight = EVBENORErrorList.VScrollBar.Dock;
                EVBENORErrorList.VScrollBar.Dock = DockStyle.None;
                EVBENORErrorList.VScrollBar.Dock = currentDockRight;

                this.SuspendLayout();

                // The tool strip is re-docked the same way, inside SuspendLayout and ResumeLayout,
                // so its layout is redone in one pass.
                var toolStripDockStyle = this.EVBENORToolStrip.Dock;

                this.EVBENORToolStrip.Dock = DockStyle.None;

                this.EVBENORToolStrip.Dock = toolStripDockStyle;

                this.ResumeLayout();

                DrawingControl.ResumeDrawing(this);

                #endregion
            }
        }

        /// <summary>
        /// Marks the DPI as changed. If the frame is visible (IsOnScreen returns 1), it hides and
        /// reshows the frame with isPaintDisabled cleared, so the next Paint runs the re-docking in
        /// RestoreDynamicErrorListDisplay.
        /// </summary>
        private void DpiChanging(object sender, EventArgs e)
        {
            this.isDpiChanged = true;

            var frame = (IVsWindowFrame)ObmeRix.EVBENORErrorList_pane.Frame;
            frame.IsOnScreen(out var isOnScreen);

            if (isOnScreen == 1)
            {
                DrawingControl.SuspendDrawing(this);
                frame.Hide();
                isPaintDisabled = false;
                frame.Show();
                DrawingControl.ResumeDrawing(this);
            }
        }

        /// <summary>
        /// Treats a move to a different screen as a DPI change. initialScreen is updated first, so
        /// moving within the same screen does not retrigger it.
        /// </summary>
        private void ScreenChanging(object sender, EventArgs e)
        {
            var currentScreen = Screen.FromControl(this);

            if (!initialScreen.Equals(currentScreen))
            {
                initialScreen = currentScreen;
                this.DpiChanging(sender, e);
            }
        }

        public void StretchToControl()
        {
            EVBENORErrorList.StretchToControl();
        }

        /// <summary>
        /// Does nothing if no dialog is set or it has been disposed. Otherwise it asks the dialog's
        /// thread to unhide and activate it, then hides the mini controls because the dialog is
        /// showing again.
        /// </summary>
        private void toolRevealProgress_Click(object sender, EventArgs e)
        {
            if (_execDlg == null || _execDlg.IsDisposed)
                return;

            _execDlg.BeginInvoke(new Action(() =>
            {
                _execDlg.ExecutionDlgHidden = false;
                _execDlg.Activate();
            }));
            toolRevealProgress.Visible = false;
            toolPauseResumeAnalysis.Visible = false;
            toolStopAnalysis.Visible = false;
        }

        public void setExecDlgInstance(ExecutionDlg execDlgInstance)
        {
            _execDlg = execDlgInstance;
        }

        /// <summary>
        /// Invoke runs synchronously on this control's thread. The three buttons are shown again
        /// with their checked state cleared.
        /// </summary>
        public void revealMiniControls()
        {
            this.Invoke(new Action(() =>
            {
                toolRevealProgress.Visible = true;
                toolPauseResumeAnalysis.Visible = true;
                toolStopAnalysis.Visible = true;
                toolRevealProgress.Checked = false;
                toolPauseResumeAnalysis.Checked = false;
                toolStopAnalysis.Checked = false;
            }));
        }

        /// <summary>
        /// Switching between pause and resume happens on the dialog's own thread through
        /// BeginInvoke, so this handler returns without waiting.
        /// </summary>
        public void toolPauseResumeAnalysis_Click(object sender, EventArgs e)
        {
            // _execDlg is null-checked here, as in toolRevealProgress_Click.
            if (_execDlg == null || _execDlg.IsDisposed)
                return;

            _execDlg.BeginInvoke(new Action(() => { _execDlg.ChangePauseButton(); }));
        }

        /// <summary>
        /// Stopping goes straight to the processing engine and does not depend on the execution
        /// dialog.
        /// </summary>
        public void toolStopAnalysis_Click(object sender, EventArgs e)
        {
            ProcessingEngine.Instance.StopAnalysis();
        }

        /// <summary>
        /// Releases the owned timer, tray object, plog controller and designer components before
        /// the base class dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                if (_plogController != null)
                {
                    _plogController.Dispose();
                }

                if (tray_EVBENOR != null)
                {
                    tray_EVBENOR.Dispose();
                }

                if (lastScrollTimer != null)
                {
                    lastScrollTimer.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private void toolStripButton_Help_Click(object sender, EventArgs e)
        {
            Utility.OpenCustomHelpPage();
        }
    }
}
