/*
 * Handles user actions on the error list grid and its toolbar: clicks, double-clicks, keys, column
 * resizing and the first paint. Handlers read the clicked or selected data row by fixed item
 * indexes (error code, line, file, the positions list at index 20 and the highlight data at 10–12)
 * and navigate the editor through ProcessingEngine.Instance.OpenRelativePathAndPerformNavigation.
 * If SearchForLine finds that the line has moved, they navigate again to the new line. Clicking
 * the file cell of a row with several positions attaches a hidden ListBox as a linked control,
 * whose own handlers size the row and navigate to the chosen position. Column widths and
 * visibility are saved to and restored from SettingsManager.Instance.Settings.
 */
namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    #region Using directives

    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows.Forms;
    using System.Data;
    using BelraVex.ObmeRix.CommonTypes;
    using SourceGrid;

    #endregion

    public partial class DynamicErrorListControl : UserControl
    {
        /// <summary>
        /// Returns true only when exactly one row is selected and neither check below rejects it;
        /// an empty or multiple selection gives false.
        /// </summary>
        private bool CalcOpenAnalyzedSourceFilesElementState()
        {
            var selectedRows = EVBENORErrorList.SelectedDataRows;
            if (selectedRows.Length != 1)
            {
                return false;
            }

            // ItemArray holds the underlying DataRow's raw values by index, so the indexes used
            // here do not depend on the grid's column order.
            var row = (DataRowView)(selectedRows.First());
            var errorCode = row.Row.ItemArray[6];
            // A non-string error code, such as DBNull, skips this check and does not disable the
            // element.
            if (errorCode is string)
            {
                // A blank code or the "TRIAL RESTRICTION" marker, compared case-insensitively,
                // disables the element.
                if (string.IsNullOrWhiteSpace((string)errorCode) || ((string)errorCode).Equals("TRIAL RESTRICTION", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            var file = row.Row.ItemArray[17];
            // Only a blank string file path disables the element; a non-string value at index 17
            // passes.
            if (file is string && string.IsNullOrWhiteSpace((string)file))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets or clears the importance mark on every selected row as one group, so that the whole
        /// selection ends up in the same state.
        /// </summary>
        internal void MarkSelecledMessagesAsImportant()
        {
            try
            {
                var selectedRows = EVBENORErrorList.SelectedDataRows;
                // Selections larger than MinMessagesCountToShowTip are refused with an information
                // message, and no row is changed.
                if (selectedRows.Length > MinMessagesCountToShowTip)
                {
                    Utility.InformationMessage(Resources.TooManySelected);
                    return;
                }

                // If any selected row is unmarked, all rows are marked; only when every row is
                // already marked are they all cleared. Example: with three rows of which two are
                // marked, all three become marked.
                bool isSetImpotrant = selectedRows.Any(row => !GetImportanceValue((DataRowView)row));

                foreach (var row1 in selectedRows)
                {
                    var row = (DataRowView)row1;
                    ToggleImportanceMark(row, isSetImpotrant);
                }

                // An incremental log is not flagged as modified by this change.
                if (! ProcessingEngine.Instance.CurrentLogIsIncremental)
                {
                    LogModified = true;
                }

                // Row heights are refitted after the marks change.
                EVBENORErrorList.AutoSizeVisibleRows();
            }
            catch (Exception exception)
            {
                Utility.ProcessInternalError(exception);
            }
        }

        private void markSelecledMessagesAsImportantToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MarkSelecledMessagesAsImportant();
        }

        /// <summary>
        /// Forces a category filter button back to unchecked when its analysis is turned off in the
        /// settings, so that the user cannot enable a filter for a disabled category.
        /// </summary>
        private void toolStripGroupButtonCheckedChanged(object sender, EventArgs e)
        {
            var btn = sender as ToolStripButton;
            if (btn == null)
            {
                return;
            }
            var doDisable = false;
            // Because && binds tighter than ||, each line is the condition for one button. The
            // General and OWASP buttons count as disabled only when both of their settings flags
            // are set.
            if (btn == toolStripButton_Gen && SettingsManager.Instance.Settings.DisableGAAnalysis && SettingsManager.Instance.Settings.DisableGAAnalysisCs
                || btn == toolStripButton_CS && SettingsManager.Instance.Settings.DisableCSAnalysis
                || btn == toolStripButton_MISRA && SettingsManager.Instance.Settings.DisableMISRAAnalysis
                || btn == toolStripButton_AUTOSAR && SettingsManager.Instance.Settings.DisableAUTOSARAnalysis
                || btn == toolStripButton_OWASP && SettingsManager.Instance.Settings.DisableOWASPAnalysis && SettingsManager.Instance.Settings.DisableOWASPAnalysisCs
                || btn == toolStripButton_64 && SettingsManager.Instance.Settings.Disable64BitAnalysis
                || btn == toolStripButton_OP && SettingsManager.Instance.Settings.DisableOPAnalysis)

            {
                doDisable = true;
            }
            // The setter is reached only for a disabled category; setting Checked to false on an
            // unchecked button changes nothing.
            if (doDisable)
                (sender as ToolStripButton).Checked = false;
        }

        /// <summary>
        /// Keeps a category button's tooltip in step with the settings when its Enabled state
        /// changes. It does nothing while processing is running or when the sender is not one of
        /// the known buttons.
        /// </summary>
        private void toolStripButtonGroupEnabledChanged(object sender, EventArgs e)
        {
            if (ProcessingStarted.IsRunning)
            {
                return;
            }
            var btn = sender as ToolStripButton;
            if (btn == null)
            {
                return;
            }
            bool settingsDisableValue;

            // The same flag combinations as in toolStripGroupButtonCheckedChanged decide whether
            // each category counts as disabled.
            if (btn == toolStripButton_Gen)
            {
                settingsDisableValue = SettingsManager.Instance.Settings.DisableGAAnalysis && SettingsManager.Instance.Settings.DisableGAAnalysisCs;
            }
            else if (btn == toolStripButton_CS)
            {
                settingsDisableValue = SettingsManager.Instance.Settings.DisableCSAnalysis;
            }
            else if (btn == toolStripButton_MISRA)
            {
                settingsDisableValue = SettingsManager.Instance.Settings.DisableMISRAAnalysis;
            }
            else if (btn == toolStripButton_AUTOSAR)
            {
                settingsDisableValue = SettingsManager.Instance.Settings.DisableAUTOSARAnalysis;
            }
            else if (btn == toolStripButton_OWASP)
            {
                settingsDisableValue = SettingsManager.Instance.Settings.DisableOWASPAnalysis && SettingsManager.Instance.Settings.DisableOWASPAnalysisCs;
            }
            else if (btn == toolStripButton_64)
            {
                settingsDisableValue = SettingsManager.Instance.Settings.Disable64BitAnalysis;
            }
            else if (btn == toolStripButton_OP)
            {
                settingsDisableValue = SettingsManager.Instance.Settings.DisableOPAnalysis;
            }
            else
            {
                return;
            }

            // When the category is enabled, the Resources.DisabledInOptions text is removed. When
            // it is disabled, the text is appended only if it is not already there, so repeated
            // events do not stack copies of it.
            btn.ToolTipText = !settingsDisableValue
                                  ? btn.ToolTipText.Replace(Resources.DisabledInOptions, string.Empty)
                                  : (!btn.ToolTipText.Contains(Resources.DisabledInOptions)
                                                     ? btn.ToolTipText = btn.ToolTipText + Resources.DisabledInOptions
                                                     : btn.ToolTipText);
        }

        /// <summary>
        /// Repaints the control when the bound values change.
        /// </summary>
        private void RefreshValues(object sender, EventArgs arguments)
        {
            Invalidate();
        }

        /// <summary>
        /// Saves the current column widths to the settings after each resize.
        /// </summary>
        private void ColWidthChanged(object sender, ColumnInfoEventArgs e)
        {
            try
            {
                // Widths are saved only when the grid has ExpectedColumnCount columns and
                // ControlFullyPainted is set, so that widths changed during the initial layout are
                // not stored.
                if (EVBENORErrorList.Columns.Count == ExpectedColumnCount && EVBENORErrorList.ControlFullyPainted)
                {
                    SettingsManager.Instance.Settings.ColumnStates.ErrorCode = EVBENORErrorList.Columns[3].Width;
                    SettingsManager.Instance.Settings.ColumnStates.ShortFile = EVBENORErrorList.Columns[8].Width;
                    SettingsManager.Instance.Settings.ColumnStates.Line = EVBENORErrorList.Columns[9].Width;
                    // Optional columns are stored only while visible, so that the collapsed width
                    // of a hidden column does not overwrite its saved width.
                    if (SettingsManager.Instance.Settings.ColumnStates.Project_IsVisible)
                    {
                        SettingsManager.Instance.Settings.ColumnStates.Project = EVBENORErrorList.Columns[7].Width;
                    }
                    if (SettingsManager.Instance.Settings.ColumnStates.Order_IsVisible)
                    {
                        SettingsManager.Instance.Settings.ColumnStates.Order = EVBENORErrorList.Columns[2].Width;
                    }
                    if (SettingsManager.Instance.Settings.DisplayCWE)
                    {
                        SettingsManager.Instance.Settings.ColumnStates.CWE = EVBENORErrorList.Columns[4].Width;
                    }
                    if (SettingsManager.Instance.Settings.DisplaySAST)
                    {
                        SettingsManager.Instance.Settings.ColumnStates.SAST = EVBENORErrorList.Columns[5].Width;
                    }
                    // The settings are written each time a width changes.
                    SettingsManager.Instance.Save(string.Empty);
                }
            }
            catch (Exception exception)
            {
                Utility.ProcessInternalError(exception);
            }
        }

        /// <summary>
        /// Adjust the height of linked control
        /// to the number of items
        /// </summary>
        /// <param name="sender">ListBox</param>
        /// <param name="e">EventArgs.Empty</param>
        private void LstV_SizeChanged(object sender, EventArgs e)
        {
            // The list box is created hidden in EVBENORErrorList_MouseClick and is made visible
            // here, on its first size change.
            try
            {
                ((Control)sender).Visible = true;
                var listBox = sender as ListBox;
                if (listBox == null)
                {
                    return;
                }

                // Finds the grid cell that the list box is linked to; a disposed or unlinked
                // control leaves the row height alone.
                var linkedControlValue = EVBENORErrorList.LinkedControls.GetByControl((Control)sender);
                if (linkedControlValue != null && !linkedControlValue.Control.IsDisposed)
                {
                    // The row grows to fit every item plus 10 pixels of padding. Example: 3 items
                    // of 13 pixels each give a height of 49.
                    var height = listBox.Items.Count * listBox.ItemHeight + 10;
                    EVBENORErrorList.Rows.SetHeight(linkedControlValue.Position.Row, height);
                }
            }
            catch (Exception exception)
            {
                Utility.ProcessInternalError(exception);
            }
        }

        /// <summary>
        /// Navigate to the mouse pointed filename
        /// </summary>
        /// <param name="sender">ListBox</param>
        /// <param name="e">MouseEventArgs</param>
        private void LstV_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                // Nothing happens unless a SourceFilePosition item is selected in the list box and
                // the grid has a selected row.
                var listBox = sender as ListBox;
                if (listBox == null || listBox.SelectedItem == null)
                {
                    return;
                }
                var selectedPosition = listBox.SelectedItem as SourceFilePosition;
                if (selectedPosition == null)
                {
                    return;
                }

                var selectedRows = EVBENORErrorList.SelectedDataRows;
                if (selectedRows.Length == 0)
                {
                    return;
                }

                var linkPosition = Position.Empty;
                var found = false;
                // Finds the grid row that this list box is linked to by scanning the linked
                // controls.
                foreach (var linkValue in EVBENORErrorList.LinkedControls)
                {
                    if (linkValue.Control == listBox)
                    {
                        linkPosition = linkValue.Position;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    return;
                }
                // Maps the grid row index to its data source row, which holds the message's line
                // at index 7 and its positions at index 20.
                var dataRow = EVBENORErrorList.Rows.IndexToDataSourceRow(linkPosition.Row) as DataRowView;
                if (dataRow == null)
                {
                    return;
                }

                var defaultLine = (int)dataRow[7];
                var positions = (SourceFilePositions)dataRow[20];

                // Collects every position of the message that lies in the same file as the chosen
                // one, comparing paths with the OS-dependent comparison rule.
                var possibleLines = from sourcePos in positions
                                where string.Equals(sourcePos.FilePath, selectedPosition.FilePath, EnvironmentUtils.OSDependentPathComparisonOption)
                                select sourcePos.LineNumber;
                // The lines are made 0-based for navigation. If no position matches the file, the
                // chosen line alone is used.
                var possibleLines1 = possibleLines.Any()
                        ? possibleLines.Select(x => x - 1).ToArray()
                        : new[] { selectedPosition.LineNumber - 1 };

                // The line is relocated only when navigation succeeds and the chosen position is
                // the message's own line, since the stored highlight data describes that line.
                if (ProcessingEngine.Instance.OpenRelativePathAndPerformNavigation(selectedPosition.FilePath, selectedPosition.LineNumber - 1, 0, possibleLines1)
                         && defaultLine == selectedPosition.LineNumber)
                {
                    int lineToGo;
                    var hLine = (uint)dataRow[11];
                    var hLineOffset = (uint)dataRow[10];
                    var hLineLength = (uint)dataRow[12];
                    // SearchForLine uses the stored line data (items 11, 10 and 12) to find the
                    // current 1-based line; false or a non-positive result means the line was not
                    // found.
                    var lineToGoResult = SearchForLine(hLine, hLineOffset, hLineLength, out lineToGo);
                    if ((lineToGoResult == true) && lineToGo > 0)
                    {
                        // Shifts every highlighted line by the same offset. Example: with a
                        // default line of 40 found at 43, each possible line moves down by 3.
                        ProcessingEngine.Instance.OpenRelativePathAndPerformNavigation(
                            selectedPosition.FilePath, lineToGo - 1, 0, possibleLines1.Select(x => x + (lineToGo - defaultLine)).ToArray());
                    }
                    else
                    {
                        // Line was not found, do not show highlighting of old line position
                        EvbenorHighlightWordTagger.HighlightLines(null, null);
                    }
                }
            }
            catch (Exception exception)
            {
                Utility.ProcessInternalError(exception);
            }
        }

        private void EVBENORErrorList_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                // Clears the list boxes left by earlier clicks. The returned flag stops the
                // file-column branch from creating a new list for this click.
                EVBENORErrorList.StretchToControl();

                var selectedEditorClicked = EVBENORErrorList.ClearLinkedControls();

                // The navigation cycle is reset when more than one row is selected, or when the
                // selected row's hash code differs from the last row that was cycled. The next
                // double-click then starts again from the first position.
                if (EVBENORErrorList.SelectedDataRows.Skip(1).Any()
                    || (EVBENORErrorList.SelectedDataRows.Any() && CyclicNavigationHistory.Instance.LastSelectedHashCode != (EVBENORErrorList.SelectedDataRows.First() as DataRowView)?.Row.GetHashCode()))
                {
                    CyclicNavigationHistory.Instance.Reset();
                }

                // Column 8 is the file cell, which opens a list of all positions of a message.
                var column = EVBENORErrorList.Columns.ColumnAtPoint(e.X);
                if (column == 8 && !selectedEditorClicked)
                {
                    var rowNullable = EVBENORErrorList.Rows.RowAtPoint(e.Y);
                    if (!rowNullable.HasValue)
                    {
                        return;
                    }

                    var dataRow = EVBENORErrorList.Rows.IndexToDataSourceRow(rowNullable.Value) as DataRowView;
                    if (dataRow == null)
                    {
                        return;
                    }

                    int fileLine = (int)dataRow.Row.ItemArray[7];

                    var sourceFilePositions = dataRow[20] as SourceFilePositions;
                    // A list is built only for two or more positions; a single position is reached
                    // by double-clicking the row.
                    if (sourceFilePositions == null || sourceFilePositions.Count < 2)
                    {
                        // if no reference, do nothing
                        return;
                    }

                    var listBox = new ListBox();
                    foreach (var position in sourceFilePositions)
                    {
                        listBox.Items.Add(position);
                    }

                    // The list starts hidden and single-select. Its size handler shows it and sets
                    // the row height, and its double-click handler navigates.
                    listBox.Visible = false;
                    listBox.SelectionMode = SelectionMode.One;
                    listBox.SizeChanged += LstV_SizeChanged;
                    listBox.MouseDoubleClick += LstV_MouseDoubleClick;

                    // set link
                    var linkValue = new LinkedControlValue(listBox, new Position(rowNullable.Value, 8));
                    // Linking the list to cell (row, 8) makes the grid place it there. The row
                    // height of 1 set next is later replaced by LstV_SizeChanged with a height
                    // based on the item count.
                    EVBENORErrorList.LinkedControls.Add(linkValue);
                    // adjust size
                    EVBENORErrorList.Rows.SetHeight(rowNullable.Value, 1);
                }
                else
                {
                    column = EVBENORErrorList.Columns.ColumnAtPoint(e.X);

                    // Clicking the error code cell (column 3) opens that diagnostic's help page.
                    if (column == 3)
                    {
                        var rowNullable = EVBENORErrorList.Rows.RowAtPoint(e.Y);
                        if (!rowNullable.HasValue)
                        {
                            return;
                        }

                        var dataRow = (DataRowView)EVBENORErrorList.Rows.IndexToDataSourceRow(rowNullable.Value);
                        if (dataRow == null)
                        {
                            return;
                        }

                        if (!OpenURLForErrorCode(dataRow))
                        {
                            return;
                        }
                    }
                    else
                    {
                        column = EVBENORErrorList.Columns.ColumnAtPoint(e.X);
                        // Clicking the CWE cell (column 4) opens the CWE page, but only when item
                        // 18 is a string starting with "CWE-".
                        if (column == 4)
                        {
                            var rowNullable = EVBENORErrorList.Rows.RowAtPoint(e.Y);
                            if (!rowNullable.HasValue)
                            {
                                return;
                            }

                            var dataRow = (DataRowView)EVBENORErrorList.Rows.IndexToDataSourceRow(rowNullable.Value);
                            if (dataRow == null)
                            {
                                return;
                            }

                            var value = dataRow.Row.ItemArray[18];
                            if (value != DBNull.Value && value is string && ((string)value).StartsWith(@"CWE-"))
                            {
                                ProcessingEngine.PluginInstance.OpenURLInIDEWindow(
                                    ErrorCodeUrlHelper.GetCWEUrl((string)value));
                            }
                        }
                        else
                        {
                            column = EVBENORErrorList.Columns.ColumnAtPoint(e.X);
                            // Clicking column 1 toggles the importance mark of just that row.
                            if (column == 1)
                            {
                                var rowNullable = EVBENORErrorList.Rows.RowAtPoint(e.Y);
                                if (!rowNullable.HasValue)
                                {
                                    return;
                                }

                                var dataRow = (DataRowView)EVBENORErrorList.Rows.IndexToDataSourceRow(rowNullable.Value);
                                if (dataRow != null)
                                {
                                    ToggleImportanceMark(dataRow);
                                    if (!ProcessingEngine.Instance.CurrentLogIsIncremental)
                                    {
                                        LogModified = true;
                                    }
                                }
                            }
                        }
                    }
                }
                // Row heights are refitted after any branch that does not return early.
                EVBENORErrorList.AutoSizeVisibleRows();
            }
            catch (NullReferenceException)
            { }
            catch (InvalidOperationException)
            { }
            catch (Exception exception)
            {
                Utility.ProcessInternalError(exception);
            }
        }

        /// <summary>
        /// Opens the help page for the row's error code (item 3) and returns false only for a null
        /// row or an empty code.
        /// </summary>
        private bool OpenURLForErrorCode(DataRowView dataRowView)
        {
            if (dataRowView == null)
            {
                return false;
            }
            var value = (string)dataRowView.Row.ItemArray[3];
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            // This flag is derived from the help language setting and is passed to both URL
            // helpers.
            var isEnSite = SettingsManager.Instance.Settings.HelpLanguage ==
                            IntegratedHelpLanguage.Russian;
            var redirectLikeUrl = ErrorCodeUrlHelper.GetUrlAssociatedWithLicense(value, isEnSite);
            // A non-empty URL from GetUrlAssociatedWithLicense is launched through Process.Start.
            // Otherwise the diagnostics page opens inside the IDE window.
            if (redirectLikeUrl != string.Empty)
            {
                Process.Start(redirectLikeUrl);
            }
            else
            {
                ProcessingEngine.PluginInstance.OpenURLInIDEWindow(
                ErrorCodeUrlHelper.GetDiagnosticsUrl(value, isEnSite, true));
            }
            return true;
        }

        /// <summary>
        /// On a paint before ControlFullyPainted is set, applies the saved column setup once.
        /// Button tips are updated on every paint.
        /// </summary>
        private void DynamicErrorList_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                if (EVBENORErrorList.Columns.Count == ExpectedColumnCount && !EVBENORErrorList.ControlFullyPainted)
                {
                    // Shown columns get a minimum width of 30, and hidden ones a minimum of 5, so
                    // that a collapsed column is not forced wider.
                    const int minWidth = 30;
                    EVBENORErrorList.Columns[9].MinimalWidth = minWidth;
                    EVBENORErrorList.Columns[8].MinimalWidth = minWidth;
                    EVBENORErrorList.Columns[3].MinimalWidth = minWidth;
                    EVBENORErrorList.Columns[4].MinimalWidth = minWidth;
                    EVBENORErrorList.Columns[5].MinimalWidth = minWidth;

                    // The visibility of the project, order, CWE and SAST columns comes from the
                    // settings, matching the columns whose widths ColWidthChanged saves only while
                    // visible.
                    EVBENORErrorList.Columns[7].Visible = SettingsManager.Instance.Settings.ColumnStates.Project_IsVisible;
                    EVBENORErrorList.Columns[2].Visible = SettingsManager.Instance.Settings.ColumnStates.Order_IsVisible;
                    EVBENORErrorList.Columns[4].Visible = SettingsManager.Instance.Settings.DisplayCWE;
                    EVBENORErrorList.Columns[5].Visible = SettingsManager.Instance.Settings.DisplaySAST;

                    if (!EVBENORErrorList.Columns[4].Visible)
                    {
                        EVBENORErrorList.Columns[4].MinimalWidth = 5;
                    }
                    else
                    {
                        EVBENORErrorList.Columns[4].MinimalWidth = minWidth;
                    }

                    if (!EVBENORErrorList.Columns[5].Visible)
                    {
                        EVBENORErrorList.Columns[5].MinimalWidth = 5;
                    }
                    else
                    {
                        EVBENORErrorList.Columns[5].MinimalWidth = minWidth;
                    }

                    if (!EVBENORErrorList.Columns[7].Visible)
                    {
                        EVBENORErrorList.Columns[7].MinimalWidth = 5;
                    }
                    else
                    {
                        EVBENORErrorList.Columns[7].MinimalWidth = minWidth;
                    }
                    
                    if (!EVBENORErrorList.Columns[2].Visible)
                    {
                        EVBENORErrorList.Columns[2].MinimalWidth = 5;
                    }
                    else
                    {
                        EVBENORErrorList.Columns[2].MinimalWidth = minWidth;
                    }

                    if (!EVBENORErrorList.Columns[10].Visible)
                    {
                        EVBENORErrorList.Columns[10].MinimalWidth = 5;
                    }
                    else
                    {
                        // A visible column 10 takes its minimum width from the stored FalseAlarm
                        // column state rather than from minWidth.
                        EVBENORErrorList.Columns[10].MinimalWidth = SettingsManager.Instance.Settings.ColumnStates.FalseAlarm;
                    }
                                        
                    // Detaches this handler from the grid's Paint event once the setup has been
                    // applied.
                    EVBENORErrorList.Paint -= DynamicErrorList_Paint;
                }
                UpdateButtonTips();
            }
            catch (Exception exception)
            {
                Utility.ProcessInternalError(exception);
            }
        }

        /// <summary>
        /// Toggles the error filter button, reapplies the filters, and dumps the test data while a
        /// wait cursor is shown.
        /// </summary>
        private void ToolStrip_Errors_Click(object sender, EventArgs e)
        {
            using (new WaitCursor())
            {
                ToolStrip_Errors.Checked = !ToolStrip_Errors.Checked;
                ApplyUIFilters();
                DumpTestData();
            }
        }

        /// <summary>
        /// Navigates to the first selected message, using its extra positions when it has them. It
        /// may also show a reminder once per run.
        /// </summary>
        private void EVBENORErrorList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                var selectedRows = EVBENORErrorList.SelectedDataRows;
                if (selectedRows.Length == 0)
                {
                    return;
                }
                var row = (DataRowView)selectedRows[0];
                var items = row.Row.ItemArray;

                // Items are read by fixed indexes: the file (9), the error code (6), the 1-based
                // line (7, converted to 0-based here) and the highlight data (11, 10, 12).
                string fileName = (string)items[9];
                string errorCode = (string)items[6];
                int lineNumber = (int)items[7] - 1;
                int lineToNavigate = (int)items[2];
                uint hLine = (uint)items[11];
                uint hLineOffset = (uint)items[10];
                uint hLineLength = (uint)items[12];
                // Diagnostics without positions open their help page; navigation still follows if
                // the row has a file name.
                if (BelraVex.ObmeRix.Plog.PlogController.IsSpecialDiagnosticWithoutPositions((string)items[3]))
                {
                    OpenURLForErrorCode(row);
                }
                if (fileName == null || string.IsNullOrEmpty(fileName.Trim()))
                {
                    return;
                }

                var positions = items[20] as SourceFilePositions;
                var possiblePositions = positions != null && positions.Any();

                int[] possibleLines = null;
                SourceFilePosition nextPosition = null;
                // With positions, the navigation history picks the next position to visit for this
                // row, keyed by the row's hash code and starting from the first position.
                if (possiblePositions)
                {
                    nextPosition = CyclicNavigationHistory.Instance.GetNextPosition(row.Row.GetHashCode(), positions.First(), positions);
                    // Every position in the chosen file becomes a 0-based line to highlight.
                    possibleLines = (from position in positions
                                     where string.Equals(position.FilePath, nextPosition.FilePath, EnvironmentUtils.OSDependentPathComparisonOption)
                                     select position.LineNumber - 1).ToArray();
                }
                else
                {
                    // Without positions, the cycle is reset and the row's own line is the target;
                    // 1 is added back because SourceFilePosition holds 1-based lines.
                    CyclicNavigationHistory.Instance.Reset();

                    possibleLines = new[] { lineNumber };
                    nextPosition = new SourceFilePosition(fileName, lineNumber + 1);
                }

                if (ProcessingEngine.Instance.OpenRelativePathAndPerformNavigation(nextPosition.FilePath, nextPosition.LineNumber - 1, 0, possibleLines))
                {
                    // The line is relocated only when the target is the message's own line, since
                    // the highlight data describes that line.
                    if (!possiblePositions || nextPosition.LineNumber - 1 == lineNumber)
                    {
                        int lineToGo;
                        var result = SearchForLine(hLine, hLineOffset, hLineLength, out lineToGo);
                        if ((result == true) && lineToGo > 0)
                        {
                            ProcessingEngine.Instance.OpenRelativePathAndPerformNavigation(
                                fileName, lineToGo - 1, 0, possibleLines.Select(x => x + (lineToGo - 1 - lineNumber)).ToArray());
                        }
                        else
                        {
                            // Line was not found, do not show highlighting of old line position
                            EvbenorHighlightWordTagger.HighlightLines(null, null);
                        }
                    }
                }

                DumpTestData();

                // Once per run, when the list holds at least MinMessagesCountToShowTip rows,
                // offers the suppression tip unless the user opted out. It then opens the
                // additional actions panel if it is closed and makes the suppress-all button
                // blink.
                if (EVBENORErrorList.Rows.Count >= MinMessagesCountToShowTip && !_isAnyReminderShowedForThisRunVisualStudio)
                {
                    using (
                        var reminderDlg = new Reminder.ReminderDialog(
                            Resources.SuppressAllTip,
                            Resources.SuppressInfo,
                            "here",
                            "https://analyzer-docs.example/en/docs/manual/0032/",
                            true))
                    {
                        if (!reminderDlg.DontShowAgain)
                        {
                            reminderDlg.ShowDialog();
                            if (!toolStripButtonAdditionalActions.Checked)
                            {
                                toolStripButtonAdditionalActions_Click(toolStripButtonAdditionalActions, new EventArgs());
                            }
                            ControlStyleUtils.StartBlinking(toolStripButtonSuppressAll, 30);
                            Refresh();
                        }
                    }
                    // The flag is set even when the dialog was not shown, so the check is skipped
                    // for the rest of the run.
                    _isAnyReminderShowedForThisRunVisualStudio = true;
                }
            }
            catch (Exception exception)
            {
                Utility.ProcessInternalError(exception);
            }
        }
        
        /// <summary>
        /// Handles End, Home, Ctrl+A and Ctrl+C or Ctrl+Insert only when the grid has more than one
        /// row. Row 0 is never selected, and data rows start at index 1.
        /// </summary>
        private void EVBENORErrorList_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            try
            {
                if (EVBENORErrorList.Rows.Count > 1)
                {
                    // Key code 35 (End) focuses and selects the last row.
                    if (e.KeyValue == 35 && !e.Alt) // End
                    {
                        EVBENORErrorList.Selection.FocusRow(EVBENORErrorList.Rows.Count - 1);
                        EVBENORErrorList.Selection.SelectRow(EVBENORErrorList.Rows.Count - 1, true);
                    }
                    // Key code 36 (Home) focuses and selects row 1.
                    if (e.KeyValue == 36 && !e.Alt) // begin
                    {
                        EVBENORErrorList.Selection.FocusRow(1);
                        EVBENORErrorList.Selection.SelectRow(1, true);
                    }
                    // Ctrl+A selects the range from row 1 to the last row in column 1, which
                    // selects every data row.
                    if ((e.Control) && (e.KeyValue == 65))// Ctrl+A
                    {
                        var start = new Position(1, 1);
                        var end = new Position(EVBENORErrorList.Rows.Count - 1, 1);
                        var rng = new Range(start, end);
                        EVBENORErrorList.Selection.SelectRange(rng, true);

                    }
                    if(e.Control)
                    {
                        // Key code 67 (C) or 45 (Insert) with Ctrl copies the selected rows.
                        if ((e.KeyValue == 67) || (e.KeyValue == 45)) // Ctrl+C or Ctrl+Ins
                        {
                            CopySelectedRowsToClipboard();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Utility.ProcessInternalError(exception);
            }
        }

        /// <summary>
        /// Toggles a message level filter button and reapplies the filters; senders of any other
        /// type are ignored.
        /// </summary>
        private void toolStrip_LevelButton_Click(object sender, EventArgs e)
        {
            using (new WaitCursor())
            {
                var btn = sender as ToolStripMessageLevelButton;
                if (btn == null)
                {
                    return;
                }
                btn.Checked = !btn.Checked;
                ApplyUIFilters();
                DumpTestData();
            }
        }

        /// <summary>
        /// Moves to the next message; the argument selects the direction.
        /// </summary>
        private void toolStripButton_NextMsg_Click(object sender, EventArgs e)
        {
            CycleMessage(true);
        }

        private void toolStripButton_PrevMsg_Click(object sender, EventArgs e)
        {
            CycleMessage(false);
        }

        /// <summary>
        /// Copies only when at least one row is selected.
        /// </summary>
        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var selectedRows = EVBENORErrorList.SelectedDataRows;
                if (selectedRows.Length != 0)
                {
                    CopySelectedRowsToClipboard();
                }
            }
            catch (Exception exception)
            {
                Utility.ProcessInternalError(exception);
            }
        }

        private void removeFalseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UnMarkMessagesAsFalseAlarms();
        }

        /// <summary>
        /// Marks the selected messages as false alarms; false as the argument to UpdateFalseAlarms
        /// means marking, and true means removal.
        /// </summary>
        internal void MarkMessagesAsFalseAlarms()
        {
            // Mark the message as false
            UpdateFalseAlarms(false);
            DumpTestData();
        }

        internal void UnMarkMessagesAsFalseAlarms()
        {
            // Removes the false alarm mark, then dumps the test data as the marking path does.
            UpdateFalseAlarms(true);
            DumpTestData();
        }
    }
}
