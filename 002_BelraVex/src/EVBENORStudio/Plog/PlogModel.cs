/*
 * Holds the message tables behind a results list: a full table of messages, a sorted copy bound to
 * the view, a table for suppressed messages, a one-row metadata table, and a placeholder view for
 * when filtering leaves nothing. The constructor builds the schema once through DataTableUtils and
 * clones it, so every message table shares the same columns. GenerateBindedTable copies the rows
 * the full table's default view exposes into a fresh bound table and sorts it, and FillCustomTable
 * builds a one-message view from that table's schema. Dispose releases the tables under a lock and
 * runs at most once.
 */
using System;
using System.Data;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Plog
{
    public class PlogModel : IDisposable
    {
        private readonly object _locker = new object();
        private readonly DataTable _fullTable;
        private readonly DataTable _solutionPathTable;
        private readonly DataTable _suppressedMessagesTable;

        private DataTable _bindedTable;
        private DataView View_Main;
        private readonly DataView View_OnEmpty;
        private DataView View_Custom;

        private bool disposed = false;

        public PlogModel()
        {
            _fullTable = new DataTable();
            _solutionPathTable = new DataTable();
            // The full table's default view goes in with both tables, so the helper can set it up
            // too; the clones below come after this call so they get the finished columns.
            DataTableUtils.CreateEVBENORDataTable(_fullTable, _solutionPathTable, _fullTable.DefaultView);

            // Clone copies structure but no rows, so both tables start empty.
            _suppressedMessagesTable = _fullTable.Clone();
            _bindedTable = _fullTable.Clone();
            // Backs only View_OnEmpty and holds one fixed placeholder row that nothing later
            // replaces.
            var filteredTable = _fullTable.Clone();

            View_Main = _bindedTable.DefaultView;
            View_Main.AllowNew = false;

            var errorInfo = new ErrorInfo(Resources.FilteredEmptyTableMessage, string.Empty, string.Empty, null)
            {
                LineNumber = 0,
                AnalyzerType = AnalyzerType.Transient,
                ErrorCode = Resources.ErrorCodeFilteredMessages
            };
            DataTableUtils.AppendErrorInfoToDataTable(filteredTable, errorInfo);
            View_OnEmpty = filteredTable.DefaultView;
            View_OnEmpty.AllowNew = false;
        }

        public DataTable FullTable { get { return _fullTable; } }

        public DataTable BindedTable { get { return _bindedTable; } }

        public DataTable SuppressedTable { get { return _suppressedMessagesTable; } }

        public DataTable MetaTable { get { return _solutionPathTable; } }

        public DataView View { get { return View_Main; } }

        public DataView ViewOnEmpty { get { return View_OnEmpty; } }

        public DataView CustomView { get { return View_Custom; } }

        public void ClearData()
        {
            // Skips the three Clear calls when every message table is already empty; the metadata
            // table is left as it is.
            if (_fullTable.Rows.Count == 0 && _bindedTable.Rows.Count == 0 && _suppressedMessagesTable.Rows.Count == 0)
                return;
            _fullTable.Rows.Clear();
            _bindedTable.Rows.Clear();
            _suppressedMessagesTable.Rows.Clear();
        }

        public DataView GenerateBindedTable(string sortString)
        {
            // The old table is emptied before its reference is replaced, so anyone still holding
            // the earlier BindedTable or View sees no rows.
            _bindedTable.Clear();
            // ToTable copies only the rows, in the order, that the full table's default view
            // currently exposes, so any filter set on that view decides what gets bound.
            _bindedTable = _fullTable.DefaultView.ToTable();
            DataTableUtils.SetPrimaryKey(_bindedTable);
            View_Main = (DataView)_bindedTable.DefaultView;
            View_Main.RowStateFilter = DataViewRowState.CurrentRows;
            View_Main.AllowNew = false;
            // Uses DataView.Sort syntax, for example column names with ASC or DESC separated by
            // commas; an empty string leaves rows in copy order.
            View_Main.Sort = sortString;
            return View_Main;
        }

        public void ResetView()
        {
            // View returns null after this until GenerateBindedTable runs again.
            View_Main = null;
        }

        public void FillCustomTable(string message)
        {
            // Cloned from the current bound table so the custom view has the main list's columns
            // while holding just this one message.
            var filteredTable = _bindedTable.Clone();
            View_Custom = filteredTable.DefaultView;
            View_Custom.AllowNew = false;

            var errorInfo = new ErrorInfo()
            {
                ErrorCode = string.Empty,
                Message = message,
                AnalyzerType = AnalyzerType.Transient,
                Level = 1,
                ProjectNames = new System.Collections.Generic.List<string>(),
                FileName = string.Empty
            };
            DataTableUtils.AppendErrorInfoToDataTable(filteredTable, errorInfo);
        }

        public void ClearCustomTable()
        {
            View_Custom = null;
        }

        public void FillMetadataTable(string solutionPath, string version)
        {
            // Clearing first keeps the metadata table at exactly one row however often this is
            // called.
            _solutionPathTable.Rows.Clear();
            var row = _solutionPathTable.NewRow();
            // The path is made relative to its own directory; a null or blank path gets an empty
            // base instead of going through GetDirectoryName.
            solutionPath = SettingsManager.Instance.Settings
                .TransformPathToRelative(solutionPath, string.IsNullOrWhiteSpace(solutionPath) ? 
                    string.Empty : System.IO.Path.GetDirectoryName(solutionPath));
            row["SolutionPath"] = solutionPath;
            row["SolutionVersion"] = version;
            row["PlogVersion"] = 7u;
            // Stored in UTC, not local time.
            row["ModificationDate"] = DateTime.UtcNow;
            _solutionPathTable.Rows.Add(row);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The lock and the disposed flag make repeated or concurrent Dispose calls release the
            // tables only once.
            lock (_locker)
            {
                if (disposed)
                    return;

                // View_Main is null after ResetView, hence the check.
                if (View_Main != null)
                    View_Main.Dispose();
                if (View_OnEmpty != null)
                    View_OnEmpty.Dispose();

                _fullTable.Dispose();
                _bindedTable.Dispose();
                _suppressedMessagesTable.Dispose();
                _solutionPathTable.Dispose();
                disposed = true;
            }
        }

        #endregion
        

    }
}
