/*
 * Part of a tool-window control that lists analyzer messages in a sortable SourceGrid. It draws
 * and theme-recolors the toolbar and menu icons, and it enables or disables toolbar buttons to
 * match the current row selection. It also handles clicks on grid cells. Clicking the file cell of
 * a message that has two or more source positions embeds a hidden ListBox in that row; the
 * ListBox's resize handler sets the row height, and its double-click handler moves the editor to
 * the chosen position, searching for the line again when the stored hashes say it may have moved.
 * The first paint that sees the expected column count applies column visibility and minimum widths
 * from settings and then unsubscribes itself; later width changes are written back to settings and
 * saved.
 */
namespace BelraVex.ObmeRix.UI.DynamicErrorList {
    using Microsoft.VisualStudio.Text;
    using Microsoft.VisualStudio.Text.Editor;
    using Microsoft.VisualStudio.Text.Tagging;
    using Microsoft.VisualStudio.TextManager.Interop;
    using Newtonsoft.Json;
    using BelraVex.ObmeRix.CommonTypes;
    using BelraVex.ObmeRix.Plog;
    using SourceGrid.Cells.Editors;
    using System.IO;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Linq;
    using System.Windows.Forms;
    using System.Windows.Forms.Integration;
    using Timer = System.Windows.Forms.Timer;
    using env = BelraVex.ObmeRix.CommonTypes.EnvironmentUtils;
    using pre = ProcessingEngine.PluginInstance;

    /// <summary>
    /// Dynamically sortable table of messages, available as a Tool
    /// Window.
    /// </summary>
    public partial class DynamicErrorListControl : UserControl {
        #region Constructor

        /// <summary>
        /// Pairs each context-menu item and toolbar button with its resource image and replaces the
        /// item's image with a theme-recolored copy. Menu items are recolored against the menu
        /// background gradient and toolbar buttons against the toolstrip gradient, which is why the
        /// two groups are kept in separate dictionaries.
        /// </summary>
        private void ColorizeToolstripAndMenuIcons() {
            var menusAndIcons = new Dictionary<ToolStripItem, Image> {
                {
                    markSelectedErrorsAsFalseAlarmsToolStripMenuItem, Resources.Icon_FalseAlarms
                }
                , {
                    removeFalseToolStripMenuItem, Resources.Icon_FalseAlarmsRemove
                }
                , {
                    copyToolStripMenuItem, Resources.Icon_Copy
                }
                , {
                    addSelectedMessagesToSuppressionBaseToolStripMenuItem, Resources.Icon_suppression
                }
            };

            foreach(var item in menusAndIcons) {
                // The cast requires every resource image in the dictionary to be a Bitmap; any
                // other Image subclass would throw an InvalidCastException here.
                Bitmap recoloredImage = ProcessingEngine.PluginInstance.ApplyColorTheme((Bitmap)item.Value, EVBENORColorIndexes.MenuBackgroundGradientBegin);
                item.Key.Image = recoloredImage;
            }


            var toolstripsAndIcons = new Dictionary<ToolStripItem, Image> {
                {
                    toolStripButtonDontCheckFiles, Resources.Icon_DontCHeckFiles
                }
                , {
                    toolStripButtonHide, Resources.Icon_hide
                }
                , {
                    toolStripButtonSuppressAll, Resources.Icon_suppression
                }
                , {
                    toolStripButtonFA, Resources.Icon_FalseAlarms
                }
                , {
                    toolStripButton_ClearFilters, Resources.icon_clear
                }
                , {
                    toolStripButtonShowBestWarnings, Resources.icoBestWarnings
                }
            };

            foreach(var item in toolstripsAndIcons) {
                Bitmap recoloredImage = ProcessingEngine.PluginInstance.ApplyColorTheme((Bitmap)item.Value, EVBENORColorIndexes.ToolStripBackgroundGradientBegin);
                item.Key.Image = recoloredImage;
            }
        }

        /// <summary>
        /// Draws a filled triangle centred in a 16x16 bitmap for the previous-message button, then
        /// flips a copy vertically to make the opposite arrow for the next-message button.
        /// </summary>
        private void RecreateNavigationIcons() {
            var iconColor = Color.Black;
            const int w = 16;
            const int h = 16;
            const int m = SuppressOrFalseAlarmMaxCountSelectedWarningsForMessage;
            const int n = SuppressOrFalseAlarmMaxCountSelectedWarningsForMessage;
            // dx and dy are the margins that centre an m-by-n triangle in the w-by-h bitmap. For
            // example, a 10-pixel span gives dx = (16 - 10) / 2 = 3, so the base runs from x=3 to
            // x=13.
            int dx = (w - m) / 2;
            int dy = (h - n) / 2;
            Bitmap iconBitmap = new Bitmap(w, h);

            // The apex is at the top centre and the two base corners are at the bottom, so this
            // triangle points upward.
            Point[] points =
            {
                new Point(w / 2, dy), new Point(w - dx, h - dy), new Point(dx, h - dy)
            };

            using (Graphics graphics = Graphics.FromImage(iconBitmap))
            {
                graphics.SmoothingMode = SmoothingMode.HighQuality;

                using (var brush = new SolidBrush(iconColor))
                {
                    graphics.FillPolygon(brush, points);
                }
            }

            this.toolStripButton_PrevMsg.Image = ProcessingEngine.PluginInstance.ApplyColorTheme((Bitmap)iconBitmap, EVBENORColorIndexes.ToolStripBackgroundGradientBegin);

            // The flip is applied to a clone, so the first bitmap object passed to ApplyColorTheme
            // is not modified. Rotate180FlipX equals a plain vertical flip, which moves the apex
            // to the bottom.
            iconBitmap = iconBitmap.Clone() as Bitmap;
            iconBitmap.RotateFlip(RotateFlipType.Rotate180FlipX);

            this.toolStripButton_NextMsg.Image = ProcessingEngine.PluginInstance.ApplyColorTheme((Bitmap)iconBitmap, EVBENORColorIndexes.ToolStripBackgroundGradientBegin);
        }

        /// <summary>
        /// Builds a funnel-shaped filter icon on a 14x14 bitmap. The full-width top edge narrows to
        /// a stem between 0.4w and 0.6w (5.6 and 8.4 px) starting at 0.4h. The stem's right side
        /// reaches the bottom edge, while its left side stops at 0.75h (10.5 px), so the stem ends
        /// on a slant.
        /// </summary>
        private void RecreateFilterIcon() {
            var iconColor = Color.Black;
            var w = 14;
            var h = 14;
            var iconBitmap = new Bitmap(w, h);

            var keyPoints = new PointF[] {
                new PointF(0, 0), new PointF(w, 0), new PointF(0.6f*w, 0.4f * h), new PointF(0.6f * w, h),
                new PointF(0.4f * w, 0.75f * h), new PointF(0.4f*w, 0.4f * h)
            };

            using (Graphics graphics = Graphics.FromImage(iconBitmap))
            {
                graphics.SmoothingMode = SmoothingMode.HighQuality;

                using (var brush = new SolidBrush(iconColor))
                {
                    graphics.FillPolygon(brush, keyPoints);
                }
            }

            this.toolStripButton_Filters.Image = ProcessingEngine.PluginInstance.ApplyColorTheme((Bitmap)iconBitmap, EVBENORColorIndexes.ToolStripBackgroundGradientBegin);
        }

        /// <summary>
        /// Draws three horizontal 2-pixel bars on a 20x14 bitmap to form the additional-actions
        /// menu icon.
        /// </summary>
        private void RecreateAdditionalActionsIcon() {
            var iconColor = Color.Black;
            var w = 20;
            var h = 14;
            var penSize = 2;

            var iconBitmap = new Bitmap(w, h);

            using (Graphics graphics = Graphics.FromImage(iconBitmap))
            {
                // Anti-aliasing is turned off so the 2-pixel bars keep hard edges and are not
                // blurred at this small size.
                graphics.SmoothingMode = SmoothingMode.None;

                using (var pen = new Pen(iconColor, penSize))
                {
                    // With h=14 and penSize=2 the bars are centred at y=2, y=7 and y=12, leaving
                    // equal 5-pixel gaps between them.
                    graphics.DrawLine(pen, 0, penSize, w, penSize);
                    graphics.DrawLine(pen, 0, h / 2, w, h / 2);
                    graphics.DrawLine(pen, 0, h - penSize, w, h - penSize);
                }
            }

            this.toolStripButtonAdditionalActions.Image = ProcessingEngine.PluginInstance.ApplyColorTheme((Bitmap)iconBitmap, EVBENORColorIndexes.ToolStripBackgroundGradientBegin);
        }

        /// <summary>
        /// Recomputes button states on every selection change. Exceptions are passed to
        /// ProcessInternalError so they do not escape into the grid's event dispatch.
        /// </summary>
        private void Selection_SelectionChanged(object sender, SourceGrid.RangeRegionChangedEventArgs e) {
            try {
                RecalculateToolStripButtonEnablability();
            } catch(Exception ex) {
                Utility.ProcessInternalError(ex);
            }
        }


        /// <summary>
        /// Does nothing while the additional-actions strip is hidden, so those buttons keep their
        /// old states until the next call made while it is visible. Hide needs exactly one selected
        /// row, false alarm needs at least one, and the suppressed-messages button needs at least
        /// one retired message.
        /// </summary>
        private void RecalculateToolStripButtonEnablability() {
            if(AdditionalActionsToolStrip.Visible) {
                var selectedCount = EVBENORErrorList.SelectedDataRows.Count();
                this.toolStripButtonDontCheckFiles.Enabled = CalcDontCheckFilesElementState();
                this.toolStripButtonHide.Enabled = selectedCount == 1;
                this.toolStripButtonFA.Enabled = selectedCount > 0;
                this.toolStripButtonShowSuppressMessages.Enabled = _plogController.RetiredMessagesCount > 0;
            	// The label reflects the current mode: while retired messages are kept separated
            	// the button offers to show them, otherwise it offers to hide them.
            	this.toolStripButtonShowSuppressMessages.Text = _plogController.RetiredMessagesAreSeparated ? Resources.ButtonShowSuppressMessagesText : Resources.ButtonHideSuppressMessagesText;
                this.toolStripButtonOpenAnalyzedSourceFiles.Enabled = CalcOpenAnalyzedSourceFilesElementState();
            }
        }

        /// <summary>
        /// Returns true only when exactly one row is selected and its column 6 value is not a blank
        /// string or "TRIAL RESTRICTION" (case-insensitive). A non-string value such as DBNull
        /// fails the type test and still yields true.
        /// </summary>
        private bool CalcDontCheckFilesElementState() {
            var selectedRows = EVBENORErrorList.SelectedDataRows;

            if(selectedRows.Length != 1) {
                return false;
            }

            var row = (DataRowView)selectedRows.First();
            var firstMsgName = row.Row.ItemArray[6];

            if(firstMsgName is string) {
                if(string.IsNullOrWhiteSpace((string)firstMsgName) || ((string)firstMsgName).Equals("TRIAL RESTRICTION", StringComparison.OrdinalIgnoreCase)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Applies the same single-row and column 6 checks as CalcDontCheckFilesElementState. It
        /// also rejects the row when column 17 holds a blank or whitespace-only string; a
        /// non-string value in column 17 passes.
        /// </summary>
        private bool CalcOpenAnalyzedSourceFilesElementState() {
            var selectedRows = EVBENORErrorList.SelectedDataRows;

            if(selectedRows.Length != 1) {
                return false;
            }

            var row = (DataRowView)selectedRows.First();

            var firstMsgName = row.Row.ItemArray[6];

            if(firstMsgName is string) {
                if(string.IsNullOrWhiteSpace((string)firstMsgName) || ((string)firstMsgName).Equals("TRIAL RESTRICTION", StringComparison.OrdinalIgnoreCase)) {
                    return false;
                }
            }

            var analyzedFileName = row.Row.ItemArray[17];

            if(analyzedFileName is string && string.IsNullOrWhiteSpace((string)analyzedFileName)) {
                return false;
            }

            return true;
        }
        #endregion Constructor

        #region markSelecledMessagesAsImportantToolStripMenuItem_Click
        /// <summary>
        /// Sets the importance mark on all selected rows together. A selection larger than
        /// MinMessagesCountToShowTip only shows an information message and changes nothing.
        /// </summary>
        internal void MarkSelecledMessagesAsImportant() {
            try {
                var selectedRows = EVBENORErrorList.SelectedDataRows;

                if(selectedRows.Length > MinMessagesCountToShowTip) {
                    Utility.InformationMessage(Resources.TooManySelected);
                    return;
                }

                // Computed once before the loop, so every row receives the same flag no matter
                // what the loop has already changed. The flag is true if at least one selected row
                // is currently unmarked.
                bool hasUnimportant = selectedRows.Any(
                    row => !GetImportanceValue((DataRowView)row));

                foreach(DataRowView rowView in selectedRows) {
                    ToggleImportanceMark(rowView, hasUnimportant);
                }

                // Only a non-incremental log is flagged as modified by a mark change; incremental
                // logs leave LogModified untouched.
                if (!ProcessingEngine.Instance.CurrentLogIsIncremental) {
                    LogModified = true;
                }

                EVBENORErrorList.AutoSizeVisibleRows();
            } catch (Exception ex) {
                Utility.ProcessInternalError(ex);
            }
        }

        private void markSelecledMessagesAsImportantToolStripMenuItem_Click(object sender, EventArgs e) {
            MarkSelecledMessagesAsImportant();
        }
        #endregion

        #region Useful methods in various places

        /// <summary>
        /// Forces a group filter button back to unchecked when its analysis is disabled in
        /// settings. For the Gen and OWASP buttons both related flags must be set. Buttons not
        /// named in the condition are never changed.
        /// </summary>
        private void toolStripGroupButtonCheckedChanged(object sender, EventArgs e) {
            ToolStripButton button = sender as ToolStripButton;
            if(button == null) {
                return;
            }

            bool ignore = false;
            // && binds tighter than ||, so each line is a separate test that pairs one button with
            // its own disable flags.
            if(button == toolStripButton_Gen && SettingsManager.Instance.Settings.DisableGAAnalysis && SettingsManager.Instance.Settings.DisableGAAnalysisCs ||
                button == toolStripButton_CS && SettingsManager.Instance.Settings.DisableCSAnalysis ||
                button == toolStripButton_MISRA && SettingsManager.Instance.Settings.DisableMISRAAnalysis ||
                button == toolStripButton_AUTOSAR && SettingsManager.Instance.Settings.DisableAUTOSARAnalysis ||
                button == toolStripButton_OWASP && SettingsManager.Instance.Settings.DisableOWASPAnalysis && SettingsManager.Instance.Settings.DisableOWASPAnalysisCs ||
                button == toolStripButton_64 && SettingsManager.Instance.Settings.Disable64BitAnalysis ||
                button == toolStripButton_OP && SettingsManager.Instance.Settings.DisableOPAnalysis) {
                ignore = true;
            }
            if(ignore) {
                button.Checked = false;
            }
        }

        /// <summary>
        /// Keeps a group button's tooltip in step with its disabled-in-options state. It is skipped
        /// while processing is running and does nothing for buttons outside the group.
        /// </summary>
        private void toolStripButtonGroupEnabledChanged(object sender, EventArgs e) {
            if(ProcessingStarted.IsRunning) {
                return;
            }

            ToolStripButton button = sender as ToolStripButton;
            if(button == null)  return;

            bool disabled = false;

            if(button == toolStripButton_Gen)
                disabled = SettingsManager.Instance.Settings.DisableGAAnalysis && SettingsManager.Instance.Settings.DisableGAAnalysisCs;
            else if(button == toolStripButton_CS)
                disabled = SettingsManager.Instance.Settings.DisableCSAnalysis;
            else if(button == toolStripButton_MISRA)
                disabled = SettingsManager.Instance.Settings.DisableMISRAAnalysis;
            else if(button == toolStripButton_AUTOSAR)
                disabled = SettingsManager.Instance.Settings.DisableAUTOSARAnalysis;
            else if(button == toolStripButton_OWASP)
                disabled = SettingsManager.Instance.Settings.DisableOWASPAnalysis && SettingsManager.Instance.Settings.DisableOWASPAnalysisCs;
            else if(button == toolStripButton_64)
                disabled = SettingsManager.Instance.Settings.Disable64BitAnalysis;
            else if(button == toolStripButton_OP)
                disabled = SettingsManager.Instance.Settings.DisableOPAnalysis;
            else return; // Just don't care about it.

            // When disabled, the Contains check appends the suffix only once, however many times
            // the event fires. The += inside the conditional changes ToolTipText and returns the
            // new text, which is then assigned again. When enabled, Replace strips the suffix if
            // it is present.
            button.ToolTipText = disabled ?
                (button.ToolTipText.Contains(Resources.DisabledInOptions) ?
                    (button.ToolTipText) : (button.ToolTipText += Resources.DisabledInOptions))
                : (button.ToolTipText.Replace(Resources.DisabledInOptions, string.Empty));
        }

        /// <summary>
        /// Invalidating forces a repaint, which runs DynamicErrorList_Paint while that handler is
        /// still subscribed.
        /// </summary>
        private void RefreshValues(object sender, EventArgs arguments) {
            this.Invalidate();
        }
        #endregion Useful methods in various places

        #region Column Width Remembrance

        /// <summary>
        /// Ignores width changes until the grid has the expected column count and has been fully
        /// painted, so widths set during initial layout are not persisted.
        /// </summary>
        private void ColWidthChanged(object sender, SourceGrid.ColumnInfoEventArgs e) {
            try {
                if(EVBENORErrorList.Columns.Count != this.ExpectedColumnCount || !EVBENORErrorList.ControlFullyPainted) {
                    return;
                }

                // Record Column Width settings here
                SettingsManager.Instance.Settings.ColumnStates.ErrorCode = EVBENORErrorList.Columns[3].Width; // Code
                SettingsManager.Instance.Settings.ColumnStates.ShortFile = EVBENORErrorList.Columns[8].Width; // File
                SettingsManager.Instance.Settings.ColumnStates.Line = EVBENORErrorList.Columns[9].Width; // Line
                // Widths of hidden optional columns are not recorded, so each keeps its last saved
                // value. Settings are saved to storage on every width change that passes the
                // guard.
                if(SettingsManager.Instance.Settings.ColumnStates.Project_IsVisible) {
                    SettingsManager.Instance.Settings.ColumnStates.Project = EVBENORErrorList.Columns[7].Width; // Project
                }
                if(SettingsManager.Instance.Settings.ColumnStates.Order_IsVisible) {
                    SettingsManager.Instance.Settings.ColumnStates.Order = EVBENORErrorList.Columns[2].Width; // Order
                }
                if(SettingsManager.Instance.Settings.DisplayCWE) {
                    SettingsManager.Instance.Settings.ColumnStates.CWE = EVBENORErrorList.Columns[4].Width; // CWE
                }
                if(SettingsManager.Instance.Settings.DisplaySAST) {
                    SettingsManager.Instance.Settings.ColumnStates.SAST = EVBENORErrorList.Columns[5].Width; // SAST
                }
                SettingsManager.Instance.Save();// Settings saving here
            } catch(Exception ex) {
                Utility.ProcessInternalError(ex);
            }
        }
        #endregion Column Width Remembrance

        #region Single-click Auto Window Size Setter LstV_SizeChanged, LstV_MouseDoubleClick
        /// <summary>
        /// The ListBox is created hidden in the click handler and becomes visible on its first
        /// resize. The row height is sized to fit every item plus 10 px; for example, 3 items of 15
        /// px give a 55-pixel row.
        /// </summary>
        private void LstV_SizeChanged(object sender, EventArgs e) {
            try {
                ((Control)sender).Visible = true;
                ListBox lstV = sender as ListBox;
                if(lstV == null)  return;
                SourceGrid.LinkedControlValue value = EVBENORErrorList.LinkedControls.GetByControl((Control)sender);
                if(value != null && !value.Control.IsDisposed) {
                    int height = lstV.Items.Count * lstV.ItemHeight + 10;
                    EVBENORErrorList.Rows.SetHeight(value.Position.Row, height);
                }
            } catch(Exception ex) {
                Utility.ProcessInternalError(ex);
            }
        }

        /// <summary>
        /// Opens the file position chosen in an embedded ListBox and highlights the lines that
        /// belong to the same message. It returns quietly if nothing is selected, if no grid row is
        /// selected, or if the ListBox is not among the grid's linked controls.
        /// </summary>
        private void LstV_MouseDoubleClick(object sender, MouseEventArgs e) {
            try {
                var senderAsList = sender as ListBox;
                if(senderAsList == null || senderAsList.SelectedItem == null) {
                    return;
                }

                var selectedPosition = senderAsList.SelectedItem as SourceFilePosition;
                if(selectedPosition == null) {
                    return;
                }

                if(EVBENORErrorList.SelectedDataRows.Length == 0) {
                    return;
                }

                SourceGrid.Position pos = SourceGrid.Position.Empty;
                bool foundLinkedControl = false;
                // The grid row is found by scanning the linked controls for this ListBox instance,
                // because the ListBox itself does not store which row it belongs to.
                foreach(SourceGrid.LinkedControlValue linked in EVBENORErrorList.LinkedControls) {
                    if(linked.Control == senderAsList) {
                        pos = linked.Position;
                        foundLinkedControl = true;
                        break;
                    }
                }
                if(!foundLinkedControl) {
                    return;
                }
                var dataRowView = EVBENORErrorList.Rows.IndexToDataSourceRow(pos.Row) as DataRowView;
                if(dataRowView == null)  return;
                int defaultLine = (int)dataRowView[7];

                // Collects the line numbers of every position in column 20 that shares the chosen
                // file path, compared with the OS-dependent case rule.
                var matchedLinesQuery = ((SourceFilePositions)dataRowView[20])
                                .Where(sourcePos => string.Equals(sourcePos.FilePath, selectedPosition.FilePath, env.OSDependentPathComparisonOption))
                                .Select(sourcePos => sourcePos.LineNumber);

                // Converts the matched lines to zero-based numbers for the navigation call. If no
                // position matched, only the chosen line is highlighted.
                var matchedLines = matchedLinesQuery.Any()
                    ? matchedLinesQuery.Select(x => x - 1).ToArray()
                    : new[] {
                        selectedPosition.LineNumber - 1
                    };

                bool opendAndNavigated = ProcessingEngine.Instance.OpenRelativePathAndPerformNavigation(
                    selectedPosition.FilePath
                    , selectedPosition.LineNumber - 1
                    , 0
                    , matchedLines);

                // The stored hashes are only checked when the chosen position is the message's own
                // line (column 7) and the first navigation succeeded. SearchForLine compares them
                // against the current text to find where that line has moved.
                if(opendAndNavigated && defaultLine == selectedPosition.LineNumber) {
                    var codeLine = (uint)dataRowView[10];
                    var currentTextHash = (uint)dataRowView[12];
				
                    var slaveCodeline = (uint)dataRowView[11];

                    int lineToGo;
                    var searchingResult = SearchForLine(
                        slaveCodeline
                        , codeLine
                        , currentTextHash
                        , out lineToGo
                        );

                    // On success the editor jumps to the relocated line, and every highlighted
                    // line is shifted by the same offset. For example, defaultLine 40 and lineToGo
                    // 43 move each highlighted line down by 3.
                    if(searchingResult == true && lineToGo > 0) {
                        ProcessingEngine.Instance.OpenRelativePathAndPerformNavigation(
                            selectedPosition.FilePath
                            , lineToGo - 1
                            , 0
                            , matchedLines.Select(x => x + (lineToGo - defaultLine)).ToArray()
                            );
                    }
                    else {
                        EvbenorHighlightWordTagger.HighlightLines(null, null); // clear if moved
                    }
                }
            } catch(System.Exception ex) {
                Utility.ProcessInternalError(ex);
            }
        }
        #endregion Single-click Auto Window Size Setter LstV_SizeChanged, LstV_MouseDoubleClick

        #region Paint event handler for handling table initialization, for displaying or hiding columns

        /// <summary>
        /// Handles clicks on the grid. First it stretches the grid and removes any open position
        /// ListBox, then it acts according to the column that was clicked.
        /// </summary>
        private void EVBENORErrorList_MouseClick(object sender, MouseEventArgs e) {
            try {
                EVBENORErrorList.StretchToControl();

                // isCleared is true when an open ListBox was removed, so the same click on the
                // file column closes the list instead of reopening it.
                bool isCleared = EVBENORErrorList.ClearLinkedControls();

                // Resets cyclic navigation when several rows are selected, or when the single
                // selected row's hash differs from the last one recorded.
                if(EVBENORErrorList.SelectedDataRows.Skip(1).Any() ||
                    (EVBENORErrorList.SelectedDataRows.Any() &&
                     CyclicNavigationHistory.Instance.LastSelectedHashCode !=
                     EVBENORErrorList.SelectedDataRows.First().GetHashCode())) {
                    CyclicNavigationHistory.Instance.Reset();
                }
                if (EVBENORErrorList.Columns.ColumnAtPoint(e.X) == 8 && !isCleared) {
                    var rowNO = EVBENORErrorList.Rows.RowAtPoint(e.Y);
                    if(!rowNO.HasValue) {
                        return;
                    }
                    var rowView = EVBENORErrorList.Rows.IndexToDataSourceRow(rowNO.Value) as DataRowView;
                    if(rowView == null) {
                        return;
                    }

                    int flineno = (int)rowView.Row.ItemArray[7];

                    var srcFilePositions = rowView[20] as SourceFilePositions;
                    // A message with fewer than two source positions needs no list, so nothing is
                    // embedded for it.
                    if(srcFilePositions == null || srcFilePositions.Count < 2) {
                        return;
                    }

                    ListBox pShowFileDetails = new ListBox();
                    foreach(var srcFilePosition in srcFilePositions) {
                        pShowFileDetails.Items.Add(srcFilePosition);
                    }
                    // The ListBox stays hidden until its first SizeChanged fires; LstV_SizeChanged
                    // then shows it and sets the row height from its item count.
                    pShowFileDetails.Visible = false;

                    pShowFileDetails.SelectionMode = SelectionMode.One;
                    pShowFileDetails.SizeChanged += LstV_SizeChanged;
                    pShowFileDetails.MouseDoubleClick += LstV_MouseDoubleClick;

                    var lnkCntrl = new SourceGrid.LinkedControlValue(pShowFileDetails, new SourceGrid.Position(rowNO.Value, 8));
                    EVBENORErrorList.LinkedControls.Add(lnkCntrl);
                    // The row is first shrunk to 1 pixel; the real height is applied later by the
                    // ListBox's SizeChanged handler.
                    EVBENORErrorList.Rows.SetHeight(rowNO.Value, 1);
                }
                else if(EVBENORErrorList.Columns.ColumnAtPoint(e.X) == 3) { // Click on Code
                    var rowNO = EVBENORErrorList.Rows.RowAtPoint(e.Y);
                    if(!rowNO.HasValue) {
                        return;
                    }
                    var rView = (DataRowView)EVBENORErrorList.Rows.IndexToDataSourceRow(rowNO.Value);
                    if(rView == null) {
                        return;
                    }
                    if(!OpenURLForErrorCode(rView)) {
                        return;
                    }
                } else if(EVBENORErrorList.Columns.ColumnAtPoint(e.X) == 4) { // Click on CWE
                    var rowNO = EVBENORErrorList.Rows.RowAtPoint(e.Y);
                    if(!rowNO.HasValue) {
                        return;
                    }
                    var rView = (DataRowView)EVBENORErrorList.Rows.IndexToDataSourceRow(rowNO.Value);
                    if(rView == null) {
                        return;
                    }
                    var cwe = rView.Row.ItemArray[18];
                    // Only column 18 values of the form "CWE-..." open a page; DBNull and any
                    // other text are ignored.
                    if(cwe != DBNull.Value && cwe is string && ((string)cwe).StartsWith("CWE-")) {
                        pre.OpenURLInIDEWindow(ErrorCodeUrlHelper.GetCWEUrl((string)cwe));
                    }
                    
                } else if(EVBENORErrorList.Columns.ColumnAtPoint(e.X) == 1) { // Click on Important
                    var rowNO = EVBENORErrorList.Rows.RowAtPoint(e.Y);
                    if(!rowNO.HasValue) {
                        return;
                    }
                    var rView = (DataRowView)EVBENORErrorList.Rows.IndexToDataSourceRow(rowNO.Value);
                    if(rView != null) {
                        ToggleImportanceMark(rView);
                        if (!ProcessingEngine.Instance.CurrentLogIsIncremental) {
                            LogModified = true;
                        }
                    }
                }

                // Row heights are recalculated after every handled click, including clicks that
                // added or removed a ListBox or changed a mark.
                EVBENORErrorList.AutoSizeVisibleRows();
            } catch(NullReferenceException) { // its all ok, user just click in extra area out of column zone
            } catch(InvalidOperationException) { // its all ok, user just click in extra area and grid just exploded
            } catch(Exception ex) {
                Utility.ProcessInternalError(ex);
            }
        }

        /// <summary>
        /// Returns false when the row is null or its column 3 code is empty. Otherwise it returns
        /// true, whichever way the URL is opened. A non-empty URL from GetUrlAssociatedWithLicense
        /// opens through the shell's default handler; an empty one falls back to the diagnostics
        /// page, shown in an IDE window.
        /// </summary>
        private bool OpenURLForErrorCode(DataRowView dataRowView) {
            if(dataRowView == null) {
                return false;
            }
            var item = (string)dataRowView.Row.ItemArray[3];
            if(string.IsNullOrEmpty(item)) {
                return false;
            }

            bool isRussian = SettingsManager.Instance.Settings.HelpLanguage == IntegratedHelpLanguage.Russian;

            string url = ErrorCodeUrlHelper.GetUrlAssociatedWithLicense(item, isRussian);

            if(url != string.Empty) {
                System.Diagnostics.Process.Start(url); // default behavior
            } else {
                pre.OpenURLInIDEWindow(ErrorCodeUrlHelper.GetDiagnosticsUrl(item, isRussian, returnDefaultOnEmpty: true));
            }
            return true;
        }

        // Additional component<=>grid configuration he-he
        private void DynamicErrorList_Paint(object sender, PaintEventArgs e) {
            // Runs the one-time column setup on the first paint that sees the expected column
            // count before the grid is fully painted. Visible optional columns get a minimum width
            // of 30 px and hidden ones 5 px.
            try {
                if(this.EVBENORErrorList.Columns.Count == this.ExpectedColumnCount && !EVBENORErrorList.ControlFullyPainted) {
                    int minColumnWidth = 30;

                    EVBENORErrorList.Columns[9].MinimalWidth = minColumnWidth;
                    EVBENORErrorList.Columns[8].MinimalWidth = minColumnWidth;
                    EVBENORErrorList.Columns[3].MinimalWidth = minColumnWidth;
                    EVBENORErrorList.Columns[4].MinimalWidth = minColumnWidth;
                    EVBENORErrorList.Columns[5].MinimalWidth = minColumnWidth;

                    // These values may be overwritten if columns are not visible
                    EVBENORErrorList.Columns[7].Visible = SettingsManager.Instance.Settings.ColumnStates.Project_IsVisible;
                    EVBENORErrorList.Columns[2].Visible = SettingsManager.Instance.Settings.ColumnStates.Order_IsVisible;
                    EVBENORErrorList.Columns[4].Visible = SettingsManager.Instance.Settings.DisplayCWE;
                    EVBENORErrorList.Columns[5].Visible = SettingsManager.Instance.Settings.DisplaySAST;

                    if(!EVBENORErrorList.Columns[4].Visible) {
                        EVBENORErrorList.Columns[4].MinimalWidth = 5;
                    } else {
                        EVBENORErrorList.Columns[4].MinimalWidth = minColumnWidth;
                    }

                    if(!EVBENORErrorList.Columns[5].Visible) {
                        EVBENORErrorList.Columns[5].MinimalWidth = 5;
                    } else {
                        EVBENORErrorList.Columns[5].MinimalWidth = minColumnWidth;
                    }

                    if(!EVBENORErrorList.Columns[7].Visible) {
                        EVBENORErrorList.Columns[7].MinimalWidth = 5;
                    } else {
                        EVBENORErrorList.Columns[7].MinimalWidth = minColumnWidth;
                    }

                    if(!EVBENORErrorList.Columns[2].Visible) {
                        EVBENORErrorList.Columns[2].MinimalWidth = 5;
                    } else {
                        EVBENORErrorList.Columns[2].MinimalWidth = minColumnWidth;
                    }

                    // A visible column 10 uses the stored FalseAlarm width as its minimum instead
                    // of the shared 30-pixel value.
                    if(!EVBENORErrorList.Columns[10].Visible) {
                        EVBENORErrorList.Columns[10].MinimalWidth = 5;
                    } else {
                        EVBENORErrorList.Columns[10].MinimalWidth = SettingsManager.Instance.Settings.ColumnStates.FalseAlarm;
                    }
                    // Once unsubscribed, neither the setup nor UpdateButtonTips runs on later
                    // paints; until then, button tips are refreshed on every paint.
                    EVBENORErrorList.Paint -= DynamicErrorList_Paint;
                }
                
                UpdateButtonTips();
            } catch(Exception ex) {
                Utility.ProcessInternalError(ex);
            }
        }
        #endregion
        
        /// <summary>
        /// The Checked state is toggled manually before filters are reapplied, so ApplyUIFilters
        /// sees the new state. The wait cursor stays until DumpTestData returns.
        /// </summary>
        private void ToolStrip_Errors_Click(object sender, EventArgs e) {
            using (new WaitCursor()) {
                this.ToolStrip_Errors.Checked = !this.ToolStrip_Errors.Checked;
                this.ApplyUIFilters();
                this.DumpTestData();
            }
        }

    } // class DynamicErrorListControl
} // namespace BelraVex.ObmeRix.UI.DynamicErrorList
