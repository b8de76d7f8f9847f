/*
 * Turns a target path (a solution, a single project) or a map of projects to files into parsed
 * project boxes by handing the work to per-kind project parsers. For a solution, ParseSolution
 * calls OpenSolution, which loads the solution for the requested configuration and platform,
 * chooses projects, applies the selected and excluded filters, records global properties and
 * merges rules configs, then calls OpenProjectsFromSolution to run the parsers in parallel.
 * Results go into the shared Projects list, AllProjectsInSolution and the list of C# project paths
 * kept for a subprocess. AnalyzerOptions is replaced during OpenSolution, before the parsers are
 * built. The public getters are meant to be read after ParseSolution has filled these collections.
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
using Microsoft.Build.Execution;

using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.Analyzer.Cpp;

using BelraVex.ObmeRix.Analyzer.Core;


using BelraVex.ObmeRix.CommonTypes;



using SolutionFile = BelraVex.ObmeRix.Analyzer.SolutionFile;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// Implements IDisposable only for use in using blocks; Dispose releases nothing.
    /// </summary>
    class SolutionParser : IDisposable
    {
        private ApplicationSettings Settings { get; }
        public AnalyzerOptions AnalyzerOptions { get; private set; }
        public CancellationToken CancellationToken { get; }
        private ProgressReporter ProgressReporter { get; }
        private LicenseInfo LicenseStatus { get; }
        public ProjectCollection ProjectCollection { get; }

        /// <summary>
        /// Keyed by project path with the OS-dependent comparer, with each project's global
        /// properties as the value. In the solution case it holds every existing, checkable, built
        /// project of the solution, including those the filters drop, while Projects holds only
        /// parsed ones. AllProjectsToNeedAnalyzeAndProperties relies on that difference.
        /// </summary>
        public Dictionary<string, IDictionary<string, string>> AllProjectsInSolution { get; }
            = new Dictionary<string, IDictionary<string, string>>(EnvironmentUtils.OSDependentPathComparer);

        /// <summary>
        /// The out parameter of ParseSolution is this same list instance, so callers see everything
        /// the parsers add later.
        /// </summary>
        public List<IProjectBox> Projects { get; } = new List<IProjectBox>();

        /// <summary>
        /// Only stores its arguments; no parsing happens until ParseSolution is called.
        /// </summary>
        public SolutionParser(
            ApplicationSettings settings,
            AnalyzerOptions analyzerOptions,
            CancellationToken cancellationToken,
            ProgressReporter progressReporter,
            LicenseInfo licenseStatus,
            ProjectCollection projectCollection,
            bool isSpecifiedPVSVersion = false
        )
        {
            Settings = settings;
            AnalyzerOptions = analyzerOptions;
            CancellationToken = cancellationToken;
            ProgressReporter = progressReporter;
            LicenseStatus = licenseStatus;
            ProjectCollection = projectCollection;
            IsSpecifiedPVSVersion = isSpecifiedPVSVersion;
        }

        /// <summary>
        /// The rules config asks for another analyzer version (PVS_VERSION): the C# projects are not
        /// parsed here, their paths are handed to that version's subprocess.
        /// </summary>
        private bool IsSpecifiedPVSVersion { get; }

        /// <summary>
        /// Filled instead of parsing when IsSpecifiedPVSVersion is set. The single-project branch
        /// stores a normalized path, while the solution branch stores the solution dictionary keys
        /// unchanged.
        /// </summary>
        private readonly List<string> _cSharpProjectsPathsForSubprocess = new List<string>();

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<string> GetCSharpProjectsPathsForAnalysisForSubprocessFromPVS_VERSION() => _cSharpProjectsPathsForSubprocess;

        /// <summary>
        /// Whether a solution or project was given (not only a map of projects to files).
        /// </summary>
        public bool HasTarget { get; private set; }

        public IEnumerable<string> PathsToProjectsOfSolution => AllProjectsInSolution.Keys;

        /// <summary>
        /// Each project of the solution (or the single project) with whether it is analyzed and its
        /// global properties.
        /// </summary>
        public Dictionary<string, (bool, IDictionary<string, string>)> AllProjectsToNeedAnalyzeAndProperties =>
            AllProjectsInSolution.ToDictionary(
                project => project.Key,
                project => (Projects.Any(box => PathUtils.ComparePaths(box.Path, project.Key)), project.Value),
                EnvironmentUtils.OSDependentPathComparer);

        /// <summary>
        /// Chooses a route by extension. A blank target with a map goes to
        /// ParseProjectsWithoutSolution, ".sln" goes to OpenSolution, and any other extension goes
        /// to the evaluation parser when EvaluationOnly is set. Otherwise ".csproj" and ".vcxproj"
        /// each get their own parser. The result flags of the parsers are OR-ed together.
        /// </summary>
        internal AnalysisRunState ParseSolution(string targetPath, out IReadOnlyCollection<IProjectBox> projects, out string toolsVersion, IDictionary<string, IEnumerable<string>> projectsToFilesMap = null)
        {
            var resultState = AnalysisRunState.Success;
            // Assigned before any early return, so every exit hands back the live Projects list.
            projects = Projects;
            toolsVersion = string.Empty;

            // HasTarget is not set on this route, so it keeps its previous value (false on a new
            // instance).
            if (string.IsNullOrWhiteSpace(targetPath) && projectsToFilesMap is not null)
                return ParseProjectsWithoutSolution(projectsToFilesMap);
            HasTarget = !string.IsNullOrWhiteSpace(targetPath);

            string extension = Path.GetExtension(targetPath);
            // Path.GetExtension returns null only for a null path. A whitespace path gives ""
            // instead and ends at the unsupported-extension error below.
            if( extension == null )
            {
                return AnalysisRunState.IncorrectExtension;
            }
            // Lower-casing lets ".SLN" or ".CsProj" match the literal cases below.
            string extensionLower = extension.ToLower();
            // Opens the target with the given parser and keeps only its first project. It
            // registers that project in both AllProjectsInSolution and Projects and returns its
            // ToolsVersion. If the parser produced no project, it returns "" and adds nothing.
            string AddSingleProject( IProjectParser parser )
            {
                resultState |= parser.OpenProject(targetPath, projectsToFilesMap);
                if ( parser.Projects.Count == 0 )
                {
                    return string.Empty;
                }
                var myProject = parser.Projects.First();
                var local_version = myProject.EvalProject.ToolsVersion;
                AllProjectsInSolution.Add(myProject.Path, myProject.Properties);
                Projects.Add(myProject);

                // A project opened on its own has no solution around it, so these two
                // solution-level properties may be unset. They are reported only if the project
                // text actually references them (see GetMissedMSBuildProperties).
                var msBuildPropertiesToCheck = new[] { "SolutionDir", "SolutionName" };
                var missingMSBuildProperties = string.Join(", ", GetMissedMSBuildProperties(myProject.EvalProject, AnalyzerOptions, msBuildPropertiesToCheck));
                // string.Join over an empty sequence gives "", so nothing is logged when no
                // property is missing.
                if (String.IsNullOrWhiteSpace(missingMSBuildProperties) == false)
                {
                    EVBENORLogger.LogInfo(AnalyzerResources.WellKnownMSBuildPropertiesMissed,
                    MSBuildUtils.GetProjectName(myProject.EvalProject), missingMSBuildProperties, "--msBuildProperties");
                }

                return local_version;
            };

            // Tested before EvaluationOnly, so a solution always goes through OpenSolution. The
            // tools version is read from the file whatever OpenSolution returns.
            if (extensionLower == ".sln")
            {
                toolsVersion = MSBuildUtils.GetToolsVersionFromSolution(targetPath);
                return OpenSolution(targetPath, projectsToFilesMap);
            }

            // In evaluation-only mode every non-solution extension comes here, not just project
            // ones. For example, ".txt" reaches the evaluation parser rather than the
            // unsupported-extension error.
            if (AnalyzerOptions.EvaluationOnly)
            {
                EvaluationProjectParser evaluationProjectParser = new EvaluationProjectParser(
                    AnalyzerOptions,
                    Settings,
                    CancellationToken,
                    ProgressReporter,
                    ProjectCollection
                );

                toolsVersion = AddSingleProject(evaluationProjectParser);
                return resultState;
            }

            switch (extensionLower)
            {
                case ".csproj":
                    // The C# project is only queued for the subprocess. Projects and
                    // AllProjectsInSolution stay empty and toolsVersion stays "".
                    if (IsSpecifiedPVSVersion)
                    {
                        _cSharpProjectsPathsForSubprocess.Add(PathUtils.NormalizePath(targetPath));
                        return resultState;
                    }
                    DotNetProjectParser dotNetProjectParser = new DotNetProjectParser(
                        AnalyzerOptions,
                        Settings,
                        CancellationToken,
                        ProgressReporter,
                        LicenseStatus,
                        ProjectCollection
                    );
                    toolsVersion = AddSingleProject(dotNetProjectParser);
                    return resultState;
                // C++ projects are parsed here whether or not IsSpecifiedPVSVersion is set.
                case ".vcxproj":
                    VcxProjectParser vcxProjectParser = new VcxProjectParser(
                        AnalyzerOptions,
                        Settings,
                        CancellationToken,
                        ProgressReporter,
                        ProjectCollection
                    );
                    toolsVersion = AddSingleProject(vcxProjectParser);
                    return resultState;
            }

            // Reached for any extension other than .sln, .csproj or .vcxproj when not in
            // evaluation-only mode.
            EVBENORLogger.LogError(Resources.ErrorMessageUnsupportedFileExtension, extension);
            return AnalysisRunState.IncorrectExtension;
        }

        /// <summary>
        /// Mutates the given list in place and returns it. A null selection keeps all paths;
        /// otherwise only paths matched by a selection token survive. Paths matched by an exclusion
        /// token are removed. Tokens that match nothing are logged and dropped. For example, with
        /// paths [A.csproj, B.vcxproj], selection ["A"] and no exclusions, B is removed and
        /// [A.csproj] is returned. A selection whose tokens all match nothing yields an empty match
        /// set, so every path is removed.
        /// </summary>
        private List<string> ApplyProjectsFilters(
            List<string> paths, 
            IEnumerable<string> projectsSelectedToAnalysis,
            IEnumerable<string> projectsExcludedFromAnalysis
            )
        {
            projectsSelectedToAnalysis = FilterProjectsFromSolution(
                paths, projectsSelectedToAnalysis, out var projectsMissedInSolutionSelectedToAnalyze);
            projectsExcludedFromAnalysis = FilterProjectsFromSolution(
                paths, projectsExcludedFromAnalysis, out var projectsMissedInExcludedSolution);

            var projectsMissedInFilters = projectsMissedInSolutionSelectedToAnalyze.Concat(projectsMissedInExcludedSolution);
            if (projectsMissedInFilters.Any())
            {
                EVBENORLogger.LogInfo(
                    string.Format(
                        AnalyzerResources.WarningMessageProjectsToFilterAreMissed,
                        Environment.NewLine,
                        string.Join(Environment.NewLine, projectsMissedInFilters)
                    )
                );
            }

            // A null selection removes nothing; otherwise every path the selection did not match
            // is marked for removal.
            var projectsMissedInSelectedToAnalyzeFilter = 
                projectsSelectedToAnalysis == null
                ? Enumerable.Empty<string>()
                : paths.Except(projectsSelectedToAnalysis);

            var projectsMissedInExcludedFilter = projectsExcludedFromAnalysis ?? Enumerable.Empty<string>();

            // ToHashSet materializes the lazy sequences, which read from paths, before RemoveAll
            // changes that same list.
            var projectsToExclude = projectsMissedInSelectedToAnalyzeFilter.Concat(
                projectsMissedInExcludedFilter).ToHashSet(EnvironmentUtils.OSDependentPathComparer);

            paths.RemoveAll(path => projectsToExclude.Contains(path));

            return paths;
        }

        /// <summary>
        /// Returns early with an error state if the solution fails to load or no configuration is
        /// found. Otherwise it builds the project dictionary passed to the parsers and fills
        /// AllProjectsInSolution.
        /// </summary>
        private AnalysisRunState OpenSolution(
            string targetPath, IDictionary<string,IEnumerable<string>> projectsToFilesMap = null
        )
        {
            SolutionConfigurationInSolution filteredsolutionConfiguration = null;
            SolutionFile solutionFile = null;
            try
            {
                // An invalid solution file surfaces as InvalidProjectFileException and is reported
                // as InvalidSolutionOrProject.
                solutionFile = SolutionFile.GetSolution(targetPath, AnalyzerOptions.TargetConfiguration, AnalyzerOptions.TargetPlatform, out filteredsolutionConfiguration);
            }
            catch (InvalidProjectFileException ex)
            {
                EVBENORLogger.LogError(AnalyzerResources.ErrorMessageErrorOpeningSolution, targetPath, ex.Message);
                return AnalysisRunState.InvalidSolutionOrProject;
            }

            // No solution configuration came back for the requested configuration and platform, so
            // nothing can be mapped to project configurations.
            if( filteredsolutionConfiguration == null )
            {
                EVBENORLogger.LogError(Resources.ErrorMessageIncorrectConfiguration, AnalyzerOptions.TargetConfiguration, AnalyzerOptions.TargetPlatform );
                return AnalysisRunState.IncorrectConfiguration;
            }

            // When either value was left blank, the configuration actually chosen is logged so the
            // user can see what was used.
            if (String.IsNullOrWhiteSpace(AnalyzerOptions.TargetConfiguration) || String.IsNullOrWhiteSpace(AnalyzerOptions.TargetPlatform))
            {
                EVBENORLogger.LogInfo(AnalyzerResources.InfoUsingConfiguration, filteredsolutionConfiguration.ConfigurationName, filteredsolutionConfiguration.PlatformName);
            }

            // Each value pairs the solution entry with the files to analyze; null means the whole
            // project.
            var projects = new Dictionary<string, Tuple<ProjectInSolution, IEnumerable<string>>>(EnvironmentUtils.OSDependentPathComparer);

            if (projectsToFilesMap is not null)
            {
                // Keys are matched against normalized solution paths, so map keys must already be
                // in that normalized form. Map entries whose project is not in the solution are
                // dropped, and for duplicate paths the first entry wins.
                var filteredProjectsToFilesMap = Utils.FilterProjectsToFilesMap(projectsToFilesMap, "");

                foreach (var file in filteredProjectsToFilesMap)
                {
                    var projectInSol = GetProjectInSolution(solutionFile, file.Key);
                    if (projectInSol is not null && !projects.ContainsKey(projectInSol.AbsolutePath))
                        projects.Add(projectInSol.AbsolutePath, Tuple.Create(projectInSol, file.Value));
                }
            }
            else
            {
                // Whole-solution mode: every project is taken with a null file list, and the first
                // entry wins for duplicate paths.
                foreach (var prjInSol in solutionFile.ProjectsInOrder)
                {
                    if (!projects.ContainsKey(prjInSol.AbsolutePath))
                        projects.Add(prjInSol.AbsolutePath, Tuple.Create(prjInSol, default(IEnumerable<string>)));
                }
            }

            var filteredProjectsPaths = ApplyProjectsFilters(
                projects.Keys.ToList(),
                AnalyzerOptions.SelectedProjects,
                AnalyzerOptions.ExcludedProjects
            );

            // Rebuilt with the same comparer so later lookups stay OS-dependent. List.Contains
            // makes this a linear scan per key.
            projects = projects.Where(project => filteredProjectsPaths.Contains(project.Key, EnvironmentUtils.OSDependentPathComparer))
                    .ToDictionary(pair => pair.Key, pair => pair.Value, projects.Comparer);

            // Walks every solution project, not only the filtered ones, so AllProjectsInSolution
            // describes the full solution.
            foreach ( var prjInSol in solutionFile.ProjectsInOrder )
            {
                // project may be in solution which may have been an old project etc - skip checking it.
                var path = prjInSol.AbsolutePath;
                if( File.Exists( path ) == false )
                {
                    continue;
                }
                var projExtension = Path.GetExtension( path );
                if( EnvironmentUtils.CheckableProjectExtensions.Contains(projExtension) == false )
                {
                    continue;
                }

                // Also skips a repeated path within the solution.
                if (AllProjectsInSolution.ContainsKey(path))
                {
                    continue;
                }

                // Finds the project configuration mapped to the chosen solution configuration by
                // its full name. A missing mapping or a project not built in that configuration is
                // skipped.
                var cfg = prjInSol.ProjectConfigurations.FirstOrDefault(t => t.Key == filteredsolutionConfiguration.FullName).Value;
                if (cfg?.IncludeInBuild != true)
                {
                    continue;
                }

                // Uses the project-level configuration and platform, which can differ from the
                // solution's, together with the solution directory, solution name and the user's
                // extra MSBuild properties.
                AllProjectsInSolution.Add(path, Utils.GetGlobalProperties(
                    cfg.ConfigurationName,
                    cfg.PlatformName,
                    solutionFile.PathSolutionPath,
                    solutionFile.SolutionName,
                    "",
                    AnalyzerOptions.MSBuildProperties
                ));
            }

            // Uses the global rules config, or an empty one when IgnoreGlobalSettings is set,
            // merged with the solution's own config. This must happen before
            // OpenProjectsFromSolution, where the parsers and the disabled-language checks read
            // AnalyzerOptions.
            AnalyzerOptions = AnalyzerOptions.WithEVBENORRulesConfig(
                EVBENORRulesConfig.MergeConfig(
                    AnalyzerOptions.IgnoreGlobalSettings ? new EVBENORRulesConfig() : EVBENORRulesConfig.GetGlobalRulesConfig(), 
                    EVBENORRulesConfig.GetRulesConfig(solutionFile)
                )
            );
            return OpenProjectsFromSolution(filteredsolutionConfiguration, projects, solutionFile, targetPath);
        }

        /// <summary>
        /// Hands the whole map to both the C# and the C++ parser; each parser picks what it
        /// handles. The two-slot scheduler lets both parsers run at once, and each parser's
        /// per-project work is throttled to one slot per processor. Unlike the solution route,
        /// there is no cancellation check, disabled-language check or evaluation-only switch here.
        /// </summary>
        private AnalysisRunState ParseProjectsWithoutSolution(IDictionary<string, IEnumerable<string>> projectsToFilesMap)
        {
            var taskFactoryAnalysis = new TaskFactory(new LimitedConcurrencyLevelTaskScheduler(2));
            List<Task> parseProjectTasks = new List<Task>();
            TaskFactory projectsTaskFactory = new TaskFactory(new LimitedConcurrencyLevelTaskScheduler(Environment.ProcessorCount));

            List<IProjectParser> parsers = new List<IProjectParser>
            {
                new DotNetProjectParser(
                    AnalyzerOptions,
                    Settings,
                    CancellationToken,
                    ProgressReporter,
                    LicenseStatus,
                    ProjectCollection
                ),
                new VcxProjectParser(
                    AnalyzerOptions,
                    Settings,
                    CancellationToken,
                    ProgressReporter,
                    ProjectCollection
                ),
            };

            // A concurrent bag, because the parser tasks add their states from pool threads.
            var parserRunStates = new ConcurrentBag<AnalysisRunState>();
            parsers.ForEach(parser =>
            {
                parseProjectTasks.Add(
                    taskFactoryAnalysis.StartNew(() => 
                        parserRunStates.Add(
                            parser.OpenProjectsWithoutSolution(projectsToFilesMap, projectsTaskFactory)
                        )
                    )
                );
            });

            // All parsers must finish before their Projects are read. A failure in any task is
            // rethrown here as an AggregateException.
            Task.WaitAll(parseProjectTasks.ToArray());
            parsers.ForEach(parser =>
            {
                Projects.AddRange(parser.Projects);
            });

            // OR-combines the flags; an empty bag gives Success.
            return parserRunStates.Aggregate(AnalysisRunState.Success, (accumulated, next) => accumulated | next);
        }

        /// <summary>
        /// Builds the set of parsers from the evaluation mode, IsSpecifiedPVSVersion, the disabled
        /// languages and the Settings switches. It runs them in parallel over the same project
        /// dictionary, then collects their projects.
        /// </summary>
        private AnalysisRunState OpenProjectsFromSolution(
            SolutionConfigurationInSolution solutionConfigurationInSolution,
            Dictionary<string, Tuple<ProjectInSolution, IEnumerable<string>>> projectsAndFilesToAnalyze,
            SolutionFile solutionFile,
            string solutionPath)
        {

            // Cancellation before any work returns Success with no projects added.
            if (CancellationToken.IsCancellationRequested)
            {
                return AnalysisRunState.Success;
            }


            // At most two parsers exist, so two slots let them all run at once.
            var taskFactoryAnalysis = new TaskFactory(new LimitedConcurrencyLevelTaskScheduler(2));
            List<Task> parseProjectTasks = new List<Task>();

            // For example, 8 processors allow 16 concurrent project tasks in evaluation-only mode
            // and 8 otherwise.
            int projectsParallellism = AnalyzerOptions.EvaluationOnly ? Environment.ProcessorCount * 2 : Environment.ProcessorCount;
            TaskFactory projectsTaskFactory = new TaskFactory(new LimitedConcurrencyLevelTaskScheduler(projectsParallellism));


            // A language listed as disabled in the merged rules config gets no parser.
            var disableCSharpAnalysis = AnalyzerOptions.RulesConfig.GetDisabledLanguage().Where(item => item.Language == "C#").Any();
            var disableCppAnalysis = AnalyzerOptions.RulesConfig.GetDisabledLanguage().Where(item => item.Language == "C++").Any();

            var projectParsers = new List<IProjectParser>();

            // A single evaluation parser handles every project, and the language and analysis-kind
            // switches are not consulted.
            if (AnalyzerOptions.EvaluationOnly)
            {
                projectParsers.Add(new EvaluationProjectParser(
                    AnalyzerOptions, 
                    Settings,
                    CancellationToken, 
                    ProgressReporter, 
                    ProjectCollection, 
                    solutionFile
                ));
            }
            else
            {
                // C# projects are not parsed here; their .csproj paths (extension compared
                // case-insensitively) are queued for the subprocess. C++ is still considered
                // below.
                if (IsSpecifiedPVSVersion)
                {
                    if (!disableCSharpAnalysis)
                        _cSharpProjectsPathsForSubprocess.AddRange(projectsAndFilesToAnalyze.Keys
                            .Where(path => string.Equals(Path.GetExtension(path), ".csproj", StringComparison.OrdinalIgnoreCase)));
                }
                else if(!disableCSharpAnalysis && (!Settings.DisableGAAnalysisCs || !Settings.DisableOWASPAnalysisCs ))
                {
                    // Added only if C# is not disabled and at least one of the two C# analysis
                    // kinds is enabled.
                    projectParsers.Add(new DotNetProjectParser(
                        AnalyzerOptions,
                        Settings,
                        CancellationToken,
                        ProgressReporter,
                        LicenseStatus,
                        ProjectCollection,
                        solutionFile
                    ));
                }

                // C++ needs the language to be enabled and at least one of its seven analysis
                // kinds to be on.
                if(!disableCppAnalysis && (!Settings.DisableGAAnalysis || !Settings.DisableOPAnalysis || !Settings.DisableCSAnalysis || !Settings.Disable64BitAnalysis || !Settings.DisableMISRAAnalysis || !Settings.DisableAUTOSARAnalysis || !Settings.DisableOWASPAnalysis))
                {
                    projectParsers.Add(new VcxProjectParser(
                        AnalyzerOptions,
                        Settings,
                        CancellationToken,
                        ProgressReporter,
                        ProjectCollection,
                        solutionFile
                    ));
                }
            }

			// Concurrent bag for the same reason as in ParseProjectsWithoutSolution.
			var parserRunStates = new ConcurrentBag<AnalysisRunState>();
            projectParsers.ForEach(parser =>
			{
                parseProjectTasks.Add(
                    taskFactoryAnalysis.StartNew(() => parserRunStates.Add(
                        parser.OpenProjectsFromSolution(
                            solutionConfigurationInSolution,
                            projectsAndFilesToAnalyze,
                            solutionPath,
                            projectsTaskFactory
                        )
                    ))
                );
			});

            try
            {
                // Any exception that is not purely cancellation propagates to the caller.
                Task.WaitAll(parseProjectTasks.ToArray());
            }
            catch(AggregateException ex) when (ex.Flatten().InnerExceptions.All(e => e is OperationCanceledException)) {
                // When every failure is a cancellation, this waits on continuations that never
                // fault, so all parser tasks have stopped before their Projects are read. States
                // from cancelled tasks are missing from the bag.
                Task.WaitAll(parseProjectTasks.Select(t => t.ContinueWith(_ => { })).ToArray()); //waits 'til the threads finish
            }

            // Collected in parser order, so C# projects come before C++ ones when both parsers
            // ran.
            projectParsers.ForEach(parser =>
            {
                Projects.AddRange(parser.Projects);
            });

            // OR-combines the flags; an empty bag gives Success.
            return parserRunStates.Aggregate(AnalysisRunState.Success, (aggregated, next) => next | aggregated);
        }

        /// <summary>
        /// Only the solution's paths are normalized, not the argument, so callers must pass a
        /// normalized path. Case sensitivity follows the OS. Returns the first match or null.
        /// </summary>
        public static ProjectInSolution GetProjectInSolution(SolutionFile solutionFile, string fullPathToProject)
        {
            return solutionFile
                .ProjectsInOrder
                .Where( projInOrder => string.IsNullOrWhiteSpace( projInOrder.AbsolutePath ) == false )
                .Select( projInOrder => new { projInOrder, normalizedPath = PathUtils.NormalizePath( projInOrder.AbsolutePath ) } )
                .Where( a => string.IsNullOrWhiteSpace( a.normalizedPath ) == false && string.Equals( a.normalizedPath, fullPathToProject, EnvironmentUtils.OSDependentPathComparisonOption ) )
                .Select( a => a.projInOrder ).FirstOrDefault();
        }

        /// <summary>
        /// Looks up a key such as "Debug|x64", ignoring case. When no key matches, FirstOrDefault
        /// gives a default pair whose Value is null.
        /// </summary>
        public static ProjectConfigurationInSolution GetProjectConfigurationFromSolutionConfiguration(ProjectInSolution project, string configuration, string platform)
        {
            return project.ProjectConfigurations
                .FirstOrDefault(cfg => cfg.Key.Equals(configuration + "|" + platform, StringComparison.OrdinalIgnoreCase))
                .Value;
        }

        /// <summary>
        /// Nothing to release; present to satisfy IDisposable.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// When PathUtils.IsFileNameValid accepts the token, it matches as a suffix of the full
        /// path or of the file name without its extension. For example, "Core" matches a path
        /// ending in "App.Core.csproj" through "App.Core", and it would also match "MyCore.csproj".
        /// Any other token is compared as a whole path.
        /// </summary>
        internal static bool IsMatchingWithAToken(string pathFromSolution, string checkedPath)
        {
            return PathUtils.IsFileNameValid(checkedPath)
                ? pathFromSolution.EndsWith(checkedPath, EnvironmentUtils.OSDependentPathComparisonOption)
                    || Path.GetFileNameWithoutExtension(pathFromSolution).EndsWith(
                        checkedPath,
                        EnvironmentUtils.OSDependentPathComparisonOption
                    )
                : PathUtils.ComparePaths( pathFromSolution, checkedPath );
        }

        /// <summary>
        /// A null filter returns null, which callers read as "no filter", unlike an empty result.
        /// Tokens are trimmed and blanks dropped. The out sequence lists tokens that match no
        /// solution path. The result lists solution paths matched by any remaining token. Every
        /// sequence is lazy and is evaluated when the caller reads it.
        /// </summary>
        internal static IEnumerable<string> FilterProjectsFromSolution(IEnumerable<string> projectsFromSolution, IEnumerable<string> projectsToPass, out IEnumerable<string> projectsMissedInSolution)
        {
            // Set first so the out value is defined on the null return as well.
            projectsMissedInSolution = Enumerable.Empty<string>();

            if (projectsToPass == null)
            {
                return null;
            }

            projectsToPass = projectsToPass
                .Select(filter => filter.Trim())
                .Where(filter => !string.IsNullOrWhiteSpace(filter));

            projectsMissedInSolution = projectsToPass
                .Where(ptp => !projectsFromSolution.Any(pfs => IsMatchingWithAToken(pfs, ptp)));

            // Except also removes duplicate tokens.
            projectsToPass = projectsToPass.Except(projectsMissedInSolution);

            return projectsFromSolution
                .Where(pfs => projectsToPass.Any(ptp => IsMatchingWithAToken(pfs, ptp)));
        }

        /// <summary>
        /// Reports a property only if it is empty or "*Undefined*" in the evaluated project and its
        /// "$(Name)" form appears as text in the project file or in an import outside the system
        /// folders. Unreferenced gaps are not reported. Evaluation-only and IPC-initialized runs
        /// skip the check.
        /// </summary>
        private static IEnumerable<string> GetMissedMSBuildProperties(
            Project project, AnalyzerOptions options, IEnumerable<string> properties)
        {
            if(options.EvaluationOnly || options.InitializedFromIPC)
            {
                return Enumerable.Empty<string>();
            }

            var missing = properties
                .Where(p => {
                    var value = project.GetPropertyValue(p);
                    return string.IsNullOrWhiteSpace(value)
                        || string.Equals(value, "*Undefined*", StringComparison.Ordinal);
                })
                .Select(prop => "$(" + prop + ")");

            if (!missing.Any())
            {
                return Enumerable.Empty<string>();
            }

            // Imports under these folders are not scanned for references.
            var systemFolders = new Environment.SpecialFolder[]
            {
                Environment.SpecialFolder.ProgramFiles,
                Environment.SpecialFolder.ProgramFilesX86,
                Environment.SpecialFolder.Windows,
            }.Select(Environment.GetFolderPath);

            // Raw text of the project and its scanned imports, split into lines and searched as
            // plain text.
            var allLines = new[] { project.Xml }
                .Concat(
                    project.Imports.Where(import => !systemFolders.Any(sf => import.ImportedProject.FullPath.StartsWith(sf, EnvironmentUtils.OSDependentPathComparisonOption)))
                    .Select(import => import.ImportedProject)
                )
                .SelectMany(xml => xml.RawXml.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            // Holds the references not yet seen in any line; a reference is removed once a line
            // contains it, ignoring case.
            var unusedProperties = new HashSet<string>(missing, StringComparer.OrdinalIgnoreCase);

            foreach (string line in allLines)
            {
                unusedProperties
                    .Where(prop => line.IndexOf(prop, StringComparison.OrdinalIgnoreCase) >= 0)
                    .ToList()
                    .ForEach(usedProp => unusedProperties.Remove(usedProp));

                // Stops scanning once every missing property has been found referenced.
                if (unusedProperties.Count == 0)
                {
                    break;
                }
            }

            // Missing minus never-referenced leaves those both missing and referenced. For
            // example, if both are missing but only "$(SolutionDir)" appears in the text, only
            // that one is returned.
            return missing.Except(unusedProperties);
        }
    }
}
