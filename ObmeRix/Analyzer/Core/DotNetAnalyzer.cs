/*
 * Runs the analysis units of a set of projects as tasks on a concurrency-limited scheduler and
 * folds the outcome into a run state. AnalyzeProjects queues one task per unit and waits in
 * one-second steps, mirroring an optional activity token onto the scheduler's pause state. When
 * all tasks are done, it appends each project's project-level errors, prints benchmarks if asked,
 * and flags failed units. Each task calls ExecuteAnalysisUnit, which runs the unit, writes an
 * optional performance row, reports progress and then clears the unit's errors.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Core
{
	class DotNetAnalyzer : IDisposable
	{
		public AnalyzerOptions AnalyzerOptions { get; private set; }

		private readonly IActivityStateToken _activityStateToken;

		private readonly object _logPerformanceLock = new object();

		private string ToolsVersion { get; set; }

		private ApplicationSettings Settings { get; }
		private LicenseInfo LicenseStatus { get; }
		private bool ObfuscateResultsInTrial { get; }
		private ProgressReporter ProgressReporter { get; }

		protected ConcurrentDictionary<string, List<BaseAnalysisUnit>> AnalysisUnitsProjectsMap { get; }
		public CancellationToken CancellationToken { get; }

		public DotNetAnalyzer(
			ApplicationSettings settings,
			AnalyzerOptions analyzerOptions,
			CancellationToken cancellationToken,
			LicenseInfo licenseStatus,
			ProgressReporter progressReporter,
			bool obfuscateResults,
			IActivityStateToken activityStateToken = null)
		{
			this.AnalyzerOptions = analyzerOptions;
			this.Settings = settings;
			this.CancellationToken = cancellationToken;
			this.AnalysisUnitsProjectsMap = new ConcurrentDictionary<string, List<BaseAnalysisUnit>>();
			this.ObfuscateResultsInTrial = obfuscateResults;
			this._activityStateToken = activityStateToken;
			this.ProgressReporter = progressReporter;
			LicenseStatus = licenseStatus;
		}

		/// <summary>
		/// Runs every analysis unit of every project on at most Settings.ThreadCount threads,
		/// blocks until all finish, then adds FilesFail to the state if any unit did not succeed.
		/// With a performance log, each file's analysis time and the memory in use go to it.
		/// </summary>
		public AnalysisRunState AnalyzeProjects(List<DotNetProjectBox> projects, AnalysisRunState analysisRunState, LoggerToFile logPerformance = null)
		{
			LimitedConcurrencyLevelTaskScheduler lcts = new LimitedConcurrencyLevelTaskScheduler(Settings.ThreadCount, CancellationToken);
			TaskFactory taskFactory = new TaskFactory(lcts);

			int taskIndex = 0;
			// The array is sized from all projects' unit counts, one slot per unit. If
			// cancellation is already requested, the state is returned unchanged and no unit is
			// queued.
			var tasks = new Task[projects.Sum(csProjectBox => csProjectBox.Tasks.Count)];
			if (CancellationToken.IsCancellationRequested)
			{
				return analysisRunState;
			}
			foreach (var project in projects)
			{
				foreach (var document in project.Tasks)
				{
					// document is a fresh variable in each iteration, so each lambda captures its
					// own unit rather than the last one.
					tasks[taskIndex++] = taskFactory.StartNew(
						() => this.ExecuteAnalysisUnit(document, this.CancellationToken, logPerformance)
					);
				}
			}

			// WaitAll with a 1000 ms timeout returns false while any task is still running, so the
			// body runs about once a second until all are done.
			while (!Task.WaitAll(tasks, 1000))
			{
				// The scheduler changes only when it disagrees with the token. An active token
				// resumes a paused scheduler, and an inactive token pauses a running one. Without
				// a token, nothing here pauses it.
				if (_activityStateToken != null && _activityStateToken.IsActive == lcts.IsPaused)
				{
					if (_activityStateToken.IsActive)
					{
						lcts.Continue();
					}
					else
					{
						lcts.Pause();
					}
				}
			}

			foreach (var project in projects)
			{
				project.AppendProjectLevelErrors();
			}

			this.DisplayBenchmarks(projects);

			// FilesFail is combined with |, so flags the caller already set remain. One
			// unsuccessful unit in any project is enough to set it.
			if (projects.SelectMany(projectBox => projectBox.Tasks).Any(analysisUnit => !analysisUnit.Successed))
			{
				analysisRunState |= AnalysisRunState.FilesFail;
			}

			return analysisRunState;
		}
		/// <summary>
		/// Sums the elapsed times per diagnostic key across every unit of every project. For
		/// example, a key timed at 2 s in one file and 3 s in another is printed as 5 s.
		/// </summary>
		void DisplayBenchmarks(IEnumerable<DotNetProjectBox> projects)
		{
			if (!this.AnalyzerOptions.DisplayBenchmarks)
			{
				return;
			}
			EVBENORLogger.PrintPerformanceLog(
				projects.SelectMany(project => project.Tasks.SelectMany(analysisUnit => analysisUnit.AnalysisResults.DiagnosticsElapsedTime)).GroupBy(dr => dr.Key)
				.ToDictionary(
					drg => drg.Key,
					drg => drg.Aggregate(new TimeSpan(), (a, dr) => a.Add(dr.Value.Elapsed))
				));
		}
		/// <summary>
		/// Every exception is caught and logged here, so a unit's failure never faults its task and
		/// never ends the wait loop in AnalyzeProjects with an exception.
		/// </summary>
		private void ExecuteAnalysisUnit(BaseAnalysisUnit analysisUnit, CancellationToken cancellationToken, LoggerToFile logPerformance)
		{
			try
			{
				if (cancellationToken.IsCancellationRequested)
				{
					return;
				}

				var stopwatch = System.Diagnostics.Stopwatch.StartNew();
				analysisUnit.Execute(cancellationToken, LicenseStatus.RegistrationState != LicenseInfo.RegistrationStates.Valid && this.ObfuscateResultsInTrial);
				// A row as the runner's header names the columns: file, time (h:mm:ss), memory (MB).
				// The units run on several threads and the log's writer is not thread-safe.
				if (logPerformance != null)
				{
					lock (_logPerformanceLock)
					{
						// Memory is the working set in whole megabytes by integer division, so
						// 157,286,400 bytes is written as 150. A failed write is logged, and the
						// unit carries on.
						if (!logPerformance.TryLogMessageToFile(string.Format("{0},{1:h\\:mm\\:ss},{2}", analysisUnit.SourceFilePath,
							stopwatch.Elapsed, System.Diagnostics.Process.GetCurrentProcess().WorkingSet64 / (1024 * 1024)), out string logPerformanceError))
						{
							EVBENORLogger.LogError(AnalyzerResources.ErrorWritingPerformanceInformation, logPerformance.GetLogFilePath(), logPerformanceError);
						}
					}
				}
				// The error list is copied with ToList before it is handed on, because it is
				// cleared a few lines below.
				ProgressReporter.OnUnitExecuted(analysisUnit.SourceFilePath, analysisUnit.ProjectPath, analysisUnit.ProjectName, analysisUnit.AnalysisResults.ListErrorInfo.ToList(), analysisUnit.Properties);

				// ErrorsFound keeps the fact that errors existed after the list is emptied. It is
				// only ever set to true here.
				if (analysisUnit.AnalysisResults.ListErrorInfo.Any())
					analysisUnit.ErrorsFound = true;

				analysisUnit.AnalysisResults.ListErrorInfo.Clear();
			}
			catch (UnauthorizedAccessException ex)
			{
				EVBENORLogger.LogError(ex.Message);
			}
			catch (Exception ex)
			{
				EVBENORLogger.LogError(ex);
			}
		}

		public void Dispose()
		{
		}

	}
}
