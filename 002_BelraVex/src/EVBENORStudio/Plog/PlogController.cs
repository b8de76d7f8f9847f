/*
 * Holds analyzer messages in the tables of a PlogModel and keeps them in step with a WinForms
 * grid. Messages enter FullTable through AppendFullTable or ReadPlog. Retired rows are moved to
 * SuppressedTable while _retiredMessagesAreSeparated is set. Rows that pass FullTable's
 * DefaultView filter are copied into BindedTable on the binding owner's thread, and SetViewStatus
 * picks the DataView that the callback binds. Table access is serialized on _tableAppendLocker.
 * Methods that restructure FullTable throw while a view is bound. Plogs are written and read as
 * XML with an inline schema or as JSON.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Suppression;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;


namespace BelraVex.ObmeRix.Plog
{
    /// <summary>
    /// Members that touch table rows lock _tableAppendLocker. Members that change BindedTable or
    /// fire the binding callback first switch to the _bindingOwner thread with Invoke, and they
    /// take the lock only after that switch.
    /// </summary>
    public sealed class PlogController : IDisposable
    {
        /// <summary>
        /// Special diagnostics that don't issue messages with FileName, LineNumber, ErrorText (Position) required
        /// for correct navigation and usability of this products as a whole e.g.:
        /// V5624: The plug-in for integration into the Visual Studio environment was not activated.
        ///        Incorrect version of the registration key.
        /// In this case we just show all these errors as usual rows when first error shows
        /// Below is the list of these exeptions.
        /// </summary>
        static readonly IEnumerable<string> SpecialDiagnosticWithoutPositions = new[] { "V5625" };

        /// <summary>
        /// bindingOwner must not be null, because its InvokeRequired is read on every marshalled
        /// call. viewBindingCallback may be null, since SetViewStatus invokes it with the
        /// null-conditional operator.
        /// </summary>
        public PlogController(Control bindingOwner, Action<DataView, bool, bool> viewBindingCallback)
        {
            _model = new PlogModel();
            _bindingOwner = bindingOwner;
            _viewBindingCallback = viewBindingCallback;
        }

        public bool RetiredMessagesAreSeparated
        {
            get
            {
                return _retiredMessagesAreSeparated;
            }
        }

        public ViewStatus GetViewStatus
        {
            get
            {
                return _viewStatus;
            }
        }

        public bool IsMetadataPresent
        {
            get
            {
                return _model.MetaTable.Rows.Count > 0;
            }
        }

        public int RetiredMessagesCount
        {
            get
            {
                // When separated, every retired row lives in SuppressedTable, so its row count is
                // the answer and no expression has to be evaluated.
                if (_retiredMessagesAreSeparated) return _model.SuppressedTable.Rows.Count;

                lock (_tableAppendLocker)
                {
                    // Otherwise retired rows stay in FullTable flagged Retired = 'true'. Compute
                    // returns the Count aggregate boxed as an int.
                    return (int) _model.FullTable.Compute("Count(Analyzer)", "(Retired = 'true')");
                }
            }
        }

        /// <summary>
        /// Number of rows in FullTable (including retired ones).
        /// </summary>
        public int NumberOfRows
        {
            // While retired messages are separated, the retired rows sit in SuppressedTable and
            // are not part of this count.
            get
            {
                return _model.FullTable.Rows.Count;
            }
        }

        public int FilteredRowsCount
        {
            get
            {
                // Counts visible BindedTable rows. With false alarms disabled, the filter becomes
                // "(Retired <> 'true') AND (FalseAlarm <> 'true')", so both kinds are left out.
                var filter = "(Retired <> 'true')";

                if (!SettingsManager.Instance.Settings.FalseAlarmsEnabled)
                {
                    filter += " AND (FalseAlarm <> 'true')";
                }

                lock (_tableAppendLocker)
                {
                    return (int)_model.BindedTable.Compute("Count(Level)", filter);
                }
            }
        }

        public bool RenewMessageIsPresent
        {
            get
            {
                lock (_tableAppendLocker)
                {
                    // True when at least one BindedTable row has the RenewMarker resource string
                    // as its ErrorCode. The marker is spliced into the filter text inside single
                    // quotes.
                    return
                        (int) _model.BindedTable.Compute("Count(ErrorCode)", "(ErrorCode = '" +
                                                                             Resources.
                                                                                 RenewMarker + "')") > 0;
                }
            }
        }

        public string SortString
        {
            get 
            {
                // Null, not an empty string, when no view is bound.
                if (_model.View != null)
                {
                    return _model.View.Sort;
                }
                return null;
            }
        }

        #region Public Methods
        public string IDEVersion
        {
            get
            {
                // Reads column 1 of the first metadata row. It returns an empty string when there
                // is no metadata row or the cell holds DBNull.
                if (!this.IsMetadataPresent || this._model.MetaTable.Rows[0][1] == DBNull.Value) return string.Empty;
                return (string) this._model.MetaTable.Rows[0][1];
            }
        }

        public static bool IsSpecialDiagnosticWithoutPositions(string errorCode)
        {
            // Contains on a string array uses default string equality, so the match is ordinal and
            // case-sensitive.
            return SpecialDiagnosticWithoutPositions.Contains(errorCode);
        }
        #endregion

        public List<ErrorInfo> GetMessages(bool excludeFalseAlarms = true)
        {
            lock (_tableAppendLocker)
            {
                // Converts FullTable only, so retired rows that were moved to SuppressedTable are
                // not part of the result.
                return DataTableUtils.TransformTableToList(_model.FullTable, excludeFalseAlarms);
            }
        }

        public List<ErrorInfo> GetBindedTableMessages(bool excludeFalseAlarms = true)
        {
            // The empty check runs before the lock, so an empty table returns a fresh list without
            // waiting on other writers.
            if (_model.BindedTable.Rows.Count == 0) return new List<ErrorInfo>();
            lock (_tableAppendLocker)
            {
                return DataTableUtils.TransformTableToList(_model.BindedTable, excludeFalseAlarms);
            }
        }

        public IList<ErrorInfo> GetSuppressedMessages()
        {
            // Passes true for excludeFalseAlarms, so false alarms are always left out here.
            return DataTableUtils.TransformTableToList(_model.SuppressedTable, true);
        }

        /// <summary>
        /// Do not use this method to add rows to BindedTable.
        /// </summary>
        /// <param name="messages">Messages to append</param>
        /// <param name="incorrectItem"></param>    LibraryErrorInfo, that causes ArgumentException during appending. 
        ///                                         Method skips appending current item and continue processing all remaining.
        /// <returns>If the FullTable was changed.</returns>
        public bool AppendFullTable(Queue<ErrorInfo> messages, out ErrorInfo incorrectItem)
        {
            // Reports only whether FullTable gained a row. Retired items routed to SuppressedTable
            // do not count.
            bool appended = false;
            incorrectItem = null;
            lock (_tableAppendLocker)
            {
                // Drains the caller's queue completely. After a normal return the queue is empty,
                // even if some items failed.
                while (messages.Count > 0)
                {
                    var item = messages.Dequeue();
                    try
                    {
                        // Example: with separation on, a retired item goes to SuppressedTable and
                        // a non-retired one goes to FullTable. With separation off, every item
                        // goes to FullTable.
                        var targetTable = (_retiredMessagesAreSeparated && item.IsRetired) ? _model.SuppressedTable : _model.FullTable;
                        if (DataTableUtils.AppendErrorInfoToDataTable(targetTable, item))
                        {
                            // True exactly when the row went into FullTable, which is the same
                            // case as the targetTable choice above.
                            if (!item.IsRetired || !_retiredMessagesAreSeparated)
                            {
                                appended = true;
                            }
                        }
                    }
                    catch (ArgumentException)
                    {
                        // Only the last failing item is reported. Earlier failures are
                        // overwritten, and processing continues with the next queued item.
                        incorrectItem = item;
                    }
                }
            }
            return appended;
        }

        /// <summary>
        /// Do not use this method to add rows to FullTable.
        /// </summary>
        public void AppendBindedTable(ErrorInfo message)
        {
            // Invoke blocks until the UI thread has run the recursive call, which does the append
            // and the status update. The early return keeps this thread from doing either a second
            // time.
            if (_bindingOwner.InvokeRequired)
            {
                _bindingOwner.Invoke((MethodInvoker)delegate() { AppendBindedTable(message); });
                return;
            }
            else
            {
                // The lock is taken only on the UI thread. This thread holds no lock while it
                // waits in Invoke, so the UI thread can acquire it.
                lock (_tableAppendLocker)
                {
                    DataTableUtils.AppendErrorInfoToDataTable(_model.BindedTable, message);
                }
            }
            SetViewStatus();
        }

        public void ClearDataTables()
        {
            lock (_tableAppendLocker)
            {
                _model.ClearData();
            }
            // Rebinds right after clearing, so the grid switches to whatever view now matches the
            // empty tables.
            SetViewStatus();
        }

        public void ClearMetadataTable()
        {
            // Neither locked nor followed by SetViewStatus. Afterwards IsMetadataPresent is false,
            // and WritePlog then refills metadata through FillMetadataTable.
            _model.MetaTable.Clear();
        }

        /// <summary>
        /// Removes retired messages for specific project from FullTable and (if exists) SuppressedTable
        /// </summary>
        /// <param name="projectName">For which remove retired messages </param>
        public void RemoveRetiredMessagesForProject(string projectName)
        {
            // Row moves between tables are not allowed while a DataView is bound to the grid.
            if (_model.View != null)
            {
                throw new EVBENORStudioException(Resources.DataBindingStateIncorrect);
            }

            #region filter_for_one_project
            // After formatting, {0} is '%', {1} is Project and {2} is the escaped name. The four
            // LIKE patterns match the name alone, the name followed by '%', the name between '%'
            // signs, or the name preceded by '%'. Example: with Project "App%Core%Tests", the name
            // Core matches the third pattern.
            var filterExpr = @"(({1} LIKE '{2}') OR ({1} LIKE '{2}{0}*') OR ({1} LIKE '*{0}{2}{0}*') OR ({1} LIKE '*{0}{2}'))";
            #endregion

            lock (_tableAppendLocker)
            {
                #region select_retired_rows_for_project_from_full

                // Matching retired FullTable rows are un-retired in place. Select returns an
                // array, so writing to the rows does not disturb the loop.
                var rowsColl = _model.FullTable.Select(
                    "(Retired = 'true') AND " + 
                    string.Format(filterExpr, 
                    '%', 
                    "Project", 
                    DataTableUtils.EscapeLikeExpression(projectName)
                    ));
                foreach (var row in rowsColl)
                {
                    row["Retired"] = false;
                }
                #endregion

                #region select_retired_rows_for_project_from_suppressed

                // No Retired condition here, because every SuppressedTable row for the project is
                // taken out of that table.
                rowsColl = _model.SuppressedTable.Select(
                    string.Format(filterExpr,
                    '%',
                    "Project",
                    DataTableUtils.EscapeLikeExpression(projectName)
                    ));

                foreach (var row in rowsColl)
                {
                    if (_retiredMessagesAreSeparated)
                    {
                        // Retired is cleared before ImportRow, so the copy placed in FullTable is
                        // already active. The key check stops a duplicate key from being added.
                        row["Retired"] = false;
                        if (!_model.FullTable.Rows.Contains(DataTableUtils.GetPrimaryKey(row)))
                        {
                            _model.FullTable.ImportRow(row);
                        }
                    }
                    // The row is removed from SuppressedTable in both modes. Without separation it
                    // is simply dropped.
                    _model.SuppressedTable.Rows.Remove(row);
                }
                #endregion
            }
        }

        #region Move all retired messages from FullTable to SuppressedTable or vice versa
        /// <summary>
        /// Moves all retired messages from FullTable to SuppressedTable or vice versa
        /// </summary>
        /// <param name="useSuppressedTable">Move messages to separate SuppressedTable, otherwise, move back to FullTable</param>
        /// <param name="resetSuppressedMessages">True to unretire messages</param>
        public void MoveAllRetiredRows(bool useSuppressedTable, bool resetSuppressedMessages = false)
        {
            // Throws while a view is bound. WritePlog and ReadPlog call this method, so the same
            // requirement reaches them.
            if (_model.View != null)
            {
                throw new EVBENORStudioException(Resources.DataBindingStateIncorrect);
            }

            lock (_tableAppendLocker)
            {
                if (!useSuppressedTable)
                {
                    #region move_only_suppressed_rows
                    // Copies suppressed rows whose primary key FullTable lacks. SuppressedTable
                    // itself is not emptied in this branch.
                    foreach (DataRow row in _model.SuppressedTable.Rows)
                    {
                        if (!_model.FullTable.Rows.Contains(DataTableUtils.GetPrimaryKey(row)))
                        {
                            _model.FullTable.ImportRow(row);
                        }
                    }
                    if (resetSuppressedMessages)
                    {
                        // With resetSuppressedMessages, every FullTable row is un-retired,
                        // including rows that were already there before the copy.
                        foreach (DataRow row in _model.FullTable.Rows)
                        {
                            row["Retired"] = false;
                        }
                    }
                    #endregion
                }
                else
                {
                    #region move_only_retired_rows
                    // Select returns an array of the retired rows, so removing them from FullTable
                    // inside the loop does not disturb the enumeration.
                    var retiredRows = _model.FullTable.Select("(Retired = 'true')");
                    foreach (var row in retiredRows)
                    {
                        if (!_model.SuppressedTable.Rows.Contains(DataTableUtils.GetPrimaryKey(row)))
                        {
                            _model.SuppressedTable.ImportRow(row);
                        }
                        _model.FullTable.Rows.Remove(row);
                    }
                    #endregion
                }
            }

            // Set only after the tables have been rearranged. If an exception is thrown earlier,
            // the old flag stays.
            _retiredMessagesAreSeparated = useSuppressedTable;
        }
        #endregion

        #region Methods that base on BindedTable

        public int CalculateMessageCount(string expression, string filter)
        {
            lock (_tableAppendLocker)
            {
                // Compute returns object, so the cast succeeds only when the aggregate yields an
                // Int32, such as Count. A Sum over a decimal column would throw
                // InvalidCastException.
                return (int)_model.BindedTable.Compute(expression, filter); 
            }
        }

        /// <summary>
        /// Returns a sorted list of pairs: all projects which has this message + certain message
        /// </summary>
        public IList<KeyValuePair<string, ErrorInfo>> GetSortedNonRetiredMessages(
            out bool hasSpecialDiagnosticWithoutPositions, bool visibleOnly = false)
        {
            hasSpecialDiagnosticWithoutPositions = false;
            var list = new List<KeyValuePair<string, ErrorInfo>>();

            GC.Collect();

            lock (_tableAppendLocker)
            {
                // visibleOnly works on a ToTable copy of the bound view's visible rows and needs a
                // bound view. Otherwise it reads FullTable directly.
                var table = visibleOnly ? _model.View.ToTable() : _model.FullTable;
                
                foreach (var selectedRow in table.Select("(Retired <> 'true')", "Project ASC"))
                {
                    
                    var errInfo = DataTableUtils.ConvertDataRowtoErrorInfo(selectedRow);
                    
                    // Rows that fail IsSuitableErrorInfo are never listed. They only set the out
                    // flag when their code is one of the special diagnostics.
                    if (!errInfo.IsSuitableErrorInfo())
                    {
                        if (!hasSpecialDiagnosticWithoutPositions && IsSpecialDiagnosticWithoutPositions(errInfo.ErrorCode))
                        {
                            hasSpecialDiagnosticWithoutPositions = true;
                        }
                    }
                    else if (errInfo.ProjectNames.Count == 1)
                    {
                        list.Add(new KeyValuePair<string, ErrorInfo>(errInfo.ProjectNames[0], errInfo));
                    }
                    else if (errInfo.ProjectNames.Count > 1)
                    {
                        // A message with several projects gives one pair per project, all sharing
                        // the same ErrorInfo. Example: projects A and B give the pairs (A, e) and
                        // (B, e).
                        foreach (var project in errInfo.ProjectNames)
                        {
                            list.Add(new KeyValuePair<string, ErrorInfo>(project, errInfo));
                        }
                    }
                    else
                    {
                        // project property is empty? 
                        list.Add(new KeyValuePair<string, ErrorInfo>(Resources.NoProjectNameID, errInfo));
                    }
                }
            }
            // Re-sorts by project key because multi-project rows add keys out of order. List.Sort
            // is not stable, so pairs with equal keys may change their relative order.
            list.Sort((x, y) => x.Key.CompareTo(y.Key));
            GC.Collect();
            return list;
        }
        #endregion

        public bool SetBindedTableFilter(string filterExpression)
        {
            // With no bound view there is nothing to filter. The caller gets false, and the view
            // status is left alone.
            if (_model.View == null)
            {
                return false;
            }
            lock (_tableAppendLocker)
            {
                try
                {
                    _model.View.RowFilter = filterExpression;
                }
                catch (Exception e)
                {
                    // An invalid expression shows an error box and returns false before
                    // SetViewStatus, so the binding is not refreshed.
                    Utility.ErrorMessage(String.Format("We were unable to apply the filter due to an internal error:\n\n {0}", e));
                    return false;
                }
            }
            SetViewStatus();
            return true;
        }

        public string GetCurrentFilter()
        {
            // Empty string both when no view is bound and when its RowFilter is null.
            return _model.View?.RowFilter ?? string.Empty;
        }

        private void SetViewStatus()
        {
            // A custom view takes priority over everything else. It is bound with enabled set to
            // false.
            if (_model.CustomView != null)
            {
                _viewStatus = ViewStatus.Custom;
                _viewBindingCallback?.Invoke(_model.CustomView, false, false);
            }
            else if (_model.View?.Count == 0 && _model.BindedTable?.Rows?.Count != 0)
            {
                _viewStatus = ViewStatus.Empty;
                _viewBindingCallback?.Invoke(_model.ViewOnEmpty, true, false);
            }
            else
            {
                _viewStatus = ViewStatus.Standart;
                // The normal case binds the filtered view as enabled and shows invalid data.
                _viewBindingCallback?.Invoke(_model.View, true, true);
            }
        }

        /// <summary>
        /// Changes the ViewStatus value according to the application logic.
        /// </summary>
        public void UpdateViewStatus()
        {
            SetViewStatus();
        }

        /// <summary>
        /// Clears the CustomView table, adds one message to it and sets corresponding view status.
        /// </summary>
        /// <param name="message">The message to add</param>
        public void ShowOnlyOneMessage(string message)
        {
            if (_bindingOwner.InvokeRequired)
            {
                // Invoke re-enters this method on the UI thread, where the else branch fills the
                // table and updates the status.
                _bindingOwner.Invoke((MethodInvoker)delegate () { ShowOnlyOneMessage(message); });
            }
            else
            {
                // Fills the custom table first, so the following SetViewStatus can pick the custom
                // view.
                _model.FillCustomTable(message);
                SetViewStatus();
            }
        }

        /// <summary>
        /// Detaches the CustomView table.
        /// </summary>
        public void ClearCustomTable()
        {
            // Does not call SetViewStatus. The grid keeps its current binding until
            // UpdateViewStatus or another rebinding call runs.
            _model.ClearCustomTable();
        }

        public void SetFullTableFilter(string filterExpression)
        {
            // This filter decides which FullTable rows UpdateBindedTable copies into BindedTable.
            if (_model.View != null)
            {
                throw new EVBENORStudioException(Resources.DataBindingStateIncorrect);
            }
            lock (_tableAppendLocker)
            {
                _model.FullTable.DefaultView.RowFilter = filterExpression;
            }
        }

        /// <summary>
        /// Imports all rows from the full table which are are not presented in the binded table.
        /// </summary>
        public void UpdateBindedTable()
        {
            var newRows = new List<DataRow>();
            lock (_tableAppendLocker)
            {
                // Iterates FullTable's DefaultView, so only rows that pass SetFullTableFilter's
                // filter are candidates.
                foreach (DataRowView row in _model.FullTable.DefaultView)
                {
                    if (!_model.BindedTable.Rows.Contains(DataTableUtils.GetPrimaryKey(row.Row)))
                    {
                        newRows.Add(row.Row);
                    }
                }
            }
            // The lock is released before this call. ImportToBindedTable may block in Invoke while
            // the UI thread takes the same lock, so holding the lock across it would deadlock.
            ImportToBindedTable(newRows);
            GC.Collect(); // so clear the RAM
        }

        /// <summary>
        /// Generates a new binded table which shows no retired messages.
        /// </summary>
        /// <param name="sortString">Optional sorting parameter. The empty string sets to default sorting which is the order columns appear.</param>
        /// <returns>The generated DataView.</returns>
        public DataView GenerateBindedTable(string sortString)
        {
            lock (_tableAppendLocker)
            {
                // Runs under the lock, so appends cannot change the tables while the model builds
                // the new binding.
                return _model.GenerateBindedTable(sortString);
            }
        }

        public void ResetTableBinding()
        {
            // Delegates to the model without the lock or SetViewStatus.
            _model.ResetView();
        }

        /// <summary>
        /// Finds a row by DefaultOrder value.
        /// </summary>
        /// <returns>Null if row not found or the row itself.</returns>
        public DataRowView FindInView(int orderIndex)
        {
            // FindRows searches on the view's sort key, so Sort is switched to DefaultOrder for
            // the lookup and the caller's sort is put back afterwards.
            var sort = _model.View.Sort;
            _model.View.Sort = "DefaultOrder";
            DataRowView[] rows;
            lock (_tableAppendLocker)
            {
                rows = _model.View.FindRows(orderIndex.ToString());
            }
            _model.View.Sort = sort;
            // Only the first match is returned when DefaultOrder values repeat.
            if (rows.Length == 0) return null;
            return rows[0];
        }
        
        public void ModifyUnderlyingFullTable(DataRow bindedRowToUpdate, int columnIndex, object newValue)
        {
            // The binded row is changed before the lookup, so it keeps the new value even when the
            // lookup below throws.
            bindedRowToUpdate[columnIndex] = newValue; // This row will be deleted later, but set it for 'safety' anyways
            lock (_tableAppendLocker)
            {
                // Throws DataSourceOutOfSync when FullTable has no row with this key.
                var underlyingRow = FindRowInFullTable(bindedRowToUpdate);
                // BindedTable holds ImportRow copies, so finding the same object means the row
                // passed in already belongs to FullTable. That is refused.
                if (underlyingRow == bindedRowToUpdate)
                {
                    throw new EVBENORStudioException(Resources.FullTableBindedRowMistmatch);
                }
                underlyingRow[columnIndex] = newValue;
            }
        }

        private bool ModifyUnderlyingFullTable(ErrorInfo ei, int columnIndex, object newValue)
        {
            // Returns false, with no exception, when the key is absent, for example because the
            // row was moved to SuppressedTable.
            var row = FindRowInFullTable(ei);
            if (row != null)
            {
                row[columnIndex] = newValue;
                return true;
            }
            return false;
        }

        public void ModifySuppressedMessages(IEnumerable<ErrorInfo> rowsToMark, bool retireValue, Func<IEnumerable<string>, bool> skipForProjectsCallback = null)
        {
            // Column index passed to ModifyUnderlyingFullTable for the Retired value.
            const int retireColumnIndex = 16;
            lock (_tableAppendLocker)
            {
                foreach (var ei in rowsToMark)
                {
                    // A null callback gives null, which is not true, so the item is processed. The
                    // item is skipped only when the callback returns true.
                    if (skipForProjectsCallback?.Invoke(ei.ProjectNames) != true)
                    {
                        bool underlyingChanged = ModifyUnderlyingFullTable(ei, retireColumnIndex, retireValue);
                        if (underlyingChanged)
                        {
                            // The caller's ErrorInfo is updated only when the FullTable row was
                            // found and changed, so the two stay in agreement.
                            ei.IsRetired = retireValue;
                            if (retireValue)
                            {
                                // Transient messages stay in FullTable even when retired. Other
                                // types move to SuppressedTable only while separation is on.
                                if (this.RetiredMessagesAreSeparated && ei.AnalyzerType != AnalyzerType.Transient)
                                {
                                    MoveRetiredRowToSuppressedTable(ei);
                                }
                            }
                            else
                            {
                                // Un-retiring removes any matching copy from SuppressedTable, so
                                // the message is not kept in both tables.
                                RemoveFromSuppressedTable(ei);
                            }
                        }
                    }
                }
            }
        }

        public bool RowIsPresentInTable(DataRow bindedRow)
        {
            DataRow row = null;
            lock(_tableAppendLocker)
            {
                // Looks the key up in FullTable, not BindedTable, so a binded row whose source was
                // moved or cleared reports false.
                row = _model.FullTable.Rows.Find(DataTableUtils.GetPrimaryKey(bindedRow));
            }
            if (row == null)
            {
                return false;
            }
            return true;
        }

        public List<DataRow> GetAllRowsFromBindedTable()
        {
            // Copies the rows into a list, so the caller can change BindedTable while walking the
            // result.
            var allRows = new List<DataRow>();
            foreach (var row in _model.BindedTable.Rows)
            {
                var vr = row as DataRow;
                if (vr != null)
                {
                    allRows.Add(vr);
                }
            }
            return allRows;
        }

        #region Reporters methods
        public List<DataRowView> GetFilteredAndSortedRows(bool matchCase, string FilterExpression)
        {
            DataView dataView = _model.View;
            
            // Null, not an empty list, when there is no view or the view has no rows. A filter
            // that matches nothing returns an empty list.
            if (dataView == null)
            {
                return null;
            }

            if (dataView.Count == 0)
            {
                return null;
            }

            // The table's previous case sensitivity is saved, and restored further down only when
            // matchCase changed it.
            bool caseState = dataView.Table.CaseSensitive;
            if (matchCase)
            {
                dataView.Table.CaseSensitive = true;
            }
            string oldFilter = dataView.RowFilter;
            // The search is ANDed with the existing filter. Example: old filter "Level = 1" and
            // search "Message LIKE '*x*'" give "Level = 1 AND (Message LIKE '*x*')".
            dataView.RowFilter = string.IsNullOrEmpty(oldFilter) ? "(" + FilterExpression + ")" : oldFilter + " AND (" + FilterExpression + ")";

            List<DataRowView> bindedRows = new List<DataRowView>();
            foreach (DataRowView dataRowView in dataView)
            {
                bindedRows.Add(dataRowView);
            }

            // Restores the user's filter, so the grid returns to its earlier rows after the
            // search.
            dataView.RowFilter = oldFilter;
            if (matchCase)
            {
                dataView.Table.CaseSensitive = caseState;
            }

            //Do not sort! Sorting changes boundaries between Highlighted and Not Highlighted groups. It's bad.
            return bindedRows;
        }
        #endregion

        /// <summary>
        /// Method writes FullTable or View table into a file with specified filename. 
        /// </summary>
        /// <param name="fileName">Name of the file into which the table must be written. </param>
        /// <param name="type">Table type that must be written (all opened; filtered)</param>
        /// <param name="projectGroupPath">Solution path that opened at the moment</param>
        public void WritePlog(string fileName, WriteMode type, string projectGroupPath, string IDEString, bool savingJson = false)
        {
            lock (_tableAppendLocker)
            {
                // Existing metadata is rewritten with the current IDE string, the format version
                // and a UTC modification time. Without metadata, a new row is filled from
                // projectGroupPath.
                const uint plogVersion = 7;//Save always in new plog version. Conversion is made when opening.
                if (this.IsMetadataPresent)
                {
                    ModifyMetadataTable("SolutionVersion", IDEString);
                    ModifyMetadataTable("PlogVersion", plogVersion);
                    ModifyMetadataTable("ModificationDate", DateTime.UtcNow);
                }
                else
                {
                    FillMetadataTable(projectGroupPath, ProcessingEngine.PluginInstance.GetIDEVersion());
                }

                bool writingFullTable = false;
                string oldFilter = _model.FullTable.DefaultView.RowFilter;

                // A DataTable can belong to only one DataSet at a time, so the model's tables are
                // added here and taken out again in the finally block.
                var savedTables = new DataSet();
                savedTables.Tables.Add(_model.MetaTable);
                DataRow[] rowsToReset = null;
                bool wasSeparated = _retiredMessagesAreSeparated;

                switch (type)
                {
                    case WriteMode.Full:
                        savedTables.Tables.Add(_model.FullTable);
                        writingFullTable = true;
                        break;
                    case WriteMode.Filtered:
                        // Filtered mode writes a ToTable copy of the bound view and needs one to
                        // be bound.
                        savedTables.Tables.Add(_model.View.ToTable());
                        break;
                    case WriteMode.FullWithRetired:
                        if (_retiredMessagesAreSeparated)
                        {
                            // FullWithRetired first merges SuppressedTable back into FullTable.
                            // MoveAllRetiredRows throws while a view is bound, and the lock it
                            // takes is re-entrant on this thread.
                            MoveAllRetiredRows(false);
                        }
                        // These rows are un-retired only while the file is written. The finally
                        // block sets them back to true.
                        rowsToReset = _model.FullTable.Select("(Retired = 'true')");
                        foreach (var row in rowsToReset)
                        {
                            if (row != null)
                            {
                                row["Retired"] = false;
                            }
                        }
                        savedTables.Tables.Add(_model.FullTable);
                        writingFullTable = true;
                        break;
                    default:
                        throw new EVBENORStudioException(Resources.WriteModeNotSpecified);
                }
                try
                {
                    if (savingJson)
                    {
                        // JSON output always converts Tables[1], which is the data table added for
                        // the chosen mode after MetaTable.
                        List<ErrorInfo> infoList = DataTableUtils.TransformTableToList(savedTables.Tables[1]);
                        JsonEvbenorReport report = new JsonEvbenorReport();
                        report.AddRange(infoList);
                        JsonSerializer serializer = new JsonSerializer { 
                            Formatting = Newtonsoft.Json.Formatting.Indented,
                            ContractResolver = new SastPropertyExcludeResolver(),
                        };
                        using var sw = new StreamWriter(fileName);
                        serializer.Serialize(sw, report);
                    }
                    else
                    {
                        // WriteSchema embeds the schema. ReadPlog treats an IgnoreSchema result as
                        // an incorrect log.
                        savedTables.WriteXml(fileName, XmlWriteMode.WriteSchema);
                    }
                }
                finally
                {
                    // Detaches the model's tables, so they can be added to another DataSet, as
                    // ReadPlog does.
                    savedTables.Tables.Clear();
                    if (writingFullTable)
                    {
                        _model.FullTable.DefaultView.RowFilter = oldFilter;
                        _model.FullTable.DefaultView.AllowNew = false;
                    }
                    if (type == WriteMode.FullWithRetired)
                    {
                        foreach (var row in rowsToReset)
                        {
                            if (row != null)
                            {
                                row["Retired"] = true;
                            }
                        }
                        // Separation is restored only if it was on before the write, which undoes
                        // the merge done for FullWithRetired.
                        if (wasSeparated)
                        {
                            MoveAllRetiredRows(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method fills FullTable with data from a file with specified filename. 
        /// </summary>
        /// <param name="filename">Name of the file from which the table must be read.</param>
        /// <param name="errorMessage">Out parameter empty if there are no errors or a message about error if it occurs.</param>
        /// <param name="projectGroupPath">SolutionPath value if metadata for PlogVersion higher than 4 is presented.</param>
        /// <param name="fullTableFilter">Out parameter - value of row filter before plog reading.</param>
        /// <returns>True if operation was succsesful.</returns>
        public bool ReadPlog(string filename, out string errorMessage, out string projectGroupPath, out string fullTableFilter)
        {
            errorMessage = string.Empty;
            fullTableFilter = string.Empty;
            // Loading re-separates retired rows through MoveAllRetiredRows, which refuses a bound
            // view, so the check is made before any work.
            if (_model.View != null)
            {
                throw new EVBENORStudioException(Resources.DataBindingStateIncorrect);
            }
            lock (_tableAppendLocker)
            {
                projectGroupPath = string.Empty;
                string oldFilter = _model.FullTable.DefaultView.RowFilter;
                // The format is chosen by extension alone. A file named log.JSON is read as JSON,
                // and any other extension is read as XML.
                bool isJsonFile = Path.GetExtension(filename)?.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ?? false;
                XmlReadMode xmlMode = XmlReadMode.Auto;
                var loadedFromFileTables = new DataSet();
                int plogVersionMetadata = 0;

                try
                {
                    loadedFromFileTables.Tables.Add(_model.MetaTable);
                    loadedFromFileTables.Tables.Add(_model.FullTable);

                    if (isJsonFile)
                    {
                        // Read sast version
                        int jsonVersion = 1;
                        using (StreamReader file = new StreamReader(filename))

                        using (var reader = new JsonTextReader(file))
                        {
                            // First pass reads only the version field. A missing field, or one
                            // that does not parse after stripping quotes, leaves the version at 1.
                            var model = (JObject)JToken.ReadFrom(reader);
                            
                            if(model.ContainsKey("version") && !int.TryParse(model.GetValue("version").ToString().Trim(new char[] {'"'}), out jsonVersion))
                            {
                                jsonVersion = 1;
                            }
                        }

                        // Example: version 3 is rejected with UnsupportedLog, naming 3 and the
                        // supported maximum of 2.
                        if (jsonVersion > 2)
                        {
                            errorMessage = string.Format(Resources.UnsupportedLog, jsonVersion, 2);
                            return false;
                        }

                        bool successfullyParsed = true;
                        string errorFromJson = string.Empty;
                        var settings = new JsonSerializerSettings {
                            Error = (sender, args) => {
                                successfullyParsed = false;
                                errorFromJson = args.ErrorContext.Error.Message;
                                args.ErrorContext.Handled = true;
                            },
                        };
                        JsonEvbenorReport logReader;
                        using (StreamReader file = new StreamReader(filename))
                        {
                            JsonSerializer serializer = JsonSerializer.CreateDefault((settings));
                            logReader = (JsonEvbenorReport) serializer.Deserialize(
                                file, typeof(JsonEvbenorReport));
                        }

                        if (!successfullyParsed)
                        {
                            throw new JsonReaderException(errorFromJson);
                        }

                        // Warnings are appended one by one to FullTable. The JSON branch does not
                        // load metadata or set projectGroupPath.
                        foreach (var message in logReader.Warnings)
                        {
                            var info = JsonEvbenorReport.Warning.WarningToErrorInfo(message);
                            DataTableUtils.AppendErrorInfoToDataTable(_model.FullTable, info);
                        }
                    }
                    else
                    {
                        var xmlPlogReader = new XmlDocument();
                        // With a null resolver, no external resources such as DTDs are fetched
                        // while loading.
                        xmlPlogReader.XmlResolver = null;

                        xmlPlogReader.Load(filename);
                        // Takes PlogVersion from the first Solution_Path element. When that
                        // element or its PlogVersion child is missing, or the text does not parse
                        // as a number, the version stays 0.
                        var list = xmlPlogReader.GetElementsByTagName("Solution_Path");
                        if (list.Count > 0)
                        {
                            foreach (XmlNode node in list[0].ChildNodes)
                            {
                                if (node.Name.Equals("PlogVersion", StringComparison.OrdinalIgnoreCase))
                                {
                                    Int32.TryParse(node.InnerText, out plogVersionMetadata);
                                    break;
                                }
                            }
                        }

                        // Example: version 0 gives ObsoleteLog, 8 gives UnsupportedLog, and 5 is
                        // accepted and upgraded further down.
                        if (plogVersionMetadata == 0)
                        {
                            errorMessage = Resources.ObsoleteLog;
                            return false;
                        }
                        if (plogVersionMetadata > 7)
                        {
                            errorMessage = String.Format(Resources.UnsupportedLog, plogVersionMetadata, 7);
                            return false;
                        }
                        // ReadXml fills MetaTable and FullTable directly, because both were added
                        // to this DataSet first.
                        xmlMode = loadedFromFileTables.ReadXml(filename);
                        if (xmlMode == XmlReadMode.IgnoreSchema)
                        {
                            errorMessage = Resources.IncorrectLog;
                            return false;
                        }
                    }
                }
                catch (JsonReaderException e)
                {
                    errorMessage = Resources.IncorrectLog + ": " + e.Message;
                    return false;
                }
                catch (XmlException e)
                {
                    errorMessage = Resources.IncorrectLog + ": " + e.Message;
                    return false;
                }
                catch (ConstraintException)
                {
                    // A constraint failure leaves partly loaded data, so the tables are cleared
                    // before the exception is rethrown.
                    _model.ClearData();
                    throw;
                }
                finally
                {
                    // Runs on every early return as well, so the model's tables never stay
                    // attached to this DataSet.
                    loadedFromFileTables.Tables.Clear();
                }

                // These lines run only on success. Early failures return before the filter is
                // restored.
                _model.FullTable.DefaultView.RowFilter = oldFilter;
                _model.FullTable.DefaultView.AllowNew = false;
                // Re-applies the current separation mode, so retired rows just loaded into
                // FullTable move to SuppressedTable when separation is on.
                MoveAllRetiredRows(_retiredMessagesAreSeparated);
                if (!isJsonFile)
                {
                    // Logs older than version 7 are converted in memory after loading.
                    if (plogVersionMetadata < 7)
                        DataTableUtils.UpgradePlog(_model.FullTable, _model.MetaTable, filename);
                    // A successful XML read leaves errorMessage null, while a successful JSON read
                    // leaves it empty.
                    errorMessage = null;
                    if (this.IsMetadataPresent)
                    {
                        projectGroupPath = _model.MetaTable.Rows[0]["SolutionPath"] as string ?? string.Empty;
                    }
                }
                fullTableFilter = oldFilter;
            }
            return true;
        }

        public void FillMetadataTable(string SolPath, string Ver)
        {
            _model.FillMetadataTable(SolPath, Ver);
        }
     
        #region Private Methods

        /// <summary>
        /// Removes the specified message from SuppressedTable.
        /// </summary>
        private void RemoveFromSuppressedTable(ErrorInfo suppressedMessage)
        {
            // Passed by ref, so the helper may replace the caller's local reference.
            Common.RemoveRowFromTableByErrorInfo(_model.SuppressedTable, ref suppressedMessage);
        }

        private DataRow FindRowInFullTable(DataRow bindedRow)
        {
            // Lookup is by primary key only, so the binded row's other column values do not
            // matter.
            var row = _model.FullTable.Rows.Find(DataTableUtils.GetPrimaryKey(bindedRow));
            if (row == null)
            {
                throw new EVBENORStudioException(Resources.DataSourceOutOfSync);
            }
            return row;
        }

        private DataRow FindRowInFullTable(ErrorInfo ei)
        {
            return _model.FullTable.Rows.Find(DataTableUtils.GetPrimaryKey(ei));
        }

        private bool ModifyMetadataTable(string columnName, object value)
        {
            // Writes column values only into an existing first row and returns false when there is
            // none.
            if (_model.MetaTable.Rows.Count > 0)
            {
                _model.MetaTable.Rows[0][columnName] = value;
                return true;
            }
            return false;
        }

        private void MoveRetiredRowToSuppressedTable(ErrorInfo ei)
        {
            // Called only while separation is on. The flag is checked again, so a wrong call fails
            // loudly instead of moving rows.
            if (!RetiredMessagesAreSeparated)
            {
                throw new EVBENORStudioException(Resources.SuppressedRowsAreNotSeparated);
            }

            var rowToMove = FindRowInFullTable(ei);
            if (rowToMove == null)
            {
                return;
            }

            // Retired state is re-read from the row itself, which ModifyUnderlyingFullTable has
            // just written, not taken from the caller's ErrorInfo.
            var einfo = DataTableUtils.ConvertDataRowtoErrorInfo(rowToMove);
            if (!einfo.IsRetired)
                return;

            var rowsFilterParameters = DataTableUtils.GetPrimaryKey(einfo);
            if (_model.FullTable.Rows.Contains(rowsFilterParameters))
            {
                // The row is removed from FullTable and re-added to SuppressedTable from its
                // ErrorInfo, not through ImportRow.
                _model.FullTable.Rows.Remove(rowToMove);
                DataTableUtils.AppendErrorInfoToDataTable(_model.SuppressedTable, einfo);
            }
            
        }

        #endregion

        /// <summary>
        /// Imports specified rows into a binded table.
        /// </summary>
        /// <param name="rowsToImport">Rows that must be imported.</param>
        private void ImportToBindedTable(IEnumerable<DataRow> rowsToImport)
        {
            // Invoke re-enters this method on the UI thread, and the return keeps the worker
            // thread from importing as well.
            if (_bindingOwner.InvokeRequired)
            {
                _bindingOwner.Invoke((MethodInvoker)delegate()
                {
                    ImportToBindedTable(rowsToImport);
                });
                return;
            }

            lock (_tableAppendLocker)
            {
                foreach (DataRow row in rowsToImport)
                {
                    // Rows already present by key are skipped, so repeated UpdateBindedTable calls
                    // add only new rows.
                    if (!_model.BindedTable.Rows.Contains(DataTableUtils.GetPrimaryKey(row)))
                    {
                        // ImportRow copies the row, so BindedTable and FullTable never share
                        // DataRow objects. ModifyUnderlyingFullTable relies on that.
                        _model.BindedTable.ImportRow(row);
                    }
                }
            }
            // Rebinds after the import, so the Empty or Standart choice reflects the new row
            // count.
            SetViewStatus();
        }
        #region IDisposable realization
        /// <summary>
        /// Releases the underlying model.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        readonly object _disposeLocker = new object();
        /// <summary>
        /// Dispose code.
        /// </summary>
        /// <param name="disposing">Indicates whether this method has been called manually or vice versa.</param>
        private void Dispose(bool disposing)
        {
            lock (_disposeLocker)
            {
                // Idempotent, so repeated or concurrent calls dispose the model once.
                if (disposed) return;
                _model.Dispose();
                disposed = true;
            }
        }
        #endregion
        #region Private/Internal fields

        /// <summary>
        /// Set by SetViewStatus. Custom binds the custom view, Empty binds ViewOnEmpty, and
        /// Standart binds the filtered view.
        /// </summary>
        public enum ViewStatus
        {
            Empty,
            Custom,
            Standart
        }
        private ViewStatus _viewStatus;
        readonly PlogModel _model;
        /// <summary>
        /// Control whose thread owns the bound tables. Its InvokeRequired decides when calls are
        /// marshalled.
        /// </summary>
        readonly Control _bindingOwner;
        /// <summary>
        /// The callback that receives changed binding values when they need updating. 
        /// Parameters are source, enabled and show invalid data.
        /// </summary>
        private Action<DataView, bool, bool> _viewBindingCallback;
        /// <summary>
        /// Indicates whether this object was disposed or not.
        /// </summary>
        private bool disposed;
        #endregion

        /// <summary>
        /// Indicates whether retired messages separated from FullTable to SuppressedTable
        /// </summary>
        private bool _retiredMessagesAreSeparated = true;

        /// <summary>
        /// Used to synchronize access to administrative data table operations.
        /// It makes thread-safe access to table rows, but not for cells because of its resourse demands.
        /// </summary>
        private object _tableAppendLocker = new object();
    }
}
