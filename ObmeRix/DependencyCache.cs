/*
 * Keeps, for each source file, the set of paths it depends on, and saves or loads that map as a
 * JSON file in a cache directory. Callers fill it with AddDependencies or TryLoad, ask
 * DependsOnAny or HasDependency, and write it back with Save, which can first attach an MD5 of
 * each listed source file. When a sources root is given, Save writes paths under that root as
 * relative paths behind a marker and TryLoad joins marked paths back onto the root, so a cache
 * saved under one root can be loaded under another. Problems are reported through static events
 * carrying the exception message.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using BelraVex.ObmeRix.CommonTypes;
using static BelraVex.ObmeRix.CommonTypes.EnvironmentUtils;

namespace BelraVex.ObmeRix
{
    public class DependencyCache
    {
        /// <summary>
        /// Full path of the JSON file: the cache directory joined with the project file name plus
        /// DependencyCacheExtension.
        /// </summary>
        public readonly string DependencyCacheFilePath;
        public readonly string ProjectFileName;
        private const string DependencyCacheExtension = ".deps.json";
        private const string DependencyCacheSubdir = ".pvs-studio";
        /// <summary>
        /// Prefix put on every key that Save made relative to the sources root; ValidateFilePath
        /// and TryLoad look for it to know a root is needed.
        /// </summary>
        private const string RelativePathMarker = "|?|";

        /// <summary>
        /// Sources root as normalized and given a trailing separator; whether it is blank decides
        /// whether Save and TryLoad convert paths.
        /// </summary>
        private readonly string _dependencyCacheSourcesRoot;
        private readonly string _dependencyCacheDir;

        /// <summary>
        /// One source file's record: its dependency paths as the keys of a concurrent dictionary
        /// used as a set (values are 0), compared by OSDependentPathComparer, plus an optional
        /// content hash.
        /// </summary>
        [JsonObject]
        private sealed class DependencyData
        {
            private const string DependenciesJsonProperty = "Dependencies";

            [JsonProperty(DependenciesJsonProperty)]
            public ConcurrentDictionary<string, byte> Dependencies { get; set; }

            /// <summary>
            /// The MD5 of the source file's content when the cache was saved with hashes appended; null otherwise.
            /// </summary>
            [JsonProperty("Hash", NullValueHandling = NullValueHandling.Ignore)]
            public string Hash { get; set; }

            /// <summary>
            /// Duplicates under the OS path comparer are dropped first because the
            /// ConcurrentDictionary constructor throws ArgumentException on repeated keys; e.g. if
            /// the comparer treats 'A.h' and 'a.h' as equal, only the first survives.
            /// </summary>
            internal DependencyData(IEnumerable<string> dependencies)
                : this(dependencies
                  .Distinct(OSDependentPathComparer)
                  .Select(dep => new KeyValuePair<string, byte>(dep, 0)))
            {
            }

            /// <summary>
            /// Json.NET builds records through this constructor when loading; Hash is then filled
            /// through its setter.
            /// </summary>
            [JsonConstructor]
            private DependencyData([JsonProperty(DependenciesJsonProperty)] Dictionary<string, byte> dependencies)
                : this((IEnumerable<KeyValuePair<string, byte>>)dependencies)
            {
            }

            private DependencyData(IEnumerable<KeyValuePair<string, byte>> dependencies)
            {
                Dependencies = new ConcurrentDictionary<string, byte>(dependencies, OSDependentPathComparer);
            }

            /// <summary>
            /// True if any candidate is a dependency; null candidates are skipped since TryGetValue
            /// throws on a null key, and an empty candidate list gives false.
            /// </summary>
            internal bool DependsOnAny(IEnumerable<string> depsCandidates)
            {
                return depsCandidates.Any(dc => dc != null && Dependencies.TryGetValue(dc, out byte _));
            }
        }

        public class DependencyCacheEventArgs : EventArgs
        {
            public string Message;

            public DependencyCacheEventArgs(string message = "")
            {
                Message = message;
            }
        }

        public class RootPathUnresolvedEventArgs : DependencyCacheEventArgs
        {
            public RootPathUnresolvedEventArgs() : base("")
            {
            }
        }

        public class LoadErrorEventArgs : DependencyCacheEventArgs
        {
            public LoadErrorEventArgs(string message) : base(message)
            {
            }
        }

        public class SaveErrorEventArgs : DependencyCacheEventArgs
        {
            public SaveErrorEventArgs(string message) : base(message)
            {
            }
        }

        public class MakeHashErrorEventArgs : DependencyCacheEventArgs
        {
            public MakeHashErrorEventArgs(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// What ValidateFilePath finds of the paths the cache is kept against.
        /// </summary>
        public enum ValidationResult
        {
            Success,
            /// <summary>The saved cache holds paths relative to a sources root, and none is given.</summary>
            DepCacheSourceRootNotSpecified,
            /// <summary>The sources root given is no existing directory.</summary>
            DepCacheSourceRootNotCorrect
        }

        public delegate void RootPathUnresolvedHandler(object sender, RootPathUnresolvedEventArgs e);
        public delegate void LoadErrorHandler(object sender, LoadErrorEventArgs e);
        public delegate void SaveErrorHandler(object sender, SaveErrorEventArgs e);
        public delegate void MakeHashErrorHandler(object sender, MakeHashErrorEventArgs e);
        /// <summary>
        /// The events are static, so a handler receives them from every DependencyCache instance,
        /// with that instance as sender.
        /// </summary>
        public static event RootPathUnresolvedHandler RootPathUnresolved;
        public static event LoadErrorHandler LoadError;
        public static event SaveErrorHandler SaveError;
        public static event MakeHashErrorHandler MakeHashError;

        private void OnRootPathUnresolved()
        {
            RootPathUnresolved?.Invoke(this, new RootPathUnresolvedEventArgs());
        }

        private void OnLoadError(string message)
        {
            LoadError?.Invoke(this, new LoadErrorEventArgs(message));
        }

        private void OnSaveError(string message)
        {
            SaveError?.Invoke(this, new SaveErrorEventArgs(message));
        }

        private void OnMakeHashError(string message)
        {
            MakeHashError?.Invoke(this, new MakeHashErrorEventArgs(message));
        }

        /// <summary>
        /// Source file path to its record; AddDependencies replaces single entries and TryLoad
        /// replaces the whole dictionary.
        /// </summary>
        private ConcurrentDictionary<string, DependencyData> _records = new ConcurrentDictionary<string, DependencyData>(OSDependentPathComparer);

        public DependencyCache(string projectFileName, string projectRootDir, string dependencyCacheRoot = null, string dependencyCacheSourcesRoot = null)
        {
            ProjectFileName = projectFileName;

            _dependencyCacheSourcesRoot = PathUtils.NormalizePath(dependencyCacheSourcesRoot);
            // The trailing separator makes the root read as a directory for Path.Combine and
            // relative paths, e.g. 'C:\src' becomes 'C:\src\'.
            if (_dependencyCacheSourcesRoot != null && !_dependencyCacheSourcesRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                _dependencyCacheSourcesRoot += Path.DirectorySeparatorChar;
            }

            // A blank cache root falls back to DependencyCacheSubdir inside the project directory,
            // e.g. project 'C:\p\a.vcxproj' gives C:\p, then DependencyCacheSubdir, then
            // 'a.vcxproj.deps.json'.
            if (string.IsNullOrWhiteSpace(dependencyCacheRoot))
            {
                _dependencyCacheDir = Path.Combine(projectRootDir, DependencyCacheSubdir);
            }
            else
            {
                _dependencyCacheDir = dependencyCacheRoot;
            }

            string filename = ProjectFileName + DependencyCacheExtension;
            DependencyCacheFilePath = Path.Combine(_dependencyCacheDir, filename);
        }

        /// <summary>
        /// Splits the project file path into its file name and directory for the main constructor.
        /// </summary>
        public DependencyCache(string projectFilePath, string dependencyCacheRoot = null, string dependencyCacheSourcesRoot = null) :
            this(Path.GetFileName(projectFilePath),
                 Path.GetDirectoryName(projectFilePath),
                 dependencyCacheRoot,
                 dependencyCacheSourcesRoot)
        { }

        private readonly IList<string> _sourceFiles = new List<string>();
        private readonly bool _appendHashToCache;

        /// <summary>
        /// The cache of a project's source files, as the command line keeps it: with
        /// <paramref name="appendHashToCache"/> each source file's record is saved with the hash of its content.
        /// <paramref name="trackPropertyHashes"/> and <paramref name="isUpdateDepCache"/> are taken as the callers
        /// hand them; no member reads them yet.
        /// </summary>
        public DependencyCache(string projectFilePath, IList<string> sourceFiles, string dependencyCacheRoot, string dependencyCacheSourcesRoot,
                               bool appendHashToCache, bool trackPropertyHashes, bool isUpdateDepCache) :
            this(projectFilePath, dependencyCacheRoot, dependencyCacheSourcesRoot)
        {
            // A null list becomes empty, so AppendHashes then hashes nothing.
            _sourceFiles = sourceFiles ?? new List<string>();
            _appendHashToCache = appendHashToCache;
        }

        /// <summary>
        /// Checks the sources root against the cache before a run: a saved cache with relative paths needs one, and a
        /// given one must be an existing directory.
        /// </summary>
        public ValidationResult ValidateFilePath()
        {
            if (string.IsNullOrWhiteSpace(_dependencyCacheSourcesRoot))
            {
                try
                {
                    // Only scans the raw text for the marker, without parsing JSON; an IOException
                    // while reading is reported through LoadError and the result stays Success.
                    if (File.Exists(DependencyCacheFilePath) && File.ReadAllText(DependencyCacheFilePath).Contains(RelativePathMarker))
                    {
                        return ValidationResult.DepCacheSourceRootNotSpecified;
                    }
                }
                catch (IOException e)
                {
                    OnLoadError(e.Message);
                }

                return ValidationResult.Success;
            }

            // With a root given, the saved file isn't read; only the root directory's existence is
            // checked.
            return Directory.Exists(_dependencyCacheSourcesRoot) ? ValidationResult.Success : ValidationResult.DepCacheSourceRootNotCorrect;
        }

        /// <summary>
        /// For each listed source file that has a record, stores the MD5 of its current content as
        /// uppercase hex with BitConverter's hyphens removed, e.g. '0A-1B-…' becomes '0A1B…'. Files
        /// without a record are skipped, the lookup using the records' path comparer; an I/O or
        /// access error keeps that record's earlier hash and raises MakeHashError.
        /// </summary>
        private void AppendHashes()
        {
            foreach (var sourceFile in _sourceFiles)
            {
                if (!_records.TryGetValue(sourceFile, out DependencyData data))
                {
                    continue;
                }

                try
                {
                    using (var md5 = System.Security.Cryptography.MD5.Create())
                    using (var stream = File.OpenRead(sourceFile))
                    {
                        data.Hash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    OnMakeHashError(e.Message);
                }
            }
        }

        /// <summary>
        /// Replaces any earlier record for the file, dropping its hash too; paths are stored as
        /// passed, so lookups only match when callers normalize paths the same way.
        /// </summary>
        public void AddDependencies(string normalizedSourceFilePath, IEnumerable<string> normalizedDependencies)
        {
            _records[normalizedSourceFilePath] = new DependencyData(normalizedDependencies);
        }

        /// <summary>
        /// False both when the file has no record and when none of the candidates is among its
        /// dependencies.
        /// </summary>
        public bool DependsOnAny(string sourceFilePath, IEnumerable<string> dependencyCandidates)
        {
            return _records.TryGetValue(sourceFilePath, out DependencyData data) && data.DependsOnAny(dependencyCandidates);
        }

        public void Save()
        {
            // Hashes are attached before writing so they go into the same file.
            if (_appendHashToCache)
            {
                AppendHashes();
            }

            try
            {
                // Creates the cache directory if missing; any exception from here on is reported
                // through SaveError instead of being thrown.
                Directory.CreateDirectory(_dependencyCacheDir);

                if (string.IsNullOrWhiteSpace(_dependencyCacheSourcesRoot))
                {
                    // Without a root, records are written as a JSON array of key/value pairs with
                    // paths as they are, the same shape TryLoad reads back.
                    File.WriteAllText(DependencyCacheFilePath, JsonConvert.SerializeObject(_records.ToArray()));
                }
                else
                {
                    var recordsWithRelativeRoot = new ConcurrentDictionary<string, DependencyData>(OSDependentPathComparer);
                    foreach (var record in _records)
                    {
                        var relativeRecordKey = record.Key;
                        // An already marked key is kept; otherwise, when ConstructRelativePath
                        // relates it to the root, it becomes the marker plus the relative path,
                        // e.g. 'C:\src\a\b.cpp' under root 'C:\src\' with relative path 'a\b.cpp'
                        // gives '|?|a\b.cpp'. Paths it can't relate stay absolute.
                        if (!relativeRecordKey.StartsWith(RelativePathMarker) &&
                            PathUtils.ConstructRelativePath(_dependencyCacheSourcesRoot, record.Key, out string relativePath1))
                        {
                            relativeRecordKey = RelativePathMarker + relativePath1;
                        }

                        var dependenciesWithRelativeRoot = new ConcurrentDictionary<string, byte>(OSDependentPathComparer);
                        foreach (var relativeDependency in record.Value.Dependencies)
                        {
                            var relativeDependencyKey = relativeDependency.Key;
                            if (!relativeDependencyKey.StartsWith(RelativePathMarker) &&
                                PathUtils.ConstructRelativePath(_dependencyCacheSourcesRoot, relativeDependency.Key, out string relativePath2))
                            {
                                relativeDependencyKey = RelativePathMarker + relativePath2;
                            }

                            // Dependencies that end up with the same key under the comparer merge
                            // into one entry.
                            dependenciesWithRelativeRoot[relativeDependencyKey] = 0;
                        }

                        // A separate record is written out, so after Save the in-memory
                        // dependency keys still hold the paths as they were added.
                        recordsWithRelativeRoot[relativeRecordKey] = new DependencyData(dependenciesWithRelativeRoot.Keys) { Hash = record.Value.Hash };
                    }

                    File.WriteAllText(DependencyCacheFilePath, JsonConvert.SerializeObject(recordsWithRelativeRoot.ToArray()));
                }
            }
            catch (Exception e)
            {
                OnSaveError(e.Message);
            }
        }

        /// <summary>
        /// Returns false and keeps the current records when the file is missing, blank or fails to
        /// parse; on success all records are replaced by the file's content, not merged.
        /// </summary>
        public bool TryLoad()
        {
            try
            {
                if (!File.Exists(DependencyCacheFilePath))
                {
                    return false;
                }

                string cacheAsString = File.ReadAllText(DependencyCacheFilePath);
                if (string.IsNullOrWhiteSpace(cacheAsString))
                {
                    return false;
                }

                _records = new ConcurrentDictionary<string, DependencyData>(
                    JsonConvert.DeserializeObject<KeyValuePair<string, DependencyData>[]>(cacheAsString), OSDependentPathComparer);

                // Without a root, marked paths are kept as they are and RootPathUnresolved is
                // raised once if any key or dependency carries the marker; absolute-path lookups
                // won't match those entries.
                if (string.IsNullOrWhiteSpace(_dependencyCacheSourcesRoot))
                {
                    if (_records.Any(
                        record => record.Key.StartsWith(RelativePathMarker) ||
                                  record.Value.Dependencies.Any(dep => dep.Key.StartsWith(RelativePathMarker))))
                    {
                        OnRootPathUnresolved();
                    }
                }
                else
                {
                    var recordsWithRoot = new ConcurrentDictionary<string, DependencyData>(OSDependentPathComparer);
                    foreach (var record in _records)
                    {
                        var recordWithRootKey = record.Key;
                        if (recordWithRootKey.StartsWith(RelativePathMarker))
                        {
                            // Replace strips the marker and Path.Combine joins the rest onto the
                            // root, e.g. '|?|a\b.cpp' with root 'C:\src\' gives 'C:\src\a\b.cpp';
                            // unmarked keys stay as loaded.
                            recordWithRootKey = Path.Combine(_dependencyCacheSourcesRoot, record.Key.Replace(RelativePathMarker, string.Empty));
                        }

                        var dependenciesWithRoot = new ConcurrentDictionary<string, byte>(OSDependentPathComparer);
                        foreach (var relativeDependency in record.Value.Dependencies)
                        {
                            var dependencyKeyWithRoot = relativeDependency.Key;
                            if (dependencyKeyWithRoot.StartsWith(RelativePathMarker))
                            {
                                dependencyKeyWithRoot = Path.Combine(_dependencyCacheSourcesRoot, relativeDependency.Key.Replace(RelativePathMarker, string.Empty));
                            }

                            dependenciesWithRoot[dependencyKeyWithRoot] = 0;
                        }

                        // The loaded record object is reused, so its Hash carries over to the
                        // rebuilt entry.
                        record.Value.Dependencies = dependenciesWithRoot;
                        recordsWithRoot[recordWithRootKey] = record.Value;
                    }

                    _records = recordsWithRoot;
                }

                return true;
            }
            catch (Exception e) when (e is JsonException || e is IOException)
            {
                OnLoadError(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Checks only the source file keys, not any record's dependencies, by a linear scan with
        /// the path comparer.
        /// </summary>
        public bool HasDependency(string dependency)
        {
            return _records.Keys.Contains(dependency, OSDependentPathComparer);
        }
    }
}
