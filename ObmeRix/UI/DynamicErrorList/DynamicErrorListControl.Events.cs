/*
 * Loads a PLOG log into the grid, appends messages that arrive later, and adds messages to or
 * removes them from suppression files. The tables belong to _plogController; before bulk table
 * changes this control disconnects the grid's data bindings, and afterwards it reconnects or
 * updates them, reapplies filters and refreshes the toolstrip. Much of this can run off the UI
 * thread, so grid and control work goes through Invoke whenever InvokeRequired is true.
 * Suppression runs in order: NeedAddRowsToSuppressMessage confirms and picks a file,
 * AddMessagesToBase writes each message through ProcessMessageInBase, then SetRetiredInPlog marks
 * the rows in the log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using System.Text;
using SourceGrid;
using System.Data;
using System.IO;
using BelraVex.ObmeRix.Standalone.Additional.ErrorList;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Suppression;
using BelraVex.ObmeRix.Suppression.Converter;
using BelraVex.ObmeRix.Suppression.ResultsComparer;
using BelraVex.ObmeRix.Standalone;
using BelraVex.ObmeRix.Standalone.Comparer;
using BelraVex.ObmeRix.Standalone.ExcelApp;
using BelraVex.ObmeRix.UI;
using BelraVex.ObmeRix.UI.FilterFactory;
using BelraVex.ObmeRix.UI.FilterFactory.Filters;
using BelraVex.ObmeRix.VS_DTE_Interaction;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    public partial class DynamicErrorListControl : UserControl
    {
        /// <summary>
        /// Load PLOG file to error list
        /// </summary>
        /// <param name="param">path to file</param>
        public void LoadPLog(object param)
        {
            // logIsLoaded is cleared on each failure path, and the finally block reads it to
            // decide whether to record the log and raise LogLoaded. logHasChanges is never set in
            // this method, so a successful load leaves LogModified false.
            bool logIsLoaded = true;
            bool logHasChanges = false;
            // An argument that is not an object[] with a string first element returns here, before
            // the try block, so the finally block does not run and the toolstrip is left as it
            // was.
            object[] parameters = param as object[];
            if (parameters == null || parameters.Length < 1)
                return;
            string path = parameters[0] as string;
            if (path == null)
                return;

            try
            {
                using (new ProcessingStarted(false))
                {
                    // The toolstrip stays disabled for the whole load and is turned back on in the
                    // finally block, whatever the outcome.
                    ToolStripEnable(false);
                    // Returning from inside the try still runs the finally block, but logIsLoaded
                    // is false, so CurrentLogFile and LogLoaded are left alone.
                    if (!File.Exists(path))
                    {
                        logIsLoaded = false;
                        Utility.ErrorMessage(string.Format(Resources.FIleDoesNotExist, path));
                        return;
                    }

                    // Clearing the tables and detaching bindings before reading keeps the table
                    // fill from driving grid updates row by row. The metadata table is cleared
                    // through this.Invoke, on the control's thread.
                    this.ClearErrorList();
                    DataBindingsDisconnect();
                    this.Invoke(new Action(() => _plogController.ClearMetadataTable()));

                    string errorString;
                    string relativePath;
                    string globalFilterState;
                    // When ReadPlog fails, partial content is cleared again, bindings are
                    // reattached and errorString is shown, but the method goes on to the
                    // dependency and metadata steps. Only a successful read stores
                    // globalFilterState.
                    if (_plogController.ReadPlog(path, out errorString, out relativePath, out globalFilterState) == false)
                    {
                        this.ClearErrorList();
                        this.Invoke(new Action(() => _plogController.ClearMetadataTable()));
                        DataBindingReConnect();
                        Utility.ErrorMessage(errorString, EnvironmentUtils.GetAppName());
                        logIsLoaded = false;
                    }
                    else
                        _previousGlobalFilterState = globalFilterState;

                    try
                    {
                        // The dependency file sits next to the log with the same base name, so
                        // C:\logs\run.plog leads to C:\logs\run.dpn. A missing file is skipped,
                        // and a read or protobuf-net failure is reported by the inner catch
                        // without stopping the load.
                        var dependencies_file_path = Path.GetDirectoryName(path) +
                                             Path.DirectorySeparatorChar +
                                             Path.GetFileNameWithoutExtension(path) + ".dpn";
                        if (File.Exists(dependencies_file_path))
                        {
                            using (var openStream = new FileStream(dependencies_file_path, FileMode.Open, FileAccess.Read))
                            {
                                // The result is stored in the DependencyManager singleton only
                                // when deserialization returns a non-null sequence.
                                var dependencies = ProtoBuf.Serializer.Deserialize<IEnumerable<KeyValuePair<long, HashSet<string>>>>(openStream);
                                if (dependencies != null)
                                    DependencyManagement.DependencyManager.Instance.Dependencies = dependencies;
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        Utility.ErrorMessage(e.Message, EnvironmentUtils.GetAppName());
                    }

                    if (_plogController.IsMetadataPresent)
                    {
                        string solutionOrProjectGroupFileName = string.Empty;
                        string solutionOrProjectGroup = string.Empty;
                        solutionOrProjectGroup = "project group";
                        solutionOrProjectGroupFileName = ProcessingEngine.PluginInstance.GetProjectGroupFilename();
                        ProcessingEngine.PluginInstance.GetProjectGroupDirectory();

						// This runs only when no project group is open.
						// CheckRelativePathCorrectness takes relativePath by ref, so the path
						// passed to OpenProjectInIDE may be the rewritten value. The prompt text
						// shows the path with every "|?|" marker removed.
						if (!ProcessingEngine.PluginInstance.IsProjectGroupOpen()
							&& ProcessingEngine.Instance.CheckRelativePathCorrectness(ref relativePath,
								string.Format(Resources.RelativeMarkerPresent, solutionOrProjectGroup, 
											relativePath
											.Replace("|?|", string.Empty))))
						{

							ProcessingEngine.PluginInstance.OpenProjectInIDE(relativePath);
						}
                    }
                    // The directory is taken from the path even when ReadPlog failed.
                    CurrentLogDirectory = Path.GetDirectoryName(path);

                    DataBindingReConnect();

                    // Filters are applied on the grid's thread after bindings are reattached, so
                    // they act on the newly loaded rows.
                    var action = new Action(ApplyUIFilters);
                    if (PVSErrorList.InvokeRequired)
                        PVSErrorList.Invoke(action);
                    else
                        action();

                    DumpTestData();
                }
            }
            catch (Exception e)
            {
                // Any exception inside the load is reported, marks the load as failed, and
                // reattaches bindings so the grid stays bound.
                Utility.ErrorMessage(e.Message, EnvironmentUtils.GetAppName());
                logIsLoaded = false;
                DataBindingReConnect();
            }
            finally
            {
                ToolStripEnable(true);
                if (logIsLoaded)
                {
                    LogModified = logHasChanges;
                    ProcessingEngine.Instance.CurrentLogIsIncremental = false;
                    // When the SaveModifiedLog setting is Yes, CurrentLogFile is left empty;
                    // otherwise it holds the loaded path.
                    CurrentLogFile = SettingsManager.Instance.Settings.SaveModifiedLog == SaveModifiedLogStates.Yes ? string.Empty : path;
                    PVSErrorList.StretchToControl();
                    OnLoadLog(this, new LogEventArgs(path));
                }
                // Runs on every outcome inside the try, including a missing file or a failed read.
                UnchekedBestWarnings(true);
            }
        }


        private void OnLoadLog(object sender, LogEventArgs e)
        {
            // The delegate is copied to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot make the call hit null.
            var logLoaded = LogLoaded;
            if (logLoaded != null)
                logLoaded(sender, e);
        }
        

        public void AppendMessagesToErrorList(Queue<ErrorInfo> items)
        {
            object[] selectedRowsBeforeUpdate = null;
            try
            {
                // The queue count is read before AppendFullTable runs, and that count alone picks
                // the refresh strategy below. An empty queue returns at once with no grid work.
                var messagesCountBeforeAdding = items.Count;
                if (!items.Any()) return;

                ErrorInfo incorrectFileInMessage;
                var elementAdded = _plogController.AppendFullTable(items, out incorrectFileInMessage);

                // Only one offending message comes back, and its file name goes to the background
                // log instead of a dialog.
                if (incorrectFileInMessage != null)
                {
                    Utility.LogMessageFromExtensionInBackground(
                        string.Empty,
                        string.Format(
                            Resources.IncorrectFilePathInMessage,
                            incorrectFileInMessage.FileName),
                        string.Empty
                    );
                }

                if (!elementAdded)
                    return;

                // The selection is captured on the grid's thread before the bindings change, so it
                // can be restored once the rows are rebuilt.
                var action = new Action(() => selectedRowsBeforeUpdate = PVSErrorList.SelectedDataRows);
                if (PVSErrorList.InvokeRequired)
                    PVSErrorList.Invoke(action);
                else
                    action();

                // A batch of more than 100000 messages gets a full rebind and filter pass. For
                // example, 150000 queued items rebind, while 500 use the lighter
                // DataBindingUpdate.
                if (messagesCountBeforeAdding > 100000)
                {
                    DataBindingsDisconnect();
                    DataBindingReConnect();
                    var action2 = new Action(ApplyUIFilters);
                    if (PVSErrorList.InvokeRequired)
                        PVSErrorList.Invoke(action2);
                    else
                        action2();
                }
                else
                    DataBindingUpdate();

                UpdateToolstripButtons();
                PVSErrorList.AutoSizeVisibleRows();
                PVSErrorList.StretchToControl();

                var action3 = new Action(() =>
                {
                    // LastSelRow marks the last row as of the previous append; it is 0 after
                    // ClearErrorList. If the user is still on that row, or nothing has been
                    // tracked yet, the selection jumps to the new last row. With 10 rows and
                    // LastSelRow at 9, appending 5 rows while row 9 is selected moves the
                    // selection to row 14.
                    if (PVSErrorList.Selection.IsSelectedRow(LastSelRow) || LastSelRow == 0)
                    {
                        PVSErrorList.Selection.ResetSelection(true);
                        PVSErrorList.Selection.SelectRow(PVSErrorList.Rows.Count - 1, true);
                    }
                    else
                    {
                        // Otherwise the earlier selection is restored row by row.
                        // DataSourceRowToIndex gives a data source position, and the +1 turns it
                        // into the grid row index used by SelectRow.
                        if (selectedRowsBeforeUpdate.Length != 0)
                        {
                            PVSErrorList.Selection.ResetSelection(true);
                            foreach (DataRowView item in selectedRowsBeforeUpdate)
                                PVSErrorList.Selection.SelectRow(PVSErrorList.Rows.DataSourceRowToIndex(item) + 1, true);
                        }
                    }

                    // Recording the new last row lets the next append tell whether the user is
                    // still following the end of the list.
                    LastSelRow = PVSErrorList.Rows.Count - 1;
                });
                if (PVSErrorList.InvokeRequired)
                    PVSErrorList.Invoke(action3);
                else
                    action3();
            }
            catch (Exception e)
            {
                // Failures are passed to ProcessInternalError and are not rethrown to the caller.
                Utility.ProcessInternalError(e);
            }
        }

        /// <summary>
        /// Builds a Critical-level Transient message with an empty code, an empty file and no
        /// projects. It goes into the bound table, so the grid picks it up through the binding
        /// without a rebind.
        /// </summary>
        public void AppendTransientMessageToErrorList(string message)
        {
            var errorInfo = new ErrorInfo();
            errorInfo.ErrorCode = string.Empty;
            errorInfo.Message = message;
            errorInfo.AnalyzerType = AnalyzerType.Transient;
            errorInfo.Level = (uint)MessageLevel.Critical;
            errorInfo.ProjectNames = new List<string>();
            errorInfo.FileName = string.Empty;
            _plogController.AppendBindedTable(errorInfo);
            UpdateToolstripButtons();
            PVSErrorList.AutoSizeVisibleRows();
            if (PVSErrorList.InvokeRequired)
                PVSErrorList.Invoke(new Action(() => PVSErrorList.Selection.ResetSelection(true)));
            else
                PVSErrorList.Selection.ResetSelection(true);
        }

        public void AppendErrorToErrorList(ErrorInfo ei)
        {
            // Same path as the transient message, but for an ErrorInfo the caller already built.
            _plogController.AppendBindedTable(ei);
            UpdateToolstripButtons();
            PVSErrorList.AutoSizeVisibleRows();
            if (PVSErrorList.InvokeRequired)
                PVSErrorList.Invoke(new Action(() => PVSErrorList.Selection.ResetSelection(true)));
            else
                PVSErrorList.Selection.ResetSelection(true);
        }

        public void EnableRetiredMessagesInErrorList(object param)
        {
            using (new WaitCursor())
            {
                DataBindingsDisconnect();
                // param must be a boxed bool, or the cast throws. Showing retired messages passes
                // false as the first argument of MoveAllRetiredRows, and hiding them passes true.
                var visibility = (bool)param;
                _plogController.MoveAllRetiredRows(!visibility, false);
                DumpTestData();
            }
        }

        public bool NeedAddRowsToSuppressMessage(IList<KeyValuePair<string, ErrorInfo>> sortedRows, string questionMessage, bool hasSpecialDiagnosticWithoutPositions)
        {
            // An empty set ends with a message. When some diagnostics were left out for lack of
            // positions, a linked explanation is shown; otherwise a plain notice.
            if (sortedRows.Count == 0)
            {
                if (hasSpecialDiagnosticWithoutPositions)
                {
                    Utility.LinkInformationMessage(
                        Resources.SomeAnalyzerWarningsCannotBeSuppressed,
                        Resources.SupressionOfFalsePositivesWarningsURL,
                        "separate .pvsconfig files");
                }
                else
                    Utility.InformationMessage(Resources.RetireNoMessages);

                return false;
            }

            if (Utility.QuestionMessage(questionMessage) == DialogResult.No)
                return false;

            // Every row's key must equal NoProjectNameID. A single row tied to a named project
            // stops the whole operation.
            if (sortedRows.Any(item => item.Key != Resources.NoProjectNameID))
            {
                Utility.InformationMessage(ResourcesIndependent.CannotSuppress);
                return false;
            }
            
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.AddExtension = true;
            saveFileDialog.FileName = "PVS-Studio";
            var defaultSuppressFileExt = ".suppress";
            var defaultJsonSuppressFileExt = ".suppress.json";
            saveFileDialog.DefaultExt = defaultSuppressFileExt;
            // The dialog offers two filter entries, binary .suppress and .suppress.json; .suppress
            // is the default extension, and overwriting needs confirmation.
            saveFileDialog.Filter =
                "Suppression files (*" + defaultSuppressFileExt + ")|*" + defaultSuppressFileExt + "|" +
                "Suppression files (*" + defaultJsonSuppressFileExt + ")|*" + defaultJsonSuppressFileExt;
            saveFileDialog.OverwritePrompt = true;
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                // The chosen path is handed to StandaloneTool, and true is returned only here. A
                // cancelled dialog returns false and nothing is written.
                StandaloneTool.instance.SetSuppressFilePath(saveFileDialog.FileName);
            }
            else
                return false;
            return true;
        }

        
        void AddAllMessagesToSuppresionBase(object sender, EventArgs e)
        {
            ControlStyleUtils.StopBlinking(toolStripButtonSuppressAll);

            bool hasSpecialDiagnosticWithoutPositions;
            var notretired = Plog.GetSortedNonRetiredMessages(out hasSpecialDiagnosticWithoutPositions);
            if (!NeedAddRowsToSuppressMessage(notretired, Resources.RetireAll, hasSpecialDiagnosticWithoutPositions))
                return;
            // The progress dialog counts one step per non-retired message, and AddMessagesToBase
            // does the writing.
            var dialog = new ProgressDialog(notretired.Count, Resources.RetireProgress,
                "messages", true);
            dialog.PerformProgressAction(AddMessagesToBase, notretired, this);
            // The result of PerformProgressAction is not checked, so saving, marking and filtering
            // run after a cancelled run as well.
            ProcessingEngine.RetiredMessageBase.SaveAllProjects();
            bool errorsFound;
            // The same ErrorInfo can appear under more than one key, so Distinct marks each object
            // once.
            SetRetiredInPlog(notretired.Select(x => x.Value).Distinct(), true, out errorsFound);
            if (errorsFound)
            { 
                Utility.ErrorMessage(Resources.SuppressFilesError, EnvironmentUtils.GetAppName());
            }
            ApplyGlobalFilters();
            Utility.InformationMessage(hasSpecialDiagnosticWithoutPositions ? Resources.SomeAnalyzerWarningsCannotBeSuppressed : Resources.SuppressAllFinishedStandalone);
        }

        void ShowBestWarnings(object sender, EventArgs e)
        {
            using (new WaitCursor())
            {
                // Ignores any sender that is not a ToolStripButton.
                var button = sender as ToolStripButton;

                if (button == null)
                {
                    return;
                }

                // The state before the flip decides the branch. A checked button means
                // best-warnings mode is being turned off, so its custom table is cleared. An
                // unchecked one means the mode is being turned on, so the general Filters button
                // is clicked off first.
                if (button.Checked)
                {
                    _plogController.ClearCustomTable();
                }
                else
                {
                    bestWarningsButtonWasChecked = true;
                    if (this.toolStripButton_Filters.Checked)
                    {
                        this.toolStripButton_Filters.PerformClick();
                    }
                }

                button.Checked = !button.Checked;

                RefreshErrorList();
            }
        }

        private string GetBestWarningFilter(List<ErrorInfo> bestWarnings)
        {
            var filterStr = new StringBuilder();

            foreach (var bestWarning in bestWarnings)
            {
                // Builds one DataView RowFilter clause per warning, matching Line, Message, File
                // and ErrorCode. Message, File and ErrorCode are passed through
                // EscapeLikeExpression; the line number is inserted as is.
                filterStr.Append($"(Line = '{bestWarning.LineNumber}' {and_token} " +
                    "Message LIKE '" + DataTableUtils.EscapeLikeExpression(bestWarning.Message) + "' " +
                      " AND  File = '" + DataTableUtils.EscapeLikeExpression(bestWarning.FileName) + "' " +
                      " AND  ErrorCode = '" + DataTableUtils.EscapeLikeExpression(bestWarning.ErrorCode) + "')");
                filterStr.Append(or_token);
            }
            // Drops the trailing or_token. For warnings A and B the result is "((A)<or>(B))". With
            // an empty list the length check skips the Remove, and the result is "()".
            if (filterStr.Length - or_token.Length >= 0)
                filterStr.Remove(filterStr.Length - or_token.Length, or_token.Length);
            return $"({filterStr})";
        }

        public void ShowWindowBestWarningsTip()
        {
            // Re-enters on the control's thread, so all the checks and the dialog below run there.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(ShowWindowBestWarningsTip));
                return;
            }

            if (DontShowBestWarningsReminded)
                return;

            var exp = "Count(Level)";
            // Counts only rows of levels 1 to 3. Below MinMessagesCountToShowTipBestWarnings, no
            // tip is shown.
            var cnt = _plogController.CalculateMessageCount(exp, "((Level = 1) OR (Level = 2) OR (Level = 3))");
            if (cnt < MinMessagesCountToShowTipBestWarnings)
                return;
            using(var tip = new BelraVex.ObmeRix.Reminder.ReminderDialog(Resources.BestWarningsTip, Resources.BestWarningStartUse, "here", Resources.BestWarningsTipLink, askInFuture: true))
            {
                if (!tip.DontShowAgain)
                {
                    tip.ShowDialog();
                    // Once the tip closes, the additional-actions panel is opened if it is not
                    // already open, and the best-warnings button is made to blink to draw
                    // attention to it.
                    if (toolStripButtonAdditionalActions.Checked == false)
                        toolStripButtonAdditionalActions_Click(toolStripButtonAdditionalActions, new EventArgs());
                    ControlStyleUtils.StartBlinking(toolStripButtonShowBestWarnings, 30);
                    this.Refresh();
                }
                // The user's choice is stored even when the dialog was not shown, and the flag
                // records that a reminder occurred in this run.
                dontShowBestWarningsReminded = tip.DontShowAgain;
                _isAnyReminderShowedForThisRunVisualStudio = true;
            }
        }


        public void UnchekedBestWarnings(bool enable)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<bool>(UnchekedBestWarnings), enable);
                return;
            }
            // When best-warnings mode is active, the filter buttons are re-enabled, and
            // PerformClick routes through ShowBestWarnings to turn the mode off. Afterwards the
            // button's Enabled state follows the argument.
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

        public bool AddMessagesToBase(ProgressDialog dialog, object param)
        {
            try
            {
                DataBindingsDisconnect();

                // param must be the list from GetSortedNonRetiredMessages. Messages are grouped by
                // their project key so each project's suppress paths are looked up once.
                var notretired = param as IList<KeyValuePair<string, ErrorInfo>>;
                // Clearing CurrentLogFile means the grid no longer points at the file on disk once
                // messages change.
                CurrentLogFile = string.Empty;
                foreach (var suppressMessages in notretired.GroupBy(kvp => kvp.Key))
                {
                    var suppressPaths = ProcessingEngine.PluginInstance.GetSuppressFilePathsForProject(suppressMessages.Key);
                    // A project with its own suppress files writes there. Otherwise the
                    // solution-level files are used, with the project group file name, minus
                    // extension, as the project name. If neither exists, the group is skipped and
                    // progress does not advance for it.
                    if (suppressPaths.Any())
                    {
                        foreach (var message in suppressMessages)
                        {
                            // Cancelling returns false midway; messages already written stay
                            // written and stay flagged as retired.
                            if (dialog.CancelRequested)
                                return false;

                            var result = AddMessageToBase(message.Value, suppressPaths, message.Key);

                            // IsRetired is set only when every suppress path accepted the message.
                            if (result)
                            {
                                message.Value.IsRetired = true;
                            }

                            dialog.PerformProgress(1);
                        }
                    }
                    else
                    {
                        var solutionSuppressPaths = ProcessingEngine.PluginInstance.GetSolutionSuppressPaths();
                        if (solutionSuppressPaths.Any())
                        {
                            foreach (var message in suppressMessages)
                            {
                                if (dialog.CancelRequested)
                                    return false;

                                string projectGroupFilename = ProcessingEngine.PluginInstance.GetProjectGroupFilename();
                                var result = AddMessageToBase(message.Value, solutionSuppressPaths, Path.GetFileNameWithoutExtension(projectGroupFilename));

                                if (result)
                                {
                                    message.Value.IsRetired = true;
                                }

                                dialog.PerformProgress(1);
                            }
                        }
                    }
                }
                return true;
            }
            catch (MessageBaseException exception)
            {
                // Only MessageBaseException is caught here; any other exception reaches the
                // caller.
                Utility.ErrorMessage(exception.Message, EnvironmentUtils.GetAppName());
                return false;
            }
        }

        private bool AddMessageToBase(ErrorInfo message, IEnumerable<string> suppressPaths, string projectName)
        {
            var messageBase = ProcessingEngine.RetiredMessageBase;
            // Both this method and RemoveMessageFromBase pass a RetiredMessageBase method group,
            // so they share the same per-path loop.
            return ProcessMessageInBase(message, suppressPaths, projectName, messageBase.AddMessage);
        }

        private bool RemoveMessageFromBase(ErrorInfo message, IEnumerable<string> suppressPaths, string projectName)
        {
            var messageBase = ProcessingEngine.RetiredMessageBase;
            return ProcessMessageInBase(message, suppressPaths, projectName, messageBase.RemoveMessage);
        }

        private bool ProcessMessageInBase(
            ErrorInfo message, 
            IEnumerable<string> suppressPaths, 
            string projectName, 
            Func<string, ErrorInfo, string, bool> ProcessMessage
        )
        {
            // Every path is tried; a failure does not stop the loop. Blank paths count as failures
            // and are never passed to the callback. For paths "a", " ", "b" with both real writes
            // succeeding, the result is false. An empty sequence gives true.
            var result = true;
            foreach (var suppressPath in suppressPaths)
            {
                if (string.IsNullOrWhiteSpace(suppressPath) || !ProcessMessage(suppressPath, message, projectName))
                    result = false;
            }
            return result;
        }

        public void SetRetiredInPlog(IEnumerable<ErrorInfo> rowsToMark, bool retireValue, out bool errorsInSuppressFiles)
        {
            DataBindingsDisconnect();
            bool errorsFound = false;
            // Takes the suppress files that ProcessingEngine recorded as having errors. Duplicates
            // are removed, and matching ignores case.
            var suppressFilesWithErrors = ProcessingEngine.Instance.DequeueSuppressFilesWithErrors().Distinct();
            _plogController.ModifySuppressedMessages(rowsToMark, retireValue, projects =>
            {
                // For each row, the callback gets the row's project names and returns true when
                // any of those projects' suppress paths is an errored file. That result goes back
                // to ModifySuppressedMessages, and errorsFound is set so the caller can report it.
                if (suppressFilesWithErrors.Any(suppressFileWithErrors => 
                    projects.Any(project => 
                    ProcessingEngine.PluginInstance.GetSuppressFilePathsForProject(project).Any(
                        suppressPath => string.Equals(suppressPath, suppressFileWithErrors, StringComparison.InvariantCultureIgnoreCase)
                    )
                )))
                {
                    errorsFound = true;
                    return true;
                }
                return false;
            });

            errorsInSuppressFiles = errorsFound;
        }

        public bool RemoveMessagesForSelectedProjects(ProgressDialog dialog, object param)
        {
            try
            {
                DataBindingsDisconnect();

                // The argument pairs each suppress path with a selected flag; only selected paths
                // are processed, and each advances progress by one.
                var pathPresents = (List<Tuple<SuppressFilePath, bool>>)param;
                foreach (var suppressPath in pathPresents.Where(item => item.Item2).Select(item => item.Item1))
                {
                    if (dialog.CancelRequested)
                        return false;
                    
                    var lastMessageBase = ProcessingEngine.RetiredMessageBase;
                    var suppressPathLocation = suppressPath.SuppressFileLocation;
                    var projectWasRemoved = lastMessageBase.RemoveProject(suppressPathLocation);
                    if (projectWasRemoved)
                    {
                        // When the list holds exactly one entry (counting unselected ones) and
                        // that path is a solution suppress file, all retired rows are restored
                        // with MoveAllRetiredRows. Otherwise only the rows of the path's
                        // associated projects are removed.
                        if (pathPresents.Count() == 1 && 
                            ProcessingEngine.PluginInstance.GetSolutionSuppressPaths()
                                .Any(solutionSuppressPath => 
                                    string.Equals(solutionSuppressPath, suppressPathLocation, EnvironmentUtils.OSDependentPathComparisonOption)
                                )
                        )
                        {
                            _plogController.MoveAllRetiredRows(false, true);
                            dialog.PerformProgress(1);
                            continue;
                        }

                        foreach(var projectName in suppressPath.AssociatedProjectsNames)
                            _plogController.RemoveRetiredMessagesForProject(projectName);
                    }
                    dialog.PerformProgress(1);
                }

                return true;
            }
            catch (MessageBaseException exception)
            {
                Utility.ErrorMessage(exception.Message, EnvironmentUtils.GetAppName());
                return false;
            }
        }

        public void ClearErrorList()
        {
            try
            {
                // Re-enters on the grid's thread.
                if (this.PVSErrorList.InvokeRequired)
                    this.PVSErrorList.Invoke(new Action(ClearErrorList));
                else
                {
                    _plogController.ClearDataTables();
                    UpdateToolstripButtons();
                    // Resetting LastSelRow to 0 makes the next append move the selection to the
                    // last row.
                    LastSelRow = 0;
                    CurrentLogFile = string.Empty;
                    PVSErrorList.StretchToControl();
                }
            }
            catch (Exception e)
            {
                Utility.ProcessInternalError(e);
            }
        }
    }
}
