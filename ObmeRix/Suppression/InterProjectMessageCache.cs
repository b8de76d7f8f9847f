/*
 * Keeps one in-memory table of suppressed messages merged from several suppress files. Each row's
 * Projects column records which files contributed that row, as a pipe-separated list of paths.
 * Refresh loads files whose status is missing or OutOfDate through LoadProjectIntoBase, and
 * Invalidate strips a file's path from the rows and marks the file OutOfDate. Find and Contains
 * look messages up by primary key. Paths in the solution-level set are skipped by both Refresh and
 * Invalidate, and a load failure is reported through SuppressMessageError, which first invalidates
 * the file named in it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Suppression
{
    internal sealed class InterProjectMessageCache : IDisposable
    {
        /// <summary>
        /// True until a loaded file contributes at least one row; Clear, or Invalidate removing
        /// every owner of every row, makes it true again.
        /// </summary>
        public bool IsEmpty => _messageBase.Rows.Count == 0;

        /// <summary>
        /// Merged message rows keyed by the message primary key; a row is removed once its Projects
        /// list of owner paths would become empty.
        /// </summary>
        private DataTable _messageBase;
        /// <summary>
        /// Load state per suppress path in the form callers pass it, before
        /// RestoreToCurrentDirectory; a path absent here counts as never loaded.
        /// </summary>
        private Dictionary<string, TableStatus> _tableStatuses;
        /// <summary>
        /// Solution-level suppress paths, which this cache neither loads nor invalidates.
        /// </summary>
        private ISet<string> _slnSuppressPaths;
        private readonly EVBENORMessageBase _messageBaseManager;
        private bool disposed;
        /// <summary>
        /// Taken only by Dispose, so concurrent Dispose calls dispose the table at most once.
        /// </summary>
        private readonly object _locker = new object();

        public event EventHandler<SuppressMessageErrorEventArgs> SuppressMessageError;

        private void OnSuppressMessageError(SuppressMessageErrorEventArgs suppressMessageErrorEventArgs)
        {
            // if there are missing lines there is no reason to keep cache state
            if (!string.IsNullOrWhiteSpace(suppressMessageErrorEventArgs.SuppressFile))
            {
                Invalidate(suppressMessageErrorEventArgs.SuppressFile);
            }

            // Subscribers are notified after invalidation, so a handler that calls Refresh reloads
            // the file instead of finding it UpToDate.
            SuppressMessageError?.Invoke(this, suppressMessageErrorEventArgs);
        }

        public InterProjectMessageCache(EVBENORMessageBase messageBaseManager)
        {
            this._messageBaseManager = messageBaseManager;

            this._messageBase = MessageBaseExtensions.ManufactureProjectTable("MessageBase", true, EnvironmentUtils.IsUnix);

            // Both path collections use the OS-dependent comparer, so whether two spellings of a
            // path match follows the current platform.
            this._tableStatuses = new Dictionary<string, TableStatus>(EnvironmentUtils.OSDependentPathComparer);
            this._slnSuppressPaths = new HashSet<string>(EnvironmentUtils.OSDependentPathComparer);
        }

        public bool IsSolutionSuppressFile(string suppressFilePath)
        {
            return _slnSuppressPaths.Contains(suppressFilePath);
        }

        /// <summary>
        /// The solution set is emptied too, so every file counts as never loaded and the next
        /// Refresh loads it again.
        /// </summary>
        public void Clear()
        {
            _slnSuppressPaths.Clear();
            _tableStatuses.Clear();
            _messageBase.Clear();
        }

        public void Invalidate(string suppressPath)
        {
            // Solution-level files are never loaded here, so there are no rows of theirs to drop.
            if (_slnSuppressPaths.Contains(suppressPath))
            {
                return;
            }

            TableStatus tableStatus;
            if (_tableStatuses.TryGetValue(suppressPath, out tableStatus))
            {
                // Already OutOfDate means its rows are already gone or were never loaded, so
                // repeated calls do nothing.
                if (tableStatus == TableStatus.OutOfDate)
                {
                    return;
                }

                _tableStatuses[suppressPath] = TableStatus.OutOfDate;
                // remove all this suppress file records from messagebase
                var columnNames = Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.Projects);
                var ownerPath = MessageBaseExtensions.RestoreToCurrentDirectory(suppressPath);
                // Select returns an array, so removing rows inside the loop does not disturb the
                // enumeration.
                foreach (var dataRow in this._messageBase.Select(columnNames + " LIKE '*" + DataTableUtils.EscapeLikeExpression(ownerPath) + "*'"))
                {
                    var splitted = new HashSet<string>(((string)dataRow[columnNames]).Split('|'), EnvironmentUtils.OSDependentPathComparer);
                    splitted.Remove(ownerPath);

                    // Example: Projects 'p1|p2' invalidated for p2 becomes 'p1', while a row owned
                    // by 'p2' alone is deleted because no remaining file suppresses it.
                    if (splitted.Count > 0)
                    {
                        dataRow[columnNames] = string.Join("|", splitted);
                    }
                    else
                    {
                        this._messageBase.Rows.Remove(dataRow);
                    }
                }
            }
            else
            {
                // Nothing of an unknown path is loaded, so it is only marked OutOfDate for the
                // next Refresh.
                _tableStatuses.Add(suppressPath, TableStatus.OutOfDate);
            }
        }

        public void Refresh(string tableToRefresh)
        {
            Refresh(new List<string> { tableToRefresh }, null);
        }

        public void Refresh(IEnumerable<string> tablesToRefresh, IEnumerable<string> slnSuppressPaths = null)
        {
            // Null keeps the previous set; a non-null list replaces it rather than adding to it.
            if (slnSuppressPaths != null)
            {
                this._slnSuppressPaths = new HashSet<string>(slnSuppressPaths, EnvironmentUtils.OSDependentPathComparer);
            }

            foreach (var tableName in tablesToRefresh)
            {
                if (_slnSuppressPaths.Contains(tableName))
                {
                    continue;
                }

                try
                {
                    TableStatus tableStatus;
                    // UpToDate files are skipped; only missing or OutOfDate ones are loaded.
                    if (!_tableStatuses.TryGetValue(tableName, out tableStatus) || tableStatus == TableStatus.OutOfDate)
                    {
                        LoadProjectIntoBase(tableName);
                        // The status changes only after a load that returns without throwing, so
                        // after a failure the prior status stays and a later Refresh can retry.
                        if (_tableStatuses.TryGetValue(tableName, out tableStatus))
                        {
                            _tableStatuses[tableName] = TableStatus.UpToDate;
                        }
                        else
                        {
                            _tableStatuses.Add(tableName, TableStatus.UpToDate);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failing file does not stop the loop; the remaining tables still load.
                    OnSuppressMessageError(new SuppressMessageErrorEventArgs(ex, tableName, false));
                }
            }
        }

        /// <summary>
        /// Key values must follow the table's primary-key columns, the form GetMessagePkValues
        /// gives in LoadProjectIntoBase; returns null when no row matches.
        /// </summary>
        public DataRow Find(object[] key)
        {
            return _messageBase.Rows.Find(key);
        }

        public bool Contains(object[] key)
        {
            return _messageBase.Rows.Contains(key);
        }

        private void LoadProjectIntoBase(string aSuppressPath)
        {
            // Paths are stored in this restored form, which is why Invalidate restores before
            // searching.
            aSuppressPath = MessageBaseExtensions.RestoreToCurrentDirectory(aSuppressPath);

            // Returning early for a missing or empty file, or for a null table, still lets Refresh
            // mark the path UpToDate with no rows.
            if (!PathUtils.TextFileExistsAndNotEmpty(aSuppressPath))
            {
                return;
            }

            var suppressDataTable = _messageBaseManager.LoadSuppressMessages(aSuppressPath);

            if (suppressDataTable == null)
            {
                return;
            }

            var fileNameStr = Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.FileName);
            var messageStr = Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.Message);
            var projectsStr = Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.Projects);
            foreach (DataRow dataRow in suppressDataTable.GetInternalTable("PrimarySuppressFileTemplateMessageTableName").Rows)
            {
                if (string.IsNullOrEmpty(dataRow[fileNameStr] as string))
                {
                    continue;
                }
                var primaryKey = MessageBaseExtensions.GetMessagePkValues(dataRow);
                var row = _messageBase.Rows.Find(primaryKey);
                if (row == null)
                {
                    // ImportRow returns no reference, so the imported copy is looked up again;
                    // interning lets equal names and messages share one string instance, and
                    // Projects is overwritten so this file is the only owner.
                    _messageBase.ImportRow(dataRow);

                    var internedRow = _messageBase.Rows.Find(primaryKey);
                    internedRow[fileNameStr] = string.Intern((string)internedRow[fileNameStr]);
                    internedRow[messageStr] = string.Intern((string)internedRow[messageStr]);
                    internedRow[projectsStr] = aSuppressPath;
                    continue;
                }

                // For an existing message this path is appended unless the list already has it
                // under the OS comparison: 'p1' loaded with p2 becomes 'p1|p2', while loading p1
                // again changes nothing.
                var splitted = ((string)row[projectsStr]).Split('|').ToList();
                if (!splitted.Any(name => name.Equals(aSuppressPath, EnvironmentUtils.OSDependentPathComparisonOption)))
                {
                    splitted.Add(aSuppressPath);
                    row[projectsStr] = string.Join("|", splitted);
                }
            }
        }

        private void Dispose(bool disposing)
        {
            lock (_locker)
            {
                if (disposed)
                {
                    return;
                }

                // The table is disposed only on an explicit Dispose; the flag is set either way,
                // so later calls return early.
                if (disposing)
                {
                    this._messageBase.Dispose();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
