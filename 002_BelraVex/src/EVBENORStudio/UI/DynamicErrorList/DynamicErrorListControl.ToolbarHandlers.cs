using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Formatting;

using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Plog;
using BelraVex.ObmeRix.Suppression;
using BelraVex.ObmeRix.Tagging;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    public partial class DynamicErrorListControl : UserControl
    {
        /// <summary>
        /// Takes the selected messages back out of the suppression base. The isSuppress argument
        /// passed to ProcessSelectedMessages is the local wasAnalitycsProcessingError, which is
        /// false at the call, so MarkMessage only acts on messages whose IsRetired is true, and
        /// RemoveMessageFromBase is the callback applied to each one.
        /// </summary>
        internal void RemoveFromRetiredMessages()
        {
            try
            {
                // In folder view mode the command does nothing and no dialog is shown.
                if (ProcessingEngine.PluginInstance.CheckFolderViewMode()) { return; }
                var selectedDataRows = EVBENORErrorList.SelectedDataRows;
                int[] previous_selection = null;
                // Grid row indexes are captured before any change, so AfterProcessSelectedMessages
                // can reselect the same positions once the filters have rebuilt the grid.
                SourceGrid.RangeRegion region = EVBENORErrorList.Selection.GetSelectionRegion();
                if (region != null)
                    previous_selection = region.GetRowsIndex();
                var selCount = selectedDataRows.Length;
                if (selCount == 0)
                    return;

                // More than MinMessagesCountToShowTip selected rows are refused outright with a
                // tip; selecting exactly that many is still allowed.
                if (selCount > MinMessagesCountToShowTip)
                {
                    Utility.InformationMessage(String.Format(Resources.RetiredTooManySelected, MinMessagesCountToShowTip));
                    return;
                }
                // From SuppressOrFalseAlarmMaxCountSelectedWarningsForMessage rows upward the user
                // must confirm, and the prompt includes the row count; answering No aborts before
                // any change is made.
                if (selCount >= SuppressOrFalseAlarmMaxCountSelectedWarningsForMessage &&
                    Utility.QuestionMessage(String.Format(Resources.SuppressMessagesRemove, selCount)) == DialogResult.No)
                    return;

                bool wasAnalitycsProcessingError = false;
                bool hasSpecialDiagnosticWithoutPositions = false;
                int affectedRowsCount;
                // Only the base update runs under the wait cursor; the refiltering and dialogs in
                // AfterProcessSelectedMessages come after it.
                using (new WaitCursor())
                    affectedRowsCount = ProcessSelectedMessages(
                        selectedDataRows, wasAnalitycsProcessingError,
                        RemoveMessageFromBase, out hasSpecialDiagnosticWithoutPositions);

                // The third argument is the same false value used above, so the status bar text
                // takes the removal wording and the link dialog about unsuppressible diagnostics
                // is not shown.
                AfterProcessSelectedMessages(
                    affectedRowsCount, previous_selection,
                    wasAnalitycsProcessingError, hasSpecialDiagnosticWithoutPositions);
            }
            catch (MessageBaseException MBEx)
            {
                // Errors from the message base are shown to the user as a plain error dialog,
                // while any other exception goes to the internal error handler.
                Utility.ErrorMessage(MBEx.Message, EnvironmentUtils.GetAppName());
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
        }

        private void removeFromRetiredMessagesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.RemoveFromRetiredMessages();
        }

        /// <summary>
        /// Adds the selected messages to the suppression base. The local
        /// wasSpecialDiagnosticWithoutPositionMessage stays true and is passed as isSuppress, so
        /// messages that are already retired are skipped and AddMessageToBase is applied to the
        /// rest.
        /// </summary>
        internal void AddSelectedMessagesToSuppressionBase()
        {
            try
            {
                int selCount = 0;
                int[] previous_selection = null;
                SourceGrid.RangeRegion region = EVBENORErrorList.Selection.GetSelectionRegion();
                if (region != null)
                    previous_selection = region.GetRowsIndex();
                bool wasAnalitycsProcessingError = false;
                int affectedRowsCount = 0;
                // Holds true for the whole method and serves as the isSuppress flag of both calls
                // below.
                bool wasSpecialDiagnosticWithoutPositionMessage = true;
                using (new WaitCursor())
                {
                    // The folder view check sits inside the wait cursor block here; returning from
                    // it still disposes the cursor object.
                    if (ProcessingEngine.PluginInstance.CheckFolderViewMode()) { return; }

                    var selectedDataRows = EVBENORErrorList.SelectedDataRows;
                     selCount = selectedDataRows.Length;
                    if (selCount == 0)
                        return;
                    if (selCount > MinMessagesCountToShowTip)
                    {
                        Utility.InformationMessage(String.Format(Resources.RetiredTooManySelected, MinMessagesCountToShowTip));
                        return;
                    }
                    // The confirmation text here has no count in it, unlike the one used for
                    // removal.
                    if (selCount >= SuppressOrFalseAlarmMaxCountSelectedWarningsForMessage &&
                        Utility.QuestionMessage(Resources.SuppressMessagesConfirmation) == DialogResult.No)
                        return;

                    // The out value reports whether any selected row has a diagnostic code that
                    // PlogController treats as special without positions; it lands in
                    // wasAnalitycsProcessingError and is passed on as the last argument below.
                    affectedRowsCount = ProcessSelectedMessages(
                        selectedDataRows, wasSpecialDiagnosticWithoutPositionMessage,
                        AddMessageToBase,
                        out wasAnalitycsProcessingError);
                }


                // isSuppress is true here, so the status bar shows the add wording and, if a
                // special diagnostic was among the rows, the dialog linking to the false-positive
                // suppression help is shown.
                AfterProcessSelectedMessages(
                    affectedRowsCount, previous_selection,
                    wasSpecialDiagnosticWithoutPositionMessage, wasAnalitycsProcessingError);
            }
            catch (MessageBaseException MBEx)
            {
                Utility.ErrorMessage(MBEx.Message, EnvironmentUtils.GetAppName());
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
        }

        private void addSelectedMessagesToSuppressionBaseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.AddSelectedMessagesToSuppressionBase();
        }

        /// <summary>
        /// Applies ProcessMessageInBase to each selected message with the suppress file paths that
        /// fit it, saves every project base, updates the retired state in the log, and returns how
        /// many distinct messages changed. The callback returns true when the message was changed
        /// in the base, and only those messages are counted. isSuppress is the target state: true
        /// marks messages as retired, false unmarks them.
        /// </summary>
        private int ProcessSelectedMessages(
            object[] sel_rows,
            bool isSuppress,
            Func<ErrorInfo, IEnumerable<string>, string, bool> ProcessMessageInBase,
            out bool hasSpecialDiagnosticWithoutPositions)
        {
            // Throws if a non-transient row is no longer in the table, so a stale grid aborts the
            // command before any base is touched.
            var messagesInBase = SortRowsByProject(sel_rows, out var undiscoveredSuppressFiles, out hasSpecialDiagnosticWithoutPositions);
            List<ErrorInfo> markedMessages = new List<ErrorInfo>();

            // Local helper shared by the branches below; it closes over isSuppress, the callback
            // and markedMessages.
            void MarkMessage(ErrorInfo errorInfo, IEnumerable<string> solutionSuppressPaths, string projectName)
            {
                // A message already in the target state (IsRetired equal to isSuppress) or
                // produced by the transient analyzer is left alone and not counted.
                if (errorInfo.IsRetired == isSuppress || errorInfo.AnalyzerType == AnalyzerType.Transient)
                    return;
                if (ProcessMessageInBase(errorInfo, solutionSuppressPaths, projectName))
                    markedMessages.Add(errorInfo);
            }
            // Messages with no project are filed under the project group file name without its
            // extension, for example "Game" for a group file "Game.uproject".
            var projectGroup = ProcessingEngine.PluginInstance.GetProjectGroupFilename();
            var unrealProjectName = Path.GetFileNameWithoutExtension(projectGroup);
            // When at least one selected message names a project, each project uses its own
            // suppress files, and only messages with no project fall back to the solution-wide
            // files.
            if (messagesInBase.Count > 0)
            {
                foreach (var messageInBase in messagesInBase)
                {
                    // A message listed under several projects is handled once for each of them,
                    // each time with that project's paths.
                    var projectSuppressPaths = ProcessingEngine.PluginInstance.GetSuppressFilePathsForProject(messageInBase.Key);
                    foreach (var messageInfo in messageInBase.Value)
                        MarkMessage(messageInfo.Item2, projectSuppressPaths, messageInBase.Key);
                }
                // If the solution has no suppress files, messages without a project are left
                // unmarked here and no message is shown.
                if (undiscoveredSuppressFiles.Count > 0)
                {
                    var solutionSuppressPaths = ProcessingEngine.PluginInstance.GetSolutionSuppressPaths();
                    if (solutionSuppressPaths.Count() != 0)
                    {
                        foreach (var messageInBase in undiscoveredSuppressFiles)
                            MarkMessage(messageInBase.Item2, solutionSuppressPaths, unrealProjectName);
                    }
                }
            }
            else
            {
                // When no selected message names any project, everything goes to the
                // solution-level suppress files; if there are none, the user is told and 0 is
                // returned without saving anything.
                var solutionSuppressPaths = ProcessingEngine.PluginInstance.GetSolutionSuppressPaths();
                if (solutionSuppressPaths.Count() == 0)
                {
                    // The wording depends on whether the solution is an Unreal Engine one.
                    if (Utility.IsUnrealEngineSolution())
                        Utility.InformationMessage(Resources.UnrealEngineSolutionSuppressFileNotFound);
                    else
                        Utility.InformationMessage(Resources.SuppressFileSolutionNotFoundSelected);

                    return 0;
                }

                // Rows are converted again from the raw selection, because the project map is
                // empty in this branch.
                foreach (DataRowView row in sel_rows)
                {
                    var message = DataTableUtils.ConvertDataRowtoErrorInfo(row.Row);
                    MarkMessage(message, solutionSuppressPaths, unrealProjectName);
                }
            }

            // Saving happens even when no message was marked, after all callbacks have run.
            ProcessingEngine.RetiredMessageBase.SaveAllProjects();

            // A message handled under several projects can be added more than once; Distinct
            // collapses those entries before the log update and the count. The query is lazy, but
            // markedMessages is not changed afterwards, so both enumerations see the same items.
            var distinctMarketMesage = markedMessages.Distinct();
            // A failure while writing the retired state to the log is reported with its own
            // dialog; the count is still returned.
            SetRetiredInPlog(distinctMarketMesage, isSuppress, out var wasAnalitycsProcessingError);
            if (wasAnalitycsProcessingError)
                Utility.ErrorMessage(Resources.SuppressFilesError, EnvironmentUtils.GetAppName());

            // This count feeds the status bar text, so a message handled under two projects is
            // usually reported once.
            return distinctMarketMesage.Count();
        }

        /// <summary>
        /// Brings the grid and status bar up to date after a suppression change. Filters are
        /// reapplied first so rows that changed state move or vanish, then the old selection
        /// indexes are reselected. isSuppress picks between add and remove wording.
        /// </summary>
        private void AfterProcessSelectedMessages(
            int rowsCount, 
            int[] selectedIndexes, 
            bool isSuppress,
            bool hasSpecialDiagnosticWithoutPositions)
        {
            // Reapplying the global filters rebuilds the visible rows, which is why selection is
            // restored only after this step.
            ApplyGlobalFilters();
            DumpTestData();
            ProcessingEngine.Instance.ResetIgnoreRiteredBaseErrorsFlag();
            // Zero changed rows leave the status bar as it is; one row uses the singular text, for
            // example 3 rows yields the plural text formatted with 3.
            if (rowsCount != 0)
            {
                string message;
                if (rowsCount == 1)
                    message = message = isSuppress ? Resources.StatusBarAddSuppression : Resources.StatusBarDelSuppression;
                else
                {
                    message = isSuppress 
                        ? string.Format(Resources.StatusBarAddSuppressions, rowsCount)
                        : string.Format(Resources.StatusBarDelSuppressions, rowsCount);
                }
                ProcessingEngine.PluginInstance.StatusBarSetMessage(message);

            }
            // The indexes are positions in the grid, not row identities, so after filtering they
            // may point at different messages.
            RestoreSelection(selectedIndexes);

            // The non-short-circuit & is used, but both operands are plain bools, so the result
            // matches &&.
            if (isSuppress & hasSpecialDiagnosticWithoutPositions)
            {
                Utility.LinkInformationMessage(
                    Resources.SomeAnalyzerWarningsCannotBeSuppressed,
                    Resources.SupressionOfFalsePositivesWarningsURL,
                    "separate .pvsconfig files");
            }

        }

        /// <summary>
        /// Groups the selected rows by project name, returning a case-insensitive map from project
        /// to its row and message pairs. Rows whose message lists no project go to
        /// undiscoveredSuppressFiles instead, and the out flag records whether any message has a
        /// special diagnostic code without positions.
        /// </summary>
        private Dictionary<string, IList<Tuple<DataRow, ErrorInfo>>> SortRowsByProject(
            IEnumerable<Object> selRows,
            out IList<Tuple<DataRow, ErrorInfo>> undiscoveredSuppressFiles,
            out bool hasSpecialDiagnosticWithoutPositions)
        {
            undiscoveredSuppressFiles = new List<Tuple<DataRow, ErrorInfo>>();
            // Keys ignore case, so a message listing "Core" and "core" is added twice to the same
            // list.
            var sortedRows = new Dictionary<string, IList<Tuple<DataRow, ErrorInfo>>>(StringComparer.OrdinalIgnoreCase);

            hasSpecialDiagnosticWithoutPositions = false;
            foreach (DataRowView row in selRows)
            {
                var message = DataTableUtils.ConvertDataRowtoErrorInfo(row.Row);
                //  Ignore the message if it is no longer present because the table is not up-to-date
                if (_plogController.RowIsPresentInTable(row.Row) == false)
                {
                    // Transient messages that have vanished from the table are skipped quietly;
                    // any other vanished row throws and ends the whole command.
                    if (message.AnalyzerType != AnalyzerType.Transient)
                        throw new EVBENORStudioException(Resources.DataSourceOutOfSync);
                    continue;
                }

                // Once the flag is set, the lookup is skipped for the rest of the rows.
                if (!hasSpecialDiagnosticWithoutPositions && PlogController.IsSpecialDiagnosticWithoutPositions(message.ErrorCode))
                    hasSpecialDiagnosticWithoutPositions = true;

                // A message with no project names lands only in the undiscovered list, since the
                // loop below has nothing to iterate.
                if (message.ProjectNames.Count == 0)
                {
                    undiscoveredSuppressFiles.Add(Tuple.Create(row.Row, message));
                }
                // A message with two projects appears in two lists, which is why
                // ProcessSelectedMessages later removes duplicates.
                foreach (string projectName in message.ProjectNames)
                {
                    if (sortedRows.ContainsKey(projectName))
                        sortedRows[projectName].Add(Tuple.Create(row.Row, message));
                    else
                        sortedRows.Add(projectName, new List<Tuple<DataRow, ErrorInfo>>() { Tuple.Create(row.Row, message) });
                }
            }

            return sortedRows;
        }

        private void markSelectedErrorsAsFalseAlarmsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.MarkMessagesAsFalseAlarms();
        }


        /// <summary>
        /// Each analyzer filter button works the same way: flip its Checked state, then reapply the
        /// UI filters under a wait cursor.
        /// </summary>
        private void toolStripButton_64_Click(object sender, EventArgs e)
        {
            using (new WaitCursor())
            {
                // The toggle happens before ApplyUIFilters, so the filters run with the new button
                // state.
                this.toolStripButton_64.Checked = !this.toolStripButton_64.Checked;
                ApplyUIFilters();
                DumpTestData();
            }
        }

        private void toolStripButton_CS_Click(object sender, EventArgs e)
        {
            using (new WaitCursor())
            {
                this.toolStripButton_CS.Checked = !this.toolStripButton_CS.Checked;
                ApplyUIFilters();
                DumpTestData();
            }
        }

        private void toolStripButton_MISRA_Click(object sender, EventArgs e)
        {
            using (new WaitCursor())
            {
                this.toolStripButton_MISRA.Checked = !this.toolStripButton_MISRA.Checked;
                ApplyUIFilters();
                DumpTestData();
            }
        }

        private void toolStripButton_AUTOSAR_Click(object sender, EventArgs e)
        {
            using (new WaitCursor())
            {
                this.toolStripButton_AUTOSAR.Checked = !this.toolStripButton_AUTOSAR.Checked;
                ApplyUIFilters();
                DumpTestData();
            }
        }

        private void toolStripButton_OWASP_Click(object sender, EventArgs e)
        {
            using (new WaitCursor())
            {
                this.toolStripButton_OWASP.Checked = !this.toolStripButton_OWASP.Checked;
                ApplyUIFilters();
                DumpTestData();
            }
        }

        private void toolStripButton_Gen_Click(object sender, EventArgs e)
        {
            using (new WaitCursor())
            {
                this.toolStripButton_Gen.Checked = !this.toolStripButton_Gen.Checked;
                ApplyUIFilters();
                DumpTestData();
            }
        }

        private void toolStripButton_OP_Click(object sender, EventArgs e)
        {
            using (new WaitCursor())
            {
                this.toolStripButton_OP.Checked = !this.toolStripButton_OP.Checked;
                ApplyUIFilters();
                DumpTestData();
            }
        }

        /// <summary>
        /// Shows or hides a grid column for the menu item that raised the event, writing the new
        /// state into the settings first. The item's Checked value is read as the state before the
        /// click, and the negation is stored; EVBENORContextMenuStrip_Opened sets Checked from
        /// these same settings each time the menu opens.
        /// </summary>
        private void SetColumnVisibilityHandler(Object sender, EventArgs e)
        {
            try
            {
                // A sender that is not a ToolStripMenuItem becomes null and fails on the next
                // line, and the catch below reports it as an internal error.
                var senderMenuItem = (sender as ToolStripMenuItem);
                var isVisible = senderMenuItem.Checked;
                int columnIndex = -1;
                int oldColumnWidth = -1;
                // The stored column width is passed along so the grid can restore it when the
                // column is shown again. A sender that matches none of the four items leaves both
                // values at -1.
                if (senderMenuItem.Equals(this.projectsToolStripMenuItem))
                {
                    columnIndex = (int)EVBENORDataGrid.ColumnIndexes.ProjectColumnIndex;
                    oldColumnWidth = SettingsManager.Instance.Settings.ColumnStates.Project;
                    SettingsManager.Instance.Settings.ColumnStates.Project_IsVisible = !isVisible;
                }
                else if (senderMenuItem.Equals(this.iDToolStripMenuItem))
                {
                    columnIndex = (int)EVBENORDataGrid.ColumnIndexes.OrderColumnIndex;
                    oldColumnWidth = SettingsManager.Instance.Settings.ColumnStates.Order;
                    SettingsManager.Instance.Settings.ColumnStates.Order_IsVisible = !isVisible;
                }
                else if (senderMenuItem.Equals(this.cWEIDToolStripMenuItem))
                {
                    columnIndex = (int)EVBENORDataGrid.ColumnIndexes.CWEColumnIndex;
                    oldColumnWidth = SettingsManager.Instance.Settings.ColumnStates.CWE;
                    SettingsManager.Instance.Settings.DisplayCWE = !isVisible;
                }
                else if (senderMenuItem.Equals(this.sASTToolStripMenuItem))
                {
                    columnIndex = (int)EVBENORDataGrid.ColumnIndexes.SASTColumnIndex;
                    oldColumnWidth = SettingsManager.Instance.Settings.ColumnStates.SAST;
                    SettingsManager.Instance.Settings.DisplaySAST = !isVisible;
                }

                // The fourth argument is passed as true for every column.
                EVBENORErrorList.SetColumnVisibility(columnIndex, oldColumnWidth, !isVisible, true);
                RefreshButtonAndColumnVisibility();
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
        }

        /// <summary>
        /// Toggles between full and short file paths in the file column using the same negation of
        /// Checked as SetColumnVisibilityHandler, then saves the settings at once and repaints.
        /// </summary>
        private void ShowFullPathToFile(Object sender, EventArgs e)
        {
            var senderMenuItem = (sender as ToolStripMenuItem);
            var isVisible = senderMenuItem.Checked;
            // There is no try block here, so a sender that is not a ToolStripMenuItem ends in an
            // unhandled exception.
            SettingsManager.Instance.Settings.ColumnStates.File_IsFullPath = !isVisible;

            SettingsManager.Instance.Save();
            this.Refresh();
        }

        /// <summary>
        /// Switches retired messages between being kept apart and being shown in the error list,
        /// relabeling the button to match the state it will move to.
        /// </summary>
        private void ShowHideSuppressMessages(Object sender, EventArgs e)
        {
            var senderMenuItem = (sender as ToolStripButton);
            // If retired messages are kept apart now, the button becomes the "hide" button and
            // they are brought into the list; otherwise the reverse happens.
            if (_plogController.RetiredMessagesAreSeparated)
            {
                senderMenuItem.Text = Resources.ButtonHideSuppressMessagesText;

                EnableRetiredMessagesInErrorList(true);
                RefreshErrorList();
            } else
            {
                senderMenuItem.Text = Resources.ButtonShowSuppressMessagesText;

                EnableRetiredMessagesInErrorList(false);
                RefreshErrorList();
            }
        }

        private void addTODOItemToTaskListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var selectedDataRows = EVBENORErrorList.SelectedDataRows;
                // Here the limit is reached at MinMessagesCountToShowTip itself, whereas the
                // suppression commands only refuse above that number.
                if (selectedDataRows.Length >= MinMessagesCountToShowTip)
                {
                    Utility.InformationMessage(Resources.TooManySelected);
                    return;
                }
                foreach (DataRowView row in selectedDataRows)
                {
                    DataRow dataRow = row.Row;
                    var message = DataTableUtils.ConvertDataRowtoErrorInfo(dataRow);
                    // Rows with no error code, no file, the renew marker as code, or transient
                    // analyzer output cannot take a mark and are skipped.
                    if (String.IsNullOrWhiteSpace(message.ErrorCode) || 
                        String.IsNullOrWhiteSpace(message.FileName) || 
                        message.ErrorCode == Resources.RenewMarker ||
                        message.AnalyzerType == AnalyzerType.Transient)
                        continue;
                    // The path is made absolute against the project group directory before the
                    // mark is placed; a null result becomes an empty string.
                    message.FileName = SettingsManager.Instance.Settings.TransformPathToAbsolute(message.FileName, ProcessingEngine.PluginInstance.GetProjectGroupDirectory()) ?? string.Empty;
                    var code = ProcessingEngine.PluginInstance.PlaceTODOMArkInCode(message);
                    // When no code comes back, the selection moves to the grid row after the
                    // current one and the loop stops; rows handled before it keep their changes.
                    if (code == null)
                    {
                        int curIndex = EVBENORErrorList.Rows.DataSourceRowToIndex(row);
                        EVBENORErrorList.Selection.ResetSelection(true);
                        EVBENORErrorList.Selection.SelectRow(curIndex + 1, true);
                        EVBENORErrorList.Selection.FocusRow(curIndex + 1);
                        return;
                    }
                    // The hash is written straight into the underlying full table, not into the
                    // view row.
                    var hash = ErrorInfo.GetHashCodeEVBENOR(code);
                    _plogController.ModifyUnderlyingFullTable(dataRow, (int)ConstValues.ColumnIndexes.OwnerCodeIndexFull, hash);

                }
            }
            catch(Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
        }

        /// <summary>
        /// Hides every message with the owner code of the single selected row by adding that code
        /// to the disabled detectable errors, then moves the selection to a sensible neighbor.
        /// Anything other than exactly one selected row only shows a hint.
        /// </summary>
        private void AddToUndetectMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var rows = EVBENORErrorList.SelectedDataRows;
                if (rows.Length == 1)
                {
                    foreach (DataRowView row in rows)
                    {
                        bool removed = false;
                        DataRowView newRow = null;
                        DataRow dataRow = row.Row;
                        
                        int curIndex = EVBENORErrorList.Rows.DataSourceRowToIndex(row);
                        // The code is read by column index from the row's ItemArray and cast to
                        // string.
                        string str = (string)dataRow.ItemArray[(int)ConstValues.ColumnIndexes.OwnerCodeIndex];

                        // A row with an empty code is ignored, with no prompt.
                        if (!String.IsNullOrEmpty(str))
                        {
                            var userChoise = Utility.QuestionMessage(String.Format(Resources.HideAllConfirm, str));
                            // Any answer but Yes returns before the settings or the grid are
                            // touched.
                            if (userChoise == DialogResult.Yes)
                            {
                                // Scans forward from the selected row, reading the code two grid
                                // rows ahead, until a row with a non-empty code that differs from
                                // str ignoring case is found; that row is where the selection goes
                                // after filtering. The read is skipped while curIndex is 1 or
                                // less, and newRow keeps the last row read if the scan runs out.
                                for(; curIndex  < EVBENORErrorList.Rows.Count - 2; ++curIndex )
                                {
                                    string newCode = String.Empty;
                                    if (curIndex  > 1 && curIndex  < EVBENORErrorList.Rows.Count - 2)
                                        newRow = (DataRowView)EVBENORErrorList.Rows.IndexToDataSourceRow(curIndex  + 2);
                                    if (newRow != null)
                                        newCode = (String)newRow.Row.ItemArray[(int)ConstValues.ColumnIndexes.OwnerCodeIndex];
                                    if (!String.IsNullOrEmpty(newCode) && !str.Equals(newCode, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        removed = true;
                                        break;
                                    }
                                }
                                // The code is passed with false to ModifyDetactableErrors, then
                                // the filters are reapplied and the settings saved, so the hidden
                                // rows disappear before the new selection is set.
                                SettingsUtils.ModifyDetactableErrors(ref SettingsManager.Instance.Settings.DisableDetectableErrors, str, false);
                                ApplyGlobalFilters();
                                SettingsManager.Instance.Save();
                            }
                            else
                            {
                                return;
                            }

                            // The neighbor's index is looked up after filtering, since hiding rows
                            // shifts the grid indexes.
                            if (removed)
                            {
                                EVBENORErrorList.Selection.FocusRow(EVBENORErrorList.Rows.DataSourceRowToIndex(newRow) + 1);
                                EVBENORErrorList.Selection.SelectRow(EVBENORErrorList.Rows.DataSourceRowToIndex(newRow) + 1, true);
                            }
                            else if (EVBENORErrorList.Rows.Count > 2)
                            {
                                // With no neighbor found and more than two grid rows left, the
                                // last row gets focus and selection.
                                EVBENORErrorList.Selection.FocusRow(EVBENORErrorList.Rows.Count - 1);
                                EVBENORErrorList.Selection.SelectRow(EVBENORErrorList.Rows.Count - 1, true);
                            }
                        }
                    }
                }
                else
                    Utility.InformationMessage(Resources.SelectOneMessage);

            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }

        }

        /// <summary>
        /// Fills a drop-down with the file path followed by each of its parent directories, and
        /// returns false when the path is empty or its separator cannot be found. Each step removes
        /// the last path element, and the final, shortest entry is left out. Example
        /// "C:\src\main.cpp" gives "C:\src\main.cpp", "C:\src\" and "C:\", the empty remainder
        /// being dropped.
        /// </summary>
        private bool FillDropDowItemsWithAllSubDirs(ToolStripDropDownItem dropDownBase, string filePath)
        {
            
            if (filePath != null && !string.IsNullOrEmpty(filePath.Trim()))
            {
                // A leading "|?|" marker is removed before the path is split.
                filePath = filePath.StartsWith("|?|") ? filePath.Substring("|?|".Length) : filePath;
                var fileName = Path.GetFileName(filePath);
                var directoryPath = Path.GetDirectoryName(filePath);
                // Works out the single separator that sits between the directory and the file
                // name. For "C:\src\main.cpp" the name is "main.cpp" and the directory "C:\src",
                // so the text left over is "\".
                var middleDirPath = filePath.Substring(0, filePath.Length - fileName.Length).Substring(directoryPath.Length);

                // If the leftover text is not exactly one separator character, the path cannot be
                // split this way and no items are added.
                if (middleDirPath.Length != 1 || 
                    middleDirPath[0] != Path.DirectorySeparatorChar &&
                    middleDirPath[0] != Path.AltDirectorySeparatorChar)
                    return false;

                // A relative path gets the separator prepended, so "src\main.cpp" becomes
                // "\src\main.cpp" and the Dots prefix below is put in front of every item.
                if (!Path.IsPathRooted(filePath))
                    filePath = middleDirPath + filePath;

                var items = new List<ToolStripDropDownItem>();
                var firstPrefix = filePath.StartsWith(middleDirPath) ? Dots : string.Empty;
                var pathTail = filePath;
                string[] parts;
                string lastPart;
                int removingLength;
                // Each pass adds the current tail, then cuts off its last element, plus a trailing
                // separator when there is one. For "\src\main.cpp" the tails run "\src\main.cpp",
                // "\src\" and "\", then the split comes back empty and the loop breaks.
                do
                {
                    items.Add(new ToolStripMenuItem(firstPrefix + pathTail));

                    parts = pathTail.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                    lastPart = parts.LastOrDefault();
                    if (lastPart == null)
                        break;

                    // A tail that ends with the separator is a directory, so the separator goes
                    // along with its last name; otherwise only the file name is cut off.
                    removingLength = pathTail.EndsWith(middleDirPath) ? lastPart.Length + middleDirPath.Length : lastPart.Length;
                    pathTail = pathTail.Substring(0, pathTail.Length - removingLength);
                }
                while (parts.Length != 0);
                
                // A single item is kept as it is; with more than one, the last and shortest entry
                // is dropped.
                dropDownBase.DropDownItems.AddRange((items.Count() <= 1 ? items : items.Take(items.Count() - 1)).ToArray());

                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the drop-down when it closes, so the next opening builds its items fresh instead
        /// of adding to the old ones.
        /// </summary>
        private void toolStripButtonDontCheckFiles_DropDownClosed(object sender, EventArgs e)
        {
            var senderDropDownButton = sender as ToolStripDropDownButton;
            if (senderDropDownButton == null)
                return;

            // This pairs with the opening handler, which only ever adds items.
            senderDropDownButton.DropDownItems.Clear();
        }

        /// <summary>
        /// Fills the drop-down from the full path of the only selected row; with any other
        /// selection count it opens empty.
        /// </summary>
        private void toolStripButtonDontCheckFiles_DropDownOpening(object sender, EventArgs e)
        {
            var senderDropDownButton = sender as ToolStripDropDownButton;
            if (senderDropDownButton == null)
                return;

            var rows = EVBENORErrorList.SelectedDataRows;
            // The path is read by column index from the row's ItemArray.
            if (rows.Length == 1)
            {
                var baseDir = ProcessingEngine.PluginInstance.GetProjectGroupDirectory();
                var row = (DataRowView)rows.First();
                var dataRow = row.Row;
                var curFilePath = (String)dataRow.ItemArray[(int)ConstValues.ColumnIndexes.PathIndexFull];

                FillDropDowItemsWithAllSubDirs(senderDropDownButton, curFilePath);
            }
        }

        /// <summary>
        /// Runs each time the context menu opens, setting check marks from the settings and
        /// visibility or enabled state from the current rows and selection.
        /// </summary>
        private void EVBENORContextMenuStrip_Opened(object sender, EventArgs e)
        {
            try
            {
                var columnStates = SettingsManager.Instance.Settings.ColumnStates;
                this.iDToolStripMenuItem.Checked = columnStates.Order_IsVisible;
                this.projectsToolStripMenuItem.Checked = columnStates.Project_IsVisible;
                this.cWEIDToolStripMenuItem.Checked = SettingsManager.Instance.Settings.DisplayCWE;
                this.sASTToolStripMenuItem.Checked = SettingsManager.Instance.Settings.DisplaySAST;
                this.showFullPathFileItem.Checked = columnStates.File_IsFullPath;
                // Visibility is tied to there being more than one grid row.
                var isNonZeroRows = (EVBENORErrorList.Rows.Count > 1);

                this.navigateToIDToolStripMenuItem.Visible = isNonZeroRows;

                var selectedDataRows = EVBENORErrorList.SelectedDataRows;
                SourceGrid.RangeRegion region = EVBENORErrorList.Selection.GetSelectionRegion();

                var isArrOfMsgs = (selectedDataRows.Length != 0);

                this.copyToolStripMenuItem.Visible = isArrOfMsgs;

                this.markSelectedErrorsAsFalseAlarmsToolStripMenuItem.Enabled = isArrOfMsgs;
                this.addSelectedMessagesToSuppressionBaseToolStripMenuItem.Enabled = isArrOfMsgs;
                this.removeFalseToolStripMenuItem.Enabled = isArrOfMsgs;
                this.removeFromRetiredMessagesToolStripMenuItem.Enabled = isArrOfMsgs;

                this.markSelecledMessagesAsImportantToolStripMenuItem.Visible = isArrOfMsgs;
                this.addTODOItemToTaskListToolStripMenuItem.Visible = isArrOfMsgs;
                // The important-item text offers "mark" when any selected row is not yet
                // important, and "remove" only when every selected row already is.
                this.markSelecledMessagesAsImportantToolStripMenuItem.Text =
                    selectedDataRows.Any(row => !GetImportanceValue((DataRowView)row))
                        ? Resources.ContextMenuItemMarkAsImportant
                        : Resources.ContextMenuItemMarkAsImportantRemove;

                // Removal from the retired messages is offered only while retired messages are
                // shown in the main list.
                this.removeFromRetiredMessagesToolStripMenuItem.Visible = !_plogController.RetiredMessagesAreSeparated;
                this.openAnalyzedSourceFilesMenuItem.Visible = CalcOpenAnalyzedSourceFilesElementState();
                OpenAnalyzedSourceFilesFillDropDown(this.openAnalyzedSourceFilesMenuItem);

                this.toolStripSeparator5.Visible = (this.copyToolStripMenuItem.Visible || this.navigateToIDToolStripMenuItem.Visible);
                // The hide-by-code and hide-by-path items need exactly one selected row, because
                // they act on that row's code and file.
                if (selectedDataRows.Length == 1)
                {
                    AddToUndetectMenuItem.Visible = true;

                    var baseDir = ProcessingEngine.PluginInstance.GetProjectGroupDirectory();
                    var selectedRow = (DataRowView)selectedDataRows.First();
                    var dataRow = selectedRow.Row;
                    var type = (string)dataRow.ItemArray[(int)ConstValues.ColumnIndexes.OwnerCodeIndex];
                    var curFilePath = (String)dataRow.ItemArray[(int)ConstValues.ColumnIndexes.PathIndexFull];

                    // An empty code or the renew marker cannot be hidden, so the item is hidden;
                    // its text is still formatted with the code below.
                    if (string.IsNullOrEmpty(type) || type == Resources.RenewMarker)
                    {
                        AddToUndetectMenuItem.Visible = false;
                    }
                    AddToUndetectMenuItem.Text = string.Format(Resources.HideAllTypeErrors, type);

                    // The path drop-down is filled only when CalcDontCheckFilesElementState allows
                    // the item to show.
                    hideAllMessagesFromToolStripMenuItem.Visible = CalcDontCheckFilesElementState();
                    if (hideAllMessagesFromToolStripMenuItem.Visible)
                        FillDropDowItemsWithAllSubDirs(hideAllMessagesFromToolStripMenuItem, curFilePath);

                    this.toolStripSeparator8.Visible = (AddToUndetectMenuItem.Visible ||
                                                        this.hideAllMessagesFromToolStripMenuItem.Visible || 
                                                        this.openAnalyzedSourceFilesMenuItem.Visible);

                }
                else
                {
                    // With zero or several rows selected, the single-row items and their separator
                    // are hidden.
                    AddToUndetectMenuItem.Visible = false;
                    this.toolStripSeparator8.Visible = false;
                    this.hideAllMessagesFromToolStripMenuItem.Visible = false;
                }
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }

        }

    }

}
