/*
 * Keeps the analyzer message data as a set of DataTables that share one schema: the full message
 * table, a suppressed-message table, a one-row metadata table, a bound copy for display, and two
 * one-row views for the filtered-empty message and a custom message. The constructor defines the
 * columns of the full and metadata tables, and every other table is a Clone of the full table, so
 * it gets the same columns and no rows. GenerateBindedTable snapshots what the full table's
 * DefaultView currently shows into a fresh bound table and builds the main view on it. ResetView
 * and ClearCustomTable drop views, ClearData empties rows, and Dispose releases the tables once.
 */
using System;
using System.Data;

namespace BelraVex.ObmeRix.Plog
{
    public class PlogModel : IDisposable
    {
        /// <summary>
        /// Guards Dispose so that two threads calling it at once release the tables only once.
        /// </summary>
        private readonly object _locker = new object();
        private readonly DataTable _fullTable;
        private readonly DataTable _suppressedMessagesTable;
        private readonly DataTable _solutionPathTable;
        /// <summary>
        /// Not readonly because GenerateBindedTable swaps in a fresh table; a caller holding the
        /// old BindedTable reference is left with an emptied table.
        /// </summary>
        private DataTable _bindedTable;
        private DataView View_Main;
        /// <summary>
        /// One-row view built in the constructor that holds the filtered-empty message; it never
        /// changes after construction.
        /// </summary>
        private readonly DataView View_OnEmpty;
        private DataView View_Custom;
        private bool disposed;

        public PlogModel()
        {
            _fullTable = new DataTable();
            _solutionPathTable = new DataTable();
            // Defines the columns of the message table and the metadata table; the later Clone
            // calls copy this message schema without rows.
            CommonTypes.DataTableUtils.CreateEVBENORDataTable(_fullTable, _solutionPathTable, _fullTable.DefaultView);

            _suppressedMessagesTable = _fullTable.Clone();

            _bindedTable = _fullTable.Clone();
            var forEmptyErrorInfoTable = _fullTable.Clone();

            // Until GenerateBindedTable runs, View wraps this empty clone rather than null.
            View_Main = _bindedTable.DefaultView;
            View_Main.AllowNew = false;

            var errorInfoForEmpty = new CommonTypes.ErrorInfo(Resources.FilteredEmptyTableMessage, string.Empty, string.Empty, null, null)
            {
                LineNumber = 0,
                AnalyzerType = EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.Transient,
                ErrorCode = Resources.ErrorCodeFilteredMessages
            };
            CommonTypes.DataTableUtils.AppendErrorInfoToDataTable(forEmptyErrorInfoTable, errorInfoForEmpty);

            View_OnEmpty = forEmptyErrorInfoTable.DefaultView;
            View_OnEmpty.AllowNew = false;
        }

        public DataTable FullTable
        {
            get
            {
                return _fullTable;
            }
        }

        public DataTable BindedTable
        {
            get
            {
                return _bindedTable;
            }
        }

        public DataTable SuppressedTable
        {
            get
            {
                return _suppressedMessagesTable;
            }
        }

        public DataTable MetaTable
        {
            get
            {
                return _solutionPathTable;
            }
        }

        public DataView View
        {
            get
            {
                return View_Main;
            }
        }

        public DataView ViewOnEmpty
        {
            get
            {
                return View_OnEmpty;
            }
        }

        public DataView CustomView
        {
            get
            {
                return View_Custom;
            }
        }

        public void ClearData()
        {
            // Returns early only when all three tables are already empty; the metadata table and
            // the custom and empty-result views are never touched here.
            if (_fullTable.Rows.Count == 0 && _bindedTable.Rows.Count == 0 && _suppressedMessagesTable.Rows.Count == 0)
            {
                return;
            }

            _fullTable.Rows.Clear();
            _bindedTable.Rows.Clear();
            _suppressedMessagesTable.Rows.Clear();
        }

        public DataView GenerateBindedTable(string sortString)
        {
            // The old table is emptied first, so any view still bound to it shows no rows. It is
            // then replaced by a copy of the rows visible through the full table's DefaultView,
            // under that view's current filter and sort.
            _bindedTable.Clear();
            _bindedTable = _fullTable.DefaultView.ToTable();
            // A table produced by ToTable carries no primary key, so the key is set again on every
            // call.
            CommonTypes.DataTableUtils.SetPrimaryKey(_bindedTable);

            View_Main = _bindedTable.DefaultView;
            // Hides deleted rows and the original versions of edited rows, so each row appears
            // once in its current state.
            View_Main.RowStateFilter = DataViewRowState.Added | DataViewRowState.ModifiedCurrent | DataViewRowState.Unchanged;
            View_Main.AllowNew = false;
            // The sort applies only to the new view; the sort on the full table's DefaultView is
            // left unchanged.
            View_Main.Sort = sortString;

            return View_Main;
        }

        public void ResetView()
        {
            // After this, View returns null until GenerateBindedTable is called again; Dispose
            // tolerates the null.
            View_Main = null;
        }

        public void FillCustomTable(string message)
        {
            // Clone takes the bound table's columns without its rows, so the custom view holds
            // exactly the one message row added below, and each call replaces the previous custom
            // view.
            var customTable = _bindedTable.Clone();
            View_Custom = customTable.DefaultView;
            View_Custom.AllowNew = false;

            var errorInfo = new CommonTypes.ErrorInfo
            {
                ErrorCode = string.Empty,
                Message = message,
                AnalyzerType = EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.Transient,
                Level = 1u,
                ProjectNames = new System.Collections.Generic.List<string>(),
                FileName = string.Empty
            };
            CommonTypes.DataTableUtils.AppendErrorInfoToDataTable(customTable, errorInfo);
        }

        public void ClearCustomTable()
        {
            View_Custom = null;
        }

        public void FillMetadataTable(string solutionPath, string version)
        {

            // Clearing first keeps the table at a single row, so repeated calls overwrite the
            // metadata instead of adding rows.
            _solutionPathTable.Rows.Clear();

            var row = _solutionPathTable.NewRow();
            row["SolutionPath"] =
                SettingsManager.Instance.Settings.TransformPathToRelative(solutionPath,
                    string.IsNullOrWhiteSpace(solutionPath) ? string.Empty : System.IO.Path.GetDirectoryName(solutionPath));
            row["SolutionVersion"] = version;
            // Written as the same fixed unsigned constant on every call, and the date below is
            // stored in UTC rather than local time.
            row["PlogVersion"] = 7u;
            row["ModificationDate"] = DateTime.UtcNow;
            _solutionPathTable.Rows.Add(row);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            lock (_locker)
            {
                // Checking the flag inside the lock makes second and later calls return without
                // touching objects that are already disposed.
                if (disposed)
                {
                    return;
                }
                View_Main?.Dispose();
                View_OnEmpty?.Dispose();
                _fullTable.Dispose();
                _bindedTable.Dispose();
                _suppressedMessagesTable.Dispose();
                _solutionPathTable.Dispose();
                disposed = true;
            }
        }
    }
}
