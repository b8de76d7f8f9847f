using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Suppression
{
    /// <summary>
    /// Provides a common functional for warning suppressing. Suppress file API.
    /// </summary>
    public abstract class EVBENORMessageBase : IDisposable
    {
        /// <summary>
        /// Replace digit char.
        /// </summary>
        public const Char ReplaceDigitChar = '_';

        /// <summary>
        /// Min number of projects that are allowed to load into the memory cache (cache is a set of loaded suppress files).
        /// </summary>
        private const Int32 MinLoadedProjectsInMemoryCount = 10;

        /// <summary>
        /// Cache of inter project suppress messages. Works faster than cache of loaded projects. 
        /// This cache can be used for checking of suppression potential of records, since this cache contains information 
        /// about suppressed warnings of all projects at once.
        /// </summary>
        private readonly InterProjectMessageCache _interProjectCache;

        /// <summary>
        /// Function for checking is project opened in IDE or not.
        /// </summary>
        private readonly Func<String, Boolean> _projectIsLoadedInIde;

        /// <summary>
        /// Backing field for MaxLoadedProjectsInMemoryCount.
        /// </summary>
        private Int32 _maxLoadedProjectsInMemoryCount;

        /// <summary>
        /// Path to tf.exe.
        /// </summary>
        private readonly Func<String> _tfExePath;

        /// <summary>
        /// Event handler for subscription.
        /// </summary>
        private EventHandler<SuppressMessageErrorEventArgs> _suppressMessageError;

        /// <summary>
        /// Error handler, called by OnSuppressException.
        /// </summary>
        private SuppressErrorCallbackHandler _suppressMessageErrorCallback;

        /// <summary>
        /// Max number of projects in loaded projects memory cache.
        /// </summary>
        public Int32 MaxLoadedProjectsInMemoryCount
        {
            get
            {
                return _maxLoadedProjectsInMemoryCount;
            }

            set
            {
                // represents min value of this property
                _maxLoadedProjectsInMemoryCount = MinLoadedProjectsInMemoryCount;
            }
        }
        /// <summary>
        /// Event, occurred when suppress file cleared.
        /// </summary>
        public event EventHandler<SuppressFileClearedEventArgs> SuppressFileCleared;

        /// <summary>
        /// Event, occurred when suppress error occurred in some of suppress classes.
        /// </summary>
        public virtual event EventHandler<SuppressMessageErrorEventArgs> SuppressMessageError
        {
            add
            {
                _suppressMessageError += value;
                // Each handler is also attached to the inter-project cache, so one subscription
                // receives errors from both sources. The remove accessor mirrors this so the two
                // invocation lists stay in step.
                _interProjectCache.SuppressMessageError += value;
            }
            remove
            {
                _suppressMessageError -= value;
                _interProjectCache.SuppressMessageError -= value;
            }
        }

        /// <summary>
        /// Event, occured when error processing supress message.
        /// </summary>
        public virtual event SuppressErrorCallbackHandler SuppressMessageErrorCallback
        {
            add
            {
                // checking empty list
                if (_suppressMessageErrorCallback != null && _suppressMessageErrorCallback.GetInvocationList().Length > 0)
                {
                    // Only one retry callback may be attached. Its boolean result decides whether
                    // a failed save or delete is retried, and a multicast delegate would return
                    // only the last handler's answer.
                    throw new
                        MessageBaseException(Resources.RetiredBaseMoreThanOneHandler);
                }

                _suppressMessageErrorCallback += value;
            }
            remove
            {
                _suppressMessageErrorCallback -= value;
            }
        }

        /// <summary>
        /// Event, occurred then suppress cache cleared.
        /// </summary>
        public event EventHandler<EventArgs> ClearSuppressCache;

        #region Fields

        /// <summary>
        /// Loaded suppress tables, keyed by suppress file path and compared with the OS-dependent
        /// path comparer. Each path has at most one entry; AppendTableToCache throws on a second
        /// add.
        /// </summary>
        private readonly IDictionary<String, EVBENORMessageTable> _tablesCache =
            new Dictionary<String, EVBENORMessageTable>(EnvironmentUtils.OSDependentPathComparer);

        /// <summary>
        /// Paths found missing, empty or unreadable. CheckSuppressFileExistsOrIncorrect answers
        /// false for these without touching the disk again until the set is cleared by
        /// SaveAllProjects, ResetCaches or a watcher reload.
        /// </summary>
        private readonly HashSet<String> _suppressMissingAndIncorrectCache =
            new HashSet<String>(EnvironmentUtils.OSDependentPathComparer);

        /// <summary>
        /// One watcher per suppress file path. Watchers are created with events disabled and are
        /// switched by TurnOnOffProjectWatcher and TurnOnOffSuppressFileMonitoring.
        /// </summary>
        private readonly Dictionary<String, FileSystemWatcher> _suppressWatchers =
            new Dictionary<String, FileSystemWatcher>(EnvironmentUtils.OSDependentPathComparer);

        private readonly Dictionary<Pair<String, String>, String> _relativePathCache =
            new Dictionary<Pair<String, String>, String>();

        private readonly Object _locker = new Object();

        private Boolean disposed = false;
        #endregion

        #region Initialization

        /// <summary>
        /// Basic constructor of EVBENORMessageBase state.
        /// </summary>
        /// <param name="projectIsLoadedInIde">Function, pointing if project at path loaded in IDE or not.</param>
        /// <param name="maxThreadCount">Max thread quantity.</param>
        /// <param name="tfPath">Path to tf.exe.</param>
        public EVBENORMessageBase(Func<String, Boolean> projectIsLoadedInIde, Int32 maxThreadCount, Func<string> tfPath)
        {
            _tfExePath = tfPath;
            _projectIsLoadedInIde = projectIsLoadedInIde;
            _interProjectCache = new InterProjectMessageCache(this);
            MaxLoadedProjectsInMemoryCount = maxThreadCount;
        }

        /// <summary>
        /// Basic alternative constructor of EVBENORMessageBase state (without maxThreadCount).
        /// </summary>
        /// <param name="projectIsLoadedInIde">Function, pointing if project at path loaded in IDE or not.</param>
        /// <param name="tfPath">Path to tf.exe.</param>
        public EVBENORMessageBase(Func<String, Boolean> projectIsLoadedInIde, Func<string> tfPath)
            : this(projectIsLoadedInIde, 0, tfPath)
        {
        }

        /// <summary>
        /// Basic alternative constructor of EVBENORMessageBase state (without projectIsLoadedInIde).
        /// </summary>
        /// <param name="maxThreadCount">Max thread quantity.</param>
        public EVBENORMessageBase(Int32 maxThreadCount)
            : this(null, maxThreadCount, () => string.Empty)
        {
        }

        /// <summary>
        /// Basic alternative constructor of EVBENORMessageBase state (without any arguments).
        /// </summary>
        public EVBENORMessageBase()
            : this(0)
        {
        }
        #endregion

        /// <summary>
        /// Resets the inter-project suppress cache.
        /// </summary>
        public void ResetInterProjectCache()
        {
            lock (_locker)
            {
                _suppressWatchers.Clear();
            }
            _interProjectCache.Clear();
            GC.Collect();
        }

        #region Virtual methods

        /// <summary>
        /// Checks if project contains in suppress table.
        /// </summary>
        /// <param name="aSuppressPath">Path to suppress file.</param>
        /// <returns>A value indicating whether this message is suppressed.</returns>
        public virtual Boolean ContainsProject(String aSuppressPath)
        {
            // casting path
            aSuppressPath = aSuppressPath.RestoreToCurrentDirectory();

            // A path counts as a known project if its table is cached, or if its file exists, is
            // not empty and has not been marked incorrect.
            lock (_locker)
            {
                return _tablesCache.ContainsKey(aSuppressPath) || CheckSuppressFileExistsOrIncorrect(aSuppressPath);
            }
        }

        /// <summary>
        /// Checks of message is contained in suppress list or not.
        /// </summary>
        /// <param name="aSuppressPath">Path to suppress file.</param>
        /// <param name="anErrorInfo">Error info, which contains checked message's parameters.</param>
        /// <param name="projectName">Project name.</param>
        /// <returns>A value indicating whether this message is suppressed.</returns>
        public virtual Boolean ContainsMessage(String aSuppressPath, ErrorInfo anErrorInfo, String projectName)
        {
            EVBENORMessageTable projectTable = null;

            // casting path
            aSuppressPath = aSuppressPath.RestoreToCurrentDirectory();

            // Error info that fails validation is never treated as suppressed.
            if (!Validate(anErrorInfo))
            {
                return false;
            }

            // preparation for suppress file loading
            lock (_locker)
            {
                if (_tablesCache.ContainsKey(aSuppressPath))
                {
                    projectTable = _tablesCache[aSuppressPath];
                }
            }

            // checking of suppress file existence or checking of incorrect sup file
            if (projectTable == null && CheckSuppressFileExistsOrIncorrect(aSuppressPath))
            {
                try
                {
                    // The watcher is switched off while the file is read, so the read does not
                    // trigger a reload of the same table. The finally block switches it back on
                    // even if loading throws.
                    TurnOnOffProjectWatcher(aSuppressPath, false);

                    // load of the suppress file
                    projectTable = LoadSuppressMessages(aSuppressPath);

                    if (projectTable != null)
                    {
                        lock (_locker)
                        {
                            AppendTableToCache(projectTable, aSuppressPath);
                        }
                    }
                }
                finally
                {
                    TurnOnOffProjectWatcher(aSuppressPath, true);
                }
            }

            // check to empty resultant tables
            if (projectTable == null && _interProjectCache.IsEmpty)
            {
                return false;
            }

            // Prepare errorinfo for further usage
            var clonedInput = anErrorInfo.Clone();
            // Digits are normalized to ReplaceDigitChar, and the file name is reduced to its bare
            // name with "|?|" markers removed. AddMessage and RemoveMessage build keys the same
            // way, so lookups match the stored rows.
            clonedInput.Message = clonedInput.Message.NormalizeMessage(ReplaceDigitChar);
            clonedInput.FileName = Path.GetFileName(clonedInput.FileName.Replace("|?|", String.Empty));


            // Search by the PK
            var suppressPk = clonedInput.GetMessagePkValues();
            Boolean result = false;

            if (projectTable != null)
                result = projectTable.InternalTable.Rows.Contains(suppressPk);

            // Check for the PK value - to determine if we have line erasing on that message
            if (!_interProjectCache.Contains(suppressPk) && !result)
            {
                return false;
            }

            if (result)
                return true;

            // The match came only from the inter-project cache. For a non-solution suppress file,
            // the row is copied into this project's table, creating the table if needed, so later
            // lookups find it directly.
            if (!_interProjectCache.IsSolutionSuppressFile(aSuppressPath))
            {
                // Initialization for null version
                if (projectTable == null)
                {
                    projectTable = new EVBENORMessageTable(MessageBaseExtensions.ManufactureProjectTable(projectName, false, null));
                    lock (_locker)
                    {
                        AppendTableToCache(projectTable, aSuppressPath);
                    }
                }

                // Add modified record
                var row = projectTable.InternalTable.NewRow();
                clonedInput.FillRecord(row);
                projectTable.InternalTable.Rows.Add(row);
            }

            return true;
        }

        /// <summary>
        /// Adds error message to project.
        /// </summary>
        /// <param name="aSuppressPath">Path to suppress file.</param>
        /// <param name="anErrorInfo">Error information structure.</param>
        /// <param name="projectName">Project name.</param>
        /// <returns>Is message added successfully or not.</returns>
        public virtual Boolean AddMessage(String aSuppressPath, ErrorInfo anErrorInfo, String projectName)
        {
            // casting path
            aSuppressPath = aSuppressPath.RestoreToCurrentDirectory();

            if (!Validate(anErrorInfo))
            {
                return false;
            }

            // The watcher stays off after this method; it is switched back on later, for example
            // by SaveAllProjects resuming monitoring.
            TurnOnOffProjectWatcher(aSuppressPath, false);

            EVBENORMessageTable projectTable;
            lock (_locker)
            {
                // if cache has no such suppress table - adding it to the cache
                if (!_tablesCache.ContainsKey(aSuppressPath))
                {
                    // Returns null when an existing file fails to load. In that case nothing is cached
                    // and the add reports failure.
                    var suppressEvbenorMessageTable = GetEvbenorMessageTable(aSuppressPath, projectName);
                    if (suppressEvbenorMessageTable == null)
                    {
                        return false;
                    }

                    AppendTableToCache(suppressEvbenorMessageTable, aSuppressPath);
                }

                projectTable = _tablesCache[aSuppressPath];
            }

            // adding value to suppression storage
            ErrorInfo tmpErrorInfo = anErrorInfo.Clone();

            string filePath = tmpErrorInfo.FileName.Replace("|?|", string.Empty);

            // Where '/' is a valid path character, backslashes are turned into '/' first so
            // GetFileName still strips directories. For example, "src\\a.cs" gives "a.cs".
            if (!Path.GetInvalidPathChars().Contains('/'))
            {
                tmpErrorInfo.FileName = Path.GetFileName(filePath.Replace("\\", "/"));

            }
            else
            {
                tmpErrorInfo.FileName = Path.GetFileName(filePath);
            }
            tmpErrorInfo.Message = tmpErrorInfo.Message.NormalizeMessage(ReplaceDigitChar);
            // Rows are keyed by the primary key built from the normalized info. Adding an entry
            // that already exists changes nothing and still returns true.
            object[] commonRowPk = tmpErrorInfo.GetMessagePkValues();
            // search for record
            DataRow record = projectTable.InternalTable.Rows.Find(commonRowPk);

            // if no such record - add
            if (record == null)
            {
                record = projectTable.InternalTable.NewRow();
                tmpErrorInfo.FillRecord(record);
                projectTable.InternalTable.Rows.Add(record);
            }

            return true;
        }

        /// <summary>
        /// Removes stated message from suppress table.
        /// </summary>
        /// <param name="aSuppressPath">Path to suppress file.</param>
        /// <param name="anErrorInfo">Suppress message.</param>
        /// <param name="projectName">Project name.</param>
        /// <returns>Is removing correct or not.</returns>
        public virtual Boolean RemoveMessage(String aSuppressPath, ErrorInfo anErrorInfo, String projectName)
        {
            EVBENORMessageTable projectTable = null;

            // casting path
            aSuppressPath = aSuppressPath.RestoreToCurrentDirectory();

            if (!Validate(anErrorInfo))
            {
                return false;
            }

            TurnOnOffProjectWatcher(aSuppressPath, false);

            // loading cache, if needed
            lock (_locker)
            {
                if (!_tablesCache.ContainsKey(aSuppressPath))
                {
                    // ignoring absent non-empty suppress files
                    if (!aSuppressPath.TextFileExistsAndNotEmpty())
                    {
                        return true;
                    }

                    // loading here
                    projectTable = LoadSuppressMessages(aSuppressPath);

                    // ignoring deteriorated suppress files
                    if (projectTable == null)
                    {
                        return true;
                    }

                    AppendTableToCache(projectTable, aSuppressPath);
                }
                else
                {
                    projectTable = _tablesCache[aSuppressPath];
                }
            }

            ErrorInfo tmpErrorInfo = anErrorInfo.Clone();

            // Anti paths
            tmpErrorInfo.FileName = Path.GetFileName(tmpErrorInfo.FileName.Replace("|?|", string.Empty));

            tmpErrorInfo.Message = tmpErrorInfo.Message.NormalizeMessage(ReplaceDigitChar);

            object[] commonRowPk = tmpErrorInfo.GetMessagePkValues();
            DataRow record = projectTable.InternalTable.Rows.Find(commonRowPk);

            if (record == null)
            {
                return true;
            }

            projectTable.InternalTable.Rows.Remove(record);

            // Main EVBENORMessageTable removed, since there is no data left and we have a redundant cache
            if (projectTable.InternalTable.Rows.Count == 0)
            {
                RemoveProject(aSuppressPath);
            }

            return true;
        }

        /// <summary>
        /// Saves all suppressed messages into all corresponding suppress files.
        /// </summary>
        /// <returns>List of paths to saved suppress files; a file whose save failed is not in it.</returns>
        public virtual IEnumerable<String> SaveAllProjects()
        {
            // stopping automatic monitoring of suppress file changes
            TurnOnOffSuppressFileMonitoring(false);

            // create collection for tracking of projects, for which saving processed correctly
            var savedProjects = new List<string>();

            lock (_locker)
            {
                // The cache is iterated over a snapshot, because saving can remove entries: an error
                // during save drops that path's table in OnSuppressMessageError.
                var tablesCacheCopy = _tablesCache.ToList();

                // run over all pairs path-project
                foreach (var tableCachePair in tablesCacheCopy)
                {
                    var savedProject = SaveProject(tableCachePair.Key); // saving and if no exception occurs, adding filename to list
                    if (!string.IsNullOrEmpty(savedProject))
                    {
                        savedProjects.Add(savedProject);
                    }
                }

                // cleaning cache of incorrect and missing suppress files
                _suppressMissingAndIncorrectCache.Clear();
            }

            // resume automatic monitoring of suppress file changes
            TurnOnOffSuppressFileMonitoring(true);

            return savedProjects;
        }

        /// <summary>
        /// Removes project with stated name from suppress file storage (and correspondingly, from cache).
        /// </summary>
        /// <param name="aSuppressPath">Path to suppress file.</param>
        /// <returns>Is removing was successfull or not.</returns>
        public virtual Boolean RemoveProject(String aSuppressPath)
        {
            // The loop repeats only when an UnauthorizedAccessException occurs and the retry
            // callback returns true. Any other outcome returns.
            while (true)
            {
                try
                {
                    // process errors: 1. System.IO.IOException: Нарушение общего доступа к файлу. 
                    // пользователь/процесс не закрыли файл после открытия
                    aSuppressPath = aSuppressPath.RestoreToCurrentDirectory();

                    bool suppressFileMoreOrEqualLastVersion = false;

                    if (File.Exists(aSuppressPath))
                    {
                        // 2. System.UnauthorizedAccessException: Отказано в доступе
                        // файл доступен только на чтение
                        ClearSuppressFile(aSuppressPath);

                        suppressFileMoreOrEqualLastVersion = true;
                    }

                    lock (_locker)
                    {
                        if (_tablesCache.ContainsKey(aSuppressPath))
                        {
                            _tablesCache.Remove(aSuppressPath);
                            suppressFileMoreOrEqualLastVersion = true;
                        }
                    }

                    // The path is invalidated in the inter-project cache whether or not a file or
                    // table existed.
                    _interProjectCache.Invalidate(aSuppressPath);

                    // True when either the file or a cached table existed for the path.
                    return suppressFileMoreOrEqualLastVersion;
                }
                catch (UnauthorizedAccessException ex)
                {
                    var arguments = new SuppressMessageErrorEventArgs(ex, aSuppressPath);
                    if (!RequestRetryOnSuppressionMessageError(arguments))
                    {
                        OnSuppressMessageError(arguments);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    OnSuppressMessageError(new SuppressMessageErrorEventArgs(ex, aSuppressPath));
                    return false;
                }
            }
        }

        /// <summary>
        /// Recalculates inter project cache (for running analysis).
        /// </summary>
        /// <param name="tablePaths">Paths to suppression tables to add.</param>
        /// <param name="solutionSuppressPaths">Paths to solution suppression.</param>
        public virtual void RefreshInterProjectCache(IEnumerable<String> tablePaths, IEnumerable<String> solutionSuppressPaths)
        {
            _interProjectCache.Refresh(tablePaths, solutionSuppressPaths);

            // Monitoring is added only for files that currently exist; see
            // AddSuppressFileMonitoring.
            foreach (var path in tablePaths)
            {
                AddSuppressFileMonitoring(path);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Remove suppression file.
        /// </summary>
        /// <param name="aSuppressPath">Suppress file path.</param>
        private void ClearSuppressFile(string aSuppressPath)
        {
            if (File.Exists(aSuppressPath))
            {
                File.Delete(aSuppressPath);

                // The event is raised only after the delete succeeded, and only when the file
                // existed.
                OnSuppressFileCleared(aSuppressPath);
            }
        }

        /// <summary>
        /// Handles SuppressFileCleared event, providing info about suppress file removing.
        /// </summary>
        /// <param name="aSuppressPath">Suppress file path.</param>
        private void OnSuppressFileCleared(string aSuppressPath)
        {
            var handler = SuppressFileCleared;
            if (handler != null)
                handler(this, new SuppressFileClearedEventArgs(aSuppressPath));
        }

        /// <summary>
        /// Validates error info.
        /// </summary>
        /// <param name="anErrorInfo">Error Info structure.</param>
        /// <returns>Is error info valid or not.</returns>
        private static Boolean Validate(ErrorInfo anErrorInfo)
        {
            return anErrorInfo.IsSuitableErrorInfo();
        }

        /// <summary>
        /// Saves project table with messages to the suppress file.
        /// </summary>
        /// <param name="suppressPath">Path to suppress file.</param>
        /// <returns>Is saving successful for the project or not.</returns>
        private string SaveProject(string suppressPath)
        {
            // Returns the path when a table is cached and either saved or left unmodified. Returns
            // an empty string when no table is cached or the save failed.
            if (_tablesCache.ContainsKey(suppressPath))
            {
                EVBENORMessageTable tableToSave = _tablesCache[suppressPath]; // suppress table to save
                if (tableToSave.IsModified)
                {
                    if (!SaveSuppressMessages(tableToSave, suppressPath))
                    {
                        return string.Empty;
                    }

                    // After a write, the inter-project cache is rebuilt for this path so other
                    // projects see the new rows.
                    _interProjectCache.Invalidate(suppressPath);
                    _interProjectCache.Refresh(suppressPath);
                }

                return suppressPath;
            }

            return string.Empty;
        }

        /// <summary>
        /// Reset project and suppress cache.
        /// </summary>
        private void ResetCaches()
        {
            // Every cached table is dropped, so rows not yet saved are discarded. Callers save
            // first.
            _tablesCache.Clear();

            _suppressMissingAndIncorrectCache.Clear();
            _relativePathCache.Clear();

            // All watchers are left disabled here.
            TurnOnOffSuppressFileMonitoring(false);
            OnClearSuppressCache(EventArgs.Empty);
        }

        /// <summary>
        /// Updates suppress file if necessary.
        /// </summary>
        /// <param name="initialSprVersion">Suppress file version.</param>
        /// <param name="retrievedTable">Suppress file content table.</param>
        private void UpgradeSuppressTable(int? initialSprVersion, EVBENORMessageTable retrievedTable)
        {
            // A null version means the file is already current or brand new, and an empty table
            // has nothing to rewrite.
            if (!initialSprVersion.HasValue || retrievedTable == null || retrievedTable.InternalTable.Rows.Count == 0)
            {
                return;
            }

            // Any older table is flagged modified, so the next save rewrites it in the current
            // format with a version table.
            retrievedTable.IsModified = true;

            // Versions 0 and 1 may hold a path in FileName, which is reduced to the bare name. For
            // example, "C:\\src\\a.cs" becomes "a.cs". Rows are walked backwards because some are
            // removed.
            if (initialSprVersion <= 1)
            {
                var fileNameColumnName = Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.FileName);

                for (var i = retrievedTable.InternalTable.Rows.Count - 1; i >= 0; i--)
                {
                    var row = retrievedTable.InternalTable.Rows[i];

                    var originalValue = row[fileNameColumnName] as string;
                    var correctedValue = Path.GetFileName(originalValue);

                    if (!correctedValue.Equals(originalValue, EnvironmentUtils.OSDependentPathComparisonOption))
                    {
                        var pk = row.GetMessagePkValues();
                        // The file name is taken to be the first primary key element.
                        pk[0] = correctedValue;

                        var existingRow = retrievedTable.InternalTable.Rows.Find(pk);

                        // If the shortened key already exists, this row is a duplicate and is
                        // dropped instead of renamed.
                        if (existingRow != null)
                        {
                            // duplicate
                            // DON'T verify whether rows are /similar enough/ to warrant suppressing a new warning
                            retrievedTable.InternalTable.Rows.RemoveAt(i);
                        }
                        else
                        {
                            row[fileNameColumnName] = correctedValue;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Loads dataset from filepath, supporting both old and new file formats
        /// </summary>
        /// <param name="suppressProjectPath"></param>
        /// <returns></returns>
        private static DataSet ReadSuppressFile(string suppressProjectPath)
        {
            // The extension check ignores case. ".suppress.json" files use the JSON reader and
            // every other path is read as XML.
            if(suppressProjectPath.EndsWith(".suppress.json", StringComparison.OrdinalIgnoreCase))
                return JsonSuppressFile.ReadSuppressJSONFile(suppressProjectPath);

            DataSet ds = new DataSet();
            using(var reader = XmlReader.Create(suppressProjectPath)) {
                ds.ReadXml(reader);
            }	
            return ds;

        }
        /// <summary>
        /// Loads table from xml format file.
        /// </summary>
        /// <param name="suppressProjectPath">Suppress file path.</param>
        /// <returns>Project table instance.</returns>
        public EVBENORMessageTable LoadSuppressMessages(string suppressProjectPath)
        {
            var projectName = Path.GetFileNameWithoutExtension(suppressProjectPath);

            try
            {
                DataSet dataSet = null;
                try
                {
                    try
                    {
                        dataSet = ReadSuppressFile(suppressProjectPath);
                    }
                    catch (IOException)
                    {
                        // One retry after 100 ms covers a file briefly held by another process. A
                        // second IOException reaches the general catch, which reports it, marks
                        // the path incorrect and returns null.
                        System.Threading.Thread.Sleep(100);
                        dataSet = ReadSuppressFile(suppressProjectPath);
                    }
                }
                catch (FormatException ex)
                {
                    throw new MismatchVersionException(Resources.WrongFormatVersion, ex, SuppressVersionHelper.CurrentVersion, null, projectName);
                }
                catch (ConstraintException)
                {
                    // collect row errors to make the exception message informative
                    if (dataSet != null && dataSet.HasErrors)
                    {
                        var rowErrors = new HashSet<string>();
                        foreach (DataTable table in dataSet.Tables)
                        {
                            if (table == null || !table.HasErrors)
                            {
                                continue;
                            }

                            var errorRows = table.GetErrors();
                            if (errorRows == null)
                            {
                                continue;
                            }

                            foreach (var errorRow in errorRows.Where(err => err != null && err.HasErrors))
                            {
                                if (!string.IsNullOrWhiteSpace(errorRow.RowError))
                                {
                                    rowErrors.Add(errorRow.RowError);
                                }
                            }
                        }

                        if (rowErrors.Count > 0)
                        {
                            throw new ConstraintException(Environment.NewLine + string.Join(Environment.NewLine, rowErrors));
                        }
                    }

                    throw;
                }
                catch (Exception ex)
                {
                    OnSuppressMessageError(new SuppressMessageErrorEventArgs(ex, suppressProjectPath));
                    lock (_locker)
                    {
                        _suppressMissingAndIncorrectCache.Add(suppressProjectPath);
                    }
                    return null;
                }

                EVBENORMessageTable renewedTable;
                int? fileVersion = null;
                // One table is a version 0 file without version data. Two tables hold version data
                // first and the suppress rows second, the order AddSuppressVersion writes.
                switch (dataSet.Tables.Count)
                {
                    case 1:
                        renewedTable = new EVBENORMessageTable(dataSet.Tables[0].Copy());
                        fileVersion = 0;
                        break;
                    case 2:
                        {
                            var versionTable = dataSet.Tables[0];

                            switch (versionTable.Rows.Count)
                            {
                                case 0: throw new MismatchVersionException(Resources.NoVersion, SuppressVersionHelper.CurrentVersion, null, projectName);
                                case 1:
                                    {
                                        var dbNull = versionTable.Rows[0]["CurrentVersion"];

                                        if (dbNull == DBNull.Value)
                                        {
                                            throw new MismatchVersionException(Resources.VersionIncompatible, SuppressVersionHelper.CurrentVersion, null, projectName);
                                        }
                                        else {
                                            // The version column is read as Int32, the type
                                            // AddSuppressVersion gives it.
                                            var versionNumber = (int)dbNull;

                                            if (versionNumber > SuppressVersionHelper.CurrentVersion)
                                            {
                                                throw new MismatchVersionException(Resources.VersionIncompatible, SuppressVersionHelper.CurrentVersion, versionNumber, projectName);
                                            }
                                            else {
                                                // An equal version leaves fileVersion null, so no
                                                // upgrade runs and the table is not flagged
                                                // modified.
                                                if (versionNumber < SuppressVersionHelper.CurrentVersion)
                                                {
                                                    fileVersion = versionNumber;
                                                }
                                            }
                                        }
                                        break;
                                    }
                                default:
                                    throw new MismatchVersionException(Resources.MultipleVersions, SuppressVersionHelper.CurrentVersion, null, projectName);
                            }

                            renewedTable = new EVBENORMessageTable(dataSet.Tables[1].Copy());
                            break;
                        }
                    // Any other table count throws MessageBaseException. The outer catch rethrows
                    // it to the caller instead of returning null.
                    default: throw new MessageBaseException(string.Format(Resources.IncorrectFormat, suppressProjectPath));
                }


                try
                {
                    // An upgrade failure is reported and returns null, but the path is not added
                    // to the missing-or-incorrect set, so a later check loads it again.
                    UpgradeSuppressTable(fileVersion, renewedTable);
                }
                catch (Exception ex)
                {
                    OnSuppressMessageError(new SuppressMessageErrorEventArgs(ex, suppressProjectPath));
                    return null;
                }

                return renewedTable;
            }
            catch (Exception ex)
            {
                if (ex is MismatchVersionException || ex is ConstraintException)
                {
                    lock (_locker)
                    {
                        _suppressMissingAndIncorrectCache.Add(suppressProjectPath);
                    }
                    OnSuppressMessageError(new SuppressMessageErrorEventArgs(ex, suppressProjectPath));
                    return null;
                }
                // Errors other than version or constraint errors propagate to the caller.
                throw;
            }
        }

        /// <summary>
        /// Adds suppress file changes monitoring.
        /// </summary>
        /// <param name="suppressProjectPath">Path to suppress file.</param>
        private void AddSuppressFileMonitoring(string suppressProjectPath)
        {
            if (!File.Exists(suppressProjectPath))
            {
                return;
            }

            var dir = Path.GetDirectoryName(suppressProjectPath);
            if (!string.IsNullOrEmpty(suppressProjectPath) && !string.IsNullOrEmpty(dir) && !_suppressWatchers.ContainsKey(suppressProjectPath))
            {
                // The filter is the exact file name, so only this file in this directory is
                // watched. Events stay off until a TurnOnOff method enables them.
                var watcher = new FileSystemWatcher(dir, Path.GetFileName(suppressProjectPath))
                {
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.CreationTime,
                    EnableRaisingEvents = false,
                    InternalBufferSize = 16384,
                    IncludeSubdirectories = false
                };
                watcher.Created += OnSuppressFileAffected;
                watcher.Renamed += OnSuppressFileAffected;
                watcher.Changed += OnSuppressFileAffected;
                watcher.Deleted += OnSuppressFileAffected;
                watcher.Error += OnSuppressWatcherError;

                lock (_locker)
                {
                    _suppressWatchers.Add(suppressProjectPath, watcher);
                }
            }
        }

        /// <summary>
        /// Handles FileSystemWatcher internal error.
        /// </summary>
        /// <param name="sender">FileSystemWatcher object.</param>
        /// <param name="e">Error event arg.</param>
        private void OnSuppressWatcherError(Object sender, ErrorEventArgs e)
        {
            Exception exceptionThrown = e.GetException();

            // Ignore internal buffer overflow, as it will lead /only to the excessive sup file update
            if (exceptionThrown != null
                && exceptionThrown.GetType() == typeof(InternalBufferOverflowException))
            {
                return;
            }

            // The empty path keeps OnSuppressMessageError from dropping any cached table.
            OnSuppressMessageError(new SuppressMessageErrorEventArgs(exceptionThrown, string.Empty));
        }

        /// <summary>
        /// Handles suppress files changing.
        /// </summary>
        /// <param name="sender">File changing object.</param>
        /// <param name="fileSystemEventArgs">File system event args.</param>
        protected virtual void OnSuppressFileAffected(object sender, FileSystemEventArgs fileSystemEventArgs)
        {
            // Initialization not finished, project IsLoadedInIde delegate has not been set yet, Event actually occurred prior to the initialization
            if (_projectIsLoadedInIde == null)
            {
                return;
            }

            FileSystemWatcher fileWatcher = sender as FileSystemWatcher;

            if (fileWatcher != null)
            {
                // Possibly event is an artifact from ResetCache function
                if (!fileWatcher.EnableRaisingEvents)
                {
                    return;
                }
            }

            string triggeringSup = String.Empty;

            try
            {
                var fileRename = fileSystemEventArgs as RenamedEventArgs;
                if (fileRename != null)
                {
                    // On rename, the old path is preferred, then the new one, if it belongs to a project loaded in IDE.
                    var oldSupFile = fileRename.OldFullPath;
                    var newSupFile = fileRename.FullPath;

                    if (_projectIsLoadedInIde(oldSupFile))
                    {
                        triggeringSup = oldSupFile;
                    }
                    else if (_projectIsLoadedInIde(newSupFile))
                    {
                        triggeringSup = newSupFile;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    triggeringSup = fileSystemEventArgs.FullPath;
                }

                // Only watched paths are handled. A cached table is replaced by the file's current
                // contents, so rows added in memory and not yet saved for that path are lost.
                lock (_locker)
                {
                    if (_suppressWatchers.ContainsKey(triggeringSup))
                    {
                        _interProjectCache.Invalidate(triggeringSup);
                        if (_tablesCache.ContainsKey(triggeringSup))
                        {
                            _tablesCache.Remove(triggeringSup);

                            // If the file is now missing or empty, the path stays out of the table
                            // cache.
                            if (triggeringSup.TextFileExistsAndNotEmpty())
                            {
                                _suppressMissingAndIncorrectCache.Remove(triggeringSup);
                                var loadedTable = LoadSuppressMessages(triggeringSup);
                                if (loadedTable != null)
                                {
                                    _tablesCache.Add(triggeringSup, loadedTable);
                                    _interProjectCache.Refresh(triggeringSup);
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                OnSuppressMessageError(new SuppressMessageErrorEventArgs(ex, String.Empty));
            }

        }

        private static void SaveSuppressMessagesToFile(DataSet projectDataSet, string suppressProjectPath)
        {
            if (suppressProjectPath.EndsWith(".suppress.json", StringComparison.OrdinalIgnoreCase))
            {
                JsonSuppressFile.WriteSuppressJSONFile(suppressProjectPath, projectDataSet);
                return;
            }
            projectDataSet.WriteXml(suppressProjectPath, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// Saves suppress messages into the xml format file.
        /// </summary>
        /// <param name="suppressEvbenorMessageTable">Suppress project table.</param>
        /// <param name="suppressProjectPath">Path to the suppress file.</param>
        /// <returns>Is saving successful or not.</returns>
        internal Boolean SaveSuppressMessages(EVBENORMessageTable suppressEvbenorMessageTable, string suppressProjectPath)
        {
            while (true)
            {
                try
                {
                    // Empty suppress file should be deleted
                    if (suppressEvbenorMessageTable.InternalTable.Rows.Count == 0)
                    {
                        if (File.Exists(suppressProjectPath))
                        {
                            ClearSuppressFile(suppressProjectPath);
                        }

                        return true;
                    }

                    // The file is checked out in source control before writing. Any output is
                    // reported as an error, but the write still goes ahead.
                    var output = TeamFoundationWorker.Checkout(_tfExePath(), suppressProjectPath);

                    if (!string.IsNullOrWhiteSpace(output))
                    {
                        // An empty path is passed, so the cached table survives this report.
                        OnSuppressMessageError(new SuppressMessageErrorEventArgs(new ConstraintException(output), string.Empty));
                    }

                    // The version table is added first and the data second; LoadSuppressMessages
                    // reads them in this order.
                    var actualDataSet = new DataSet();

                    // Add additional version information
                    SuppressVersionHelper.AddSuppressVersion(actualDataSet, suppressProjectPath);

                    // add DataSet data
                    actualDataSet.Tables.Add(suppressEvbenorMessageTable.InternalTable.Copy());

                    // actual write
                    SaveSuppressMessagesToFile(actualDataSet, suppressProjectPath);

                    // Possibly Suppress file may appear new
                    AddSuppressFileMonitoring(suppressProjectPath);

                    // The flag is cleared only after the file was written, so a failed save is
                    // tried again by the next SaveAllProjects.
                    suppressEvbenorMessageTable.IsModified = false;

                    return true;
                }
                catch (UnauthorizedAccessException ex)
                {
                    var arguments = new SuppressMessageErrorEventArgs(ex, suppressProjectPath);
                    if (!RequestRetryOnSuppressionMessageError(arguments))
                    {
                        OnSuppressMessageError(arguments);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    OnSuppressMessageError(new SuppressMessageErrorEventArgs(ex, suppressProjectPath));
                    return false;
                }
            }
        }

        /// <summary>
        /// After projects save all cache should be cleared to prevent an OutOfMemory exception, 
        /// app crashing is unwisely strategy.
        /// </summary>
        /// <param name="projectTable">Project table.</param>
        /// <param name="suppressProjectPath">Path to the suppress file.</param>
        private void AppendTableToCache(EVBENORMessageTable projectTable, string suppressProjectPath)
        {
            // When the cache is full, every table is saved and all caches are cleared before the
            // new table is added. This also leaves all watchers disabled.
            if (_tablesCache.Count >= MaxLoadedProjectsInMemoryCount)
            {
                SaveAllProjects();
                ResetCaches();
                GC.Collect();
            }

            // Another check. If project is still in cache than dataset and event subscription are created incorrectly. This shouldn't occur at all.
            if (_tablesCache.ContainsKey(suppressProjectPath))
            {
                throw new InvalidOperationException(string.Format(Resources.TableAlreadyInCache, suppressProjectPath, suppressProjectPath));
            }

            // Assurance that monitoring is configured
            AddSuppressFileMonitoring(suppressProjectPath);

            // add to cache
            _tablesCache.Add(suppressProjectPath, projectTable);
        }

        /// <summary>
        /// Gets suppress file table by new suppress file or loads it from file, if file exists.
        /// </summary>
        /// <param name="suppressProjectPath">Path to the suppress file.</param>
        /// <param name="tableName">Suppress table name.</param>
        /// <returns>Correct suppress table.</returns>
        private EVBENORMessageTable GetEvbenorMessageTable(string suppressProjectPath, string tableName)
        {
            EVBENORMessageTable suppressEvbenorMessageTable;
            if (suppressProjectPath.TextFileExistsAndNotEmpty())
            {
                suppressEvbenorMessageTable = LoadSuppressMessages(suppressProjectPath);
            }
            else
            {
                suppressEvbenorMessageTable = new EVBENORMessageTable(MessageBaseExtensions.ManufactureProjectTable(tableName, false, null));
            }

            return suppressEvbenorMessageTable;
        }

        /// <summary>
        /// Turns on or off monitoring of suppress file changes.
        /// </summary>
        /// <param name="turnOn">Turn on or not.</param>
        private void TurnOnOffSuppressFileMonitoring(bool turnOn)
        {
            foreach (var watcherPair in _suppressWatchers)
            {
                FileSystemWatcher watcher = watcherPair.Value;
                // Only watchers whose file currently exists are switched. The others keep their
                // state.
                if (watcher != null && File.Exists(String.Format("{0}{1}{2}", watcher.Path, Path.DirectorySeparatorChar, watcher.Filter)))
                {
                    watcher.EnableRaisingEvents = turnOn;
                }
            }
        }

        /// <summary>
        /// Handles SuppressMessageError event, subscribers receive info about suppress errors.
        /// </summary>
        /// <param name="suppressMessageErrorEventArgs">Suppress exception args.</param>
        private void OnSuppressMessageError(SuppressMessageErrorEventArgs suppressMessageErrorEventArgs)
        {
            if (!string.IsNullOrWhiteSpace(suppressMessageErrorEventArgs.SuppressFile))
            {
                // An error for a path drops its cached table, discarding unsaved rows, and
                // invalidates it in the inter-project cache.
                lock (_locker)
                {
                    if (_tablesCache.ContainsKey(suppressMessageErrorEventArgs.SuppressFile))
                    {
                        _tablesCache.Remove(suppressMessageErrorEventArgs.SuppressFile);
                    }
                }

                // Note: if the file is incorrect, then it would not be added to the cache, for it may have invalid pk
                _interProjectCache.Invalidate(suppressMessageErrorEventArgs.SuppressFile);
            }

            var handler = _suppressMessageError;
            if (handler != null)
                handler(this, suppressMessageErrorEventArgs);
        }

        /// <summary>
        /// Requests retry because of suppress message error.
        /// </summary>
        /// <param name="args">Suppress exception args.</param>
        /// <returns>Result.</returns>
        private bool RequestRetryOnSuppressionMessageError(SuppressMessageErrorEventArgs args)
        {
            var handler = _suppressMessageErrorCallback;
            // With no callback attached, failed operations are never retried.
            return handler != null && handler(this, args);
        }

        /// <summary>
        /// Handles ClearSuppressCache event, providing info about suppress cache clearing.
        /// </summary>
        /// <param name="e">Event arg.</param>
        private void OnClearSuppressCache(EventArgs e)
        {
            var handler = ClearSuppressCache;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Makes some project watcher enable or disable.
        /// </summary>
        /// <param name="suppressPath">Path to suppress file.</param>
        /// <param name="turnOn">Turn on or turn off.</param>
        private void TurnOnOffProjectWatcher(string suppressPath, bool turnOn)
        {
            if (_suppressWatchers.ContainsKey(suppressPath))
            {
                FileSystemWatcher watcher = _suppressWatchers[suppressPath];
                if (watcher != null)
                {
                    watcher.EnableRaisingEvents = turnOn;
                }
            }
        }

        /// <summary>
        /// Checks suppress file existence or suppress file is incorrect.
        /// </summary>
        /// <param name="suppressProjectPath">Path to suppress file.</param>
        /// <returns>Suppress file exists or suppress file is incorrect.</returns>
        private bool CheckSuppressFileExistsOrIncorrect(string suppressProjectPath)
        {
            // caching to prevent false-positive hangs on downed networks during sup file checking and access
            lock (_locker)
            {
                if (_suppressMissingAndIncorrectCache.Contains(suppressProjectPath))
                {
                    return false;
                }
            }

            if (suppressProjectPath.TextFileExistsAndNotEmpty())
            {
                return true;
            }

            // The path is marked missing, and a watcher is added and enabled so a file created
            // later raises events.
            lock (_locker)
            {
                _suppressMissingAndIncorrectCache.Add(suppressProjectPath);
            }

            // Possible Suppress file absence. Need to re-check sup file with the watcher, since the file can appear after build
            AddSuppressFileMonitoring(suppressProjectPath);

            // Unsubscribing, for the event could occur earlier
            TurnOnOffProjectWatcher(suppressProjectPath, true);

            return false;
        }

        internal static class SuppressVersionHelper
        {
            internal const String VersionTableName = "SuppressVersion";

            public const String VersionColName = "CurrentVersion";
            /// <summary>
            /// XML files are written as version 2 and JSON files as version 1. Loading rejects any
            /// file whose version exceeds CurrentVersion.
            /// </summary>
            public const Int32 CurrentVersion = 2;
            public const Int32 JSONCurrentVersion = 1;

            internal static void AddSuppressVersion(DataSet projectSet, string suppressProjectPath)
            {
                // create DataSet version holder
                var versionTable = new DataTable(VersionTableName);
                versionTable.Columns.Add(new DataColumn(VersionColName, typeof(Int32)));

                // version holder value
                var versionTableRow = versionTable.NewRow();

                if (suppressProjectPath.EndsWith(".suppress.json", StringComparison.OrdinalIgnoreCase))
                    versionTableRow[VersionColName] = JSONCurrentVersion;
                else
                    versionTableRow[VersionColName] = CurrentVersion;

                versionTable.Rows.Add(versionTableRow);
                projectSet.Tables.Add(versionTable);

                // Attention! In Fetching process, you should take first table for version checking and second for table itself
            }
        }

        #endregion

        #region disposable

        /// <summary>
        /// Disposes the specified calling.
        /// </summary>
        /// <param name="disposing">Is disposing not is GC thread.</param>
        private void Dispose(Boolean disposing)
        {
            lock (_locker)
            {
                // Dispose is idempotent. The lock keeps two concurrent calls from both disposing
                // the inter-project cache.
                if (disposed) return;

                if (disposing)
                {
                    // Only the inter-project cache is disposed here.
                    _interProjectCache.Dispose();
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Disposes this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
