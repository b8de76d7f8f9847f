/*
 * Hosts the analyzer service on a named pipe and runs one analysis for the client that calls it.
 * RunAnalyzerService sets the shared static state first, then opens the host, signals a named
 * event and polls every 100 ms. The poll turns the service's stop flag into cancellation and
 * copies the activity flag to the shared token. RunAnalysis runs on the analyzer thread that
 * StartAnalysis starts. It sends per-file results to the client through a queue drained by its own
 * thread, runs the C++ analyzer and then the .NET analyzer, and sets _analysisComplete when it
 * finishes. That flag ends both the drain thread and the host's polling loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Microsoft.CodeAnalysis.MSBuild;
using Newtonsoft.Json;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Cpp;
using EnvUtils = BelraVex.ObmeRix.CommonTypes.EnvironmentUtils;

namespace BelraVex.ObmeRix.Analyzer.Integration
{
    static class AnalyzerServiceHostManager
    {
        #region members

        /// <summary>
        /// Set by RunAnalyzerService before the host opens, and read by RunAnalysis later, so
        /// RunAnalysis depends on that order.
        /// </summary>
        static AnalyzerOptions _analyzerOptions;
        static ApplicationSettings _settings;

        static string _targetPath;
        static IAnalyzerContractCallback _callback;
        /// <summary>
        /// The only signal that ends the polling loop in RunAnalyzerService and the drain thread in
        /// RunAnalysis. It is set only in RunAnalysis's finally block.
        /// </summary>
        static volatile bool _analysisComplete;
        static CancellationTokenSource _analyzerTokenSource;
        /// <summary>
        /// Shared with both analyzers. The polling loop updates it only when the service's flag
        /// differs from its current value.
        /// </summary>
        static ActivityStateToken _activityStateToken;

        #endregion

        #region methods

        public static AnalysisRunState RunAnalyzerService(string channelName, ApplicationSettings settings, string targetPath, string targetConfiguration, string targetPlatform, bool displayBenchmarks, bool logCompilerErrors, List<string> msBuildProps, string licFilePath,
            bool displayProgress, bool intermodularAnalysisCpp, bool logAnalyzerPerformance, bool analyzeModifiedFiles, string failLogsFilesDirectory, string[] args)
        {
            _settings = settings;

            // Errors reported while the options are built go into the shared solution errors. The
            // UnitExecuted handler in RunAnalysis collects them later, or the final send at the
            // end of RunAnalysis does.
            _analyzerOptions = new AnalyzerOptionsFactory(message => AnalysisResults.AppendSolutionError(0, string.Empty, message, string.Empty, string.Empty))
                .Get(targetConfiguration, targetPlatform, targetPath, displayBenchmarks, logCompilerErrors, settings, licFilePath, failLogsFilesDirectory,
                     displayProgress, intermodularAnalysisCpp, analyzeModifiedFiles, logAnalyzerPerformance: logAnalyzerPerformance, msBuildProperties: msBuildProps);
            // Per-run state is reset here, before the host opens. Once it is open, a client call
            // may start RunAnalysis, which reads all of these fields.
            _callback = null;
            _analyzerTokenSource = new CancellationTokenSource();

            _targetPath = targetPath;
            _analysisComplete = false;
            _activityStateToken = new ActivityStateToken();

            Uri baseAddress = new Uri("net.pipe://localhost/" + channelName);
            using (ServiceHost serviceHost = new ServiceHost(typeof(AnalyzerService), baseAddress))
            {
                NetNamedPipeBinding binding = new NetNamedPipeBinding();
                // 500 * 1024 * 1024 = 524,288,000 bytes. A single message can carry up to 100,000
                // errors.
                binding.MaxReceivedMessageSize = 500 * 1024 * 1024; // 500 MB
                binding.ReceiveTimeout = new TimeSpan(24, 0, 0); //=24 hours (timeout between operation calls, not just one method)
                binding.SendTimeout = new TimeSpan(24, 0, 0);

                serviceHost.Faulted += new EventHandler(Host_Faulted);
                serviceHost.AddServiceEndpoint(typeof(IAnalyzerContract), binding, "EVBENORStudioAnalyzer");
                serviceHost.Open();

                // Manual-reset, initially unsignalled, and set only after Open. A party waiting on
                // this name is released only once the endpoint can take calls.
                using (EventWaitHandle eventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, channelName + "_event"))
                {
                    eventHandle.Set();
                }

                while (!_analysisComplete)
                {
                    // The IsCancellationRequested check forwards a stop only once, even though
                    // StopRequested stays true for the rest of the run.
                    if (AnalyzerService.StopRequested && _analyzerTokenSource != null && !_analyzerTokenSource.IsCancellationRequested)
                        _analyzerTokenSource.Cancel();

                    if (AnalyzerService.ActivityState != _activityStateToken.IsActive)
                        _activityStateToken.Set(AnalyzerService.ActivityState);

                    Thread.Sleep(100);
                }

                //wait callback sending finishing
                if (_callback != null)
                {
                    // AnalysisFinished is the final callback, sent only while the channel is open.
                    // The loop after it keeps the host open until the client closes the channel or
                    // it faults.
                    ICommunicationObject communicationObject = _callback as ICommunicationObject;

                    if (communicationObject.State == CommunicationState.Opened)
                        _callback.AnalysisFinished(); //this is last callback must awake after all results

                    while (communicationObject.State == CommunicationState.Opened)
                        Thread.Sleep(100);
                }
                serviceHost.Close();
            }

            // This is reached with Success whatever RunAnalysis did. Failures there are only
            // logged.
            return AnalysisRunState.Success;
        }

        static void Host_Faulted(object sender, EventArgs e)
        {
            EVBENORLogger.LogError(AnalyzerResources.ErrorMessageHostFaulted);
        }

        /// <summary>
        /// Runs once per StartAnalysis on the analyzer thread. Progress callbacks go straight to
        /// the client, but file results go through callbackQueue, so a slow client does not block
        /// the analyzers.
        /// </summary>
        public static void RunAnalysis(IDictionary<string, IEnumerable<string>> projectToFilesMap, IAnalyzerContractCallback callback, bool obfuscateResults, bool incrementalAnalysisMode)
        {
            ICommunicationObject commObject = null;
            ConcurrentQueue<(IList<ErrorInfo> Errors, string FilePath, string ProjectPath)> callbackQueue;
            ProgressReporter progressReporter;
            var queueProcessingHasFaulted = false;
            System.Threading.Timer timeOutTimer = null;
            try
            {
                _callback = callback;
                commObject = _callback as ICommunicationObject;
                callbackQueue = new ConcurrentQueue<(IList<ErrorInfo> Errors, string FilePath, string ProjectPath)>();
                // Only this thread removes items. It peeks first and dequeues only after the Done
                // call, so callbackQueue.Any() stays true until an item is fully delivered. The
                // drain loops below rely on this. A file with 250,000 errors goes out as two
                // InProgress calls of 100,000, then Done with 50,000. With exactly 200,000 errors,
                // Done carries an empty list.
                var callbackQueueThread = new Thread(() =>
                {
                    try
                    {
                        while (!_analysisComplete)
                        {
                            if (commObject.State == CommunicationState.Opened &&
                                callbackQueue.TryPeek(out var nextPopItem))
                            {
                                var partialErrors = new List<ErrorInfo>();
                                for(int i = 0;i<nextPopItem.Errors.Count;i++)
                                {
                                    partialErrors.Add(nextPopItem.Errors[i]);
                                    bool lastErrors = i == nextPopItem.Errors.Count - 1;
                                    if (partialErrors.Count == 100000)
                                    {
                                        _callback.FileAnalyzed(partialErrors, nextPopItem.FilePath, nextPopItem.ProjectPath, (int)AnalysisStatus.InProgress);
                                        partialErrors.Clear();
                                        if(!lastErrors)
                                            Thread.Sleep(100);
                                    }
                                }
                                _callback.FileAnalyzed(partialErrors, nextPopItem.FilePath, nextPopItem.ProjectPath, (int)AnalysisStatus.Done);
                                // The dequeued item must be the one just sent. Anything else means
                                // another consumer took it, and the thread stops with an error.
                                if (!(callbackQueue.TryDequeue(out var popItem) &&
                                      ReferenceEquals(nextPopItem.Errors, popItem.Errors) &&
                                      nextPopItem.FilePath == popItem.FilePath &&
                                      nextPopItem.ProjectPath == popItem.ProjectPath
                                     ))
                                    throw new InvalidOperationException("Queue was modified outside.");
                            }

                            if (!callbackQueue.Any())
                            {
                                Thread.Sleep(100);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        EVBENORLogger.LogError(ex, "");
                        // Set so the drain-wait loops stop waiting for a queue that will no longer
                        // shrink.
                        Volatile.Write(ref queueProcessingHasFaulted, true);
                    }
                })
                {
                    Name = "Callback processing thread"
                };
                callbackQueueThread.Start();

                AnalysisRunState analysisResult = AnalysisRunState.Success;

                var licenseInfo = new LicenseInfo(Resources.comments_msg);
                licenseInfo.Reload(_settings);
                AnalyzerRunner.LicenseStatus = licenseInfo;
                // If the license check fails, the method returns early. The finally block still
                // sets _analysisComplete, so the drain thread and the host loop end.
                if (!LicenseUtils.CheckLicense(licenseInfo, false, out _, true))
                    return;

                progressReporter = new ProgressReporter(_analyzerOptions.DisplayProgress, webAnalyzer: true);

                progressReporter.ProjectOpened += (object sender, EventArgs args) =>
                {
                    if (commObject.State == CommunicationState.Opened)
                    {
                        _callback.SingleProjectParsed();
                    }
                };

                progressReporter.Starting += (object sender, AnalysisStartedEventArgs args) =>
                {
                    if (commObject.State == CommunicationState.Opened)
                    {
                        _callback.AnalysisStarting(args.SourceFileCount, args.AnalysisStage);
                    }
                };

                progressReporter.UnitExecuted += (object sender, AnalysisExecutedEventArgs args) =>
                {
                    // A non-null args.Errors list is extended in place with any pending solution
                    // errors, then queued. Null paths become empty strings.
                    List<ErrorInfo> errors = args.Errors ?? new List<ErrorInfo>();
                    errors.AddRange(AnalysisResults.RetrieveSolutionErrors());

                    callbackQueue.Enqueue((errors, args.FilePath ?? string.Empty, args.ProjectPath ?? string.Empty));
                };

                if (incrementalAnalysisMode)
                {
                    // The thread count is cut to 75% and rounded away from zero, with a minimum of
                    // 1: 8 gives 6, 2 gives 2 (from 1.5), 1 gives 1. It overwrites the shared
                    // settings, so a second incremental run in the same process starts from the
                    // reduced value: 6 then gives 5 (from 4.5).
                    int tc = (int)Math.Round(_settings.ThreadCount * 0.75, MidpointRounding.AwayFromZero);
                    if (tc == 0)
                        tc = 1;
                    _settings.ThreadCount = tc;

                    if (_analyzerOptions.IncrementalAnalysisTimeout != Timeout.InfiniteTimeSpan)
                    {
                        // A one-shot timer, since its period is infinite. When it fires, it
                        // cancels the same token that Stop uses and logs how far the run got. It
                        // is disposed in finally.
                        timeOutTimer = new System.Threading.Timer(state =>
                        {
                            if (_analyzerTokenSource != null && !_analyzerTokenSource.IsCancellationRequested)
                            {
                                _analyzerTokenSource.Cancel();
                                var reporter = progressReporter;
                                if (reporter != null)
                                {
                                    EVBENORLogger.LogError(string.Format(Resources.IncrementalAnalysisWasAbortedByTimeout,
                                                                     reporter.CompleteTasks, reporter.TotalTasks));
                                }
                            }
                        }, null, _analyzerOptions.IncrementalAnalysisTimeout, Timeout.InfiniteTimeSpan);
                    }
                }

                using (SolutionParser solutionParser = new SolutionParser(_settings, _analyzerOptions,
                           _analyzerTokenSource.Token, progressReporter, licenseInfo, MSBuildUtils.CreateProjectCollection()))
                {
                    // The map from StartAnalysis is passed to the parser along with the target
                    // path.
                    solutionParser.ParseSolution(_targetPath, out IReadOnlyCollection<IProjectBox> projects, out _, projectToFilesMap);

                    List<CppProjectBox> cppProjects = projects.OfType<CppProjectBox>().ToList();
                    // The first stage is Intermodular only when the setting is on and at least one
                    // C++ project was parsed.
                    AnalysisStage startAnalysisStage = _settings.IntermodularAnalysisCpp && cppProjects.Any()
                        ? AnalysisStage.Intermodular : AnalysisStage.Analysis;

                    if (!_analyzerTokenSource.Token.IsCancellationRequested)
                    {
                        progressReporter.OnAnalysisStarted(projects, startAnalysisStage);
                    }

                    // Waits until the client has received every queued result of the previous
                    // stage, then recomputes the totals and announces the new stage. It stops
                    // waiting if the channel closes or the drain thread faults.
                    progressReporter.StageChanged += (sender, args) =>
                    {
                        while (commObject.State == CommunicationState.Opened && !Volatile.Read(ref queueProcessingHasFaulted)
                                                                                   && callbackQueue.Any())
                        {
                            Thread.Sleep(100);
                        }
                        progressReporter.SetTotalTasksCount(projects, args.AnalysisStage);

                        if (commObject.State == CommunicationState.Opened)
                            _callback.AnalysisStageChanged(progressReporter.TotalTasks, args.AnalysisStage);
                    };

                    // C++ projects are analyzed before .NET projects. Both use the same
                    // cancellation token and activity token, so a stop or a timeout affects both.
                    if (cppProjects.Any())
                    {
                        using (CppAnalyzer cppAnalyzer = new CppAnalyzer(_settings, solutionParser.AnalyzerOptions,
                                   _analyzerTokenSource.Token, licenseInfo, progressReporter, obfuscateResults, dependencyCaheFiltersMode: false, _activityStateToken))
                        {
                            cppAnalyzer.AnalyzeProjects(cppProjects, analysisResult);
                        }
                    }

                    List<DotNetProjectBox> csProjects = projects.OfType<DotNetProjectBox>().ToList();
                    if (csProjects.Any())
                    {
                        using (DotNetAnalyzer dotNetAnalyzer = new DotNetAnalyzer(_settings, solutionParser.AnalyzerOptions,
                                   _analyzerTokenSource.Token, licenseInfo, progressReporter, obfuscateResults, _activityStateToken))
                        {
                            dotNetAnalyzer.AnalyzeProjects(csProjects, analysisResult);
                        }
                    }
                }

                // Waits for the queue to empty before any solution errors still pending are sent.
                // The queue stays non-empty until the drain thread dequeues the last item.
                while (commObject.State == CommunicationState.Opened && !Volatile.Read(ref queueProcessingHasFaulted)
                                                                           && callbackQueue.Any())
                {
                    Thread.Sleep(100);
                }

                var solutionErrors = AnalysisResults.RetrieveSolutionErrors();
                if (solutionErrors.Count() > 0 && commObject.State == CommunicationState.Opened)
                {
                    // Leftover solution errors are sent with empty file and project paths and
                    // InProgress status.
                    _callback.FileAnalyzed(solutionErrors, string.Empty, string.Empty, (int)AnalysisStatus.InProgress);
                }
            }
            catch (Exception ex)
            {
                EVBENORLogger.LogError(ex, "");
            }
            finally
            {
                // Runs on every path, including the early return and exceptions. It ends the drain
                // thread and lets RunAnalyzerService send AnalysisFinished.
                _analysisComplete = true;
                timeOutTimer?.Dispose();
            }
        }

        #endregion
    }
}
