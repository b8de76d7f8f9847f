/*
 * Works out which source files of a C# or C++ project, or of every project in a solution, need
 * analysis again, and keeps those lists between runs in a per-project XML file under
 * DefaultIntermediateFilesDir beside each project. GetModifiedFiles is the entry point: it
 * evaluates each project through ProjectEvaluationCache, then picks changed files by timestamps
 * for .csproj or by MSBuild tracking logs for .vcxproj, and saves or reads the XML data depending
 * on the mode. Every project whose files it returns is also remembered in a shared static map.
 * DeleteTemporaryFiles later uses that map to strip those configurations from the saved files, so
 * it should run after GetModifiedFiles.
 */
namespace BelraVex.ObmeRix.Analyzer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Serialization;

    using Microsoft.Build.Evaluation;
    using Microsoft.Build.Utilities;

    using BelraVex.ObmeRix.CommonTypes;
    using BelraVex.ObmeRix.UI;
    using BelraVex.ObmeRix.UI.DynamicErrorList;
    using Resources = BelraVex.ObmeRix.Resources;

    public static class IncrementalAnalysisManager
    {
        /// <summary>
        /// Wildcard masks for Directory.GetFiles that pick the compiler's tracking logs, e.g.
        /// CL.write.1.tlog or CL.read.1.tlog, in the top level of the tracking-log directory.
        /// </summary>
        private const string TLogWritePrefix = "CL.*write.*.tlog";
        private const string TLogReadPrefix = "CL.*read.*.tlog";
        public const string DefaultIntermediateFilesDir = ".pvs-studio";
        /// <summary>
        /// Passed to ProjectEvaluationCache on every evaluation, and unloaded at the start of
        /// GetModifiedFiles only when it is not null.
        /// </summary>
        private static readonly Microsoft.Build.Evaluation.ProjectCollection LocalProjectCollection = null;
        /// <summary>
        /// Shared by the save, read and delete paths so every intermediate file is written and
        /// parsed with the same IncrementalAnalysisData layout.
        /// </summary>
        private static readonly XmlSerializer Serializer =  new XmlSerializer(typeof(IncrementalAnalysisData));
        /// <summary>
        /// Filled by AppendFilesToMap during GetModifiedFiles and read by DeleteTemporaryFiles.
        /// </summary>
        private static Dictionary<string, ProjectConfiguration> _localProjectToConfigurationMap =
            new Dictionary<string, ProjectConfiguration>(EnvironmentUtils.OSDependentPathComparer);
        /// <summary>
        /// Raised with a null sender, e.g. when a multi-target project is met; processing of that
        /// project still goes on after the event.
        /// </summary>
        internal static event EventHandler<IncrementalAnalysisProjectProcessingErrorEventArgs> ErrorOnProjectProcessing;

        private static void OnProjectProcessingError(string errorMessage, string projectName)
        {
            IncrementalAnalysisManager.ErrorOnProjectProcessing?.Invoke(null, new IncrementalAnalysisProjectProcessingErrorEventArgs(projectName, errorMessage));
        }

        /// <summary>
        /// Only the file name is hashed, not its directory, because the data file already sits in a
        /// folder next to the project; the hash becomes that data file's name.
        /// </summary>
        internal static string GetProjectFileNameHash(string projectFullPath)
        {
            return Path.GetFileName(projectFullPath).GetMD5();
        }

        /// <summary>
        /// Returns a map from each normalized project path to its files to analyze; an empty map
        /// means nothing to do or an unsupported target. In Scan and AppendScan modes the files are
        /// also saved; in Analyze mode they are read back from a save made earlier.
        /// </summary>
        public static Dictionary<string, IEnumerable<string>> GetModifiedFiles(
            string targetPath,
            string platform,
            string configuration,
            IDictionary<string, string> msbuildProperties,
            IncrementalAnalysisMode mode,
            out int parseSolutionExternalExitCode)
        {
            var result = new Dictionary<string, IEnumerable<string>>(EnvironmentUtils.OSDependentPathComparer);
            // Stays 0 unless the solution branch sets it through GetProjectsFromSolution.
            parseSolutionExternalExitCode = 0;
            // Reset on every call, so DeleteTemporaryFiles only acts on projects found by the
            // latest call.
            _localProjectToConfigurationMap = new Dictionary<string, ProjectConfiguration>(EnvironmentUtils.OSDependentPathComparer);
            if (mode == IncrementalAnalysisMode.NoIncrementalAnalysis)
            {
                return result;
            }

            if (IncrementalAnalysisManager.LocalProjectCollection != null)
            {
                IncrementalAnalysisManager.LocalProjectCollection.UnloadAllProjects();
            }

            var targetPathExtension = Path.GetExtension(targetPath);
            // A target with no extension cannot be told apart as a solution or a project, so it is
            // refused before any evaluation.
            if (string.IsNullOrWhiteSpace(targetPathExtension))
            {
                throw new ArgumentException(string.Format(Resources.ErrorMessageUnsupportedFileExtension, targetPath), nameof(targetPath));
            }

            if (EnvironmentUtils.IsWindows)
            {
                // On Windows the names are lower-cased so later lookups see one spelling; other
                // systems keep the case given.
                platform = platform?.ToLower();
                configuration = configuration?.ToLower();
            }

            if (!Path.IsPathRooted(targetPath))
            {
                targetPath = PathUtils.NormalizePath(targetPath);
            }

            switch (targetPathExtension.ToLower())
            {
                case ".sln":
                case ".slnx":
                case ".slnf":
                {
                    // enumerate projects from solution
                    var projects = ProjectEvaluationCache.GetProjectsFromSolution(targetPath, platform, configuration, out parseSolutionExternalExitCode);
                    // Scan modes compute files afresh; only Scan and AppendScan persist them,
                    // while ScanAndAnalyze and Plugin use the result for this run only.
                    if (mode == IncrementalAnalysisMode.Scan
                        || mode == IncrementalAnalysisMode.AppendScan
                        || mode == IncrementalAnalysisMode.ScanAndAnalyze
                        || mode == IncrementalAnalysisMode.Plugin)
                    {
                        // Each key is a project path and its value holds the platform (Item1) and
                        // configuration (Item2) that the solution maps it to.
                        foreach (var projectIt in projects)
                        {
                            // recalculate and save intermediate file
                            var incrementalAnalysisData = DetermineFilesForIncrementalAnalysis(projectIt.Key, projectIt.Value.Item1, projectIt.Value.Item2, msbuildProperties);
                            if (incrementalAnalysisData == null)
                            {
                                continue;
                            }

                            // A project whose configuration exists but has no files is skipped; a
                            // missing configuration gives null here and falls through to
                            // AppendFilesToMap, which ignores it.
                            if (incrementalAnalysisData.GetProjectConfiguration(projectIt.Value.Item1, projectIt.Value.Item2)?.Files.Any() == false)
                            {
                                continue;
                            }

                            AppendFilesToMap(projectIt.Key, incrementalAnalysisData.GetProjectConfiguration(projectIt.Value.Item1, projectIt.Value.Item2), result);
                            if (mode == IncrementalAnalysisMode.Scan || mode == IncrementalAnalysisMode.AppendScan)
                            {
                                var targetDir = Path.Combine(Path.GetDirectoryName(projectIt.Key), DefaultIntermediateFilesDir);
                                SaveIncrementalAnalysisData(targetDir, incrementalAnalysisData, mode, projectIt.Value.Item1, projectIt.Value.Item2);
                            }
                        }
                    }
                    else if (mode == IncrementalAnalysisMode.Analyze)
                    {
                        // Analyze mode does no scan: it uses whatever an earlier Scan saved for
                        // the same platform and configuration, and a project with no saved data
                        // adds nothing.
                        foreach (var projectIt in projects)
                        {
                            // reuse intermediate file
                            var targetDir = Path.Combine(Path.GetDirectoryName(projectIt.Key), DefaultIntermediateFilesDir);
                            AppendFilesToMap(projectIt.Key, ReadProjectConfiguration(targetDir, GetProjectFileNameHash(projectIt.Key), projectIt.Value.Item1, projectIt.Value.Item2), result);
                        }
                    }

                    break;
                }

                case ".csproj":
                case ".vcxproj":
                {
                    // A single project has no solution to supply a configuration, so both values
                    // must be given by the caller.
                    if (string.IsNullOrWhiteSpace(platform) || string.IsNullOrWhiteSpace(configuration))
                    {
                        throw new IncrementalAnalysisManagerException(Resources.ErrorMessagePlatformOrConfigurationWereNotSpecifiedForIncrementalAnalysis, Path.GetFileName(targetPath));
                    }

                    // Spaces are removed, so "Any CPU" becomes "AnyCPU" before evaluation and
                    // before it becomes part of the saved data.
                    platform = platform.Replace(" ", "");
                    if (mode == IncrementalAnalysisMode.Scan
                        || mode == IncrementalAnalysisMode.AppendScan
                        || mode == IncrementalAnalysisMode.ScanAndAnalyze
                        || mode == IncrementalAnalysisMode.Plugin)
                    {
                        // A missing project file yields an empty result rather than an error.
                        if (!File.Exists(targetPath))
                        {
                            break;
                        }

                        var incrementalAnalysisData = DetermineFilesForIncrementalAnalysis(targetPath, platform, configuration, msbuildProperties);
                        if (incrementalAnalysisData == null)
                        {
                            break;
                        }

                        // Unlike the solution branch, a missing configuration also stops here, as
                        // does one with no files.
                        if (incrementalAnalysisData.GetProjectConfiguration(platform, configuration)?.Files.Any() != true)
                        {
                            break;
                        }

                        AppendFilesToMap(targetPath, incrementalAnalysisData.GetProjectConfiguration(platform, configuration), result);
                        if (mode == IncrementalAnalysisMode.Scan || mode == IncrementalAnalysisMode.AppendScan)
                        {
                            var targetDir = Path.Combine(Path.GetDirectoryName(targetPath), DefaultIntermediateFilesDir);
                            SaveIncrementalAnalysisData(targetDir, incrementalAnalysisData, mode, platform, configuration);
                        }
                    }
                    else if (mode == IncrementalAnalysisMode.Analyze)
                    {
                        // Evaluation is needed only to get the project path to hash; the file list
                        // itself is read from the saved data.
                        var projectResult = EvalProject(targetPath, platform, configuration, msbuildProperties);
                        if (projectResult == null)
                        {
                            return result;
                        }

                        var targetDir = Path.Combine(Path.GetDirectoryName(targetPath), DefaultIntermediateFilesDir);

                        AppendFilesToMap(targetPath, ReadProjectConfiguration(targetDir, GetProjectFileNameHash(projectResult.ProjectPath), platform, configuration), result);
                    }

                    break;
                }

                default:
                {
                    // The template is filled with a kind word chosen from the extension, e.g.
                    // ".vbproj" contains "proj" and gives "project", while ".xyz" gives "project
                    // or solution".
                    var errorMessage = Resources.ErrorMessageUnsupportedTemplate;
                    if (targetPathExtension.ToLower().Contains("proj"))
                    {
                        errorMessage = string.Format(errorMessage, "project", targetPathExtension.ToLower());
                    }
                    else if (targetPathExtension.ToLower().Contains("sln"))
                    {
                        errorMessage = string.Format(errorMessage, "solution", targetPathExtension.ToLower());
                    }
                    else
                    {
                        errorMessage = string.Format(errorMessage, "project or solution", targetPathExtension.ToLower());
                    }

                    // The error list is cleared first so this message is the only one shown; the
                    // method then returns the empty map.
                    DynamicErrorListControl.Instance.ClearErrorList();
                    DynamicErrorListControl.Instance.AppendErrorToErrorList(new ErrorInfo { Level = (uint)MessageLevel.Level1, Message = errorMessage });
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Undoes what the last GetModifiedFiles recorded: for each project it removes the matching
        /// platform and configuration from the saved data, deletes the file when no configuration
        /// is left, and rewrites it otherwise.
        /// </summary>
        public static void DeleteTemporaryFiles()
        {
            foreach (var projectInfo in _localProjectToConfigurationMap)
            {
                try
                {
                    var targetDir = Path.Combine(Path.GetDirectoryName(projectInfo.Key), DefaultIntermediateFilesDir);
                    var projectFileNameHash = GetProjectFileNameHash(projectInfo.Key);
                    var pathToIncrementalData = Path.Combine(targetDir, projectFileNameHash);

                    if (!File.Exists(pathToIncrementalData))
                    {
                        continue;
                    }

                    var incrementalData = GetIncrementalAnalysisDataFromFile(targetDir, projectFileNameHash);

                    // remove current configuration from serialized incremental analysis data
                    incrementalData?.ProjectConfigurations.RemoveAll(x =>
                        string.Equals(x.Platform, projectInfo.Value.Platform, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(x.Configuration, projectInfo.Value.Configuration, StringComparison.OrdinalIgnoreCase));

                    if (incrementalData == null)
                    {
                        continue;
                    }

                    if (!incrementalData.ProjectConfigurations.Any())
                    {
                        File.Delete(pathToIncrementalData);
                        continue;
                    }

                    using (var file = new StreamWriter(pathToIncrementalData))
                    {
                        Serializer.Serialize(file, incrementalData);
                    }
                }
                catch
                {
                    // skip
                }
            }
        }

        /// <summary>
        /// Adds a project and its file list to both the result map and the shared map, but only
        /// when the configuration is not null and has files; if a path is already present, the
        /// first entry is kept and later ones are dropped.
        /// </summary>
        private static void AppendFilesToMap(string targetPath, ProjectConfiguration projectConfiguration, Dictionary<string, IEnumerable<string>> projectsToFilesMap)
        {
            // Normalizing first makes the same project reached by different spellings land on one
            // key.
            targetPath = PathUtils.NormalizePath(targetPath);
            if (string.IsNullOrEmpty(targetPath))
            {
                return;
            }

            if (!projectsToFilesMap.ContainsKey(targetPath)
                && (projectConfiguration != null)
                && (projectConfiguration.Files.Any()))
            {
                projectsToFilesMap.Add(targetPath, projectConfiguration.Files);
            }

            if (!_localProjectToConfigurationMap.ContainsKey(targetPath) && projectConfiguration != null && projectConfiguration.Files.Any())
            {
                _localProjectToConfigurationMap.Add(targetPath, projectConfiguration);
            }
        }

        /// <summary>
        /// Evaluates one project and builds a fresh IncrementalAnalysisData holding only the
        /// requested platform and configuration with its files to analyze; returns null when
        /// evaluation fails or the extension is neither ".csproj" nor ".vcxproj" in that exact
        /// case.
        /// </summary>
        private static IncrementalAnalysisData DetermineFilesForIncrementalAnalysis(string projectPath, string targetPlatform, string targetConfiguration, IDictionary<string, string> msbuildProperties)
        {
            var project = EvalProject(projectPath, targetPlatform, targetConfiguration, msbuildProperties);
            if (project == null)
            {
                return null;
            }

            if (project.IsMultiTargetProject)
            {
                OnProjectProcessingError(string.Format(Resources.IncrementalAnalysisForMulitTargetProjectsNotSupported, Path.GetFileName(project.ProjectPath)), Path.GetFileNameWithoutExtension(project.ProjectPath));
            }

            var projectExtension = Path.GetExtension(projectPath);
            if (projectExtension != null)
            {
                if (projectExtension.Equals(".csproj"))
                {
                    // Sources are resolved against the project directory and kept only if they
                    // exist on disk.
                    var csProjSources = project.SourceFilePaths;
                    var normalizedSourcePaths = new List<string>();
                    foreach (var sourceFilePath in csProjSources)
                    {
                        var normalizedSourceFileName = GetNormalizedSourceFilePath(project, sourceFilePath);
                        if (File.Exists(normalizedSourceFileName))
                        {
                            normalizedSourcePaths.Add(normalizedSourceFileName);
                        }
                    }

                    var projectFileNameHash = GetProjectFileNameHash(project.ProjectPath);
                    // For C# projects this location is used as the built output whose time the
                    // sources are compared to in GetCsSourcesForIncrementalAnalysis.
                    var projectIntermediateFilesFullPath = project.IncrementalFolderLocation;
                    if (projectIntermediateFilesFullPath == null)
                    {
                        // With no output location there is nothing to compare against, so the
                        // configuration is saved with an empty file list.
                        return new IncrementalAnalysisData(projectFileNameHash, new ProjectConfiguration(targetPlatform, targetConfiguration, new List<string>()));
                    }

                    var normalizedPath = GetNormalizedSourceFilePath(project, projectIntermediateFilesFullPath);
                    var configuration = new ProjectConfiguration(targetPlatform, targetConfiguration, GetCsSourcesForIncrementalAnalysis(normalizedSourcePaths, normalizedPath));

                    return new IncrementalAnalysisData(projectFileNameHash, configuration);
                }
                else if (projectExtension.Equals(".vcxproj"))
                {
                    var cppProjSources = project.SourceFilePaths;
                    var pchData = project.PCHData;

                    // For C++ projects the same property names the directory that holds the
                    // compiler's tracking logs; without it no change tracking is possible, so this
                    // throws.
                    var tlogDirectory = project.IncrementalFolderLocation;
                    if (tlogDirectory == null)
                    {
                        throw new IncrementalAnalysisManagerException(Resources.CannotObtainTLogDirectory, project.Name);
                    }

                    if (!Path.IsPathRooted(tlogDirectory))
                    {
                        // A relative log directory is taken as relative to the project file's
                        // folder.
                        tlogDirectory = Path.Combine(Path.GetDirectoryName(projectPath), tlogDirectory);
                    }

                    var normalizedSourcePaths = cppProjSources.Select(clCompileItem => GetNormalizedSourceFilePath(project, clCompileItem)).Where(f => File.Exists(f)).ToList();

                    var normalizedPchData = new List<PCHInfo>();
                    if (pchData != null)
                    {
                        // Only precompiled-header entries whose source file exists are kept; each
                        // is resolved against its own project path.
                        foreach (var pchItem in pchData)
                        {
                            var normalizedPchCppPath = GetNormalizedSourceFilePath(pchItem.projectPath, pchItem.pchCpp);
                            if (File.Exists(normalizedPchCppPath))
                            {
                                normalizedPchData.Add(pchItem);
                            }
                        }
                    }

                    var configuration = new ProjectConfiguration(targetPlatform, targetConfiguration, GetCppSourcesForIncrementalAnalysis(normalizedSourcePaths, normalizedPchData, tlogDirectory));

                    return new IncrementalAnalysisData(GetProjectFileNameHash(project.ProjectPath), configuration);
                }
            }

            return null;
        }

        /// <summary>
        /// Merges the files for one platform and configuration into the XML file for the project
        /// and writes it back, creating the directory if needed; other configurations already in
        /// the file are left as they are.
        /// </summary>
        public static void SaveIncrementalAnalysisData(string targetDir, IncrementalAnalysisData incrementalAnalysisData, IncrementalAnalysisMode mode, string platform, string configuration)
        {
            if (!Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }

            ProjectConfiguration newProjectConfiguration;
            // When the new data lacks this configuration, an empty list is stored, which still
            // replaces the saved files in Scan mode.
            var projectConfigurationFilesList = incrementalAnalysisData.GetProjectConfiguration(platform, configuration)?.Files ?? new List<string>();
            var previousIaData = GetIncrementalAnalysisDataFromFile(targetDir, incrementalAnalysisData.ProjectFileNameHash);
            if (previousIaData == null)
            {
                newProjectConfiguration = new ProjectConfiguration(platform, configuration, projectConfigurationFilesList);
                previousIaData = new IncrementalAnalysisData(incrementalAnalysisData.ProjectFileNameHash, newProjectConfiguration);
            }
            else
            {
                var previousProjectConfiguration = previousIaData.GetProjectConfiguration(platform, configuration);
                if (previousProjectConfiguration == null)
                {
                    previousIaData.ProjectConfigurations.Add(new ProjectConfiguration(platform, configuration, projectConfigurationFilesList));
                }
                else
                {
                    // AppendScan keeps earlier files and adds new ones without duplicates, e.g.
                    // saved {a,b} with new {b,c} gives {a,b,c}; Scan replaces them, giving {b,c}.
                    if (mode == IncrementalAnalysisMode.AppendScan)
                    {
                        previousProjectConfiguration.Files = previousProjectConfiguration.Files.Union(projectConfigurationFilesList).ToList();
                    }
                    else
                    {
                        previousProjectConfiguration.Files.Clear();
                        previousProjectConfiguration.Files.AddRange(projectConfigurationFilesList);
                    }
                }
            }

            // The file is named by the project file-name hash, so one file per project holds all
            // of its configurations.
            using (var writer = new StreamWriter(Path.Combine(targetDir, previousIaData.ProjectFileNameHash)))
            {
                IncrementalAnalysisManager.Serializer.Serialize(writer, previousIaData);
            }
        }

        /// <summary>
        /// Finds the data file whose name equals the hash, with case rules set by the OS, and
        /// deserializes it; returns null when the directory or file is missing.
        /// </summary>
        public static IncrementalAnalysisData GetIncrementalAnalysisDataFromFile(string targetDir, string projectFileNameHash)
        {
            if (!Directory.Exists(targetDir))
            {
                return null;
            }

            var fileAndPath = Directory.GetFiles(targetDir).FirstOrDefault(f => Path.GetFileName(f).Equals(projectFileNameHash, EnvironmentUtils.OSDependentPathComparisonOption));

            if (fileAndPath == null)
            {
                return null;
            }

            using (var stream = new FileStream(fileAndPath, FileMode.Open))
            using (var reader = XmlReader.Create(stream))
            {
                return (IncrementalAnalysisData)IncrementalAnalysisManager.Serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Null when there is no saved file or it holds no entry for this platform and
        /// configuration.
        /// </summary>
        public static ProjectConfiguration ReadProjectConfiguration(string targetDir, string projectFileNameHash, string platform, string configuration)
        {
            return GetIncrementalAnalysisDataFromFile(targetDir, projectFileNameHash)?.GetProjectConfiguration(platform, configuration);
        }

        /// <summary>
        /// Works on a copy of the caller's properties, then sets Configuration and Platform from
        /// the targets when they are given, overriding any values already passed; blank targets
        /// leave those keys as they were.
        /// </summary>
        private static ProjectEvaluationResult EvalProject(string projectPath, string targetPlatform, string targetConfiguration, IDictionary<string, string> msbuildProperties)
        {
            var msbuildPropsdict = msbuildProperties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(msbuildProperties);
            if (!string.IsNullOrWhiteSpace(targetConfiguration))
            {
                if (msbuildPropsdict.ContainsKey("Configuration"))
                {
                    msbuildPropsdict["Configuration"] = targetConfiguration;
                }
                else
                {
                    msbuildPropsdict.Add("Configuration", targetConfiguration);
                }
            }

            if (!string.IsNullOrWhiteSpace(targetPlatform))
            {
                if (msbuildPropsdict.ContainsKey("Platform"))
                {
                    msbuildPropsdict["Platform"] = targetPlatform;
                }
                else
                {
                    msbuildPropsdict.Add("Platform", targetPlatform);
                }
            }

            var fromCache = false;

            // Whether the result came from the cache is not used here.
            return ProjectEvaluationCache.GetResultForProject(projectPath, msbuildPropsdict, out fromCache, IncrementalAnalysisManager.LocalProjectCollection);
        }

        /// <summary>
        /// Turns a source path relative to a project's folder into a full, normalized path; rooted
        /// paths are only normalized.
        /// </summary>
        private static string GetNormalizedSourceFilePath(string projectPath, string sourcePath) =>
            PathUtils.NormalizePath(Path.IsPathRooted(sourcePath) ? sourcePath : Path.GetFullPath(Path.Combine(Path.GetDirectoryName(projectPath), sourcePath)));

        private static string GetNormalizedSourceFilePath(ProjectEvaluationResult project, string sourcePath) =>
            PathUtils.NormalizePath(Path.IsPathRooted(sourcePath) ? sourcePath : Path.GetFullPath(Path.Combine(Path.GetDirectoryName(project.ProjectPath), sourcePath)));

        /// <summary>
        /// Asks the MSBuild tracking-log classes which C++ sources are out of date. No sources
        /// gives an empty list, and a missing log directory returns every source, since with no
        /// logs everything counts as changed.
        /// </summary>
        private static List<string> GetCppSourcesForIncrementalAnalysis(List<string> sourceFiles, List<PCHInfo> pchFiles, string tlogDirectoryPath)
        {
            var newSourceSourceFiles = new List<string>();

            if (!sourceFiles.Any())
            {
                return newSourceSourceFiles;
            }

            if (!Directory.Exists(tlogDirectoryPath))
            {
                return sourceFiles;
            }

            var sourceFilesTaskItems = new Microsoft.Build.Framework.ITaskItem[sourceFiles.Count];
            for (var i = 0; i < sourceFiles.Count; i++)
            {
                sourceFilesTaskItems[i] = new Microsoft.Build.Utilities.TaskItem(sourceFiles[i]);
            }

            // Both sets of logs come from the same directory; the pair is handed to the canonical
            // tracked-file classes below, which read the dependency table from them.
            var tLogReadItems = GetTaskItemsFromPath(IncrementalAnalysisManager.TLogWritePrefix, tlogDirectoryPath);
            var tLogWriteItems = GetTaskItemsFromPath(IncrementalAnalysisManager.TLogReadPrefix, tlogDirectoryPath);

            var cot = new CanonicalTrackedOutputFiles(tLogReadItems);
            var trackedFilesToCompileList = new CanonicalTrackedInputFiles(tLogWriteItems, sourceFilesTaskItems, cot, false, false);

            // Only precompiled headers that are created by a source file listed in the dependency
            // table are handled.
            foreach (var pchInfo in pchFiles.Where(pchInfo => pchInfo.pchUsage == "Create").ToList().Where(pchInfo => trackedFilesToCompileList.DependencyTable.Any(dtElem => dtElem.Key.Equals(GetNormalizedSourceFilePath(pchInfo.projectPath, pchInfo.pchCpp), StringComparison.OrdinalIgnoreCase))))
            {
                // Upper-cased so the plain Equals and ContainsKey below can match the keys in the
                // dependency table, which are not compared ignoring case.
                var tlogNormPath = GetNormalizedSourceFilePath(pchInfo.projectPath, pchInfo.pchCpp).ToUpper();
                var tlogNormPchOutputPath = GetNormalizedSourceFilePath(pchInfo.projectPath, pchInfo.pchOutput).ToUpper();

                // Header files that the precompiled-header source depends on; if that source has
                // no entry, this header is skipped.
                var headers = trackedFilesToCompileList.DependencyTable.Where(tlogEntry => tlogEntry.Key.Equals(tlogNormPath)).Select(entryDependencies => entryDependencies.Value).FirstOrDefault()?.Where(entry => PathUtils.IsCppHeaderFile(entry.Key)).Select(headersKVP => headersKVP).ToList();
                if (headers == null)
                {
                    continue;
                }

                // Add the headers of the precompiled header source to every entry that depends on its output.
                foreach (var tlogEntry in trackedFilesToCompileList.DependencyTable.Where(tlogEntry => tlogEntry.Value.ContainsKey(tlogNormPchOutputPath)).ToList())
                {
                    // Headers already listed for an entry are skipped so Add does not throw on a
                    // duplicate key.
                    foreach (var entry in headers.Where(entry => !tlogEntry.Value.ContainsKey(entry.Key)))
                    {
                        tlogEntry.Value.Add(entry.Key, entry.Value);
                    }
                }
            }

            // Returns the sources whose inputs changed since the last tracked build, now counting
            // the headers copied in above.
            var derefSourceFilesList = trackedFilesToCompileList.ComputeSourcesNeedingCompilation(true);

            newSourceSourceFiles.AddRange(derefSourceFilesList.Select(item => PathUtils.NormalizePath(item.ItemSpec)));

            return newSourceSourceFiles;
        }

        /// <summary>
        /// Keeps sources written at or after the output's write time, and any missing source. If
        /// the output is missing its time is MinValue, so every source is kept; if reading its time
        /// failed it is MaxValue, so only missing sources are kept.
        /// </summary>
        private static List<string> GetCsSourcesForIncrementalAnalysis(List<string> sourceFiles, string targetBinaryPath)
        {
            var modifiedSourceFiles = new List<string>();
            var targetBinaryModificationDate = GetFileModificationDate(targetBinaryPath);

            var sourceFilesModificationDate = GetFilesModificationDate(sourceFiles);
            foreach (var sourceFileModificationDate in sourceFilesModificationDate)
            {
                if (!File.Exists(sourceFileModificationDate.Item1))
                {
                    modifiedSourceFiles.Add(sourceFileModificationDate.Item1);
                    continue;
                }

                // Strictly older sources are skipped; e.g. an output built at 10:00 drops a source
                // saved at 09:59 but keeps one saved at 10:00.
                if (DateTime.Compare(sourceFileModificationDate.Item2, targetBinaryModificationDate.Item2) < 0)
                {
                    continue;
                }

                modifiedSourceFiles.Add(sourceFileModificationDate.Item1);
            }

            return modifiedSourceFiles;
        }

        /// <summary>
        /// Wraps each file in the directory that matches the mask as an MSBuild task item; a
        /// missing directory gives an empty array instead of an exception.
        /// </summary>
        public static Microsoft.Build.Framework.ITaskItem[] GetTaskItemsFromPath(string searchMask, string path, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            if (!Directory.Exists(path))
            {
                return new Microsoft.Build.Framework.ITaskItem[0];
            }

            Microsoft.Build.Framework.ITaskItem[] taskItems = Directory.GetFiles(path, searchMask, searchOption).Select(file => new Microsoft.Build.Utilities.TaskItem(file)).ToArray();

            return taskItems;
        }

        private static List<Tuple<string, DateTime>> GetFilesModificationDate(List<string> sourceFiles)
        {
            // Missing files get MaxValue so they always count as newer than the output.
            return sourceFiles.Select(sourceFile => File.Exists(sourceFile) ? IncrementalAnalysisManager.GetFileModificationDate(sourceFile) : new Tuple<string, DateTime>(sourceFile, DateTime.MaxValue)).ToList();
        }

        /// <summary>
        /// Gives MinValue for a missing file and MaxValue when reading the time throws, so a
        /// missing output makes every source count as changed.
        /// </summary>
        private static Tuple<string, DateTime> GetFileModificationDate(string filePath)
        {
            try
            {
                return !File.Exists(filePath) ? new Tuple<string, DateTime>(filePath, DateTime.MinValue) : new Tuple<string, DateTime>(filePath, File.GetLastWriteTime(filePath));
            }
            catch (Exception)
            {
                return new Tuple<string, DateTime>(filePath, DateTime.MaxValue);
            }
        }
    }
}
