using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Exceptions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.MSBuild;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using Project = Microsoft.CodeAnalysis.Project;
using SolutionFile = BelraVex.ObmeRix.Analyzer.SolutionFile;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// Implements IProjectParser for C# projects. Each Open call overwrites ProjectToFilesMap and
    /// Projects, and OpenProject also overwrites AnalyzerOptions, so two Open calls running at once
    /// on one instance would overwrite each other's state.
    /// </summary>
    class DotNetProjectParser : IProjectParser
    {
        /// <summary>
        /// OpenProject replaces this with a copy that carries the rules configuration. Every later
        /// step, including box creation, unit creation and the parse option changes, reads whatever
        /// value is current at that point.
        /// </summary>
        private AnalyzerOptions AnalyzerOptions { get; set; }
        private CancellationToken CancellationToken { get; }
        private ApplicationSettings Settings { get; }
        private ProgressReporter ProgressReporter { get; }
        private LicenseInfo LicenseStatus { get; }
        private SolutionFile SolutionFile { get; }
        private ProjectCollection ProjectCollection { get; }

        /// <summary>
        /// Holds the result of the last Open call. Each call clears and refills it, except when a
        /// solution has no .csproj entries or cancellation is seen before loading starts; in those
        /// cases it keeps its previous contents.
        /// </summary>
        public List<IProjectBox> Projects { get; private set; } = new List<IProjectBox>();
        /// <summary>
        /// Built once per parser instance from the IRule classes that CreateAllRules finds. The
        /// same container is handed to every CSharpAnalysisUnit this parser creates.
        /// </summary>
        private RulesContainer RulesContainer { get; } = new RulesContainer(CreateAllRules(), false, true);
        /// <summary>
        /// Limits which documents get analysis units. Keys are normalized project paths, compared
        /// with the OS path comparer. A project with no entry has all of its eligible documents
        /// analyzed, because the lookup leaves its file list null.
        /// </summary>
        private IDictionary<string, IEnumerable<string>> ProjectToFilesMap { get; set; } = new Dictionary<string, IEnumerable<string>>(EnvironmentUtils.OSDependentPathComparer);
        /// <summary>
        /// Keyed by the contents of the MSBuild global property dictionary. Two separate
        /// dictionaries holding the same pairs therefore share one MSBuildWorkspace, and a project
        /// already opened in that workspace is found again instead of being reloaded.
        /// </summary>
        private ConcurrentDictionary<IDictionary<string, string>, MSBuildWorkspace> WorkspacesCache { get; } = new ConcurrentDictionary<IDictionary<string, string>, MSBuildWorkspace>(new DictionaryContentComparer());
        /// <summary>
        /// When a referenced assembly is searched for by simple name, these extensions are tried in
        /// this order inside each candidate folder.
        /// </summary>
        private readonly string[] _assemblyExtensions = new[] { ".winmd", ".dll", ".exe" };

        /// <summary>
        /// Only stores its arguments. When solutionFile is null, GetVcxProjectReferences returns
        /// nothing, so the outputs of native projects are never added as references.
        /// </summary>
        internal DotNetProjectParser(
            AnalyzerOptions analyzerOptions,
            ApplicationSettings settings,
            CancellationToken cancellationToken,
            ProgressReporter progressReporter,
            LicenseInfo licenseStatus,
            ProjectCollection projectCollection,
            SolutionFile solutionFile = null)
        {
            Settings = settings;
            AnalyzerOptions = analyzerOptions;
            CancellationToken = cancellationToken;
            ProgressReporter = progressReporter;
            LicenseStatus = licenseStatus;
            SolutionFile = solutionFile;
            ProjectCollection = projectCollection;
        }

        /// <summary>
        /// Entry point for a solution. Only .csproj entries are used. The file filter takes just
        /// the entries with a non-empty file list, yet every .csproj project is opened, so a
        /// project listed with a null or empty list gets no filter entry and all of its documents
        /// are analyzed.
        /// </summary>
        public AnalysisRunState OpenProjectsFromSolution(
            SolutionConfigurationInSolution solutionConfigurationInSolution,
            Dictionary<string, Tuple<ProjectInSolution, IEnumerable<string>>> projectsAndFilesToAnalyze,
            string solutionPath,
            TaskFactory taskFactory)
        {
            // A concurrent map is used because PrepareProjectBox reads it from parallel tasks.
            // Keys are normalized before they are stored.
            ProjectToFilesMap = new ConcurrentDictionary<string, IEnumerable<string>>(EnvironmentUtils.OSDependentPathComparer);

            foreach (var projAndFiles in projectsAndFilesToAnalyze
                         .Where(kvp => Path.GetExtension(kvp.Key).Equals(".csproj", StringComparison.OrdinalIgnoreCase)
                                       && kvp.Value.Item2 != null
                                       && kvp.Value.Item2.Any()))
            {
                ProjectToFilesMap.Add(PathUtils.NormalizePath(projAndFiles.Key), projAndFiles.Value.Item2);
            }

            // The "is true" pattern turns a null extension result into no match instead of an
            // exception.
            var projectsInSolution = projectsAndFilesToAnalyze
                                     .Select(s => s.Value.Item1)
                                     .Where(p => Path.GetExtension(p.AbsolutePath)?.Equals(".csproj", StringComparison.OrdinalIgnoreCase) is true)
                                     .ToList();

            // When there is nothing to open, Success is returned and Projects keeps its previous
            // contents.
            if (projectsInSolution.Count == 0)
                return AnalysisRunState.Success;

            return ParseProjectsInSolution(projectsInSolution, solutionConfigurationInSolution, solutionPath, taskFactory);
        }

        /// <summary>
        /// Opens projects that do not belong to a solution. All of them use the same configuration
        /// and platform from AnalyzerOptions, and their boxes are then prepared in parallel on
        /// taskFactory.
        /// </summary>
        public AnalysisRunState OpenProjectsWithoutSolution(
            IDictionary<string, IEnumerable<string>> projectsToFilesMap,
            TaskFactory taskFactory)
        {
            projectsToFilesMap = Utils.FilterProjectsToFilesMap(projectsToFilesMap, ".csproj");
            // Projects with an empty file list are left out of the filter here. They are still
            // opened by the loop below, which walks the keys of the filtered input map, so all of
            // their documents are analyzed.
            ProjectToFilesMap = new ConcurrentDictionary<string, IEnumerable<string>>
                (projectsToFilesMap.Where(pair => pair.Value.Any()),
                 EnvironmentUtils.OSDependentPathComparer);

            var properties = CreatePropertiesMap(AnalyzerOptions.TargetConfiguration,
                                                 AnalyzerOptions.TargetPlatform,
                                                 msBuildProperties: AnalyzerOptions.MSBuildProperties);

            // Cancellation is checked only once, before any project is loaded; a cancellation that
            // comes later is noticed inside PrepareProjectBox instead.
            if (CancellationToken.IsCancellationRequested)
                return AnalysisRunState.Success;

            var projectsToAnalyze = new List<Project>();

            // Maps each opened project's file path to the exact property dictionary used to open
            // it. PrepareProjectBoxes finds a project's properties by path in this map, so every
            // project added to projectsToAnalyze needs an entry here.
            var cachesData = new Dictionary<string, IDictionary<string, string>>(EnvironmentUtils.OSDependentPathComparer);

            foreach (var projectPath in projectsToFilesMap.Keys)
            {
                var name = string.Empty;
                try
                {
                    // A fresh copy is made for each project so that each cachesData entry owns its
                    // own dictionary. Because WorkspacesCache compares keys by content, all of
                    // these copies still resolve to the same cached workspace.
                    var tempProperties = new Dictionary<string, string>(properties);
                    var workspace = GetWorkspace(tempProperties);
                    name = Path.GetFileNameWithoutExtension(projectPath);
                    var projectsFromWorkspace = GetProjectsFromWorkspace(workspace, projectPath);
                    Project project;
                    // A multi-targeted project appears once per target framework. With exactly one
                    // instance that instance is used; otherwise TargetFrameworkResolver picks a
                    // framework and the first instance with that framework is taken.
                    if (projectsFromWorkspace.Count() == 1)
                        project = projectsFromWorkspace.First();
                    else
                    {
                        var projectsWithTfs = projectsFromWorkspace.Select(proj => (proj, TargetFrameworkInfo.Create(proj)));
                        var resolvedTf = TargetFrameworkResolver
                                        .ResolveTargetFramework(projectsWithTfs.Select(projToTf => projToTf.Item2));
                        project = projectsWithTfs.First(projToTf => projToTf.Item2.Equals(resolvedTf)).Item1;
                    }

                    // On this path only the preprocessor symbols are adjusted; the compilation
                    // options stay as they were loaded.
                    project = project.WithParseOptions(ModifyParseOptions(project.ParseOptions));

                    projectsToAnalyze.Add(project);
                    // Two requested paths can resolve to the same project file. In that case the
                    // properties from the first one are kept.
                    if (!cachesData.ContainsKey(project.FilePath))
                        cachesData.Add(project.FilePath, tempProperties);
                }
                catch (Exception ex)
                {
                    EVBENORLogger.LogError(ex, string.Format(AnalyzerResources.ErrorMessageOpeningProject, name));
                    continue;
                }
                finally
                {
                    // Runs for every key, whether the project opened or failed, so progress
                    // advances exactly once per requested project.
                    ProgressReporter.OnProjectOpened();
                }
            }

            return PrepareProjectBoxes(projectsToAnalyze, cachesData, taskFactory);
        }

        /// <summary>
        /// Opens a single project path. A map passed in replaces the file filter; without one, the
        /// filter left by the previous Open call stays in force.
        /// </summary>
        public AnalysisRunState OpenProject(string filePath,
            IDictionary<string, IEnumerable<string>> projectsToFilesMap = null)
        {
            if (projectsToFilesMap != null)
            {
                projectsToFilesMap = Utils.FilterProjectsToFilesMap(projectsToFilesMap, ".csproj");
                ProjectToFilesMap = new ConcurrentDictionary<string, IEnumerable<string>>
                    (
                    projectsToFilesMap.Where(pair => pair.Value.Any()),
                    EnvironmentUtils.OSDependentPathComparer);
            }

            // Spaces are removed from the platform before it goes into the global properties, so
            // "Any CPU" becomes "AnyCPU".
            var properties = CreatePropertiesMap(AnalyzerOptions.TargetConfiguration,
                                                 AnalyzerOptions.TargetPlatform?.Replace(" ", ""),
                                                 msBuildProperties: AnalyzerOptions.MSBuildProperties);

            var workspace = GetWorkspace(properties);

            // The global rules configuration is applied unless IgnoreGlobalSettings is set, in
            // which case a new empty configuration is used instead. The property is overwritten so
            // that the box constructors below and PrepareProjectBox all see the result.
            AnalyzerOptions = AnalyzerOptions.WithEVBENORRulesConfig(AnalyzerOptions.IgnoreGlobalSettings ?
                                                                 new EVBENORRulesConfig() :
                                                                 EVBENORRulesConfig.GetGlobalRulesConfig());

            // Every target framework instance of the project is wrapped in a box, and one box is
            // chosen through TargetFrameworkResolver with no preferred framework.
            var selectedProject = SelectProjectBoxForAnalysisByTF(
                    GetProjectsFromWorkspace(workspace, filePath)
                                    .Select(codeAnalysisProj =>
                                    new DotNetProjectBox(codeAnalysisProj, ProjectCollection, AnalyzerOptions, false, properties)));

            selectedProject.MarkForAnalysis();

            WarnNETSdkIsNotSupportedIfNecessary(selectedProject);

            // Replaces selectedProject.Project with a project that has restored metadata
            // references and generated XAML documents. The option changes that follow have to
            // build on this updated project, which is why they come after this call.
            AppendAdditionalRefsAndDocs(selectedProject);

            // Workspace load failures are written to the log here. They add no V051 solution
            // error, because no project name is passed.
            LogProjectErrors(AnalyzerOptions, workspace.Diagnostics);

            // ModifyCompilationOptions reads the box's Configuration property and the project path
            // to extend the strong name key search paths.
            selectedProject.Project = selectedProject.Project.WithCompilationOptions(
                ModifyCompilationOptions(selectedProject.Project.CompilationOptions, selectedProject));
            selectedProject.Project = selectedProject.Project.WithParseOptions(
                ModifyParseOptions(selectedProject.Project.ParseOptions));

            // PrepareProjectBox builds a new box from the adjusted project. It returns null when
            // cancelled, for a non-C# project, when no compilation is produced or on failure, and
            // that null is still stored, so Projects then holds one null entry. runState separates
            // real failures from the Success returned for cancellation or a non-C# project.
            Projects.Clear();
            Projects.Add(PrepareProjectBox(selectedProject.Project, CancellationToken, properties, out var runState));

            return runState;
        }

        /// <summary>
        /// Prepares boxes in parallel, one task per project, and then links each project's semantic
        /// model cache to the caches of the projects it references. projectToProperties must
        /// contain every project's FilePath: a missing one makes First throw inside the task,
        /// Task.WaitAll rethrows that as an AggregateException, and the whole call returns
        /// GeneralException.
        /// </summary>
        private AnalysisRunState PrepareProjectBoxes(IEnumerable<Project> projectsForAnalysis, Dictionary<string, IDictionary<string, string>> projectToProperties, TaskFactory taskFactory, IEnumerable<Project> allSolutionProjects = null)
        {
            try
            {
                var i = 0;
                // projectsForAnalysis is enumerated here, again in the loop and again when the
                // results are put in order. On the solution path it is a deferred query, so it has
                // to yield the same projects on every pass.
                var count = projectsForAnalysis.Count();
                // Serves only as a thread-safe collection for the tasks. It is disposed when the
                // method returns, after its boxes have been copied into Projects.
                using var projectBoxes = new BlockingCollection<IProjectBox>();
                // PrepareProjectBox fills this only for projects that reached cache creation.
                // Projects skipped for cancellation, a missing compilation or a disabled C#
                // language therefore take no part in the linking below.
                var projectCaches = new ConcurrentDictionary<Project, SemanticModelCachesContainer>();
                var tasks = new Task[count];
                var projectRunStates = new ConcurrentBag<AnalysisRunState>();
                foreach (var project in projectsForAnalysis)
                {
                    // i is incremented outside the lambda, so each task gets its own slot. The
                    // lambda captures the loop variable project, and C# foreach gives each
                    // iteration its own copy of that variable.
                    tasks[i++] = taskFactory.StartNew(() =>
                    {
                        var projectBox = PrepareProjectBox(project, CancellationToken,
                                                           projectToProperties.First(tp => string.Equals(tp.Key, project.FilePath, EnvironmentUtils.OSDependentPathComparisonOption)).Value,
                                                           out var projectRunState,
                                                           projectCaches);
                        if (projectBox != null)
                            projectBoxes.Add(projectBox);
                        projectRunStates.Add(projectRunState);
                    });
                }

                // An exception thrown inside any task is rethrown here as an AggregateException
                // and handled by the outer catch.
                Task.WaitAll(tasks);

                // Each reference of a prepared project is handled in one of three ways. If the
                // referenced project was prepared in this run, its existing cache is shared.
                // Otherwise, if it is among allSolutionProjects, its compilation and cache are
                // built lazily on first use. Otherwise the reference gets no cache. For example,
                // when App references Core and Utils and only Core was prepared, Core's cache is
                // reused, and Utils is compiled only if something asks for it.
                foreach (var projectCache in projectCaches)
                {
                    var dependentCaches = new Dictionary<string, Lazy<SemanticModelCachesContainer>>();
                    foreach (var projectReference in projectCache.Key.ProjectReferences)
                    {
                        var analyzedReference = projectCaches.Keys.FirstOrDefault(proj => proj.Id == projectReference.ProjectId);
                        if (analyzedReference != null)
                        {
                            var analyzedProjectCache = projectCaches[analyzedReference];
                            dependentCaches.Add(analyzedReference.FilePath, new Lazy<SemanticModelCachesContainer>(() => analyzedProjectCache));
                            continue;
                        }

                        var solutionProject = allSolutionProjects?.FirstOrDefault(proj => proj.Id == projectReference.ProjectId);
                        if (solutionProject != null)
                        {
                            // The lazy factory runs the first time a dependent cache is read,
                            // which can be after this method has returned. A cancelled compilation
                            // produces a null cache.
                            dependentCaches.Add(solutionProject.FilePath, new Lazy<SemanticModelCachesContainer>(() =>
                            {
                                try
                                {
                                    var solutionProjectCompilation = GetProjectCompilation(solutionProject, CancellationToken);
                                    return solutionProjectCompilation is null
                                        ? null
                                        : new SemanticModelCachesContainer(solutionProjectCompilation, solutionProject.Documents, CancellationToken, null);
                                }
                                catch (InvalidProjectFileException ex)
                                {
                                    // Only project file errors are turned into a null cache; any
                                    // other exception propagates to the code that reads the Lazy
                                    // value.
                                    EVBENORLogger.LogError(ex, false);
                                    return null;
                                }
                            }));
                        }
                    }

                    projectCache.Value.InitDependentCaches(dependentCaches);
                }

                // Only the dictionary is cleared. The caches stay reachable through their boxes
                // and through the dependent cache links.
                projectCaches.Clear();

                // Results are put back in the order of projectsForAnalysis rather than the order
                // in which tasks completed, and projects without a box are left out.
                var projectsToAdd = new List<IProjectBox>();
                foreach (var project in projectsForAnalysis)
                    projectsToAdd.Add(projectBoxes.FirstOrDefault(p => ((DotNetProjectBox)p).Project.FilePath.Equals(project.FilePath, EnvironmentUtils.OSDependentPathComparisonOption)));

                Projects.Clear();
                Projects.AddRange(projectsToAdd.Where(project => project != null));

                // Run states are flags, so OR-ing them keeps every kind of problem that any task
                // reported.
                return projectRunStates.Aggregate(AnalysisRunState.Success, (accumulated, next) => accumulated | next);
            }
            catch (Exception e)
            {
                EVBENORLogger.LogError(e);
                // A project file error maps to InvalidSolutionOrProject. Everything else,
                // including an AggregateException from Task.WaitAll, maps to GeneralException.
                return e is InvalidProjectFileException
                    ? AnalysisRunState.InvalidSolutionOrProject
                    : AnalysisRunState.GeneralException;
            }
        }

        /// <summary>
        /// Blocks on GetCompilationAsync. It returns null only when the wait was cancelled through
        /// cancellationToken. Recognized failures are rethrown as InvalidProjectFileException
        /// carrying the project name, and any other exception is rethrown unchanged.
        /// </summary>
        private Compilation GetProjectCompilation(Project project, CancellationToken cancellationToken)
        {
            Compilation compilation = null;

            try
            {
                compilation = project.GetCompilationAsync(cancellationToken).Result;
            }
            // 'VisualBasicCompilation' throws a 'NullReferenceException' if the source file content is corrupted.
            // We should not analyze such a file and need to catch it here.
            // 'VisualBasicCompilation' throws an 'ArgumentException' with message "No file exists at path" if there is no project file on disk.
            // In this case, we should show user a meaningful message.
            catch (AggregateException e)
            {
                // In context of awaiting the result of 'GetCompilationAsync' operation by accessing to the 'Result'
                // AggregatedException wraps the TaskCanceledException.
                // https://docs.microsoft.com/en-us/dotnet/api/system.threading.tasks.task-1.result?redirectedfrom=MSDN&view=net-5.0#System_Threading_Tasks_Task_1_Result
                if (e.InnerException is TaskCanceledException && cancellationToken.IsCancellationRequested)
                    return null;

                // The cases are checked in this order. A PlatformNotSupportedException gets a
                // fixed resource message. An ArgumentException contributes its own message.
                // Otherwise, the first NullReferenceException raised from the Visual Basic
                // compilation namespace contributes its message. If none of these apply,
                // errorMessage is null and the original exception is rethrown.
                var errorMessage = e.InnerException is PlatformNotSupportedException
                                    ? AnalyzerResources.AnalysisOfProjectNotSupportedOnCurrentPlatform
                                    : e.InnerException is ArgumentException
                                        ? e.InnerException.Message
                                        : e.FirstInnerException<NullReferenceException>(p => string.Equals(p.Source, typeof(Microsoft.CodeAnalysis.VisualBasic.VisualBasicCompilation).Namespace))?.Message;

                // Callers map InvalidProjectFileException to InvalidSolutionOrProject rather than
                // GeneralException.
                if (!string.IsNullOrWhiteSpace(errorMessage))
                    throw new InvalidProjectFileException(string.Format(AnalyzerResources.GetCompilationError, project.Name, errorMessage));

                throw;
            }

            return compilation;
        }

        /// <summary>
        /// Turns one Roslyn project into a DotNetProjectBox with one CSharpAnalysisUnit per
        /// eligible document. It returns null with Success on cancellation, for a non-C# project,
        /// or when no compilation is produced. It returns the box without units when the rules
        /// configuration disables C#. On failure it returns null and sets runState from the
        /// exception type.
        /// </summary>
        private DotNetProjectBox PrepareProjectBox(Project project,
                                                   CancellationToken cancellationToken,
                                                   IDictionary<string, string> properties,
                                                   out AnalysisRunState runState,
                                                   ConcurrentDictionary<Project, SemanticModelCachesContainer> projectCaches = null)
        {
            runState = AnalysisRunState.Success;

            try
            {
                if (cancellationToken.IsCancellationRequested)
                    return null;

                // The box is created before the language check, which reads project.Language
                // directly.
                var projectBox = new DotNetProjectBox(project, ProjectCollection, AnalyzerOptions, true, properties);

                // MSBuild supports both VB.NET and C#
                // we want to ignore vb projects for now
                if (project.Language != "C#")
                    return null;

                var name = project.Name;

                // Outputs of referenced native projects are added as metadata references. The list
                // is empty when the parser has no solution file.
                foreach (var projectReference in GetVcxProjectReferences(projectBox))
                {
                    project = project.AddMetadataReference(MetadataReference.CreateFromFile(projectReference));
                }

                // The box has to hold the augmented project, because the compilation and the
                // analysis units are both built from it.
                projectBox.Project = project;
                var compilation = GetProjectCompilation(project, cancellationToken);

                if (compilation == null)
                    return null;

                // filesToAnalyze stays null when the project has no filter entry, and the document
                // loop treats null as "analyze every document".
                ProjectToFilesMap.TryGetValue(project.FilePath, out var filesToAnalyze);

                var analysisUnits = new List<BaseAnalysisUnit>();
                // The box holds this same list, and the loop below fills it in place.
                projectBox.Tasks = analysisUnits;

                // Builds the per-project options: the rules configuration read from the evaluated
                // project file, plus project-specific rule configurations. These options drive the
                // C# check, the exclude paths and every unit.
                var analyzerOptions = AnalyzerOptions.WithEVBENORRulesConfig(EVBENORRulesConfig.GetRulesConfig(projectBox.EvalProject)).WithProjectPVSRulesConfigs(projectBox);

                // When C# is disabled, the box is returned with no units before compilation errors
                // are logged and before a cache is registered, so the project is also left out of
                // cache linking.
                if(analyzerOptions.RulesConfig.GetDisabledLanguage().Where(item => item.Language == "C#").Any())
                    return projectBox;

                LogCompilationErrors(AnalyzerOptions, compilation, name);

                // One cache is created per project and shared by all of that project's analysis
                // units.
                var cache = new SemanticModelCachesContainer(compilation, project.Documents, cancellationToken, projectBox.TargetFramework);

                // projectCaches is null when this is called from OpenProject, so no cross-project
                // linking happens on that path.
                projectCaches?.TryAdd(project, cache);

                // Exclusion masks from the settings come first, followed by the project's
                // configured exclude paths.
                var excludePaths = Settings.PathMasks.Concat(analyzerOptions.RulesConfig.GetExcludePaths().Select(ep => ep.ExcludePath)).ToArray();

                // Built when the first document passes the file filter, so a project with no
                // matching document never scans its compile items.
                ISet<string> autogenItemsCache = null;

                foreach (var document in project.Documents)
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    // Documents without a path are skipped. A document path is expanded with
                    // FileInfo.FullName before it is looked up in the filter list with the OS path
                    // comparer.
                    if (document.FilePath != null &&
                        (filesToAnalyze == null ||
                        filesToAnalyze.Contains(new FileInfo(document.FilePath).FullName, EnvironmentUtils.OSDependentPathComparer)))
                    {
                        if (autogenItemsCache == null)
                            autogenItemsCache = CreateAutogenCompileItemsCache(projectBox);

                        // Documents under the system temp folder are skipped before any other
                        // check.
                        if (document.FilePath.StartsWith(Path.GetTempPath(), EnvironmentUtils.OSDependentPathComparisonOption))
                            continue;

                        // A document is treated as generated either by its suffix or by AutoGen
                        // metadata on its compile item.
                        if (IsAutoGenerated(document, autogenItemsCache))
                            continue;

                        // A document that the project lists but that is missing on disk is logged
                        // and skipped rather than analyzed.
                        if (!File.Exists(document.FilePath))
                        {
                            EVBENORLogger.LogError(AnalyzerResources.ErrorMessageCouldNotFindFile, document.FilePath);
                            continue;
                        }

                        if (PathUtils.ExcludeFileFromAnalysis(document.FilePath, Settings.FileMasks, excludePaths))
                            continue;

                        // Units are created only for a C# compilation.
                        if(compilation is CSharpCompilation)
                            analysisUnits.Add(new CSharpAnalysisUnit(analyzerOptions, projectBox, compilation, document, Settings, cache, RulesContainer, LicenseStatus));
                    }
                }

                return projectBox;
            }
            catch (Exception e)
            {
                // An unsupported SDK error is logged once per distinct message. Other errors are
                // logged with the second argument false for project file errors and true
                // otherwise. The run state becomes InvalidSolutionOrProject for a project file
                // error and GeneralException for anything else.
                var isInvalidProjectFileException = e is InvalidProjectFileException;
                // Since the 7.0.0 for .NET Core and now .NET 5 version 5.0.100 of the .NET SDK does not support .NET Framework 4.*.
                // https://github.com/dotnet/roslyn/issues/47455
                if (NETCoreEvaluationEnvironment.IsUnsupportedSDKEvaluationException(e))
                {
                    var message = string.Format(AnalyzerResources.DontSupportNETSDK_Verbose, project.Name, 6u);
                    EVBENORLogger.LogUniqueError(message);
                }
                else
                    EVBENORLogger.LogError(e, !isInvalidProjectFileException);

                runState = isInvalidProjectFileException ? AnalysisRunState.InvalidSolutionOrProject : AnalysisRunState.GeneralException;
                return null;
            }
        }

        /// <summary>
        /// Gets the list of paths to binaries from the project references from vcxproj.
        /// </summary>
        /// <param name="projectBox">The project to get the .vcxproj project references from</param>
        /// <returns>List of paths to the binaries generated during vcxproj build process</returns>
        private List<string> GetVcxProjectReferences(DotNetProjectBox projectBox)
        {
            // Without a solution file, the GUID of a referenced project cannot be resolved to a
            // solution entry, so nothing is returned.
            if (SolutionFile is null)
                return new List<string>();

            var vcxProjRefItems = projectBox.EvalProject.AllEvaluatedItems
                .Where(item => item.ItemType == "ProjectReference");

            var targetVcxPaths = new List<string>();

            foreach (var vcxProjRefItem in vcxProjRefItems)
            {
                // Only ProjectReference items that point to .vcxproj files are considered. A
                // relative include is resolved against the folder of the referencing project.
                if (!string.Equals(Path.GetExtension(vcxProjRefItem.EvaluatedInclude), ".vcxproj",
                                   StringComparison.OrdinalIgnoreCase))
                    continue;

                var vcxPath = Path.IsPathRooted(vcxProjRefItem.EvaluatedInclude)
                    ? vcxProjRefItem.EvaluatedInclude
                    : Path.Combine(Path.GetDirectoryName(projectBox.Path), vcxProjRefItem.EvaluatedInclude);

                if (!File.Exists(vcxPath))
                    continue;

                // The item's Project metadata is expanded and then matched, ignoring case, against
                // the GUIDs of the solution's projects.
                var guidMetadata = vcxProjRefItem
                    .Metadata
                    .FirstOrDefault(item => item
                                            .Name
                                            .Equals("Project", StringComparison.OrdinalIgnoreCase));

                if (guidMetadata is null)
                    continue;

                var projectInSolution = SolutionFile
                    .ProjectsInOrder
                    .FirstOrDefault(prj => prj.ProjectGuid.Equals(MSBuildUtils.ExpandValue(guidMetadata, projectBox.EvalProject),
                                                                StringComparison.OrdinalIgnoreCase));

                if (projectInSolution is null)
                    continue;

                // The analyzer's target configuration and platform are mapped to the native
                // project's own configuration and platform. A project without such a mapping is
                // skipped.
                var projConfigurationInSolution =
                    SolutionParser.GetProjectConfigurationFromSolutionConfiguration(projectInSolution,
                                                                                    AnalyzerOptions.TargetConfiguration,
                                                                                    AnalyzerOptions.TargetPlatform);

                if (projConfigurationInSolution is null)
                    continue;

                // The global properties are built from the mapped configuration and platform,
                // SolutionFile.PathSolutionPath, two empty strings and no extra MSBuild
                // properties.
                var properties = Utils.GetGlobalProperties(projConfigurationInSolution.ConfigurationName,
                                                           projConfigurationInSolution.PlatformName,
                                                           SolutionFile.PathSolutionPath,
                                                           "",
                                                           "",
                                                           null);

                // The native project is evaluated in the shared ProjectCollection so that its
                // TargetPath property can be read.
                var project = MSBuildUtils.CreateProject(vcxPath, properties, ProjectCollection);

                var targetPathProperty = project.Properties.FirstOrDefault(p =>
                                                                       p.Name.Equals("TargetPath",
                                                                                     StringComparison.OrdinalIgnoreCase));
                if (targetPathProperty is null)
                    continue;

                var targetPath = MSBuildUtils.ExpandValue(targetPathProperty, projectBox.EvalProject);
                // Only an output that exists on disk is returned, so a native project that has not
                // been built contributes nothing.
                if (File.Exists(targetPath))
                    targetVcxPaths.Add(targetPath);
            }

            return targetVcxPaths;
        }

        /// <summary>
        /// The suffix checks ignore case, so Form1.Designer.cs or App.g.i.cs count as generated
        /// without the cache being consulted. Any other path is normalized and looked up in the set
        /// of AutoGen compile items, which CreateAutogenCompileItemsCache normalizes in the same
        /// way.
        /// </summary>
        private bool IsAutoGenerated(Document document, ISet<string> autogenItemsCache)
        {
            var path = document.FilePath;
            if (path.EndsWith(".g.cs", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".g.i.cs", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".designer.cs", StringComparison.OrdinalIgnoreCase))
                return true;

            return autogenItemsCache.Contains(PathUtils.NormalizePath(path));
        }

        /// <summary>
        /// Works in phases. First, a task per solution project loads that project and, breadth
        /// first, every project it references. Next, each distinct pair of project path and target
        /// framework gets one ProjectInfo. All ProjectInfos then go into one new solution, and
        /// PrepareProjectBoxes prepares the projects that are marked for analysis.
        /// </summary>
        private AnalysisRunState ParseProjectsInSolution
        (
            List<ProjectInSolution> projectsInSolution,
            SolutionConfigurationInSolution solutionConfigurationInSolution,
            string solutionPath,
            TaskFactory taskFactory)
        {
            // Maps a normalized project path to every target framework instance loaded for it. The
            // instance chosen for analysis is marked through SetProjectForAnalysisInCache.
            var projectsForProcessing = new ConcurrentDictionary<string, IEnumerable<DotNetProjectBox>>(EnvironmentUtils.OSDependentPathComparer);
            // Keeps ProjectInfo creation to one per path and target framework across all tasks.
            var projectInstances = new ConcurrentDictionary<ProjectInfoIdentity, ProjectInfo>(new ProjectInfoIdentityEqualityComparer());
            // Shared by every ParseProjectInSolution call so that workspace loading never runs on
            // two tasks at once.
            var workspaceLocker = new object();

            var i = 0;

            var tasks = new Task[projectsInSolution.Count];

            var projectInfoTasks = new ConcurrentBag<Task>();
            var projectRunStates = new ConcurrentBag<AnalysisRunState>();
            foreach (var projectInSolution in projectsInSolution)
            {
                tasks[i++] = taskFactory.StartNew(() =>
                {
                    // Single expects exactly one instance marked for analysis. A null result means
                    // the project was skipped or failed, and only its run state is kept.
                    var projectBox = ParseProjectInSolution(projectInSolution, solutionConfigurationInSolution, solutionPath, projectsForProcessing, workspaceLocker, out var runState, isProjectForAnalysis: true)?.Single();

                    if (projectBox == null)
                    {
                        projectRunStates.Add(runState);
                        return;
                    }

                    // Returns the project box itself, followed by every instance of the solution
                    // projects it references directly or transitively.
                    var referencedRunStates = AppendReferencedProjects(projectBox,
                        solutionConfigurationInSolution,
                        projectsForProcessing,
                        solutionPath,
                        workspaceLocker,
                        out var referencedRunState);
                    projectRunStates.Add(runState | referencedRunState);

                    foreach (var projectBoxPerPath in referencedRunStates)
                    {
                        if (CancellationToken.IsCancellationRequested)
                            break;

                        // One task is started per project instance. TryAdd with a null value
                        // reserves the key, so only the task that wins the race builds the
                        // ProjectInfo, and AddOrUpdate then replaces the null placeholder.
                        projectInfoTasks.Add(taskFactory.StartNew(() =>
                        {
                            if (CancellationToken.IsCancellationRequested)
                                return;

                            var key = new ProjectInfoIdentity(projectBoxPerPath.Project.FilePath, projectBoxPerPath.TargetFramework);
                            if (projectInstances.TryAdd(key, null))
                            {
                                var projectInfo = CreateProjectInfo(projectBoxPerPath, projectsForProcessing);

                                projectInstances.AddOrUpdate(key,
                                                             projectInfo,
                                                             (k, v) => projectInfo);
                            }
                        }));
                    }

                    // Progress is reported once this project's ProjectInfo tasks have been queued,
                    // not once they finish.
                    ProgressReporter.OnProjectOpened();
                });
            }

            // The outer tasks have to finish first because they are the ones adding to
            // projectInfoTasks; waiting on the bag any earlier could miss tasks that are still
            // being queued.
            Task.WaitAll(tasks);
            Task.WaitAll(projectInfoTasks.ToArray());

            // Failures from every cached workspace are logged once, after all loading is done,
            // rather than per project.
            foreach (var workspace in WorkspacesCache)
                LogProjectErrors(AnalyzerOptions, workspace.Value.Diagnostics);

            // A new empty solution is built. Each ProjectInfo keeps its original ProjectId, which
            // is what the rewritten project references and the selection below match on.
            var solution = MSBuildWorkspace.Create().CurrentSolution;
            foreach (var projectInfo in projectInstances.Values)
            {
                solution = solution.AddProject(projectInfo);
            }

            // Keeps the projects whose id belongs to an instance marked for analysis. Projects
            // that are only referenced stay in the solution for compilation but get no boxes.
            var projectList = solution.Projects.Where(p => projectsForProcessing.Values.Any(projProcessingList => projProcessingList.Any(pBox => pBox.Project.Id.Id == p.Id.Id && pBox.IsProjectForAnalysis))).ToList();

            // The projects are passed in solution order, each found by path among the marked
            // projects. The properties map takes, for each path that has a marked instance, that
            // instance's file path and properties. Every .csproj in the new solution is offered
            // for lazy dependent caches.
            projectRunStates.Add(PrepareProjectBoxes
            (
                projectsInSolution.Select
                (
                    projectInSolution => projectList.FirstOrDefault
                    (
                        p => PathUtils.ComparePaths(p.FilePath, projectInSolution.AbsolutePath)
                    )
                ).Where(p => p != null),
                projectsForProcessing.Values.Where(p => p.Any(q => q.IsProjectForAnalysis)).ToDictionary(p => p.Single(pBox => pBox.IsProjectForAnalysis).Project.FilePath, p => p.Single(pBox => pBox.IsProjectForAnalysis).Properties, EnvironmentUtils.OSDependentPathComparer),
                taskFactory,
                solution.Projects.Where(p => Path
                .GetExtension(p.FilePath).Equals(".csproj", StringComparison.OrdinalIgnoreCase))
            ));

            // Combines the per-project load states with the state returned from preparing the
            // boxes.
            return projectRunStates.Aggregate(AnalysisRunState.Success, (accumulated, next) => accumulated | next);
        }

        /// <summary>
        /// Rebuilds a loaded project as a ProjectInfo for the new solution, with patched
        /// compilation and parse options. Every document's text is read now, blocking on each read,
        /// and wrapped in a loader, so the new solution uses the text as it is at this point rather
        /// than loading it again.
        /// </summary>
        private ProjectInfo CreateProjectInfo(DotNetProjectBox projectBox,
            ConcurrentDictionary<string, IEnumerable<DotNetProjectBox>> projectsForProcessing)
        {
            var project = projectBox.Project;
            return ProjectInfo.Create (
                project.Id,
                project.Version,
                project.Name,
                project.AssemblyName,
                project.Language,
                project.FilePath,
                project.OutputFilePath,
                ModifyCompilationOptions(project.CompilationOptions, projectBox),
                ModifyParseOptions(project.ParseOptions),
                project.Documents.Select(document =>
                {
                    var textAndVersion = TextAndVersion.Create(
                        document.GetTextAsync().Result,
                        document.GetTextVersionAsync().Result,
                        document.FilePath
                    );
                    var textLoader = TextLoader.From(textAndVersion);
                    return DocumentInfo.Create(
                        document.Id,
                        document.Name,
                        document.Folders,
                        document.SourceCodeKind,
                        textLoader,
                        document.FilePath
                    );
                }).ToList(),
                project.ProjectReferences.Select(pr =>
                {
                    // Each project reference is redirected. The referenced path is looked up among
                    // the loaded instances, and SelectProjectBoxForAnalysisByTF, given this box's
                    // target framework as the preferred one, picks the instance that supplies the
                    // id. References with no path or with no loaded instances are dropped, and
                    // Distinct removes duplicate references.
                    var projectReference = project.Solution.GetProject(pr.ProjectId);
                    var normalizeProjectReference = PathUtils.NormalizePath(projectReference.FilePath) ?? string.Empty;

                    if (string.IsNullOrEmpty(normalizeProjectReference))
                        return null;

                    ProjectId projectId = null;

                    var projects = projectsForProcessing.Values.FirstOrDefault(list =>
                            list.Any(pBox => string.Equals(PathUtils.NormalizePath(pBox.Project.FilePath), normalizeProjectReference, EnvironmentUtils.OSDependentPathComparisonOption)));
                    if (projects != null)
                        projectId = SelectProjectBoxForAnalysisByTF(projects, projectBox.TargetFramework).Project.Id;

                    return projectId != null ? new ProjectReference(projectId, pr.Aliases) : null;
                }).Where(pr => pr != null).Distinct().ToList(),
                project.MetadataReferences,
                project.AnalyzerReferences,
                project.AdditionalDocuments.Select(document =>
                {
                    var textAndVersion = TextAndVersion.Create(
                        document.GetTextAsync().Result,
                        document.GetTextVersionAsync().Result,
                        document.FilePath
                    );

                    var textLoader = TextLoader.From(textAndVersion);
                    // Additional documents are always recreated as Regular, and the final false
                    // marks them as not generated.
                    return DocumentInfo.Create(
                        document.Id,
                        document.Name,
                        document.Folders,
                        SourceCodeKind.Regular,
                        textLoader,
                        document.FilePath,
                        false
                    );
                }).ToList()
                );
        }

        /// <summary>
        /// Loads one solution project under the chosen solution configuration and returns its
        /// boxes, one per target framework. Results are cached in projectsForProcessing by
        /// normalized path, so a project reached again, as a reference or from another task, is not
        /// loaded twice. When isProjectForAnalysis is set, only the marked instance is returned;
        /// otherwise all instances are returned.
        /// </summary>
        private IEnumerable<DotNetProjectBox> ParseProjectInSolution(
            ProjectInSolution projectInSolution,
            SolutionConfigurationInSolution solutionConfigurationInSolution,
            string solutionPath,
            ConcurrentDictionary<string, IEnumerable<DotNetProjectBox>> projectsForProcessing,
            object workspaceLocker,
            out AnalysisRunState runState,
            bool allowVbProjects = false,
            bool isProjectForAnalysis = false)
        {
            runState = AnalysisRunState.Success;

            if (CancellationToken.IsCancellationRequested)
                return null;

            var path = PathUtils.NormalizePath(projectInSolution.AbsolutePath);
            // Missing files are skipped, and so is anything other than a .csproj unless
            // allowVbProjects is set. Because && binds tighter than ||, the extension test applies
            // only when allowVbProjects is false.
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path) || allowVbProjects is false && Path.GetExtension(path) != ".csproj")
                return null;

            // A cached project that is asked for analysis for the first time, such as one first
            // loaded as a reference, gets an instance marked at this point.
            if (projectsForProcessing.TryGetValue(path, out var projectBoxes))
            {
                if (isProjectForAnalysis)
                {
                    if (projectBoxes.All(pBox => !pBox.IsProjectForAnalysis))
                        projectBoxes = SetProjectForAnalysisInCache(projectBoxes);
                }

                return isProjectForAnalysis
                    ? projectBoxes.Where(pBox => pBox.IsProjectForAnalysis)
                    : projectBoxes;
            }

            // The project has to take part in the chosen solution configuration and be included in
            // the build; otherwise null is returned with Success.
            var currentConfigurationInfo = projectInSolution.ProjectConfigurations.FirstOrDefault(t => t.Key == solutionConfigurationInSolution.FullName).Value;
            if (currentConfigurationInfo == null || !currentConfigurationInfo.IncludeInBuild)
                return null;

            var targetConfiguration = currentConfigurationInfo.ConfigurationName;
            var targetPlatform      = currentConfigurationInfo.PlatformName;
            var solutionDir         = Path.GetDirectoryName(solutionPath);
            // The solution directory is passed with a trailing separator, so a solution at
            // src/App.sln gives "src" followed by the separator. The solution's name without
            // extension and its full path are passed as well.
            var properties          = CreatePropertiesMap(targetConfiguration,
                                                          targetPlatform,
                                                          solutionDir + Path.DirectorySeparatorChar,
                                                          Path.GetFileNameWithoutExtension(solutionPath),
                                                          solutionPath,
                                                          AnalyzerOptions.MSBuildProperties);

            try
            {
                // All tasks share the cached workspaces, and loading a project into a workspace
                // changes that workspace's current solution, so lookup and loading are done under
                // one lock.
                lock (workspaceLocker)
                {
                    var workspace = GetWorkspace(properties);
                    var projBoxes = new List<DotNetProjectBox>();

                    foreach (var proj in GetProjectsFromWorkspace(workspace, projectInSolution.AbsolutePath))
                    {
                        var pBox = new DotNetProjectBox(proj, ProjectCollection, AnalyzerOptions, false, properties);
                        // Restored references and generated XAML documents are added to each
                        // instance before the instance is cached.
                        AppendAdditionalRefsAndDocs(pBox);
                        projBoxes.Add(pBox);
                    }

                    projectBoxes = projBoxes;
                }

                // Runs outside the lock. If another task stored this path first, AddOrUpdate keeps
                // that task's list, so every caller ends up with the same box instances.
                projectBoxes = SetProjectForAnalysisInCache(projectBoxes);

                return isProjectForAnalysis ? projectBoxes.Where(pBox => pBox.IsProjectForAnalysis) : projectBoxes;
            }
            catch (Exception ex)
            {
                var needToLog = true;

                // Project file errors, including those reported through an inner
                // InternalLoggerException, count as an invalid project, and needToLog is cleared
                // for them.
                if (ex is InvalidProjectFileException ||
                    ex.AnyOfInnerExceptions<InternalLoggerException>())
                {
                    runState = AnalysisRunState.InvalidSolutionOrProject;
                    needToLog = false;
                }
                else if (ex is AggregateException aggregateException
                    && aggregateException.FirstInnerException<InvalidOperationException>(invEx => string.Equals(invEx.TargetSite?.Name, "CheckNotContainsTransitiveReference")) is InvalidOperationException transitiveReferenceException)
                {
                    // A transitive-reference InvalidOperationException found inside an
                    // AggregateException replaces the exception for logging, so the log shows the
                    // inner cause.
                    ex = transitiveReferenceException;
                    runState = AnalysisRunState.InvalidSolutionOrProject;
                    needToLog = false;
                }
                else
                    runState = AnalysisRunState.GeneralException;

                // A Roslyn contract failure that reports an unexpected null while references are
                // processed is reported with its own project reference message, and the method
                // returns immediately.
                if (ex is AggregateException aggEX && aggEX.InnerException is InvalidOperationException innerEx
                    && innerEx.Source == "Microsoft.CodeAnalysis.Workspaces"
                    && innerEx.TargetSite?.DeclaringType.FullName == "Roslyn.Utilities.Contract"
                    && innerEx.TargetSite.Name == "Fail"
                    && innerEx.Message.StartsWith("Unexpected null"))
                {
                    runState = AnalysisRunState.InvalidSolutionOrProject;
                    EVBENORLogger.LogError(string.Format(AnalyzerResources.ErrorMessageFailedToProcessProjectReferences, projectInSolution.ProjectName));
                    return null;
                }

                // Other errors name the project by its relative path in the solution, or by its
                // project name when the relative path is blank.
                if (NETCoreEvaluationEnvironment.IsUnsupportedSDKEvaluationException(ex))
                {
                    var message = string.Format(AnalyzerResources.DontSupportNETSDK_Verbose, projectInSolution.ProjectName, 6u);
                    EVBENORLogger.LogUniqueError(message);
                }
                else
                {
                    EVBENORLogger.LogError(ex, needToLog, string.Format(AnalyzerResources.ErrorMessageOpeningProject,
                        string.IsNullOrWhiteSpace(projectInSolution.RelativePath)
                        ? projectInSolution.ProjectName
                        : projectInSolution.RelativePath));
                }

                return null;
            }

            // Stores or refreshes the list under path. When instances are requested for analysis,
            // the single instance, or the one whose framework TargetFrameworkResolver picks, is
            // marked and checked for an unsupported SDK. The value returned is the list actually
            // stored in the map.
            IEnumerable<DotNetProjectBox> SetProjectForAnalysisInCache(IEnumerable<DotNetProjectBox> projectBoxProcessingInfoList)
            {
                return projectsForProcessing.AddOrUpdate(path, _ => selectProjectForAnalysisIfNeeded(projectBoxProcessingInfoList), (_, value) => selectProjectForAnalysisIfNeeded(value));
                IEnumerable<DotNetProjectBox> selectProjectForAnalysisIfNeeded(IEnumerable<DotNetProjectBox> projectInstances)
                {
                    // Since .NET 7 (.NET SDK 7.0.100) that has non-full support of .NET Framework 4.* targeted project evaluation,
                    // we need to deal with the notion of the project chosen for an analysis once more.
                    if (isProjectForAnalysis)
                    {
                        DotNetProjectBox projectForAnalysis;
                        if (projectInstances.Count() == 1)
                            projectForAnalysis = projectInstances.Single();
                        else
                        {
                            var projectsWithTF = projectInstances.Select(pBox => pBox.TargetFramework);
                            var resolvedTF = TargetFrameworkResolver.ResolveTargetFramework(projectsWithTF);
                            projectForAnalysis = projectInstances.Where(pBox => pBox.TargetFramework.Equals(resolvedTF))
                                                                 .First();
                        }

                        projectForAnalysis.MarkForAnalysis();
                        WarnNETSdkIsNotSupportedIfNecessary(projectForAnalysis);
                    }

                    return projectInstances;
                }
            }
        }

        /// <summary>
        /// Walks project references breadth first. The list grows while it is being iterated, so
        /// instances added in one step are visited as well. encounteredProjectReferences holds the
        /// normalized paths already handled, so each referenced path is parsed only once and cycles
        /// come to an end. Only references that can be found in the solution file are followed.
        /// </summary>
        private IEnumerable<DotNetProjectBox> AppendReferencedProjects(DotNetProjectBox project,
                SolutionConfigurationInSolution solutionConfigurationInSolution,
                ConcurrentDictionary<string, IEnumerable<DotNetProjectBox>> projectsForProcessing,
                string solutionPath,
                object locker,
                out AnalysisRunState runState)
        {
            var projectInstances = new List<DotNetProjectBox>{ project };
            var projectReferenceProcessingStates = new List<AnalysisRunState>();

            var encounteredProjectReferences = new HashSet<string>(EnvironmentUtils.OSDependentPathComparer);

            for (int i = 0; i < projectInstances.Count; i++)
            {
                //fetch all referenced projects ganerically by using roslyn workspace
                var currentProject = projectInstances[i];
                foreach (var reference in projectInstances[i].Project.ProjectReferences)
                {
                    //in some situations reference may be null (e.g. when project doesn't exist)
                    if (reference != null)
                    {
                        var referencedProject = currentProject.Project.Solution.GetProject(reference.ProjectId);
                        var normalizeProjectReference = PathUtils.NormalizePath(referencedProject.FilePath) ?? string.Empty;

                        if (!string.IsNullOrEmpty(normalizeProjectReference) && encounteredProjectReferences.Add(normalizeProjectReference))
                        {
                            var projectInSoution = SolutionParser.GetProjectInSolution(SolutionFile, referencedProject.FilePath);
                            if (projectInSoution != null)
                            {
                                // The trailing true fills allowVbProjects, so referenced Visual
                                // Basic projects are loaded too. isProjectForAnalysis stays false,
                                // so every framework instance is returned and added to the list.
                                var projectBoxes = ParseProjectInSolution(projectInSoution,
                                                                          solutionConfigurationInSolution,
                                                                          solutionPath,
                                                                          projectsForProcessing,
                                                                          locker,
                                                                          out var currentRunState,
                                                                          true);


                                projectReferenceProcessingStates.Add(currentRunState);
                                if (projectBoxes != null)
                                    projectInstances.AddRange(projectBoxes);
                            }
                        }
                    }
                }
            }

            // ORs together the states of every referenced project that was parsed; the caller
            // keeps track of the project's own state.
            runState = projectReferenceProcessingStates.Aggregate(AnalysisRunState.Success, (accumulated, next) => accumulated | next);

            return projectInstances;
        }

        /// <summary>
        /// On a cache miss, a workspace is created with the properties as its global properties and
        /// added to the cache. The dictionary itself becomes the cache key, so changing it
        /// afterwards would break lookups by content.
        /// </summary>
        private MSBuildWorkspace GetWorkspace(IDictionary<string, string> properties)
        {
            if (!WorkspacesCache.TryGetValue(properties, out var workspace))
            {
                workspace = MSBuildWorkspace.Create(properties);

                WorkspacesCache.TryAdd(properties, workspace);
            }

            return workspace;
        }

        /// <summary>
        /// Returns the workspace's projects whose normalized path matches, one per target
        /// framework. When none is loaded yet, the project is opened, blocking until done, and the
        /// lookup is repeated, so the first call for a path loads it and later calls find it.
        /// </summary>
        private static IEnumerable<Project> GetProjectsFromWorkspace(MSBuildWorkspace workspace, string projectPath)
        {
            projectPath = PathUtils.NormalizePath(projectPath);
            // The query runs over the CurrentSolution snapshot taken here. Solutions are
            // immutable, so enumerating the result again yields the same projects.
            var projectsFromWorkspace = workspace.CurrentSolution?.Projects
                            .Where(proj => string.Equals(PathUtils.NormalizePath(proj.FilePath), projectPath, EnvironmentUtils.OSDependentPathComparisonOption)) ?? Enumerable.Empty<Project>();

            if (!projectsFromWorkspace.Any())
            {
                // lazy-loading projects into workspace
                workspace.OpenProjectAsync(projectPath).Wait();
                projectsFromWorkspace = workspace.CurrentSolution.Projects
                            .Where(proj => string.Equals(PathUtils.NormalizePath(proj.FilePath), projectPath, EnvironmentUtils.OSDependentPathComparisonOption));
            }

            return projectsFromWorkspace;
        }

        /// <summary>
        /// Identifies one project instance by its file path, compared with the OS path rules,
        /// together with its target framework. The hash combines the comparer's path hash with the
        /// framework hash, so keys that are equal always hash equally.
        /// </summary>
        private sealed class ProjectInfoIdentity
        {
            public string Path { get; }
            public TargetFrameworkInfo TargetFramework { get; }

            public ProjectInfoIdentity(string path, TargetFrameworkInfo tf)
            {
                Path = path;
                TargetFramework = tf;
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as ProjectInfoIdentity);
            }

            public bool Equals(ProjectInfoIdentity obj)
            {
                if (obj is null)
                    return false;

                if (ReferenceEquals(this, obj))
                    return true;

                return string.Equals(Path, obj.Path, EnvironmentUtils.OSDependentPathComparisonOption)
                    && TargetFramework.Equals(obj.TargetFramework);
            }

            public override int GetHashCode()
            {
                return EnvironmentUtils.OSDependentPathComparer.GetHashCode(Path) ^ TargetFramework.GetHashCode();
            }
        }

        /// <summary>
        /// A null first argument counts as unequal to everything, even to another null, and a null
        /// hashes to zero.
        /// </summary>
        private sealed class ProjectInfoIdentityEqualityComparer : IEqualityComparer<ProjectInfoIdentity>
        {
            public bool Equals(ProjectInfoIdentity x, ProjectInfoIdentity y)
            {
                return x?.Equals(y) ?? false;
            }

            public int GetHashCode(ProjectInfoIdentity obj)
            {
                return obj is null ? 0 : obj.GetHashCode();
            }
        }

        /// <summary>
        /// The hash is the XOR of the hashes of each key joined with its value, so entry order does
        /// not matter: {Configuration=Debug, Platform=x64} hashes the same whichever pair was
        /// inserted first. Joined strings can collide, as key "A" with value "BC" and key "AB" with
        /// value "C" do, but Equals compares the full contents.
        /// </summary>
        private class DictionaryContentComparer : IEqualityComparer<IDictionary<string, string>>
        {
            public bool Equals(IDictionary<string, string> x, IDictionary<string, string> y)
            {
                return x.EqualsByContent(y, EqualityComparer<string>.Default);
            }

            public int GetHashCode(IDictionary<string, string> obj)
            {
                var hash = 0;
                foreach (var pair in obj)
                {
                    hash ^= (pair.Key + pair.Value).GetHashCode();
                }

                return hash;
            }
        }
        /// <summary>
        /// Passes straight through to Utils.GetGlobalProperties with the same argument order;
        /// arguments that are left out are null.
        /// </summary>
        private Dictionary<string, string> CreatePropertiesMap
        (
            string targetConfiguration = null,
            string targetPlatform = null,
            string solutionDir = null,
            string solutionName = null,
            string solutionPath = null,
            List<string> msBuildProperties = null
        )
        {
            return Utils.GetGlobalProperties(targetConfiguration, targetPlatform, solutionDir, solutionName, solutionPath, msBuildProperties);
        }

        /// <summary>
        /// References are restored first. Generated XAML documents are added only when the box has
        /// a Configuration property, because they are looked for under obj and that configuration
        /// name.
        /// </summary>
        private void AppendAdditionalRefsAndDocs(DotNetProjectBox projBox)
        {
            RestoreProjectReferences(projBox);
            if (projBox.Properties.TryGetValue("Configuration", out var configuration))
                AppendXamlGeneratedFiles(projBox, configuration);
        }

        /// <summary>
        /// Adds to the workspace's metadata references the references resolved from the evaluated
        /// Reference, COMReference and _ExplicitReference items, together with those returned by
        /// NETCoreProjectReferencesResolver.
        /// </summary>
        private void RestoreProjectReferences(DotNetProjectBox projectBox)
        {
            var project = projectBox.Project;
            if (!File.Exists(project.FilePath))
                return;

            var projectFolder = Path.GetDirectoryName(project.FilePath);
            var tfProp = projectBox.EvalProject.Properties
                .FirstOrDefault(prop => prop.Name.Equals("TargetFramework", StringComparison.OrdinalIgnoreCase));
            var targetFrameworkVersion = projectBox.EvalProject.Properties
                .FirstOrDefault(prop => prop.Name.Equals("TargetFrameworkVersion", StringComparison.OrdinalIgnoreCase));

            var isNetCore = false;
            if (tfProp is not null)
            {
                // Tests the lowercased TargetFramework value: "netcoreapp3.1", "netstandard2.0"
                // and "net6.0" count as .NET Core style, while "net48" does not, because it has no
                // dot.
                isNetCore = Regex.IsMatch(MSBuildUtils.ExpandValue(tfProp, projectBox.EvalProject)
                                        .ToLower(),
                                        @"^(netcoreapp|netstandard|net[0-9]+\.[0-9]+)");
            }

            // 2.0 is the default when TargetFrameworkVersion is missing or cannot be parsed. The
            // first character of the value is dropped, so "v4.7.2" becomes 4.7.2.
            var targetFramework = new Version(2, 0);
            if (targetFrameworkVersion is not null)
            {
                try
                {
                    targetFramework = new Version(MSBuildUtils.ExpandValue(targetFrameworkVersion, projectBox.EvalProject).Substring(1));
                }
                catch (Exception) {}
            }

            var pairs = new List<Tuple<string, ProjectItem>>();
            var folders = new List<string>();
            // Framework folders and AssemblyFoldersEx are collected only for projects that are not
            // .NET Core style. For the others, a reference without a path can be resolved only
            // through the GAC lookup.
            if (!isNetCore)
            {
                folders.AddRange(BuildToolsUtils.GetFoldersToFindAssemblyLocation(targetFramework.ToString()));
                folders.AddRange(GetAssemblyFoldersEx(targetFramework.ToString()));
            }

            foreach (var item in projectBox.EvalProject.Items)
            {
                if (item.ItemType == "Reference" ||
                    item.ItemType == "COMReference" ||
                    item.ItemType == "_ExplicitReference")
                {
                    // An include containing a slash or a backslash is taken as a path; otherwise
                    // the first HintPath metadata is used. A relative path is resolved against the
                    // project folder.
                    var includeIsPath = item.EvaluatedInclude.Any(ch => ch.Equals('\\') || ch.Equals('/'));

                    IEnumerable<ProjectMetadata> metadataHintPath = item.Metadata
                        .Where(metaItem => metaItem.Name == "HintPath");

                    if (metadataHintPath.Any() || includeIsPath)
                    {
                        var path = includeIsPath ?
                            MSBuildUtils.ExpandValue(item.EvaluatedInclude, projectBox.EvalProject) :
                            MSBuildUtils.ExpandValue(metadataHintPath.First().EvaluatedValue,
                                projectBox.EvalProject);

                        pairs.Add(Tuple.Create(Path.IsPathRooted(path) ? path : Path.Combine(projectFolder, path), item));
                        continue;
                    }

                    // A reference with neither a path nor a HintPath is resolved by name, first
                    // through the GAC lookup for the target framework and then through the
                    // collected folders.
                    var assemblyLocation = FindMatchingAssembly(item.EvaluatedInclude, targetFramework);
                    if (string.IsNullOrWhiteSpace(assemblyLocation))
                    {
                        assemblyLocation = FindAssemblyLocation(item.EvaluatedInclude, folders);
                    }

                    if (!string.IsNullOrWhiteSpace(assemblyLocation))
                    {
                        pairs.Add(Tuple.Create(assemblyLocation, item));
                    }
                }
            }

            var evalReferences = new List<PortableExecutableReference>();
            // Only paths that exist become references. EmbedInteropTypes metadata with a true
            // value is carried over, and a file that fails to load is skipped.
            foreach (var pair in pairs.Where(pair => File.Exists(pair.Item1)))
            {
                try
                {
                    var reference = MetadataReference.CreateFromFile(new FileInfo(pair.Item1).FullName);

                    var embedMetadata = pair.Item2?.Metadata.FirstOrDefault(mtd => mtd.Name == "EmbedInteropTypes");
                    if (MSBuildUtils.ConvertParameterValue(
                            MSBuildUtils.ExpandValue(embedMetadata, projectBox.EvalProject)))
                        reference = reference.WithEmbedInteropTypes(true);

                    evalReferences.Add(reference);
                }
                catch (Exception) {}
            }

            var originalReferences = project.MetadataReferences.ToList();
            var currentPeReferences = originalReferences.Where(currentReference => currentReference is PortableExecutableReference).Select(currentReference => currentReference as PortableExecutableReference);

            // A workspace file reference whose file name matches an evaluated reference that
            // embeds interop types is switched to embedding as well. For example, a workspace
            // reference to Interop.Foo.dll picks up embedding from an evaluated COMReference file
            // with the same name.
            originalReferences = originalReferences.Select(curRef =>
            {
                if (curRef is PortableExecutableReference)
                {
                    var matchingReference = evalReferences
                        .FirstOrDefault(eval =>
                            string.Equals(Path.GetFileName(eval.FilePath),
                                Path.GetFileName((curRef as PortableExecutableReference).FilePath), EnvironmentUtils.OSDependentPathComparisonOption));

                    if (matchingReference != null && matchingReference.Properties.EmbedInteropTypes)
                    {
                        curRef = curRef.WithEmbedInteropTypes(true);
                    }
                }

                return curRef;
            }).ToList();

            var nugetReferences = NETCoreProjectReferencesResolver.GetResolvedReferences(projectBox);

            // The final order is: resolved package references, then the workspace's references,
            // then evaluated references whose file name is not among the workspace's file
            // references. File names are compared rather than full paths, so the workspace's copy
            // wins over an evaluated one in another folder.
            var references = new List<MetadataReference>();
            references.AddRange(nugetReferences);
            references.AddRange(originalReferences);
            references.AddRange(evalReferences.Where(evalReference =>
                    !currentPeReferences.Any(currentPeReference =>
                        string.Equals(Path.GetFileName(currentPeReference.FilePath),
                                      Path.GetFileName(evalReference.FilePath), EnvironmentUtils.OSDependentPathComparisonOption))));

            projectBox.Project = project.WithMetadataReferences(references.Distinct());
        }

        /// <summary>
        /// Walks the GAC entries in the order they are returned and stops at the first whose
        /// version is above frameworkVersion, or at the last entry. For entries 2.0, 4.0 and 4.8
        /// with framework 4.7.2, 2.0 and 4.0 are passed over and 4.8 is used. The chosen name, with
        /// its processor architecture appended when one is set, is loaded reflection-only to find
        /// its file location.
        /// </summary>
        private string FindMatchingAssembly(string partialName, Version frameworkVersion)
        {
            var gacReferences = new Queue<AssemblyName>(FusionApiWrapper.ReadCache(partialName, 2u));
            if (gacReferences.Count <= 0)
                return null;

            var max = gacReferences.Dequeue();
            try
            {
                while (gacReferences.Count > 0 && max.Version <= frameworkVersion)
                {
                    max = gacReferences.Dequeue();
                }

                var asArchitecture = max.ProcessorArchitecture == ProcessorArchitecture.None
                    ? max.FullName
                    : $"{max.FullName}, processorArchitecture={max.ProcessorArchitecture}";

                var location = Assembly.ReflectionOnlyLoad(asArchitecture).Location;

                return File.Exists(location) ? location : null;
            }
            catch (FileNotFoundException e)
            {
                // The message names the assembly that could not be loaded and then lists the
                // candidates that were never dequeued.
                var fileNotFoundMessage = $"{e.Message}{Environment.NewLine}{string.Format(AnalyzerResources.ErrorMessageAssemblyLoadFail, max.FullName)}{Environment.NewLine}";
                foreach (var reference in gacReferences)
                    fileNotFoundMessage += $"{reference.FullName}{Environment.NewLine}";

                EVBENORLogger.LogError(fileNotFoundMessage.TrimEnd());

                return null;
            }
        }

        /// <summary>
        /// Asks MSBuild's ToolLocationHelper for the AssemblyFoldersEx directories registered for
        /// the framework version, and drops blank paths.
        /// </summary>
        private static IEnumerable<string> GetAssemblyFoldersEx(string targetFrameworkVersion)
        {
            return
                Microsoft.Build.Utilities.ToolLocationHelper.GetAssemblyFoldersExInfo(
                    @"SOFTWARE\MICROSOFT\.NETFramework",
                    targetFrameworkVersion,
                    "AssemblyFoldersEx", null, null,
                    ProcessorArchitecture.None
                )
                    .Select(p => p.DirectoryPath).Where(p => !string.IsNullOrWhiteSpace(p));
        }

        private string FindAssemblyLocation(string partialName, IEnumerable<string> foldersToFindAssembly)
        {
            if (partialName == null || foldersToFindAssembly == null || foldersToFindAssembly.Any() == false)
                return null;

            AssemblyName assembly;
            try
            {
                assembly = new AssemblyName(partialName);
            }
            catch (Exception)
            {
                return null;
            }

            if (string.IsNullOrEmpty(assembly.Name))
                return null;

            foreach (var folder in foldersToFindAssembly)
            {
                foreach (var extension in _assemblyExtensions)
                {
                    var assemblyLocation = (Path.Combine(folder, assembly.Name) + extension);
                    if (!File.Exists(assemblyLocation))
                        continue;

                    try
                    {
                        var asmNameObj = AssemblyName.GetAssemblyName(assemblyLocation);
                        if (asmNameObj.Version is null || assembly.Version is null || asmNameObj.Version >= assembly.Version)
                            return assemblyLocation;
                    }
                    catch (Exception) {}
                }
            }

            return null;
        }

        /// <summary>
        /// Treats a .g.cs file and a .g.i.cs file as the same when their names without composite
        /// extensions agree, such as MainWindow.g.cs and MainWindow.g.i.cs. Paths with any other
        /// suffix never compare equal, not even to themselves, and suffixes are compared
        /// case-sensitively. The hash uses only the stripped name, which paths that compare equal
        /// always share.
        /// </summary>
        private class XamlGeneratedFileNamesComparer : IEqualityComparer<string>
        {
            public bool Equals(string x, string y)
            {
                return PathUtils.GetFilenameWithoutCompositeExtension(x) ==
                       PathUtils.GetFilenameWithoutCompositeExtension(y)
                       && (x.EndsWith(".g.cs") || x.EndsWith(".g.i.cs"))
                       && (y.EndsWith(".g.cs") || y.EndsWith(".g.i.cs"));
            }

            public int GetHashCode(string obj)
            {
                return PathUtils.GetFilenameWithoutCompositeExtension(obj).GetHashCode();
            }
        }

        /// <summary>
        /// Adds the generated .g.cs and .g.i.cs files found under obj and the configuration name,
        /// below the project folder and searched recursively, that the project does not already
        /// contain. It returns without change when either the project file or that folder is
        /// missing.
        /// </summary>
        private void AppendXamlGeneratedFiles(DotNetProjectBox projectBox, string configuration)
        {
            var project = projectBox.Project;

            var objDir = Path.Combine(Path.GetDirectoryName(project.FilePath), "obj", configuration);
            if (!File.Exists(project.FilePath) || !Directory.Exists(objDir))
                return;

            var projectDocs = project.Documents.Select(doc => doc.FilePath).Where(path => path != null);

            try
            {
                // .g.cs files contain code generated from .xml and .resx
                // .g.i.cs files contain code generated from .xaml
                // .g.cs files are built before .g.i.cs
                var generatedDocs = new List<string>();
                // .g.cs files are listed before .g.i.cs files, so when Distinct with the comparer
                // collapses a pair, the .g.cs file is the one kept.
                generatedDocs.AddRange(Directory.GetFiles(objDir, "*.g.cs", SearchOption.AllDirectories));
                generatedDocs.AddRange(Directory.GetFiles(objDir, "*.g.i.cs", SearchOption.AllDirectories));

                var comparer = new XamlGeneratedFileNamesComparer();
                // A generated file is added only when it is not already a project document, some
                // project document shares its stripped name, and no project document is its .g.cs
                // or .g.i.cs counterpart.
                var absentDocs = generatedDocs.Distinct(comparer)
                    .Where(generated => !projectDocs.Any(doc => string.Equals(PathUtils.NormalizePath(generated),
                                                                              PathUtils.NormalizePath(doc),
                                                                              EnvironmentUtils.OSDependentPathComparisonOption)) // Does the current project collection have this file already?
                                            && projectDocs.Any(doc => string.Equals(PathUtils.GetFilenameWithoutCompositeExtension(doc),
                                                                                    PathUtils.GetFilenameWithoutCompositeExtension(generated),
                                                                                    EnvironmentUtils.OSDependentPathComparisonOption))           // Does the project have a .xaml file with the same name?
                                            && !projectDocs.Any(doc => comparer.Equals(doc, generated))); // Is this file the one that replaced .g.cs file from this .xaml?

                if (absentDocs.Count() > 0)
                {
                    foreach (var doc in absentDocs)
                    {
                        var docText = File.ReadAllText(doc);
                        // Projects are immutable, so each AddDocument returns a new project, and
                        // the next addition builds on that new project.
                        var newDoc = project.AddDocument(Path.GetFileName(doc), docText, filePath: doc);
                        if (newDoc != null)
                            project = newDoc.Project;
                    }
                }

                projectBox.Project = project;
            }
            catch (IOException)
            {
                // An IO error keeps the documents added up to that point.
                projectBox.Project = project;
                return;
            }
        }

        /// <summary>
        /// Appends obj plus the Configuration name, under the project folder, to the key file
        /// search paths of a DesktopStrongNameProvider; for src/App/App.csproj built as Debug, the
        /// added path is src/App/obj/Debug. Any other provider, a missing Configuration property,
        /// or a Roslyn build without the private field leaves the options unchanged. The existing
        /// paths are read through reflection, because the field is private, and copied into a new
        /// provider.
        /// </summary>
        private CompilationOptions ModifyCompilationOptions(CompilationOptions compilationOptions, DotNetProjectBox box)
        {
            // EVBENOR-Studio analyse existent project state,
            // in some cases to get valid information about project property we have to override ones.
            // In particular, strong name provider may have incorrect key file search path.
            if (!(compilationOptions.StrongNameProvider is DesktopStrongNameProvider))
                return compilationOptions;

            if (!box.Properties.TryGetValue("Configuration", out var configuration))
                return compilationOptions;

            var keyFileSearchPathsField = typeof(DesktopStrongNameProvider).GetField("_keyFileSearchPaths",
                                        BindingFlags.Instance
                                        | BindingFlags.NonPublic
                                        | BindingFlags.GetField);

            if (keyFileSearchPathsField == null)
                return compilationOptions;

            var oldPathCollection = keyFileSearchPathsField.GetValue(compilationOptions.StrongNameProvider);
            if (!(oldPathCollection is ImmutableArray<string>))
                return compilationOptions;

            var list = ((IEnumerable<string>)(ImmutableArray<string>)oldPathCollection).ToList();
            list.Add(Path.Combine(Path.GetDirectoryName(box.Project.FilePath), "obj", configuration));
            return compilationOptions.WithStrongNameProvider(new DesktopStrongNameProvider(ImmutableArray.ToImmutableArray((IEnumerable<string>)list)));
        }

        /// <summary>
        /// Options that are not C# parse options are returned unchanged. Only the language version,
        /// documentation mode and kind are carried into the new options.
        /// </summary>
        private ParseOptions ModifyParseOptions(ParseOptions parseOptions)
        {
            if (parseOptions is not CSharpParseOptions csParseOptions)
                return parseOptions;

            // Project symbols minus DefinesToExclude, plus DefinesToAppend, plus EVBENOR_STUDIO;
            // an appended symbol is kept even if it is also listed for exclusion.
            var preprocessorSymbolsBuilder = ImmutableArray.CreateBuilder<string>();
            preprocessorSymbolsBuilder
                .AddRange(csParseOptions.PreprocessorSymbolNames
                .Except(AnalyzerOptions.DefinesToExclude)
                .Concat(AnalyzerOptions.DefinesToAppend));

            // add EVBENOR_STUDIO by VS extension analogue
            preprocessorSymbolsBuilder.Add("EVBENOR_STUDIO");
            return new CSharpParseOptions(
                csParseOptions.LanguageVersion,
                csParseOptions.DocumentationMode,
                csParseOptions.Kind,
                preprocessorSymbolsBuilder.ToImmutable());
        }

        /// <summary>
        /// Scans the assembly that declares IRule for classes that implement it, and this list is
        /// what RulesContainer receives. It runs once per parser, through the RulesContainer
        /// initializer.
        /// </summary>
        internal static IEnumerable<Type> CreateAllRules()
        {
            try
            {
                var iruleType = typeof(IRule);
                // Under Mono the few types that stand on WPF cannot be loaded; the rules are among
                // the types that can. Any other error is logged and an empty rule set is used.
                Type[] types;
                try { types = Assembly.GetAssembly(iruleType).GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                // A type whose inspection throws TypeLoadException is dropped on its own rather
                // than failing the whole scan.
                return types.Where(t => { try { return t.IsClass && iruleType.IsAssignableFrom(t); } catch (TypeLoadException) { return false; } }).ToList();
            }
            catch (Exception e)
            {
                EVBENORLogger.LogError(e);
            }

            return new List<Type>();
        }

        /// <summary>
        /// A diagnostic counts only when its severity is Error and it was not raised from a
        /// warning. A NullReferenceException wrapped in an AggregateException while diagnostics are
        /// collected is logged as one fixed message.
        /// </summary>
        private static void LogCompilationErrors(AnalyzerOptions options, Compilation compilation, string projectName)
        {
            try
            {
                LogDiagnostics(options,
                    compilation.GetDiagnostics(),
                    diag => diag.ToString(),
                    diag => diag.Severity == DiagnosticSeverity.Error && !diag.IsWarningAsError,
                    projectName);
            }
            catch (AggregateException e) when(e.AnyOfInnerExceptions<NullReferenceException>())
            {
                EVBENORLogger.LogError("Couldn't get diagnostics from a compilation object.");
            }
        }

        /// <summary>
        /// Workspace failures are passed without a project name, so they are only written to the
        /// log and are never added as a solution error.
        /// </summary>
        private static void LogProjectErrors(AnalyzerOptions options, IEnumerable<WorkspaceDiagnostic> workspaceDiags)
        {
            LogDiagnostics(options, workspaceDiags, diag => diag.Message, diag => diag.Kind == WorkspaceDiagnosticKind.Failure);
        }

        /// <summary>
        /// Does nothing when rule V051 is disabled or when nothing matches selector. With a project
        /// name, one V051 solution error is added per project, not per diagnostic. When
        /// LogCompilerErrors is set, every message is logged under a header that counts them, such
        /// as "Compilation errors for project: App (2)" followed by two lines.
        /// </summary>
        private static void LogDiagnostics<T>(AnalyzerOptions options, IEnumerable<T> diagnostics, Func<T, string> msgCreator, Func<T, bool> selector, string projectName = null)
        {
            var disableErrorRegistration = options.RulesConfig.GetDisabledRule().Any(asi => asi.RuleCode == "V051");

            var diagErrs = diagnostics.Where(selector);
            if (!disableErrorRegistration && diagErrs.Any())
            {
                if (!string.IsNullOrWhiteSpace(projectName))
                {
                    AnalysisResults.AppendSolutionError(3, "V051", string.Format(AnalyzerResources.V051Message, projectName), projectName, "", AnalyzerType.Unknown);
                }

                if (options.LogCompilerErrors)
                {
                    var name = String.IsNullOrEmpty(projectName) ? "Compilation errors for workspace" : "Compilation errors for project: " + projectName;
                    var errorsToLog = diagErrs.Select(diag => msgCreator(diag)).ToList();
                    errorsToLog.Insert(0, $"{name} ({errorsToLog.Count})");
                    EVBENORLogger.LogErrors(errorsToLog);
                }
            }
        }

        /// <summary>
        /// Logs a unique error for .NET target frameworks at version 7.0 or later, so net7.0 and
        /// net8.0 trigger it and net6.0 does not.
        /// </summary>
        private static void WarnNETSdkIsNotSupportedIfNecessary(DotNetProjectBox pBox)
        {
            if (pBox.TargetFramework.Type == TargetFrameworkType.NET && pBox.TargetFramework.Version >= TargetFrameworkVersion.Parse(TargetFrameworkType.NET, "7.0"))
            {
                var message = string.Format(AnalyzerResources.NetSdkVersionNotSupportedMessage, pBox.Project.Name, pBox.TargetFramework.Raw);
                EVBENORLogger.LogUniqueError(message);
            }
        }

        /// <summary>
        /// First throws when no box has the resolved framework.
        /// </summary>
        private static DotNetProjectBox SelectProjectBoxForAnalysisByTF(IEnumerable<DotNetProjectBox> pBoxes, TargetFrameworkInfo preferredTF = null)
        {
            var resolvedTF = TargetFrameworkResolver.ResolveTargetFramework(pBoxes.Select(pBox => pBox.TargetFramework), preferredTF);
            return pBoxes.First(pBox => pBox.TargetFramework.Equals(resolvedTF));
        }

        // Parsing all Compile items takes too much time when we need to find autogenerated files
        // The best way is to do it before async analysers execution
        private static ISet<string> CreateAutogenCompileItemsCache(DotNetProjectBox projectBox)
        {
            // Collects the compile items whose AutoGen metadata expands to exactly "True", which
            // is compared case-sensitively. A relative include is resolved against the item's
            // project folder, and every path is normalized so that it matches the lookup in
            // IsAutoGenerated.
            return new HashSet<string>
            (
                 projectBox
                     .CompileItems
                     .Where(item => item
                                    .Metadata
                                    .Any(md => md.Name.Equals("AutoGen") && MSBuildUtils.ExpandValue(md, projectBox.EvalProject).Equals("True")))
                     .Select(item => Path.IsPathRooted(item.EvaluatedInclude) ? item.EvaluatedInclude : Path.Combine(item.Project.DirectoryPath, item.EvaluatedInclude))
                     .Select(path =>PathUtils.NormalizePath(path)),
                 EnvironmentUtils.OSDependentPathComparer
            );
        }
    }
}
