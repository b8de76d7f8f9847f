/*
 * Builds the error grid's columns, connects and disconnects the grid from the table that
 * _plogController generates, and saves the current log to disk. Disconnecting keeps the
 * controller's sort string, so a later reconnect rebuilds the bound view with the same sort. The
 * reconnect, disconnect and view-switch methods each re-run themselves on the grid's UI thread
 * first. Saving takes a path from the caller or from a folder or file dialog and writes the log
 * through _plogController. For formats other than plog and JSON it writes a temporary plog, runs
 * PlogConverter.exe on it and moves the converter's output onto the requested name. A successful
 * save clears LogModified and, for plog-style saves, records CurrentLogFile and raises LogSaved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Plog;
using BelraVex.ObmeRix.ProcessingEngine;

using DevAge.Drawing;
using DevAge.ComponentModel;
using SourceGrid;
using SourceGrid.Cells.Views;
using SourceGrid.Conditions;

using MessageTypes = BelraVex.ObmeRix.Plog.Constants.MessageTypes;
using FileForAnalysis = BelraVex.ObmeRix.CommonTypes.FileForAnalysis;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    public partial class DynamicErrorListControl : UserControl
    {
        /// <summary>
        /// Adds eleven columns to EVBENORErrorList, in a fixed order, each with a default cell view
        /// and a list of condition views driven by the retired, selected and filtered-empty
        /// evaluate functions. An exception stops at the failing column and goes to
        /// Utility.ProcessInternalError, so columns added before it stay in place.
        /// </summary>
        private void CreateColumns(DataGridColumns columns)
        {
            try
            {
                // Top-left, non-wrapping text view, shared as the data view of the SAST, Project,
                // File and Line columns and used as the template for cc1_0.
                var numericCellModel = new SourceGrid.Cells.Views.Cell()
                {
                    TextAlignment = DevAge.Drawing.ContentAlignment.TopLeft,
                    WordWrap = false,
                };

                // Wrapping view, used only by the Message column, so long messages grow vertically
                // instead of being cut off.
                var wordwrapCell = new SourceGrid.Cells.Views.Cell()
                {
                    TextAlignment = DevAge.Drawing.ContentAlignment.TopLeft,
                    WordWrap = true,
                };

                // Underlined message-box font; the same instance is the data view of both the Code
                // and CWE columns.
                var linkCellModel = new SourceGrid.Cells.Views.Link()
                {
                    Font = new System.Drawing.Font(System.Drawing.SystemFonts.MessageBoxFont, System.Drawing.FontStyle.Underline),
                    WordWrap = false,
                    TextAlignment = DevAge.Drawing.ContentAlignment.TopLeft,
                };

                var stringCellModel = new SourceGrid.Cells.Views.Cell()
                {
                    TextAlignment = DevAge.Drawing.ContentAlignment.TopLeft,
                };

                // Data view of the FavIcon column; the image is not stretched and sits at the
                // top-left.
                var imgCellModelCenter = new SourceGrid.Cells.Views.Cell()
                {
                    ImageStretch = false,
                    ImageAlignment = DevAge.Drawing.ContentAlignment.TopLeft,
                    WordWrap = false,
                };

                var imgCellModelRight = new SourceGrid.Cells.Views.Cell()
                {
                    ImageStretch = false,
                    ImageAlignment = DevAge.Drawing.ContentAlignment.TopCenter,
                    WordWrap = false,
                };

                // Only the Level column uses this view; it stretches the image and has zero
                // padding.
                var levelCell = new SourceGrid.Cells.Views.Cell()
                {
                    ImageStretch = true,
                    ImageAlignment = DevAge.Drawing.ContentAlignment.MiddleLeft,
                    Padding = new DevAge.Drawing.Padding(0f),
                    WordWrap = false
                };

                var headerCell = new SourceGrid.Cells.Views.ColumnHeader()
                {
                    ImageStretch = false,
                    ImageAlignment = DevAge.Drawing.ContentAlignment.TopLeft,
                    WordWrap = false,
                };

                // cc1_0 is a private copy of numericCellModel. conditionCell_0 is a single
                // instance shared by the ID, SAST, Message, Project, File and Line columns. cc1_0
                // is cloned again later for the Message column's retired-selection view.
                SourceGrid.Cells.Views.Cell cc1_0 = (SourceGrid.Cells.Views.Cell)numericCellModel.Clone();
                var conditionCell_0 = new RetiredMessageConditionView(cc1_0, RetiredNotSelectedEvaluateFunction);

                #region Level
                // Level is column 0 and gets no header view or conditions, so its cell keeps
                // levelCell in every row state.
                SourceGrid.DataGridColumn c1 = EVBENORErrorList.Columns.Add("Level", string.Empty, typeof(uint));
                c1.DataCell.View = levelCell;
                #endregion
                #region Favorites
                c1 = EVBENORErrorList.Columns.Add("FavIcon", string.Empty, typeof(string));
                c1.DataCell.View = imgCellModelCenter;
                c1.HeaderCell.View = headerCell;
                // Each condition gets its own clone of the column's view, so styling a condition
                // applies lands on its copy and not on the shared view object.
                c1.Conditions.Add(new SelectedAndRetiredConditionView((c1.DataCell.View as ICloneable).Clone() as IView, RetiredSelectedEvaluateFunction));
                c1.Conditions.Add(new SelectionConditionView((c1.DataCell.View as ICloneable).Clone() as IView, SelectedEvaluateFunction));
                c1.Conditions.Add(new FilteredEmptyTableConditionView((c1.DataCell.View as ICloneable).Clone() as IView, FilteredEmptyTableEvaluateFunction));
                #endregion
                #region ErrorIndex
                c1 = EVBENORErrorList.Columns.Add("DefaultOrder", "ID", typeof(int));
                // Columns are indexed in the order they are added, so index 2 is the ID column
                // just created. The same holds for indices 4, 5 and 7 below, so reordering or
                // inserting regions shifts which column these settings hide.
                EVBENORErrorList.Columns[2].Visible = SettingsManager.Instance.Settings.ColumnStates.Order_IsVisible;
                c1.DataCell.View = stringCellModel;
                c1.Conditions.Add(conditionCell_0);
                c1.Conditions.Add(new SelectedAndRetiredConditionView((c1.DataCell.View as ICloneable).Clone() as IView, RetiredSelectedEvaluateFunction));
                c1.Conditions.Add(new SelectionConditionView((c1.DataCell.View as ICloneable).Clone() as IView, SelectedEvaluateFunction));
                c1.Conditions.Add(new FilteredEmptyTableConditionView((c1.DataCell.View as ICloneable).Clone() as IView, FilteredEmptyTableEvaluateFunction));
                #endregion
                #region ErrorCodeNumeric
                // conditionCell2 wraps a copy of the link view and is shared by the Code and CWE
                // columns, just as conditionCell_0 is shared by the text columns.
                SourceGrid.Cells.Views.Cell cc1_2 = (SourceGrid.Cells.Views.Cell)linkCellModel.Clone();
                var conditionCell2 = new RetiredMessageConditionView(cc1_2, RetiredNotSelectedEvaluateFunction);

                c1 = EVBENORErrorList.Columns.Add("ErrorCodeNumeric", "Code", typeof(uint));
                c1.DataCell.View = linkCellModel;
                c1.Conditions.Add(conditionCell2);
                c1.Conditions.Add(new SelectedAndRetiredConditionView((c1.DataCell.View as ICloneable).Clone() as IView, RetiredSelectedEvaluateFunction));
                c1.Conditions.Add(new SelectionConditionView((c1.DataCell.View as ICloneable).Clone() as IView, SelectedEvaluateFunction));
                // Only the Code column uses the link variant of the filtered-empty view; every
                // other column uses FilteredEmptyTableConditionView.
                c1.Conditions.Add(new FilteredEmptyTableConditionLinkView((c1.DataCell.View as ICloneable).Clone() as IView, FilteredEmptyTableEvaluateFunction));

                #endregion
                #region CWECodeNumeric
                c1 = EVBENORErrorList.Columns.Add("CWECodeNumeric", "CWE", typeof(uint));
                // DisplayCWE also decides whether RunPlogConverter passes "-m CWE" to the
                // converter.
                EVBENORErrorList.Columns[4].Visible = SettingsManager.Instance.Settings.DisplayCWE;
                c1.DataCell.View = linkCellModel;
                c1.Conditions.Add(conditionCell2);
                c1.Conditions.Add(new SelectedAndRetiredConditionView((c1.DataCell.View as ICloneable).Clone() as IView, RetiredSelectedEvaluateFunction));
                c1.Conditions.Add(new SelectionConditionView((c1.DataCell.View as ICloneable).Clone() as IView, SelectedEvaluateFunction));
                c1.Conditions.Add(new FilteredEmptyTableConditionView((c1.DataCell.View as ICloneable).Clone() as IView, FilteredEmptyTableEvaluateFunction));
                #endregion
                #region CodeInfo
                c1 = EVBENORErrorList.Columns.Add("SAST", "SAST", typeof(string));
                // DisplaySAST also adds MISRA, OWASP and AUTOSAR to the converter's -m list.
                EVBENORErrorList.Columns[5].Visible = SettingsManager.Instance.Settings.DisplaySAST;
                c1.DataCell.View = numericCellModel;
                // In the SAST, Message, Project, File and Line columns the retired-and-selected
                // view comes before the shared retired condition. In the ID, Code and CWE columns
                // it comes after it.
                c1.Conditions.Add(new SelectedAndRetiredConditionView((c1.DataCell.View as ICloneable).Clone() as IView, RetiredSelectedEvaluateFunction));
                c1.Conditions.Add(conditionCell_0);
                c1.Conditions.Add(new SelectionConditionView((c1.DataCell.View as ICloneable).Clone() as IView, SelectedEvaluateFunction));
                c1.Conditions.Add(new FilteredEmptyTableConditionView((c1.DataCell.View as ICloneable).Clone() as IView, FilteredEmptyTableEvaluateFunction));
                #endregion
                #region Message
                c1 = EVBENORErrorList.Columns.Add("Message", "Message", typeof(string));
                c1.DataCell.View = wordwrapCell;
                c1.Conditions.Add(new SelectedAndRetiredConditionView((c1.DataCell.View as ICloneable).Clone() as IView, RetiredSelectedEvaluateFunction));
                c1.Conditions.Add(conditionCell_0);
                // Message splits selection in two: non-retired selected rows use a clone of the
                // wrapping view, and retired selected rows use a clone of cc1_0, a non-wrapping
                // copy of numericCellModel.
                c1.Conditions.Add(new SelectionConditionView((c1.DataCell.View as ICloneable).Clone() as IView, NonRetiredSelectedEvaluateFunction));
                c1.Conditions.Add(new SelectionConditionView((cc1_0.Clone() as IView), RetiredSelectedEvaluateFunction));
                c1.Conditions.Add(new FilteredEmptyTableConditionView((c1.DataCell.View as ICloneable).Clone() as IView, FilteredEmptyTableEvaluateFunction));
                #endregion
                #region ProjectName
                c1 = EVBENORErrorList.Columns.Add("Project", "Project", typeof(string));
                EVBENORErrorList.Columns[7].Visible = SettingsManager.Instance.Settings.ColumnStates.Project_IsVisible;
                c1.DataCell.View = numericCellModel;
                c1.Conditions.Add(new SelectedAndRetiredConditionView((c1.DataCell.View as ICloneable).Clone() as IView, RetiredSelectedEvaluateFunction));
                c1.Conditions.Add(conditionCell_0);
                c1.Conditions.Add(new SelectionConditionView((c1.DataCell.View as ICloneable).Clone() as IView, SelectedEvaluateFunction));
                c1.Conditions.Add(new FilteredEmptyTableConditionView((c1.DataCell.View as ICloneable).Clone() as IView, FilteredEmptyTableEvaluateFunction));
                #endregion
                #region ShortFile
                c1 = EVBENORErrorList.Columns.Add("ShortFile", "File", typeof(string));
                c1.DataCell.View = numericCellModel;
                c1.Conditions.Add(new SelectedAndRetiredConditionView((c1.DataCell.View as ICloneable).Clone() as IView, RetiredSelectedEvaluateFunction));
                c1.Conditions.Add(conditionCell_0);
                c1.Conditions.Add(new SelectionConditionView((c1.DataCell.View as ICloneable).Clone() as IView, SelectedEvaluateFunction));
                c1.Conditions.Add(new FilteredEmptyTableConditionView((c1.DataCell.View as ICloneable).Clone() as IView, FilteredEmptyTableEvaluateFunction));
                #endregion
                #region Line
                c1 = EVBENORErrorList.Columns.Add("Line", "Line", typeof(string));
                c1.DataCell.View = numericCellModel;
                c1.Conditions.Add(new SelectedAndRetiredConditionView((c1.DataCell.View as ICloneable).Clone() as IView, RetiredSelectedEvaluateFunction));
                c1.Conditions.Add(conditionCell_0);
                c1.Conditions.Add(new SelectionConditionView((c1.DataCell.View as ICloneable).Clone() as IView, SelectedEvaluateFunction));
                c1.Conditions.Add(new FilteredEmptyTableConditionView((c1.DataCell.View as ICloneable).Clone() as IView, FilteredEmptyTableEvaluateFunction));
                #endregion
                #region FA
                // FA shows an image aligned top-center and, unlike the text columns, has no
                // retired-message condition.
                c1 = EVBENORErrorList.Columns.Add("FalseAlarm", "FA", typeof(string));
                c1.DataCell.View = imgCellModelRight;
                c1.Conditions.Add(new SelectedAndRetiredConditionView((c1.DataCell.View as ICloneable).Clone() as IView, RetiredSelectedEvaluateFunction));
                c1.Conditions.Add(new SelectionConditionView((c1.DataCell.View as ICloneable).Clone() as IView, SelectedEvaluateFunction));
                c1.Conditions.Add(new FilteredEmptyTableConditionView((c1.DataCell.View as ICloneable).Clone() as IView, FilteredEmptyTableEvaluateFunction));
                #endregion


                // Registers Line as an extra sort key tied to the ShortFile column, and FavIcon as
                // a column whose sort direction is inverted.
                EVBENORErrorList.AddMultilineSortBinding("ShortFile", new List<string>() { "Line" });
                EVBENORErrorList.AddColumnWithInvertedSort("FavIcon");
            }
            catch (Exception ex) { Utility.ProcessInternalError(ex); }
        }
        /// <summary>
        /// Asks the controller to refresh its bound table in place; the grid's DataSource is left
        /// as it is.
        /// </summary>
        private void DataBindingUpdate()
        {
            _plogController.UpdateBindedTable();
        }
        /// <summary>
        /// Binds the grid to a fresh view only when none is bound. Calling it again while bound
        /// does nothing, so it pairs with DataBindingsDisconnect, which nulls DataSource.
        /// </summary>
        private void DataBindingReConnect()
        {
            try
            {
                // Invoke runs this method again on the grid's thread and blocks until it finishes;
                // the early return stops the calling thread from also touching the grid.
                if (EVBENORErrorList.InvokeRequired)
                {
                    EVBENORErrorList.Invoke(new Action(DataBindingReConnect));
                    return;
                }

                if (EVBENORErrorList.DataSource == null)
                {
                    // Builds the view with the sort saved at the last disconnect, so the user's
                    // sort survives a disconnect and reconnect.
                    DataView v = _plogController.GenerateBindedTable(_lastSortString);
                    EVBENORErrorList.DataSource = new BoundDataView(v);
                    GC.Collect();
                }
            }
            catch (Exception ex) { Utility.ProcessInternalError(ex); }
        }
        /// <summary>
        /// Detaches the grid from the controller's table. The order matters: the sort string is
        /// saved before ResetTableBinding and is read back by DataBindingReConnect.
        /// </summary>
        private void DataBindingsDisconnect()
        {
            if (EVBENORErrorList.InvokeRequired)
            {
                EVBENORErrorList.Invoke(new Action(DataBindingsDisconnect));
                return;
            }
            // Overwritten only by a non-null sort, so a disconnect while the controller has no
            // sort keeps the earlier one.
            if( _plogController.SortString != null )
            {
                _lastSortString = _plogController.SortString;
            }
            _plogController.ResetTableBinding();
            EVBENORErrorList.DataSource = null;

            // Both cached filter states are cleared along with the binding, so nothing kept from
            // the old binding is compared against the next one.
            _previousGlobalFilterState = null;
            _previousUIFiltersState = null;
        }
        /// <summary>
        /// Switches the grid to another view of the data and sets whether the grid and its context
        /// menu are usable.
        /// </summary>
        private void SelectBindingView(DataView newView, bool errorListEnabled, bool contextMenuEnabled)
        {
            if (EVBENORErrorList.InvokeRequired)
            {
                EVBENORErrorList.Invoke(new Action<DataView, bool, bool>(SelectBindingView), newView, errorListEnabled, contextMenuEnabled);
                return;
            }
            // With no new view, or no BoundDataView currently bound, the method returns before
            // touching Enabled or the context menu.
            if (newView == null)
            {
                return;
            }
            var dataSource = EVBENORErrorList.DataSource as BoundDataView;
            if (dataSource == null)
            {
                return;
            }

            // The enabled state and context menu are applied even when the view is unchanged, so a
            // caller can toggle them by passing the current view.
            EVBENORErrorList.Enabled = errorListEnabled;
            this.ContextMenuStrip = contextMenuEnabled ? EVBENORContextMenuStrip : null;

            // Same view instance already bound: rebinding is skipped.
            if (dataSource.DataView == newView)
            {
                return;
            }
            // Layout is suspended around the DataSource swap and resumed afterwards.
            EVBENORErrorList.SuspendLayout();
            EVBENORErrorList.DataSource = new BoundDataView(newView);
            EVBENORErrorList.ResumeLayout();
        }

        /// <summary>
        /// Saves log to disk
        /// </summary>
        /// <param name="param">If param != '', saves log to file of specified name
        /// Else opens a file dialog</param>
        /// <returns>True if log was successfully saved</returns>
        public bool SaveXMLLog(string param, ProcessingEngine.SaveDialogType saveDialogType = ProcessingEngine.SaveDialogType.File)
        {
            bool isSaveSucceeded = false;
            string file = string.Empty;
            string plogDir = string.Empty;
            // Suffix for the intermediate plog. For example, "report.csv" becomes "report.csv" +
            // ".tmp" + the plog extension while PlogConverter runs.
            string tempPrefix = ".tmp" + PlogFileExtensionUtils.PlogExtension;
            bool isXML = SettingsManager.Instance.LicenseInfo.RegistrationState != LicenseInfo.RegistrationStates.Valid;
            bool isXmlLog = false;
            bool isJsonLog = false;
            bool isFilteredLog = false;

            try
            {
                // The dialog's default name is the project group file name without its extension,
                // or the fixed fallback when that is empty.
                var defaultPlogName = Path.GetFileNameWithoutExtension(PluginInstance.GetProjectGroupFilename());
                if (String.IsNullOrEmpty(defaultPlogName))
                    defaultPlogName = "EVBENOR-Studio-log";

                // A caller-supplied path skips the dialogs; it is trimmed and its directory
                // becomes plogDir.
                if (!string.IsNullOrEmpty(param))
                {
                    file = param;
                    file = Utility.TrimFileName(file);
                    plogDir = Path.GetDirectoryName(file);
                }

                // UnparsedLog remains the type for caller-supplied paths; only the dialogs change
                // it.
                PlogFileExtensionUtils.PlogFileType plogFileType = PlogFileExtensionUtils.PlogFileType.UnparsedLog;

                if (String.IsNullOrEmpty(file))
                {
                    var initialDirectory = string.Empty;
                    // Initial folder: the last save folder, else the project group directory. It
                    // is left empty when UseSolutionFolderAsInitial is off, and the dialogs then
                    // use their own default.
                    if (SettingsManager.Instance.Settings.UseSolutionFolderAsInitial)
                    {
                        if (string.IsNullOrEmpty(CurrentLogDirectory))
                            initialDirectory = PluginInstance.GetProjectGroupDirectory();
                        else
                            initialDirectory = CurrentLogDirectory;
                    }

                    switch (saveDialogType)
                    {
                        case SaveDialogType.FullHtml:
                            {
                                using (var folderDialog = new FolderBrowserDialog())
                                {
                                    folderDialog.ShowNewFolderButton = true;
                                    if (!string.IsNullOrWhiteSpace(initialDirectory))
                                        folderDialog.SelectedPath = initialDirectory;
                                        
                                    folderDialog.Description = Resources.FolderBrowserFullHTMLDescription;

                                    // Cancelling returns false before anything is written; the
                                    // finally block still runs but changes nothing, because
                                    // isSaveSucceeded is false.
                                    if (folderDialog.ShowDialog() == DialogResult.OK)
                                    {
                                        plogDir = folderDialog.SelectedPath;
                                        // The file has no extension, and isXmlLog and isJsonLog
                                        // are false, so the path gets the temporary suffix and is
                                        // handed to the converter as FullHtmlLog.
                                        file = Path.Combine(plogDir, defaultPlogName);
                                        plogFileType = PlogFileExtensionUtils.PlogFileType.FullHtmlLog;
                                        isFilteredLog = true;
                                        isXmlLog = false;
                                    }
                                    else
                                        return false;

                                    break;
                                }
                            }

                        case SaveDialogType.File:
                            {
                                using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                                {
                                    saveFileDialog.AddExtension = true;
                                    // DefaultExt takes the extension without its dot, so
                                    // Substring(1) drops the leading dot that Path.GetExtension
                                    // would include.
                                    saveFileDialog.DefaultExt = PlogFileExtensionUtils.PlogExtension.Substring(1);
                                    saveFileDialog.Filter = PlogFileExtensionUtils.PlogSaveFileDialogFilter;
                                    saveFileDialog.FileName = defaultPlogName;

                                    if (!string.IsNullOrWhiteSpace(initialDirectory))
                                        saveFileDialog.InitialDirectory = initialDirectory;

                                    saveFileDialog.OverwritePrompt = true;

                                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                                    {
                                        file = saveFileDialog.FileName;
                                        plogDir = Path.GetDirectoryName(file);
                                        // FilterIndex is 1-based, so the first filter entry maps
                                        // to PlogSaveFileDialogFilterItems[0].
                                        plogFileType = PlogFileExtensionUtils.PlogSaveFileDialogFilterItems[saveFileDialog.FilterIndex - 1].Item1;
                                        isFilteredLog = true;
                                        // FilteredPlog and UnparsedLog are written directly as
                                        // plog, and JsonLog and FilteredJson as JSON. Any other
                                        // choice, such as CSV, sets neither flag and goes through
                                        // the converter.
                                        isXmlLog = plogFileType == PlogFileExtensionUtils.PlogFileType.FilteredPlog || plogFileType == PlogFileExtensionUtils.PlogFileType.UnparsedLog;
                                        isJsonLog = plogFileType == PlogFileExtensionUtils.PlogFileType.JsonLog || plogFileType == PlogFileExtensionUtils.PlogFileType.FilteredJson;
                                    }
                                    else
                                        return false;
                                }
                            }
                            break;

                        // Any other dialog type saves nothing and returns false.
                        default:
                            return false;
                    }
                }
                else 
                {
                    // For a caller path the missing directory is created. isFilteredLog stays
                    // false, so the log is written in Full mode as plain plog.
                    var fileInfo = new FileInfo(file);
                    if (!Directory.Exists(fileInfo.DirectoryName))
                        Directory.CreateDirectory(fileInfo.DirectoryName);

                    isXmlLog = true;
                }
                
                // The single | evaluates both operands. Dialog saves always pass because
                // isFilteredLog is set. A caller path passes only with the plog extension,
                // compared case-insensitively; otherwise nothing is written and the result stays
                // false.
                if (Path.GetExtension(file).Equals(PlogFileExtensionUtils.PlogExtension, StringComparison.InvariantCultureIgnoreCase) 
                  | isFilteredLog)
                {
                    // CurrentLogDirectory is updated before the write, so it moves even if the
                    // write then fails.
                    CurrentLogDirectory = plogDir;
                    if (isFilteredLog && !isXmlLog && !isJsonLog)
                        file += tempPrefix;

                    var ideVersion = PluginInstance.GetIDEVersion();
                    var projectName = PluginInstance.GetProjectGroupFilename();
                    // Only FilteredPlog, FilteredJson and FullHtmlLog write the filtered rows.
                    // Every other type, including the converter formats and UnparsedLog, writes
                    // the full log.
                    WriteMode oMode = WriteMode.Full;
                    if (isFilteredLog)
                    {
                        switch (plogFileType)
                        {
                            case PlogFileExtensionUtils.PlogFileType.FilteredPlog:
                            case PlogFileExtensionUtils.PlogFileType.FilteredJson:
                            case PlogFileExtensionUtils.PlogFileType.FullHtmlLog:
                                oMode = WriteMode.Filtered;
                                break;
                        }
                    }
                        
                    try
                    {
                        _plogController.WritePlog(file, oMode, projectName, ideVersion, isJsonLog);
                        
                        // Success is set here only for plog and JSON saves. For converter formats
                        // the result comes from RunPlogConverter, so a written temp file alone is
                        // not success.
                        if (isXmlLog || isJsonLog)
                            isSaveSucceeded = true;
                    }
                    catch(Exception xmlEx)
                    {
                        isSaveSucceeded = false;
                        Utility.ErrorMessage(string.Format(Resources.UnableToWriteXML, file, xmlEx.Message), EnvironmentUtils.GetAppName());
                    }
                }

                // Runs the converter on the temp plog. Its InvalidOperationException, for example
                // a missing converter, and any other exception it rethrows reach the outer catch,
                // which returns false.
                if (isFilteredLog && !isXmlLog && !isJsonLog)
                    isSaveSucceeded = RunPlogConverter(file, plogDir, plogFileType, tempPrefix);

            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
                isSaveSucceeded = false;
            }
            finally
            {
                // Runs on every exit, including the early cancel returns, but acts only on
                // success.
                if (isSaveSucceeded)
                {
                    LogModified = false;

                    // Only plog saves become CurrentLogFile and raise LogSaved. A JSON or
                    // converted save clears CurrentLogFile while still clearing LogModified.
                    if (isXmlLog)
                    {
                        CurrentLogFile = file;
                        OnLogSave(this, new LogEventArgs(file));
                    }
                    else
                        CurrentLogFile = string.Empty;
                }
            }

            return isSaveSucceeded;
        }

        /// <summary>
        /// Copying the event to a local first means a handler removed between the null check and
        /// the call cannot cause a null dereference.
        /// </summary>
        private void OnLogSave(object sender, LogEventArgs e)
        {
            var handler = LogSaved;
            if (null != handler)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Runs PlogConverter
        /// Requires PlogConverter to be located in plugin directory
        /// </summary>
        /// <param name="plogPath">Full path to the input plog.</param>
        /// <param name="plogDir">Directory to place plog.</param>
        /// <param name="selectedExtensionType">Output file extension.</param>
        /// <param name="tmpSuffix">Intermediate log suffix added to filename.</param>
        private bool RunPlogConverter(string plogPath, string plogDir, PlogFileExtensionUtils.PlogFileType selectedExtensionType, string tmpSuffix) 
        {
            // Returns false when the temp plog is absent, for example after a failed write.
            // Converts it with PlogConverter.exe from the module directory, then replaces the
            // target file with the result.
            if (!File.Exists(plogPath)) return false;
            var plogConverterPath = Path.Combine(EnvironmentUtils.GetModuleDirectory(null), "PlogConverter.exe");

            if (!File.Exists(plogConverterPath))
                throw new InvalidOperationException(string.Format("Plog Converter was not found at {0}", plogConverterPath));

            // Example: CsvLog, plogDir "C:\logs\", no source root, CWE and SAST on gives -t Csv -o
            // "C:\logs" -m CWE,MISRA,OWASP,AUTOSAR followed by the quoted temp path.
            var argsString = @"-t ";
            LogRenderType appendingParam;
            switch (selectedExtensionType)
            {
                case PlogFileExtensionUtils.PlogFileType.PlainTextLog:
                    appendingParam = LogRenderType.Txt;
                    break;
                case PlogFileExtensionUtils.PlogFileType.CsvLog:
                    appendingParam = LogRenderType.Csv;
                    break;
                case PlogFileExtensionUtils.PlogFileType.HtmlLog:
                    appendingParam = LogRenderType.Html;
                    break;
                case PlogFileExtensionUtils.PlogFileType.FullHtmlLog:
                    appendingParam = LogRenderType.FullHtml;
                    break;
                default:
                    // Only PlainTextLog, CsvLog, HtmlLog and FullHtmlLog map to a render type; any
                    // other type throws before the process is started.
                    throw new InvalidOperationException(string.Format("Unidentifiable log type: {0}", selectedExtensionType.ToString()));
            }
            // The -t value is the enum member's name, for example "Csv".
            argsString += appendingParam.ToString();

            // Trailing backslashes are trimmed because a backslash right before the closing quote
            // would escape that quote in Windows command-line parsing.
            argsString += string.Format(@" -o ""{0}""", plogDir.TrimEnd(new[] { '\\' }));

            // The -r option is added only when the settings return a non-blank source tree root
            // for the project group directory.
            var sourceTreeRoot = SettingsManager.Instance.Settings.GetActiveSourceTreeRoot(ProcessingEngine.PluginInstance.GetProjectGroupDirectory());
            if (!string.IsNullOrWhiteSpace(sourceTreeRoot))
              argsString += string.Format(@" -r ""{0}""", sourceTreeRoot.TrimEnd(new[] { '\\' }));

            // The -m option is built once: CWE alone gives "-m CWE", SAST alone gives "-m
            // MISRA,OWASP,AUTOSAR", and both give "-m CWE,MISRA,OWASP,AUTOSAR".
            var messageTypeParam = string.Empty;
            if (SettingsManager.Instance.Settings.DisplayCWE)
                messageTypeParam += @" -m CWE";
            if (SettingsManager.Instance.Settings.DisplaySAST)
            {
                if (String.IsNullOrEmpty(messageTypeParam))
                    messageTypeParam += @" -m MISRA,OWASP,AUTOSAR";
                else
                    messageTypeParam += @",MISRA,OWASP,AUTOSAR";
            }
            argsString += messageTypeParam;
            
            // The input plog is the last, quoted argument.
            argsString += string.Format(@" ""{0}""", plogPath);

            var convertProcess = new Process();
            {
                // The converter runs without a shell or window. Both streams are redirected and
                // decoded with the system console encoding so its messages can be shown on
                // failure.
                var processStartInfo = new ProcessStartInfo(plogConverterPath)
                {
                    Arguments = argsString,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    StandardErrorEncoding = EnvironmentUtils.GetSystemConsoleEncoding(),
                    StandardOutputEncoding = EnvironmentUtils.GetSystemConsoleEncoding(),
                    CreateNoWindow = true
                };
                convertProcess.StartInfo = processStartInfo;
            }

            // consume outputs, otherwise process might halt due to full buffer
            StringBuilder outputBuffer = new StringBuilder();
            // One handler collects both stdout and stderr into a single buffer in arrival order;
            // the null Data sent at end of stream adds an empty line.
            DataReceivedEventHandler outputHandler = (sender, e) =>
            {
                outputBuffer.AppendLine(e.Data);
            };
            convertProcess.ErrorDataReceived += outputHandler;
            convertProcess.OutputDataReceived += outputHandler;

            // Async reading may begin only after Start. WaitForExit without a timeout also waits
            // for the redirected streams to finish, so outputBuffer is complete afterwards.
            convertProcess.Start();
            convertProcess.BeginOutputReadLine();
            convertProcess.BeginErrorReadLine();
            convertProcess.WaitForExit();

            // On a nonzero exit the temp plog is deleted and the collected output is shown in the
            // failure message.
            if (convertProcess.ExitCode != 0)
            {
                File.Delete(plogPath);
                Utility.ErrorMessage(string.Format(Resources.PlogConverterFail, outputBuffer.ToString()), EnvironmentUtils.GetAppName());
                return false;
            }
            try
            {
                // FullHtml output is left where the converter put it in plogDir; only the temp
                // plog is removed.
                if (appendingParam != LogRenderType.FullHtml)
                {
                    // Stripping the temp suffix recovers the name the user chose. For example,
                    // "report.csv" plus the suffix gives back "report.csv".
                    var fileToRename = plogPath.Substring(0, plogPath.Length - tmpSuffix.Length);
                    // The converter's output name is the temp path plus the Description attribute
                    // of the render type. The first such attribute is used, and First throws if
                    // there is none.
                    var conertedFile = plogPath + ReflectionUtils.GetAttributes<System.ComponentModel.DescriptionAttribute, LogRenderType>(appendingParam).First().Description;
                    // Any existing file at the chosen name is deleted first, because File.Move
                    // does not overwrite.
                    File.Delete(fileToRename);
                    File.Move(conertedFile, fileToRename);
                }
                File.Delete(plogPath);
            }
            catch(Exception ex)
            {
                // File-system and permission errors are reported and return false; any other
                // exception propagates to SaveXMLLog's outer catch.
                if (ex is UnauthorizedAccessException || ex is IOException)
                {
                    Utility.ErrorMessage(string.Format(Resources.PlogConverterFail, ex.Message), EnvironmentUtils.GetAppName());
                    return false;
                }

                throw;
            }

            return true;
        }

        public event LogEventHandler LogLoaded;
        /// <summary>
        /// Raised through OnLogSave only after a successful plog save, with the saved path in the
        /// event arguments.
        /// </summary>
        public event LogEventHandler LogSaved;
    }
}
