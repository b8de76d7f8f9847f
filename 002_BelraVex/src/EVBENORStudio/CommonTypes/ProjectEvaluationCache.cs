/*
 * Caches MSBuild evaluation results for the current solution and its projects, which it gets by
 * running a command-line helper process and deserializing the XML the helper prints. A lazily
 * built SolutionCache holds the solution's suppress-file paths and a map of project results. Each
 * entry is paired with a FileSystemWatcher on the file it came from. When the solution file
 * changes, the whole Lazy is swapped for a new one. When a project file changes, only that
 * project's entry is dropped, so the next GetResultForProject call evaluates it again.
 * SetSolutionAndConfiguration resets the cache when the solution, platform or configuration
 * changes.
 */
using Microsoft.Build.Evaluation;
using BelraVex.ObmeRix.ProcessesMessages;
using BelraVex.ObmeRix.Suppression;
using BelraVex.ObmeRix.UI.DynamicErrorList;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace BelraVex.ObmeRix.CommonTypes
{
    internal static class ProjectEvaluationCache
    {
        /// <summary>
        /// Raised with a null sender, since the class is static, whenever evaluation errors are
        /// reported (see GetResultsFromExternal).
        /// </summary>
        public static event EventHandler<ProjectEvaluationErrorEventArgs> ErrorOnProjectEvaluation;
        /// <summary>
        /// These three fields are read each time the cache is built; a blank solution path makes
        /// GenerateResultsForSolution ask the plugin for the values and write them back here.
        /// </summary>
        private static string _solutionPath;
        private static string _configuration;
        private static string _platform;

        /// <summary>
        /// Holds one watcher plus the suppress-file list for the solution, and a watcher plus
        /// result for each project, keyed by path under the OS-dependent comparer.
        /// </summary>
        private sealed class SolutionCache
        {
            public Tuple<FileSystemWatcher, IEnumerable<string>> SlnCache { get; private set; }
            public ConcurrentDictionary<string, Tuple<FileSystemWatcher, ProjectEvaluationResult>> ProjectsCache { get; private set; }

            public SolutionCache()
            {
                // Empty state used when no solution path is known: no solution watcher (null) and
                // no suppress files, which DisableFileSystemWatchersEvents tolerates.
                SlnCache = new Tuple<FileSystemWatcher, IEnumerable<string>>(null, Enumerable.Empty<string>());
                ProjectsCache = new ConcurrentDictionary<string, Tuple<FileSystemWatcher, ProjectEvaluationResult>>(EnvironmentUtils.OSDependentPathComparer);
            }

            public SolutionCache(SolutionEvaluationResult slnEvalResult) : this()
            {
                // The solution watcher is built from the static _solutionPath, not from
                // slnEvalResult, so that field must already hold the evaluated solution's path.
                SlnCache = new Tuple<FileSystemWatcher, IEnumerable<string>>(GenerateWatcherForSolution(), SuppressionUtils.GetSuppressFiles(slnEvalResult.SolutionItems));

                foreach (var projectEvalResult in slnEvalResult.ProjectResults)
                {
                    var projectPath = projectEvalResult.ProjectPath;
                    var newValue = new Tuple<FileSystemWatcher, ProjectEvaluationResult>(GenerateWatcherForProject(projectPath), projectEvalResult);
                    // If the helper reports the same project path twice, the later result wins and
                    // the earlier entry's watcher is switched off.
                    ProjectsCache.AddOrUpdate(projectPath, newValue, (key, oldVal) =>
                    {
                        oldVal.Item1.EnableRaisingEvents = false;
                        return newValue;
                    });
                }
            }

            /// <summary>
            /// Switches watchers off without removing entries, so a cache that has been replaced
            /// can no longer trigger rebuilds through its watchers.
            /// </summary>
            public void DisableFileSystemWatchersEvents()
            {
                if (SlnCache?.Item1 != null) SlnCache.Item1.EnableRaisingEvents = false;
                foreach (var item in ProjectsCache.Values)
                {
                    if (item?.Item1 != null) item.Item1.EnableRaisingEvents = false;
                }
            }
        }

        /// <summary>
        /// Null arguments become empty strings; an empty solution path makes the next build query
        /// the plugin for the active solution and configuration.
        /// </summary>
        public static void SetSolutionAndConfiguration(string solutionPath, string platform, string configuration)
        {
            _solutionPath = solutionPath ?? string.Empty;
            _platform = platform ?? string.Empty;
            _configuration = configuration ?? string.Empty;

            // Only a cache that was already built has live watchers to silence. The Lazy is
            // replaced either way, because one whose build threw stays unbuilt and would rethrow
            // that exception on every read.
            if (_cache.IsValueCreated)
            {
                var currentCache = _cache.Value;
                currentCache.DisableFileSystemWatchersEvents();
            }

            _cache = new Lazy<SolutionCache>(GenerateResultsForSolution);
        }

        /// <summary>
        /// Reading Value builds the cache on first use, which can start the helper process and
        /// block until it exits.
        /// </summary>
        public static IEnumerable<string> GetSolutionSuppressPaths()
        {
            return _cache.Value.SlnCache.Item2;
        }

        /// <summary>
        /// Starts from the empty cache and returns it unchanged if no solution path is available
        /// even after asking the plugin. Solution evaluation passes logEvaluationErrors as false
        /// and an empty property dictionary, so stderr text from this run raises no event and no
        /// SolutionDir/SolutionName are forwarded.
        /// </summary>
        private static SolutionCache GenerateResultsForSolution()
        {
            var result = new SolutionCache();
            if (string.IsNullOrWhiteSpace(_solutionPath))
            {
                ProcessingEngine.PluginInstance.GetActiveConfigurationAndPlatform(out string platform, out string configuration);

                var solutionFilename = ProcessingEngine.PluginInstance.GetProjectGroupFilename();
                _solutionPath = solutionFilename;
                _platform = platform;
                _configuration = configuration;
            }

            if (!string.IsNullOrWhiteSpace(_solutionPath))
            {
                result = new SolutionCache(GetResultsFromExternal(_solutionPath,
                    _platform,
                    _configuration,
                    false,
                    new Dictionary<string, string>()));
            }

            return result;
        }

        /// <summary>
        /// Because the handler receives _cache by ref, assigning cache replaces the shared field
        /// itself. GetSolutionSuppressPaths then reads the new Lazy, so the rebuild happens right
        /// here before the inter-project cache is refreshed. On failure the error is shown through
        /// the UI thread and a fresh Lazy is still installed, so a faulted one is not kept.
        /// </summary>
        private static FileSystemWatcher GenerateWatcherForSolution()
        {
            return GenerateWatcherForBuildProject(_solutionPath, (ref Lazy<SolutionCache> cache) =>
                {
                    try
                    {
                        var oldValue = cache;
                        oldValue.Value.DisableFileSystemWatchersEvents();

                        cache = new Lazy<SolutionCache>(GenerateResultsForSolution);
                        ProcessingEngine.RetiredMessageBase.RefreshInterProjectCache(
                            Enumerable.Empty<string>(), GetSolutionSuppressPaths());
                    }
                    catch (Exception ex)
                    {
                        Utility.CommonUIInvoke(DynamicErrorListControl.Instance, new Action(() =>
                        {
                            Utility.ProcessInternalError(ex);
                        }));
                        cache = new Lazy<SolutionCache>(GenerateResultsForSolution);
                    }
                });
        }

        /// <summary>
        /// Removes only this project's entry from whichever cache is current; the next
        /// GetResultForProject for that path evaluates it again and creates a new watcher.
        /// </summary>
        private static FileSystemWatcher GenerateWatcherForProject(string projectPath)
        {
            return GenerateWatcherForBuildProject(projectPath, (ref Lazy<SolutionCache> cache) =>
                {
                    try
                    {
                        var oldCache = cache;
                        oldCache.Value.ProjectsCache.TryRemove(projectPath, out var tup);
                    }
                    catch (Exception ex)
                    {
                        Utility.CommonUIInvoke(DynamicErrorListControl.Instance, new Action(() =>
                        {
                            Utility.ProcessInternalError(ex);
                        }));
                        cache = new Lazy<SolutionCache>(GenerateResultsForSolution);
                    }
                });
        }

        /// <summary>
        /// The ref parameter lets handlers replace the static _cache field rather than a local copy
        /// of it.
        /// </summary>
        private delegate void FileSystemWatcherAction(ref Lazy<SolutionCache> cache);
        /// <summary>
        /// Watches a single file: its directory is the watch root and its file name is the filter.
        /// Changes are noticed through file name, directory name, size and creation time;
        /// last-write time is not in the filter.
        /// </summary>
        private static FileSystemWatcher GenerateWatcherForBuildProject(string watchedFile, FileSystemWatcherAction handlerAction)
        {
            try
            {
                var watcher = new FileSystemWatcher(Path.GetDirectoryName(watchedFile), Path.GetFileName(watchedFile));
                watcher.NotifyFilter =
                    NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.CreationTime;
                watcher.EnableRaisingEvents = true;
                watcher.InternalBufferSize = 16 * 1024;
                watcher.IncludeSubdirectories = false;
                // The firing watcher is turned off before the action runs, so it reacts once and
                // then stays off; a working watcher comes back only with a rebuilt entry.
                FileSystemEventHandler handler = (object sender, FileSystemEventArgs e) =>
                {
                    var currentWatcher = (FileSystemWatcher)sender;
                    currentWatcher.EnableRaisingEvents = false;
                    handlerAction.Invoke(ref _cache);
                };
                watcher.Changed += handler;
                watcher.Deleted += handler;
                watcher.Created += handler;
                // Renamed has its own delegate type, so it is adapted to the shared handler.
                watcher.Renamed += (object sender, RenamedEventArgs e) =>
                {
                    handler.Invoke(sender, e);
                };
                return watcher;
            }
            catch (Exception ex)
            {
                // Bad paths, such as one without a directory, come back as EVBENORStudioException
                // naming the file.
                throw new EVBENORStudioException(string.Format(Resources.InvalidPathForFileWatcher, watchedFile), ex);
            }
        }

        /// <summary>
        /// On a hit, an Unsupported result is returned as null but stays cached, so it is not
        /// evaluated again. On a miss, globalProperties must contain Platform and Configuration
        /// keys. Only the first project result is used, and it is cached together with a new
        /// watcher even when it is Unsupported.
        /// </summary>
        public static ProjectEvaluationResult GetResultForProject(string projectPath, IDictionary<string, string> globalProperties, ProjectCollection projectCollection = null, bool logEvaluationErrors = true)
        {
            ProjectEvaluationResult result = null;
            if (_cache.Value.ProjectsCache.TryGetValue(projectPath, out var tup))
            {
                result = tup.Item2.ProjectType == EvaluationProjectType.Unsupported ? null : tup.Item2;
            }
            else
            {
                result = GetResultsFromExternal(
                    projectPath,
                    globalProperties["Platform"],
                    globalProperties["Configuration"],
                    logEvaluationErrors,
                    globalProperties)
                    .ProjectResults.FirstOrDefault();

                if (result != null)
                {
                    var newValue = new Tuple<FileSystemWatcher, ProjectEvaluationResult>(GenerateWatcherForProject(projectPath), result);
                    // Another caller may have added the same path in the meantime; the older
                    // entry's watcher is then switched off and replaced.
                    _cache.Value.ProjectsCache.AddOrUpdate(projectPath, newValue, (key, oldValue) =>
                    {
                        oldValue.Item1.EnableRaisingEvents = false;
                        return newValue;
                    });

                    if (result.ProjectType == EvaluationProjectType.Unsupported)
                        result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Volatile because watcher callbacks on other threads replace this field while callers
        /// read it. Lazy's default mode runs the factory once per instance.
        /// </summary>
        private static volatile Lazy<SolutionCache> _cache = new Lazy<SolutionCache>(GenerateResultsForSolution);

        #region error handling

        private static void OnErrorOnProjectEvaluation(string errorMessage, string targetPath, Exception exception = null)
        {
            ErrorOnProjectEvaluation?.Invoke(null, new ProjectEvaluationErrorEventArgs(targetPath, errorMessage, exception));
        }

        #endregion error handling

        #region external process calls

        /// <summary>
        /// Text on the helper's error stream raises the event only when logEvaluationErrors is
        /// true. Blank output yields an empty result, so callers taking FirstOrDefault get null.
        /// XmlSerializer reports malformed or mismatched XML as InvalidOperationException, which is
        /// always reported with the backend-version message.
        /// </summary>
        private static SolutionEvaluationResult GetResultsFromExternal(
            string targetPath, 
            string platform, 
            string configuration,
            bool logEvaluationErrors,
            IDictionary<string, string> globalProperties)
        {
            var resultingXml = ParseProjectsExternal(targetPath, 
                platform, 
                configuration,
                out var errorOutput,
                globalProperties);
            var serializer = new XmlSerializer(typeof(SolutionEvaluationResult));
            if (logEvaluationErrors && !string.IsNullOrWhiteSpace(errorOutput))
                OnErrorOnProjectEvaluation(errorOutput, targetPath);

            if (string.IsNullOrWhiteSpace(resultingXml))
                return new SolutionEvaluationResult();
            
            try
            {
                return (SolutionEvaluationResult)serializer.Deserialize(new StringReader(resultingXml));
            }
            catch (InvalidOperationException)
            {
                OnErrorOnProjectEvaluation(Resources.ErrorBackendVersion, targetPath);
                return new SolutionEvaluationResult();
            }
        }

        /// <summary>
        /// Quotes a value using the Windows command-line rules. Backslashes stay literal unless a
        /// quote follows them. Before an embedded quote, each backslash is doubled and one more
        /// escapes the quote. Trailing backslashes are doubled because the closing quote follows
        /// them. For example, a\"b becomes "a\\\"b", C:\dir\ becomes "C:\dir\\", and null becomes
        /// "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var quoted = new StringBuilder("\"");
            var backslashes = 0;
            foreach (var ch in value ?? string.Empty)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (ch == '"')
                {
                    quoted.Append('\\', backslashes * 2 + 1);
                    quoted.Append('"');
                }
                else
                {
                    quoted.Append('\\', backslashes);
                    quoted.Append(ch);
                }
                backslashes = 0;
            }
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }

        /// <summary>
        /// Throws ArgumentException for a blank target. For targets other than .sln,
        /// globalProperties must be non-null. SolutionDir and SolutionName are forwarded as one
        /// '|'-joined argument only when both are non-blank.
        /// </summary>
        private static string ParseProjectsExternal(string targetPath, string platform, string configuration, out string errorOutput, IDictionary<string, string> globalProperties)
        {
            var arguments = "";
            if (string.IsNullOrWhiteSpace(targetPath)) throw new ArgumentException("Target path should not be empty.");
            arguments = $"-t {QuoteArgument(targetPath)} ";
            if (!string.IsNullOrWhiteSpace(platform))
                arguments += $"-p {QuoteArgument(platform)} ";
            if (!string.IsNullOrWhiteSpace(configuration))
                arguments += $"-c {QuoteArgument(configuration)} ";

            if (!Path.GetExtension(targetPath).Equals(".sln", StringComparison.InvariantCultureIgnoreCase))
            {
                //pass Solution properties to backend
                globalProperties.TryGetValue("SolutionDir", out var slnDir);
                globalProperties.TryGetValue("SolutionName", out var slnName);

                if (!string.IsNullOrWhiteSpace(slnDir) && !string.IsNullOrWhiteSpace(slnName))
                {
                    arguments += $"--msBuildProperties {QuoteArgument($"SolutionDir={slnDir}|SolutionName={slnName}")} ";
                }
            }

            arguments += "--parseProjectsMode";
            var startInfo = new ProcessStartInfo(Path.Combine(EnvironmentUtils.GetModuleDirectory(), "EVBENOR-Studio_Cmd.exe"))
            {
                Arguments = arguments,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardErrorEncoding = Encoding.UTF8,
                StandardOutputEncoding = Encoding.UTF8
            };
            var process = new Process
            {
                StartInfo = startInfo
            };
            var output = new StringBuilder();
            var error = new StringBuilder();
            // Standard output and standard error are collected separately. The final callback of
            // each stream carries null Data, which adds one empty line.
            DataReceivedEventHandler outputHandler = new DataReceivedEventHandler((sender, e) =>
            {
                output.AppendLine(e.Data);
            });
            DataReceivedEventHandler errorHandler = new DataReceivedEventHandler((sender, e) =>
            {
                error.AppendLine(e.Data);
            });
            process.OutputDataReceived += outputHandler;
            process.ErrorDataReceived += errorHandler;
            process.Start();
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();
            // Has no timeout, so it blocks until the helper exits. The parameterless overload also
            // waits for the asynchronous readers to finish, so both builders are complete
            // afterwards.
            process.WaitForExit();

            errorOutput = error.ToString();
            return output.ToString();
        }

        /// <summary>
        /// Each useful line has four '|'-separated fields: a project path, then three values stored
        /// as they are. Lines with any other field count, including stderr messages mixed into the
        /// same list, are skipped. A repeated normalized path makes Dictionary.Add throw.
        /// </summary>
        internal static IDictionary<string, Tuple<string, string, string>> GetProjectsFromSolution(string solutionPath, string platform, string configuration, out int parseSolutionExternalExitCode)
        {
            var result = new Dictionary<string, Tuple<string, string, string>>();
            var resultsFromExternal = ParseSolutionExternal(solutionPath, platform, configuration, out parseSolutionExternalExitCode);
            foreach (var line in resultsFromExternal)
            {
                if (!string.IsNullOrWhiteSpace(line))
                {
                    var splittedString = line.Split('|');
                    if (splittedString.Length == 4)
                    {
                        var projectPath = PathUtils.NormalizePath(splittedString[0]);
                        if (!string.IsNullOrWhiteSpace(projectPath))
                            result.Add(projectPath, new Tuple<string, string, string>(splittedString[1], splittedString[2], splittedString[3]));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike ParseProjectsExternal, a blank solution path just leaves out -t. Stdout and
        /// stderr share one list under a lock, because their callbacks can run on different
        /// threads. The null entries from end of stream are kept, and callers skip blank lines.
        /// </summary>
        private static List<string> ParseSolutionExternal(string solutionPath, string platform, string configuration, out int parseSolutionExternalExitCode)
        {
            var arguments = "";
            if (!string.IsNullOrWhiteSpace(solutionPath))
                arguments = $"-t {QuoteArgument(solutionPath)} ";
            if (!string.IsNullOrWhiteSpace(platform))
                arguments += $"-p {QuoteArgument(platform)} ";
            if (!string.IsNullOrWhiteSpace(configuration))
                arguments += $"-c {QuoteArgument(configuration)} ";
            arguments += "--parseSolutionMode";
            var startInfo = new ProcessStartInfo(Path.Combine(EnvironmentUtils.GetModuleDirectory(), "EVBENOR-Studio_Cmd.exe"))
            {
                Arguments = arguments,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardErrorEncoding = Encoding.UTF8,
                StandardOutputEncoding = Encoding.UTF8
            };
            var process = new Process
            {
                StartInfo = startInfo
            };
            var output = new List<string>();
            var locker = new object();
            DataReceivedEventHandler outputHandler = new DataReceivedEventHandler((sender, e) =>
            {
                lock (locker)
                {
                    output.Add(e.Data);
                }
            });
            process.OutputDataReceived += outputHandler;
            process.ErrorDataReceived += outputHandler;
            process.Start();
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();

            process.WaitForExit();
            parseSolutionExternalExitCode = process.ExitCode;

            return output;
        }
        #endregion external process calls
    }
}
