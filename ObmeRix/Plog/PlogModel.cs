/*
 * Holds the analyzer report data as a set of DataTables: the full data, a working copy bound to
 * the UI, suppressed messages, one-row metadata, and placeholder tables that each hold one message
 * row. The constructor sets up the full table's schema first and clones it for every other message
 * table, so they all share columns. GenerateBindedTable rebuilds the working table from the full
 * table's default view and swaps in a new main view, so callers must read View again afterwards.
 * Dispose takes a lock and a flag so that its cleanup runs once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EvbenorReportsLibrary;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;

namespace BelraVex.ObmeRix.Plog
{

	/// <summary>
	/// Plog components tables hierarchy:
	/// 1. PlogModel.FullTable - all data from plog files. 
	/// 2. PlogModel.BindedTable - contains records that are currently active.
	/// 3. PlogModel.View - View from BindedTable with rows filter (BindedTable can containt deleted rows).
	/// </summary>
	public class PlogModel : IDisposable
	{
		private readonly DataTable _fullTable;
		private readonly DataTable _suppressedMessagesTable;
		private readonly DataTable _solutionPathTable;

		/// <summary>
		/// Not readonly because GenerateBindedTable replaces it, so a reference taken earlier
		/// through BindedTable points to the old, emptied table.
		/// </summary>
		private DataTable _bindedTable;

	    /// <summary>
	    /// Replaced by GenerateBindedTable and set to null by ResetView.
	    /// </summary>
	    private DataView View_Main;
		private readonly DataView View_OnEmpty;

		private DataView View_Custom;

        public PlogModel()
		{
			_fullTable = new DataTable();
			_solutionPathTable = new DataTable();
			// Must run before the Clone calls below, because Clone copies only the schema this
			// sets up and no rows.
			_fullTable.CreateEVBENORDataTable(_solutionPathTable, _fullTable.DefaultView);
			_suppressedMessagesTable = _fullTable.Clone();
			_bindedTable = _fullTable.Clone();

			var emptyTable = _fullTable.Clone();

			View_Main = _bindedTable.DefaultView;
			View_Main.AllowNew = false;

			var info = new ErrorInfo(Resources.FilteredEmptyTableMessage, String.Empty, String.Empty)
			{
				LineNumber = 0,
				AnalyzerType = (AnalyzerType)(-1),
				ErrorCode = Resources.ErrorCodeFilteredMessages
			};

			// The placeholder row goes into a throwaway clone, so it never appears in the full or
			// working tables.
			emptyTable.AppendErrorInfoToDataTable(info);

			View_OnEmpty = emptyTable.DefaultView;
			View_OnEmpty.AllowNew = false;
		}

		public DataTable FullTable => _fullTable;

		public DataTable BindedTable => _bindedTable;

		public DataTable SuppressedTable => _suppressedMessagesTable;

		public DataTable MetaTable => _solutionPathTable;

		public DataView View => View_Main;

		public DataView ViewOnEmpty => View_OnEmpty;

		public DataView CustomView => View_Custom;

		public void ClearData()
        {
            // Returns early when all three tables are already empty; the metadata table is left
            // alone because FillMetadataTable clears it itself.
            if (_fullTable.Rows.Count == 0
                && _bindedTable.Rows.Count == 0
                && _suppressedMessagesTable.Rows.Count == 0)
            {
                return;
            }

            _fullTable.Rows.Clear();
            _bindedTable.Rows.Clear();
            _suppressedMessagesTable.Rows.Clear();
        }

        public DataView GenerateBindedTable(string sortString)
		{
            // Empties the old working table before the field is replaced, so anyone still holding
            // the previous BindedTable or View sees no rows.
            _bindedTable.Clear();
            // ToTable copies only the rows visible through the full table's default view, in that
            // view's current sort order.
            _bindedTable = _fullTable.DefaultView.ToTable();
            // The copied table carries no primary key; it gets the full table's key, which the
            // controller's lookups in the working table (Rows.Find, Rows.Contains) need.
            _bindedTable.SetPrimaryKey();
            View_Main = _bindedTable.DefaultView;
            // Rows deleted from the working table stay in it until changes are accepted, but this
            // filter keeps them out of the view.
            View_Main.RowStateFilter = DataViewRowState.CurrentRows | DataViewRowState.Unchanged;
			View_Main.AllowNew = false;
			// Expects DataView.Sort syntax, for example "Level ASC".
			View_Main.Sort = sortString;

            return View_Main;
		}

        public void ResetView()
        {
            // View returns null until GenerateBindedTable runs again.
            View_Main = null;
        }

        public void FillCustomTable(string message)
        {
            // The one message row goes into an empty clone, so the working table and main view are
            // not changed.
            var binded = _bindedTable.Clone();
            View_Custom = binded.DefaultView;
            View_Custom.AllowNew = false;

            var info = new ErrorInfo()
            {
                ErrorCode = String.Empty,
                Message = message,
                AnalyzerType = (AnalyzerType)(-1),
                Level = 1u,
                ProjectNames = new List<string>(),
                FileName = String.Empty
            };

            binded.AppendErrorInfoToDataTable(info);
        }

        public void ClearCustomTable()
        {
            View_Custom = null;
        }

        public void FillMetadataTable(string solutionPath, string version)
        {
            // Clearing first keeps the metadata table at exactly one row.
            _solutionPathTable.Rows.Clear();
            var row = _solutionPathTable.NewRow();
            string sourceTreeRoot = PathUtilsSpecific.GetActiveSourceTreeRoot(
                                                                    solutionPath,
                                                                    SettingsManager.Instance.Settings,
                                                                    ProcessingEngine.PluginInstance.IsUseSolutionDirAsSourceTreeRoot(),
                                                                    false);
            // Stores the solution path relative to the source tree root chosen from settings and
            // the plugin flag.
            row["SolutionPath"] = PathUtils.TransformPathToRelative(solutionPath, sourceTreeRoot, true);
            row["SolutionVersion"] = version;
            row["PlogVersion"] = 9u;
            row["ModificationDate"] = DateTime.UtcNow;
            _solutionPathTable.Rows.Add(row);
        }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		readonly object _locker = new object();
		bool disposed = false;
		protected virtual void Dispose(bool disposing)
		{
			// The lock and the disposed flag make repeated or concurrent calls clean up only once;
			// the disposing argument is not checked.
			lock (_locker)
			{
				if (disposed) return;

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
