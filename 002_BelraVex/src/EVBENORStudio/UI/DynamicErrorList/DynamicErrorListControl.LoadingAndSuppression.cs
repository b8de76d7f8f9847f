/*
 * Loads analyzer log files into the error-list grid, appends live analyzer output to it, and
 * writes messages into or removes them from suppress files. Data goes through `_plogController`,
 * which owns the bound tables. Grid bindings are disconnected before bulk table changes and
 * reconnected or updated afterwards. Any work that touches `EVBENORErrorList` or the control is
 * marshalled onto the UI thread with `Invoke` when needed. Suppression runs inside a
 * `ProgressDialog` callback, then saves the message base and marks the affected rows as retired in
 * the loaded log.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using SourceGrid;
using BelraVex.ObmeRix.Suppression;
using BelraVex.ObmeRix.Reminder;
using BelraVex.ObmeRix.Plog;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{

    public partial class DynamicErrorListControl : UserControl
    {
        #region Methods

        #region Methods IO


        /// <summary>
        /// Expects `param` to be an `object[]` whose first element is the log path, because it is
        /// started through an untyped callback; anything else returns silently. The toolstrip is
        /// disabled for the whole load and re-enabled in `finally`, so an early return or an
        /// exception still restores it.
        /// </summary>
        public void LoadPLog(object param)
        {
            // Decides in `finally` whether the load counts as successful. It is cleared on a
            // missing file, a failed read or an exception, and those paths skip the success
            // bookkeeping.
            bool logLoaded = true;
            bool logModified = false;
            object[] parameters = param as object[];
            if (parameters == null || parameters.Length < 1)
                return;
            string plogFile = parameters[0] as string;
            if (plogFile == null)
                return;
            try
            {
                using (ProcessingStarted processing = new ProcessingStarted(false))
                {
                    ToolStripEnable(false);
                    if (!File.Exists(plogFile))
                    {
                        logLoaded = false;
                        Utility.ErrorMessage(string.Format(Resources.FIleDoesNotExist, plogFile));
                        return;
                    }

                    // Old rows and metadata are cleared and bindings detached before reading, so
                    // the grid does not react to each row while `ReadPlog` fills the tables.
                    ClearErrorList();
                    this.DataBindingsDisconnect();
                    this.Invoke(new Action(() => { _plogController.ClearMetadataTable(); }));
                    string plogVersion;
                    string plogTarget;
                    string globalFilterState;
                    // On failure the `plogVersion` out value is the text shown as the error
                    // message. The tables are reset again so no partly read data stays bound.
                    if (!_plogController.ReadPlog(plogFile, out plogVersion, out plogTarget, out globalFilterState))
                    {
                        //reset all tables if we get error during load
                        this.ClearErrorList();
                        this.Invoke(new Action(() => { _plogController.ClearMetadataTable(); }));
                        DataBindingReConnect();
                        Utility.ErrorMessage(plogVersion, EnvironmentUtils.GetAppName());
                        logLoaded = false;
                    } else
                    {
                        _previousGlobalFilterState = globalFilterState;
                    }

                    // When the log carries metadata, `plogTarget` names the solution or project it
                    // was made for. With nothing open, the code offers to open that target.
                    // Otherwise it warns if the target is not what is loaded.
                    if (_plogController.IsMetadataPresent)
                    {
                        var errorMessageCaption = string.Empty;
                        var entityName = string.Empty;
                        errorMessageCaption = Resources.IncorrectSolution;
                        entityName = "solution";

                        var projectGroupFilename = ProcessingEngine.PluginInstance.GetProjectGroupFilename();
                        var projectGroupDirectory = ProcessingEngine.PluginInstance.GetProjectGroupDirectory();

                        if (!ProcessingEngine.PluginInstance.IsProjectGroupOpen())
                        {
                            // `plogTarget` is passed by ref, so the check can rewrite it. The text
                            // placed in the message has the `|?|` marker stripped.
                            if (ProcessingEngine.Instance.CheckRelativePathCorrectness(ref plogTarget, string.Format(Resources.RelativeMarkerPresent, entityName, plogTarget.Replace("|?|", string.Empty))))
                            {
                                ProcessingEngine.PluginInstance.OpenProjectInIDE(plogTarget);
                            }
                        }
                        else
                        {
                            // The target is made absolute against the open project group's
                            // directory before comparison. A `.sln` target is compared with the
                            // open solution file. Any other target is compared with the loaded
                            // project paths, ignoring case; for example, `C:\A\x.vcxproj` matches
                            // a loaded `c:\a\X.vcxproj`.
                            var plogTargget = SettingsManager.Instance.Settings.TransformPathToAbsolute(plogTarget, projectGroupDirectory);
                            IEnumerable<string> loadedTargets =
                                !Path.GetExtension(plogTargget).Equals(".sln", StringComparison.OrdinalIgnoreCase)
                                    ? ProcessingEngine.PluginInstance.LoadedProjectsPaths
                                    : (IEnumerable<string>)new List<string> { projectGroupFilename };

                            if (!string.IsNullOrWhiteSpace(plogTargget) && !loadedTargets.Any(target => target.Equals(plogTargget, StringComparison.OrdinalIgnoreCase)))
                            {
                                Utility.InformationMessage(errorMessageCaption);
                            }
                        }
                    }

                    CurrentLogDirectory = Path.GetDirectoryName(plogFile);

                    DataBindingReConnect();

                    // The grid filters must be applied on the grid's UI thread, because this
                    // method may run on a worker thread.
                    Action action = new Action(ApplyUIFilters);
                    if (EVBENORErrorList.InvokeRequired)
                    {
                        EVBENORErrorList.Invoke(action);
                    }
                    else
                        action();

                    DumpTestData();
                }
            }
            catch (Exception ex)
            {
                Utility.ErrorMessage(ex.Message, EnvironmentUtils.GetAppName());
                logLoaded = false;
                DataBindingReConnect();
            }
            finally
            {
                ToolStripEnable(true);
                if (logLoaded)
                {
                    // A freshly loaded log starts unmodified and non-incremental.
                    LogModified = logModified;
                    //reset incremental analysis
                    ProcessingEngine.Instance.CurrentLogIsIncremental = false;
                    // When modified logs are to be saved, no current file is remembered, so later
                    // saves do not write back over the loaded path.
                    CurrentLogFile = SettingsManager.Instance.Settings.SaveModifiedLog == SaveModifiedLogStates.Yes ? string.Empty : plogFile;
                    EVBENORErrorList.StretchToControl();
                    OnLoadLog(this, new LogEventArgs(plogFile));
                }
                // Runs on every outcome, and turns off the best-warnings view if it was active.
                UnchekedBestWarnings(true);
            }
        }

        private void OnLoadLog(object sender, LogEventArgs e)
        {
            // Copying the delegate to a local keeps a subscriber removed between the null check
            // and the call from causing a null invoke.
            LogEventHandler handler = LogLoaded;
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// Appends a batch of analyzer messages and keeps the grid selection sensible. By default
        /// the selection follows the newest row, but if the user picked other rows before the
        /// update, those are selected again. Any exception is passed to `ProcessInternalError`
        /// instead of being thrown.
        /// </summary>
        public void AppendMessagesToErrorList(Queue<ErrorInfo> items)
        {
            try
            {
                // The count is taken before `AppendFullTable` runs, so the size test below
                // reflects the batch as it arrived.
                var countItems = items.Count;

                if (!items.Any())
                    return;

                ErrorInfo incorrectErrorInfo;
                // `AppendFullTable` returns false when nothing in the table changed, and reports
                // an entry with an unusable file path through the out value. That entry is only
                // logged and does not stop the append.
                var updated = _plogController.AppendFullTable(items, out incorrectErrorInfo);

                if (incorrectErrorInfo != null)
                {
                    Utility.LogMessageFromExtensionInBackground(string.Empty, string.Format(Resources.IncorrectFilePathInMessage, incorrectErrorInfo.FileName), string.Empty);
                }
                
                //continue only if table was updated
                if (!updated)
                    return;

                object[] selectedRowsBeforeUpdate = null;
                Action action = new Action(() =>
                {
                    // The selection is read on the UI thread before rebinding, because a rebind
                    // resets it.
                    selectedRowsBeforeUpdate = EVBENORErrorList.SelectedDataRows;
                });
                if (EVBENORErrorList.InvokeRequired)
                    EVBENORErrorList.Invoke(action);
                else action();

                // Batches over 100000 items get a full unbind and rebind plus filter
                // reapplication. Smaller batches use the incremental `DataBindingUpdate`.
                if (countItems > 100000)
                {
                    this.DataBindingsDisconnect();
                    this.DataBindingReConnect();
                    Action action2 = new Action(ApplyUIFilters);
                    if (EVBENORErrorList.InvokeRequired)
                        EVBENORErrorList.Invoke(action2);
                    else
                        action2();
                }
                else
                    DataBindingUpdate();

                UpdateToolstripButtons();
                EVBENORErrorList.AutoSizeVisibleRows();
                EVBENORErrorList.StretchToControl();

                Action action1 = new Action(() =>
                {
                    // If the previously tracked last row is still selected, or nothing was tracked
                    // yet (`LastSelRow` is 0), the selection jumps to the new last row. This is
                    // how the grid follows a growing list.
                    if (EVBENORErrorList.Selection.IsSelectedRow(LastSelRow) || LastSelRow == 0)
                    {
                        EVBENORErrorList.Selection.ResetSelection(true);
                        EVBENORErrorList.Selection.SelectRow(EVBENORErrorList.Rows.Count - 1, true);
                    }
                    else if (selectedRowsBeforeUpdate.Length > 0)
                    {
                        //restore all rows that were selected before log was reloaded
                        EVBENORErrorList.Selection.ResetSelection(true);
                        foreach (DataRowView row in selectedRowsBeforeUpdate)
                        {
                            // Data-source indices are shifted by one to get the grid row index
                            // used by `SelectRow`.
                            EVBENORErrorList.Selection.SelectRow(EVBENORErrorList.Rows.DataSourceRowToIndex(row) + 1, true);
                        }
                    }

                    // Recording the current last row lets the next append tell whether the user is
                    // still following the end of the list.
                    LastSelRow = EVBENORErrorList.Rows.Count - 1; // keep last row selected
                });
                if (EVBENORErrorList.InvokeRequired)
                    EVBENORErrorList.Invoke(action1);
                else
                    action1();
            } 
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
        }

        /// <summary>
        /// Adds a one-off informational row that is not tied to any file or project. It is level 1
        /// with an empty code, and the empty project list avoids a null project collection.
        /// </summary>
        public void AppendTransientMessageToErrorList(string message)
        {
            var item = new ErrorInfo();
            item.ErrorCode = string.Empty;
            item.Message = message;
            item.AnalyzerType = AnalyzerType.Transient;
            item.Level = 1;
            item.ProjectNames = new List<string>();
            item.FileName = string.Empty;
            // Unlike the batch path, this appends one row straight into the bound table, with no
            // unbinding and no selection restore.
            _plogController.AppendBindedTable(item);

            UpdateToolstripButtons();
            EVBENORErrorList.AutoSizeVisibleRows();
            if (EVBENORErrorList.InvokeRequired)
                EVBENORErrorList.Invoke(new Action(() => 
                    {
                        // Clearing the selection after the append keeps the new row from being
                        // auto-selected.
                        EVBENORErrorList.Selection.ResetSelection(true);
                    }));
            else 
                EVBENORErrorList.Selection.ResetSelection(true);
        }

        /// <summary>
        /// Adds a single error through the bound table, then clears the grid selection on the UI
        /// thread.
        /// </summary>
        public void AppendErrorToErrorList(ErrorInfo ei)
        {
            _plogController.AppendBindedTable(ei);

            UpdateToolstripButtons();
            EVBENORErrorList.AutoSizeVisibleRows();
            if (EVBENORErrorList.InvokeRequired)
                EVBENORErrorList.Invoke(new Action(() => { EVBENORErrorList.Selection.ResetSelection(true); }));
            else EVBENORErrorList.Selection.ResetSelection(true);
        }
        #endregion
        #region Methods Retire

        /// <summary>
        /// `param` must be a boxed bool. Because of the inversion, `true` moves retired rows back
        /// into view and `false` hides them.
        /// </summary>
        public void EnableRetiredMessagesInErrorList(object param)
        {
            using (new WaitCursor())
            {
                this.DataBindingsDisconnect();

                var enable = (bool)param;

                _plogController.MoveAllRetiredRows(!enable,false);

                DumpTestData();
            }
        }

        /// <summary>
        /// Decides whether a suppress run should go ahead. It returns false with a message when
        /// there is nothing to suppress, when the user answers No, or when no row can be written
        /// anywhere. That last case means no solution-level suppress file exists and every row
        /// carries `NoProjectNameID`, so no project suppress file can be found for any of them.
        /// </summary>
        public bool NeedAddRowsToSuppressMessage(IList<KeyValuePair<string, ErrorInfo>> sortedRows, string questionMessage, bool hasSpecialDiagnosticWithoutPositions)
        {
            // When no rows are available, the message depends on whether some diagnostics were
            // left out because they have no position.
            if (sortedRows.Count == 0)
            {
                if (hasSpecialDiagnosticWithoutPositions)
                {
                    Utility.LinkInformationMessage(Resources.SomeAnalyzerWarningsCannotBeSuppressed, Resources.SupressionOfFalsePositivesWarningsURL, "separate .pvsconfig files" );
                }
                else
                {
                    Utility.InformationMessage(Resources.RetireNoMessages);
                }
                return false;
            }
                
            if (Utility.QuestionMessage(questionMessage) == DialogResult.No)
                return false;

            if (!ProcessingEngine.PluginInstance.GetSolutionSuppressPaths().Any())
            {
                if (!sortedRows.Any(error => error.Key != Resources.NoProjectNameID))
                {
                    if (Utility.IsUnrealEngineSolution())
                    {
                        Utility.InformationMessage(Resources.UnrealEngineSolutionSuppressFileNotFound);
                    }
                    else
                    {
                        Utility.InformationMessage(Resources.SuppressFileSolutionNotFound);
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Suppresses every non-retired message. It collects the rows grouped by project, asks for
        /// confirmation, writes them to suppress files under a cancellable progress dialog, then
        /// saves the message base. Finally it marks the rows as retired in the log and reapplies
        /// the global filters.
        /// </summary>
        private void AddAllMessagesToSuppresionBase(object sender, EventArgs e)
        {
            ControlStyleUtils.StopBlinking(toolStripButtonSuppressAll);
            bool hasSpecialDiagnosticWithoutPositions;
            var sortedRows = Plog.GetSortedNonRetiredMessages(out hasSpecialDiagnosticWithoutPositions, false);
            if (!NeedAddRowsToSuppressMessage(sortedRows, Resources.RetireAll, hasSpecialDiagnosticWithoutPositions))
            {
                return;
            }

            var dialog = new ProgressDialog(sortedRows.Count, Resources.RetireProgress, "messages", true, false);
            dialog.PerformProgressAction(new ProgressDialog.ProgressAction(AddMessagesToBase), sortedRows, this);

            ProcessingEngine.RetiredMessageBase.SaveAllProjects();
            bool hasErrors;
            // `Distinct` keeps an `ErrorInfo` that appears under several project keys from being
            // marked twice.
            SetRetiredInPlog(sortedRows.Select(x => x.Value).Distinct(), true, out hasErrors);

            if (hasErrors)
            {
                Utility.ErrorMessage(Resources.SuppressFilesError, EnvironmentUtils.GetAppName());
            }

            ApplyGlobalFilters();
            if (hasSpecialDiagnosticWithoutPositions)
                Utility.InformationMessage(Resources.SomeAnalyzerWarningsCannotBeSuppressed);
            else
                Utility.InformationMessage(Resources.SuppressAllFinished);
        }

        /// <summary>
        /// Toggles the best-warnings view. `Checked` still holds the old state when it is tested,
        /// so the true branch is the switch-off path that clears the custom table. Switching on
        /// records that the button was used and turns off the regular filter panel if it is open.
        /// </summary>
        private void ShowBestWarnings(object sender, EventArgs e)
        {
            using (new WaitCursor())
            {
                var bestWarnings = sender as ToolStripButton;
                if (bestWarnings == null)
                    return;

                if (bestWarnings.Checked)
                {
                    _plogController.ClearCustomTable();
                }
                else
                {
                    bestWarningsButtonWasChecked = true;
                    if (toolStripButton_Filters.Checked)
                        toolStripButton_Filters.PerformClick();
                }

                bestWarnings.Checked = !bestWarnings.Checked;

                RefreshErrorList();
            }
        }
        /// <summary>
        /// Builds a row-filter expression that matches exactly the given warnings. Each warning
        /// becomes `(Line = 'n' and_token Message LIKE '…' AND File = '…' AND ErrorCode = '…')`,
        /// and the clauses are joined by `or_token`. The trailing `or_token` is trimmed, and the
        /// whole expression is wrapped in parentheses, so two warnings give `((w1)or_token(w2))`.
        /// An empty list yields `()`, unless `or_token` is empty.
        /// </summary>
        private string GetBestWarningFilter(List<ErrorInfo> bestWarnings)
        {
            StringBuilder strBuilder = new StringBuilder();

            foreach (var warning in bestWarnings)
            {
                // Message, file and error code go through `EscapeLikeExpression`, so quotes and
                // wildcard characters in them do not break the expression. The line number is
                // inserted unescaped.
                strBuilder.Append(
                                  "(" +
                                  "Line" + " = '" + warning.LineNumber + "' " + and_token + " "
                                  + "Message" + " LIKE '" + DataTableUtils.EscapeLikeExpression(warning.Message) + "' "
                                  + " AND " + " " + "File" + " = '" + DataTableUtils.EscapeLikeExpression(warning.FileName) + "' "
                                  + " AND " + " " + "ErrorCode" + " = '" + DataTableUtils.EscapeLikeExpression(warning.ErrorCode) + "')" 
                                 );
                strBuilder.Append(or_token);
            }

            if (strBuilder.Length - or_token.Length >= 0)
                strBuilder.Remove(strBuilder.Length - or_token.Length, or_token.Length);

            return "(" + strBuilder.ToString() + ")";
        }

        /// <summary>
        /// Shows the best-warnings reminder once it has not been dismissed and the log holds enough
        /// messages. The call re-enters itself on the UI thread because it opens a modal dialog and
        /// changes toolbar state.
        /// </summary>
        public void ShowWindowBestWarningsTip()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(ShowWindowBestWarningsTip));
                return;
            }

            if (!DontShowBestWarningsReminded)
            {
                var filter = "Count(Level)";
                // Counts the rows whose `Level` is 1, 2 or 3 by running the `Count(Level)`
                // aggregate over that filter. Below `MinMessagesCountToShowTipBestWarnings` no tip
                // is shown.
                int messageCount = _plogController.CalculateMessageCount(filter, "((Level = 1)" + or_token + "(Level = 2)" + or_token + "(Level = 3))");
                if (messageCount < MinMessagesCountToShowTipBestWarnings)
                    return;

                using (var dialog = new ReminderDialog(Resources.BestWarningsTip,
                        Resources.BestWarningStartUse, "here",
                        Resources.BestWarningsTipLink,
                        true))
                {
                    if (!dialog.DontShowAgain)
                    {
                        dialog.ShowDialog();
                        // After the dialog closes, the additional-actions toolbar is opened if
                        // needed so the blinking best-warnings button is visible.
                        if (!toolStripButtonAdditionalActions.Checked)
                            toolStripButtonAdditionalActions_Click(toolStripButtonAdditionalActions, new EventArgs());
                        ControlStyleUtils.StartBlinking(toolStripButtonShowBestWarnings, 30);
                        this.Refresh();
                    }
                    // The dialog's "don't show again" choice is stored, and the session flag is
                    // set even when the dialog was not displayed.
                    dontShowBestWarningsReminded = dialog.DontShowAgain;
                    _isAnyReminderShowedForThisRunVisualStudio = true;
                }
            }
        }

        /// <summary>
        /// If the best-warnings view is on, it re-enables every filter button and level toggle,
        /// then clicks the best-warnings button to switch the view off. Afterwards the button's
        /// availability is set from `enable`.
        /// </summary>
        public void UnchekedBestWarnings(bool enable)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<bool>(UnchekedBestWarnings), enable);
                return;
            }

            if (toolStripButtonShowBestWarnings?.Checked == true)
            {
                toolStripButton_Gen.Enabled = true;
                toolStripButton_OP.Enabled = true;
                toolStripButton_64.Enabled = true;
                toolStripButton_CS.Enabled = true;
                toolStripButton_MISRA.Enabled = true;
                toolStripButton_AUTOSAR.Enabled = true;
                toolStripButton_OWASP.Enabled = true;
                ToolStrip_Errors.Enabled = true;
                toolstrip_L1Warnings.Enabled = true;
                toolstrip_L2Warnings.Enabled = true;
                toolstrip_L3Warnings.Enabled = true;
                toolStripButton_ClearFilters.Enabled = true;
                toolStripButton_Filters.Enabled = true;
                toolStripButtonShowBestWarnings.PerformClick();
            }

            toolStripButtonShowBestWarnings.Enabled = enable;

        }

        /// <summary>
        /// Progress-dialog callback that writes each row to its suppress files. Rows are grouped by
        /// project name. Project-level suppress files are used first; if the project has none, the
        /// solution-level files are used under the solution file's name without its extension.
        /// Groups with neither are skipped and do not advance the progress bar.
        /// </summary>
        public bool AddMessagesToBase(ProgressDialog dialog, object param)
        {
            try
            {
                this.DataBindingsDisconnect();
                var rowsToAddInBase = param as IList<KeyValuePair<string, ErrorInfo>>;
                // The current log file is forgotten because suppressing changes the log's
                // contents.
                CurrentLogFile = string.Empty;

                foreach (var grouping in rowsToAddInBase.GroupBy(kvp => kvp.Key))
                {
                    var suppressPaths = ProcessingEngine.PluginInstance.GetSuppressFilePathsForProject(grouping.Key);
                    if (suppressPaths.Any())
                    {
                        foreach (var row in grouping)
                        {
                            // Cancelling stops at once and returns false, leaving rows already
                            // written to the base marked as retired.
                            if (dialog.CancelRequested) return false;
                            if (AddMessageToBase(row.Value, suppressPaths, row.Key))
                            {
                                // A row is marked retired only if every suppress path accepted it.
                                row.Value.IsRetired = true;
                            }
                            dialog.PerformProgress(1);
                        }
                        continue;
                    }
                    var solutionSuppressPaths = ProcessingEngine.PluginInstance.GetSolutionSuppressPaths();
                    if (solutionSuppressPaths.Any())
                    {
                        foreach (var row in grouping)
                        {
                            if (dialog.CancelRequested) return false;
                            var projectGroupFilename = ProcessingEngine.PluginInstance.GetProjectGroupFilename();
                            if (AddMessageToBase(row.Value, solutionSuppressPaths, Path.GetFileNameWithoutExtension(projectGroupFilename)))
                            {
                                row.Value.IsRetired = true;
                            }
                            dialog.PerformProgress(1);
                        }
                        continue;
                    }

                }
            }
            catch (MessageBaseException mbe)
            {
                // A message-base failure aborts the whole run and reports false to the dialog.
                Utility.ErrorMessage(mbe.Message, EnvironmentUtils.GetAppName());
                return false;
            }
            return true;
        }

        private bool AddMessageToBase(ErrorInfo message, IEnumerable<string> suppressPaths, string projectName)
        {
            var mb = ProcessingEngine.RetiredMessageBase;
            return ProcessMessageInBase(message, suppressPaths, projectName, mb.AddMessage);
        }

        private bool RemoveMessageFromBase(ErrorInfo message, IEnumerable<string> suppressPaths, string projectName)
        {
            var mb = ProcessingEngine.RetiredMessageBase;
            return ProcessMessageInBase(message, suppressPaths, projectName, mb.RemoveMessage);

        }


        /// <summary>
        /// Applies `ProcessMessage` to every suppress path, and carries on after a failure so that
        /// the other files are still updated. It returns true only if all paths succeeded. A blank
        /// path counts as a failure, and an empty path list gives true.
        /// </summary>
        private bool ProcessMessageInBase(ErrorInfo message, IEnumerable<string> suppressPaths, string projectName, Func<string, ErrorInfo, string, bool > ProcessMessage)
        {
            var successfullyProcessed = true;
            foreach (var suppressPath in suppressPaths)
            {
                if (string.IsNullOrWhiteSpace(suppressPath) || !ProcessMessage(suppressPath, message, projectName))
                {
                    successfullyProcessed = false;
                    continue;
                }
            }
            return successfullyProcessed;
        }

        /// <summary>
        /// Marks rows as retired or not retired in the log through `ModifySuppressedMessages`. For
        /// each row's projects, the callback returns true when any project's suppress file is among
        /// those the engine reported as faulty, comparing paths without regard to case. Any such
        /// match sets `errorsInSuppressFiles`.
        /// </summary>
        public void SetRetiredInPlog(IEnumerable<ErrorInfo> rowsToMark, bool retireValue, out bool errorsInSuppressFiles)
        {
            this.DataBindingsDisconnect();
            var errorsFound = false;
            // The faulty-file list is dequeued once, before the loop, so it is read from the
            // engine one time per call.
            var suppressFilesWithErrors = ProcessingEngine.Instance.DequeueSuppressFilesWithErrors().Distinct();
            _plogController.ModifySuppressedMessages(rowsToMark, retireValue, projects =>
            {
                if (suppressFilesWithErrors.Any(suppressFileWithErrors =>
                    projects.Any(project =>
                        ProcessingEngine.PluginInstance.GetSuppressFilePathsForProject(project)
                            .Any(suppressPath =>
                                string.Equals(suppressPath, suppressFileWithErrors, StringComparison.InvariantCultureIgnoreCase)))))
                    {
                        errorsFound = true;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            );
            errorsInSuppressFiles = errorsFound;
        }

        /// <summary>
        /// Progress-dialog callback that removes whole suppress files from the message base for the
        /// entries flagged true in `Item2`. It un-retires the matching rows in the log, advances
        /// progress once per selected file, and returns false on cancel or on a message-base error.
        /// </summary>
        public bool RemoveMessagesForSelectedProjects(ProgressDialog dialog, object param)
        {
            try
            {
                this.DataBindingsDisconnect();
                var itemsToProcess = (List<Tuple<SuppressFilePath, bool>>)param;
                var selectedSuppressFilePathItems = itemsToProcess.Where(item => item.Item2).Select(item => item.Item1);
                foreach (var suppressFile in selectedSuppressFilePathItems)
                {
                    if (dialog.CancelRequested)
                        return false;
                    var mb = ProcessingEngine.RetiredMessageBase;
                    var suppressPath = suppressFile.SuppressFileLocation;
                    if (mb.RemoveProject(suppressPath))
                    {
                        // Only when the full list holds a single entry and that entry is a
                        // solution-level suppress file are all retired rows restored at once.
                        // Otherwise rows are restored per associated project.
                        if (itemsToProcess.Count() == 1 && ProcessingEngine.PluginInstance.GetSolutionSuppressPaths().Any(solutionSuppressPath => string.Equals(solutionSuppressPath, suppressPath, EnvironmentUtils.OSDependentPathComparisonOption)))
                        {
                            _plogController.MoveAllRetiredRows(false, true);
                            dialog.PerformProgress(1);
                            continue;
                        }

                        foreach (var projectName in suppressFile.AssociatedProjectsNames)
                        {
                            _plogController.RemoveRetiredMessagesForProject(projectName);
                        }
                    }
                    dialog.PerformProgress(1);
                }

            }
            catch (MessageBaseException mbe)
            {
                Utility.ErrorMessage(mbe.Message, EnvironmentUtils.GetAppName());
                return false;
            }
            return true;
        }
        #endregion

        #region Misc Methods
        /// <summary>
        /// Complete reset errors rows and update UI
        /// </summary>
        public void ClearErrorList()
        {
            try
            {
                // Calls itself on the grid's UI thread when needed, so the table clearing and UI
                // reset below always run there.
                if (EVBENORErrorList.InvokeRequired)
                    EVBENORErrorList.Invoke(new Action(() => { ClearErrorList(); }));
                else
                {
                    _plogController.ClearDataTables();
                    
                    UpdateToolstripButtons();
                    // Resetting `LastSelRow` to 0 makes the next append select the newest row.
                    LastSelRow = 0;
                    CurrentLogFile = string.Empty;
                    EVBENORErrorList.StretchToControl();
                }
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
        }

        #endregion

        #endregion
    }
}
