/*
 * Turns Visual C++ project files into CppProjectBox objects that hold per-file analysis tasks,
 * either from a parsed solution or from bare project paths. The entry points fill
 * ProjectToFilesMap first, then open each project on the supplied TaskFactory and OR-combine the
 * AnalysisRunState each one returns. Every project goes through CreateCppProjectBox, which
 * evaluates it with MSBuild under the chosen configuration and platform, checks the toolset, the
 * configuration type and the VcVars environment, and then builds tasks in GetTasksForAnalysis.
 * Projects opened from a solution are first gathered in a concurrent dictionary and copied into
 * Projects afterwards, while projects opened directly are appended to Projects under a lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Exceptions;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Cpp;
using static BelraVex.ObmeRix.Analyzer.Core.AnalysisResults;
using static BelraVex.ObmeRix.Analyzer.EVBENORLogger;
using SolutionFile = BelraVex.ObmeRix.Analyzer.SolutionFile;

namespace BelraVex.ObmeRix
{
    internal class VcxProjectParser : IProjectParser
    {
        /// <summary>
        /// Opened projects, which callers read through Projects. OpenProject appends here under a
        /// lock on this list because it can run on several tasks at once.
        /// </summary>
        List<IProjectBox> _projects = new List<IProjectBox>();
        /// <summary>
        /// Holds projects opened from a solution, keyed by CppProjectBox.Path. Parallel tasks can
        /// store their results here without locking, and the boxes are copied into Projects in
        /// solution order afterwards.
        /// </summary>
        readonly ConcurrentDictionary<string, IProjectBox> _projectsDictionary = new ConcurrentDictionary<string, IProjectBox>();
        readonly ApplicationSettings Settings;
        /// <summary>
        /// Not readonly because OpenProject replaces it with a copy that carries the rules config.
        /// </summary>
        AnalyzerOptions AnalyzerOptions;
        readonly CancellationToken CancellationToken;
        readonly ProgressReporter ProgressReporter;
        ProjectCollection ProjectCollection;
        readonly SolutionFile SolutionFile;
        /// <summary>
        /// Maps a normalized project path to the only files to analyze in that project. A project
        /// missing from the map has all its compiled files analyzed, and so does a project mapped
        /// to an empty list. Each entry point replaces the whole map before it opens projects.
        /// </summary>
        IDictionary<string, IEnumerable<string>> ProjectToFilesMap { get; set; } = new ConcurrentDictionary<string, IEnumerable<string>>();
        public List<IProjectBox> Projects { get => _projects; private set => _projects = value; }

        internal VcxProjectParser(AnalyzerOptions analyzerOptions, ApplicationSettings settings,
            CancellationToken cancellationToken, ProgressReporter progressReporter, ProjectCollection projectCollection, SolutionFile solutionFile = null)
        {
            Settings = settings;
            AnalyzerOptions = analyzerOptions;
            CancellationToken = cancellationToken;
            ProgressReporter = progressReporter;
            ProjectCollection = projectCollection;
            SolutionFile = solutionFile;
        }

        public AnalysisRunState OpenProjectsFromSolution(SolutionConfigurationInSolution solutionConfigurationInSolution,
            Dictionary<string, Tuple<ProjectInSolution, IEnumerable<string>>> projectsAndFilesToAnalyze,
            string solutionPath, TaskFactory taskFactory)
        {
            AnalysisRunState runState = AnalysisRunState.Success;
            // The OS-dependent comparer makes the later lookup by the evaluated project's full
            // path follow the platform's path comparison rules.
            ProjectToFilesMap = new ConcurrentDictionary<string, IEnumerable<string>>(EnvironmentUtils.OSDependentPathComparer);

            // Only .vcxproj entries with a non-empty file list enter the map, so every other
            // project keeps full analysis.
            foreach (var it in projectsAndFilesToAnalyze.Where(tuple => Path.GetExtension(tuple.Key).Equals(".vcxproj", StringComparison.OrdinalIgnoreCase)
                                                                        && tuple.Value.Item2 != null
                                                                        && tuple.Value.Item2.Any()))
            {
                ProjectToFilesMap.Add(PathUtils.NormalizePath(it.Key), it.Value.Item2);
            }

            // Projects are chosen by the solution entry's own path, not by the dictionary key.
            // Solution folders are dropped below before any task starts.
            var projects = projectsAndFilesToAnalyze.Select(s => s.Value.Item1).Where(p =>
            {
                var ext = Path.GetExtension(p.AbsolutePath);
                return ext != null && ext.Equals(".vcxproj", StringComparison.OrdinalIgnoreCase);
            }).ToList();

            if (!projects.Any())
                return runState;

            int index = 0;
            var filteredProjects = projects.Where(p => p.ProjectType != SolutionProjectType.SolutionFolder).ToList();
            var tasks = new Task[filteredProjects.Count];
            var projectRunStates = new ConcurrentBag<AnalysisRunState>();

            foreach (var project in filteredProjects)
            {
                // Each project opens on its own task. The solution's directory is passed with a
                // trailing separator appended.
                tasks[index++] = taskFactory.StartNew(() => projectRunStates.Add(OpenProjectFromSolution(solutionConfigurationInSolution, project, Path.GetDirectoryName(solutionPath) + Path.DirectorySeparatorChar, SolutionFile.SolutionName))
                );
            }

            try
            {
                Task.WaitAll(tasks);
            }
            catch (AggregateException)
            {
                // After a fault, this waits on no-op continuations so that every remaining task
                // has finished. It then returns the states collected so far without adding any
                // project to Projects.
                Task.WaitAll(tasks.Select(t => t.ContinueWith(_ => { })).ToArray());
                return projectRunStates.Aggregate(AnalysisRunState.Success, (accumulated, next) => accumulated | next);
            }

            // Copies the boxes back in the order of filteredProjects, matching dictionary keys
            // with PathUtils.ComparePaths. Projects that failed or were skipped have no entry and
            // are left out.
            foreach(var projectBox in filteredProjects.Select(project => (IProjectBox)_projectsDictionary.FirstOrDefault(p => PathUtils.ComparePaths(p.Key, project.AbsolutePath)).Value).Where(projectBox => projectBox != null)){
                Projects.Add(projectBox);
            }
            // Folding with bitwise OR lets the flag of any failing project survive in the returned
            // state.
            return projectRunStates.Aggregate(AnalysisRunState.Success, (accumulated, next) => accumulated | next);
        }


        public AnalysisRunState OpenProjectsWithoutSolution(IDictionary<string, IEnumerable<string>> projectsToFilesMap, TaskFactory taskFactory)
        {
            projectsToFilesMap = Utils.FilterProjectsToFilesMap(projectsToFilesMap, ".vcxproj");
            // Entries with empty file lists are left out of ProjectToFilesMap, yet a task still
            // starts below for each filtered project, so those projects are analyzed in full.
            ProjectToFilesMap = new ConcurrentDictionary<string, IEnumerable<string>>(projectsToFilesMap.Where(pair => pair.Value.Any()), EnvironmentUtils.OSDependentPathComparer);
            int index = 0;
            var tasks = new Task[projectsToFilesMap.Count];
            var projectRunStates = new ConcurrentBag<AnalysisRunState>();

            foreach (var kvp in projectsToFilesMap)
            {
                tasks[index++] = taskFactory.StartNew(
                    () => projectRunStates.Add(OpenProject(kvp.Key))
                );
            }
            // Unlike the solution path, a fault here leaves Task.WaitAll as an AggregateException.
            Task.WaitAll(tasks);
            return projectRunStates.Aggregate(AnalysisRunState.Success, (aggregated, next) => aggregated | next);
        }

        public AnalysisRunState OpenProject(string filePath, IDictionary<string, IEnumerable<string>> projectsToFilesMap = null)
        {
            var runState = AnalysisRunState.Success;
            // A cancelled run returns Success without opening anything.
            if (CancellationToken.IsCancellationRequested)
                return runState;

            // Only a caller that passes a map replaces ProjectToFilesMap. The parallel path calls
            // this without one and uses the map already set.
            if (projectsToFilesMap != null)
            {
                projectsToFilesMap = Utils.FilterProjectsToFilesMap(projectsToFilesMap, ".vcxproj");
                ProjectToFilesMap = new ConcurrentDictionary<string, IEnumerable<string>>(projectsToFilesMap.Where(pair => pair.Value.Any()), EnvironmentUtils.OSDependentPathComparer);
            }

            string configuration = null, platform = null;
            // Each missing value falls back first to the file's first ProjectConfiguration, then
            // to Debug or Win32. Example: TargetConfiguration Release, TargetPlatform null, and a
            // file whose first entry is Debug|x64 give Release and x64.
            if(AnalyzerOptions.TargetConfiguration == null || AnalyzerOptions.TargetPlatform == null)
            {
                (configuration, platform) = GetPlatformAndConfiguration(filePath);
                configuration = AnalyzerOptions.TargetConfiguration ?? configuration ?? "Debug";
                platform = AnalyzerOptions.TargetPlatform?.Replace(" ", "") ?? platform ?? "Win32";
                
            }
            else
            {
                configuration = AnalyzerOptions.TargetConfiguration;
                // Spaces are removed from the platform, so Any CPU becomes AnyCPU.
                platform = AnalyzerOptions.TargetPlatform.Replace(" ", "");
            }

            // Replaces the shared options on every call. The new rules config is empty when
            // IgnoreGlobalSettings is set and the global one otherwise.
            AnalyzerOptions = AnalyzerOptions.WithEVBENORRulesConfig(AnalyzerOptions.IgnoreGlobalSettings ? new EVBENORRulesConfig() : EVBENORRulesConfig.GetGlobalRulesConfig());

            try
            {
                // The three empty strings take the place of the solution directory and name that
                // the solution path supplies.
                var globalProperties = Utils.GetGlobalProperties(configuration, platform, "", "", "", AnalyzerOptions.MSBuildProperties);
                var (projectBox, invalidProject) = CreateCppProjectBox(filePath, globalProperties);
                // A project can be both invalid and null, so the state still reports the problem
                // even though nothing is added.
                if (invalidProject)
                    runState = AnalysisRunState.InvalidSolutionOrProject;

                if (projectBox != null)
                {
                    lock (Projects)
                    {
                        Projects.Add(projectBox);
                    }
                }
            }
            catch (Exception ex)
            {
                // Expected exception types go to LogError with false as the second argument, and
                // all others with true. Only InvalidProjectFileException maps to
                // InvalidSolutionOrProject; any other exception maps to GeneralException.
                bool isExpectedException = ex is IOException || ex is InvalidProjectFileException || ex is UnauthorizedAccessException || ex is ObmeRixException;
                LogError(ex, !isExpectedException,
                    string.Format(CppAnalyzerResources.ErrorMessageOpeningProject, filePath));
                runState = ex is InvalidProjectFileException ? AnalysisRunState.InvalidSolutionOrProject : AnalysisRunState.GeneralException;
            }

            return runState;
        }

        //returns configuration and platform name from "ProjectConfiguration" element in .vcxproj file
        //used forgetting these values in OpenProject while project opens without solution and arguments "--configuration" "--platform" was not given
        private (string configuration, string platform) GetPlatformAndConfiguration(string filePath)
        {
            // Returns (null, null) for a blank path, another extension, an unreadable file or no
            // usable element, which leaves the choice to the caller's defaults.
            if (string.IsNullOrWhiteSpace(filePath) || !string.Equals(Path.GetExtension(filePath), ".vcxproj", StringComparison.OrdinalIgnoreCase))
                return (null, null);

            var document = new XmlDocument();
            // With no resolver, no external resources are fetched while the project XML loads.
            document.XmlResolver = null;
            try
            {
                document.Load(filePath);
            }
            catch (Exception ex) when (ex is XmlException || ex is IOException || ex is UnauthorizedAccessException)
            {
                // An unreadable file yields no values here; the load below reports the error.
                return (null, null);
            }
            var projectConfigurations = document.GetElementsByTagName("ProjectConfiguration");
            // The first element that has both a Configuration and a Platform child wins, and an
            // element missing either child is skipped. Example: entries Debug|Win32 then
            // Release|x64 yield Debug and Win32.
            foreach (XmlNode projectConfig in projectConfigurations)
            {
                string name = projectConfig["Configuration"]?.InnerText;
                string platform = projectConfig["Platform"]?.InnerText;

                if(name != null && platform != null)
                    return (name, platform);
            }
            return (null, null);
        }

        AnalysisRunState OpenProjectFromSolution(SolutionConfigurationInSolution solutionConfigurationInSolution,
            ProjectInSolution project, string solutionDirectory, string solutionName = "")
        {
            var projectBox = ParseProjectInSolution(project, solutionConfigurationInSolution, solutionDirectory, out AnalysisRunState runState, solutionName);
            if (projectBox != null)
            {
                // Stored by the box's path, so a later project with the same path overwrites the
                // earlier one.
                _projectsDictionary[projectBox.Path] = projectBox;
            }


            return runState;
        }

        CppProjectBox ParseProjectInSolution(ProjectInSolution projectInSolution, SolutionConfigurationInSolution solutionConfigurationInSolution,
            string solutionDirectory, out AnalysisRunState runState, string solutionName = "")
        {
            runState = AnalysisRunState.Success;

            // A cancelled run returns null with Success. Because this happens before the try
            // block, no progress is reported.
            if (CancellationToken.IsCancellationRequested)
                return null;

            var projectPath = PathUtils.NormalizePath(projectInSolution.AbsolutePath);

            // A missing file is logged but still returns Success, so the remaining projects keep
            // opening.
            if (string.IsNullOrWhiteSpace(projectPath) || !File.Exists(projectPath))
            {
                LogError(CppAnalyzerResources.CannotOpenProject, projectPath); // can't stop the analysis here, the user may want to continue with the results up to date
                return null;
            }

            if (Path.GetExtension(projectPath) != ".vcxproj")
            {
                return null;
            }

            // Looked up by exact match on the solution configuration's full name. A project
            // without that entry is logged and skipped.
            var platformNameAndConfiguration = projectInSolution.ProjectConfigurations.FirstOrDefault(t =>  t.Key == solutionConfigurationInSolution.FullName).Value;

            if (platformNameAndConfiguration == null)
            {
                LogError(CppAnalyzerResources.PlatformConfigNotFoundInSolution,
                    solutionConfigurationInSolution.FullName, projectInSolution.ProjectName);
                return null;
            }

            // Projects excluded from the build in this solution configuration are skipped silently
            // with Success.
            if (!platformNameAndConfiguration.IncludeInBuild) {
                return null;
            }

            // Configuration and platform come from the project's mapping in the solution, not from
            // AnalyzerOptions.
            var globalProperties = Utils.GetGlobalProperties(platformNameAndConfiguration.ConfigurationName, platformNameAndConfiguration.PlatformName, solutionDirectory, solutionName, "", AnalyzerOptions.MSBuildProperties);

            // The finally block reports progress once for each project that reaches this try,
            // whether it succeeds or throws.
            try
            {
                var (projectBox, invalidProject) = CreateCppProjectBox(projectInSolution.AbsolutePath, globalProperties);
                if (invalidProject)
                    runState = AnalysisRunState.InvalidSolutionOrProject;

                return projectBox;
            }
            catch (Exception ex)
            {
                // Uses the same mapping as OpenProject, with VcVarsException also counted as
                // expected. The message names the project by its relative path, or by its name
                // when that path is blank.
                bool isExpectedException = ex is IOException || ex is InvalidProjectFileException || ex is UnauthorizedAccessException || ex is ObmeRixException || ex is VcVarsException;
                LogError(ex, !isExpectedException,
                    string.Format(CppAnalyzerResources.ErrorMessageOpeningProject, string.IsNullOrWhiteSpace(projectInSolution.RelativePath) ? projectInSolution.ProjectName : projectInSolution.RelativePath));
                runState = ex is InvalidProjectFileException ? AnalysisRunState.InvalidSolutionOrProject : AnalysisRunState.GeneralException;
                return null;
            }
            finally { ProgressReporter.OnProjectOpened(); }
        }

        (CppProjectBox projectBox, bool invalidProject) CreateCppProjectBox(string projectPath, Dictionary<string, string> globalProperties)
        {
            // Paths that start with two backslashes are rejected before any evaluation happens.
            if (projectPath.StartsWith(@"\\"))
            {
                LogError(Resources.UNCPaths);
                return (null, true);
            }

            var eval = MSBuildUtils.CreateProject(projectPath, globalProperties, ProjectCollection);

            var pBox = new CppProjectBox(eval, globalProperties);
            pBox.EvbenorRulesConfigPaths = GetEvbenorRulesConfigForProject(projectPath, pBox.EvalProject);

            // Checks run in this order: toolset, configuration type, then the VcVars environment,
            // which needs the toolset name to decide on the Microsoft Clang variant. Only the
            // configuration-type failure leaves the project not marked invalid.
            if (!VCToolsetIsSupported(pBox, out string toolsetName))
            {
                // A blank name means no PlatformToolset value was found, so the project path is
                // reported instead.
                var msg = string.IsNullOrWhiteSpace(toolsetName) ?  
                    string.Format(CppAnalyzerResources.ProjectToolSetNotFound, projectPath) : 
                    string.Format(CppAnalyzerResources.ProjectToolSetNotSupported, toolsetName);

                AppendSolutionError(ErrorCodes.NoErrorCode, string.Empty, msg, pBox.Name, string.Empty);

                return (null, true);
            }

            if (!MSBuildUtils.IsConfigurationTypeSupported(pBox.EvalProject, out string type))
            {
                AppendSolutionError(ErrorCodes.NoErrorCode, ErrorCodes.Warnings.WorkingOnly_V010, string.Format(Resources.V010ErrorMessage, type), pBox.Name, string.Empty);
                // An unsupported configuration type produces a V010 warning and a null box, but
                // the project is not marked invalid.
                return (null, false);
            }

            pBox.ToolSet = toolsetName;

            // An empty environment string from VcVarsCache stops the project here, before any
            // tasks are built.
            if (string.IsNullOrWhiteSpace(VcVarsCache.GetEnvironmentVariables(pBox, MSBuildUtils.IsMicrosoftClangToolset(toolsetName))))
            {
                AppendSolutionError(ErrorCodes.NoErrorCode, string.Empty, string.Format(CppAnalyzerResources.PreprocessorOrVcVarsNotFoundMessage, pBox.Name), pBox.Name, string.Empty);
                return (null, true);
            }

            pBox.Tasks = GetTasksForAnalysis(pBox);
            return (pBox, false);
        }

        List<MSBuildAnalysisTask> GetTasksForAnalysis(CppProjectBox projectBox)
        {
            var tasks = new List<MSBuildAnalysisTask>();
            // Loads the combined rules config and removes from the box every path the loaded
            // config did not keep, so later users see only the paths in effect.
            var rulesConfig = EVBENORRulesConfig.GetRulesConfig(projectBox.EvbenorRulesConfigPaths);
            projectBox.EvbenorRulesConfigPaths.RemoveAll(x => !rulesConfig.EVBENORRulesConfigPaths.Contains(x));
            // If C++ is disabled in the rules config, the project keeps an empty task list.
            if (rulesConfig.GetDisabledLanguage().Where(item => item.Language == "C++").Any())
                return tasks;

            // Keeps ClCompile items that either lack ExcludedFromBuild metadata or whose expanded
            // value converts to false.
            var sourceFiles = projectBox.EvalProject.Items.Where(prjItem =>
                    string.Equals(prjItem.ItemType, MSBuildConstants.Tags.ClCompile, StringComparison.OrdinalIgnoreCase) &&
                    (
                        !prjItem.HasMetadata(MSBuildConstants.Tags.ExcludedFromBuild) ||
                        !MSBuildUtils.ConvertParameterValue(MSBuildUtils.ExpandValue(prjItem, MSBuildConstants.Tags.ExcludedFromBuild, projectBox.EvalProject))
                    )
                );

            // A missing entry or an empty list means every file is eligible.
            ProjectToFilesMap.TryGetValue(projectBox.EvalProject.FullPath, out IEnumerable<string> projFilesAnalyze); // if we must analyze only modified files in .vcxproj
            var excludedPaths = Settings.PathMasks.Concat(rulesConfig.GetExcludePaths().Select(ep => ep.ExcludePath)).ToArray(); // Paths should not be analyzed in any case

            foreach (var item in sourceFiles)
            {
                // Relative includes are resolved against the evaluated project's directory and
                // then normalized, so they can be compared with the change list and the masks.
                var sourceFileNormalized = PathUtils.NormalizePath(System.IO.Path.IsPathRooted(item.EvaluatedInclude) ? item.EvaluatedInclude : (Path.GetFullPath(Path.Combine(item.Project.DirectoryPath, item.EvaluatedInclude))));
                // Missing sources are recorded as solution errors and get no task at all.
                if(!File.Exists(sourceFileNormalized))
                {
                    AppendSolutionError(ErrorCodes.NoErrorCode, string.Empty, string.Format(CppAnalyzerResources.SourceFileDoesNotExist, sourceFileNormalized, projectBox.Name), projectBox.Name, sourceFileNormalized);
                    continue;
                }
                var task = new MSBuildAnalysisTask(
                    item.EvaluatedInclude, item.Project.DirectoryPath, item.Project.FullPath,
                    Settings, item, projectBox)
                {
                    ProjectName = projectBox.Name,
                    TargetPlatform = projectBox.Platform,
                    TargetConfiguration = projectBox.Configuration,
                    TargetPath = AnalyzerOptions.TargetPath,
                    ProjectProperties = item.Project.Properties,
                };

                // Copies every metadata value, expanded through MSBuildUtils unless it is blank,
                // so each task carries resolved settings.
                foreach (var metadata in item.Metadata)
                    task.MetadataItems.Add(new ProjectMetadataItem(metadata.Name, string.IsNullOrWhiteSpace(metadata.EvaluatedValue) ? metadata.EvaluatedValue : MSBuildUtils.ExpandValue(item, metadata.Name, task.ParentProject.EvalProject)));

                // Files outside a non-empty change list, or files matched by the file masks or
                // exclude paths, still get a task, but with ToBeAnalyzed set to false.
                if ((projFilesAnalyze != null && projFilesAnalyze.Any() && !projFilesAnalyze.Contains(sourceFileNormalized, EnvironmentUtils.OSDependentPathComparer))  // the file has not been changed
                    || PathUtils.ExcludeFileFromAnalysis(sourceFileNormalized, Settings.FileMasks, excludedPaths)) // the file should not be analyzed
                    task.ToBeAnalyzed = false;

                tasks.Add(task);
            }

            return tasks;
        }

        List<string> GetEvbenorRulesConfigForProject(string projectPath, Project project)
        {
            // Paths from AnalyzerOptions come first, followed by None or Text items with the
            // rules-config extension. Items containing invalid path characters are dropped before
            // their path is parsed, and relative items are resolved against the project's folder.
            return AnalyzerOptions.RulesConfig.EVBENORRulesConfigPaths.Concat(project.Items
                    .Where(item => item.ItemType.Equals("none", StringComparison.OrdinalIgnoreCase) || item.ItemType.Equals("text", StringComparison.OrdinalIgnoreCase))
                        .Where(i => !Path.GetInvalidPathChars().Any(x => i.EvaluatedInclude.Contains(x)))
                        .Where(i => string.Equals(Path.GetExtension(i.EvaluatedInclude), AnalyzerResources.ExtensionEVBENORStudioСonfig, StringComparison.OrdinalIgnoreCase))
                        .Select(i => Path.IsPathRooted(i.EvaluatedInclude) ? i.EvaluatedInclude : Path.Combine(Path.GetDirectoryName(projectPath), i.EvaluatedInclude))
                ).ToList();
        }


        #region Preprocessor Settings
        bool VCToolsetIsSupported(CppProjectBox projectBox, out string toolsetName)
        {
            // Reads the first property named PlatformToolset, ignoring case, and expands it. The
            // out name may come back blank, which the caller reports as not found.
            var property = projectBox.EvalProject.Properties.FirstOrDefault(p => string.Equals(p.Name, MSBuildConstants.Tags.PlatformToolset, StringComparison.InvariantCultureIgnoreCase));
            toolsetName = MSBuildUtils.ExpandValue(property, projectBox.EvalProject);
            // we contribute to not working with projects with an unsupported toolset in an explicit form 
            return MSBuildUtils.IsToolsetNameSupported(toolsetName);
        }
        #endregion
        }
}
