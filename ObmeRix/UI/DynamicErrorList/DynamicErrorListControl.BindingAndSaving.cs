/*
 * Builds the column layout of the error grid, binds the grid to data views from the log
 * controller, and writes the current log to disk. CreateColumns sets up each column's base view
 * and the condition views that restyle cells for selected rows, retired rows and an empty filtered
 * table. DataBindingsDisconnect keeps the controller's sort string and clears the grid source.
 * DataBindingReConnect later builds a fresh table with that sort string, but only while the source
 * is null, and SelectBindingView swaps views while one is bound. SaveXMLLog picks a target from
 * its argument or from a file or folder dialog and has the controller write the log. For converted
 * formats it passes a temporary file to RunPlogConverter, which runs an external converter process
 * and then renames or removes the files.
 */
using DevAge.ComponentModel;
using SourceGrid;
using SourceGrid.Cells.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using EnvDTE;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;
using BelraVex.ObmeRix.Plog;
using System.Diagnostics;

namespace BelraVex.ObmeRix.UI.DynamicErrorList {
    public partial class DynamicErrorListControl : UserControl {
        /// <summary>
        /// Adds eleven columns in a fixed order: Level, FavIcon, DefaultOrder, ErrorCodeNumeric,
        /// CWECodeNumeric, SAST, Message, Project, ShortFile, Line and FalseAlarm. The index-based
        /// Visible assignments below (2, 4, 5, 7) rely on this order, so inserting a column earlier
        /// shifts them onto the wrong column. Any exception goes to Utility.ProcessInternalError,
        /// and the columns added before it stay in the grid.
        /// </summary>
        private void CreateColumns() {
            try {
                // Plain top-left, non-wrapping view shared as the base view of the SAST, Project,
                // File and Line columns.
                SourceGrid.Cells.Views.Cell cViewLeft = new SourceGrid.Cells.Views.Cell();
                cViewLeft.TextAlignment = DevAge.Drawing.ContentAlignment.TopLeft;
                cViewLeft.WordWrap = false;

                // Wrapping variant of the left view, used only by the Message column so long
                // messages can span several lines.
                SourceGrid.Cells.Views.Cell cViewLeft_W_WrapYes = new SourceGrid.Cells.Views.Cell();
                cViewLeft_W_WrapYes.TextAlignment = DevAge.Drawing.ContentAlignment.TopLeft;
                cViewLeft_W_WrapYes.WordWrap = true;

                // A Link view with an underlined message-box font, shared as the base view of the
                // Code and CWE columns.
                SourceGrid.Cells.Views.Cell cViewLeft_Underlined = new SourceGrid.Cells.Views.Link();
                cViewLeft_Underlined.Font = new Font(SystemFonts.MessageBoxFont, FontStyle.Underline);
                cViewLeft_Underlined.WordWrap = false;
                cViewLeft_Underlined.TextAlignment = DevAge.Drawing.ContentAlignment.TopLeft;

                // Base view of the ID column; WordWrap is not set, so it keeps whatever the Cell
                // default is.
                SourceGrid.Cells.Views.Cell cViewCenter = new SourceGrid.Cells.Views.Cell();
                cViewCenter.TextAlignment = DevAge.Drawing.ContentAlignment.TopLeft;

                // Unstretched top-left image view for the favourite icon column.
                SourceGrid.Cells.Views.Cell cViewImageLeft = new SourceGrid.Cells.Views.Cell();

                cViewImageLeft.ImageStretch = false;
                cViewImageLeft.ImageAlignment = DevAge.Drawing.ContentAlignment.TopLeft;
                cViewImageLeft.WordWrap = false;

                // Unstretched image view centred horizontally, used by the FA column.
                SourceGrid.Cells.Views.Cell cViewImageCenter = new SourceGrid.Cells.Views.Cell();

                cViewImageCenter.ImageStretch = false;
                cViewImageCenter.ImageAlignment = DevAge.Drawing.ContentAlignment.TopCenter;
                cViewImageCenter.WordWrap = false;

                // Stretched image with zero padding, so the Level image fills the cell; the Level
                // column gets no conditions, so it looks the same whether or not its row is
                // selected or retired.
                SourceGrid.Cells.Views.Cell cViewLevel = new SourceGrid.Cells.Views.Cell();

                cViewLevel.ImageStretch = true;
                cViewLevel.ImageAlignment = DevAge.Drawing.ContentAlignment.MiddleLeft;
                cViewLevel.Padding = new DevAge.Drawing.Padding(0);
                cViewLevel.WordWrap = false;

                SourceGrid.Cells.Views.ColumnHeader cViewHeaderLeft = new SourceGrid.Cells.Views.ColumnHeader();
                cViewHeaderLeft.ImageStretch = false;
                cViewHeaderLeft.ImageAlignment = DevAge.Drawing.ContentAlignment.TopLeft;
                cViewHeaderLeft.WordWrap = false;

                // Creates columns
                SourceGrid.DataGridColumn c;

                // cellCloned is a separate copy of cViewLeft, so the retired views built from it
                // can be restyled without touching the plain view that several columns share.
                SourceGrid.Cells.Views.Cell cellCloned;
                SourceGrid.Conditions.ConditionView view;
                SourceGrid.Conditions.ConditionView linkView;

                cellCloned = cViewLeft.Clone() as SourceGrid.Cells.Views.Cell;
                // This single condition instance is added to the ID, SAST, Message, Project, File
                // and Line columns and applies to retired rows that are not selected. Any change
                // to it affects all of those columns at once.
                view = new RetiredMessageConditionView(cellCloned,
                    RetiredNotSelectedEvaluateFunction);


                c = PVSErrorList.Columns.Add("Level", String.Empty, typeof(UInt32));
                c.DataCell.View = cViewLevel;


                c = PVSErrorList.Columns.Add("FavIcon", String.Empty, typeof(String));
                c.DataCell.View = cViewImageLeft;

                c.HeaderCell.View = cViewHeaderLeft;

                // Each condition gets its own clone of the column's data view, so restyling for
                // the selected-retired, selected and empty-filtered-table cases never alters the
                // shared base view. The same three-condition pattern repeats for most columns
                // below.
                c.Conditions.Add(
                    new SelectedAndRetiredConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        RetiredSelectedEvaluateFunction
                    )
                );
                c.Conditions.Add(
                    new SelectionConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        SelectedEvaluateFunction
                    )
                );
                c.Conditions.Add(
                    new FilteredEmptyTableConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        FilteredEmptyTableEvaluateFunction
                    )
                );


                // Third column added, which is why index 2 is used for its visibility, taken from
                // the saved column state.
                c = PVSErrorList.Columns.Add("DefaultOrder", "ID", typeof(int));
                PVSErrorList.Columns[2].Visible = SettingsManager.Instance.Settings.ColumnStates.Order_IsVisible;
                c.DataCell.View = cViewCenter;

                c.Conditions.Add(view);

                c.Conditions.Add(
                    new SelectedAndRetiredConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        RetiredSelectedEvaluateFunction
                    )
                );
                c.Conditions.Add(
                    new SelectionConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        SelectedEvaluateFunction
                    )
                );
                c.Conditions.Add(
                    new FilteredEmptyTableConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        FilteredEmptyTableEvaluateFunction
                    )
                );

                // linkView starts from a clone of the underlined view, so retired, not-selected
                // rows in the Code and CWE columns keep the link look; one instance is shared by
                // both columns.
                linkView = new
                             RetiredMessageConditionView(
                             cViewLeft_Underlined.Clone() as SourceGrid.Cells.Views.Cell,
                             RetiredNotSelectedEvaluateFunction);


                c = PVSErrorList.Columns.Add("ErrorCodeNumeric", "Code", typeof(UInt32));
                c.DataCell.View = cViewLeft_Underlined;

                c.Conditions.Add(linkView);


                c.Conditions.Add(
                    new SelectedAndRetiredConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        RetiredSelectedEvaluateFunction
                    )
                );
                c.Conditions.Add(
                    new SelectionConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        SelectedEvaluateFunction
                    )
                );
                // Only the Code column uses the link flavour of the empty-table condition; every
                // other column uses FilteredEmptyTableConditionView.
                c.Conditions.Add(
                    new FilteredEmptyTableConditionLinkView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        FilteredEmptyTableEvaluateFunction
                    )
                );


                // Index 4 is this CWE column; its visibility follows the DisplayCWE setting, the
                // same setting that adds the CWE option to the converter command line.
                c = PVSErrorList.Columns.Add("CWECodeNumeric", "CWE", typeof(UInt32));
                ((ColumnInfo)PVSErrorList.Columns[4]).Visible = SettingsManager.Instance.Settings.DisplayCWE;
                c.DataCell.View = cViewLeft_Underlined;
                c.Conditions.Add(linkView);
                c.Conditions.Add(
                    new SelectedAndRetiredConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        RetiredSelectedEvaluateFunction
                    )
                );
                c.Conditions.Add(
                    new SelectionConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        SelectedEvaluateFunction
                    )
                );
                c.Conditions.Add(
                    new FilteredEmptyTableConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        FilteredEmptyTableEvaluateFunction
                    )
                );


                c = PVSErrorList.Columns.Add("SAST", "SAST", typeof(string));
                // Index 5 is this SAST column, shown according to DisplaySAST.
                PVSErrorList.Columns[5].Visible = SettingsManager.Instance.Settings.DisplaySAST;
                c.DataCell.View = cViewLeft;
                c.Conditions.Add(
                    new SelectedAndRetiredConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        RetiredSelectedEvaluateFunction
                    )
                );
                c.Conditions.Add(view);
                c.Conditions.Add(
                    new SelectionConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        SelectedEvaluateFunction
                    )
                );
                c.Conditions.Add(
                    new FilteredEmptyTableConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        FilteredEmptyTableEvaluateFunction
                    )
                );

                c = PVSErrorList.Columns.Add("Message", "Message", typeof(String));
                c.DataCell.View = cViewLeft_W_WrapYes;

                c.Conditions.Add(
                    new SelectedAndRetiredConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        RetiredSelectedEvaluateFunction
                    )
                );
                c.Conditions.Add(view);
                // In the Message column, selection is split in two. Non-retired selected rows get
                // a clone of the wrapping view, and the next condition gives retired selected rows
                // a clone of the retired, non-wrapping view.
                c.Conditions.Add(
                    new SelectionConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        NonRetiredSelectedEvaluateFunction
                    )
                );
                c.Conditions.Add(
                    new SelectionConditionView(
                        cellCloned.Clone() as SourceGrid.Cells.Views.IView,
                        RetiredSelectedEvaluateFunction
                    )
                );
                c.Conditions.Add(
                    new FilteredEmptyTableConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        FilteredEmptyTableEvaluateFunction
                    )
                );


                c = PVSErrorList.Columns.Add("Project", "Project", typeof(String));
                // Index 7 is the Project column, shown according to the saved column state.
                PVSErrorList.Columns[7].Visible = SettingsManager.Instance.Settings.ColumnStates.Project_IsVisible;
                c.DataCell.View = cViewLeft;

                c.Conditions.Add(
                    new SelectedAndRetiredConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        RetiredSelectedEvaluateFunction
                    )
                );
                c.Conditions.Add(view);
                c.Conditions.Add(
                    new SelectionConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        SelectedEvaluateFunction
                    )
                );
                c.Conditions.Add(
                    new FilteredEmptyTableConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        FilteredEmptyTableEvaluateFunction
                    )
                );

                c = PVSErrorList.Columns.Add("ShortFile", "File", typeof(String));
                c.DataCell.View = cViewLeft;

                c.Conditions.Add(
                    new SelectedAndRetiredConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        RetiredSelectedEvaluateFunction
                    )
                );
                c.Conditions.Add(view);
                c.Conditions.Add(
                    new SelectionConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        SelectedEvaluateFunction
                    )
                );
                c.Conditions.Add(
                    new FilteredEmptyTableConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        FilteredEmptyTableEvaluateFunction
                    )
                );


                c = PVSErrorList.Columns.Add("Line", "Line", typeof(String));
                c.DataCell.View = cViewLeft;

                c.Conditions.Add(
                    new SelectedAndRetiredConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        RetiredSelectedEvaluateFunction
                    )
                );
                c.Conditions.Add(view);
                c.Conditions.Add(
                    new SelectionConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        SelectedEvaluateFunction
                    )
                );
                c.Conditions.Add(
                    new FilteredEmptyTableConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        FilteredEmptyTableEvaluateFunction
                    )
                );

                // The FA column has no shared retired view, so retired, not-selected rows keep the
                // centred image view.
                c = PVSErrorList.Columns.Add("FalseAlarm", "FA", typeof(string));
                c.DataCell.View = cViewImageCenter;

                c.Conditions.Add(
                    new SelectedAndRetiredConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        RetiredSelectedEvaluateFunction
                    )
                );
                c.Conditions.Add(
                    new SelectionConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        SelectedEvaluateFunction
                    )
                );
                c.Conditions.Add(
                    new FilteredEmptyTableConditionView(
                        (c.DataCell.View as ICloneable).Clone() as SourceGrid.Cells.Views.IView,
                        FilteredEmptyTableEvaluateFunction
                    )
                );

                // Registers Line as a further key tied to sorting by ShortFile.
                PVSErrorList.AddMultilineSortBinding("ShortFile", new List<string> { "Line" });

                // при нажатии на иконку сортируем файлы избранности как надо
                PVSErrorList.AddColumnWithInvertedSort("FavIcon");
            }
            catch (Exception ex) {
                // A failure while building columns is reported here rather than thrown, so the
                // control still loads with the columns added so far.
                Utility.ProcessInternalError(ex);
            }
        }

        /// <summary>
        /// Refresh is left entirely to the controller; unlike the methods below, it does not
        /// marshal onto the grid's thread.
        /// </summary>
        private void DataBindingUpdate() {
            _plogController.UpdateBindedTable();
        }

        /// <summary>
        /// Rebuilds the binding only when the grid has no source, using _lastSortString so that a
        /// sort made before DataBindingsDisconnect is restored. Calling it while a source is bound
        /// does nothing.
        /// </summary>
        private void DataBindingReConnect() {
            try {
                // Off the UI thread, the method re-runs itself synchronously on the grid's thread;
                // the else branch makes sure the binding work runs once, on the right thread.
                if (PVSErrorList.InvokeRequired) {
                    PVSErrorList.Invoke(
                        new Action(this.DataBindingReConnect)
                    );
                }
                else {
                    if (PVSErrorList.DataSource == null) {
                        // The controller generates the table and view from the remembered sort
                        // string, and the grid receives them wrapped in a BoundDataView.
                        DataView generatedView = _plogController.GenerateBindedTable(_lastSortString);

                        PVSErrorList.DataSource = new BoundDataView(generatedView);
                        GC.Collect();
                    }
                }
            }
            catch (Exception ex) {
                // Exceptions from generating or binding the table are reported, not thrown,
                // leaving the grid without a source.
                Utility.ProcessInternalError(ex);
            }
        }

        /// <summary>
        /// Same thread marshaling as DataBindingReConnect; the return stops the calling thread from
        /// also running the body.
        /// </summary>
        private void DataBindingsDisconnect() {
            if (PVSErrorList.InvokeRequired) {
                PVSErrorList.Invoke(
                    new Action(this.DataBindingsDisconnect)
                );
                return;
            }

            // The sort string is read before ResetTableBinding. Only a non-null value replaces the
            // saved one, so a disconnect with no active sort keeps the earlier sort for the next
            // reconnect.
            if (_plogController.SortString != null) {
                _lastSortString = _plogController.SortString;
            }

            _plogController.ResetTableBinding();

            // A null source is what DataBindingReConnect checks for, so this line enables the next
            // rebuild.
            PVSErrorList.DataSource = null;

            // The remembered filter states are cleared together with the binding.
            _previousGlobalFilterState = null;
            _previousUIFiltersState = null;
        }

        /// <summary>
        /// Switches the grid to another view of the same data and sets whether the list and its
        /// context menu are usable.
        /// </summary>
        private void SelectBindingView(DataView newView, bool errorListEnabled, bool contextMenuEnabled) {
            if (PVSErrorList.InvokeRequired) {
                PVSErrorList.Invoke(
                    new Action<DataView, bool, bool>(this.SelectBindingView), newView, errorListEnabled, contextMenuEnabled
                );
                return;
            }

            // Nothing happens for a null view or while no BoundDataView is bound. In those cases
            // the enabled and context-menu flags are not applied either.
            if (newView == null) {
                return;
            }

            BoundDataView boundView = PVSErrorList.DataSource as BoundDataView;

            if (boundView == null)
                return;

            // The enabled state and context menu are applied even when the view is already the
            // bound one.
            PVSErrorList.Enabled = errorListEnabled;
            ContextMenuStrip = contextMenuEnabled ? PVSContextMenuStrip : null;

            // This is a reference comparison, so re-selecting the current view skips a costly
            // rebind.
            if (boundView.DataView == newView) {
                return;
            }

            // Layout is suspended while the source is replaced to avoid intermediate redraws.
            PVSErrorList.SuspendLayout();
            PVSErrorList.DataSource = new BoundDataView(newView);
            PVSErrorList.ResumeLayout();
        }

        public event LogEventHandler LogLoaded;

        public event LogEventHandler LogSaved;

        /// <summary>
        /// Returns true only when a file was written, or written and converted. The flags decide
        /// the path: directSave for native log files, jsonSave for JSON, and neither, with
        /// dialogSave, for formats produced by the converter. The finally block uses res and
        /// directSave to update LogModified and CurrentLogFile and to raise LogSaved.
        /// </summary>
        public bool SaveXMLLog(String param, ProcessingEngine.SaveDialogType saveDialogType = ProcessingEngine.SaveDialogType.File) {
            bool res = false;
            string fullPathToSaveLog = String.Empty;
            string directoryToSaveLog = String.Empty;

            // Temporary suffix for converted formats. The controller first writes a native log at
            // the chosen path plus this suffix, and the converter reads that file; for example,
            // report.csv becomes report.csv.tmp followed by the log extension.
            string ext = ".tmp" + PlogFileExtensionUtils.PlogExtension;

            LicenseInfo.RegistrationStates registrationState = SettingsManager.Instance.LicenseInfo.RegistrationState;

            bool directSave = false;
            bool jsonSave = false;
            bool dialogSave = false;

            string logFilename;

            PlogFileExtensionUtils.PlogFileType selectedExtensionType;

            try {
                // The default dialog file name comes from the project group file without its
                // extension, with a fixed fallback when it is empty.
                logFilename = Path.GetFileNameWithoutExtension(ProcessingEngine.PluginInstance.GetProjectGroupFilename());

                if (String.IsNullOrEmpty(logFilename)) {
                    logFilename = "PVS-Studio-log";
                }

                // An explicit path skips all dialogs; it is trimmed and its directory is
                // remembered for CurrentLogDirectory.
                if (!String.IsNullOrEmpty(param)) {
                    fullPathToSaveLog = param;
                    fullPathToSaveLog = Utility.TrimFileName(fullPathToSaveLog);
                    directoryToSaveLog = Path.GetDirectoryName(fullPathToSaveLog);
                }

                // Explicit-path saves keep this type, so they are always written in Full mode.
                selectedExtensionType = PlogFileExtensionUtils.PlogFileType.UnparsedLog;

                if (String.IsNullOrEmpty(fullPathToSaveLog)) {
                    string initialPath = string.Empty;

                    // An initial dialog folder is set only when the setting asks for it, and the
                    // last log directory is preferred over the project group directory.
                    if (SettingsManager.Instance.Settings.UseSolutionFolderAsInitial) {
                        if (String.IsNullOrEmpty(CurrentLogDirectory)) {
                            initialPath = ProcessingEngine.PluginInstance.GetProjectGroupDirectory();
                        }
                        else {
                            initialPath = CurrentLogDirectory;
                        }
                    }


                    if (saveDialogType == ProcessingEngine.SaveDialogType.File) {
                        using (SaveFileDialog sfd = new SaveFileDialog()) {
                            sfd.AddExtension = true;
                            // Substring(1) drops the leading dot, since DefaultExt takes the
                            // extension without one.
                            sfd.DefaultExt = PlogFileExtensionUtils.PlogExtension.Substring(1);
                            sfd.Filter = PlogFileExtensionUtils.PlogSaveFileDialogFilter;
                            sfd.FileName = logFilename;

                            if (!String.IsNullOrWhiteSpace(initialPath)) {
                                sfd.InitialDirectory = initialPath;
                            }

                            sfd.OverwritePrompt = true;

                            if (sfd.ShowDialog() == DialogResult.OK) {
                                fullPathToSaveLog = sfd.FileName;
                                directoryToSaveLog =
                                    Path.GetDirectoryName(fullPathToSaveLog);
                                // FilterIndex is 1-based while the filter item list is 0-based;
                                // choosing the second filter reads element 1.
                                selectedExtensionType =
                                    PlogFileExtensionUtils.PlogSaveFileDialogFilterItems[sfd.FilterIndex - 1].Item1;

                                dialogSave = true;
                                // The two native formats are written directly and the two JSON
                                // formats as JSON. Any other choice leaves both flags false, which
                                // sends the file through the converter.
                                directSave =
                                    (selectedExtensionType == PlogFileExtensionUtils.PlogFileType.UnparsedLog ||
                                     selectedExtensionType == PlogFileExtensionUtils.PlogFileType.FilteredPlog);
                                jsonSave =
                                    (selectedExtensionType == PlogFileExtensionUtils.PlogFileType.JsonLog ||
                                     selectedExtensionType == PlogFileExtensionUtils.PlogFileType.FilteredJson);
                            }
                            else {
                                // Cancelling the dialog returns false before anything is written,
                                // and the finally block changes nothing.
                                return false;
                            }
                        }
                    }
                    else if (saveDialogType == ProcessingEngine.SaveDialogType.Directory) {
                        // Folder mode always produces a full HTML report. The temporary log is
                        // named from logFilename inside the chosen folder, and the converter
                        // writes its output there.
                        using (FolderBrowserDialog fbd = new FolderBrowserDialog()) {
                            fbd.ShowNewFolderButton = true;

                            if (!String.IsNullOrWhiteSpace(initialPath)) {
                                fbd.SelectedPath = initialPath;
                            }

                            fbd.Description = Resources.FolderBrowserFullHTMLDescription;

                            if (fbd.ShowDialog() == DialogResult.OK) {
                                directoryToSaveLog = fbd.SelectedPath;
                                fullPathToSaveLog = Path.Combine(directoryToSaveLog, logFilename);
                                selectedExtensionType = PlogFileExtensionUtils.PlogFileType.FullHtmlLog;

                                dialogSave = true;
                                directSave = false;
                            }
                            else {
                                return false;
                            }
                        }
                    }
                    else {
                        // Any other dialog type saves nothing.
                        return false;
                    }
                }
                else {
                    // For an explicit path, a missing directory is created first. A path ending
                    // exactly in lowercase .json is saved as JSON and everything else as a native
                    // log.
                    FileInfo fileInfo = new FileInfo(fullPathToSaveLog);

                    if (!Directory.Exists(fileInfo.DirectoryName)) {
                        Directory.CreateDirectory(fileInfo.DirectoryName);
                    }

                    if (Path.GetExtension(fullPathToSaveLog) == ".json") {
                        jsonSave = true;
                    }
                    else {
                        directSave = true;
                    }
                }

                // Writing happens only for dialog saves or for explicit paths whose extension
                // matches the log or JSON extension, ignoring case. For example, an explicit
                // "out.txt" sets directSave but writes nothing, so res stays false.
                if (Path.GetExtension(fullPathToSaveLog).Equals(PlogFileExtensionUtils.PlogExtension, StringComparison.InvariantCultureIgnoreCase)
                    || Path.GetExtension(fullPathToSaveLog).Equals(PlogFileExtensionUtils.JsonLogExtension, StringComparison.InvariantCultureIgnoreCase)
                    || dialogSave) {
                    // Remembered as the starting folder for the next dialog.
                    CurrentLogDirectory = directoryToSaveLog;

                    // Only converted formats get the temporary suffix; the file the user named is
                    // produced later by the converter.
                    if (dialogSave && !directSave && !jsonSave) {
                        fullPathToSaveLog = fullPathToSaveLog + ext;
                    }

                    string IDEVersion = ProcessingEngine.PluginInstance.GetIDEVersion();
                    string projectFileName = ProcessingEngine.PluginInstance.GetProjectGroupFilename();

                    // Filtered plog, filtered JSON and full HTML dialog choices write only
                    // filtered messages; every other case writes the full log.
                    WriteMode curWriteMode = WriteMode.Full;

                    if (dialogSave) {
                        switch (selectedExtensionType) {
                            case PlogFileExtensionUtils.PlogFileType.FilteredPlog:
                            case PlogFileExtensionUtils.PlogFileType.FilteredJson:
                            case PlogFileExtensionUtils.PlogFileType.FullHtmlLog:
                                curWriteMode = WriteMode.Filtered;
                                break;
                        }
                    }

                    try {
                        // Success is set here only for direct and JSON saves; for converted
                        // formats it is decided by RunPlogConverter below.
                        _plogController.WritePlog(fullPathToSaveLog, curWriteMode, projectFileName, IDEVersion, jsonSave);

                        if (directSave || jsonSave) {
                            res = true;
                        }
                    }
                    catch (Exception e) {
                        // A write failure is shown to the user. For converted formats the
                        // converter step still runs, but it returns false because the temporary
                        // file is missing.
                        res = false;
                        Utility.ErrorMessage(
                            String.Format(Resources.UnableToWriteXML, fullPathToSaveLog, e.Message),
                            EnvironmentUtils.GetAppName()
                        );
                    }
                }

                if (dialogSave && !directSave && !jsonSave) {
                    // Converts the temporary log into the selected format and removes the
                    // temporary file.
                    res = RunPlogConverter(fullPathToSaveLog, directoryToSaveLog, selectedExtensionType, ext);
                }
            }
            catch (Exception e) {
                // Unexpected errors, such as a missing converter, are reported and the save counts
                // as failed.
                Utility.ProcessInternalError(e);
                res = false;
            }
            finally {
                // On success the log counts as unmodified. Only direct native saves become the
                // current log file and raise LogSaved; JSON and converted outputs clear
                // CurrentLogFile.
                if (res) {
                    LogModified = false;

                    if (directSave) {
                        CurrentLogFile = fullPathToSaveLog;
                        OnLogSave(this, new LogEventArgs(fullPathToSaveLog));
                    }
                    else {
                        CurrentLogFile = String.Empty;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Copying the delegate to a local makes a handler removed after the null check harmless.
        /// </summary>
        void OnLogSave(object sender, LogEventArgs e) {
            LogEventHandler handler = LogSaved;
            if (handler != null) {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Runs the external converter on the temporary log plogPath, writing into plogDir, then
        /// moves the result to the path the user chose. It returns false on a missing input, a
        /// non-zero exit code or a file error during the rename.
        /// </summary>
        private bool RunPlogConverter(string plogPath, string plogDir, PlogFileExtensionUtils.PlogFileType selectedExtensionType, string tmpSuffix) {
            if (!File.Exists(plogPath)) {
                return false;
            }

            // The converter is expected next to this module; if it is absent, the exception
            // reaches SaveXMLLog's outer catch.
            string pathToPlogConverter = Path.Combine(CommonTypes.SpecificCompilation.EnvironmentUtilsSpecific.GetModuleDirectory(), "PlogConverter.exe");

            if (!File.Exists(pathToPlogConverter)) {
                throw new InvalidOperationException($"Plog Converter was not found at {pathToPlogConverter}");
            }

            // A resulting command line looks like: -t Csv -o "C:\out" -r "C:\src" -m CWE
            // "C:\out\report.csv.tmp.ext", with the -r and -m parts present only when their values
            // are set.
            string args = "-t ";

            LogRenderType logRenderType;

            // Only text, CSV, HTML and full HTML can be converted; any other type throws, which
            // also covers values added to the enum later.
            switch (selectedExtensionType) {
                case PlogFileExtensionUtils.PlogFileType.PlainTextLog:
                    logRenderType = LogRenderType.Txt;
                    break;
                case PlogFileExtensionUtils.PlogFileType.CsvLog:
                    logRenderType = LogRenderType.Csv;
                    break;
                case PlogFileExtensionUtils.PlogFileType.HtmlLog:
                    logRenderType = LogRenderType.Html;
                    break;
                case PlogFileExtensionUtils.PlogFileType.FullHtmlLog:
                    logRenderType = LogRenderType.FullHtml;
                    break;
                default:
                    throw new InvalidOperationException($"Unidentifiable log type: {selectedExtensionType.ToString()}");
            }

            // The enum member's name is the value passed after -t.
            args += logRenderType.ToString();

            // The trailing backslash is trimmed because, in Windows argument parsing, a backslash
            // before the closing quote would escape it and merge the following arguments.
            args += string.Format(@" -o ""{0}""", plogDir.TrimEnd('\\'));

            // The source tree root is added with -r only when one is configured or derived.
            var treeRoot = PathUtilsSpecific.GetActiveSourceTreeRoot(ProcessingEngine.PluginInstance.GetProjectGroupFilename(),
                SettingsManager.Instance.Settings, ProcessingEngine.PluginInstance.IsUseSolutionDirAsSourceTreeRoot(), false);

            if (!String.IsNullOrWhiteSpace(treeRoot)) {
                args += string.Format(@" -r ""{0}""", treeRoot.TrimEnd('\\'));
            }

            string mComboBoxArg = string.Empty;

            // The -m list follows the grid settings. CWE alone gives " -m CWE", SAST alone gives
            // the three-name list, and both give " -m CWE,MISRA,OWASP,AUTOSAR".
            if (SettingsManager.Instance.Settings.DisplayCWE) {
                mComboBoxArg += " -m CWE";
            }

            if (SettingsManager.Instance.Settings.DisplaySAST) {
                if (String.IsNullOrEmpty(mComboBoxArg)) {
                    mComboBoxArg += " -m MISRA,OWASP,AUTOSAR";
                }
                else {
                    mComboBoxArg += ",MISRA,OWASP,AUTOSAR";
                }
            }
            args += mComboBoxArg;

            // The input log path is the last, quoted argument.
            args += String.Format(@" ""{0}""", plogPath);

            var process = new System.Diagnostics.Process();

            ProcessStartInfo startInfo = new ProcessStartInfo(pathToPlogConverter);

            startInfo.Arguments = args;
            // Shell execution has to be off for stdout and stderr to be redirected, and no console
            // window is shown.
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardError = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.StandardErrorEncoding = startInfo.StandardOutputEncoding = EnvironmentUtils.GetSystemConsoleEncoding();
            startInfo.CreateNoWindow = true;

            process.StartInfo = startInfo;

            // Both output streams feed one buffer, so the error message shows the converter's full
            // output in arrival order. A null Data value at the end of a stream adds an empty
            // line.
            var outputBuffer = new StringBuilder();
            var outputHandler =
                new DataReceivedEventHandler(
                    (sender, e) =>
                    {
                        outputBuffer.AppendLine(e.Data);
                    }
                );

            process.ErrorDataReceived += outputHandler;
            process.OutputDataReceived += outputHandler;

            process.Start();
            // The asynchronous reads start right after Start and before WaitForExit, so a full
            // pipe cannot block the converter.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.WaitForExit();

            // On failure the temporary log is deleted and the collected output is shown.
            if (process.ExitCode != 0) {
                File.Delete(plogPath);

                Utility.ErrorMessage(
                    String.Format(Resources.PlogConverterFail, outputBuffer.ToString()),
                    EnvironmentUtils.GetAppName()
                );

                return false;
            }

            try
            {
                // For these formats the converter writes next to the input, at the temporary path
                // plus the render type's Description. Removing tmpSuffix gives the user's path:
                // report.csv.tmp.ext becomes report.csv. Any existing target is deleted first
                // because File.Move does not overwrite.
                if (logRenderType != LogRenderType.FullHtml)
                {
                    string pathToFile = plogPath.Substring(0, plogPath.Length - tmpSuffix.Length);
                    string tmpPathToFile = plogPath +
                                           ReflectionUtils.GetAttributes<DescriptionAttribute, LogRenderType>(logRenderType).First().Description;
                    File.Delete(pathToFile);
                    File.Move(tmpPathToFile, pathToFile);
                }

                // The temporary input is deleted in every case. Full HTML output stays in the
                // folder where the converter wrote it.
                File.Delete(plogPath);
            }
            catch (Exception ex)
            {
                // Access and I/O errors during the rename are shown to the user and give false;
                // any other exception goes on to SaveXMLLog's outer catch.
                if (ex is UnauthorizedAccessException || ex is IOException)
                {
                    Utility.ErrorMessage(
                        String.Format(Resources.PlogConverterFail, ex.Message),
                        EnvironmentUtils.GetAppName()
                    );
                    return false;
                }

                throw;
            }

            // Reached only after a zero exit code and the file moves have completed.
            return true;
        }
    }
}
