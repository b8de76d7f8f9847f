/*
 * Keeps, for one project, a map from each source file path to the set of paths it depends on, and
 * stores it as a JSON array of key/value pairs in a ".deps.json" file. Callers fill the map with
 * AddDependencies, query it with DependsOnAny or HasDependency, and persist it with Save; TryLoad
 * replaces the map with the file's contents. When a sources root is given, Save writes paths under
 * that root as marker-prefixed relative paths and TryLoad joins them back onto the root. Errors
 * from saving, and JSON or I/O errors from loading, are raised through static events instead of
 * being thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
    public class DependencyCache
    {
        /// <summary>
        /// Keys use the OS-dependent path comparer. The field is not readonly because TryLoad swaps
        /// in a new dictionary.
        /// </summary>
        private ConcurrentDictionary<string, DependencyData> _records =
            new ConcurrentDictionary<string, DependencyData>(EnvironmentUtils.OSDependentPathComparer);

        public readonly string DependencyCacheFilePath;

        public readonly string ProjectFileName;

        private const string DependencyCacheExtension = ".deps.json";
        private const string DependencyCacheSubdir = ".evbenor-studio";
        /// <summary>
        /// Prefix that marks a stored path as relative to the sources root. TryLoad turns a marked
        /// path back into a full one by removing the marker and combining the rest with the root.
        /// </summary>
        private const string RelativePathMarker = "|?|";
        /// <summary>
        /// Normalized and always ending in a directory separator when set; a null or blank value
        /// means Save writes paths unchanged.
        /// </summary>
        private readonly string _dependencyCacheSourcesRoot;
        private readonly string _dependencyCacheDir;

        /// <summary>
        /// These events are static, so one handler hears every instance; the instance is passed as
        /// the sender.
        /// </summary>
        public static event RootPathUnresolvedHandler RootPathUnresolved;
        public static event LoadErrorHandler LoadError;
        public static event SaveErrorHandler SaveError;

        public DependencyCache(string projectFileName,
            string projectRootDir,
            string dependencyCacheRoot = null,
            string dependencyCacheSourcesRoot = null)
        {
            ProjectFileName = projectFileName;
            // The separator is appended so that relative paths and Path.Combine join on a clean
            // boundary, e.g. "C:\src" becomes "C:\src\".
            _dependencyCacheSourcesRoot = PathUtils.NormalizePath(dependencyCacheSourcesRoot);
            if (_dependencyCacheSourcesRoot != null && !_dependencyCacheSourcesRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                _dependencyCacheSourcesRoot += Path.DirectorySeparatorChar;

            // With no cache root given, the cache goes to the ".evbenor-studio" folder under the
            // project directory, e.g. "C:\p\.evbenor-studio\App.vcxproj.deps.json".
            _dependencyCacheDir = string.IsNullOrWhiteSpace(dependencyCacheRoot) ? Path.Combine(projectRootDir, DependencyCacheSubdir) : dependencyCacheRoot;

            var dependencyCacheFileName = ProjectFileName + DependencyCacheExtension;
            DependencyCacheFilePath = Path.Combine(_dependencyCacheDir, dependencyCacheFileName);
        }

        /// <summary>
        /// Splits a full project path into the file name and its directory and passes them to the
        /// main constructor.
        /// </summary>
        public DependencyCache(string projectFilePath,
            string dependencyCacheRoot = null,
            string dependencyCacheSourcesRoot = null)
            : this(Path.GetFileName(projectFilePath), Path.GetDirectoryName(projectFilePath), dependencyCacheRoot, dependencyCacheSourcesRoot)
        {
        }

        /// <summary>
        /// Replaces any set already stored for this source. Paths are matched exactly as given,
        /// apart from the comparer's rules, so callers pass normalized paths.
        /// </summary>
        public void AddDependencies(string normalizedSourceFilePath, IEnumerable<string> normalizedDependencies)
        {
            _records[normalizedSourceFilePath] = new DependencyData(normalizedDependencies);
        }

        /// <summary>
        /// Returns false when the source has no record; otherwise returns true as soon as one
        /// candidate is in its set.
        /// </summary>
        public bool DependsOnAny(string sourceFilePath, IEnumerable<string> dependencyCandidates)
        {
            return _records.TryGetValue(sourceFilePath, out var dependencies) &&
                dependencies.DependsOnAny(dependencyCandidates);
        }

        public void Save()
        {
            try
            {
                Directory.CreateDirectory(_dependencyCacheDir);

                // With no sources root, the in-memory pairs are serialized exactly as they are.
                if (string.IsNullOrWhiteSpace(_dependencyCacheSourcesRoot))
                {
                    File.WriteAllText(DependencyCacheFilePath, JsonConvert.SerializeObject(_records.ToArray()));
                    return;
                }

                var relativeRecords =
                    new ConcurrentDictionary<string, DependencyData>(EnvironmentUtils.OSDependentPathComparer);

                foreach (var record in _records)
                {
                    var sourcePath = record.Key;

                    // A key that already carries the marker is kept. Any other key becomes
                    // relative only when ConstructRelativePath succeeds, so paths outside the root
                    // stay absolute.
                    if (!sourcePath.StartsWith(RelativePathMarker))
                    {
                        if (PathUtils.ConstructRelativePath(_dependencyCacheSourcesRoot, record.Key, out var relativeSourcePath))
                            sourcePath = RelativePathMarker + relativeSourcePath;
                    }

                    var relativeDependencies =
                        new ConcurrentDictionary<string, byte>(EnvironmentUtils.OSDependentPathComparer);

                    foreach (var dependency in record.Value.Dependencies)
                    {
                        var depPath = dependency.Key;
                        if (!depPath.StartsWith(RelativePathMarker))
                        {
                            if (PathUtils.ConstructRelativePath(_dependencyCacheSourcesRoot, dependency.Key, out var relativeDepPath))
                                depPath = RelativePathMarker + relativeDepPath;
                        }

                        // Only the key matters; the dictionary is used as a set, and a repeated
                        // path collapses into one entry.
                        relativeDependencies[depPath] = default(byte);
                    }

                    // A separate record is written out, so after Save the cached sets still hold
                    // the paths as they were added.
                    relativeRecords[sourcePath] = new DependencyData(relativeDependencies.Keys);
                }

                File.WriteAllText(DependencyCacheFilePath, JsonConvert.SerializeObject(relativeRecords.ToArray()));
            }
            catch (Exception ex)
            {
                // Any exception, including one from creating the directory, ends the save with
                // only a SaveError event, and the file may be left unwritten.
                OnSaveError(ex.Message);
            }
        }

        /// <summary>
        /// true - deps. info have been loaded successfully
        /// false - deps. info is outdated
        /// </summary>
        public bool TryLoad()
        {
            try
            {
                // A missing or blank file returns false and raises no event.
                if (!File.Exists(DependencyCacheFilePath))
                    return false;

                var content = File.ReadAllText(DependencyCacheFilePath);
                if (string.IsNullOrWhiteSpace(content))
                    return false;

                // The new map replaces the current one before any marked paths are resolved.
                _records = new ConcurrentDictionary<string, DependencyData>(
                    JsonConvert.DeserializeObject<KeyValuePair<string, DependencyData>[]>(content), EnvironmentUtils.OSDependentPathComparer);

                if (string.IsNullOrWhiteSpace(_dependencyCacheSourcesRoot))
                {
                    // With no root, marked paths cannot be resolved. The event is raised, but the
                    // load still counts as successful and the entries keep their markers.
                    if (_records.Any(record => record.Key.StartsWith(RelativePathMarker) ||
                            record.Value.Dependencies.Any(dep => dep.Key.StartsWith(RelativePathMarker))))
                    {
                        OnRootPathUnresolved();
                    }
                    return true;
                }

                var restoredRecords = new ConcurrentDictionary<string, DependencyData>(EnvironmentUtils.OSDependentPathComparer);
                foreach (var record in _records)
                {
                    var sourcePath = record.Key;
                    // For example, root "C:\src\" and key "|?|a\b.cpp" become "C:\src\a\b.cpp".
                    if (sourcePath.StartsWith(RelativePathMarker))
                        sourcePath = Path.Combine(_dependencyCacheSourcesRoot, record.Key.Replace(RelativePathMarker, string.Empty));

                    var restoredDependencies =
                        new ConcurrentDictionary<string, byte>(EnvironmentUtils.OSDependentPathComparer);

                    foreach (var dependency in record.Value.Dependencies)
                    {
                        var depPath = dependency.Key;
                        if (depPath.StartsWith(RelativePathMarker))
                            depPath = Path.Combine(_dependencyCacheSourcesRoot,
                                dependency.Key.Replace(RelativePathMarker, string.Empty));

                        restoredDependencies[depPath] = default(byte);
                    }

                    // The loaded DependencyData object is reused, and only its set is replaced by
                    // the resolved one.
                    record.Value.Dependencies = restoredDependencies;
                    restoredRecords[sourcePath] = record.Value;
                }

                _records = restoredRecords;

                return true;
            }
            catch (Exception ex) when (ex is JsonException || ex is IOException)
            {
                OnLoadError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Normalized paths are expected
        /// </summary>
        public bool HasDependency(string dependency)
        {
            // Looks only at the source-file keys, not inside the dependency sets, and compares
            // them with the path comparer.
            return _records.Keys.Contains(dependency, EnvironmentUtils.OSDependentPathComparer);
        }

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

        /// <summary>
        /// One source's dependency set, stored as a concurrent dictionary whose byte values are
        /// never read and serialized under the "Dependencies" property.
        /// </summary>
        [JsonObject]
        private sealed class DependencyData
        {
            private const string DependenciesJsonProperty = nameof(Dependencies);

            [JsonProperty(DependenciesJsonProperty)]
            public ConcurrentDictionary<string, byte> Dependencies { get; set; }

            /// <summary>
            /// Duplicates are removed with the path comparer first, because the
            /// ConcurrentDictionary constructor throws on a repeated key.
            /// </summary>
            internal DependencyData(IEnumerable<string> dependencies)
                : this(dependencies.Distinct(EnvironmentUtils.OSDependentPathComparer).Select(dep => new KeyValuePair<string, byte>(dep, default(byte))))
            {
            }

            /// <summary>
            /// Json.NET uses this constructor with a plain Dictionary, and its entries are copied
            /// into a concurrent dictionary that uses the path comparer.
            /// </summary>
            [JsonConstructor]
            private DependencyData([JsonProperty(DependenciesJsonProperty)] Dictionary<string, byte> dependencies)
                : this(dependencies as IEnumerable<KeyValuePair<string, byte>>)
            {
            }

            private DependencyData(IEnumerable<KeyValuePair<string, byte>> dependencies)
            {
                Dependencies = new ConcurrentDictionary<string, byte>(dependencies, EnvironmentUtils.OSDependentPathComparer);
            }

            internal bool DependsOnAny(IEnumerable<string> depsCandidates)
            {
                // Null candidates are skipped because TryGetValue throws on a null key.
                return depsCandidates.Any(dc => dc != null && Dependencies.TryGetValue(dc, out _));
            }
        }

        public delegate void RootPathUnresolvedHandler(object sender, RootPathUnresolvedEventArgs e);
        /// <summary>
        /// Base for the event arguments. Message holds the exception text for load and save errors
        /// and is empty for RootPathUnresolved.
        /// </summary>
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
            public RootPathUnresolvedEventArgs()
                : base("")
            {
            }
        }

        public delegate void LoadErrorHandler(object sender, LoadErrorEventArgs e);
        public class LoadErrorEventArgs : DependencyCacheEventArgs
        {
            public LoadErrorEventArgs(string message)
                : base(message)
            {
            }
        }

        public delegate void SaveErrorHandler(object sender, SaveErrorEventArgs e);
        public class SaveErrorEventArgs : DependencyCacheEventArgs
        {
            public SaveErrorEventArgs(string message)
                : base(message)
            {
            }
        }
    }
}
