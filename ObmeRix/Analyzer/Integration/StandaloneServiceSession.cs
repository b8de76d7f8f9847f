/*
 * Runs a per-file C/C++ analysis over the compile items of the given projects on a scheduler whose
 * degree of parallelism is capped, and reports progress through events. Execute wraps each
 * monitored compile item in a StandaloneAnalysisTask and builds BlockableTask chains from them. It
 * then polls until they finish, pausing or resuming the scheduler to match
 * SetServiceActivityState. In intermodular mode, each task is chained as a first run, then one
 * merge, then a second run, then the deletion of the merge file. PerformAnalysis runs each step,
 * counts progress and hands its errors to FileAnalyzed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelraVex.ObmeRix.Analyzer.Cpp;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Cpp.Helpers;

namespace BelraVex.ObmeRix.Analyzer.Integration
{
	/// <summary>
	/// Controls the analysis of a Visual Studio solution.
	/// Provides analysis progress and status information.
	/// </summary>
	internal class StandaloneServiceSession : IAnalyzerServiceSession, IDisposable
	{
		/// <summary>
		/// One entry per PerformAnalysis call is added when time tracking is enabled, keyed by the
		/// task's source path. The merge task's key is an empty string.
		/// </summary>
		public readonly ConcurrentBag<Tuple<string, TimeSpan>> _dataForTimeTracking =
			new ConcurrentBag<Tuple<string, TimeSpan>>();

		private readonly ApplicationSettings _settings;

		private readonly LicenseInfo _licenseInfo;
		/// <summary>
		/// Set once by Execute before _status leaves NotStarted, which is what SourceFileCount
		/// waits for.
		/// </summary>
		private int _sourceFileCount;

		/// <summary>
		/// This and the next two flags are set only by ExecuteFromCmdClient, so a plain Execute
		/// call runs with all three false.
		/// </summary>
		private bool _preprocessOnly;
		private bool _logToStdOut;
		private string _pvsRulesConfigPath;
		private bool _timeTrackingEnable;
		/// <summary>
		/// Execute dereferences this whenever _sourceFilesFilters is non-null, so the two are
		/// supplied together.
		/// </summary>
		private DependencyCache _dependencyCache;
		private SourceFilesFilters _sourceFilesFilters;

		/// <summary>
		/// Volatile because SourceFileCount polls it from another thread while Execute changes it.
		/// </summary>
		private volatile SessionStatus _status;
		/// <summary>
		/// Read by Execute's wait loop about once a second, which pauses or resumes the scheduler
		/// to follow it.
		/// </summary>
		private bool _isActive = true;

		/// <summary>
		/// Creates a new analysis session controller.
		/// </summary>
		/// <param name="settings">Constrols the analysis behavior.</param>
		/// <param name="licenseInfo">Information about the license used for analysis.</param>
		public StandaloneServiceSession(ApplicationSettings settings, LicenseInfo licenseInfo, string pvsRulesConfigPath,
			SourceFilesFilters sourceFilesFilters = null, DependencyCache dependencyCache = null)
		{
			this._settings = settings;
			this._licenseInfo = licenseInfo;
			this._pvsRulesConfigPath = pvsRulesConfigPath;
			this._dependencyCache = dependencyCache;
			this._sourceFilesFilters = sourceFilesFilters;
		}

		#region IAnalyzerServiceSession implementation

		public event FileAnalyzedHandler FileAnalyzed;
		public event ProjectOpenedHandler ProjectOpened;
		public event ErrorEncounteredHandler ErrorEncountered;
		public event AnalysisStageChangedHandler AnalysisStageChanged;

		/// <summary>
		/// Gets the value indicating wether the analysis has already started.
		/// </summary>
		public bool AnalysisStarted => Status == SessionStatus.Running;

		/// <summary>
		/// Gets the analysis status.
		/// </summary>
		public SessionStatus Status => _status;

		public bool IsServiceActive => _isActive;
		/// <summary>
		/// Set by OnAnalysisStageChanged to the number of steps in the current stage. It is the
		/// denominator of the stdout progress line.
		/// </summary>
		public int TotalTasks { get; set; }

		/// <summary>
		/// Gets the total number of source files that are to be analyzed.
		/// </summary>
		public int SourceFileCount
		{
			get
			{
				// Blocks until Execute has counted the files and left the NotStarted state. It returns
				// immediately once Execute has started.
				while (Status == SessionStatus.NotStarted)
				{
					Thread.Sleep(100);
				}

				return _sourceFileCount;
			}
		}

		public void SetServiceActivityState(bool shouldbeActive)
		{
			_isActive = shouldbeActive;
		}

		/// <summary>
		/// Executes the analysis of the solution passed in the to the instance constructor.
		/// Waits until the execution is complete.
		/// </summary>
		public void Execute(IDictionary<string, IEnumerable<IIndividualFileItem>> projectFilesMap,
			string platform, string configuration, string solutionName, CancellationToken cancellationToken,
			bool obfuscateResult, bool incrementalAnalysisMode, bool intermodularAnalysisCpp = false, bool analyzeModifiedFiles = false)
		{
			// Items that are not CLMonitoringProjectItem are dropped by OfType, so they are
			// neither counted nor analysed.
			var projectsAllFiles = projectFilesMap
				.SelectMany(project => project.Value)
				.OfType<CLMonitoringProjectItem>()
				.Select(item =>
				{
					return new StandaloneAnalysisTask(item.SourcefileName, item.PreprocessedInfo.WorkingDir, _settings, item);
				})
				.ToList();
			_sourceFileCount = projectsAllFiles.Count;
			_status = SessionStatus.Starting;

			var maxDegreeOfParallelism = _settings.ThreadCount;
			// Without an enterprise license the requested thread count is clamped to the
			// non-enterprise maximum, and an error event explains the reduction.
			if (_licenseInfo.licenseType != LicenseInfoExtensions.LicenseTypes.EnterpriseLicense
				&& maxDegreeOfParallelism > LicenseInfo.EffectiveMaxNonEnterpriseThreadsCount)
			{
				OnErrorEncountered(
					String.Format(Resources.MaxThreadsNonEnterprise, LicenseInfo.EffectiveMaxNonEnterpriseThreadsCount,
						16));
				maxDegreeOfParallelism = LicenseInfo.EffectiveMaxNonEnterpriseThreadsCount;
			}

			var scheduler = new LimitedConcurrencyLevelTaskScheduler(maxDegreeOfParallelism, cancellationToken);

			// The license file gets a unique name in the temp folder so concurrent sessions do not
			// collide. The finally block deletes it.
			string analysisLicFilePath =
				Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

			_settings.GenerateLicFile(analysisLicFilePath);

			List<string> configPaths = PathUtils.GetGlobalRulesConfigPaths();
			if (!string.IsNullOrWhiteSpace(_pvsRulesConfigPath))
				configPaths.Add(_pvsRulesConfigPath);

			if (_sourceFilesFilters != null)
			{
				// Only files outside the filter set are adjusted; files in the set keep their
				// default flags. A file with no recorded dependencies is only parsed to learn
				// them. Otherwise it is analysed only if it depends on a filtered file.
				foreach (var task in projectsAllFiles.Where(t => !_sourceFilesFilters.SourceFiles.Contains(t.SourceFilePath, EnvironmentUtils.OSDependentPathComparer)))
				{
					if (!_dependencyCache.HasDependency(task.SourceFilePath))
					{
						task.ParseOnly = true;
					}
					else
					{
						task.ToBeAnalyzed = _dependencyCache.DependsOnAny(task.SourceFilePath, _sourceFilesFilters.SourceFiles);
					}
				}
			}

			List<Task> taskList = new List<Task>();
			// The mode is taken from the settings, not from the intermodularAnalysisCpp parameter.
			if (_settings.IntermodularAnalysisCpp)
			{
				// The intermodular stage counts one extra step for the single merge task.
				OnAnalysisStageChanged(_sourceFileCount + 1, AnalysisStage.Intermodular);
				var firstRunTasks = CreateAnalysisTasks(
					projectsAllFiles, CppAnalysisRunMode.FirstRun, scheduler, cancellationToken,
					new BlockableTask[] { }, obfuscateResult, analysisLicFilePath, configPaths);
				taskList.AddRange(firstRunTasks);

				// The merge is blocked by every first-run task and reads the DFO file of every
				// project file, including files that were not scheduled.
				var mergeTask = CreateMergeTask(CppAnalysisRunMode.MergeRun, scheduler, cancellationToken,
					firstRunTasks, projectsAllFiles.Select(e => e.DfoFile), analysisLicFilePath, _sourceFileCount);
				taskList.AddRange(mergeTask);

				// The second run reuses the same task objects, so the preprocessor result stored
				// on them during the first run carries over.
				var secondRunTasks = CreateAnalysisTasks(
					projectsAllFiles, CppAnalysisRunMode.SecondRun, scheduler, cancellationToken,
					mergeTask, obfuscateResult, analysisLicFilePath, configPaths);
				taskList.AddRange(secondRunTasks);
				taskList.AddRange(CreateDeleteMergeFileTask(scheduler, secondRunTasks));
			}
			else
			{
				OnAnalysisStageChanged(_sourceFileCount, AnalysisStage.Analysis);
				var tasks = CreateAnalysisTasks(
					projectsAllFiles, CppAnalysisRunMode.Default, scheduler, cancellationToken,
					new BlockableTask[] { }, obfuscateResult, analysisLicFilePath, configPaths);
				taskList.AddRange(tasks);
			}

			_status = SessionStatus.Running;
			try
			{
				// WaitAll returns false on each one-second timeout, and the loop syncs the pause
				// state. Cancellation makes it throw OperationCanceledException instead.
				while (!Task.WaitAll(taskList.ToArray(), 1000, cancellationToken))
				{
					// This is true when the two states disagree. For example, if the session is
					// active while the scheduler is paused, it continues; if the session is
					// inactive while the scheduler runs, it pauses.
					if (_isActive != !scheduler.IsPaused)
					{
						if (_isActive)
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
				if (cancellationToken.IsCancellationRequested)
				{
					// Tasks may already have started external processes, so these are killed on
					// cancellation.
					ProcessHelper.KillAllEvbenorProcesses(_settings.RemoveIntermediateFiles);
				}
			}
			finally
			{
				// This runs even on cancellation or exceptions, so the status always reaches
				// Finished and the temporary license file does not linger.
				_status = SessionStatus.Finished;
				if (File.Exists(analysisLicFilePath))
					File.Delete(analysisLicFilePath);
                if (_dependencyCache != null) _dependencyCache.Save();
			}
		}

		private BlockableTask[] CreateMergeTask(CppAnalysisRunMode analysisMode,
			LimitedConcurrencyLevelTaskScheduler scheduler, CancellationToken cancellationToken,
			BlockableTask[] blockingTasks, IEnumerable<string> intermodularDfoFiles, string licFilePath, int sourceFileCount)
		{
			// The merge task has no source file or monitoring item; PerformAnalysis routes it only
			// through paths that do not read them.
			var mergeTask = new StandaloneAnalysisTask(string.Empty, string.Empty, _settings, null);

			// The counter starts at the file count, so the merge reports itself as step N+1,
			// matching the TotalTasks of N+1 set for the intermodular stage.
			var counter = sourceFileCount;
			var task = new BlockableTask(() =>
			{
				PerformAnalysis(mergeTask, ref counter, cancellationToken, analysisMode, false, licFilePath, null, null, null,
					intermodularDfoFiles);
				// After merging, the stage switches to Analysis and TotalTasks returns to N for
				// the second run.
				OnAnalysisStageChanged(sourceFileCount, AnalysisStage.Analysis);
			}, blockingTasks);

			task.Start(scheduler);
			return new[] { task };
		}

		private BlockableTask[] CreateAnalysisTasks(List<StandaloneAnalysisTask> tasksItems,
			CppAnalysisRunMode analyzeMode,
			LimitedConcurrencyLevelTaskScheduler scheduler, CancellationToken cancellationToken,
			BlockableTask[] blockingTasks,
			bool obfuscateResult, string licFilePath, List<string> pvsRulesConfigPaths)
		{
			// This counter is captured by every task of this call and incremented atomically in
			// PerformAnalysis, so progress numbers run 1..k across threads. Each call has its own
			// counter, so the second run restarts at 1.
			int currentTaskIndex = 0;
			// Only tasks flagged ToBeAnalyzed are scheduled; ToArray creates and starts them all
			// immediately.
			return tasksItems
				.Where(analysisTask => analysisTask.ToBeAnalyzed)
				.Select(analysisTask =>
				{
					var task = new BlockableTask(() => { PerformAnalysis(analysisTask, ref currentTaskIndex,
							cancellationToken, analyzeMode, obfuscateResult, licFilePath, pvsRulesConfigPaths, _dependencyCache, _sourceFilesFilters); }, blockingTasks);
					task.Start(scheduler);
					return task;
				}).ToArray();
		}

		private BlockableTask[] CreateDeleteMergeFileTask(LimitedConcurrencyLevelTaskScheduler scheduler,
			BlockableTask[] blockingTasks)
		{
			// The throwaway task exists only to obtain the MergeDfoFile path.
			var mergeTask = new StandaloneAnalysisTask(string.Empty, string.Empty, _settings, null);
			string mergedFile = mergeTask.MergeDfoFile;
			var task = new BlockableTask(() =>
			{
				// Intermediate files are kept when the settings say so. Otherwise, failures to
				// delete are ignored, since the analysis results are already produced.
				if (!_settings.RemoveIntermediateFiles)
					return;

				try
				{
					if (!string.IsNullOrWhiteSpace(mergedFile))
					{
						File.Delete(mergedFile);
					}
				}
				catch (Exception)
				{

				}
			}, blockingTasks);

			task.Start(scheduler);
			return new[] { task };
		}

		#endregion

		public void Dispose()
		{
		}

		public void ExecuteFromCmdClient(IDictionary<string, IEnumerable<IIndividualFileItem>> projectFilesMap,
			bool obfuscateResult, bool preprocessOnly = false, bool timeTrackingEnable = false)
		{
			_preprocessOnly = preprocessOnly;
            _logToStdOut = true;
            _timeTrackingEnable = timeTrackingEnable;
			// The command-line path runs without cancellation, platform, configuration or solution
			// name, and with incremental mode off.
			Execute(projectFilesMap, null, null, null, CancellationToken.None, obfuscateResult, false);
        }

		private void PerformAnalysis(StandaloneAnalysisTask task, ref int counter, CancellationToken cancellationToken,
			CppAnalysisRunMode analysisMode, bool obfuscateResults, string licFilePath,
			IEnumerable<string> pvsRulesConfigPaths,
			DependencyCache dependencyCache = null, SourceFilesFilters sourceFilesFilters = null, IEnumerable<string> intermodularDfoFiles = null)
		{
			// This builds the progress line. For example, with no filters it might read "3/10
			// [Analysis complete] a.cpp"; with filters it reads "3 [Parsing failed]: a.cpp",
			// because the total is not shown.
			void LogToStdOut(int incrementedCounter)
			{
				string action, oldFilePath;
				if (analysisMode == CppAnalysisRunMode.MergeRun)
				{
					action = "Merging";
					// The merge task has no monitoring item, so no file name is read here.
					oldFilePath = string.Empty;
				}
				else if (analysisMode == CppAnalysisRunMode.FirstRun)
				{
					action = "Parsing";
					oldFilePath = task.CLMonitoringItem.SourcefileName;
				}
				else
				{
					action = task.ParseOnly? "Parsing": _preprocessOnly ? "Preprocessing" : "Analysis";
					oldFilePath = task.CLMonitoringItem.SourcefileName;
				}

                var message = sourceFilesFilters == null
                    ? $"{incrementedCounter}/{TotalTasks} [{action} {(task.AnalysisSucceeded ? "complete" : "failed")}] {oldFilePath}"
                    : $"{incrementedCounter} [{action} {(task.AnalysisSucceeded ? "complete" : "failed")}]: {oldFilePath}"; // progress bar

				Console.WriteLine(message);
			}

			// This stays null when time tracking is off or the task is cancelled before starting,
			// so the finally block records nothing.
			Stopwatch stopwatch = null;
            try
			{
				if (cancellationToken.IsCancellationRequested)
					return;
                if (_timeTrackingEnable)
				{
					stopwatch = new Stopwatch();
					stopwatch.Start();
				}
				switch (analysisMode)
				{
					case CppAnalysisRunMode.Default:
						// Default and FirstRun both preprocess first; MergeRun and SecondRun do
						// not preprocess again.
						corePrepareForAnalysisRunLastTask(CppAnalysisRunMode.Default);
						break;
					case CppAnalysisRunMode.MergeRun:
						RunAnalysis(task, analysisMode, cancellationToken, obfuscateResults, licFilePath, pvsRulesConfigPaths,
							dependencyCache, sourceFilesFilters, intermodularDfoFiles);
						break;
					case CppAnalysisRunMode.FirstRun:
						corePrepareForAnalysisRunLastTask(CppAnalysisRunMode.FirstRun);
						break;
					case CppAnalysisRunMode.SecondRun:
						// The second run analyses only files whose first-run preprocessing
						// succeeded and determined a preprocessor.
						if (task.CLMonitoringItem.PreprocessedInfo.preprocessor != CLMonitoringPreprocessor.Undetermined
                            && task.SuccessfulPreprocessorRun)
						{
							RunAnalysis(task, analysisMode, cancellationToken, obfuscateResults, licFilePath, pvsRulesConfigPaths,
								dependencyCache, sourceFilesFilters, intermodularDfoFiles);
						}
						break;
					default:
						throw new InvalidEnumArgumentException();
				}
			}
			catch (Exception e)
			{
				// After cancellation any exception is swallowed. Otherwise only I/O, access and
				// not-supported errors become error events; anything else is rethrown after the
				// finally block runs.
				if (!cancellationToken.IsCancellationRequested)
				{
					// PVS-6955 There is no really a need to crash an entire
					// session because of the exception in preparing file phases.
					if (e is IOException || e is UnauthorizedAccessException || e is NotSupportedException)
					{
						LogError(e.Message);
					}
					else
					{
						throw;
					}
				}
			}
			finally
			{
				// The counter is incremented on every exit, including early cancellation and
				// failures, so progress always reaches the number of scheduled tasks.
				int incrementedCounter = Interlocked.Increment(ref counter);
				if (_logToStdOut)
				{
					LogToStdOut(incrementedCounter);
				}
				task.CleanUpAfterAnalysis(analysisMode, LogError, _preprocessOnly);

				// Results and dependency updates are skipped for cancelled runs; cleanup above
				// still happens.
				if (!cancellationToken.IsCancellationRequested)
				{
					var mergeMode = analysisMode == CppAnalysisRunMode.MergeRun;
					OnFileAnalyzed(
						task.PrepareErrorsForSaving(mergeMode),
						task.SourceFilePath);
					// Parse-only runs are excluded here because RunAnalysis records their
					// dependencies itself.
					if (dependencyCache != null && task.AnalysisSucceeded && !task.ParseOnly)
					{
						dependencyCache.AddDependencies(task.SourceFilePath, task.PreprocessedFileDependencies);
					}
				}
                if (_timeTrackingEnable && stopwatch != null)
				{
					stopwatch.Stop();
					_dataForTimeTracking.Add(new Tuple<string, TimeSpan>(task.SourceFilePath, stopwatch.Elapsed));
				}
			}

            // Runs the preprocessor and, if it succeeded, the analysis itself.
            void corePrepareForAnalysisRunLastTask(CppAnalysisRunMode runMode)
            {
                task.SuccessfulPreprocessorRun = RunPreprocessor(task, cancellationToken);
				if (task.SuccessfulPreprocessorRun)
				{
					RunAnalysis(task, runMode, cancellationToken, obfuscateResults, licFilePath, pvsRulesConfigPaths,
						dependencyCache, sourceFilesFilters, intermodularDfoFiles);
				}
			}
        }

        private bool RunPreprocessor(StandaloneAnalysisTask task, CancellationToken cancellationToken)
		{
			CLMonitoringPreprocessor preprocessor;
			// The detected preprocessor is stored on the item, in both its monitoring and engine
			// forms, only when preprocessing succeeded.
			if (RunPreprocessor(task, cancellationToken, out preprocessor))
			{
				task.CLMonitoringItem.PreprocessedInfo.preprocessor = preprocessor;
				task.CLMonitoringItem.Preprocessor = Common.ConvertMonitoringPreprocessorToEnginePreprocessor(preprocessor);
                return true;
			}
			return false;
		}
			
		private void RunAnalysis(StandaloneAnalysisTask task, CppAnalysisRunMode analysisMode, CancellationToken cancellationToken,
			bool obfuscateResults, string licFilePath, IEnumerable<string> pvsRulesConfigPaths,
			DependencyCache dependencyCache, SourceFilesFilters sourceFilesFilters,
			IEnumerable<string> intermodularFiles = null)
		{
			// The merge builds its configuration from all DFO files; every other mode writes a
			// per-file configuration.
			if (analysisMode == CppAnalysisRunMode.MergeRun)
			{
				task.CfgFile = task.CreateCfgMergeFile(task, intermodularFiles);
			}
			else
			{
				task.CfgFile = task.GenerateAndWritePVSCFGFile(task, obfuscateResults, _licenseInfo.RegistrationState
					, licFilePath, pvsRulesConfigPaths, analysisMode);
			}

			// The configuration path is quoted so that paths with spaces stay a single argument.
			ProcessHelper.RunEvbenorStudioExe("--cfg \"" + task.CfgFile + "\"", task, cancellationToken);

			if (task.EVBENORExitCode == 0)
			{	
				// A parse-only run is used to discover dependencies. ParseOnly is set only when
				// filters exist, so sourceFilesFilters is non-null here.
				if (task.ParseOnly)
				{
					if (cancellationToken.IsCancellationRequested)
						return;

					task.PrepareErrorsForSaving(false);
					// update dependencies cache
					if (task.PreprocessedFileDependencies.Any(d => sourceFilesFilters.SourceFiles.Any(sf => string.Equals(d, sf, EnvironmentUtils.OSDependentPathComparisonOption))))
					{
						task.ParseOnly = false;
						task.CfgFile = task.GenerateAndWritePVSCFGFile(task, obfuscateResults, _licenseInfo.RegistrationState
							, licFilePath, pvsRulesConfigPaths, analysisMode);
						task.ClearConsoleOutput();
						ProcessHelper.RunEvbenorStudioExe("--cfg \"" + task.CfgFile + "\"", task, cancellationToken);
					}
					else
					{
						// Otherwise only the dependencies are recorded, so the next filtered run
						// can decide without parsing again.
						dependencyCache.AddDependencies(task.SourceFilePath, task.PreprocessedFileDependencies);
					}
				}

				if (task.EVBENORExitCode == 0)
				{
					task.AnalysisSucceeded = true;
				}
			}
		}

		private bool RunPreprocessor(StandaloneAnalysisTask task, CancellationToken cancellationToken,
			out CLMonitoringPreprocessor preprocessor)
		{
			string stderr;
			bool analysisSucceeded = task.CLMonitoringItem.GeneratePreprocessedFile(task, out stderr, out preprocessor);

			if (analysisSucceeded)
			{
				// A cancelled run returns false so that no analysis is started.
				if (cancellationToken.IsCancellationRequested) return false;

				// In preprocess-only mode the task is marked successful but false is returned,
				// which skips RunAnalysis.
				if (_preprocessOnly)
				{
					task.AnalysisSucceeded = true;
					return false;
				}

				return true;
			}

			// On failure, any earlier output is replaced by a V008 error naming the file, and the
			// preprocessor's stderr is appended.
			task.ClearConsoleOutput();
			task.Errors.Add(
				new ErrorInfo
				{
					TrialMode = false,
					// Backslashes are the separator on Windows only: elsewhere they name another file.
					FileName = EnvironmentUtils.IsWindows ? task.SourceFilePath.Replace("/", "\\") : task.SourceFilePath,
					ErrorCode = "V008",
					Message = String.Format(Resources.V008ErrorMessage, task.SourceFilePath),
					FalseAlarmMark = false,
					Level = 0,
					AnalyzerType = AnalyzerType.Unknown,
					ProjectNames = new List<string> { task.ProjectName }
				});
			task.StrStandardError += stderr;
			return false;
		}

		private void OnAnalysisStageChanged(int sourceFileCount, AnalysisStage analysisStage)
		{
			// Handlers are invoked before TotalTasks changes, so they still see the previous
			// stage's total.
			AnalysisStageChanged?.Invoke(this, new AnalysisStageChangedEventArgs(analysisStage, sourceFileCount));
			TotalTasks = sourceFileCount;
		}

		private void OnFileAnalyzed(IEnumerable<ErrorInfo> errors, string filePath)
		{
			FileAnalyzed?.Invoke(this, new FileAnalyzedEventArgs(errors, filePath, 1 /* StandaloneRunner outputs all messages*/));
		}

		private void OnErrorEncountered(string errorMessage)
		{
			ErrorEncountered?.Invoke(this, new ErrorEncounteredEventArgs(errorMessage));
		}

		/// <summary>
		/// PerformAnalysis and task cleanup use this to report problems without ending the session.
		/// </summary>
		private void LogError(string errorMessage)
		{
			OnErrorEncountered(errorMessage);
		}
	}
}
