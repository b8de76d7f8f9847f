/*
 * Keeps an analyzer report in the DataTables of a PlogModel and handles the work done on them:
 * appending messages, copying them into the table the UI shows, filtering, counting, retiring or
 * restoring messages, and saving to or loading from XML (.plog) or JSON files. Messages queued by
 * AppendFullTable land in FullTable, or in SuppressedTable when they are retired and retired
 * messages are kept apart. UpdateBindedTable copies the rows visible through FullTable's default
 * view into BindedTable on the owning control's thread. SetViewStatus then picks the DataView to
 * hand to the binding callback. Most table access takes one shared lock. Operations that
 * restructure the tables throw while a view exists, so ResetTableBinding has to come before them.
 */
namespace BelraVex.ObmeRix.Plog
{
    using BelraVex.ObmeRix.CommonTypes;
    using BelraVex.ObmeRix.Suppression;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using System.Xml;
    using Newtonsoft.Json;

    /// <summary>
    /// The provider of the data table binding for the analyzer report.
    /// <para>
    /// Sources: FullTable (filled with the appended messages or read from a .plog/.json report), which contains all warnings;
    /// SuppressedTable, containing the retired messages when they are separated; MetaTable, containing PlogVersion and SolutionPath.
    /// FullTable.DefaultView gets the filter expression at runtime, and the bound view is generated from it.
    /// </para>
    /// <para>
    /// All access to the <see cref="PlogModel"/> tables is synchronized by the <see cref="PlogController"/>.
    /// </para>
    /// </summary>
    public sealed class PlogController : IDisposable
    {
        /// <summary>
        /// Chosen only by SetViewStatus: Custom when a single-message custom view exists, Empty
        /// when the bound view hides every row, Standart otherwise.
        /// </summary>
        public enum ViewStatus { Empty, Custom, Standart }
        private ViewStatus _viewStatus;

        /// <summary>
        /// Retired flags are written through this column ordinal rather than by name, in FullTable
        /// and SuppressedTable alike, so it has to match the table layout.
        /// </summary>
        private const int RetiredColumnIndex = 16;
        /// <summary>
        /// Written into the metadata on save and used as the highest accepted XML version on load;
        /// older XML reports are upgraded after loading.
        /// </summary>
        private const uint PlogVersion = 7;
        /// <summary>
        /// Highest accepted JSON report version; JSON reports below it are loaded without any
        /// upgrade step.
        /// </summary>
        private const int PlogVersionJson = 2;

        public bool RetiredMessagesAreSeparated { get { return _retiredMessagesAreSeparated; } }

        public ViewStatus GetViewStatus { get { return _viewStatus; } }

        public bool IsMetadataPresent
        {
            get
            {
                // Metadata is read only from row 0, so one row is enough for it to count as
                // present.
                return _model.MetaTable.Rows.Count > 0;
            }
        }

        public int RetiredMessagesCount
        {
            get
            {
                // When separated, retired rows live only in SuppressedTable, so its row count is
                // the answer and no lock is taken; otherwise they stay in FullTable and are
                // counted by their flag.
                if (_retiredMessagesAreSeparated)
                {
                    return _model.SuppressedTable.Rows.Count;
                }
                lock (_tableAppendLocker)
                {
                    // The flag is compared as the string 'true'; Count yields an int, which is
                    // what the cast expects.
                    return (int)_model.FullTable.Compute("Count(Analyzer)", $"({DataTableUtils.ReportHeaderRetired} = 'true')");
                }
            }
        }

        public int NumberOfRows
        {
            get
            {
                return _model.FullTable.Rows.Count;
            }
        }

        public int FilteredRowsCount
        {
            get
            {
                // Counts BindedTable rows that are not retired and, while false alarms are
                // disabled in settings, not marked as false alarms. Example: 10 rows, 2 retired
                // and 3 other false alarms, with false alarms disabled, gives 5.
                var filter = $"({DataTableUtils.ReportHeaderRetired} <> 'true')";
                if (!SettingsManager.Instance.Settings.FalseAlarmsEnabled)
                {
                    filter += $" AND ({DataTableUtils.ReportHeaderFalseAlarm} <> 'true')";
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
                    // True when the bound table holds at least one row whose ErrorCode equals the
                    // renew marker resource. The marker is placed inside quotes in the filter.
                    return ((int)_model.BindedTable.Compute("Count(ErrorCode)", $"(ErrorCode = '{Resources.RenewMarker}')") > 0);
                }
            }
        }

        /// <summary>
        /// Null while no view has been generated.
        /// </summary>
        public string SortString => _model.View?.Sort;

        public string IDEVersion
        {
            get
            {
                // Column 1 of the first metadata row; an empty string when there is no metadata or
                // that cell is DBNull.
                return this.IsMetadataPresent && _model.MetaTable.Rows[0][1] != DBNull.Value ? (string)_model.MetaTable.Rows[0][1] : string.Empty;
            }
        }

        /// <summary>
        /// A code listed here sets the out flag of GetSortedNonRetiredMessages when a message with
        /// that code is dropped as unsuitable.
        /// </summary>
        private static readonly IEnumerable<string> SpecialDiagnosticWithoutPositions = new[] { "V5625" };
        public static bool IsSpecialDiagnosticWithoutPositions(string errorCode) => SpecialDiagnosticWithoutPositions.Contains(errorCode);

        private bool _retiredMessagesAreSeparated = true;

        /// <summary>
        /// Owns every table this class works on; it is disposed together with the controller.
        /// </summary>
        private readonly PlogModel _model;
        /// <summary>
        /// Gets the messages.
        /// </summary>
        /// <param name="excludeFalseAlarms">if set to <c>true</c> FullTable is to be returned without false alarms; otherwise, whole FullTable.</param>
        /// <returns>Table row items</returns>
        public List<ErrorInfo> GetMessages(bool excludeFalseAlarms = true)
        {
            // Converts the whole FullTable, ignoring its default view filter, under the table
            // lock.
            lock (_tableAppendLocker)
            {
                return DataTableUtils.TransformTableToList(_model.FullTable, excludeFalseAlarms);
            }
        }

        public List<ErrorInfo> GetBindedTableMessages(bool excludeFalseAlarms = true)
        {
            // An empty bound table returns a new empty list before the lock is taken.
            if (_model.BindedTable.Rows.Count == 0)
            {
                return new List<ErrorInfo>();
            }
            lock (_tableAppendLocker)
            {
                return DataTableUtils.TransformTableToList(_model.BindedTable, excludeFalseAlarms);
            }
        }

        public IList<ErrorInfo> GetSuppressedMessages()
        {
            // Reads SuppressedTable without the lock and always asks for false alarms to be
            // excluded.
            return DataTableUtils.TransformTableToList(_model.SuppressedTable, true);
        }

        /// <summary>
        /// The single lock shared by nearly every table operation. Monitor locks are reentrant, so
        /// methods holding it can call others that take it again.
        /// </summary>
        private object _tableAppendLocker = new object();
        /// <summary>
        /// Appends the messages to the FullTable, or to the SuppressedTable for retired messages when they are separated.
        /// </summary>
        /// <param name="messages">The messages.</param>
        /// <returns>True if any row was added to the FullTable.</returns>
        public bool AppendFullTable(Queue<ErrorInfo> messages, out ErrorInfo incorrectItem)
        {
            // Ends up true only when a row reached FullTable. A retired message routed to
            // SuppressedTable does not count.
            var ret = false;
            incorrectItem = null;

            lock (_tableAppendLocker)
            {
                // The queue is drained completely. An ArgumentException for one message does not
                // stop the rest, and incorrectItem keeps only the last failing message: if the 2nd
                // and 3rd of three throw, it holds the 3rd.
                while (messages.Count > 0)
                {
                    var msg = messages.Dequeue();
                    try
                    {
                        // The target is SuppressedTable only for a retired message while
                        // separation is on; every other message goes to FullTable.
                        if (DataTableUtils.AppendErrorInfoToDataTable(_retiredMessagesAreSeparated && msg.IsRetired ? _model.SuppressedTable : _model.FullTable, msg))
                        {
                            if (!msg.IsRetired || !_retiredMessagesAreSeparated)
                            {
                                ret = true;
                            }
                        }
                    }
                    catch (ArgumentException)
                    {
                        incorrectItem = msg;
                    }
                }
            }

            return ret;
        }
        #region BindedTable manipulation (for exclusive Host usage)

        /// <summary>
        /// Single-row appends to the bound table must run on the owning control's thread.
        /// </summary>
        public void AppendBindedTable(ErrorInfo message)
        {
            if (_bindingOwner.InvokeRequired)
            {
                // The marshalled call takes the else branch and calls SetViewStatus itself, so
                // returning here keeps the status from being computed twice.
                _bindingOwner.Invoke(new Action<ErrorInfo>(AppendBindedTable), message);
                return;
            }
            else
            {
                lock (_tableAppendLocker)
                {
                    DataTableUtils.AppendErrorInfoToDataTable(_model.BindedTable, message);
                }
            }
            // The status is re-evaluated after every single append, so a view that was Empty can
            // switch back to Standart.
            SetViewStatus();
        }

        #endregion // !BindedTable

        public void ClearDataTables()
        {
            lock (_tableAppendLocker)
            {
                // Clearing happens under the lock; the view status is then re-evaluated and the
                // callback is told about it.
                _model.ClearData();
            }
            this.SetViewStatus();
        }

        public void ClearMetadataTable()
        {
            // Clears metadata without taking the table lock; IsMetadataPresent becomes false
            // afterwards.
            _model.MetaTable.Clear();
        }
        /// <summary>
        /// Removes the retired messages for a given project.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <exception cref="ObmeRixException">The view is bound.</exception>
        public void RemoveRetiredMessagesForProject(string projectName)
        {
            // Rows are moved between tables below, which is refused while a bound view exists.
            if (_model.View != null)
            {
                throw new ObmeRixException(Resources.DataBindingStateIncorrect);
            }

            // Placeholders: {0} is the '%' separator, {1} the project column and {2} the escaped
            // name. The four LIKE terms match the name as the whole value, and the name followed
            // by, surrounded by, or preceded by the separator, with '*' on the open side.
            var reportParamsMask = "(({1} LIKE '{2}') OR ({1} LIKE '{2}{0}*') OR ({1} LIKE '*{0}{2}{0}*') OR ({1} LIKE '*{0}{2}'))";
            lock (_tableAppendLocker)
            {
                // First pass: matching rows still in FullTable simply lose their retired flag.
                // Select returns an array, so the rows can be changed while it is being walked.
                foreach (DataRow row in _model.FullTable.Select($"({DataTableUtils.ReportHeaderRetired} = 'true') AND " +
                    string.Format(reportParamsMask, '%', DataTableUtils.ReportHeaderProject, DataTableUtils.EscapeLikeExpression(projectName))))
                {
                    row[RetiredColumnIndex] = false;
                }

                // Second pass: every matching suppressed row is removed. When separation is on it
                // is first un-retired and imported into FullTable, unless a row with the same key
                // is already there. Otherwise it is just dropped.
                foreach (var suppressedRow in _model.SuppressedTable.Select(string.Format(reportParamsMask, '%',
                    DataTableUtils.ReportHeaderProject, DataTableUtils.EscapeLikeExpression(projectName))))
                {
                    if (_retiredMessagesAreSeparated)
                    {
                        suppressedRow[RetiredColumnIndex] = false;
                        if (!_model.FullTable.Rows.Contains(DataTableUtils.GetPrimaryKey(suppressedRow)))
                        {
                            _model.FullTable.ImportRow(suppressedRow);
                        }
                    }
                    _model.SuppressedTable.Rows.Remove(suppressedRow);
                }
            }
        }

        /// <summary>
        /// Moves the retired rows between two inner tables. If new mode is to separate messages on the main view,
        /// they are moved from FullTable to SuppressedTable; vice-versa when old mode is to be restored.
        /// </summary>
        /// <exception cref="ObmeRixException">The view is bound.</exception>
        public void MoveAllRetiredRows(bool useSuppressedTable, bool resetSuppressedMessages = false)
        {
            // Rows are moved between tables, which is refused while a bound view exists.
            if (_model.View != null)
            {
                throw new ObmeRixException(Resources.DataBindingStateIncorrect);
            }
            lock (_tableAppendLocker)
            {
                if (useSuppressedTable)
                {
                    // Each retired FullTable row is imported into SuppressedTable unless its key
                    // is already present, and is then removed from FullTable either way. Select
                    // returns an array, so removal during the loop is allowed.
                    foreach (DataRow row in _model.FullTable.Select($"({DataTableUtils.ReportHeaderRetired} = 'true')"))
                    {
                        if (!_model.SuppressedTable.Rows.Contains(DataTableUtils.GetPrimaryKey(row)))
                        {
                            _model.SuppressedTable.ImportRow(row);
                        }
                        _model.FullTable.Rows.Remove(row);
                    }

                }
                else
                {
                    // Suppressed rows are copied into FullTable when their key is missing there.
                    // They are not removed from SuppressedTable, so a later move back finds them
                    // already present.
                    foreach (DataRow row in _model.SuppressedTable.Rows)
                    {
                        if (!_model.FullTable.Rows.Contains(DataTableUtils.GetPrimaryKey(row)))
                        {
                            _model.FullTable.ImportRow(row);
                        }
                    }
                    // Clears the retired flag on every FullTable row, including rows that were
                    // retired before this call.
                    if (resetSuppressedMessages)
                    {
                        foreach (DataRow row in _model.FullTable.Rows)
                        {
                            row[RetiredColumnIndex] = false;
                        }
                    }
                }
            }
            // The mode is switched after the rows are moved, even when there were no rows to move.
            _retiredMessagesAreSeparated = useSuppressedTable;
        }

        public int CalculateMessageCount(string expression, string filter)
        {
            lock (_tableAppendLocker)
            {
                // The caller supplies both the aggregate and the filter. They run against
                // BindedTable, and the cast requires the aggregate to produce an int, for example
                // a Count.
                return (int)_model.BindedTable.Compute(expression, filter);
            }
        }

        /// <summary>
        /// If viewOnly, then all currently visible rows are considered to be sorted (for commands addressing only the current view)
        /// If not - all rows are sorted for commands like Save.
        /// </summary>
        /// <param name="hasSpecialDiagnosticWithoutPositions">hasSpecialDiagnosticWithoutPositions</param>
        /// <param name="visibleOnly">Return only the sorted rows for the current view,</param>
        /// <returns>List of items sorted by Project and possible presentation classes separated by flags.</returns>
        public IList<KeyValuePair<string, ErrorInfo>> GetSortedNonRetiredMessages(out bool hasSpecialDiagnosticWithoutPositions, bool visibleOnly = false)
        {
            // The flag is only set, never cleared, inside the loop. It reports whether any dropped
            // message had a code from SpecialDiagnosticWithoutPositions.
            hasSpecialDiagnosticWithoutPositions = false;
            var result = new List<KeyValuePair<string, ErrorInfo>>();
            GC.Collect();
            lock (_tableAppendLocker)
            {
                // With visibleOnly the source is a copy of the bound view, so its filter applies.
                // Otherwise it is the whole FullTable regardless of its default filter. Retired
                // rows are skipped in both cases and the rest are sorted by project.
                foreach (var row in (visibleOnly ? _model.View.ToTable() : _model.FullTable).Select($"({DataTableUtils.ReportHeaderRetired} <> 'true')", $"{DataTableUtils.ReportHeaderProject} ASC"))
                {
                    var message = DataTableUtils.ConvertDataRowtoErrorInfo(row);
                    // Messages that fail IsSuitableErrorInfo never reach the result; they only
                    // feed the special-diagnostic flag.
                    if (!message.IsSuitableErrorInfo())
                    {
                        if (!hasSpecialDiagnosticWithoutPositions && IsSpecialDiagnosticWithoutPositions(message.ErrorCode))
                        {
                            hasSpecialDiagnosticWithoutPositions = true;
                        }
                        continue;
                    }
                    // Each project name gets its own entry: a message for projects A and B yields
                    // two pairs with the same ErrorInfo. A message with no project gets the
                    // NoProjectNameID key.
                    if (message.ProjectNames.Count == 1)
                    {
                        result.Add(new KeyValuePair<string, ErrorInfo>(message.ProjectNames[0], message));
                    }
                    else if (message.ProjectNames.Count > 1)
                    {
                        foreach (var item in message.ProjectNames)
                        {
                            result.Add(new KeyValuePair<string, ErrorInfo>(item, message));
                        }
                    }
                    else
                    {
                        result.Add(new KeyValuePair<string, ErrorInfo>(Resources.NoProjectNameID, message));
                    }
                }
            }
            // A message listed under several projects has to be placed under each of them, so the
            // list is sorted again by key. List.Sort is not stable, so the order within one key is
            // not guaranteed to follow the earlier project sort.
            result.Sort((x, y) => (x.Key.CompareTo(y.Key)));
            GC.Collect();
            return result;
        }
        #region BindedTable interface

        /// <summary>
        /// Sets the filter to the BindedView.
        /// </summary>
        /// <param name="filterExpression">The filter expression.</param>
        /// <returns>True if the filter was applied.</returns>
        public bool SetBindedTableFilter(string filterExpression)
        {
            // Without a generated view there is nothing to filter; false is returned and the
            // status is left alone.
            if (_model.View == null)
            {
                return false;
            }
            lock (_tableAppendLocker)
            {
                try
                {
                    // The RowFilter setter parses the expression. A malformed expression throws,
                    // which is reported to the user and returns false without changing the view
                    // status.
                    _model.View.RowFilter = filterExpression;
                }
                catch (Exception ex)
                {
                    Utility.ErrorMessage(string.Format("We were unable to apply the filter due to an internal error:\n\n {0}", ex));
                    return false;
                }
            }
            // A new filter can empty or refill the view, so the status and bound view are
            // re-evaluated.
            this.SetViewStatus();
            return true;
        }

        public string GetCurrentFilter()
        {
            // An empty string stands for both no view and no filter.
            return _model.View?.RowFilter ?? string.Empty;
        }

        private void SetViewStatus()
        {
            // Priority is Custom, then Empty, then Standart. Empty needs an existing view with
            // zero visible rows while BindedTable has rows, that is, a filter hiding everything;
            // ViewOnEmpty is then bound instead. With no view at all, Count is null, the Empty
            // test fails, and Standart is reported with a null view.
            if (_model.CustomView != null)
            {
                this._viewStatus = ViewStatus.Custom;
                this._viewBindingCallback?.Invoke(_model.CustomView, false, false);
            }
            else if (_model.View?.Count == 0 && _model.BindedTable?.Rows?.Count != 0)
            {
                this._viewStatus = ViewStatus.Empty;
                this._viewBindingCallback?.Invoke(_model.ViewOnEmpty, true, false);
            }
            else
            {
                this._viewStatus = ViewStatus.Standart;
                this._viewBindingCallback?.Invoke(_model.View, true, true);
            }
        }

        /// <summary>
        /// Lets the host force a fresh status evaluation and callback after changes made outside
        /// this class.
        /// </summary>
        public void UpdateViewStatus() => this.SetViewStatus();

        // Template output, is tying to the CustomView
        public void ShowOnlyOneMessage(string message)
        {
            // The custom table feeds a bound view, so it is filled on the owning control's thread.
            if (_bindingOwner.InvokeRequired)
            {
                _bindingOwner.Invoke(new Action<string>(this.ShowOnlyOneMessage), message);
                return;
            }
            // Filling the custom table makes SetViewStatus choose the Custom branch.
            _model.FillCustomTable(message);
            this.SetViewStatus();
        }

        public void ClearCustomTable()
        {
            // The view status is not re-evaluated here; UpdateViewStatus does that.
            _model.ClearCustomTable();
        }

        /// <summary>
        /// Seta the new state as a fullTable default filter
        /// </summary>
        /// <param name="filterExpression">Filter</param>
        /// <exception cref="ObmeRixException">The view is bound.</exception>
        public void SetFullTableFilter(string filterExpression)
        {
            // FullTable's default view decides which rows UpdateBindedTable copies, so it may only
            // change while no bound view exists.
            if (_model.View != null)
            {
                throw new ObmeRixException(Resources.DataBindingStateIncorrect);
            }
            lock (_tableAppendLocker)
            {
                _model.FullTable.DefaultView.RowFilter = filterExpression;
            }
        }

        /// <summary>
        /// Rows are collected under the lock from FullTable's default view, so only rows passing
        /// its filter that BindedTable lacks by key are taken. Rows already bound are not
        /// refreshed, and rows the filter later excludes are not removed.
        /// </summary>
        public void UpdateBindedTable()
        {
            var importList = new List<DataRow>();
            lock (_tableAppendLocker)
            {
                foreach (DataRowView v in _model.FullTable.DefaultView)
                {
                    if (!_model.BindedTable.Rows.Contains(DataTableUtils.GetPrimaryKey(v.Row)))
                    {
                        importList.Add(v.Row);
                    }
                }
            }
            // The import is marshalled to the owning control's thread and checks keys again,
            // because rows may be added between the two steps.
            this.ImportToBindedTable(importList);
            GC.Collect(); //force collection since some of the references may not be released immediatelly
        }

        public DataView GenerateBindedTable(string sortString)
        {
            lock (_tableAppendLocker)
            {
                // The model builds the bound view with the given sort. Later filter, status and
                // lookup calls all work on that view.
                return _model.GenerateBindedTable(sortString);
            }
        }

        public void ResetTableBinding()
        {
            // Dropping the view is what allows the restructuring methods to run again without
            // throwing.
            _model.ResetView();
        }

        /// <summary>
        /// Finds the row in the current binding
        /// </summary>
        /// <remarks>
        /// The owning view should be locked for updates.
        /// </remarks>
        /// <param name="orderIndex">Index of the DefaultOrder.</param>
        /// <returns>The DataRowView</returns>
        public DataRowView FindInView(int orderIndex)
        {
            // FindRows searches by the view's sort key, so the sort is switched to the order
            // column for the lookup and restored afterwards. orderIndex 42 is matched as the
            // string "42".
            var oldSort = _model.View.Sort;
            _model.View.Sort = DataTableUtils.FullTableOrderColumn;
            DataRowView[] foundRows;
            lock (_tableAppendLocker)
            {
                foundRows = _model.View.FindRows(orderIndex.ToString());
            }
            _model.View.Sort = oldSort;
            // Null when no row matches; the first row when several do.
            return foundRows.Length == 0 ? null : foundRows[0];
        }

        /// <summary>
        /// Synchronizes the fields changes.
        /// </summary>
        /// <param name="bindedRowToUpdate">The binded row to update.</param>
        /// <param name="columnIndex">Index of the column.</param>
        /// <param name="newValue">The new value.</param>
        public void ModifyUnderlyingFullTable(DataRow bindedRowToUpdate, int columnIndex, object newValue)
        {
            // The bound row is changed before the lookup, so that change stays in place if either
            // exception below is thrown. FindRowInFullTable throws when no FullTable row has the
            // key.
            bindedRowToUpdate[columnIndex] = newValue;
            lock (_tableAppendLocker)
            {
                var fullTableRowToUpdate = FindRowInFullTable(bindedRowToUpdate);
                // Getting back the very same object means the row passed in is itself a FullTable
                // row, not a bound copy, and it is rejected.
                if (fullTableRowToUpdate == bindedRowToUpdate)
                {
                    throw new ObmeRixException(Resources.FullTableBindedRowMistmatch);
                }
                fullTableRowToUpdate[columnIndex] = newValue;
            }
        }

        /// <summary>
        /// Unlike the public overload, a missing row is reported by returning false rather than by
        /// throwing.
        /// </summary>
        private bool ModifyUnderlyingFullTable(ErrorInfo ei, int columnIndex, object newValue)
        {
            var row = FindRowInFullTable(ei);
            if (row != null)
            {
                row[columnIndex] = newValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// For each message not skipped by the callback, the retired flag is written to its
        /// FullTable row. All later steps, including updating the ErrorInfo itself, happen only
        /// when that row is found, so a message held only in SuppressedTable is left unchanged.
        /// </summary>
        public void ModifySuppressedMessages(IEnumerable<ErrorInfo> rowsToMark, bool retireValue, Func<IEnumerable<string>, bool> skipForProjectsCallback = null)
        {
            lock (_tableAppendLocker)
            {
                foreach (var msg in rowsToMark)
                {
                    if (skipForProjectsCallback != null && skipForProjectsCallback(msg.ProjectNames))
                    {
                        continue;
                    }
                    if (ModifyUnderlyingFullTable(msg, RetiredColumnIndex, retireValue))
                    {
                        msg.IsRetired = retireValue;
                        if (retireValue)
                        {
                            // Transient messages keep their retired flag but stay in FullTable
                            // even when separation is on.
                            if (this.RetiredMessagesAreSeparated && msg.AnalyzerType != AnalyzerType.Transient)
                            {
                                MoveRetiredRowToSuppressedTable(msg);
                            }
                        }
                        else
                        {
                            // Un-retiring removes the message's row from SuppressedTable; the
                            // FullTable row found above keeps it in the report.
                            RemoveFromSuppressedTable(msg);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether the row is present in the FullTable.
        /// </summary>
        /// <param name="bindedRow">The binded row.</param>
        /// <returns>True if the FullTable holds a row with the same primary key.</returns>
        public bool RowIsPresentInTable(DataRow bindedRow)
        {
            // Matches by primary key only, so a row with equal keys but different field values
            // still counts as present.
            DataRow fullTableRow = null;
            lock (_tableAppendLocker)
            {
                fullTableRow = _model.FullTable.Rows.Find(DataTableUtils.GetPrimaryKey(bindedRow));
            }
            return fullTableRow != null;
        }

        /// <summary>
        /// Extracts the data rows for olv.
        /// </summary>
        /// <returns>Table of rows to present.</returns>
        public List<DataRow> GetAllRowsFromBindedTable()
        {
            // Walks BindedTable without the lock and returns references to its rows, not copies.
            var result = new List<DataRow>();
            foreach (var row in _model.BindedTable.Rows)
            {
                if (row is DataRow dataRow)
                {
                    result.Add(dataRow);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the filtered and sorted rows.
        /// </summary>
        /// <param name="matchCase"> Should be <c>false</c> when
        ///                          FilterExpression looks like this: Column1 LIKE '*XXX*'  </param>
        /// <param name="FilterExpression"> StringFilter </param>
        /// <returns> Result table. </returns>
        public List<DataRowView> GetFilteredAndSortedRows(bool matchCase, string FilterExpression)
        {
            // Null comes back for both a missing view and an empty one, so callers cannot use the
            // result to tell these two cases apart. The view's filter and, with matchCase, the
            // table's CaseSensitive are changed briefly and set back. None of this takes the table
            // lock.
            var dataView = _model.View;
            if (dataView == null)
                return null;
            if (dataView.Count == 0)
            {
                return null;
            }
            var oldCaseSensitive = dataView.Table.CaseSensitive;
            if (matchCase)
            {
                dataView.Table.CaseSensitive = true;
            }
            var oldRowFilter = dataView.RowFilter;
            // The extra filter is joined to the current one, if any, with AND and removed again once the
            // rows have been copied.
            dataView.RowFilter = string.IsNullOrEmpty(oldRowFilter) ? "(" + FilterExpression + ")" : oldRowFilter + " AND (" + FilterExpression + ")";
            var rows = new List<DataRowView>();
            foreach (DataRowView rowView in dataView)
            {
                rows.Add(rowView);
            }
            dataView.RowFilter = oldRowFilter;
            if (matchCase)
            {
                dataView.Table.CaseSensitive = oldCaseSensitive;
            }
            return rows;
        }

        #endregion // ! BindedTable

        #region Serialize

        /// <summary>
        /// Saves the current file .plog to the given path.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <exception cref="ObmeRixException">
        /// The write mode is not specified.
        /// </exception>
        public void WritePlog(string fileName, WriteMode type, string projectGroupPath, string IDEString, bool savingJson = false)
        {
            // Metadata is refreshed or created, then a temporary DataSet gathers the metadata and
            // report tables and is written as JSON or as XML with schema. The finally block
            // detaches the tables and puts back any retired state changed for the save.
            lock (_tableAppendLocker)
            {
                if (this.IsMetadataPresent)
                {
                    // Existing metadata gets the IDE string, the current PlogVersion and a UTC
                    // modification time. IDEString is used only in this branch.
                    this.ModifyMetadataTable(DataTableUtils.ReportHeaderSolutionVersion, IDEString);
                    this.ModifyMetadataTable(DataTableUtils.ReportHeaderPlogVersion, PlogVersion);
                    this.ModifyMetadataTable(DataTableUtils.ReportHeaderModificationDate, DateTime.UtcNow);
                }
                else
                {
                    // With no metadata yet, a row is created from projectGroupPath and the IDE
                    // version reported by the plugin instance.
                    this.FillMetadataTable(projectGroupPath, ProcessingEngine.PluginInstance.GetIDEVersion());
                }

                var needResetFilter = false;
                var oldFilter = _model.FullTable.DefaultView.RowFilter;
                var tw = new DataSet();
                // MetaTable goes in first, so the report table is Tables[1], which the JSON path
                // relies on.
                tw.Tables.Add(_model.MetaTable);
                DataRow[] retiredRows = null;
                var wasSeparated = _retiredMessagesAreSeparated;
                switch (type)
                {
                    // The model's own FullTable is added, not a copy. The DataSet writes all of
                    // its rows whatever the default filter, and while separation is on retired
                    // rows are not among them.
                    case WriteMode.Full:
                        tw.Tables.Add(_model.FullTable);
                        needResetFilter = true;
                        break;
                    case WriteMode.Filtered:
                        // Copies the bound view with its filter and sort, so this mode requires a
                        // generated view.
                        tw.Tables.Add(_model.View.ToTable());
                        break;
                    // Retired rows are merged back into FullTable and saved with their flag
                    // cleared. While separation is on, the merge goes through MoveAllRetiredRows,
                    // which throws if a bound view exists.
                    case WriteMode.FullWithRetired:
                        if (_retiredMessagesAreSeparated)
                        {
                            MoveAllRetiredRows(false, false);
                        }
                        retiredRows = _model.FullTable.Select($"({DataTableUtils.ReportHeaderRetired} = 'true')");
                        foreach (DataRow item in retiredRows)
                        {
                            if (item != null)
                            {
                                item[RetiredColumnIndex] = false;
                            }
                        }
                        tw.Tables.Add(_model.FullTable);
                        needResetFilter = true;
                        break;
                    default:
                        // Unknown modes throw before anything is written, but after the metadata
                        // has already been updated.
                        throw new ObmeRixException(Resources.WriteModeNotSpecified);
                }

                try
                {
                if(savingJson)
                {
                    // Only the report table goes into the JSON document. The messages are wrapped
                    // in JsonEvbenorReport and written indented through
                    // SastPropertyExcludeResolver.
                    var messages = DataTableUtils.TransformTableToList(tw.Tables[1]);
                    var evbenorReport = new JsonEvbenorReport();
                    evbenorReport.AddRange(messages);

                    var serializer = new JsonSerializer();
                    serializer.Formatting = Newtonsoft.Json.Formatting.Indented;
                    serializer.ContractResolver = new SastPropertyExcludeResolver();
                    using (var sw = new StreamWriter(fileName))
                    {
                        serializer.Serialize(sw, evbenorReport);
                    }
                }
                else
                {
                    // The schema is embedded in the file. ReadPlog treats a file read without a
                    // schema as incorrect.
                    tw.WriteXml(fileName, XmlWriteMode.WriteSchema);
                }
                }
                finally
                {
                // Detaching the tables lets the model's tables be placed into another DataSet
                // later, as ReadPlog and later saves do.
                tw.Tables.Clear();
                //ready the fullTable back
                if (needResetFilter)
                {
                    // Only the modes that added FullTable itself put back the default view filter
                    // captured at the start and turn AllowNew off.
                    _model.FullTable.DefaultView.RowFilter = oldFilter;
                    _model.FullTable.DefaultView.AllowNew = false;
                }

                if (type == WriteMode.FullWithRetired)
                {
                    // Rows flagged retired before the save get their flag back.
                    foreach (DataRow item in retiredRows)
                    {
                        if (item != null)
                        {
                            item[RetiredColumnIndex] = true;
                        }
                    }
                    if (wasSeparated)
                    {
                        // The earlier merge left SuppressedTable holding the same rows by key, so
                        // this move only takes the retired rows out of FullTable again.
                        MoveAllRetiredRows(true, false);
                    }
                }
                }
            }
        }

        /// <summary>
        /// Reads the PLOG from the given path.
        /// </summary>
        /// <param name="filename">Name of the file.</param>
        /// <param name="errorMessage">ErrorMessage</param>
        /// <returns>Error code indicating the status of the operation</returns>
        /// <exception cref="ObmeRixException">The view is bound.</exception>
        public bool ReadPlog(string filename, out string errorMessage, out string projectGroupPath, out string fullTableFilter)
        {
            // Rows are added to the existing tables; nothing is cleared first. Unsupported or
            // malformed files return false with a message, a duplicate-key constraint clears the
            // data and rethrows, and a bound view throws at once.
            errorMessage = string.Empty;
            fullTableFilter = string.Empty;

            if (_model.View != null)
            {
                throw new ObmeRixException(Resources.DataBindingStateIncorrect);
            }

            lock (_tableAppendLocker)
            {
                projectGroupPath = string.Empty;
                var oldFilter = _model.FullTable.DefaultView.RowFilter;
                // Only a .json extension, in any case, selects the JSON path; every other file is
                // read as XML.
                var isJson = Path.GetExtension(filename)?.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ?? false;
                var tr = new DataSet();
                int version = 0;

                try
                {
                    // The model's tables are attached to the temporary DataSet, so ReadXml fills
                    // them directly.
                    tr.Tables.Add(_model.MetaTable);
                    tr.Tables.Add(_model.FullTable);

                    if(isJson)
                    {
                        // A missing or unparseable "version" counts as 1. Surrounding quotes are
                        // trimmed, so "2" and 2 both give 2, while "x" gives 1.
                        int jsonVersion = 1;

                        using(var streamReader = new StreamReader(filename))
                        {
                            var jsonReader = new JsonTextReader(streamReader);
                            var report = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.Linq.JObject.ReadFrom(jsonReader);
                            
                            if(report.ContainsKey("version"))
                                if(!Int32.TryParse(report.GetValue("version").ToString().Trim(new char[] { '\"' }), out jsonVersion))
                                    jsonVersion = 1;
                        }

                        // Only an upper bound is checked; JSON reports of any lower version are
                        // accepted.
                        if (jsonVersion > PlogVersionJson)
                        {
                            errorMessage = string.Format(Resources.UnsupportedLog, jsonVersion, PlogVersionJson);
                            return false;
                        }

                        bool successfullyParsed = true;
                        var errorFromJson = string.Empty;

                        var jsonSettings = new JsonSerializerSettings();
                        // Each deserialization error is marked handled, so reading goes on, but
                        // the failure and the last message are kept. They are rethrown below as
                        // JsonReaderException to share its catch branch.
                        jsonSettings.Error = (sender, args) => {
                            successfullyParsed = false;
                            errorFromJson = args.ErrorContext.Error.Message;
                            args.ErrorContext.Handled = true;
                        };

                        JsonEvbenorReport evbenorReport;
                        using (var sr = new StreamReader(filename))
                        {
                            var serializer = JsonSerializer.CreateDefault(jsonSettings);
                            evbenorReport = (JsonEvbenorReport)serializer.Deserialize(sr, typeof(JsonEvbenorReport));
                        }

                        if(!successfullyParsed)
                        {
                            throw new JsonReaderException(errorFromJson);
                        }

                        // Each warning is converted to an ErrorInfo and appended to FullTable; the
                        // append result is not checked.
                        foreach(var warning in evbenorReport.Warnings)
                        {
                            var errInfo = JsonEvbenorReport.Warning.WarningToErrorInfo(warning);
                            DataTableUtils.AppendErrorInfoToDataTable(_model.FullTable, errInfo);
                        }
                    }
                    else
                    {
                        // The version is read from the child of the first Solution_Path element
                        // whose name matches the plog-version header, ignoring case. Disabling the
                        // resolver keeps Load from fetching external resources.
                        var doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(filename);
                        var xmlNodeList = doc.GetElementsByTagName("Solution_Path");
                        if (xmlNodeList.Count > 0)
                        {
                            foreach (XmlNode item in xmlNodeList[0].ChildNodes)
                            {
                                if (item.Name.Equals(DataTableUtils.ReportHeaderPlogVersion, StringComparison.OrdinalIgnoreCase))
                                {
                                    // A failed parse leaves version at 0, which is reported the
                                    // same way as a missing version.
                                    Int32.TryParse(item.InnerText, out version);
                                    break;
                                }
                            }
                        }

                        if (version == 0)
                        {
                            errorMessage = Resources.ObsoleteLog;
                            return false;
                        }

                        if (version > PlogVersion)
                        {
                            errorMessage = string.Format(Resources.UnsupportedLog, version, PlogVersion);
                            return false;
                        }

                        System.Data.XmlReadMode readResult;
                        // DTDs are refused. IgnoreSchema as the result means the file had no
                        // inline schema, which is treated as an incorrect report.
                        using (var xmlReader = new XmlTextReader(filename) { DtdProcessing = DtdProcessing.Prohibit })
                        {
                            readResult = tr.ReadXml(xmlReader);
                        }
                        if (readResult == System.Data.XmlReadMode.IgnoreSchema)
                        {
                            errorMessage = Resources.IncorrectLog;
                            return false;
                        }
                    }
                }
                catch (JsonReaderException ex)
                {
                    // Malformed JSON, including errors collected by the settings handler, ends
                    // here with false.
                    errorMessage = Resources.IncorrectLog + ": " + ex.Message;
                    return false;
                }
                catch (XmlException ex)
                {
                    // Malformed XML ends here with false.
                    errorMessage = Resources.IncorrectLog + ": " + ex.Message;
                    return false;
                }
                catch (ConstraintException)
                {
                    // Data that breaks a table constraint, such as a duplicate key, makes the
                    // model's data be cleared before the exception propagates.
                    _model.ClearData();
                    throw;
                }
                finally
                {
                    // This runs on every exit, including the early returns. Those returns skip the
                    // filter restore and the retired-row move below.
                    tr.Tables.Clear(); //remove references
                }

                // Puts back FullTable's default view filter as it was before loading.
                _model.FullTable.DefaultView.RowFilter = oldFilter;
                _model.FullTable.DefaultView.AllowNew = false;

                // Applies the current separation mode to what was just read. While separation is
                // on, loaded retired rows move to SuppressedTable; otherwise suppressed rows are
                // copied into FullTable.
                this.MoveAllRetiredRows(_retiredMessagesAreSeparated, false);

                if (!isJson)
                {
                    // Only XML reports older than PlogVersion are upgraded. JSON loads leave
                    // projectGroupPath empty and errorMessage as string.Empty, while XML loads set
                    // errorMessage to null.
                    if (version < PlogVersion)
                    {
                        DataTableUtils.UpgradePlog(_model.FullTable, _model.MetaTable, filename);
                    }
                    errorMessage = null;
                    if (this.IsMetadataPresent)
                    {
                        // SolutionPath is read from the first metadata row; a non-string value
                        // becomes an empty string.
                        projectGroupPath = _model.MetaTable.Rows[0]["SolutionPath"] as string ?? string.Empty;
                    }
                }

                // Hands back the filter that was active before loading, which is also the one just
                // put back.
                fullTableFilter = oldFilter;
                return true;
            }
        }

        public void FillMetadataTable(string SolPath, string Ver)
        {
            _model.FillMetadataTable(SolPath, Ver);
        }
        #endregion  // !plog

        /// <summary>Remove specific message from table.</summary>
        /// <param name="suppressedMessage">Message to remove</param>
        private void RemoveFromSuppressedTable(ErrorInfo suppressedMessage)
        {
            // Removal is matched against the given ErrorInfo, which is passed by reference.
            Common.RemoveRowFromTableByErrorInfo(_model.SuppressedTable, ref suppressedMessage);
        }

        /// <summary>
        /// Throws rather than returning null when no FullTable row has the bound row's key.
        /// </summary>
        private DataRow FindRowInFullTable(DataRow bindedRow)
        {
            var dr = _model.FullTable.Rows.Find(DataTableUtils.GetPrimaryKey(bindedRow));
            if(dr == null)
            {
                throw new ObmeRixException(Resources.DataSourceOutOfSync);
            }
            return dr;
        }

        /// <summary>
        /// Returns null when no row has the key; callers check for it.
        /// </summary>
        private DataRow FindRowInFullTable(ErrorInfo ei)
        {
            return _model.FullTable.Rows.Find(DataTableUtils.GetPrimaryKey(ei));
        }

        /// <summary>
        /// Only row 0 is written. With no metadata row it returns false and changes nothing.
        /// </summary>
        private bool ModifyMetadataTable(string columnName, object value)
        {
            if (_model.MetaTable.Rows.Count > 0)
            {
                _model.MetaTable.Rows[0][columnName] = value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves the retired row to suppressed table.
        /// </summary>
        /// <param name="ei">The ei.</param>
        /// <exception cref="ObmeRixException">RetiredMessagesAreSeparated are false</exception>
        private void MoveRetiredRowToSuppressedTable(ErrorInfo ei)
        {
            // Moving only makes sense while separation is on; otherwise this throws.
            if (!this.RetiredMessagesAreSeparated)
            {
                throw new ObmeRixException(Resources.SuppressedRowsAreNotSeparated);
            }
            var drToMove = FindRowInFullTable(ei);
            if (drToMove == null)
            {
                return;
            }
            // The flag is taken from the stored row rather than the caller's ErrorInfo, so a row
            // that is not retired in the table stays where it is.
            var theRealErrorInfo = DataTableUtils.ConvertDataRowtoErrorInfo(drToMove);
            if (!theRealErrorInfo.IsRetired)
            {
                return;
            }
            // if user has manually changed suppress status for a possibly retired message
            var keys = DataTableUtils.GetPrimaryKey(theRealErrorInfo);
            if (_model.FullTable.Rows.Contains(keys))
            {
                // The row is rebuilt in SuppressedTable from the ErrorInfo converted from the
                // FullTable row, not imported as a DataRow.
                _model.FullTable.Rows.Remove(drToMove);
                DataTableUtils.AppendErrorInfoToDataTable(_model.SuppressedTable, theRealErrorInfo);
            }
        }

        /// <summary>
        /// Imports rows into the binded table.
        /// </summary>
        /// <param name="rowsToImport">The rows to import.</param>
        private void ImportToBindedTable(IEnumerable<DataRow> rowsToImport)
        {
            // BindedTable backs the bound view, so rows are imported on the owning control's
            // thread. The invoked call does the import and status update itself.
            if (_bindingOwner.InvokeRequired)
            {
                _bindingOwner.Invoke(new Action<IEnumerable<DataRow>>(ImportToBindedTable), rowsToImport);
                return;
            }
            lock (_tableAppendLocker)
            {
                foreach (var item in rowsToImport)
                {
                    // Keys are checked again here because the rows were gathered under an earlier,
                    // separate lock.
                    if (!_model.BindedTable.Rows.Contains(DataTableUtils.GetPrimaryKey(item)))
                    {
                        _model.BindedTable.ImportRow(item);
                    }
                }
            }
            // Newly imported rows can turn an Empty view back into Standart.
            this.SetViewStatus();
        }

        /// <summary>
        /// The control whose thread owns the bound data; InvokeRequired decides when to marshal.
        /// </summary>
        private readonly Control _bindingOwner;
        /// <summary>
        /// Receives the DataView chosen by SetViewStatus together with its two flags. It may be
        /// null, and then no notification is sent.
        /// </summary>
        private Action<DataView, bool, bool> _viewBindingCallback;

        /// <summary>
        /// The model and its tables are created here; nothing is bound until GenerateBindedTable is
        /// called.
        /// </summary>
        public PlogController(Control bindingOwner, Action<DataView, bool, bool> viewBindingCallback)
        {
            _model = new PlogModel();
            _bindingOwner = bindingOwner;
            _viewBindingCallback = viewBindingCallback;
        }

        private readonly object _disposeLocker = new object();
        private bool disposed = false;
        /// <summary>
        /// Dispose this PlogControler.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose managed and unmanaged resources.
        /// </summary>
        /// <param name="disposing">Clear unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            // The flag is checked and set under its own lock, so repeated or concurrent calls
            // dispose the model only once.
            lock (_disposeLocker)
            {
                if (disposed)
                {
                    return;
                }
                _model.Dispose();

                disposed = true;
            }
        }
    }
}
