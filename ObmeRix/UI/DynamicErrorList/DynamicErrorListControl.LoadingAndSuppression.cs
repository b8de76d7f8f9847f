/*
 * Loads a report into the error list, appends messages to it while it is shown, and writes
 * messages into suppress files. LoadPLog reads the report through _plogController and may read a
 * dependency file next to it. It then checks the report's project path against what is open, and
 * in its finally block updates the log state and refreshes the list. Suppress-all runs
 * NeedAddRowsToSuppressMessage, then AddMessagesToBase under a ProgressDialog, which writes each
 * message through SuppressMessageInBase into ProcessingEngine.RetiredMessageBase. After that the
 * base is saved, the rows are marked by UpdateRetiredInPlog and the filters are applied again.
 * Bulk changes to the table are made with the data bindings disconnected, and work on the grid is
 * sent to its thread through Invoke when InvokeRequired is true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Resources;
using System.Text;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;
using BelraVex.ObmeRix.Standalone;
using BelraVex.ObmeRix.Suppression;
using BelraVex.ObmeRix.UI.CheckableMessageBox;
using EvbenorReportsLibrary.AnalyzerReport.Enums;
using AnalyzerType = EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType;
using Timer = System.Windows.Forms.Timer;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    public partial class DynamicErrorListControl :
        UserControl
    {
        /// <summary>
        /// Expects an object array whose first element is the report path. Any other shape returns
        /// before the try block, so the tool strip is not disabled and the finally block does not
        /// run.
        /// </summary>
        public void LoadPLog(object param)
        {
            // success decides whether the finally block updates the current-log state. logModified
            // is never changed here, so a freshly loaded report is always marked unmodified.
            bool success = true;
            bool logModified = false;
            object[] paramArray = param as object[];

            if (paramArray == null || paramArray.Length < 1) {
                return;
            }

            string fileName = paramArray[0] as string;
            if (fileName == null) {
                return;
            }

            try {
                using (new ProcessingStarted())
                {
                    // Disabled for the whole load and enabled again in the finally block on every
                    // path that reaches the try, including the missing-file return below.
                    ToolStripEnable(false);

                    // Returning here still runs the finally block. Because success is false, the
                    // current-log state is kept, but best warnings are still unchecked and the
                    // list is refreshed.
                    if (!File.Exists(fileName)) {
                        success = false;
                        Utility.ErrorMessage(string.Format(Resources.FIleDoesNotExist, fileName));
                        return;
                    }

                    ClearErrorList();

                    //For fast processing
                    DataBindingsDisconnect();

                    // Clearing the information about current report
                    Invoke(new Action(() => {
                        // Done through Invoke so the metadata table is cleared on the control's
                        // thread, even when LoadPLog runs on another thread.
                        _plogController.ClearMetadataTable();
                    }));

                    string message;
                    string projectPath;
                    string log;
                    // On a failed read, the list and the metadata are cleared again, the bindings
                    // are reconnected and the reader's message is shown. The method does not
                    // return, so the dependency file, the metadata check and CurrentLogDirectory
                    // below are still handled.
                    if (!_plogController.ReadPlog(fileName, out message, out projectPath, out log)) {
                        ClearErrorList();
                        Invoke(new Action(() => {
                            _plogController.ClearMetadataTable();
                        }));
                        DataBindingReConnect();
                        Utility.ErrorMessage(message, EnvironmentUtils.GetAppName());
                        success = false;
                    }
                    else {
                        // The string the reader returns in its last out parameter is kept in
                        // _previousGlobalFilterState only when the read succeeds.
                        _previousGlobalFilterState = log;
                    }

                    // The dependency file (read as the viewer's copy of this method reads it) is optional;
                    // a failure reading it is reported but does not stop the report from loading.
                    try
                    {
                        // It sits next to the report with the same base name: run.plog gives run.dpn.
                        var dependencies_file_path = Path.GetDirectoryName(fileName) +
                                             Path.DirectorySeparatorChar +
                                             Path.GetFileNameWithoutExtension(fileName) + ".dpn";
                        if (File.Exists(dependencies_file_path))
                        {
                            using (var openStream = new FileStream(dependencies_file_path, FileMode.Open, FileAccess.Read))
                            {
                                // Deserialized with protobuf as a sequence of pairs, each a long
                                // key with a set of strings. A null result leaves the manager's
                                // current dependencies unchanged.
                                var dependencies = ProtoBuf.Serializer.Deserialize<IEnumerable<KeyValuePair<long, HashSet<string>>>>(openStream);
                                if (dependencies != null)
                                    DependencyManagement.DependencyManager.Instance.Dependencies = dependencies;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Utility.ErrorMessage(e.Message, EnvironmentUtils.GetAppName());
                    }

                    // Runs only when the report carries metadata. It compares the report's project
                    // path with the project group open in the IDE.
                    if (_plogController.IsMetadataPresent)
                    {
                        string warningText = string.Empty;
                        string pathType = string.Empty;
                        // Both values are fixed here. pathType fills the placeholder of the
                        // RelativeMarkerPresent message, and warningText is shown when the report
                        // targets something not loaded.
                        warningText = Resources.IncorrectSolution;
                        pathType = "solution";

                        string solutionPath = ProcessingEngine.PluginInstance.GetProjectGroupFilename();
                        string solutionDirectory = ProcessingEngine.PluginInstance.GetProjectGroupDirectory();

                        if (!ProcessingEngine.PluginInstance.IsProjectGroupOpen()) {
                            // With no project group open, CheckRelativePathCorrectness may rewrite
                            // projectPath through ref. The path is opened in the IDE only when it
                            // returns true. Its message shows the path with every "|?|" removed.
                            if (ProcessingEngine.Instance.CheckRelativePathCorrectness(ref projectPath,
                                string.Format(Resources.RelativeMarkerPresent, pathType, projectPath.Replace("|?|", string.Empty)))) {
                                ProcessingEngine.PluginInstance.OpenProjectInIDE(projectPath);
                            }
                        }
                        else
                        {
                            string activeSourceTreeRoot = PathUtilsSpecific.GetActiveSourceTreeRoot(
                                                                            solutionPath,
                                                                            SettingsManager.Instance.Settings,
                                                                            ProcessingEngine.PluginInstance.IsUseSolutionDirAsSourceTreeRoot(),
                                                                            false
                                                                        );
                            // The report's path may be relative, so it is made absolute against
                            // the active source tree root of the open solution before it is
                            // compared.
                            string plogTarget = PathUtils.TransformPathToAbsolute(projectPath, activeSourceTreeRoot);
                            // A report that targets a .sln file is compared only with the open
                            // solution file. Any other target is compared with every loaded
                            // project path. For example, a target of C:\src\App.sln while
                            // C:\src\Other.sln is open gives the warning below.
                            IEnumerable<string> loadedProjects = Path.GetExtension(plogTarget).Equals(".sln", StringComparison.OrdinalIgnoreCase)
                                ? new List<string>() { solutionPath }
                                : ProcessingEngine.PluginInstance.LoadedProjectsPaths;
                            // The comparison ignores case. A blank target never warns.
                            if (!string.IsNullOrWhiteSpace(plogTarget) &&
                                !loadedProjects.Any(target => target.Equals(plogTarget, StringComparison.OrdinalIgnoreCase))) {
                                Utility.InformationMessage(warningText);
                            }
                        }
                    }

                    // Set from the report path whether or not the read succeeded.
                    CurrentLogDirectory = Path.GetDirectoryName(fileName);

                    DataBindingReConnect();
                }
            }
            catch (Exception ex) {
                // Any exception from the load ends here. Bindings are reconnected so the list is
                // not left detached from its table.
                Utility.ErrorMessage(ex.Message, EnvironmentUtils.GetAppName());
                success = false;

                DataBindingReConnect();
            }
            finally {
                ToolStripEnable(true);

                if (success) {
                    LogModified = logModified;
                    ProcessingEngine.Instance.CurrentLogIsIncremental = false;
                    // Stored as an empty string when the SaveModifiedLog setting is Ask_Always,
                    // and as the loaded path otherwise.
                    CurrentLogFile = SettingsManager.Instance.Settings.SaveModifiedLog == SaveModifiedLogStates.Ask_Always ? string.Empty : fileName;
                    ChangeReloadReport();
                    PVSErrorList.StretchToControl();
                    // LogLoaded is raised only after a successful load, once the list has been
                    // stretched to the control.
                    OnLoadLog(this, new LogEventArgs(fileName));
                }

                // Runs whatever the outcome. It turns best-warnings mode off if it is on and
                // leaves its button enabled.
                UnchekedBestWarnings(true);

                RefreshErrorList();
                DumpTestData();
            }
        }

        private void OnLoadLog(object sender, LogEventArgs e)
        {
            // The event delegate is copied to a local first, so a handler removed on another
            // thread between the null check and the call cannot cause a null reference.
            LogEventHandler handler = LogLoaded;

            if (handler != null) {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Appends a batch of analyzer messages to the full table, then rebinds or updates the grid
        /// and restores the user's selection. Every exception goes to ProcessInternalError and is
        /// not rethrown.
        /// </summary>
        public void AppendMessagesToErrorList(Queue<ErrorInfo> items)
        {
            object[] selectedRowsBeforeUpdate;
            try {
                // The count is read before the empty check because it later chooses between a full
                // rebind and an incremental update.
                var len = items.Count;

                // Exit if there nothing to append
                if (!items.Any()) {
                    return;
                }

                ErrorInfo wrongPathError;
                // An entry with a wrong file path is reported to the background log even when the
                // append succeeds. A failed append stops here, with the grid and selection
                // untouched.
                var appendOK = _plogController.AppendFullTable(items, out wrongPathError);

                if (wrongPathError != null) {
                    Utility.LogMessageFromExtensionInBackground(string.Empty,
                        string.Format(Resources.IncorrectFilePathInMessage, wrongPathError.FileName), string.Empty);
                }
                if (!appendOK) {
                    return;
                }

                selectedRowsBeforeUpdate = null;
                // The rows selected before the update are captured on the grid's thread. If there
                // is no selection, an empty array is stored so the later Length check cannot meet
                // null.
                Action actionSelectRows = () => selectedRowsBeforeUpdate = PVSErrorList.SelectedDataRows ?? new object[0];
                if (PVSErrorList.InvokeRequired) {
                    PVSErrorList.Invoke(actionSelectRows);
                }

                else {
                    actionSelectRows();
                }

                //For optimization do not use syncn. mechanism when updating on small cache.
                if (len > 100000) {
                    DataBindingsDisconnect();
                    DataBindingReConnect();
                    Action actionApplyUIFilters = ApplyUIFilters;
                    if (PVSErrorList.InvokeRequired) {
                        PVSErrorList.Invoke(actionApplyUIFilters);
                    }
                    else {
                        actionApplyUIFilters();
                    }
                }

                else {
                    DataBindingUpdate();
                }

                UpdateToolstripButtons();

                PVSErrorList.AutoSizeVisibleRows();

                //necessary
                PVSErrorList.StretchToControl();

                Action actionSelectRow = () => {
                    // If the row remembered in LastSelRow is still selected, or LastSelRow is 0,
                    // selection jumps to the new last row, so a user on the last row follows new
                    // messages. With 10 rows and row 9 selected, appending 5 moves the selection
                    // to row 14.
                    if (PVSErrorList.Selection.IsSelectedRow(LastSelRow) || LastSelRow == 0) // load log => last stand
                    {
                        PVSErrorList.Selection.ResetSelection(true);
                        PVSErrorList.Selection.SelectRow(PVSErrorList.Rows.Count - 1, true);
                    }

                    else if (selectedRowsBeforeUpdate.Length != 0) {
                        PVSErrorList.Selection.ResetSelection(true);
                        foreach (DataRowView row in selectedRowsBeforeUpdate) {
                            PVSErrorList.Selection.SelectRow(PVSErrorList.Rows.DataSourceRowToIndex(row) + 1, true);
                        }
                    }

                    // The last row is remembered for the next append's check, whichever branch
                    // ran.
                    LastSelRow = PVSErrorList.Rows.Count - 1;
                };

                if (PVSErrorList.InvokeRequired) {
                    PVSErrorList.Invoke(actionSelectRow);
                }
                else {
                    actionSelectRow();
                }
            }
            catch (Exception ex) {
                Utility.ProcessInternalError(ex);
            }
        }

        /// <summary>
        /// Shows a plain text line in the list as a Custom-analyzer entry at level 1, with an empty
        /// code, an empty file and no projects. It goes to the bound table through
        /// AppendBindedTable.
        /// </summary>
        public void AppendTransientMessageToErrorList(string message)
        {
            var ei = new ErrorInfo();
            ei.ErrorCode = string.Empty;
            ei.Message = message;
            ei.AnalyzerType = EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.Custom;
            ei.Level = 1;
            ei.ProjectNames = new List<string>();
            ei.FileName = string.Empty;

            _plogController.AppendBindedTable(ei);

            UpdateToolstripButtons();

            PVSErrorList.AutoSizeVisibleRows();
            if (PVSErrorList.InvokeRequired) {
                // The selection is cleared after the append, on the grid's thread if needed.
                PVSErrorList.Invoke(new Action(() => { PVSErrorList.Selection.ResetSelection(true); }));
            }
            else {
                PVSErrorList.Selection.ResetSelection(true);
            }
        }

        /// <summary>
        /// Same as the transient-message path, but appends an ErrorInfo that is already built.
        /// </summary>
        public void AppendErrorToErrorList(ErrorInfo ei)
        {
            _plogController.AppendBindedTable(ei);
            UpdateToolstripButtons();

            PVSErrorList.AutoSizeVisibleRows();
            if (PVSErrorList.InvokeRequired) {
                PVSErrorList.Invoke(new Action(() => { PVSErrorList.Selection.ResetSelection(true); }));
            }
            else {
                PVSErrorList.Selection.ResetSelection(true);
            }
        }

        public void EnableRetiredMessagesInErrorList(object param)
        {
            using (new WaitCursor()){
                DataBindingsDisconnect();
                // param must be a boxed bool, or the cast throws. Its value is passed inverted as
                // the first argument of MoveAllRetiredRows.
                bool unload = (bool) param;

                _plogController.MoveAllRetiredRows(!unload, false);
                DumpTestData();
            }
        }

        /// <summary>
        /// Checks, in order, whether a suppression over sortedRows may go ahead. Each key is a
        /// project name, and Resources.NoProjectNameID marks a row without a project. An empty list
        /// shows the end message and returns false.
        /// </summary>
        public bool NeedAddRowsToSuppressMessage(
            IList<KeyValuePair<string, ErrorInfo>> sortedRows,
            string questionMessage,
            bool hasSpecialDiagnosticWithoutPositions,
            out bool markAllSuppressFilesAsPrimary)
        {
            markAllSuppressFilesAsPrimary = false;

            if (sortedRows.Count == 0) {
                Utility.ShowSuppressionEndMessage(hasSpecialDiagnosticWithoutPositions, Resources.RetireNoMessages);
                return false;
            }

            var result = DialogResult.None;
            using (var messageBoxWithCheckBox = new YesNoMessageBoxWithCheckBox(questionMessage)) {
                result = messageBoxWithCheckBox.ShowDialog();
                // The checkbox value is copied out even when the answer is No, but callers only
                // use it when true is returned.
                markAllSuppressFilesAsPrimary = messageBoxWithCheckBox.CheckBoxIsChecked;
            }

            // Anything but Yes stops here. Otherwise the viewer gets its own check, told whether
            // any row names a real project.
            if (result != DialogResult.Yes || !ViewerMaySuppress(sortedRows.Any(error => error.Key != Resources.NoProjectNameID))) {
                return false;
            }

            // Fails only when no solution-level suppress path exists and no row names a project.
            // Rows with a project can still go to their project's suppress files.
            if (!ProcessingEngine.PluginInstance.GetSolutionSuppressPaths().Any() &&
                !sortedRows.Any(error => !(Resources.NoProjectNameID == error.Key))) {
                if (Utility.IsUnrealEngineSolution()) {
                    Utility.InformationMessage(Resources.UnrealEngineSolutionSuppressFileNotFound);
                }
                else {
                    Utility.InformationMessage(Resources.SuppressFileSolutionNotFound);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// The Standalone viewer's step before suppressing (the plug-in goes on at once): rows of a
        /// project cannot be suppressed from the viewer, and when it knows no suppress file it asks
        /// for one. True when the suppression may go on.
        /// </summary>
        private static bool ViewerMaySuppress(bool rowsNameAProject)
        {
            // Any host other than the standalone viewer passes at once.
            if (!(ProcessingEngine.PluginInstance is StandaloneTool viewer))
                return true;
            if (rowsNameAProject) {
                Utility.InformationMessage(ResourcesIndependent.CannotSuppress);
                return false;
            }
            if (viewer.GetSolutionSuppressPaths().Any())
                return true;

            // The viewer has no suppress file yet, so the user picks where to save one. The
            // default name gets the .suppress extension, and the filter also offers
            // .suppress.json. Cancelling stops the suppression.
            using (var saveFileDialog = new SaveFileDialog()) {
                saveFileDialog.AddExtension = true;
                saveFileDialog.FileName = "EVBENOR-Studio";
                var defaultSuppressFileExt = ".suppress";
                var defaultJsonSuppressFileExt = ".suppress.json";
                saveFileDialog.DefaultExt = defaultSuppressFileExt;
                saveFileDialog.Filter =
                    "Suppression files (*" + defaultSuppressFileExt + ")|*" + defaultSuppressFileExt + "|" +
                    "Suppression files (*" + defaultJsonSuppressFileExt + ")|*" + defaultJsonSuppressFileExt;
                saveFileDialog.OverwritePrompt = true;
                if (saveFileDialog.ShowDialog() != DialogResult.OK)
                    return false;
                // The chosen path is handed to the viewer before true is returned.
                viewer.SetSuppressFilePath(saveFileDialog.FileName);
            }
            return true;
        }

        private void AddAllMessagesToSuppresionBase(object sender, EventArgs e)
        {
            DynamicErrorListUtils.StopBlinking(toolStripButtonSuppressAll);

            bool hasSpecialDiagnosticWithoutPositions;
            // Only messages not yet suppressed are collected. The out flag records a diagnostic
            // without a position, which changes the end message.
            IList<KeyValuePair<string, ErrorInfo>> sortedRows = Plog.GetSortedNonRetiredMessages(out hasSpecialDiagnosticWithoutPositions);
            bool markAllSuppressFilesAsPrimary;
            if (!NeedAddRowsToSuppressMessage(
                sortedRows,
                Resources.RetireAll,
                hasSpecialDiagnosticWithoutPositions,
                out markAllSuppressFilesAsPrimary)) {
                return;
            }

            var progress = new ProgressDialog(sortedRows.Count, Resources.RetireProgress, "messages", true, false);
            // AddMessagesToBase runs under the dialog. The array order, rows first and then the
            // flag, must match how that method unpacks it.
            bool success = progress.PerformProgressAction(AddMessagesToBase, new object[] { sortedRows, markAllSuppressFilesAsPrimary }, this);

            // Saved even after a cancel or failure, so the messages added before the stop are
            // kept.
            ProcessingEngine.RetiredMessageBase.SaveAllProjects();

            // Distinct drops an ErrorInfo listed under more than one project key, so each message
            // is marked once.
            var sortedRows_ErrorInfos = sortedRows
                                            .Select(x => x.Value)
                                            .Distinct();

            bool errorsInSuppressFiles;
            UpdateRetiredInPlog(sortedRows_ErrorInfos, out errorsInSuppressFiles);
            UpdateToolStripButtonOpenDisplayedSuppressFiles_ActualItmes(true, sortedRows_ErrorInfos);

            if (errorsInSuppressFiles) {
                Utility.ErrorMessage(Resources.SuppressFilesError, EnvironmentUtils.GetAppName());
            }

            // Global filters are applied again after the marking, so suppressed rows are shown or
            // hidden at once. The end message appears only when the progress action returned true.
            ApplyGlobalFilters();

            if (success) {
                Utility.ShowSuppressionEndMessage(hasSpecialDiagnosticWithoutPositions, null);
            }
        }

        private void ShowBestWarnings(object sender, EventArgs e)
        {
            using (new WaitCursor())
            {
                // The clicked button is itself the toggle, so any other sender is ignored.
                if (!(sender is ToolStripMessageLevelButton ts)) {
                    return;
                }

                // The first click hides the introductory tooltip and sets clickCount to 3, so this
                // happens only once.
                if (clickCount < 3)
                {
                    toolTipBW.Hide(toolStripButtonShowBestWarnings.UnderlyingButton);
                    clickCount = 3;
                }

                // Leaving the mode clears the custom table. Entering it first clicks the Filters
                // button off when that is checked.
                if (ts.Checked) {
                    _plogController.ClearCustomTable();
                }
                else {
                    if (toolStripButton_Filters.Checked) {
                        toolStripButton_Filters.PerformClick();
                    }
                }

                // The checked state is flipped only after the table and filter work above, then
                // the list is refreshed.
                ts.Checked = !ts.Checked;

                RefreshErrorList();
                DumpTestData();
            }
        }

        /// <summary>
        /// Builds a DataTable filter expression that matches any of the given warnings. Each
        /// warning becomes a parenthesised group on Line, Message (through LIKE), File and
        /// ErrorCode, and the groups are joined with or_token.
        /// </summary>
        private string GetBestWarningFilter(List<ErrorInfo> bestWarnings)
        {
            var bw_filter = new StringBuilder();
            foreach (var error in bestWarnings) {
                // Message, File and ErrorCode pass through EscapeLikeExpression before being
                // quoted. Line is quoted as text.
                bw_filter.Append(string.Format("({0} = '{1}' {2} ", "Line", error.LineNumber, and_token)
                             + "Message LIKE '" + DataTableUtils.EscapeLikeExpression(error.Message) + "'  AND  "
                             + "File = '" + DataTableUtils.EscapeLikeExpression(error.FileName) + "'  AND  "
                             + "ErrorCode = '" + DataTableUtils.EscapeLikeExpression(error.ErrorCode) + "')");
                bw_filter.Append(or_token);
            }
            // Removes the or_token left after the last group. With two warnings the result is
            // "(group1 or_token group2)". With none, the builder stays empty.
            if (bw_filter.Length - or_token.Length >= 0) {
                bw_filter.Remove(bw_filter.Length - or_token.Length, or_token.Length);
            }
            return $"({bw_filter})";
        }

        /// <summary>
        /// Leaves best-warnings mode if it is on and sets whether its button can be used. A call
        /// from another thread re-runs itself on the control's thread.
        /// </summary>
        public void UnchekedBestWarnings(bool enable)
        {
            if (InvokeRequired) {
                Invoke(new Action<bool>(UnchekedBestWarnings), enable);
                return;
            }

            if (toolStripButtonShowBestWarnings?.Checked == true) {
                // Buttons that keep their checked state are enabled before the click that leaves
                // best-warnings mode.
                foreach (var button in _checkedStatePreservedToolstripButtons) {
                    button.Enabled = true;
                }

                foreach (var button in _checkedStatePreservedToolstripMLButtons) {
                    button.Enabled = true;
                }

                // The click goes through ShowBestWarnings, so the mode is left the same way as by
                // a user click.
                toolStripButtonShowBestWarnings.PerformClick();
            }
            toolStripButtonShowBestWarnings.Enabled = enable;
        }

        public void RefreshToolstripButtonsState()
        {
            if (InvokeRequired) {
                Invoke(new Action(RefreshToolstripButtonsState));
                return;
            }

            foreach (var button in _checkedStatePreservedToolstripButtons) {
                // A button is checked unless its Name is in the UncheckedButtons setting.
                button.Checked = !SettingsManager.Instance.Settings.UncheckedButtons.Contains(button.Name);
            }
            foreach (var button in _checkedStatePreservedToolstripMLButtons) {
                button.Checked = !SettingsManager.Instance.Settings.UncheckedButtons.Contains(button.Name);
            }

            // Gen, OP and OWASP stay visible while either of their two Disable settings is off.
            // For example, DisableGAAnalysis true with DisableGAAnalysisCs false still shows Gen.
            // The other analysis buttons follow one setting each.
            toolStripButton_Gen.Enabled = toolStripButton_Gen.Visible
                                                      = !SettingsManager.Instance.Settings.DisableGAAnalysis || !SettingsManager.Instance.Settings.DisableGAAnalysisCs;

            toolStripButton_OP.Enabled = toolStripButton_OP.Visible
                                                     = !SettingsManager.Instance.Settings.DisableOPAnalysis || !SettingsManager.Instance.Settings.DisableOPAnalysisCs;

            toolStripButton_64.Enabled = toolStripButton_64.Visible = !SettingsManager.Instance.Settings.Disable64BitAnalysis;

            toolStripButton_CS.Enabled = toolStripButton_CS.Visible = !SettingsManager.Instance.Settings.DisableCSAnalysis;

            toolStripButton_MISRA.Enabled = toolStripButton_MISRA.Visible = !SettingsManager.Instance.Settings.DisableMISRAAnalysis;

            toolStripButton_AUTOSAR.Enabled = toolStripButton_AUTOSAR.Visible =
                                                         !SettingsManager.Instance.Settings.DisableAUTOSARAnalysis;

            toolStripButton_OWASP.Enabled = toolStripButton_OWASP.Visible = !SettingsManager.Instance.Settings.DisableOWASPAnalysis || !SettingsManager.Instance.Settings.DisableOWASPAnalysisCs;
        }

        /// <summary>
        /// Runs under the ProgressDialog. It writes each row to the suppress files of its project,
        /// or, when the project has none, to the solution's suppress files. It returns false on
        /// cancel, when some rows found no file, or on a MessageBaseException. Other exceptions are
        /// not caught here.
        /// </summary>
        public bool AddMessagesToBase(ProgressDialog dialog, object param)
        {
            try {
                DataBindingsDisconnect();

                object[] paramArray = param as object[];
                var sortedRows = paramArray[0] as IList<KeyValuePair<string, ErrorInfo>>;
                var markAllSuppressFilesAsPrimary = (bool)paramArray[1];
                // The current log file is cleared because the table is about to change.
                CurrentLogFile = string.Empty;

                var suppressMessageInBaseSpecialMode = markAllSuppressFilesAsPrimary
                    ? SuppressMessageInBaseSpecialMode.IsSuppressAllWithMarkAllSuppressFilesAsPrimary
                    : SuppressMessageInBaseSpecialMode.None;

                bool isSuppressPathsFound = true;

                // Rows already marked as false alarms are skipped and take no progress step.
                sortedRows = sortedRows.Where(row => !row.Value.FalseAlarmMark).ToList();

                IEnumerable<string> solutionSuppressPaths = ProcessingEngine.PluginInstance.GetSolutionSuppressPaths();

                foreach (var grouping in sortedRows.GroupBy(kvp => kvp.Key)) {
                    // Project suppress files take precedence. When the project has any, its rows
                    // are written there and the group ends.
                    IList<string> suppressFilePaths = ProcessingEngine.PluginInstance.GetSuppressFilePathsForProject(grouping.Key).ToList();

                    if (suppressFilePaths.Any()) {
                        foreach (var kvp in grouping) {
                            if (dialog.CancelRequested) {
                                return false;
                            }

                            var status = AddMessageToBase(
                                kvp.Value,
                                suppressFilePaths,
                                kvp.Key,
                                suppressMessageInBaseSpecialMode
                            );

                            if (status == SuppressStatus.Success) {
                                kvp.Value.IsRetired = true;
                            }

                            dialog.PerformProgress(1);
                        }
                        continue;
                    }

                    // A group without project or solution suppress files is skipped without
                    // progress, and the warning below follows once every group is done.
                    isSuppressPathsFound &= solutionSuppressPaths.Any();

                    if (solutionSuppressPaths.Any()) {
                        foreach (var kvp in grouping) {
                            if (dialog.CancelRequested) {
                                return false;
                            }

                            // Rows written to solution files are stored under the project group
                            // file name without its extension, for example MySolution for
                            // C:\x\MySolution.sln.
                            var projectName = ProcessingEngine.PluginInstance.GetProjectGroupFilename();
                            var status = AddMessageToBase(
                                kvp.Value,
                                solutionSuppressPaths,
                                Path.GetFileNameWithoutExtension(projectName),
                                suppressMessageInBaseSpecialMode
                            );

                            // IsRetired is set only on Success, so a partial write leaves the row
                            // unsuppressed in the table.
                            if (status == SuppressStatus.Success) {
                                kvp.Value.IsRetired = true;
                            }

                            dialog.PerformProgress(1);
                        }
                    }
                }

                if (!isSuppressPathsFound) {
                    Utility.WarningMessage(Resources.NotFoundSuppressionBase);

                    return false;
                }

                return true;
            }
            catch (MessageBaseException e) {
                Utility.ErrorMessage(e.Message, EnvironmentUtils.GetAppName());

                return false;
            }
        }

        /// <summary>
        /// Chooses how the primary flag is set when a message is written. None keeps each file's
        /// cached status. UseOnlyPrimarySuppressFiles skips files that are not primary. The last
        /// mode marks every file written as primary.
        /// </summary>
        enum SuppressMessageInBaseSpecialMode
        {
            None,
            UseOnlyPrimarySuppressFiles,
            IsSuppressAllWithMarkAllSuppressFilesAsPrimary
        }

        private SuppressStatus AddMessageToBase(ErrorInfo message, IEnumerable<string> suppressPaths,
            string projectName, SuppressMessageInBaseSpecialMode suppressMessageInBaseSpecialMode)
        {
            EVBENORMessageBase pvsMessageBase = ProcessingEngine.RetiredMessageBase;
            // Works on the engine's shared RetiredMessageBase. RemoveMessageFromBase below is the
            // matching removal.
            return SuppressMessageInBase(
                message,
                suppressPaths,
                projectName,
                pvsMessageBase,
                suppressMessageInBaseSpecialMode
            );
        }


        private SuppressStatus RemoveMessageFromBase(ErrorInfo message, IEnumerable<string> suppressPaths, string projectName)
        {
            EVBENORMessageBase pvsMessageBase = ProcessingEngine.RetiredMessageBase;
            return UnSuppressMessageInBase(message, suppressPaths, projectName, pvsMessageBase);
        }

        /// <summary>
        /// Writes one message to each distinct suppress path, with paths compared by the
        /// OS-dependent comparer. One failure does not stop the others, and it makes the result
        /// UnSuccess.
        /// </summary>
        private SuppressStatus SuppressMessageInBase(ErrorInfo message, IEnumerable<string> suppressPaths,
            string projectName, EVBENORMessageBase pvsMessageBase,
            SuppressMessageInBaseSpecialMode suppressMessageInBaseSpecialMode)
        {
            SuppressStatus result = SuppressStatus.Success;

            var suppressPathsInProject = new HashSet<string>(EnvironmentUtils.OSDependentPathComparer);
            var suppressPathsSet = new HashSet<string>(suppressPaths, EnvironmentUtils.OSDependentPathComparer);
            foreach (string path in suppressPathsSet) {
                // A blank path counts as a failure. It also stays out of suppressPathsInProject,
                // so the not-primary result below cannot come back.
                if (string.IsNullOrWhiteSpace(path)) {
                    result = SuppressStatus.UnSuccess;
                    continue;
                }

                // The file's primary status is read from the cache, which is refreshed for that
                // path first.
                bool isPrimarySuppressFileInCache =
                    SuppressionUtils.UpdateAndGetIsPrimarySuppressFileInCache(path, pvsMessageBase);
                bool markAsPrimary;
                switch (suppressMessageInBaseSpecialMode) {
                    case SuppressMessageInBaseSpecialMode.None:
                        markAsPrimary = isPrimarySuppressFileInCache;
                        break;
                    case SuppressMessageInBaseSpecialMode.UseOnlyPrimarySuppressFiles:
                        if (!isPrimarySuppressFileInCache) {
                            suppressPathsInProject.Add(path);
                            continue;
                        }
                        markAsPrimary = isPrimarySuppressFileInCache;
                        break;
                    case SuppressMessageInBaseSpecialMode.IsSuppressAllWithMarkAllSuppressFilesAsPrimary:
                        markAsPrimary = true;
                        break;
                    default:
                        markAsPrimary = isPrimarySuppressFileInCache;
                        break;
                }

                if (pvsMessageBase.AddMessage(path, message, projectName, markAsPrimary)) {
                    // In mark-all mode the file has just been written as primary, so the cache is
                    // refreshed again to show it.
                    if (suppressMessageInBaseSpecialMode == SuppressMessageInBaseSpecialMode.IsSuppressAllWithMarkAllSuppressFilesAsPrimary) {
                        SuppressionUtils.UpdateAndGetIsPrimarySuppressFileInCache(path, pvsMessageBase);
                    }

                    // The file that now holds the message is recorded for it, so its suppress
                    // files can be shown without a new lookup.
                    Plog.AddSuppressFilesForErrorInfoToCache(message, new[] { path });
                } else {
                    result = SuppressStatus.UnSuccess;
                }
            }

            // When every path was skipped as not primary, this result outranks UnSuccess. Two
            // non-primary paths give NotSuppressedInAnyPrimarySuppressFileInProject. One primary
            // path written without error gives Success. An empty path list also gives Success.
            if (suppressPathsSet.Count > 0 && suppressPathsSet.Count == suppressPathsInProject.Count) {
                return SuppressStatus.NotSuppressedInAnyPrimarySuppressFileInProject;
            }

            return result;
        }

        private SuppressStatus UnSuppressMessageInBase(ErrorInfo message, IEnumerable<string> suppressPaths, string projectName,
            EVBENORMessageBase pvsMessageBase)
        {
            SuppressStatus result = SuppressStatus.Success;

            // Removes the message from each distinct suppress path. A blank path or a failed
            // removal gives UnSuccess without stopping the loop, and only removed files are
            // dropped from the message's cache.
            foreach (string suppressPath in suppressPaths.Distinct(EnvironmentUtils.OSDependentPathComparer)) {
                if (string.IsNullOrWhiteSpace(suppressPath)) {
                    result = SuppressStatus.UnSuccess;
                    continue;
                }

                if (pvsMessageBase.RemoveMessage(suppressPath, message, projectName)) {
                    Plog.RemoveSuppressFilesForErrorInfoFromCache(message, new[] { suppressPath });
                }
                else {
                    result = SuppressStatus.UnSuccess;
                }
            }

            return result;
        }

        /// <summary>
        /// marks retired messages to retire in the plog table, 
        /// but in fact does not change cache for ProcessingEngine.RetiredMessageBase
        /// </summary>
        public void UpdateRetiredInPlog(IEnumerable<ErrorInfo> rowsToMark, out bool errorsInSuppressFiles)
        {
            DataBindingsDisconnect(); //breaking off the field update in PVSErrorList

            bool errorsFound = false;
            // Suppress files recorded with errors are taken from the engine once, before the table
            // is changed.
            IEnumerable<string> suppressFilesWithErrors = ProcessingEngine.Instance.DequeueSuppressFilesWithErrors().Distinct();

            _plogController.ModifySuppressedMessages(
                rowsToMark,
                (projects) => {
                    // For each row's projects, the callback is true when any suppress path of
                    // those projects matches a file with errors, ignoring case.
                    if (suppressFilesWithErrors.Any(suppressFileWithErrors =>
                        projects.Any(project => ProcessingEngine.PluginInstance.GetAllSuppressPaths(project).Any(suppressPath =>
                            string.Equals(suppressPath, suppressFileWithErrors, StringComparison.InvariantCultureIgnoreCase)))))
                    {
                        errorsFound = true;
                        return true;
                    }
                    return false;
                });

            // errorsFound is read only after ModifySuppressedMessages returns, so only callbacks
            // made during that call count.
            errorsInSuppressFiles = errorsFound;
        }
    }
}
