/*
 * Keeps one in-memory table of suppressed messages merged from several suppress files. Each row's
 * Projects column lists, joined by '|', the normalized path of every file that contributed that
 * row. Refresh loads a file only when it has no status yet or is marked out-of-date. Invalidate
 * marks a file out-of-date, strips its path from rows and deletes rows that no other file still
 * lists. Paths registered as solution suppress files are skipped by both. Callers query the merged
 * data through Contains with key values, and a load failure invalidates that file and raises
 * SuppressMessageError.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Suppression
{
    /// <summary>
    /// Cache of EVBENORMessages got from suppress files related to current solution.
    /// </summary>
    internal sealed class InterProjectMessageCache : IDisposable
    {
        /// <summary>
        /// Initializes an instance of <see cref="InterProjectMessageCache"/>.
        /// </summary>
        public InterProjectMessageCache(EVBENORMessageBase messageBaseManager)
        {
            _messageBaseManager = messageBaseManager;
        }

        /// <summary>
        /// True when no file has contributed a row yet, after Clear, or after Invalidate removed
        /// the last remaining row.
        /// </summary>
        public bool IsEmpty => _messageBase.Rows.Count == 0;

        /// <summary>
        /// Typified DataTable instance where messages are stored.
        /// </summary>
        private DataTable _messageBase = MessageBaseExtensions.ManufactureProjectTable("MessageBase",
            true, EnvironmentUtils.IsUnix);

        /// <summary>
        /// Stores information whether suppressed files are out-of-date or not.
        /// </summary>
        private Dictionary<string, TableStatus> _tableStatuses
            = new Dictionary<string, TableStatus>(EnvironmentUtils.OSDependentPathComparer);

        /// <summary>
        /// All suppresses paths , including all main and *.suppress/other json files. Need to check if we are updating
        /// the main suppress file.
        /// </summary>
        private ISet<string> _slnSuppressPaths
            = new HashSet<string>(EnvironmentUtils.OSDependentPathComparer);

        /// <summary>
        /// Taken only by Dispose, so that repeated or concurrent Dispose calls dispose the table
        /// once.
        /// </summary>
        private readonly object _locker = new object();

        /// <summary>
        /// Supplies the parsed content of a suppress file to LoadProjectIntoBase; Dispose does not
        /// dispose it.
        /// </summary>
        private readonly EVBENORMessageBase _messageBaseManager;

        /// <summary>
        /// Invalidates suppress file by its path.
        /// </summary>
        /// <remarks>
        /// Removes requested suppressed table data also.
        /// </remarks>
        public void Invalidate(string suppressPath)
        {
            // We don't need to invalidate our solution main suppress file, because data will be overwritten while
            // refreshing suppress cache.
            if (_slnSuppressPaths.Contains(suppressPath)) return;

            // A path seen before may have contributed rows that must be stripped; an unknown path
            // is only recorded as out-of-date, so the next Refresh loads it.
            if (_tableStatuses.TryGetValue(suppressPath, out var tableStatus))
            {
                // An out-of-date file already had its path removed from the rows, so stripping is
                // not repeated until a Refresh loads it again.
                if (tableStatus == TableStatus.OutOfDate) return;

                _tableStatuses[suppressPath] = TableStatus.OutOfDate;

                var suppressProjectNameColumnName = System.Enum.GetName(typeof(ProjectDataColumnNames),
                    ProjectDataColumnNames.Projects);
                // LoadProjectIntoBase stores the path after RestoreToCurrentDirectory, so the same
                // normalization is applied here for the match to succeed.
                var ownerPath = suppressPath.RestoreToCurrentDirectory();
                // The '*' wildcards select every row whose Projects text contains the path
                // anywhere, which can include a row that lists only a longer path containing it;
                // the exact set removal below leaves such a row's content as it was.
                var expressionToFind = $"{suppressProjectNameColumnName} LIKE" +
                    // NOTE: String escaping is needed here because suppressPath often contains square brackets and
                    // hyphens which need to be backslash escaped with square bracket escaping.
                    $" '*{ownerPath.EscapeLikeExpression()}*'";
                // Select returns the matching rows as an array, so removing rows inside the loop
                // does not disturb the iteration.
                foreach (var found in _messageBase.Select(expressionToFind))
                {
                    var projectFiles = new HashSet<string>(
                        ((string) found[suppressProjectNameColumnName]).Split('|'),
                        EnvironmentUtils.OSDependentPathComparer);
                    projectFiles.Remove(ownerPath);
                    // Example: for Projects 'C:\a.suppress|C:\b.suppress' and owner
                    // 'C:\a.suppress' the set keeps 'C:\b.suppress' and the row is rewritten; if
                    // 'C:\a.suppress' was the only entry the set is empty and the row is deleted.
                    if (projectFiles.Count > 0)
                    {
                        found[suppressProjectNameColumnName] = string.Join("|", projectFiles);
                    }
                    else
                    {
                        _messageBase.Rows.Remove(found);
                    }
                }
            }
            else
            {
                _tableStatuses.Add(suppressPath, TableStatus.OutOfDate);
            }
        }

        /// <summary>
        /// Clears message storage.
        /// </summary>
        public void Clear()
        {
            // Without statuses the next Refresh treats every file as never loaded, and with no
            // solution paths none are skipped until Refresh is given a new list.
            _slnSuppressPaths.Clear();
            _tableStatuses.Clear();
            _messageBase.Clear();
        }

        /// <summary>
        /// Event is raised upon failure while loading reporter suppress file, for use by host applications.
        /// </summary>
        public event EventHandler<SuppressMessageErrorEventArgs> SuppressMessageError;

        private void OnSuppressMessageError(SuppressMessageErrorEventArgs suppressMessageErrorEventArgs)
        {
            // Invalidate runs only when the error names a file, marking it out-of-date so a later
            // Refresh retries the load; the event is raised in both cases.
            if (!string.IsNullOrWhiteSpace(suppressMessageErrorEventArgs.SuppressFile))
            {
                Invalidate(suppressMessageErrorEventArgs.SuppressFile);
            }
            SuppressMessageError?.Invoke(this, suppressMessageErrorEventArgs);
        }

        /// <summary>
        /// Exact membership test, using the OS-dependent comparer, against the set last given to
        /// Refresh (empty after Clear).
        /// </summary>
        public bool IsSolutionSuppressFile(string suppressFilePath)
        {
            return _slnSuppressPaths.Contains(suppressFilePath);
        }

        public void Refresh(string tableToRefresh)
        {
            // The single-path overload leaves the solution suppress paths unchanged.
            Refresh(new List<string> { tableToRefresh });
        }

        public void Refresh(IEnumerable<string> tablesToRefresh,
            IEnumerable<string> slnSuppressPaths = null)
        {
            // A null argument keeps the previous set; a non-null one replaces it entirely, even
            // when it is empty.
            if (slnSuppressPaths != null)
                _slnSuppressPaths = new HashSet<string>(slnSuppressPaths, EnvironmentUtils.OSDependentPathComparer);
            foreach (var suppressFilePath in tablesToRefresh)
            {
                // Solution suppress files are never loaded into this cache.
                if (_slnSuppressPaths.Contains(suppressFilePath)) continue;

                try
                {
                    // An up-to-date file is not read again; only files never seen or invalidated
                    // are loaded.
                    if (!_tableStatuses.TryGetValue(suppressFilePath, out var oldStatus)
                        || oldStatus == TableStatus.OutOfDate)
                    {
                        // The status becomes UpToDate even when LoadProjectIntoBase returned early
                        // for a missing or empty file or a null table from the manager, so such a
                        // file is not retried until it is invalidated.
                        LoadProjectIntoBase(suppressFilePath);
                        if (_tableStatuses.TryGetValue(suppressFilePath, out var tableStatus))
                        {
                            _tableStatuses[suppressFilePath] = TableStatus.UpToDate;
                        }
                        else
                        {
                            _tableStatuses.Add(suppressFilePath, TableStatus.UpToDate);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception leaves the status as it was, the handler's Invalidate then
                    // marks the file out-of-date, and the loop goes on with the next path.
                    OnSuppressMessageError(new SuppressMessageErrorEventArgs(ex, suppressFilePath));
                }
            }
        }

        public bool Contains(object[] key)
        {
            // Looks rows up by the table's primary key, so the array must hold the key values in
            // key-column order.
            return _messageBase.Rows.Contains(key);
        }

        /// <summary>
        /// Marks actual table as loaded.
        /// </summary>
        private void LoadProjectIntoBase(string aSuppressPath)
        {
            #region Project path patching
            // The normalized path is both the file that is read and the value stored in the
            // Projects column, which Invalidate relies on.
            aSuppressPath = aSuppressPath.RestoreToCurrentDirectory();
            #endregion

            if (!aSuppressPath.TextFileExistsAndNotEmpty())
                return;

            var loadedTable = _messageBaseManager.LoadSuppressMessages(aSuppressPath);
            if (loadedTable == null) return;

            var fileNameColumnName = System.Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.FileName);
            var messageColumnName = System.Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.Message);
            var projectsColumnName = System.Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.Projects);

            foreach (var row in loadedTable.InternalTable.Rows.Cast<DataRow>())
            {
                if (string.IsNullOrEmpty(row[fileNameColumnName] as string)){
                    //Если получили пустой(невалидный) путь - игнорируем добавление сообщения.
                    continue;
                }

                // The incoming row's key values locate an existing merged row, so the same message
                // from several files becomes one row.
                var pkVals = row.GetMessagePkValues();
                var evaluatedRow = _messageBase.Rows.Find(pkVals);

                if (evaluatedRow == null)
                {
                    // ImportRow copies the row into this table; the copy is looked up again by key
                    // so that it, not the source row, is edited.
                    _messageBase.ImportRow(row);
                    var newRow = _messageBase.Rows.Find(pkVals);
                    // Interning lets rows that repeat a file name or message text share one string
                    // instance.
                    newRow[fileNameColumnName] = string.Intern((string) newRow[fileNameColumnName]);
                    newRow[messageColumnName] = string.Intern((string) newRow[messageColumnName]);
                    // Whatever Projects value the loaded file carried is replaced by this file's
                    // path, which starts the '|' list.
                    newRow[projectsColumnName] = aSuppressPath;
                }
                else
                {
                    // Example: an existing 'C:\a.suppress' and loading 'C:\b.suppress' give
                    // 'C:\a.suppress|C:\b.suppress'; loading 'C:\a.suppress' again changes
                    // nothing.
                    var projects = ((string) evaluatedRow[projectsColumnName]).Split('|').ToList();
                    if (projects.Any(name => name.Equals(aSuppressPath, EnvironmentUtils.OSDependentPathComparisonOption)))
                        continue;

                    projects.Add(aSuppressPath);
                    evaluatedRow[projectsColumnName] = string.Join("|", projects);
                }
            }
        }

        #region Dispose pattern

        private bool disposed = false;

        private void Dispose(bool disposing)
        {
            // The flag is checked and set under the lock, so only the first call disposes the
            // table.
            lock (_locker) // Thread-protected disposing
            {
                if (disposed)
                    return;
                if (disposing)
                {
                    _messageBase.Dispose();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
