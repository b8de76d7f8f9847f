/*
 * Works out which source files of a solution or project need analysis and keeps that list on disk
 * between runs. GetModifiedFiles picks a branch by target extension and mode. Scan-type modes
 * evaluate each project through EvalProject and DetermineFilesForIncrementalAnalysis, which
 * compares C# sources against a binary's timestamp or C++ sources against CL tracking logs; Scan
 * and AppendScan then persist the result with SaveIncrementalAnalysisData. Analyze mode instead
 * reads that saved list back. Saved state is XML, one file per project named by a hash of its file
 * name, in a folder next to the project. Each project added to the result is also recorded in a
 * static map, which DeleteTemporaryFiles later uses to remove those saved entries, so it must run
 * after GetModifiedFiles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using BelraVex.ObmeRix.CommonTypes;
using StringExtensions = BelraVex.ObmeRix.CommonTypes.StringExtensions;

namespace BelraVex.ObmeRix.Analyzer
{
    public static class IncrementalAnalysisManager
    {
        /// <summary>
        /// One MSBuild project collection shared by every evaluation in this class;
        /// GetModifiedFiles unloads all its projects at the start of each run that is not None, so
        /// earlier evaluations are not reused.
        /// </summary>
        private static readonly ProjectCollection LocalProjectCollection = MSBuildUtils.CreateProjectCollection();

        /// <summary>
        /// File-system wildcard masks, not regular expressions, passed to Directory.GetFiles; for
        /// example CL.write.1.tlog matches the write mask and CL.read.1.tlog matches the read mask.
        /// </summary>
        private const string TLogWritePrefix = @"CL.*write.*.tlog";
        private const string TLogReadPrefix = @"CL.*read.*.tlog";

        /// <summary>
        /// A single serializer is reused for reading and writing every saved state file, so the
        /// on-disk format is always the XML form of IncrementalAnalysisData.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(IncrementalAnalysisData));

        /// <summary>
        /// Folder created beside each project file; it holds one saved state file per project,
        /// named by GetProjectFileNameHash.
        /// </summary>
        public const string DefaultIntermediateFilesDir = ".evbenor-studio";

        /// <summary>
        /// Projects and configurations put into the result by the last GetModifiedFiles call, keyed
        /// by normalized project path; it is replaced on every call and read by
        /// DeleteTemporaryFiles.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, ProjectConfiguration> _localProjectToConfigurationMap;

        /// <summary>
        /// Raised for project problems that do not stop processing, such as a multi-target project;
        /// the sender is always null because the class is static.
        /// </summary>
        internal static event System.EventHandler<IncrementalAnalysisProjectProcessingErrorEventArgs> ErrorOnProjectProcessing;

        private static void OnProjectProcessingError(string errorMessage, string projectName)
        {
            ErrorOnProjectProcessing?.Invoke(null, new IncrementalAnalysisProjectProcessingErrorEventArgs(projectName, errorMessage));
        }

        /// <summary>
        /// Only the file name, not its directory, is hashed, so a project keeps the same key when
        /// its folder moves; projects with equal names in different folders stay apart because each
        /// key is looked up only inside its own project's folder.
        /// </summary>
        internal static string GetProjectFileNameHash(string projectFullPath)
        {
            return StringExtensions.GetMD5(Path.GetFileName(projectFullPath));
        }

        /// <summary>
        /// Returns a map from normalized project path to the files to analyze. The out code stays 0
        /// unless a solution is parsed, in which case it takes what the solution parser reports. A
        /// missing or unsupported extension throws ArgumentException, and a project target without
        /// platform or configuration throws IncrementalAnalysisManagerException.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>> GetModifiedFiles(string targetPath,
                                                                        string platform,
                                                                        string configuration,
                                                                        System.Collections.Generic.IDictionary<string, string> msbuildProperties,
                                                                        IncrementalAnalysisMode mode,
                                                                        out int parseSolutionExternalExitCode)
        {
            // Both maps are rebuilt on each call and use the OS-dependent path comparer, so path
            // keys follow the platform's case rules.
            var projectsToFilesMap = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>(EnvironmentUtils.OSDependentPathComparer);
            _localProjectToConfigurationMap = new System.Collections.Generic.Dictionary<string, ProjectConfiguration>(EnvironmentUtils.OSDependentPathComparer);
            parseSolutionExternalExitCode = 0;

            // None returns the empty map after the configuration map has already been reset, so a
            // later DeleteTemporaryFiles has nothing to remove.
            if (mode == IncrementalAnalysisMode.None)
            {
                return projectsToFilesMap;
            }

            LocalProjectCollection?.UnloadAllProjects();

            var targetExtension = Path.GetExtension(targetPath);

            if (string.IsNullOrWhiteSpace(targetExtension))
            {
                var message = Resources.ErrorMessageUnsupportedFileExtension;
                throw new System.ArgumentException(string.Format(message, targetPath), nameof(targetPath));
            }

            // On Windows, platform and configuration are lower-cased; saved configurations are
            // matched ignoring case anyway, so this changes only the values passed to evaluation
            // and written to disk.
            if (EnvironmentUtils.IsWindows)
            {
                platform = platform?.ToLower();
                configuration = configuration?.ToLower();
            }

            if (!Path.IsPathRooted(targetPath))
            {
                targetPath = PathUtils.NormalizePath(targetPath);
            }

            switch (targetExtension.ToLower())
            {
                case ".sln":
                    // Each entry pairs a project path with the platform (Item1) and configuration
                    // (Item2) used for that project.
                    var solutionProjects = ProjectEvaluationCache.GetProjectsFromSolution(targetPath, platform, configuration, out parseSolutionExternalExitCode);
                    // Scan-type modes evaluate projects now; only Scan and AppendScan also write
                    // the result to disk, while ScanAndAnalyze and Plugin just return it.
                    if (mode == IncrementalAnalysisMode.Scan
                        || mode == IncrementalAnalysisMode.AppendScan
                        || mode == IncrementalAnalysisMode.ScanAndAnalyze
                        || mode == IncrementalAnalysisMode.Plugin)
                    {
                        foreach (var pair in solutionProjects)
                        {
                            var incrementalData = DetermineFilesForIncrementalAnalysis(pair.Key, pair.Value.Item1, pair.Value.Item2, msbuildProperties);

                            // When solution config is not built-in project config
                            if (incrementalData != null
                                && incrementalData.GetProjectConfiguration(pair.Value.Item1, pair.Value.Item2)?.Files.Any() != false)
                            {
                                AppendFilesToMap(pair.Key, incrementalData.GetProjectConfiguration(pair.Value.Item1, pair.Value.Item2), projectsToFilesMap);
                                if (mode == IncrementalAnalysisMode.Scan || mode == IncrementalAnalysisMode.AppendScan)
                                {
                                    SaveIncrementalAnalysisData(Path.Combine(Path.GetDirectoryName(pair.Key), DefaultIntermediateFilesDir),
                                                                incrementalData,
                                                                mode,
                                                                pair.Value.Item1,
                                                                pair.Value.Item2);
                                }
                            }
                        }

                        break;
                    }

                    // Any mode other than the scan-type ones and Analyze leaves the map empty.
                    if (mode != IncrementalAnalysisMode.Analyze)
                    {
                        break;
                    }

                    // Analyze reads each project's file list saved by an earlier Scan or
                    // AppendScan; a project with no saved file or no matching configuration adds
                    // nothing.
                    foreach (var pair in solutionProjects)
                    {
                        AppendFilesToMap(pair.Key,
                                         ReadProjectConfiguration(Path.Combine(Path.GetDirectoryName(pair.Key), DefaultIntermediateFilesDir),
                                                                  GetProjectFileNameHash(pair.Key),
                                                                  pair.Value.Item1,
                                                                  pair.Value.Item2),
                                         projectsToFilesMap);
                    }

                    break;
                case ".csproj":
                case ".vcxproj":

                    // A single project has no solution to supply platform and configuration, so
                    // both are required.
                    if (string.IsNullOrWhiteSpace(platform) || string.IsNullOrWhiteSpace(configuration))
                    {
                        throw new IncrementalAnalysisManagerException(Resources.ErrorMessagePlatformOrConfigurationWereNotSpecifiedForIncrementalAnalysis, Path.GetFileName(targetPath));
                    }

                    // Spaces are removed from the platform, so "Any CPU" becomes "AnyCPU" both for
                    // evaluation and for the saved configuration.
                    platform = platform.Replace(" ", "");

                    if (mode == IncrementalAnalysisMode.Scan ||
                        mode == IncrementalAnalysisMode.AppendScan ||
                        mode == IncrementalAnalysisMode.ScanAndAnalyze ||
                        mode == IncrementalAnalysisMode.Plugin)
                    {
                        // A missing project file yields an empty map rather than an error.
                        if (!File.Exists(targetPath))
                        {
                            break;
                        }

                        var incrementalData = DetermineFilesForIncrementalAnalysis(targetPath, platform, configuration, msbuildProperties);

                        // Here a null configuration stops the project as well as an empty file
                        // list does, so nothing is added or saved.
                        if (incrementalData == null ||
                            incrementalData.GetProjectConfiguration(platform, configuration)?.Files.Any() != true)
                        {
                            break;
                        }

                        AppendFilesToMap(targetPath, incrementalData.GetProjectConfiguration(platform, configuration), projectsToFilesMap);

                        // ScanAndAnalyze and Plugin stop here with the map filled but nothing
                        // written.
                        if (mode != IncrementalAnalysisMode.Scan && mode != IncrementalAnalysisMode.AppendScan)
                        {
                            break;
                        }

                        SaveIncrementalAnalysisData(Path.Combine(Path.GetDirectoryName(targetPath), DefaultIntermediateFilesDir), incrementalData, mode, platform, configuration);
                        break;
                    }

                    if (mode != IncrementalAnalysisMode.Analyze)
                    {
                        break;
                    }

                    // The project is evaluated only to get its resolved ProjectPath for the hash;
                    // if evaluation fails, the empty map is returned.
                    var projInfo = EvalProject(targetPath, platform, configuration, msbuildProperties);

                    if (projInfo == null)
                    {
                        return projectsToFilesMap;
                    }

                    AppendFilesToMap(targetPath,
                                     ReadProjectConfiguration(Path.Combine(Path.GetDirectoryName(targetPath), DefaultIntermediateFilesDir),
                                                              GetProjectFileNameHash(projInfo.ProjectPath),
                                                              platform,
                                                              configuration),
                                     projectsToFilesMap);
                    break;

                default:
                    var message = Resources.ErrorMessageUnsupportedFileExtension;
                    throw new System.ArgumentException(string.Format(message, targetPath), nameof(targetPath));
            }

            return projectsToFilesMap;
        }

        /// <summary>
        /// Removes, from each saved state file, the platform and configuration that the last
        /// GetModifiedFiles call recorded for that project. The file is deleted when no
        /// configuration remains and rewritten otherwise. GetModifiedFiles must have run first,
        /// because the map iterated here is created there.
        /// </summary>
        public static void DeleteTemporaryFiles()
        {
            foreach (var projectInfo in _localProjectToConfigurationMap)
            {
                // Errors for one project, including unreadable XML, are swallowed so that the
                // remaining projects are still processed.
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

                    // Example: a file holding x64/Release and x64/Debug, with x64/Debug recorded,
                    // keeps only x64/Release and is rewritten; a file holding only x64/Debug is
                    // deleted.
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
        /// Adds the project under its normalized path to both the result map and the configuration
        /// map. The first entry for a path wins, and a null configuration or an empty file list
        /// adds nothing to either map. The result map stores the configuration's own Files list.
        /// </summary>
        private static void AppendFilesToMap(string targetPath, ProjectConfiguration projectConfiguration, System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>> projectsToFilesMap)
        {
            targetPath = PathUtils.NormalizePath(targetPath);

            // An empty normalized path is dropped.
            if (string.IsNullOrEmpty(targetPath)) return;

            if (!projectsToFilesMap.ContainsKey(targetPath) && projectConfiguration != null && projectConfiguration.Files.Any())
            {
                projectsToFilesMap.Add(targetPath, projectConfiguration.Files);
            }

            if (!_localProjectToConfigurationMap.ContainsKey(targetPath) && projectConfiguration != null && projectConfiguration.Files.Any())
            {
                _localProjectToConfigurationMap.Add(targetPath, projectConfiguration);
            }
        }

        /// <summary>
        ///     Determines files for incremental analysis.
        /// </summary>
        /// <param name = "projectPath">Path to project to be evaluated</param>
        /// <param name="targetPlatform">The platform of project for analysis.</param>
        /// <param name="targetConfiguration">The configuration of project for analysis.</param>
        /// <param name="msbuildProperties">Additional parameters for MSBuild project evaluation</param>
        /// <returns>Determined files for incremental analysis.</returns>
        private static IncrementalAnalysisData DetermineFilesForIncrementalAnalysis(string projectPath, string targetPlatform, string targetConfiguration, System.Collections.Generic.IDictionary<string, string> msbuildProperties)
        {
            // If evaluation fails this returns null, which callers treat as no files.
            var project = EvalProject(projectPath, targetPlatform, targetConfiguration, msbuildProperties);

            if (project == null)
            {
                return null;
            }

            // Multi-target projects are reported through ErrorOnProjectProcessing but are still
            // processed with the requested platform and configuration.
            if (project.IsMultiTargetProject)
            {
                OnProjectProcessingError(string.Format(Resources.IncrementalAnalysisForMulitTargetProjectsNotSupported, Path.GetFileName(project.ProjectPath)), Path.GetFileNameWithoutExtension(project.ProjectPath));
            }

            var extension = Path.GetExtension(projectPath);

            // The extension check is an exact, case-sensitive match; any other extension falls
            // through and returns null.
            if (extension != null)
            {
                if (extension.Equals(".csproj"))
                {
                    var projectFiles = project.SourceFilePaths;
                    var binaryPathList = new System.Collections.Generic.List<string>();

                    // Relative source paths are resolved against the project's folder, and sources
                    // that do not exist are left out.
                    foreach (var filePath in projectFiles)
                    {
                        var file = PathUtils.NormalizePath(Path.IsPathRooted(filePath)
                            ? filePath
                            : Path.Combine(Path.GetDirectoryName(projectPath), filePath));

                        if (File.Exists(file))
                            binaryPathList.Add(file);
                    }

                    var projectFileNameHash = GetProjectFileNameHash(project.ProjectPath);
                    var targetPath = project.IncrementalFolderLocation;

                    // Without an IncrementalFolderLocation the configuration carries an empty file
                    // list, so through the checks in GetModifiedFiles the project adds no files
                    // and is not saved.
                    if (targetPath == null)
                    {
                        var emptyProjectConfiguration = new ProjectConfiguration(targetPlatform, targetConfiguration, new System.Collections.Generic.List<string>());
                        return new IncrementalAnalysisData(
                            projectFileNameHash, emptyProjectConfiguration);
                    }

                    // Incremental analysis folder path may be relative
                    var absoluteTargetPath = PathUtils.NormalizePath(Path.IsPathRooted(targetPath)
                                                             ? targetPath
                                                             : Path.Combine(Path.GetDirectoryName(projectPath),
                                                                            targetPath));

                    // If targetPath is not an empty string - binary path is for incremental analysis, returns modified files only
                    var incrementalProjectConfiguration = new ProjectConfiguration(targetPlatform, targetConfiguration, GetCsSourcesForIncrementalAnalysis(binaryPathList, absoluteTargetPath));

                    return new IncrementalAnalysisData(projectFileNameHash, incrementalProjectConfiguration);
                }

                if (extension.Equals(".vcxproj"))
                {
                    var projectFiles = project.SourceFilePaths;
                    // Here IncrementalFolderLocation is the folder holding the CL tracking logs;
                    // without it the project cannot be processed, and the exception names the
                    // project.
                    var tlogPath = project.IncrementalFolderLocation;

                    if (tlogPath == null)
                    {
                        throw new IncrementalAnalysisManagerException(Resources.CannotObtainTLogDirectory, project.Name);
                    }

                    // tlogPath may be relative
                    if (!Path.IsPathRooted(tlogPath))
                    {
                        tlogPath = Path.Combine(Path.GetDirectoryName(projectPath), tlogPath);
                    }

                    // Sources become full, normalized paths, with GetFullPath resolving segments
                    // such as "..", and only files that exist are kept.
                    var binaryPathList = projectFiles.Select(clCompileItem => PathUtils.NormalizePath(Path.IsPathRooted(clCompileItem) ? clCompileItem : Path.GetFullPath(Path.Combine(Path.GetDirectoryName(project.ProjectPath), clCompileItem)))).Where(File.Exists).ToList();

                    var incrementalProjectConfiguration = new ProjectConfiguration(targetPlatform, targetConfiguration, GetCppSourcesForIncrementalAnalysis(binaryPathList, tlogPath));

                    return new IncrementalAnalysisData(
                        GetProjectFileNameHash(project.ProjectPath),
                        incrementalProjectConfiguration);
                }
            }

            return null;
        }

        /// <summary>
        /// Merges one platform/configuration file list into the project's saved state file and
        /// writes it back. With no saved file, a new one holds just this configuration. A
        /// configuration not yet saved is added, and an existing one is extended by AppendScan or
        /// replaced by any other mode. Example: saved [a.cpp, b.cpp] with new [b.cpp, c.cpp] gives
        /// [a.cpp, b.cpp, c.cpp] under AppendScan and [b.cpp, c.cpp] under Scan.
        /// </summary>
        public static void SaveIncrementalAnalysisData(string targetDir, IncrementalAnalysisData incrementalAnalysisData, IncrementalAnalysisMode mode, string platform, string configuration)
        {
            if (!Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }

            // A configuration missing from the incoming data is saved with an empty list.
            var files = incrementalAnalysisData.GetProjectConfiguration(platform, configuration)
                                             ?.Files
                                            ??  new System.Collections.Generic.List<string>();

            var projectFileNameHash = incrementalAnalysisData.ProjectFileNameHash;

            // Other configurations already in the file are kept untouched.
            var existingIncrementalAnalysisData = GetIncrementalAnalysisDataFromFile(targetDir, projectFileNameHash);

            ProjectConfiguration projectConfiguration;

            if (existingIncrementalAnalysisData == null)
            {
                projectConfiguration = new ProjectConfiguration(platform, configuration, files);
                existingIncrementalAnalysisData = new IncrementalAnalysisData(projectFileNameHash, projectConfiguration);
            }
            else
            {
                projectConfiguration = existingIncrementalAnalysisData.GetProjectConfiguration(platform, configuration);

                // Project configuration has been analyzed previously
                if (projectConfiguration != null)
                {
                    if (mode == IncrementalAnalysisMode.AppendScan) // Append new files to analyzed ones
                    {
                        // Union keeps the existing order, then appends new paths not already
                        // present, so duplicates are dropped.
                        projectConfiguration.Files = projectConfiguration.Files.Union(files).ToList();
                    }
                    else // replace existing analyzed files with new ones
                    {
                        projectConfiguration.Files.Clear();
                        projectConfiguration.Files.AddRange(files);
                    }
                }
                else // configuration has not been analyzed previously
                {
                    existingIncrementalAnalysisData.ProjectConfigurations.Add(new ProjectConfiguration(platform, configuration, files));
                }
            }

            // The file is overwritten in full and named by the hash, which
            // GetIncrementalAnalysisDataFromFile matches by file name.
            using (var file = new StreamWriter(Path.Combine(targetDir, existingIncrementalAnalysisData.ProjectFileNameHash)))
            {
                Serializer.Serialize(file,
                                     existingIncrementalAnalysisData);
            }
        }

        /// <summary>
        /// Returns null when the folder or the file is missing. The file is found by listing the
        /// folder and comparing names with the OS-dependent rule, so on a case-insensitive system a
        /// differently cased name still matches. Malformed XML makes Deserialize throw, and this
        /// method lets that exception propagate.
        /// </summary>
        public static IncrementalAnalysisData GetIncrementalAnalysisDataFromFile(string targetDir, string projectFileNameHash)
        {
            if (!Directory.Exists(targetDir))
            {
                return null;
            }

            var files = Directory.GetFiles(targetDir);
            var savedIncrementalAnalysisDataFile = files.FirstOrDefault(f => Path.GetFileName(f).Equals(projectFileNameHash, EnvironmentUtils.OSDependentPathComparisonOption));

            if (savedIncrementalAnalysisDataFile == null)
                return null;

            using (var fileStream = new FileStream(savedIncrementalAnalysisDataFile, FileMode.Open))
            using (var reader = XmlReader.Create(fileStream))
            {
                var dataFromFile = (IncrementalAnalysisData)Serializer.Deserialize(reader);

                return dataFromFile;
            }
        }

        /// <summary>
        /// Returns the saved file list for one platform and configuration. It returns null when the
        /// folder, the file or that configuration is missing.
        /// </summary>
        public static ProjectConfiguration ReadProjectConfiguration(string targetDir,
                                                                    string projectFileNameHash,
                                                                    string platform,
                                                                    string configuration)
        {
            var incrementalAnalysisData = GetIncrementalAnalysisDataFromFile(targetDir, projectFileNameHash);

            return incrementalAnalysisData?.GetProjectConfiguration(platform, configuration);
        }

        /// <summary>
        ///     Evaluates project (*.csproj or *.vcxproj).
        /// </summary>
        /// <param name = "projectPath">Path to project to be evaluated</param>
        /// <param name="targetPlatform">The platform of project for analysis.</param>
        /// <param name="targetConfiguration">The configuration of project for analysis.</param>
        /// <param name="msbuildProperties">Additional parameters for MSBuild project evaluation</param>
        /// <returns>Project evaluation result.</returns>
        private static ProjectEvaluationResult EvalProject(string projectPath, string targetPlatform, string targetConfiguration, System.Collections.Generic.IDictionary<string, string> msbuildProperties)
        {
            // The caller's dictionary is copied and never changed. A non-blank platform or
            // configuration then overrides any Platform or Configuration entry already there,
            // while blank values leave the caller's entries in place.
            var msbuildPropertiesWithPlatformAndConfiguration = msbuildProperties == null
                ? new System.Collections.Generic.Dictionary<string, string>()
                : new System.Collections.Generic.Dictionary<string, string>(msbuildProperties);

            if (!string.IsNullOrWhiteSpace(targetConfiguration))
            {
                if (msbuildPropertiesWithPlatformAndConfiguration.ContainsKey("Configuration"))
                {
                    msbuildPropertiesWithPlatformAndConfiguration["Configuration"] = targetConfiguration;
                }
                else
                {
                    msbuildPropertiesWithPlatformAndConfiguration.Add("Configuration", targetConfiguration);
                }
            }

            if (!string.IsNullOrWhiteSpace(targetPlatform))
            {
                if (msbuildPropertiesWithPlatformAndConfiguration.ContainsKey("Platform"))
                {
                    msbuildPropertiesWithPlatformAndConfiguration["Platform"] = targetPlatform;
                }
                else
                {
                    msbuildPropertiesWithPlatformAndConfiguration.Add("Platform", targetPlatform);
                }
            }


            return ProjectEvaluationCache.GetResultForProject(projectPath, msbuildPropertiesWithPlatformAndConfiguration, LocalProjectCollection, false);
        }

        /// <summary>
        /// Uses MSBuild's file tracking to pick the C++ sources that need compiling. Empty input
        /// returns an empty list, and a missing log folder returns every source. Otherwise the
        /// write and read logs found by the CL masks feed CanonicalTrackedOutputFiles and
        /// CanonicalTrackedInputFiles, and the sources those report as needing compilation are
        /// returned normalized.
        /// </summary>
        private static System.Collections.Generic.List<string> GetCppSourcesForIncrementalAnalysis(System.Collections.Generic.List<string> sourceFiles, string tlogDirectoryPath)
        {
            var sourcePathList = new System.Collections.Generic.List<string>();

            if (!sourceFiles.Any())
                return sourcePathList;

            if (!Directory.Exists(tlogDirectoryPath))
            {
                return sourceFiles;
            }

            // Each source path is wrapped as a TaskItem, the form the tracking classes take.
            var sources = new ITaskItem[sourceFiles.Count];

            for (var index = 0; index < sourceFiles.Count; index++)
            {
                sources[index] = new TaskItem(sourceFiles[index]);
            }

            var writeTLogs = GetTaskItemsFromPath(TLogWritePrefix, tlogDirectoryPath);
            var readTLogs = GetTaskItemsFromPath(TLogReadPrefix, tlogDirectoryPath);

            // The output tracker is built first because the input tracker takes it as a
            // constructor argument.
            var outputs = new CanonicalTrackedOutputFiles(writeTLogs);
            var inputs = new CanonicalTrackedInputFiles(readTLogs, sources, outputs, false, false);
            var sourcesToBuild = inputs.ComputeSourcesNeedingCompilation(true);

            sourcePathList.AddRange(sourcesToBuild
                                        .Select(item => PathUtils.NormalizePath(item.ItemSpec)));

            return sourcePathList;
        }

        /// <summary>
        /// Returns the C# sources that are not older than the target binary. A missing binary gets
        /// DateTime.MinValue, so every existing source is returned. Example: with the binary
        /// written at 10:00, a source written at 09:59 is skipped, while one written at 10:00 or
        /// later is returned, since only a strictly earlier time is skipped.
        /// </summary>
        private static System.Collections.Generic.List<string> GetCsSourcesForIncrementalAnalysis(System.Collections.Generic.List<string> sourceFiles, string targetBinaryPath)
        {
            var sourcePathList = new System.Collections.Generic.List<string>();

            // get modification date for target binary
            var targetBinaryPathTime = GetFileModificationDate(targetBinaryPath);

            // get modification date list for source files
            var sourceFilesModificationDate = GetFilesModificationDate(sourceFiles);

            // source files that don't exist or are not older than target binary file
            // must be reanalyzed
            foreach (var sourceFileFileData in sourceFilesModificationDate)
            {
                // Sources that have vanished are always returned.
                if(!File.Exists(sourceFileFileData.Item1))
                {
                    sourcePathList.Add(sourceFileFileData.Item1);
                    continue;
                }

                if (DateTime.Compare(sourceFileFileData.Item2, targetBinaryPathTime.Item2) < 0)
                    continue;

                sourcePathList.Add(sourceFileFileData.Item1);
            }

            return sourcePathList;
        }

        /// <summary>
        /// Lists the files in a folder that match a wildcard mask, each wrapped as a TaskItem; a
        /// missing folder gives an empty array, and by default only the top folder is searched.
        /// </summary>
        public static ITaskItem[] GetTaskItemsFromPath(string searchMask, string path, System.IO.SearchOption searchOption = System.IO.SearchOption.TopDirectoryOnly)
        {
            if (!System.IO.Directory.Exists(path))
            {
                return new ITaskItem[0];
            }

            var result = System.IO.Directory.GetFiles(path, searchMask, searchOption)
                .Select(file => new TaskItem(file)).ToArray();

            return result;
        }

        /// <summary>
        /// Pairs each path with its last write time; a missing file gets DateTime.MaxValue, which
        /// is never earlier than a binary's time, so that file is reanalyzed.
        /// </summary>
        private static System.Collections.Generic.List<System.Tuple<string, DateTime>> GetFilesModificationDate(System.Collections.Generic.List<string> sourceFiles)
        {
            var modificationTimes =
                (from sourceFile in sourceFiles
                    select System.IO.File.Exists(sourceFile)
                        ? GetFileModificationDate(sourceFile)
                        : new Tuple<string, DateTime>(sourceFile, DateTime.MaxValue)).ToList();

            return modificationTimes;
        }

        /// <summary>
        /// Returns the local last write time. A missing file gives DateTime.MinValue and any
        /// exception gives DateTime.MaxValue, so a source whose time cannot be read is reanalyzed.
        /// </summary>
        private static Tuple<string, System.DateTime> GetFileModificationDate(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                    return new Tuple<string, DateTime>(filePath, DateTime.MinValue);

                var fileLastModificationDate = File.GetLastWriteTime(filePath);

                return new Tuple<string, DateTime>(filePath, fileLastModificationDate);
            }
            catch (Exception)
            {
                return new Tuple<string, DateTime>(filePath, DateTime.MaxValue);
            }
        }
    }
}
