/*
 * Runs C++ analysis for a set of projects by building a graph of tasks on a thread-limited
 * scheduler, then waiting on that graph while it follows cancellation and pause/resume signals.
 * AnalyzeProjects creates, for each project, an optional custom build step, then OtherWpp trace
 * tasks blocked on it, then one analysis task per file blocked on those. In intermodular mode it
 * instead creates a first pass per file, one merge task blocked on every first pass, a second pass
 * per file blocked on the merge, and a final delete task. Each file goes through PerformAnalysis,
 * which preprocesses through a Clang-then-cl fallback chain and then runs the analyzer executable
 * with a generated cfg file. Settings, include lists and SonarQube mode are static, so every
 * instance and static helper shares them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Cpp.Helpers;
using PVSCMD;

namespace BelraVex.ObmeRix.Cpp
{
    /// <summary>
    /// Failures are not thrown to the caller. They are written to each task's Errors list, logged,
    /// and summarised in the AnalysisRunState returned by AnalyzeProjects.
    /// </summary>
    internal class CppAnalyzer : IDisposable
    {
        private string ToolsVersion { get; set; }
        private string SolutionPath { get; set; }

        /// <summary>
        /// Optional. When it is null, the wait loop in AnalyzeProjects never pauses or resumes the
        /// scheduler.
        /// </summary>
        private readonly IActivityStateToken _activityStateToken;

        private LicenseInfo LicenseStatus { get; }
        private bool ObfuscateResultsInTrial { get; }
        private ProgressReporter ProgressReporter { get; }
        /// <summary>
        /// Names of the process environment variables that GetEnvironments splits into
        /// EnvironmentIncludes and EnvironmentExternals.
        /// </summary>
        private const string IncludeEnvVariable = "INCLUDE";
        private const string ExternalEnvVariable = "EXTERNAL_INCLUDE";

        //The list of Include paths
        public static List<string> EnvironmentIncludes { get; private set; } = new List<string>();

        //The list of External includes
        public static List<string> EnvironmentExternals { get; private set; } = new List<string>();

        /// <summary>
        /// Analyzer exit codes that leave AnalysisSucceeded unset but add no V003 entry. Any other
        /// nonzero exit code adds a V003 entry in RunAnalysis.
        /// </summary>
        private static readonly HashSet<int> _expectedEVBENORErrorCodes = new HashSet<int>() { 1, 2, 3 };
        /// <summary>
        /// When true, AnalyzeProjects may mark files outside the filter list as ParseOnly or
        /// exclude them, PerformAnalysis records each file's dependencies into the cache, and every
        /// cache is saved once all tasks finish.
        /// </summary>
        private readonly bool _dependencyCacheFiltersMode;

        public bool VerboseMode { get; set; }

        /// <summary>
        /// Static and overwritten by every constructor call. The most recently constructed
        /// analyzer's settings apply everywhere, including in static helpers such as
        /// PerformCustomBuildStep.
        /// </summary>
        public static ApplicationSettings Settings { get; set; }
        public static bool SonarQubeMode { get; set; }

        public CancellationToken CancellationToken { get; }

        public AnalyzerOptions AnalyzerOptions { get; }

        /// <summary>
        /// Filled only in SonarQubeMode, after Default or SecondRun passes. Keys are normalized
        /// lower-case project file paths, so different casings of one path share an entry. Each
        /// value is the union of all preprocessed dependencies of that project's files.
        /// </summary>
        public ConcurrentDictionary<string, HashSet<string>> ProjectToPreprocessedFileDependencies { get; } =
            new ConcurrentDictionary<string, HashSet<string>>();

        public static ConcurrentDictionary<string, ConcurrentDictionary<string, string>> PrecompiledHeadersInCurrentRun { get; set; } =
            new ConcurrentDictionary<string, ConcurrentDictionary<string, string>>();

        /// <summary>
        /// Copies the options into properties and attaches logging handlers to the static
        /// DependencyCache events. The sender is cast to DependencyCache so the message can name
        /// the project file.
        /// </summary>
        public CppAnalyzer(
            ApplicationSettings settings,
            AnalyzerOptions analyzerOptions,
            CancellationToken cancellationToken,
            LicenseInfo licenseStatus,
            ProgressReporter progressReporter,
            bool obfuscateResults,
            bool dependencyCaheFiltersMode,
            IActivityStateToken activityStateToken = null)
        {
            AnalyzerOptions = analyzerOptions;
            VerboseMode = analyzerOptions.DisplayProgress;
            Settings = settings;
            CancellationToken = cancellationToken;
            ObfuscateResultsInTrial = obfuscateResults;
            LicenseStatus = licenseStatus;
            ProgressReporter = progressReporter;
            SonarQubeMode = analyzerOptions.SonarQubeMode;
            _activityStateToken = activityStateToken;

            _dependencyCacheFiltersMode = dependencyCaheFiltersMode;

            DependencyCache.RootPathUnresolved += (sender, e) =>
            {
                EVBENORLogger.LogInfo(
                    string.Format(AnalyzerResources.WarningMessageCacheWithoutRootPath, ((DependencyCache)sender).ProjectFileName,
                        "dependencyCacheSourcesRoot"));
            };

            DependencyCache.LoadError += (sender, e) =>
            {
                EVBENORLogger.LogError(
                    string.Format(AnalyzerResources.ErrorMessageDepGraphLoadError, ((DependencyCache)sender).ProjectFileName, Environment.NewLine + e.Message));
            };

            DependencyCache.SaveError += (sender, e) =>
            {
                EVBENORLogger.LogError(
                    string.Format(AnalyzerResources.ErrorMessageDepGraphSaveError, ((DependencyCache)sender).ProjectFileName, Environment.NewLine + e.Message));
            };
        }

        /// <summary>
        /// Returns the incoming state, with FilesFail added if any file marked ToBeAnalyzed did not
        /// succeed. The method returns only after every created task has finished, including after
        /// cancellation.
        /// </summary>
        public AnalysisRunState AnalyzeProjects(List<CppProjectBox> projects, AnalysisRunState analysisRunState, SourceFilesFilters sourceFileFilters = null)
        {
            var cancellationToken = CancellationToken;
            var threadCount = Settings.ThreadCount;
            // The license is read from AnalyzerRunner rather than from this instance. Without an
            // enterprise license, a configured thread count above the cap is lowered to the cap
            // and an error is logged.
            if (AnalyzerRunner.LicenseStatus.licenseType != LicenseInfoExtensions.LicenseTypes.EnterpriseLicense &&
                threadCount > LicenseInfo.EffectiveMaxNonEnterpriseThreadsCount)
            {
                threadCount = LicenseInfo.EffectiveMaxNonEnterpriseThreadsCount;
                EVBENORLogger.LogError(Resources.MaxThreadsNonEnterprise, 16, LicenseInfo.EffectiveMaxNonEnterpriseThreadsCount);
            }
            // Every BlockableTask is started on this scheduler, so the thread limit covers all
            // stages. The scheduler's Pause and Continue are driven by the wait loop below.
            var scheduler = new LimitedConcurrencyLevelTaskScheduler(threadCount, cancellationToken);
            var blockableTaskFactory = new TaskFactory(scheduler);

            // If cancellation is already requested, no task is created and the state is returned
            // unchanged.
            if (cancellationToken.IsCancellationRequested)
                return analysisRunState;

            // Refreshes the static include lists from the current process environment before any
            // task is started.
            SetEnvironmentIncludes();
            SetEnvironmentExternals();

            var needToPerformCustomBuildStep = Settings.PerformPreBuildStep;
            // Initial capacity is one slot per project for the build step plus one per file to be
            // analyzed. The list grows past this when OtherWpp or intermodular tasks are added.
            var projectTasks = new List<Task>(projects.Count + projects.Sum(p => p.Tasks.Count(t => t.ToBeAnalyzed)));

            var dependencyCaches = new Dictionary<string, DependencyCache>();

            var intermodularDfoFiles = new List<string>();
            // Collects first-pass tasks from every project, so the single merge task is blocked on
            // all projects, not just the last one.
            BlockableTask[] blockingTasks = new List<BlockableTask>().ToArray();

            foreach (var projectBox in projects)
            {
                // When the build step is disabled this is an empty array, so the OtherWpp tasks
                // below have no blockers.
                var customBuildStepTask = needToPerformCustomBuildStep ?
                new[] { blockableTaskFactory.StartNew(() => PerformCustomBuildStep(projectBox)) } :
                new Task[0];
                projectTasks.AddRange(customBuildStepTask);

                var otherWppTasks = Array.Empty<BlockableTask>();
                // One task per OtherWpp item, each blocked on this project's build step.
                // Exceptions are logged inside the body, so a failing trace call does not stop
                // later stages from starting.
                otherWppTasks = projectBox.EvalProject.Items
                .Where(item => string.Equals(item.ItemType, "OtherWpp",
                    StringComparison.OrdinalIgnoreCase))
                .Select(otherWppItem =>
                {
                    var blockableTask = new BlockableTask(() =>
                    {
                        try
                        {
                            if (cancellationToken.IsCancellationRequested)
                                return;
                            TraceWppHelper.PerformTraceWppCall(otherWppItem, projectBox);
                        }
                        catch (TraceWppHelper.TraceWppRunException traceWppRunException)
                        {
                            EVBENORLogger.LogError(traceWppRunException.Message);
                        }
                        catch (Exception e)
                        {
                            EVBENORLogger.LogError(e);
                        }
                    }, customBuildStepTask);
                    blockableTask.Start(scheduler);
                    return blockableTask;
                })
                .ToArray();
                projectTasks.AddRange(otherWppTasks);

                // Set ParseOnly mode for files, that do not have any dependencies (when running with $dependency-cache-mode or $dependency-cache-gen-mode options).
                DependencyCache dependencyCache = null;
                if (_dependencyCacheFiltersMode)
                {
                    // Candidates are files whose path is not in the filter list, compared with the
                    // OS-dependent comparer. Files in the list keep their flags unchanged.
                    var possiblyIndependentFiles = projectBox.Tasks.Where(t => !sourceFileFilters.SourceFiles.Contains(t.SourceFilePath, EnvironmentUtils.OSDependentPathComparer));

                    dependencyCache = new DependencyCache(projectBox.Path, AnalyzerOptions.DependencyCachesRoot, AnalyzerOptions.DependencyCacheSourcesRoot);

                    // Several projects can resolve to the same cache file path. Reusing the first
                    // instance means all projects add to one object, and that object is saved once
                    // at the end.
                    if (dependencyCaches.TryGetValue(dependencyCache.DependencyCacheFilePath, out var sharedDepCache))
                    {
                        dependencyCache = sharedDepCache;
                    }
                    else if (!dependencyCache.TryLoad())
                    {
                        EVBENORLogger.LogInfo(AnalyzerResources.WarningMessageSourceFilesCacheGenerationRequiered, projectBox.Name);
                    }
                    dependencyCaches[dependencyCache.DependencyCacheFilePath] = dependencyCache;

                    // A candidate with no recorded dependencies becomes ParseOnly. Otherwise it
                    // stays analyzed only if it depends on a filtered file; if not, ToBeAnalyzed
                    // is false and CreateAnalysisTasks skips it. Example: a.cpp depends on x.h,
                    // and x.h is in the filter list, so a.cpp is analyzed fully.
                    foreach (var task in possiblyIndependentFiles)
                    {
                        if (!dependencyCache.HasDependency(task.SourceFilePath))
                            task.ParseOnly = true;
                        else
                            task.ToBeAnalyzed = dependencyCache.DependsOnAny(task.SourceFilePath, sourceFileFilters.SourceFiles);
                    }
                }

                if (Settings.IntermodularAnalysisCpp)
                {
                    // First-pass tasks are blocked on this project's OtherWpp tasks and are added
                    // to blockingTasks, so the merge waits for them.
                    var preAnalysisSubtasks = CreateAnalysisTasks(CppAnalysisRunMode.FirstRun, scheduler, projectBox, cancellationToken, sourceFileFilters, otherWppTasks, dependencyCache);
                    blockingTasks = blockingTasks.Concat(preAnalysisSubtasks).ToArray();
                    projectTasks.AddRange(preAnalysisSubtasks);

                    // The .dfo path of every task in the project is added, including tasks
                    // excluded from analysis, and the whole list goes to the merge task.
                    intermodularDfoFiles.AddRange(projectBox.Tasks.Select(e => e.DfoFile));
                }
                else
                {
                    projectTasks.AddRange(CreateAnalysisTasks(CppAnalysisRunMode.Default, scheduler, projectBox, cancellationToken, sourceFileFilters, otherWppTasks, dependencyCache));
                }
            }

            // Kept outside the branch so the cancellation handler can also clean up the merge
            // task.
            MSBuildAnalysisTask outMergeTask = null;
            if (Settings.IntermodularAnalysisCpp)
            {
                BlockableTask[] mergeTasks = CreateMergeTask(CppAnalysisRunMode.MergeRun, scheduler, cancellationToken, blockingTasks, intermodularDfoFiles, out outMergeTask);
                projectTasks.AddRange(mergeTasks);

                var analysisTasks = new List<BlockableTask>();

                foreach (var projectBox in projects)
                {
                    // Second-pass tasks are blocked only on the merge task, which is itself
                    // blocked on every first pass. No dependency cache is passed, so these runs
                    // record no dependencies.
                    analysisTasks.AddRange(CreateAnalysisTasks(CppAnalysisRunMode.SecondRun, scheduler, projectBox, cancellationToken, sourceFileFilters, mergeTasks));
                }

                projectTasks.AddRange(analysisTasks);

                // The delete task is blocked on every second-pass task, so the merged .dfo file is
                // removed only after all of them have finished.
                projectTasks.AddRange(CreateDeleteMergeDfoFileTask(scheduler, analysisTasks.ToArray()));
            }

            var tasks = projectTasks.ToArray();
            try
            {
                // Polls once a second. WaitAll throws OperationCanceledException on cancellation.
                // The inner check runs only when the token's IsActive equals the scheduler's
                // IsPaused, meaning the two disagree; the scheduler is then resumed or paused to
                // match the token.
                while (!Task.WaitAll(tasks, 1000, cancellationToken))
                {
                    if (_activityStateToken != null &&
                        _activityStateToken.IsActive == scheduler.IsPaused)
                    {
                        if (_activityStateToken.IsActive)
                        {
                            scheduler.Continue();
                        }
                        else
                        {
                            scheduler.Pause();
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // After a cancellation, the analyzer processes are killed, and in intermodular
                // mode every file task and the merge task are cleaned up in AnalysisCanceled mode.
                // The ?. operator skips a merge task that was never created.
                ProcessHelper.KillAllEvbenorProcesses(Settings.RemoveIntermediateFiles);
                if (Settings.IntermodularAnalysisCpp)
                {
                    foreach(var task in projects.SelectMany(p => p.Tasks).Append(outMergeTask))
                    {
                        task?.CleanUpAfterAnalysis(CppAnalysisRunMode.AnalysisCanceled, EVBENORLogger.LogError);
                    }
                }
                // Waits again without the token, so the method does not return while tasks are
                // still running.
                Task.WaitAll(tasks);
            }
            if (projects.Any(p => p.Tasks.Any(t => t.ToBeAnalyzed && !t.AnalysisSucceeded)))
                analysisRunState |= AnalysisRunState.FilesFail;

            if (_dependencyCacheFiltersMode)
            {
                // Runs only after every task has finished, so no AddDependencies call can race
                // with Save. Each distinct cache is saved once.
                Parallel.ForEach(dependencyCaches.Values, depGraph => depGraph.Save());
            }

            return analysisRunState;
        }

        /// <summary>
        /// Creates one task that deletes the merged .dfo file after the given tasks, and only when
        /// RemoveIntermediateFiles is set. For example, a TargetPath of out/app.exe gives
        /// out/app.exe.dfo. Delete errors are swallowed.
        /// </summary>
        private BlockableTask[] CreateDeleteMergeDfoFileTask(LimitedConcurrencyLevelTaskScheduler scheduler, BlockableTask[] blockingTasks)
        {
            var mergeDfoFile = AnalyzerOptions.TargetPath + ".dfo";
            var deleteDfoTask = new BlockableTask(() =>
            {
                if (!Settings.RemoveIntermediateFiles)
                    return;

                try
                {
                    if (!string.IsNullOrWhiteSpace(mergeDfoFile))
                    {
                        File.Delete(mergeDfoFile);
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
            }, blockingTasks);
            deleteDfoTask.Start(scheduler);
            return new[] { deleteDfoTask };
        }

        /// <summary>
        /// Builds a stand-alone MSBuildAnalysisTask with an empty source path, the target's
        /// directory and an empty project box. It runs PerformAnalysis on the collected .dfo files,
        /// then moves progress reporting to the Analysis stage. The task object is returned through
        /// out so cancellation can clean it up.
        /// </summary>
        private BlockableTask[] CreateMergeTask(CppAnalysisRunMode analysisMode, LimitedConcurrencyLevelTaskScheduler scheduler, CancellationToken cancellationToken, BlockableTask[] blockingTasks, IEnumerable<string> intermodularDfoFiles, out MSBuildAnalysisTask outMergeTask)
        {
            var targetPath = AnalyzerOptions.TargetPath;
            var mergeTask = new MSBuildAnalysisTask(string.Empty, Path.GetDirectoryName(targetPath), string.Empty, Settings, null, new CppProjectBox(null, ImmutableDictionary<string, string>.Empty))
            {
                TargetPath = targetPath
            };
            BlockableTask mergeTaskWrapper = new BlockableTask(() =>
            {
                PerformAnalysis(mergeTask, null, false, cancellationToken, analysisMode, null, null, intermodularDfoFiles);
                ProgressReporter.OnStageChanged(AnalysisStage.Analysis);
            }, blockingTasks);
            mergeTaskWrapper.Start(scheduler);
            outMergeTask = mergeTask;

            return new[] { mergeTaskWrapper };
        }

        private BlockableTask[] CreateAnalysisTasks(
            CppAnalysisRunMode analyzeMode,
            LimitedConcurrencyLevelTaskScheduler scheduler,
            CppProjectBox projectBox,
            CancellationToken cancellationToken,
            SourceFilesFilters sourceFileFilters,
            BlockableTask[] blockingTasks,
            DependencyCache projectDependencyCache = null,
            IEnumerable<string> intermodularFiles = null)
        {
            // Wraps each file still marked ToBeAnalyzed in a BlockableTask, passes blockingTasks
            // as its blockers, and starts it on the scheduler right away.
            return projectBox.Tasks
                .Where(analysisTask => analysisTask.ToBeAnalyzed)
                .Select(analysisTask =>
                {
                    var blockableTask = new BlockableTask(() =>
                    {
                        // Whether the Clang toolset path is used is decided by the project's
                        // ToolSet, not by the preprocessor setting.
                        PerformAnalysis(analysisTask, projectBox.EvbenorRulesConfigPaths, MSBuildUtils.IsMicrosoftClangToolset(projectBox.ToolSet), cancellationToken,
                            analyzeMode, projectDependencyCache, sourceFileFilters?.SourceFiles, intermodularFiles);
                    }, blockingTasks);
                    blockableTask.Start(scheduler);
                    return blockableTask;
                })
                .ToArray();
        }

        /// <summary>
        /// Runs the Command metadata of the project's first CustomBuildStep item through cmd.exe
        /// /c, after expanding it against the evaluated project. A missing item or an empty command
        /// does nothing. A nonzero exit code is only logged, so later tasks still run.
        /// </summary>
        private static void PerformCustomBuildStep(CppProjectBox projectBox)
        {
            var customBuildStepItem = projectBox.EvalProject.Items
              .FirstOrDefault(i => i.ItemType == "CustomBuildStep");
            var cmdMetadata = customBuildStepItem?.Metadata.FirstOrDefault(m => m.Name == "Command");

            if (string.IsNullOrWhiteSpace(cmdMetadata?.EvaluatedValue))
                return;

            var command = MSBuildUtils.ExpandValue(customBuildStepItem, cmdMetadata.Name, projectBox.EvalProject);
            var exitCode = ProcessHelper.RunProcessWithArgs("cmd.exe", $"/c {command}",
                projectBox.Tasks.First(), out var outputMsg);

            if (exitCode != 0)
            {
                EVBENORLogger.LogError(
                    string.Format(CppAnalyzerResources.CustomBuildStepFail, exitCode, outputMsg));
            }
        }

        /// <summary>
        /// Dispatches on the mode. Default and FirstRun preprocess first and analyze only if that
        /// succeeded. SecondRun analyzes only when the first pass preprocessed successfully with a
        /// known preprocessor. MergeRun analyzes directly. Any other mode throws, and the catch
        /// below logs that as a failure. A cancellation at entry returns before the try block, so
        /// no cleanup or progress report happens.
        /// </summary>
        private void PerformAnalysis(MSBuildAnalysisTask task, List<string> evbenorRulesConfigPaths, bool isClangToolset,
            CancellationToken cancellationToken, CppAnalysisRunMode analysisMode,
            DependencyCache dependencyCache = null, IEnumerable<string> sourceFilesAllowedForAnalysis = null,
            IEnumerable<string> intermodularFiles = null)
        {
            if (cancellationToken.IsCancellationRequested)
                return;
            try
            {
                if (analysisMode == CppAnalysisRunMode.Default || analysisMode == CppAnalysisRunMode.FirstRun)
                {
                    task.SuccessfulPreprocessorRun = RunPreprocessor(task, isClangToolset, cancellationToken);
                    if (cancellationToken.IsCancellationRequested)
                        return;
                    if (task.SuccessfulPreprocessorRun)
                    {
                        RunAnalysis(task, analysisMode, evbenorRulesConfigPaths, cancellationToken,
                            sourceFilesAllowedForAnalysis, intermodularFiles);
                    }
                }
                else if (analysisMode == CppAnalysisRunMode.SecondRun)
                {
                    if (task.FinalPreprocessor != PreprocessorEnum.Unknown && task.SuccessfulPreprocessorRun)
                    {
                        RunAnalysis(task, analysisMode, evbenorRulesConfigPaths, cancellationToken,
                            sourceFilesAllowedForAnalysis, intermodularFiles);
                    }
                    else
                    {
                        return;
                    }
                }
                else if (analysisMode == CppAnalysisRunMode.MergeRun)
                {
                    RunAnalysis(task, analysisMode, evbenorRulesConfigPaths, cancellationToken,
                        sourceFilesAllowedForAnalysis, intermodularFiles);
                }
                else
                {
                    throw new InvalidEnumArgumentException();
                }
            }
            catch (Exception e)
            {
                // While cancellation is requested, no error is logged and no V008 entry is added.
                if (!cancellationToken.IsCancellationRequested)
                {
                    if (!string.IsNullOrWhiteSpace(VcVarsCache.VcVarsOutput))
                    {
                        EVBENORLogger.LogError(VcVarsCache.VcVarsOutput);
                    }

                    // For the listed exception types only the message is logged. For any other
                    // exception, the task's standard error and the full exception text are logged.
                    if (e is IOException || e is UnauthorizedAccessException ||
                        e is FailedToGetCompilerVersionException ||
                        e is VcVarsException || e is NotSupportedException ||
                        e is TraceWppHelper.TraceWppRunException)
                    {
                        EVBENORLogger.LogError(CppAnalyzerResources.FailedToPreprocessFile, task.SourceFilePath, e.Message);
                    }
                    else
                    {
                        EVBENORLogger.LogError(CppAnalyzerResources.FailedToPreprocessFile, task.SourceFilePath,
                            task.StrStandardError + Environment.NewLine + e);
                    }

#pragma warning disable S1854 // Unused assignments should be removed
                    // The V008 message includes the exception message. Forward slashes in the file
                    // name are turned into backslashes, matching the other error entries.
                    task.Errors.Add(new ErrorInfo
                    {
                        TrialMode = false,
                        FileName = task.SourceFilePath.Replace("/", "\\"),
                        ErrorCode = "V008",
                        Message = string.Format(Resources.V008ErrorMessage, task.SourceFilePath + ". " + e.Message),
                        FalseAlarmMark = false,
                        Level = 0,
                        AnalyzerType = AnalyzerType.Unknown,
                        ProjectNames = new List<string> { task.ProjectName },
                    });
#pragma warning restore S1854 // Unused assignments should be removed
                }
            }
            finally
            {
                // Runs for every outcome of the try block, including the early returns on
                // cancellation or on a skipped SecondRun.
                task.CleanUpAfterAnalysis(analysisMode, EVBENORLogger.LogError);
                if (!cancellationToken.IsCancellationRequested)
                {
                    var saveErrorFiles = analysisMode == CppAnalysisRunMode.MergeRun;
                    ProgressReporter.OnUnitExecuted(task.SourceFilePath, task.ProjectFilePath, task.ProjectName,
                        task.PrepareErrorsForSaving(saveErrorFiles), task.ParentProject.Properties, task.ParseOnly, analysisMode);
                    if (_dependencyCacheFiltersMode)
                    {
                        // dependencyCache is non-null here only for Default and FirstRun runs; the
                        // merge and second runs pass none and record no dependencies.
                        dependencyCache?.AddDependencies(task.SourceFilePath, task.PreprocessedFileDependencies);
                    }
                }

                // Dependencies are collected only after the last pass of a file, so in
                // intermodular mode each file contributes once.
                if (analysisMode == CppAnalysisRunMode.Default || analysisMode == CppAnalysisRunMode.SecondRun)
                {
                    if (SonarQubeMode)
                    {
                        // The update delegate can run on several threads for the same key, and
                        // HashSet is not thread-safe. The lock on the set serialises the UnionWith
                        // calls.
                        ProjectToPreprocessedFileDependencies.AddOrUpdate(
                            PathUtils.NormalizePath(task.ProjectFilePath.ToLower()),
                            new HashSet<string>(task.PreprocessedFileDependencies), (s, set) =>
                            {
                                lock (set)
                                {
                                    set.UnionWith(task.PreprocessedFileDependencies);
                                    return set;
                                }
                            });
                    }
                }
            }
        }

        /// <summary>
        /// Tries preprocessors in turn and stores the last one tried in FinalPreprocessor. Example:
        /// with VisualCPPAfterClang, a Clang failure switches to VisualCPP, and cl.exe is then
        /// tried. With Clang alone, a failure gets no fallback. With the Clang toolset, only
        /// MicrosoftClang is tried and no V008 entry is added.
        /// </summary>
        private bool RunPreprocessor(MSBuildAnalysisTask task, bool isClangToolset, CancellationToken cancellationToken)
        {
            var success = false;
            PreprocessorEnum preprocessor;

            if (isClangToolset)
            {
                preprocessor = PreprocessorEnum.MicrosoftClang;

                if (!string.IsNullOrWhiteSpace(PreprocessSourceFile(task, preprocessor, cancellationToken)))
                {
                    success = true;
                }
            }
            else
            {
                // The trace step runs before preprocessing. Its exceptions are not caught here and
                // reach the catch in PerformAnalysis.
                TraceWppHelper.PerformTraceWppCall(task);
                // Parses the setting's member name, so a setting value with no matching
                // PreprocessorEnum member falls back to VisualCPPAfterClang.
                if (!Enum.TryParse(Settings.Preprocessor.ToString(), out preprocessor))
                {
                    preprocessor = PreprocessorEnum.VisualCPPAfterClang;
                }

                if (preprocessor == PreprocessorEnum.VisualCPPAfterClang ||
                    preprocessor == PreprocessorEnum.Clang)
                {
                    if (!string.IsNullOrWhiteSpace(PreprocessSourceFile(task, preprocessor, cancellationToken)))
                    {
                        success = true;
                    }
                    // Fallback if Clang continues to fail
                    else if (preprocessor == PreprocessorEnum.VisualCPPAfterClang)
                    {
                        preprocessor = PreprocessorEnum.VisualCPP;
                    }
                }

                //Save preprocessor state before second fallback
                task.FinalPreprocessor = preprocessor;

                // Returns before the cl.exe attempt if cancellation is requested.
                // FinalPreprocessor has already been set at this point.
                if (cancellationToken.IsCancellationRequested)
                    return success;

                // Second fallback is run, if Clang and/or Clang after Microsoft C++ failed
                if (!success && preprocessor == PreprocessorEnum.VisualCPP)
                {
                    // Clears the failed Clang run's output before running cl.exe, so that only
                    // cl.exe's output is logged if it also fails.
                    task.ClearConsoleOutput();
                    if (!string.IsNullOrWhiteSpace(PreprocessSourceFile(task, preprocessor, cancellationToken)))
                    {
                        success = true;
                    }
                }

                // Signal main script there was a problem
                if (!success && !cancellationToken.IsCancellationRequested)
                {
                    if (!string.IsNullOrWhiteSpace(VcVarsCache.VcVarsOutput))
                    {
                        EVBENORLogger.LogError(VcVarsCache.VcVarsOutput);
                    }

                    // The standard error of the last attempt is logged and then cleared, so it is
                    // not reported again later.
                    EVBENORLogger.LogError(CppAnalyzerResources.FailedToPreprocessFile, task.SourceFilePath,
                        task.StrStandardError);
                    task.ClearConsoleOutput();
                    task.Errors.Add(new ErrorInfo
                    {
                        TrialMode = false,
                        FileName = task.SourceFilePath.Replace("/", "\\"),
                        ErrorCode = "V008",
                        Message = string.Format(Resources.V008ErrorMessage, task.SourceFilePath),
                        FalseAlarmMark = false,
                        Level = 0,
                        AnalyzerType = AnalyzerType.Unknown,
                        ProjectNames = new List<string> { task.ProjectName }
                    });
                }
            }

            // Update state if one of three preprocessor was sucessful
            task.FinalPreprocessor = preprocessor;
            return success;
        }

        /// <summary>
        /// Generates a cfg file, a merge cfg for MergeRun and a regular one otherwise, then runs
        /// the analyzer executable with it. Exit code 0 sets AnalysisSucceeded. Codes in the
        /// expected set leave it unset without an error entry. Any other code adds a V003 entry
        /// that includes the exit code.
        /// </summary>
        private void RunAnalysis(MSBuildAnalysisTask task, CppAnalysisRunMode analyzeMode, List<string> evbenorRulesConfigPaths, CancellationToken cancellationToken,
            IEnumerable<string> sourceFilesAllowedForAnalysis = null,
            IEnumerable<string> intermodularFiles = null)
        {
            string cfgPath;
            if (analyzeMode == CppAnalysisRunMode.MergeRun)
            {
                cfgPath = ConfigFileHelper.CreateCfgMergeFile(task, cancellationToken, intermodularFiles);
            }
            else
            {
                cfgPath = ConfigFileHelper.CreateCfgFile(task, Settings, LicenseStatus, evbenorRulesConfigPaths,
                    cancellationToken, ObfuscateResultsInTrial, AnalyzerOptions.LicFilePath, analyzeMode,
                    _dependencyCacheFiltersMode);
            }
            task.ClearConsoleOutput();
            ProcessHelper.RunEvbenorStudioExe("--cfg \"" + cfgPath + "\"", task, cancellationToken);
            if (_dependencyCacheFiltersMode && task.ParseOnly)
            {
                // If source file must be inluded in analysis,
                // re-analyze file to produce warnings.
                task.PrepareErrorsForSaving(false);
                // A ParseOnly run still records its preprocessed dependencies. If any of them
                // equals a filtered file under OS-dependent comparison, the file is analyzed again
                // in full. Example: b.cpp includes inc/x.h, and inc/x.h is in the filter list, so
                // b.cpp is re-run with ParseOnly false.
                var shouldBeAnalyzeFully = task.PreprocessedFileDependencies.Any(d => sourceFilesAllowedForAnalysis.Any(sf => string.Equals(d, sf, EnvironmentUtils.OSDependentPathComparisonOption)));
                if (shouldBeAnalyzeFully)
                {
                    task.ParseOnly = false;
                    cfgPath = ConfigFileHelper.CreateCfgFile(task, Settings, LicenseStatus, evbenorRulesConfigPaths,
                        cancellationToken, ObfuscateResultsInTrial, AnalyzerOptions.LicFilePath, analyzeMode,
                        _dependencyCacheFiltersMode);
                    task.ClearConsoleOutput();
                    ProcessHelper.RunEvbenorStudioExe("--cfg \"" + cfgPath + "\"", task, cancellationToken);
                }
            }
            // When the exit code is not 0, AnalysisSucceeded is not set here, so AnalyzeProjects
            // counts the file as failed.
            if (task.EVBENORExitCode == 0)
            {
                task.AnalysisSucceeded = true;
                return;
            }

            if (!_expectedEVBENORErrorCodes.Contains(task.EVBENORExitCode))
            {
                task.Errors.Add(new ErrorInfo
                {
                    TrialMode = false,
                    FileName = task.SourceFilePath.Replace("/", "\\"),
                    ErrorCode = "V003",
                    Message = string.Format(Resources.V003ErrorMessage, task.SourceFilePath, task.EVBENORExitCode),
                    FalseAlarmMark = false,
                    Level = 0,
                    AnalyzerType = AnalyzerType.Unknown,
                    ProjectNames = new List<string> { task.ProjectName }
                });
            }
        }

        private static void SetEnvironmentIncludes()
        {
            EnvironmentIncludes = GetEnvironments(IncludeEnvVariable);
        }

        private static void SetEnvironmentExternals()
        {
            EnvironmentExternals = GetEnvironments(ExternalEnvVariable);
        }

        /// <summary>
        /// Splits a semicolon-separated variable into entries. Entries that contain an invalid path
        /// character are dropped before trimming. An unset variable gives an empty list. Empty
        /// entries are kept, so "a;;b" gives a, an empty string and b.
        /// </summary>
        private static List<string> GetEnvironments(string variable)
        {
            var environments = Environment.GetEnvironmentVariable(variable);
            if (environments == null)
                return new List<string>();
            else
            {
                var evnList = new List<string>();
                var invalidPathChars = Path.GetInvalidPathChars();
                foreach (var evnItem in environments.Split(';').Where(include => !include.Any(ch => invalidPathChars.Contains(ch))))
                {
                    evnList.Add(evnItem.Trim());
                }
                return evnList;
            }
        }

        /// <summary>
        /// Chooses the executable: both Clang modes use the platform-specific clang path,
        /// MicrosoftClang uses clang.exe and VisualCPP uses cl.exe. It then writes a command file
        /// and runs it. The preprocessed file path is returned only when the exit code is 0;
        /// otherwise an empty string is returned, which callers treat as failure.
        /// </summary>
        private string PreprocessSourceFile(MSBuildAnalysisTask task, PreprocessorEnum preprocessor, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
                return string.Empty;

            var cmdFilePath = string.Empty;
            var preprocessorFileName = string.Empty;

            switch (preprocessor)
            {
                case PreprocessorEnum.Clang:
                    preprocessorFileName = ConfigFileHelper.GetClangPath(task.TargetPlatform);
                    break;
                case PreprocessorEnum.VisualCPPAfterClang:
                    preprocessorFileName = ConfigFileHelper.GetClangPath(task.TargetPlatform);
                    break;
                case PreprocessorEnum.MicrosoftClang:
                    preprocessorFileName = "clang.exe";
                    break;
                case PreprocessorEnum.VisualCPP:
                    preprocessorFileName = "cl.exe";
                    break;
                default:
                    throw new Exception(string.Format("Preprocessor {0} is not supported", preprocessor));
            }

            cmdFilePath = ConfigFileHelper.CreatePreprocessorCmdFile(task, preprocessor, preprocessorFileName, cancellationToken);

            if (string.IsNullOrWhiteSpace(cmdFilePath))
                return string.Empty;

            if (ProcessHelper.RunPreprocessing(cmdFilePath, task, cancellationToken) == 0)
            {
                return task.PreprocessedFile;
            }

            return string.Empty;
        }

        /// <summary>
        /// Only sets the disposed flag. No resources are released, and repeated calls return early.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposedValue) return;
            _disposedValue = true;
        }

        #region IDisposable Support

        private bool _disposedValue; // To detect redundant calls

        /// <summary>
        /// Calls the disposing overload with true. There is no finalizer, so nothing else calls it.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }

        #endregion
    }
}
