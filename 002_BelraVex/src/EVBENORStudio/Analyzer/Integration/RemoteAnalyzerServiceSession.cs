/*
 * Runs an analysis in a separate command-line analyzer process and relays that process's callbacks
 * as events. Execute starts the process, naming its pipe after a fresh GUID, and waits for the
 * child to signal a named event. It then opens a duplex named-pipe channel, calls StartAnalysis,
 * and polls every 100 ms until the process exits. While polling it sends Stop on cancellation, or
 * closes the channel once the finish callback arrives. Callbacks arrive on other threads and set
 * volatile fields that Execute and SourceFileCount poll, while _proxyLocker serialises proxy
 * calls, channel closing and the finish flag. Dispose kills the process if it is still running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.VisualStudio.VCProjectEngine;
using BelraVex.ObmeRix.CommonTypes;
using Process = System.Diagnostics.Process;

namespace BelraVex.ObmeRix.Analyzer.Integration
{
    class RemoteAnalyzerServiceSession : IAnalyzerServiceSession, IAnalyzerContractCallback
    {
        /// <summary>
        /// Stays -1 until a stage callback reports a count, so a run that ends before any callback
        /// yields -1.
        /// </summary>
        private volatile int _sourceFileCount = -1;

        private volatile bool _finishSignalRecieved = false;
        private volatile bool _analysisStarted = false;
        private volatile SessionStatus _status = SessionStatus.NotStarted;
        
        private bool _obfuscateResults;
        private bool _incrementalAnalysisMode;

        #region AnalyzerExecution
        private volatile Process _serviceInstance;
        private volatile bool _channelOpen;

        private readonly Object _proxyLocker = new Object();

        /// <summary>
        /// Null until the first SetServiceActivityState call, so that first call always differs and
        /// is always handled.
        /// </summary>
        private bool? _serviceActivityState;
        public bool IsServiceActive => _serviceActivityState == true;

        private IAnalyzerContract _serviceProxy = null;
        #endregion
        #region Accessors
        public bool AnalysisStarted => _analysisStarted;
        public bool FinishSignalRecived => _finishSignalRecieved;

        public SessionStatus Status => _status;
        public int SourceFileCount
        {
            get
            {
                // Blocks the caller in 100 ms sleeps until the service reports starting, the
                // finish signal arrives, or Execute has ended; it keeps waiting for as long as
                // none of these happens.
                while(!_analysisStarted && !_finishSignalRecieved && _status != SessionStatus.Finished)
                    Thread.Sleep(100);
                return _sourceFileCount;
            }
        }
        #endregion


        #region ExecutionRegion
        public void Execute(IDictionary<string, IEnumerable<IIndividualFileItem>> projectFilesMap,
            string platform, string configuration, string solutionName, System.Threading.CancellationToken cancelToken,
            bool obfuscateResults, bool incrementalAnalysisMode)
        {
            try
            {
                // Each session runs once: a repeated call throws, and the finally block still sets
                // the status to Finished.
                if(_status != SessionStatus.NotStarted)
                    throw new ObmeRixException("Session was already started.");

                _status = SessionStatus.Starting;

                // A cancellation seen here returns before any process is started; the finally
                // block marks the session Finished.
                if(cancelToken.IsCancellationRequested)
                    return;

                _obfuscateResults = obfuscateResults;
                _incrementalAnalysisMode = incrementalAnalysisMode;

                // A new GUID per session keeps the pipe name and the derived event name distinct
                // between concurrent sessions.
                string pipeName = Guid.NewGuid().ToString();

                _serviceInstance = PrepareAnalyzerProcess(pipeName, platform,
                                                          configuration, solutionName);

                _serviceInstance.Start();

                // Asynchronous reads can only begin after Start. Both streams feed
                // Analyzer_OutputDataReceived, which reports every line as an error.
                _serviceInstance.BeginErrorReadLine();
                _serviceInstance.BeginOutputReadLine();

                bool launchSucceeded = false;


                // The child signals the named event pipeName + "_event" when it is ready. Waiting
                // in 1-second slices lets an early exit of the child end the wait instead of
                // blocking forever.
                using(EventWaitHandle handle = new EventWaitHandle(false, EventResetMode.ManualReset,
                                                                            pipeName + "_event"))
                {
                    while(!launchSucceeded && !_serviceInstance.HasExited)
                        launchSucceeded = handle.WaitOne(1000);
                    handle.Reset();
                }
                // A child that has already exited has no pipe to connect to, so the error is
                // reported and no channel is opened.
                if(_serviceInstance.HasExited)
                {
                    OnErrorEncountered(Resources.AnalyzerChannelClosedUnexpectedly);
                    return;
                }

                // Only lower-cased source file names cross the pipe, grouped under the same
                // project keys.
                _serviceProxy = StartRemoteAnalysis(projectFilesMap.ToDictionary(kvp => kvp.Key,
                                                                                 kvp => kvp.Value.Select(
                                                                                    file =>
                                                                                    file.GetSourceFileName().ToLower())),
                                                    pipeName);

                // A null proxy means the channel could not be opened; in that case the polling
                // loop is skipped and the session just finishes.
                if(launchSucceeded && _serviceProxy != null)
                {
                    _status = SessionStatus.Running;
                    bool shutdownSignalSent = false;
                    

                    // Loops until the child exits. While _channelOpen is false the loop only
                    // waits. Stop is sent at most once, and only before the finish signal. After
                    // the finish signal the channel is closed under the lock, so
                    // SetServiceActivityState cannot call a closing proxy. Clearing _channelOpen
                    // makes later iterations idle until exit.
                    while(!_serviceInstance.WaitForExit(100))
                    {
                        if(!_channelOpen)
                            continue;

                        if(!shutdownSignalSent && !_finishSignalRecieved &&
                            cancelToken.IsCancellationRequested)
                        {
                            _serviceProxy.Stop();
                            shutdownSignalSent = true;
                        }
                        else if(_finishSignalRecieved)
                        {
                            lock(_proxyLocker)
                            {
                                _channelOpen = false;
                                (_serviceProxy as ICommunicationObject).Close();
                            }
                        }
                    }
                }
            }
            catch(EndpointNotFoundException)
            {
                // A missing endpoint is shown to the user with the application name and is not
                // rethrown.
                Utility.ErrorMessage(Resources.PipeEndpointNotFoundError, EnvironmentUtils.GetAppName());
            }
            catch(CommunicationException)
            {
                // The one-second pause gives Channel_Faulted time to clear _channelOpen. The
                // exception is rethrown only if the channel still counts as open, so a fault
                // already reported through ErrorEncountered is not raised twice.
                Thread.Sleep(1000);
                if(_channelOpen)
                    throw;
            }
            finally
            {
                // Finished is set on every exit path, which also releases callers waiting in
                // SourceFileCount.
                _status = SessionStatus.Finished;
            }
        }

        public void SetServiceActivityState(bool shouldbeActive)
        {
            // Only a change is acted on. The new state is recorded even when no channel is open,
            // so IsServiceActive follows the latest request.
            if(_serviceActivityState != shouldbeActive)
            {
                lock(_proxyLocker)
                {
                    if(_channelOpen && _serviceProxy != null)
                        _serviceProxy.SetActivityState(shouldbeActive);
                }
                _serviceActivityState = shouldbeActive;
            }
        }

        #region Start and attach to analyzer service

        Process PrepareAnalyzerProcess(
            string pipeName, 
            string platform,
            string configuration,
            string solutionName)
        {
            // The analyzer executable is looked up in the module directory.
            var psi = new ProcessStartInfo(Path.Combine(EnvironmentUtils.GetModuleDirectory(), CommonTypes.SpecificCompilation.EnvironmentUtilsSpecific.EVBENORStudioCmdName));

            psi.Arguments = String.Format("--pipe {0}", pipeName)
                + String.Format(" --settings \"{0}\"", EscapeArgument(SettingsManager.Instance.FileName));

            if (!String.IsNullOrWhiteSpace(platform))
                psi.Arguments += String.Format(" --platform \"{0}\"", EscapeArgument(platform));

            if (!String.IsNullOrWhiteSpace(configuration))
                psi.Arguments += String.Format(" --configuration \"{0}\"", EscapeArgument(configuration));

            // Inside devenv, its directory is passed as DevEnvDir with the separator written
            // twice. For "C:\VS\devenv.exe" this gives DevEnvDir=C:\VS\\ inside quotes, so the
            // trailing backslash does not escape the closing quote.
            var currentPath = Process.GetCurrentProcess().MainModule.FileName;

            if (Path.GetFileNameWithoutExtension(currentPath).Equals("devenv",
                StringComparison.InvariantCultureIgnoreCase))
                psi.Arguments += String.Format(" --msBuildProperties \"DevEnvDir={0}\"",
                    Path.GetDirectoryName(currentPath) + Path.DirectorySeparatorChar + Path.DirectorySeparatorChar);

            // The target is passed only when the solution path names an existing file.
            if (!String.IsNullOrWhiteSpace(solutionName) && File.Exists(solutionName))
                psi.Arguments += String.Format(" --target \"{0}\"", EscapeArgument(solutionName));

            // Shell execution must be off for the output streams to be redirected.
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.StandardErrorEncoding = Encoding.UTF8;
            psi.StandardOutputEncoding = Encoding.UTF8;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
           
            Process analyzerProcess = new Process();
            analyzerProcess.OutputDataReceived += Analyzer_OutputDataReceived;
            analyzerProcess.ErrorDataReceived += Analyzer_OutputDataReceived;
            analyzerProcess.StartInfo = psi;

            return analyzerProcess;
        }

        /// <summary>
        /// Prepares a value for placement inside double quotes under Windows command-line parsing;
        /// null is returned unchanged.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            if (value == null)
                return value;

            // Backslashes before a quote are doubled and the quote is escaped, so a\"b becomes
            // a\\\"b and parses back to a\"b. Trailing backslashes are doubled, so C:\dir\ becomes
            // C:\dir\\ and the closing quote stays a quote.
            value = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            return Regex.Replace(value, @"(\\+)$", @"$1$1");
        }
        #endregion

        void Analyzer_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // At the end of a stream e.Data is null, and that null is passed on as an error
            // message too.
            OnErrorEncountered(e.Data);
        }

        private IAnalyzerContract StartRemoteAnalysis(IDictionary<string, IEnumerable<string>> projectFilesMap,
                                                      string channelName)
        {
            // The session itself is the callback object, so the service's callbacks land on the
            // IAnalyzerContractCallback members below.
            var binding = new NetNamedPipeBinding{ MaxReceivedMessageSize = AnalyzerPipeCredentials.MaxMessageSize };
            DuplexChannelFactory<IAnalyzerContract> factory = new DuplexChannelFactory<IAnalyzerContract>(this, binding,
                                                                                                          new EndpointAddress(
                                                                                                              AnalyzerPipeCredentials.
                                                                                                                  PipeRoot +
                                                                                                              channelName +
                                                                                                              "/" +
                                                                                                              AnalyzerPipeCredentials.
                                                                                                                  EndpointName));
            IAnalyzerContract channel = factory.CreateChannel();
            var channelObj = channel as IContextChannel;

            // Spins in 10 ms steps while the channel is opening. A closing, closed or faulted
            // channel is reported and yields null.
            while(channelObj.State == CommunicationState.Opening)
                Thread.Sleep(10);

            if(channelObj.State == CommunicationState.Closing || channelObj.State == CommunicationState.Closed
                || channelObj.State == CommunicationState.Faulted)
            {
                OnErrorEncountered(String.Format(Resources.AnalyzerChannelState,
                                                 Enum.GetName(typeof(CommunicationState), channelObj.State)));
                return null;
            }

            // A 24-hour operation timeout gives calls over the channel up to a day to complete
            // before they time out.
            channelObj.OperationTimeout = new TimeSpan(24, 0, 0);
            // Faulted is subscribed before StartAnalysis so that a fault during that call is
            // reported.
            channelObj.Faulted += Channel_Faulted;
            channel.StartAnalysis(projectFilesMap, _obfuscateResults, _incrementalAnalysisMode);
            // The flag is set only after StartAnalysis returns; until then Execute's loop does not
            // touch the proxy.
            _channelOpen = true;
            return channel;
        }


        private void Channel_Faulted(object sender, EventArgs e)
        {
            // Clearing the flag makes Execute's loop idle and tells the CommunicationException
            // handler not to rethrow.
            _channelOpen = false;
            OnErrorEncountered(Resources.AnalyzerChannelClosedUnexpectedly);
        }
        #endregion

        void IAnalyzerContractCallback.AnalysisFinished()
        {
            // The flag is set from a new thread under _proxyLocker, so the callback returns at
            // once even while another thread holds the lock. Execute's loop then sees the flag and
            // closes the channel.
            new Thread(() =>
                       {
                           lock(_proxyLocker)
                           {
                               _finishSignalRecieved = true;
                           }
                       }).Start();
        }

        void IAnalyzerContractCallback.AnalysisStarting(int sourceFileCount, AnalysisStage analysisStage)
        {
            // Setting this flag releases callers waiting in SourceFileCount.
            _analysisStarted = true;
            OnAnalysisStageChanged(sourceFileCount, analysisStage);
        }

        void IAnalyzerContractCallback.AnalysisStageChanged(int sourceFileCount, AnalysisStage analysisStage)
        {
            OnAnalysisStageChanged(sourceFileCount, analysisStage);
        }

        void IAnalyzerContractCallback.FileAnalyzed(IEnumerable<ErrorInfo> messages, string filePath,
                                                    String projectPath, int analyzedFilesCount)
        {
            // projectPath is not passed on; subscribers get only the messages, the file path and
            // the running count.
            OnFileAnalyzed(messages, filePath, analyzedFilesCount);
        }

        void IAnalyzerContractCallback.SingleProjectParsed()
        {
            OnProjectOpened();
        }

        #region Events
        public event FileAnalyzedHandler FileAnalyzed;
        public event ProjectOpenedHandler ProjectOpened;
        public event ErrorEncounteredHandler ErrorEncountered;
        public event AnalysisStageChangedHandler AnalysisStageChanged;

        private void OnFileAnalyzed(IEnumerable<ErrorInfo> messages, string filePath, int analyzedFilesCount)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot cause a null call.
            var handler = FileAnalyzed;
            if(handler == null)
                return;

            handler(this, new FileAnalyzedEventArgs(messages, filePath, analyzedFilesCount));
        }

        private void OnProjectOpened()
        {
            var handler = ProjectOpened;

            if(handler == null)
                return;

            handler(this, new EventArgs());
        }

        private void OnErrorEncountered(string errorMessage)
        {
            var handler = ErrorEncountered;
            if(handler == null)
                return;

            handler(this, new ErrorEncounteredEventArgs(errorMessage));
        }

        private void OnAnalysisStageChanged(int sourceFileCount, AnalysisStage analysisStage)
        {
            // The count is stored on every stage callback, but the event is raised only while the
            // incremental-analysis setting is off.
            _sourceFileCount = sourceFileCount;
            if (!SettingsManager.Instance.Settings.IncrementalAnalysis)
            {
                var handler = AnalysisStageChanged;
                if (handler == null)
                    return;

                handler(this, new AnalysisStageChangedEventArgs(analysisStage, sourceFileCount));
            }
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            // Kills a child that is still running before disposing it. Any exception is swallowed,
            // such as one from a process that exits between the check and Kill.
            try
            {
                if(_serviceInstance != null)
                {
                    if(!_serviceInstance.HasExited)
                        _serviceInstance.Kill();
                    _serviceInstance.Dispose();
                }
            }
            catch(Exception)
            {
            }
        }
        #endregion
    }
}
