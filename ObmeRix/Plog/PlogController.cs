/*
 * Holds analyzer messages as ErrorInfo rows in a PlogModel made of DataTables: a full table, a
 * table for retired rows, a bound table behind a DataView, a custom one-message table and a
 * metadata table. It moves rows between them. AppendFullTable fills the full table, and
 * AppendBindedTable or UpdateBindedTable copy rows into the bound table. Each change to the view
 * ends in SetViewStatus, which picks a DataView and passes it to the callback given to the
 * constructor. Most table access takes one shared lock, and methods that touch UI-bound data
 * re-run themselves on the binding owner's thread through Control.Invoke. ReadPlog,
 * MoveAllRetiredRows, SetFullTableFilter and RemoveRetiredMessagesForProject throw while a view
 * exists. A per-message cache of suppress-file path hashes drives column 16 and the hash string in
 * column 24, and WritePlog and ReadPlog save and load the tables as XML with schema or as a JSON
 * report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Suppression;
using EvbenorReportsLibrary.AnalyzerReport.Enums;

namespace BelraVex.ObmeRix.Plog
{
    /// <summary>
    /// Owns the PlogModel it creates and disposes it. The control and the callback passed in are
    /// only kept as references.
    /// </summary>
    public sealed class PlogController: IDisposable
    {
        /// <summary>
        /// Diagnostics for which the rule "the analysed message should contain at least 1 file reference"(with the check `.File != ""`) is not executed
        /// </summary>
        static readonly IEnumerable<string> SpecialDiagnosticWithoutPositions = new string[] { "V5625" };

        /// <summary>
        /// Custom means the custom one-message view is shown. Empty means the view hides every row
        /// of a non-empty bound table. Standart covers every other case, including a bound table
        /// with no rows.
        /// </summary>
        public enum ViewStatus { Empty, Custom, Standart }
        /// <summary>
        /// Stays Empty until SetViewStatus runs for the first time.
        /// </summary>
        ViewStatus _viewStatus = ViewStatus.Empty;

        public bool RetiredMessagesAreSeparated => retiredMessagesAreSeparated;
        /// <summary>
        /// Starts true, so retired messages are routed to SuppressedTable by default. Only
        /// MoveAllRetiredRows changes it, and it does so after moving the rows.
        /// </summary>
        bool retiredMessagesAreSeparated = true;

        public ViewStatus GetViewStatus => _viewStatus;

        /// <summary>
        /// Created in the constructor and disposed in Dispose.
        /// </summary>
        readonly PlogModel _model;

        /// <summary>
        /// Metadata counts as present once MetaTable has any row. IDEVersion, WritePlog and
        /// ReadPlog all read row 0.
        /// </summary>
        public bool IsMetadataPresent => _model.MetaTable.Rows.Count > 0;

        /// <summary>
        /// Count of retired messages during the plog processing. Can affect FilteredRowsCount. Calculated on FullTable.
        /// </summary>
        public int RetiredMessagesCount
        {
            get
            {
                // When separation is on, retired rows live only in SuppressedTable, so its row
                // count is the answer. Otherwise they stay mixed in FullTable and are counted with
                // a Compute aggregate over rows whose Retired column equals the string 'true'.
                if(retiredMessagesAreSeparated)
                    return _model.SuppressedTable.Rows.Count;
                else
                    lock(_tableAppendLocker)
                        return (int)_model.FullTable.Compute("Count(Analyzer)", "(Retired = 'true')");
            }
        }

        /// <summary>
        /// Count of rows in FullTable. Will not be affected by applying filters.
        /// </summary>
        public int NumberOfRows => _model.FullTable.Rows.Count;

        /// <summary>
        /// Counts rows of BindedTable itself with its own filter, so the view's RowFilter has no
        /// effect on the result. Retired rows are always left out.
        /// </summary>
        public int FilteredRowsCount
        {
            get
            {
                var filter = "(Retired <> 'true')";
                // With false alarms disabled the filter becomes "(Retired <> 'true') AND
                // (FalseAlarm <> 'true')". Otherwise only the Retired condition applies.
                if(!SettingsManager.Instance.Settings.FalseAlarmsEnabled)
                    filter += " AND (FalseAlarm <> 'true')";

                lock(_tableAppendLocker)
                    return (int)_model.BindedTable.Compute("Count(Level)", filter);
            }
        }

        public bool RenewMessageIsPresent
        {
            get
            {
                // True when at least one bound row has an ErrorCode equal to
                // Resources.RenewMarker, matched by a Compute count above zero.
                lock(_tableAppendLocker)
                    return (int)_model.BindedTable.Compute("Count(ErrorCode)",
                        $"(ErrorCode = '{Resources.RenewMarker}')") > 0;
            }
        }

        public bool StartingPvsCSharpAnalyzerSubprocessMessageIsPresent
        {
            get
            {
                lock(_tableAppendLocker)
                {
                    // The pattern length comes from the length of a fixed literal, and that many
                    // leading characters of the resource string form the LIKE prefix. With the
                    // trailing * the filter matches any message that starts with that prefix,
                    // whatever version text follows. Substring needs the resource string to be at
                    // least that long.
                    int prefixLengh = "Starting PVS-Studio C#".Length;
                    string str = Resources.StartingObmeRixCsharpAnalyzerWithVersion.Substring(0, prefixLengh);
                    string filter = $"(Message LIKE '{str}*')";
                    return (int)_model.BindedTable.Compute("Count(Message)", filter) > 0;
                }
            }
        }

        /// <summary>
        /// Null while no view has been generated.
        /// </summary>
        public string SortString => _model.View?.Sort;
        readonly Control _bindingOwner;
        /// <summary>
        /// SetViewStatus calls this with the view to bind plus two flags: (false, false) for the
        /// custom view, (true, false) for the empty view and (true, true) for the standard view.
        /// </summary>
        Action<DataView, bool, bool> _viewBindingCallback;
        public string IDEVersion
        {
            get
            {
                // Reads column 1 of metadata row 0. It returns an empty string when there is no
                // metadata row or the cell holds DBNull, so callers never get null.
                if(!IsMetadataPresent ||
                    _model.MetaTable.Rows[0][1] == DBNull.Value)
                {
                    return string.Empty;
                }

                return (string)_model.MetaTable.Rows[0][1];
            }
        }

        /// <summary>
        /// Plain Contains on the fixed array, using default string equality. For example, "V5625"
        /// yields true and any other code yields false.
        /// </summary>
        public static bool IsSpecialDiagnosticWithoutPositions(string errorCode)
                                    => SpecialDiagnosticWithoutPositions.Contains(errorCode);

        public PlogController(Control bindingOwner, Action<DataView, bool, bool> viewBindingCallback)
        {
            // The model is created here and belongs to this instance. The control decides which
            // thread the UI-facing methods must run on.
            _model = new PlogModel();
            _bindingOwner = bindingOwner;
            _viewBindingCallback = viewBindingCallback;
        }

        public List<ErrorInfo> GetMessages(bool excludeFalseAlarms = true)
        {
            // The lock keeps appends from other threads from changing FullTable while it is
            // converted to a list. excludeFalseAlarms is passed straight to the conversion.
            lock(_tableAppendLocker)
                return DataTableUtils.TransformTableToList(_model.FullTable, excludeFalseAlarms);
        }

        public List<ErrorInfo> GetBindedTableMessages(bool excludeFalseAlarms = true)
        {
            // An empty bound table returns a fresh empty list without taking the lock.
            if(_model.BindedTable.Rows.Count == 0)
                return new List<ErrorInfo>();

            lock(_tableAppendLocker)
                return DataTableUtils.TransformTableToList(_model.BindedTable, excludeFalseAlarms);
        }

        /// <summary>
        ///  This function uses FullTable
        /// </summary>
        public IList<KeyValuePair<string, ErrorInfo>> GetSortedNonRetiredMessages(out bool hasSpecialDiagnosticWithoutPositions, bool visibleOnly = false)
        {
            hasSpecialDiagnosticWithoutPositions = false;
            var result = new List<KeyValuePair<string, ErrorInfo>>();
            // A full garbage collection runs before the list is built and again after it is
            // sorted.
            GC.Collect();

            lock(_tableAppendLocker)
            {
                // With visibleOnly the rows come from a copy of the current view, with its filter
                // applied, made by ToTable. Otherwise they come from all of FullTable. In both
                // cases retired rows are dropped and the rest come ordered by Project. The
                // visibleOnly path needs a generated view.
                var nonRetiredRows = (visibleOnly ? _model.View.ToTable() : _model.FullTable).Select("(Retired <> 'true')", "Project ASC");

                foreach(var row in nonRetiredRows)
                {
                    var errorInfo = DataTableUtils.ConvertDataRowtoErrorInfo(row);
                    // Rows that fail IsSuitableErrorInfo never reach the result. While they are
                    // skipped, the out flag is raised once any of them carries a code from the
                    // special list.
                    if(!errorInfo.IsSuitableErrorInfo())
                    {
                        if(!hasSpecialDiagnosticWithoutPositions && IsSpecialDiagnosticWithoutPositions(errorInfo.ErrorCode))
                            hasSpecialDiagnosticWithoutPositions = true;

                        continue;
                    }

                    // A message with project names A and B yields the pairs (A, ei) and (B, ei),
                    // both holding the same ErrorInfo object. A message with no names goes under
                    // Resources.NoProjectNameID.
                    if(errorInfo.ProjectNames.Count == 1) // Add the ErrorInfo object only to one key (unique ProjectName)
                    {
                        result.Add(new KeyValuePair<string, ErrorInfo>(errorInfo.ProjectNames.ElementAt(0), errorInfo));
                    }
                    else if(errorInfo.ProjectNames.Count > 1)
                    {
                        foreach(var projectName in errorInfo.ProjectNames)
                        {
                            result.Add(new KeyValuePair<string, ErrorInfo>(projectName, errorInfo));
                        }
                    }
                    else // There are no suitable project names, so add them to the special key "NoProjectNameID"
                    {
                        result.Add(new KeyValuePair<string, ErrorInfo>(Resources.NoProjectNameID, errorInfo));
                    }
                }
            }

            // Final ordering by key uses culture-sensitive string.CompareTo. List.Sort is not
            // stable, so the Project order inside one key may not survive.
            result.Sort((KeyValuePair<string, ErrorInfo> x, KeyValuePair<string, ErrorInfo> y) => { return x.Key.CompareTo(y.Key); });
            GC.Collect();

            return result;
        }

        /// <summary>
        /// Reads SuppressedTable without taking the lock and uses the default false-alarm handling
        /// of the conversion.
        /// </summary>
        public IList<ErrorInfo> GetSuppressedMessages()
            => DataTableUtils.TransformTableToList(_model.SuppressedTable);

        /// <summary>
        /// Appends rows from the input ErrorInfo list to the FullTable.
        /// </summary>
        /// <param name="messages">List of new ErrorInfo instances, that show which rows should be added to FullTable.</param>
        /// <param name="incorrectItem">Out-parameter, that returns an error message, if it was met during the dataset append process. If no error met, out-parameter returns null.
        /// </param>
        public bool AppendFullTable(Queue<ErrorInfo> messages, out ErrorInfo incorrectItem)
        {
            // Ends up true once any message has been appended to FullTable, whether it is live or
            // retired with separation off. A batch whose successful appends all went to
            // SuppressedTable returns false.
            bool onlyAppendedRowsIsRetired = false;
            incorrectItem = null;
            lock(_tableAppendLocker)
            {
                // The queue is always drained completely, even when some messages throw.
                while(messages.Count > 0)
                {
                    ErrorInfo message = messages.Dequeue();
                    try
                    {
                        // SuppressedTable is the target only when separation is on and the message
                        // is retired. Every other message goes to FullTable. The cached
                        // suppress-file hashes for the message are passed along, or an empty array
                        // when it has none.
                        if(DataTableUtils.AppendErrorInfoToDataTable(
                                retiredMessagesAreSeparated && message.IsRetired ? _model.SuppressedTable : _model.FullTable,
                                message,
                                GetHashCodesForAllSuppressFilesForErrorInfoFromCache(message)))
                        {
                            // At least one not retired message was appended
                            if(!message.IsRetired || !retiredMessagesAreSeparated)
                                onlyAppendedRowsIsRetired = true;
                        }
                    }
                    catch(ArgumentException)
                    {
                        /// DataTable can throw an exception in two cases:
                        /// 1. ImportRow - if we try to add child row to table, that has a ForeignKeyConstraint
                        /// 2. Rows.Add() - if we try to add rows with ProhibitDBNull Columns.
                        ///   There is no cases in current version of code.
                        incorrectItem = message;
                    }
                }
            }

            return onlyAppendedRowsIsRetired;
        }

        public void AppendBindedTable(ErrorInfo message)
        {
            // Off the owner's thread, the method re-runs itself synchronously through
            // Control.Invoke and returns. The append and the status update then happen on the UI
            // thread.
            if (_bindingOwner.InvokeRequired)
            {
                _bindingOwner.Invoke(new Action<ErrorInfo>(AppendBindedTable), new object[] { message });
                return;
            }
            else
            {
                lock(_tableAppendLocker)
                {
                    DataTableUtils.AppendErrorInfoToDataTable(_model.BindedTable, message, GetHashCodesForAllSuppressFilesForErrorInfoFromCache(message));
                }
            }
            // The status is refreshed after each append, because the first visible row can move
            // the view out of the Empty state.
            SetViewStatus();
        }

        public void ClearDataTables()
        {
            // The data is cleared under the lock. SetViewStatus then rebinds, which usually gives
            // Standart because the bound table is now empty.
            lock(_tableAppendLocker)
                this._model.ClearData();
            SetViewStatus();
        }

        public void ClearMetadataTable()
        {
            // Clears only metadata, without the lock. After this, IsMetadataPresent is false and
            // WritePlog rebuilds the metadata from the plugin.
            _model.MetaTable.Clear();
        }

        /// <summary>
        /// Should be called only before the report processing; all messages from SuppressedTable should already be in FullTable here.
        /// Removes messages from SuppressedTable and sets SuppressedMessageField to false for all messages, which ProjectNames collection
        /// contains projectName.
        /// </summary>
        /// <param name="projectName"> Should be in format "{ProjectGroupName}:{ProjectName}" or "{EntryPoint}:{ProjectName}"</param>
        public void RemoveRetiredMessagesForProject(string projectName)
        {
            // Allowed only while no view exists, because rows are imported into and removed from
            // the tables directly.
            if(_model.View != null)
                throw new ObmeRixException(Resources.DataBindingStateIncorrect);

            // The project name goes through EscapeLikeExpression before it is placed inside the
            // quoted LIKE patterns.
            var projectNameEsсaped = DataTableUtils.EscapeLikeExpression(projectName);

            // Placeholders: {0} is '%', {1} is the Project column and {2} is the escaped name. The
            // four alternatives compare the whole field to the name, the name followed by '%' and
            // more, the name framed by '%' anywhere inside, and '%' followed by the name at the
            // end.
            string format = "(({1} LIKE '{2}') OR ({1} LIKE '{2}{0}*') OR ({1} LIKE '*{0}{2}{0}*') OR ({1} LIKE '*{0}{2}'))";
            lock(_tableAppendLocker)
            {
                // In FullTable, matching rows whose Retired column is 'true' only get column 16
                // cleared and stay where they are.
                foreach(var row in _model.FullTable.Select("(Retired = 'true') AND " + string.Format(format, '%', "Project", projectNameEsсaped)))
                {
                    row[16] = false;
                }
                // Select returns an array snapshot, so removing rows inside the loop is allowed.
                // Every matching SuppressedTable row is removed. With separation on, it first gets
                // column 16 cleared and is imported into FullTable unless a row with the same
                // primary key is already there. With separation off it is just dropped.
                foreach(var row in _model.SuppressedTable.Select(string.Format(format, '%', "Project", projectNameEsсaped)))
                {
                    if(retiredMessagesAreSeparated)
                    {
                        row[16] = false;
                        if(!_model.FullTable.Rows.Contains(DataTableUtils.GetPrimaryKey(row)))
                            _model.FullTable.ImportRow(row);
                    }

                    _model.SuppressedTable.Rows.Remove(row);
                }
            }
        }

        /// <param name="resetSuppressedMessages">Force set 'Suppressed' field of rows in FullTable to false - rows in SuppressedTable retain their 'Suppressed' values</param>
        public void MoveAllRetiredRows(bool useSuppressedTable, bool resetSuppressedMessages = false)
        {
            // Throws while a view exists. This also applies when WritePlog or ReadPlog call it.
            if (_model.View != null)
                throw new ObmeRixException(Resources.DataBindingStateIncorrect);
            lock(_tableAppendLocker)
            {
                // Merging copies each SuppressedTable row whose key is missing from FullTable.
                // SuppressedTable itself is not emptied here.
                if(!useSuppressedTable)
                {
                    // Copy all rows from SuppressedTable to the FullTable
                    foreach(DataRow row in _model.SuppressedTable.Rows)
                    {
                        if (!_model.FullTable.Rows.Contains(DataTableUtils.GetPrimaryKey(row)))
                            _model.FullTable.ImportRow(row);
                    }
                    // When reset is requested, column 16 is cleared on every FullTable row,
                    // including rows that were already there before the merge.
                    if(resetSuppressedMessages)
                    {
                        foreach(DataRow row in _model.FullTable.Rows)
                            row[16] = false;
                    }
                }
                else
                {
                    // Move all retired messages to the SuppressedTable
                    foreach(var row in _model.FullTable.Select("(Retired = 'true')"))
                    {
                        if(!_model.SuppressedTable.Rows.Contains(DataTableUtils.GetPrimaryKey(row)))
                            _model.SuppressedTable.ImportRow(row);
                        _model.FullTable.Rows.Remove(row);
                    }
                }
            }

            // The flag changes only after the move, so AppendFullTable routing and
            // RetiredMessagesCount follow the new layout from then on.
            retiredMessagesAreSeparated = useSuppressedTable;
        }

        public int CalculateMessageCount(string expression, string filter)
        {
            // Aggregates over BindedTable itself, not over the view. A bad expression or filter
            // throws, just as DataTable.Compute does.
            lock(_tableAppendLocker)
                return (int)_model.BindedTable.Compute(expression, filter);
        }

        public bool SetBindedTableFilter(string filterExpression)
        {
            // Returns false without doing anything when there is no view.
            if(this._model.View == null)
                return false;

            lock(this._tableAppendLocker)
            {
                try
                {
                    // An invalid filter is not rethrown. The error text goes to
                    // Utility.ErrorMessage and the method returns false before the status is
                    // refreshed.
                    _model.View.RowFilter = filterExpression;
                }
                catch(Exception e)
                {
                    Utility.ErrorMessage(string.Format("We were unable to apply the filter due to an internal error:\n\n {0}", e));
                    return false;
                }
            }

            // A new filter can hide every row, which switches the status to Empty and binds
            // ViewOnEmpty.
            SetViewStatus();

            return true;
        }

        public string GetCurrentFilter()
        {
            // Empty string both when there is no view and when the view has no filter.
            return this._model.View?.RowFilter ?? string.Empty;
        }

        void SetViewStatus()
        {

            // A custom view takes precedence over all other states and is bound with both flags
            // false.
            if(this._model.CustomView != null)
            {
                _viewStatus = ViewStatus.Custom;
                _viewBindingCallback?.Invoke(this._model.CustomView, false, false);
                return;
            }

            // Empty needs a view with zero rows while BindedTable has rows. For example, 10 bound
            // rows with a filter hiding them all gives Empty. With no view, the null Count does
            // not equal 0, so the code falls through to Standart and passes a null view to the
            // callback.
            if(this._model.View?.Count == 0 && this._model.BindedTable?.Rows.Count != 0)
            {
                _viewStatus = ViewStatus.Empty;
                _viewBindingCallback?.Invoke(this._model.ViewOnEmpty, true, false);
                return;
            }

            _viewStatus = ViewStatus.Standart;
            _viewBindingCallback?.Invoke(this._model.View, true, true);
        }
        /// <summary>
        /// Public entry to SetViewStatus, for callers that changed state through methods that do
        /// not refresh it, such as ClearCustomTable or ResetTableBinding.
        /// </summary>
        public void UpdateViewStatus()
        {
            SetViewStatus();
        }

        /// <summary>
        /// Overwrites the Messages table.
        /// </summary>
        public void ShowOnlyOneMessage(string message)
        {
            // Marshals to the owner's thread like AppendBindedTable, then fills the custom table
            // and re-evaluates the view status.
            if (_bindingOwner.InvokeRequired)
            {
                _bindingOwner.Invoke(new Action<string>(ShowOnlyOneMessage), new object[] { message });
                return;
            }
            this._model.FillCustomTable(message);
            this.SetViewStatus();
        }

        public void ClearCustomTable()
        {
            // Does not re-run SetViewStatus. UpdateViewStatus does that.
            this._model.ClearCustomTable();
        }

        /// <summary>
        /// Sets the filter for FullTable (used for change of settings)
        /// </summary>
        public void SetFullTableFilter(string filterExpression)
        {
            // Throws while a view exists. The filter set here decides which FullTable rows
            // UpdateBindedTable copies into BindedTable.
            if(_model.View != null)
                throw new ObmeRixException(Resources.DataBindingStateIncorrect);

            lock(_tableAppendLocker)
            {
                _model.FullTable.DefaultView.RowFilter = filterExpression;
            }
        }

        /// <summary>
        /// Updates BindedTable from changed FullTable.
        /// </summary>
        public void UpdateBindedTable()
        {
            // Marshals to the owner's thread, because editing bound rows raises change events on
            // the bound DataView.
            if(_bindingOwner.InvokeRequired)
            {
                _bindingOwner.Invoke(new Action(this.UpdateBindedTable));
                return;
            }

            var rowsToImportToBindedTable = new List<DataRow>();

            //  changes that has been made in the FullTable (editing or appending rows).
            lock(_tableAppendLocker)
            {
                // Walks FullTable.DefaultView, so only rows that pass SetFullTableFilter are
                // considered. Bound rows are matched by primary key. Rows already in BindedTable
                // that no longer pass the filter are neither touched nor removed.
                foreach(DataRowView dataRowView in _model.FullTable.DefaultView)
                {
                    var rowInBindedTable = _model.BindedTable.Rows.Find(DataTableUtils.GetPrimaryKey(dataRowView.Row));

                    //No connection between the FullTable and BindedTable - add new row to BindedTable
                    if(rowInBindedTable == null)
                    {
                        rowsToImportToBindedTable.Add(dataRowView.Row);
                        continue;
                    }

                    // BeginEdit and EndEdit group the column writes into one edit per row instead
                    // of one change per column.
                    rowInBindedTable.BeginEdit();

                    // updating rows in the BindedTable
                    foreach(DataColumn column in rowInBindedTable.Table.Columns)
                    {
                        // Key columns define the match, and auto-increment or read-only columns
                        // cannot be assigned, so all three kinds keep the bound table's values.
                        if(rowInBindedTable.Table.PrimaryKey.Contains(column) || column.AutoIncrement || column.ReadOnly)
                            continue; // Skipping PrimaryKeyColumns

                        rowInBindedTable[column.ColumnName] = dataRowView.Row[column.ColumnName];
                    }

                    rowInBindedTable.EndEdit();
                }
            }

            // The import runs after this method's lock is released. ImportToBindedTable takes the
            // lock itself and refreshes the view status.
            ImportToBindedTable(rowsToImportToBindedTable);

            GC.Collect();
        }

        public DataView GenerateBindedTable(string sortString)
        {
            // Builds the bound view with the given sort. After this, the methods guarded on View
            // throw until ResetTableBinding.
            lock(_tableAppendLocker)
                return _model.GenerateBindedTable(sortString);
        }

        public void ResetTableBinding()
        {
            // Runs without the lock and without a status refresh.
            _model.ResetView();
        }

        /// <returns>Returns null if there are no rows found.</returns>
        public DataRowView FindInView(int orderIndex)
        {
            // FindRows searches on the view's sort key, so the sort is switched to DefaultOrder
            // for the lookup and restored afterwards. The view must exist.
            string oldSort = this._model.View.Sort;
            this._model.View.Sort = "DefaultOrder";
            DataRowView[] result;

            lock(_tableAppendLocker)
                result = this._model.View.FindRows(orderIndex.ToString());
            
            this._model.View.Sort = oldSort;

            // Only the first match is returned. An order index with no row gives null.
            return (result.Length == 0) ? null : result[0];
        }

        public void ModifyUnderlyingFullTable(DataRow bindedRowToUpdate, int columnIndex, object newValue)
        {
            // The bound row is written first, so it keeps the new value even when a FullTable
            // lookup below throws.
            bindedRowToUpdate[columnIndex] = newValue;

            lock(_tableAppendLocker)
            {
                var row = FindRowInFullTable(bindedRowToUpdate);
                // Throws DataSourceOutOfSync when no FullTable row has the key. Throws
                // FullTableBindedRowMistmatch when the row passed in is the FullTable row itself.
                if(row == bindedRowToUpdate)
                    throw new ObmeRixException(Resources.FullTableBindedRowMistmatch);

                row[columnIndex] = newValue;
            }
        }

        /// <summary>
        /// No lock is taken here. ModifySuppressedMessages calls it while already holding the lock.
        /// Returns false when FullTable has no row with the message's key.
        /// </summary>
        public bool ModifyUnderlyingFullTable(ErrorInfo ei, int columnIndex, object newValue)
        {
            var row = FindRowInFullTable(ei);
            if(row != null)
            {
                row[columnIndex] = newValue;
                return true;
            }
            return false;
        }

        public bool TryModifyBindedTable(ErrorInfo ei, int columnIndex, object newValue)
        {
            // Only a missing bound row, which surfaces as ObmeRixException from FindRowInTable,
            // turns into false. Other exceptions propagate.
            try
            {
                FindRowInBindedTable(ei)[columnIndex] = newValue;
                return true;
            }
            catch(ObmeRixException)
            {
                return false;
            }
        }

        internal void ClearErrorInfosToSuppressPathsCache()
        {
            ErrorInfosToSuppressPathsCache.Clear();
        }

        internal uint[] GetHashCodesForAllSuppressFilesForErrorInfoFromCache(ErrorInfo errorInfo)
        {
            // Returns the cached array itself, not a copy. A message with no entry gets the shared
            // empty array.
            if(!ErrorInfosToSuppressPathsCache.TryGetValue(errorInfo, out uint[] absoluteSuppressFileHashes))
                return EMPTY_ARRAY;

            return absoluteSuppressFileHashes;
        }

        /// <summary>
        /// Returns the string's hash code as an unsigned value, or 0 for a null or whitespace string.
        /// </summary>
        public static uint GetUnsignedHashCodeFromString(string str)
        {
            // The unchecked cast reinterprets negative hash codes, so -1 becomes 4294967295. Null
            // or whitespace-only strings give 0.
            if(!String.IsNullOrWhiteSpace(str))
            {
                return unchecked((uint)str.GetHashCode());

            }

            return default;
        }

        internal void AddSuppressFilesForErrorInfoToCache(ErrorInfo errorInfo, params string[] absoluteSuppressFilePaths)
        {
            // An empty path list leaves the cache untouched.
            if(absoluteSuppressFilePaths.Length is 0)
                return;

            var absoluteSuppressFileHashesToAdd = absoluteSuppressFilePaths.Select(GetUnsignedHashCodeFromString).ToArray();

            // An existing entry is taken out and replaced by the union of old and new hashes,
            // which also removes duplicates. For example, {5, 7} plus paths hashing to {7, 9}
            // becomes {5, 7, 9}.
            if(ErrorInfosToSuppressPathsCache.TryGetValue(errorInfo, out uint[] absoluteSuppressFileHashes))
            {
                ErrorInfosToSuppressPathsCache.Remove(errorInfo);
                var result = absoluteSuppressFileHashes.Union(absoluteSuppressFileHashesToAdd).ToArray();
                if(result.Length is not 0)
                    ErrorInfosToSuppressPathsCache.Add(errorInfo, result);
            }
            else
            {
                // A new entry stores the hashes as computed, so duplicate paths in one call remain
                // as duplicate hashes.
                ErrorInfosToSuppressPathsCache.Add(errorInfo, absoluteSuppressFileHashesToAdd);
            }
        }

        internal void RemoveSuppressFilesForErrorInfoFromCache(ErrorInfo errorInfo, params string[] absoluteSuppressFilePaths)
        {
            if(absoluteSuppressFilePaths.Length is 0)
                return;

            // Each path's hash code is cast to uint the same way as in
            // GetUnsignedHashCodeFromString.
            var absoluteSuppressFilesHashesToRemove = absoluteSuppressFilePaths.Select(e => unchecked((uint)e.GetHashCode())).ToArray();
            if(ErrorInfosToSuppressPathsCache.TryGetValue(errorInfo, out uint[] absoluteSuppressFileHashes))
            {
                ErrorInfosToSuppressPathsCache.Remove(errorInfo);
                // Except removes the given hashes and also removes duplicates. For example, {5, 7}
                // minus {7} leaves {5}. Removing {5, 7} drops the entry entirely, so the count
                // becomes 0 and the message stops counting as suspect.
                var result = absoluteSuppressFileHashes.Except(absoluteSuppressFilesHashesToRemove).ToArray();
                if(result.Length is not 0)
                    ErrorInfosToSuppressPathsCache.Add(errorInfo, result);
            }
        }

        internal int GetCountHashCodesForSuppressFilesForErrorInfoFromCache(ErrorInfo errorInfo)
        {
            // A message with no entry counts as 0 hashes.
            if(!ErrorInfosToSuppressPathsCache.TryGetValue(errorInfo,
                    out var absoluteSuppressFileHashes))
                return 0;

            return absoluteSuppressFileHashes.Count();
        }

        /// <summary>
        /// The comparer decides which ErrorInfo instances share one cache entry, so separate
        /// objects for the same message hit the same hashes.
        /// </summary>
        private Dictionary<ErrorInfo, uint[]> ErrorInfosToSuppressPathsCache = new Dictionary<ErrorInfo, uint[]>(new UniqueErrorInfoForVisualStudioPluginSuppressFilesCacheComparer());

        /// <summary>
        /// One shared empty array is returned for every message with no cache entry.
        /// </summary>
        private uint[] EMPTY_ARRAY = Array.Empty<uint>();

        public void ModifySuppressedMessages(IEnumerable<ErrorInfo> rowsToMark, Func<IEnumerable<string>, bool> skipForProjectsCallback = null)
        {
            lock(_tableAppendLocker)
            {
                // The lock is held across all messages, so table reads and row moves see a
                // consistent state.
                foreach(var row in rowsToMark)
                {
                    // The `is true` test treats a null callback, or one returning false, as
                    // "process this message". Only a callback returning true skips it.
                    if(!(skipForProjectsCallback?.Invoke(row.ProjectNames) is true))
                    {
                        /// A message should be considered suspect if it has at least one hash code.
                        bool suspect = GetCountHashCodesForSuppressFilesForErrorInfoFromCache(row) > 0;
                        if(/// Since the File, Line, Diagnostic ID, Wrong Expression specified for the message are the same, we need to check every bool value. If there is at least one true bool value, then the message should be considered suspect.
                            ModifyUnderlyingFullTable(row, 16, suspect) &&
                            /// We need to store all the hash codes, so that we could compare the same message from another project and know, which hash codes were found for the message from the another project.
                            ModifyUnderlyingFullTable(row, 24, DataTableUtils.GetAllSuppressFilesHashCodesAsString(GetHashCodesForAllSuppressFilesForErrorInfoFromCache(row))))
                        {
                            // The && only reaches this block when the FullTable row exists. The
                            // column 24 write is skipped when the first write finds no row. The
                            // ErrorInfo's own IsRetired is then set to match column 16.
                            row.IsRetired = suspect;
                            if(suspect)
                            {
                                // Only when you mark a message as suppressed
                                if(retiredMessagesAreSeparated && row.AnalyzerType is not AnalyzerType.CSharp)
                                    MoveRetiredRowToSuppressedTable(row);
                            }
                            else
                            {
                                // A message that is no longer suspect is removed from
                                // SuppressedTable by its ErrorInfo.
                                RemoveFromSuppressedTable(row);
                            }
                        }
                    }
                }

            }
        }

        public bool RowIsPresentInTable(DataRow bindedRow)
        {
            DataRow result = null;

            // Looks up the bound row's primary key in FullTable. The result is true exactly when a
            // row with that key exists.
            lock (_tableAppendLocker)
                result = _model.FullTable.Rows.Find(DataTableUtils.GetPrimaryKey(bindedRow));
            if (result == null)
                return false;
            
            return true;
        }

        public List<DataRow> GetAllRowsFromBindedTable()
        {
            var allRows = new List<DataRow>();
            // No lock is taken. The list holds references to the bound rows, not copies.
            foreach (var row in _model.BindedTable.Rows)
            {
                if (row is DataRow dataRow)
                    allRows.Add(dataRow);
            }

            return allRows;
        }

        private void RemoveFromSuppressedTable(ErrorInfo suppressedMessage)
        {
            // The ref argument is the local copy of the parameter, so the caller's variable is not
            // affected by anything done to it.
            Common.RemoveRowFromTableByErrorInfo(_model.SuppressedTable, ref suppressedMessage);
        }

        public List<DataRowView> GetFilteredAndSortedRows(bool matchCase, string FilterExpression)
        {
            var DataView = this._model.View;

            // Returns null, not an empty list, when there is no view or the view currently shows
            // no rows.
            if(DataView == null)
                return null;

            if(DataView.Count == 0)
                return null;

            var CaseSensitive = DataView.Table.CaseSensitive;
            // Case sensitivity is switched on for the whole table during the search and restored
            // afterwards. It is only ever raised, never lowered.
            if(matchCase)
                DataView.Table.CaseSensitive = true;

            var OldViewFilter = DataView.RowFilter;
            // The extra expression is ANDed onto the existing filter. For example, "(Level = 1)"
            // with "Message LIKE '*x*'" gives "(Level = 1) AND (Message LIKE '*x*')". Rows are
            // collected in the view's current sort order.
            DataView.RowFilter = string.IsNullOrEmpty(OldViewFilter) ? "(" + FilterExpression + ")" : OldViewFilter + " AND (" + FilterExpression + ")";

            var result = new List<DataRowView>();

            foreach(DataRowView item in DataView)
                result.Add(item);

            // The original filter and case setting are restored after the rows are copied out.
            DataView.RowFilter = OldViewFilter;
            if(matchCase)
                DataView.Table.CaseSensitive = CaseSensitive;

            return result;
        }

        public void WritePlog(string fileName, WriteMode type, string projectGroupPath, string IDEString, bool savingJson = false)
        {
            // The lock covers metadata changes, the temporary move of retired rows and the write
            // itself.
            lock(_tableAppendLocker)
            {
                if(this.IsMetadataPresent)
                {
                    // An existing metadata row gets the solution version, plog version 9 and the
                    // current UTC time. Without metadata, a row is created from the plugin's IDE
                    // version.
                    ModifyMetadataTable("SolutionVersion", IDEString);
                    ModifyMetadataTable("PlogVersion", 9u);
                    ModifyMetadataTable("ModificationDate", DateTime.UtcNow);
                }
                else
                {
                    var PluginVersion = ProcessingEngine.PluginInstance.GetIDEVersion();
                    this.FillMetadataTable(projectGroupPath, PluginVersion);
                }

                var WasFullTable = false;
                var wasSeparated = retiredMessagesAreSeparated;
                var oldFilter = this._model.FullTable.DefaultView.RowFilter;
                // A DataTable belongs to at most one DataSet at a time. The finally block clears
                // this temporary DataSet to give the model's tables back.
                var dataSet = new DataSet();
                dataSet.Tables.Add(_model.MetaTable);
                DataRow[] rows = null;

                switch(type)
                {
                    // Full writes FullTable as it is. Filtered writes a copy of the current view
                    // and needs one to exist. Any other mode value throws.
                    case WriteMode.Full:
                        dataSet.Tables.Add(_model.FullTable);
                        WasFullTable = true;
                        break;
                    case WriteMode.Filtered:
                        dataSet.Tables.Add(_model.View.ToTable());
                        break;
                    case WriteMode.FullWithRetired:
                        // With separation on, retired rows are merged into FullTable for the
                        // write. This throws if a view exists and sets the separation flag to
                        // false until the finally block restores it.
                        if(retiredMessagesAreSeparated)
                            MoveAllRetiredRows(false);
                        // Retired rows are collected once so column 16 can be cleared for the
                        // write and set back to true afterwards.
                        rows = _model.FullTable.Select("(Retired = 'true')");
                        foreach(var row in rows)
                        {
                            if(row != null)
                                row[16] = false;
                        }
                        dataSet.Tables.Add(_model.FullTable);
                        WasFullTable = true;
                        break;
                    default:
                        throw new ObmeRixException(Resources.WriteModeNotSpecified);
                }

                try
                {
                if(savingJson)
                {
                    // The JSON output is built only from the messages table at index 1. The
                    // metadata table is not passed into it.
                    var messages = DataTableUtils.TransformTableToList(dataSet.Tables[1]);
                    var json = new JsonEvbenorReport();
                    json.AddRange(messages);

                    using StreamWriter writer = new StreamWriter(fileName);
                    json.Serialize(writer);
                }
                else
                {
                    // XML output embeds the schema.
                    dataSet.WriteXml(fileName, XmlWriteMode.WriteSchema);
                }

                }
                finally
                {
                dataSet.Tables.Clear();

                if(WasFullTable)
                {
                    // For modes that wrote FullTable, its DefaultView filter is restored to the
                    // saved value and AllowNew is set to false.
                    this._model.FullTable.DefaultView.RowFilter = oldFilter;
                    this._model.FullTable.DefaultView.AllowNew = false;
                }
                if(type == WriteMode.FullWithRetired)
                {
                    // Restores column 16 on the same rows, then moves retired rows back to
                    // SuppressedTable if separation was on before.
                    foreach(var row in rows)
                    {
                        if(row != null)
                            row[16] = true;
                    }
                    if(wasSeparated)
                        MoveAllRetiredRows(true);
                }
                }
            }
        }

        public bool ReadPlog(string filename, out string errorMessage, out string projectGroupPath, out string fullTableFilter)
        {
            // errorMessage stays empty on JSON success but becomes null on XML success.
            errorMessage = string.Empty;
            fullTableFilter = string.Empty;

            // Reading replaces table contents directly, so it is refused while a view is bound.
            if(this._model.View != null)
                throw new ObmeRixException(Resources.DataBindingStateIncorrect);

            lock(this._tableAppendLocker)
            {
                projectGroupPath = string.Empty;

                var extension = Path.GetExtension(filename);
                // Only an extension ending in .json, in any letter case, selects the JSON path.
                // Every other file is parsed as XML.
                bool isJSON = extension?.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ?? false;

                DataSet dataSet = new DataSet();
                int reporVersion = 0;

                try
                {
                    // Attaching the model's tables lets ReadXml load straight into FullTable and
                    // MetaTable.
                    dataSet.Tables.Add(_model.MetaTable);
                    dataSet.Tables.Add(_model.FullTable);

                    if(isJSON)
                    {
                        bool successfullyParsed = true;
                        string errorFromJson = string.Empty;
                        // Records the first kind of failure and marks the error as handled, so
                        // deserialization goes on instead of throwing. The failure is turned into
                        // an exception after the version check.
                        void handler(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
                        {
                            successfullyParsed = false;
                            errorFromJson = args.ErrorContext.Error.Message;

                            args.ErrorContext.Handled = true;
                        }

                        var settings = new JsonSerializerSettings
                        {
                            Formatting = Newtonsoft.Json.Formatting.Indented,
                            Error = handler,
                        };

                        JsonEvbenorReport productFromJson;
                        using(var stream = File.OpenRead(filename))
                        using(var bufferedStream = new BufferedStream(stream))
                        using(var streamReader = new StreamReader(bufferedStream))
                            productFromJson = JsonSerializer.CreateDefault(settings)
                                .Deserialize(streamReader, typeof(JsonEvbenorReport)) as JsonEvbenorReport;

                        // Text that is no JSON object (or no text at all) gives no report.
                        reporVersion = productFromJson?.Version ?? 0;

                        // The version check comes before the parse-error check, so a report newer
                        // than version 4 gets the unsupported message even if parsing also failed.
                        // A null result counts as version 0.
                        if (reporVersion > 4)
                        {
                            errorMessage = String.Format(Resources.UnsupportedLog, reporVersion, 4);
                            return false;
                        }

                        if(!successfullyParsed || productFromJson == null)
                            throw new JsonReaderException(errorFromJson);

                        // Warnings are copied into a stack and the report's list is cleared.
                        // Popping appends them in reverse, so A, B, C are added as C, B, A.
                        var warningsStack = new Stack<JsonEvbenorReport.Warning>(productFromJson.Warnings);
                        
                        productFromJson.Warnings.Clear();
                        
                        while (warningsStack.Count > 0)
                        {
                            var warning = warningsStack.Pop();
                            var errorMessage1 = productFromJson.WarningToErrorInfo(warning);
                            // Appended without suppress-file hashes.
                            DataTableUtils.AppendErrorInfoToDataTable(_model.FullTable, errorMessage1);
                        }
                    }
                    else
                    {
                        // Job: get the plog version

                        // As soon as we meet plogversion in the xml(after the "Solution_Path" tag),
                        // we should stop. We don't need to read the whole file
                        var settings = new XmlReaderSettings
                        {
                            IgnoreComments = true,
                            IgnoreWhitespace = true
                        };
                        using(var stream = File.OpenRead(filename))
                        using(var bufferedStream = new BufferedStream(stream))
                        using(var xr = XmlReader.Create(bufferedStream, settings))
                        {
                            // Scans only the start of the file. A PlogVersion element is accepted
                            // only after a Solution_Path start tag has been seen, and the
                            // Solution_Path end tag stops the scan.
                            xr.MoveToContent();

                            // We should remember, that we already found "Solution_Path",
                            // because that might happen that there is something like a Solution_Path_something
                            bool PlogVersionalreadyTime = false;
                            while(xr.Read())
                            {
                                if(xr.Name == "Solution_Path")
                                {
                                    if(xr.NodeType == XmlNodeType.Element)
                                    {
                                        PlogVersionalreadyTime = true;
                                    }
                                    else if(xr.NodeType == XmlNodeType.EndElement)
                                    {
                                        break;
                                    }
                                }

                                if
                                (
                                    PlogVersionalreadyTime == true &&
                                    xr.NodeType == XmlNodeType.Element &&
                                    xr.Name == "PlogVersion"
                                )
                                {
                                    var inner = xr.ReadInnerXml();
                                    // A value that does not parse leaves the version at 0.
                                    int.TryParse(inner, out reporVersion);
                                    break;
                                }
                            }
                        }

                        // We didn't find version
                        if(reporVersion == 0)
                        {
                            // Version 0, whether missing or unparsable, gives the obsolete-log
                            // message. Versions above 9 give the unsupported message with the
                            // found and the maximum version.
                            errorMessage = Resources.ObsoleteLog;
                            return false;
                        }

                        if(reporVersion > 9u)
                        {
                            errorMessage = string.Format(Resources.UnsupportedLog, reporVersion, 9u);
                            return false;
                        }

                        // Job: read messages and convert

                        using(var stream = File.OpenRead(filename))
                        using(var bufferedStream = new BufferedStream(stream))
                            dataSet.ReadXml(bufferedStream, XmlReadMode.IgnoreSchema);
                    }
                }
                catch(JsonReaderException e)
                {
                    // Parse errors in either format are reported through errorMessage and false,
                    // not as exceptions.
                    errorMessage = $"{Resources.IncorrectLog}: {e.Message}";
                    return false;
                }
                catch(XmlException e)
                {
                    errorMessage = $"{Resources.IncorrectLog}: {e.Message}";
                    return false;
                }
                catch(ConstraintException)
                {
                    // In case of corrupted plog.xml. The ConstraintException can occur.
                    _model.ClearData();

                    // A constraint violation clears all model data before the exception is
                    // rethrown. Other exceptions propagate and leave whatever was already loaded.
                    throw;
                }
                finally
                {
                    // Runs on every exit, including the early returns, so the model's tables are
                    // always detached from the temporary DataSet.
                    dataSet.Tables.Clear();
                    dataSet.Dispose();
                }

                // Re-applies the current layout. With separation on, loaded retired rows move into
                // SuppressedTable; with it off, SuppressedTable rows are merged into FullTable.
                MoveAllRetiredRows(retiredMessagesAreSeparated);

                if (!isJSON)
                {
                    // XML logs older than version 9 are upgraded in place using the file path.
                    if(reporVersion < 9u)
                    {
                        DataTableUtils.UpgradePlog(this._model.FullTable, _model.MetaTable, filename);
                    }

                    errorMessage = null;
                    if(IsMetadataPresent)
                    {
                        // We have to replace null with String.Empty
                        projectGroupPath = _model.MetaTable.Rows[0]["SolutionPath"] as string ?? String.Empty;
                    }
                }
                else if (reporVersion < 4)
                {
                    // JSON reports older than version 4 go through UpgradeJsonReport.
                    UpgradeJsonReport(_model.FullTable, _model.MetaTable, filename, reporVersion);
                }

                return true;
            }
        }

        public void FillMetadataTable(string SolPath, string Ver)
        {
            // Fills the metadata through the model with the given solution path and version.
            _model.FillMetadataTable(SolPath, Ver);
        }

        /// <summary>
        /// Upgrades the messages of a JSON report of an older version.
        /// </summary>
        public static void UpgradeJsonReport(DataTable errorsTable, DataTable metaTable, string plogPath, int reporVersion)
        {
            // Only versions below 3 get project names rewritten by RemoveTFFromProjectName.
            // Version 3 passes through unchanged.
            if (reporVersion < 3)
            {
                DataTableUtils.RemoveTFFromProjectName(errorsTable);
            }
        }

        /// <returns>Instance of found DataRow; throws if the row is missing.</returns>
        private DataRow FindRowInFullTable(DataRow bindedRow)
        {
            // Unlike the ErrorInfo overload below, a missing row throws DataSourceOutOfSync
            // instead of returning null.
            var oigRow = _model.FullTable.Rows.Find(DataTableUtils.GetPrimaryKey(bindedRow));
            if(oigRow == null)
                throw new ObmeRixException(Resources.DataSourceOutOfSync);

            return oigRow;
        }

        /// <returns>Instance of found DataRow, or null if the row is missing.</returns>
        private DataRow FindRowInFullTable(ErrorInfo ei)
        {
            // The key is built from the ErrorInfo instead of a row, and a missing row gives null.
            var oigRow = _model.FullTable.Rows.Find(DataTableUtils.GetPrimaryKey(ei));

            return oigRow;
        }

        /// <returns>Instance of found DataRow; throws if the row is missing.</returns>
        private DataRow FindRowInBindedTable(DataRow bindedRow)
        {
            // Delegates to FindRowInTable on BindedTable, so a missing row throws.
            return FindRowInTable(bindedRow, _model.BindedTable);
        }

        /// <returns>Instance of found DataRow; throws if the row is missing.</returns>
        private DataRow FindRowInBindedTable(ErrorInfo ei)
        {
            // Used by TryModifyBindedTable, which turns the thrown exception into false.
            return FindRowInTable(ei, _model.BindedTable);
        }

        /// <returns>Instance of found DataRow; throws if the row is missing.</returns>
        private DataRow FindRowInTable(DataRow row, DataTable table)
        {
            // Searches the given table by the primary key taken from another row, possibly from a
            // different table.
            var oigRow = table.Rows.Find(DataTableUtils.GetPrimaryKey(row));
            if(oigRow == null)
                throw new ObmeRixException(Resources.DataSourceOutOfSync);

            return oigRow;
        }

        /// <returns>Instance of found DataRow; throws if the row is missing.</returns>
        private DataRow FindRowInTable(ErrorInfo ei, DataTable table)
        {
            // The same lookup with the key built from an ErrorInfo. A missing row throws
            // DataSourceOutOfSync.
            var oigRow = table.Rows.Find(DataTableUtils.GetPrimaryKey(ei));
            if(oigRow == null)
                throw new ObmeRixException(Resources.DataSourceOutOfSync);

            return oigRow;
        }

        /// <summary>
        /// Changes metadata record in the MetaTable
        /// </summary>
        /// <returns>false if row is not present in the MetaTable.</returns>
        private bool ModifyMetadataTable(string columnName, object value)
        {
            if(_model.MetaTable.Rows.Count > 0)
            {
                // Only metadata row 0 is written. WritePlog ignores the returned bool.
                _model.MetaTable.Rows[0][columnName] = value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Moves ONLY retired row from FullTable to SuppressedTable. Does nothing for a not retired item.
        /// </summary>
        private void MoveRetiredRowToSuppressedTable(ErrorInfo ei)
        {
            // Throws when separation is off. ModifySuppressedMessages only calls it with
            // separation on.
            if(!RetiredMessagesAreSeparated)
                throw new ObmeRixException(Resources.SuppressedRowsAreNotSeparated);

            // A missing row returns quietly. The row is converted into a new ErrorInfo, so the
            // move carries the values stored in FullTable, not those of the caller's object.
            var rowFromFullTable = FindRowInFullTable(ei);
            if (rowFromFullTable == null)
                return;
            var suppressedErrorInfo = DataTableUtils.ConvertDataRowtoErrorInfo(rowFromFullTable);

            // Rows whose stored state is not retired stay in FullTable.
            if(!suppressedErrorInfo.IsRetired)
                return;

            var primaryKeys = DataTableUtils.GetPrimaryKey(suppressedErrorInfo);
            // The key from the converted ErrorInfo is checked again. The FullTable row is removed
            // first, then re-added to SuppressedTable with the cached hashes of that ErrorInfo.
            if(_model.FullTable.Rows.Contains(primaryKeys))
            {
                _model.FullTable.Rows.Remove(rowFromFullTable);
                DataTableUtils.AppendErrorInfoToDataTable(_model.SuppressedTable, suppressedErrorInfo, GetHashCodesForAllSuppressFilesForErrorInfoFromCache(suppressedErrorInfo));
            }
        }

        /// <summary>
        /// Adds rows to the view from the selected range
        /// </summary>
        private void ImportToBindedTable(IEnumerable<DataRow> rowsToImport)
        {
            if (_bindingOwner.InvokeRequired)
            {
                // Marshals itself to the owner's thread, like the other UI-facing methods.
                _bindingOwner.Invoke(new Action<IEnumerable<DataRow>>(this.ImportToBindedTable), new object[] { rowsToImport });
                return;
            }

            lock(_tableAppendLocker)
            {
                // Some of the rows can be already in the materialized View
                // Check if they are really not exist and add them, if so
                foreach(var r in rowsToImport)
                {
                    // Rows whose key is already in BindedTable are skipped, so repeated imports do
                    // not add duplicates.
                    if(!(this._model.BindedTable.Rows.Contains(DataTableUtils.GetPrimaryKey(r))))
                        this._model.BindedTable.ImportRow(r);
                }
            }

            // The status is refreshed once after the whole batch instead of once per row.
            this.SetViewStatus();
        }

        #region IDispose
        /// <summary>
        /// Separate from the table lock, so Dispose does not wait for table work to finish.
        /// </summary>
        private readonly object _disposeLocker = new object();
        /// <summary>
        /// The single lock for all table access. C# locks are re-entrant on the same thread, so
        /// WritePlog can call MoveAllRetiredRows while it already holds this lock.
        /// </summary>
        private readonly object _tableAppendLocker = new object();
        public void Dispose()
        {
            // Runs the shared disposal path, then suppresses finalization for this object.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;
        private void Dispose(bool disposing)
        {
            lock(_disposeLocker)
            {
                // A second call returns at once, so the model is disposed only once. The disposing
                // argument is not consulted.
                if(disposed)
                    return;

                _model.Dispose();
                
                this.disposed = true;
            }
        }
        #endregion
    }
}
