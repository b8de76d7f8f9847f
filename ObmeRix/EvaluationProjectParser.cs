/*
 * Opens MSBuild projects through the evaluation API, wraps each one in an EvaluationProjectBox,
 * and collects the boxes in Projects. For a solution, it keeps the .vcxproj and .csproj entries
 * that are not solution folders and opens each in a task from the given factory. The solution
 * configuration is mapped to each project's own configuration, and results are parked in
 * _projectsDictionary, then copied to Projects in solution order once all tasks end. Without a
 * solution, projects are opened with the configuration and platform from AnalyzerOptions, and each
 * one is added to Projects under a lock. Opening errors are logged and become AnalysisRunState
 * values, which are combined with bitwise OR.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Exceptions;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Cpp;
using SolutionFile = BelraVex.ObmeRix.Analyzer.SolutionFile;

namespace BelraVex.ObmeRix
{
    class EvaluationProjectParser : IProjectParser
    {
        /// <summary>
        /// Written concurrently by the solution tasks and keyed by the box's Path with the default
        /// comparer. For that reason, the lookup after the tasks finish scans the entries with
        /// PathUtils.ComparePaths.
        /// </summary>
        private readonly ConcurrentDictionary<string, IProjectBox> _projectsDictionary = new ConcurrentDictionary<string, IProjectBox>();
        /// <summary>
        /// OpenProject adds to this list under a lock on the list itself, while the solution path
        /// adds to it only after all tasks have finished.
        /// </summary>
        public List<IProjectBox> Projects { get; private set; } = new List<IProjectBox>();

        private ApplicationSettings Settings { get; }
        /// <summary>
        /// Settable because OpenProject replaces it with a copy that carries a rules configuration.
        /// </summary>
        private AnalyzerOptions AnalyzerOptions { get; set; }
        private CancellationToken CancellationToken { get; }
        private ProgressReporter ProgressReporter { get; }
        private ProjectCollection ProjectCollection { get; }
        private SolutionFile SolutionFile { get; }

        internal EvaluationProjectParser(AnalyzerOptions analyzerOptions, ApplicationSettings settings, CancellationToken cancellationToken, ProgressReporter progressReporter, ProjectCollection projectCollection, SolutionFile solutionFile = null)
        {
            Settings = settings;
            AnalyzerOptions = analyzerOptions;
            CancellationToken = cancellationToken;
            ProgressReporter = progressReporter;
            ProjectCollection = projectCollection;
            SolutionFile = solutionFile;
        }

        public AnalysisRunState OpenProjectsFromSolution(SolutionConfigurationInSolution solutionConfigurationInSolution, Dictionary<string, Tuple<ProjectInSolution, IEnumerable<string>>> projectsAndFilesToAnalyze, string solutionPath, TaskFactory taskFactory)
        {
            AnalysisRunState projectRunState = AnalysisRunState.Success;
            var projects = projectsAndFilesToAnalyze
                .Select(s => s.Value.Item1)
                .Where(p =>
                {
                    var extension = Path.GetExtension(p.AbsolutePath);
                    return extension != null &&
                        (extension.Equals(".vcxproj", StringComparison.OrdinalIgnoreCase) ||
                        extension.Equals(".csproj", StringComparison.OrdinalIgnoreCase));
                })
                .ToList();
            // Returns Success without starting any task when the solution has no C++ or C#
            // project.
            if(projects.Count == 0)
            {
                return projectRunState;
            }

            int i = 0;
            // Solution folders are not projects, we don't need them
            var validProjects = projects
                .Where(p => p.ProjectType != SolutionProjectType.SolutionFolder)
                .ToList();
            var openProjectsTasks = new Task[validProjects.Count];
            ConcurrentBag<AnalysisRunState> projectRunStates = new ConcurrentBag<AnalysisRunState>();
            foreach (var project in validProjects)
            {
                // Each task adds its own state to the concurrent bag. The solution directory is
                // passed with a trailing separator, e.g. "C:\sln\".
                openProjectsTasks[i++] = taskFactory.StartNew(() => projectRunStates.Add(OpenProjectFromSolution(solutionConfigurationInSolution, project, Path.GetDirectoryName(solutionPath) + Path.DirectorySeparatorChar, SolutionFile.SolutionName)));
            }

            try
            {
                // WaitAll throws an AggregateException if any task faulted or was cancelled.
                Task.WaitAll(openProjectsTasks);
            }
            catch (AggregateException ex) when (ex.Flatten().InnerExceptions.Any(e => e is OperationCanceledException))
            {
                // On cancellation, this waits until every task has ended, with the empty
                // continuation absorbing their faults. It then returns the combined states without
                // adding any box to Projects. Aggregate exceptions that contain no cancellation
                // propagate.
                Task.WhenAll(openProjectsTasks).ContinueWith(t => { }).Wait();
                return projectRunStates.Aggregate(AnalysisRunState.Success, (accumulated, next) => accumulated | next);
            }

            // Projects that were skipped or failed have no dictionary entry and are left out of
            // Projects.
            foreach (var projectBox in validProjects
                .Select(project => _projectsDictionary.FirstOrDefault(p => PathUtils.ComparePaths(p.Key, project.AbsolutePath)).Value)
                .Where(projectBox => projectBox != null))
            {
                Projects.Add(projectBox);
            }

            return projectRunStates.Aggregate(AnalysisRunState.Success, (accumulated, next) => accumulated | next);
        }

        public AnalysisRunState OpenProjectsWithoutSolution(IDictionary<string, IEnumerable<string>> projectsToFilesMap, TaskFactory taskFactory)
        {
            // Only entries kept by FilterProjectsToFilesMap for ".vcxproj" get a task.
            projectsToFilesMap = Utils.FilterProjectsToFilesMap(projectsToFilesMap, ".vcxproj");
            int i = 0;
            var openProjectsTasks = new Task[projectsToFilesMap.Count];
            ConcurrentBag<AnalysisRunState> projectRunStates = new ConcurrentBag<AnalysisRunState>();
            foreach (var kvp in projectsToFilesMap)
            {
                // OpenProject catches its own opening errors and adds the box to Projects itself.
                openProjectsTasks[i++] = taskFactory.StartNew(() => projectRunStates.Add(OpenProject(kvp.Key)));
            }
            Task.WaitAll(openProjectsTasks);
            return projectRunStates.Aggregate(AnalysisRunState.Success, (aggregated, next) => aggregated | next);
        }

        public AnalysisRunState OpenProject(string filePath, IDictionary<string, IEnumerable<string>> projectsToFilesMap = null)
        {
            var runState = AnalysisRunState.Success;
            // A cancelled run returns Success without opening the project.
            if (CancellationToken.IsCancellationRequested)
            {
                return runState;
            }

            // Defaults are Debug and Win32, and spaces are removed from the platform, e.g. "Any
            // CPU" becomes "AnyCPU". The solution directory and name are empty here.
            var globalProperties = Utils.GetGlobalProperties(
                AnalyzerOptions.TargetConfiguration ?? "Debug",
                AnalyzerOptions.TargetPlatform?.Replace(" ", "") ?? "Win32", 
                "", 
                "",
                "",
                AnalyzerOptions.MSBuildProperties);

            // Uses an empty rules config when global settings are ignored, and the global one
            // otherwise. This runs on every call.
            AnalyzerOptions = AnalyzerOptions.WithEVBENORRulesConfig(AnalyzerOptions.IgnoreGlobalSettings ? new EVBENORRulesConfig() : EVBENORRulesConfig.GetGlobalRulesConfig());

            try
            {
                var projectBox = CreateEvaluationProjectBox(filePath, globalProperties);
                // Locked because OpenProjectsWithoutSolution calls this method from parallel
                // tasks, and List is not thread-safe.
                lock (Projects)
                {
                    Projects.Add(projectBox);
                }
            }
            catch (Exception ex)
            {
                // I/O, invalid-project, access and ObmeRix errors are logged as non-critical; any
                // other exception is logged as critical.
                var isCritical = !(ex is IOException || ex is InvalidProjectFileException || ex is UnauthorizedAccessException || ex is ObmeRixException);
                // Errors about an unsupported SDK are not logged, but they still set
                // the failure state.
                if (!NETCoreEvaluationEnvironment.IsUnsupportedSDKEvaluationException(ex))
                    EVBENORLogger.LogError(
                        ex,
                        isCritical,
                        string.Format(CppAnalyzerResources.ErrorMessageOpeningProject, filePath)
                    );
                // An invalid project file maps to InvalidSolutionOrProject, and every other
                // exception maps to GeneralException.
                runState = ex is InvalidProjectFileException ? AnalysisRunState.InvalidSolutionOrProject : AnalysisRunState.GeneralException;
            }

            return runState;
        }

        private AnalysisRunState OpenProjectFromSolution(SolutionConfigurationInSolution solutionConfigurationInSolution, ProjectInSolution project, string solutionDirectory, string solutionName = "")
        {
            var projectBox = ParseProjectInSolution(project, solutionConfigurationInSolution, solutionDirectory, out var runState, solutionName);
            // Only a produced box is stored; the run state is returned either way.
            if (projectBox != null)
            _projectsDictionary[projectBox.Path] = projectBox;
            return runState;
        }

        /// <summary>
        /// Returns null on cancellation, a missing file, an unmapped configuration, or a project
        /// excluded from the build. In those cases runState stays Success, and only an exception
        /// during creation changes it.
        /// </summary>
        private EvaluationProjectBox ParseProjectInSolution(ProjectInSolution projectInSolution, SolutionConfigurationInSolution solutionConfigurationInSolution, string solutionDirectory, out AnalysisRunState runState, string solutionName = "")
        {
            runState = AnalysisRunState.Success;
            if (CancellationToken.IsCancellationRequested)
            {
                return null;
            }

            var projectFilePath = PathUtils.NormalizePath(projectInSolution.AbsolutePath);
            if (string.IsNullOrWhiteSpace(projectFilePath) || !File.Exists(projectFilePath))
            {
                EVBENORLogger.LogError(CppAnalyzerResources.CannotOpenProject, projectFilePath);
                return null;
            }

            // Finds the project configuration whose key equals the solution configuration's full
            // name.
            var projectConfigInSolution = projectInSolution.ProjectConfigurations.FirstOrDefault(t => t.Key == solutionConfigurationInSolution.FullName).Value;
            if (projectConfigInSolution == null)
            {
                EVBENORLogger.LogError(CppAnalyzerResources.PlatformConfigNotFoundInSolution, solutionConfigurationInSolution.FullName, projectInSolution.ProjectName);
                return null;
            }

            if (!projectConfigInSolution.IncludeInBuild)
                return null;

            // Uses the configuration and platform that the solution assigns to this project,
            // together with the solution directory and name.
            var globalProperties = Utils.GetGlobalProperties(
                projectConfigInSolution.ConfigurationName,
                projectConfigInSolution.PlatformName,
                solutionDirectory,
                solutionName,
                "",
                AnalyzerOptions.MSBuildProperties);

            try
            {
                return CreateEvaluationProjectBox(projectInSolution.AbsolutePath, globalProperties);
            }
            catch (Exception ex)
            {
                // Unlike OpenProject, a VcVarsException is also treated as non-critical here.
                var isCritical = !(ex is IOException || ex is InvalidProjectFileException || ex is UnauthorizedAccessException || ex is ObmeRixException || ex is VcVarsException);
                EVBENORLogger.LogError(ex,
                    isCritical,
                    string.Format(
                        CppAnalyzerResources.ErrorMessageOpeningProject,
                        string.IsNullOrWhiteSpace(projectInSolution.RelativePath) ? projectInSolution.ProjectName : projectInSolution.RelativePath
                    )
                );
                runState = ex is InvalidProjectFileException ? AnalysisRunState.InvalidSolutionOrProject : AnalysisRunState.GeneralException;
                return null;
            }
            finally
            {
                // Runs only once the try block is entered, so projects rejected by the earlier
                // checks are not reported as opened.
                ProgressReporter.OnProjectOpened();
            }
        }

        private EvaluationProjectBox CreateEvaluationProjectBox(string projectPath, Dictionary<string, string> globalProperties)
        {
            // The project is created in the shared ProjectCollection, and the box keeps the global
            // properties used to evaluate it.
            return new EvaluationProjectBox(MSBuildUtils.CreateProject(projectPath, globalProperties, ProjectCollection), globalProperties);
        }
    }
}
