/*
 * Runs an analysis in a separate analyzer process and turns the callbacks that process sends over
 * a WCF duplex named-pipe channel into events. Execute launches the process with a fresh GUID as
 * the channel name and waits on a named event until the service signals that it is up. It then
 * opens the proxy, starts the analysis, and polls the process every 100 ms, sending Stop on
 * cancellation or closing the channel once the finish callback arrives. Callbacks run on WCF
 * threads and update volatile fields that the polling loop and SourceFileCount read. _proxyLocker
 * keeps channel closing, activity-state calls and the finish flag from interleaving.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.IO;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation; 

namespace BelraVex.ObmeRix.Analyzer.Integration
{
    /// <summary>
    /// Implements both the caller-facing session contract and the service's callback contract. The
    /// same instance is passed to the duplex channel factory, so its callback methods run on WCF
    /// threads while Execute blocks the caller's thread.
    /// </summary>
    internal class RemoteAnalyzerServiceSession : IAnalyzerServiceSession, IAnalyzerContractCallback
    {
        #region Public props

        public bool IsServiceActive
        {
            get
            {
                // Reads false until SetServiceActivityState has been called at least once.
                return _serviceActivityState.GetValueOrDefault();
            }
        }

        public bool AnalysisStarted
        {
            get
            {
                return _analysisStarted;
            }
        }

        public bool FinishSignalRecived
        {
            get
            {
                return _finishSignalRecieved;
            }
        }

        public SessionStatus Status
        {
            get
            {
                return _status;
            }
        }

        public int SourceFileCount
        {
            get
            {
                // Blocks the caller, polling every 100 ms, until AnalysisStarting sets
                // _analysisStarted, the finish signal arrives, or Execute reaches Finished. If it
                // returns before any stage callback, the value is still -1.
                while (!_analysisStarted && !_finishSignalRecieved && _status != SessionStatus.Finished)
                    Thread.Sleep(100);

                return _sourceFileCount;
            }
        }

        #endregion

        /// <summary>
        /// Written by WCF callback threads and read by Execute's polling loop and by the properties
        /// above.
        /// </summary>
        private volatile bool _finishSignalRecieved;
        private volatile bool _analysisStarted;
        private volatile SessionStatus _status;
        /// <summary>
        /// Holds -1 until a stage callback reports a count; OnAnalysisStageChanged overwrites it on
        /// every stage callback.
        /// </summary>
        private volatile int _sourceFileCount = -1;

        private bool _obfuscateResults;
        private bool _incrementalAnalysisMode;
        private bool _intermodularAnalysisCpp;

        private volatile Process _serviceInstance;
        private volatile bool _channelOpen;
        /// <summary>
        /// Starts as null, and null never equals a bool, so the first SetServiceActivityState call
        /// always goes through.
        /// </summary>
        private bool? _serviceActivityState;
        private IAnalyzerContract _serviceProxy;
        private readonly object _proxyLocker = new object();

        #region IAnalyzerServiceSession implementation

        public void Execute(IDictionary<string, IEnumerable<IIndividualFileItem>> projectFilesMap, string platform,
                            string configuration, string solutionName, CancellationToken cancelToken,
                            bool obfuscateResults, bool incrementalAnalysisMode, bool intermodularAnalysisCpp,
                            bool analyzeModifiedFiles)
        {
            try
            {
                // A session runs once. When this throws, the finally block still sets the status
                // to Finished.
                if (_status != SessionStatus.Created)
                    throw new ObmeRixException("Session was already started.");

                _status = SessionStatus.Starting;

                // Cancellation here returns before any process is launched; the finally block
                // still marks the session Finished.
                if (cancelToken.IsCancellationRequested)
                    return;
                
                _obfuscateResults = obfuscateResults;
                _incrementalAnalysisMode = incrementalAnalysisMode;
                _intermodularAnalysisCpp = intermodularAnalysisCpp;

                // Prepare analyzer service process
                var channelName = Guid.NewGuid().ToString();
                _serviceInstance = PrepareAnalyzerProcess(channelName, platform, configuration, solutionName, 
                                                          _intermodularAnalysisCpp, analyzeModifiedFiles);
                _serviceInstance.Start();
                // Asynchronous reading can only begin after Start; each line read goes to
                // Analyzer_OutputDataReceived.
                _serviceInstance.BeginErrorReadLine();
                _serviceInstance.BeginOutputReadLine();

                var serviceInited = false;

                // Wait for the analyzer service to start its WCF service host
                using (var initEvent = new EventWaitHandle(false, EventResetMode.ManualReset,
                                                           channelName + "_event"))
                {
                    // Waits in one-second slices so that a process dying before it signals ends
                    // the loop instead of blocking forever.
                    while (!serviceInited && !_serviceInstance.HasExited)
                    {
                        serviceInited = initEvent.WaitOne(1000);
                    }

                    initEvent.Reset();
                }

                // This is checked even if the signal arrived, so a process that signalled and then
                // exited is reported and never connected to.
                if (_serviceInstance.HasExited)
                {
                    // Analyzer service crashed ???
                    OnErrorEncountered(Resources.AnalyzerChannelClosedUnexpectedly);
                    return;
                }

                // Start analysis on remote service
                _serviceProxy = StartRemoteAnalysis(projectFilesMap.ToDictionary(
                                                        kvp => kvp.Key,
                                                        kvp =>
                                                        kvp.Value.Select(
                                                            file =>
                                                            file.GetSourceFileName().ToLower())), channelName);

                // Wait for the analyzer service to finish or to crash
                if (serviceInited && _serviceProxy != null)
                {
                    _status = SessionStatus.Running;

                    var analysisStopped = false;

                    // The loop ends only when the service process exits, whether normally, after
                    // Stop, or by crashing.
                    while (!_serviceInstance.WaitForExit(100))
                    {
                        // Verify with service while its process alive
                        // and proxy connection is open
                        if (_channelOpen)
                        {
                            // analysisStopped makes Stop go out at most once, and never after the
                            // service has already reported that it finished.
                            if (!analysisStopped && !_finishSignalRecieved && cancelToken.IsCancellationRequested)
                            {
                                // User asked for stopping the analysis process
                                _serviceProxy.Stop();

                                analysisStopped = true;
                            }
                            else if (_finishSignalRecieved)
                            {
                                // The service has finished its work and sent us finish notification
                                // Now we can close our side of WCF connection
                                lock (_proxyLocker)
                                {
                                    _channelOpen = false;

                                    var channel = (IContextChannel) _serviceProxy;

                                    channel.Close();
                                }
                            }
                        }
                    }

                    // WCF callback is called asynchronously

                }
            }
            catch (EndpointNotFoundException)
            {
                // A missing endpoint is reported to the user with the application name, and it is
                // not rethrown.
                Utility.ErrorMessage(Resources.PipeEndpointNotFoundError, EnvironmentUtils.GetAppName());
            }
            catch (CommunicationException)
            {
                // The pause gives Channel_Faulted time to clear _channelOpen. The exception is
                // rethrown only if the channel is still marked open, meaning the failure was not
                // already reported by Faulted or followed an orderly close.
                Thread.Sleep(1000); // Some functionality of ICommunicationObject is performed asynchronously

                // Verify with service while its process alive
                // and proxy connection is open
                if (_channelOpen)
                    throw;
            }
            finally
            {
                // Runs on every path, including early returns and exceptions, which also releases
                // callers waiting in SourceFileCount.
                _status = SessionStatus.Finished;
            }
        }

        /// <summary>
        /// Repeated requests for the current state do nothing. A new state is sent to the service
        /// only while the channel is open, but it is recorded either way. For example, calling
        /// false first gives null != false, so the call proceeds.
        /// </summary>
        public void SetServiceActivityState(bool shouldbeActive)
        {
            if (_serviceActivityState == shouldbeActive)
                return;

            lock (_proxyLocker)
            {
                if(_channelOpen && _serviceProxy != null)
                    _serviceProxy.SetActivityState(shouldbeActive);
            }

            _serviceActivityState = shouldbeActive;
        }

        #endregion

        #region Service lifecycle managment

        /// <summary>
        /// Builds the command line option by option. For example, platform "x64" appends --platform
        /// "x64". The solution is passed as --target only when that file exists.
        /// </summary>
        private Process PrepareAnalyzerProcess(string pipeName, string platform, string configuration, 
                                               string solutionName, bool intermodularAnalysisCpp, bool analyzeModofiedFilesMode)
        {
            var procStartInfo = new ProcessStartInfo(Path.Combine(EnvironmentUtilsSpecific.GetModuleDirectory(), EnvironmentUtilsSpecific.EVBENORStudioCmdName))
                                    {
                                        Arguments = "--pipe " + pipeName + string.Format( " --settings \"{0}\"", SettingsManager.Instance.FileName ),
                                    };

            if(!string.IsNullOrWhiteSpace(platform))
                procStartInfo.Arguments += string.Format( " --platform \"{0}\"", platform );

            if (!string.IsNullOrWhiteSpace(configuration))
                procStartInfo.Arguments += string.Format(" --configuration \"{0}\"", configuration);

            if (intermodularAnalysisCpp)
                procStartInfo.Arguments += " --intermodular";

            if (!string.IsNullOrWhiteSpace(solutionName) && File.Exists(solutionName))
                procStartInfo.Arguments += string.Format(" --target \"{0}\"", solutionName);

            if (analyzeModofiedFilesMode)
                procStartInfo.Arguments += " --analyzeModifiedFiles";

            // When the host executable is named devenv, its directory followed by two separator
            // characters is passed as the DevEnvDir MSBuild property.
            var mainModulePath = Process.GetCurrentProcess().MainModule.FileName;

            if (Path.GetFileNameWithoutExtension(mainModulePath)
                .Equals("devenv", StringComparison.InvariantCultureIgnoreCase))
            {
                procStartInfo.Arguments += string.Format( " --msBuildProperties \"DevEnvDir={0}\"", 
                    Path.GetDirectoryName(mainModulePath) + Path.DirectorySeparatorChar + Path.DirectorySeparatorChar );
            }

            // Output redirection requires UseShellExecute to be false.
            procStartInfo.UseShellExecute = false;
            procStartInfo.CreateNoWindow = true;
            procStartInfo.StandardErrorEncoding = Encoding.UTF8;
            procStartInfo.StandardOutputEncoding = Encoding.UTF8;
            procStartInfo.RedirectStandardOutput = true;
            procStartInfo.RedirectStandardError = true;

            var analyzerService = new Process();
            // Both streams feed the same handler, so every line of standard output, not only error
            // output, is raised as ErrorEncountered.
            analyzerService.OutputDataReceived += Analyzer_OutputDataReceived;
            analyzerService.ErrorDataReceived += Analyzer_OutputDataReceived;
            analyzerService.StartInfo = procStartInfo;
            return analyzerService;
        }

        #endregion

        /// <summary>
        /// Data is null when a redirected stream closes, and it is passed on unchanged.
        /// </summary>
        private void Analyzer_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            OnErrorEncountered(e.Data);
        }

        #region WCF service connection

        /// <summary>
        /// The factory gets this instance as the callback object, which is what routes the
        /// service's calls into the IAnalyzerContractCallback members below.
        /// </summary>
        private IAnalyzerContract StartRemoteAnalysis(IDictionary<string, IEnumerable<string>> projectFilesMap, string channelName)
        {
            var binding = new NetNamedPipeBinding();
            binding.MaxReceivedMessageSize = 524288000;

            var factory = new DuplexChannelFactory<IAnalyzerContract>(this, binding,
                                                                      new EndpointAddress("net.pipe://localhost/" + channelName + "/EVBENORStudioAnalyzer"));
            var proxy = factory.CreateChannel();

            var channel = (IContextChannel) proxy;

            // Spins only while the channel is Opening; a channel still in Created state is opened
            // by its first call.
            while (channel.State == CommunicationState.Opening)
                Thread.Sleep(10);

            // An unusable channel is reported with its state name, and null tells Execute not to
            // wait for results.
            if(channel.State == CommunicationState.Faulted || channel.State == CommunicationState.Closing ||
               channel.State == CommunicationState.Closed)
            {
                OnErrorEncountered(string.Format(Resources.AnalyzerChannelState, Enum.GetName(typeof(CommunicationState), channel.State)));
                return null;
            }

            // Allows a single call to run for up to 24 hours before WCF times it out.
            channel.OperationTimeout = new TimeSpan(24, 0, 0);
            channel.Faulted += Channel_Faulted;

            // _channelOpen becomes true only after StartAnalysis returns. If the call throws, the
            // flag stays false, and Execute's CommunicationException handler does not rethrow.
            proxy.StartAnalysis(projectFilesMap, _obfuscateResults, _incrementalAnalysisMode);

            _channelOpen = true;

            return proxy;
        }

        /// <summary>
        /// Clearing the flag makes Execute stop sending Stop or Close through the faulted proxy and
        /// decide not to rethrow communication errors.
        /// </summary>
        private void Channel_Faulted(object sender, EventArgs e)
        {
            _channelOpen = false;

            OnErrorEncountered(Resources.AnalyzerChannelClosedUnexpectedly);
        }

        #endregion

        #region WCF callback implementation

        /// <summary>
        /// Sets the finish flag on a new thread so the callback returns at once even while the lock
        /// is held. Execute's polling loop then sees the flag and closes the channel.
        /// </summary>
        void IAnalyzerContractCallback.AnalysisFinished()
        {
            // It's time to release client's WCF channel

            // Wakeup WCF channel from a separate thread
            // to release a WCF communication thread faster
            var channelCloseThread = new Thread(() =>
                                                    {
                                                        lock (_proxyLocker)
                                                        {
                                                            _finishSignalRecieved = true;
                                                        }
                                                    });

            channelCloseThread.Start();
        }

        void IAnalyzerContractCallback.AnalysisStarting(int sourceFileCount, AnalysisStage analysisStage)
        {
            // Setting this flag releases callers blocked in SourceFileCount.
            _analysisStarted = true;

            OnAnalysisStageChanged(sourceFileCount, analysisStage);
        }

        void IAnalyzerContractCallback.AnalysisStageChanged(Int32 sourceFileCount, AnalysisStage analysisStage)
        {
            OnAnalysisStageChanged(sourceFileCount, analysisStage);
        }

        void IAnalyzerContractCallback.FileAnalyzed(IEnumerable<ErrorInfo> messages, string filePath, string projectPath, int analyzedFilesCount)
        {
            OnFileAnalyzed(messages, filePath, analyzedFilesCount);
        }

        void IAnalyzerContractCallback.SingleProjectParsed()
        {
            OnProjectOpened();
        }

        #endregion

        #region Events

        #region FileAnalyzed

        public event FileAnalyzedHandler FileAnalyzed;

        private void OnFileAnalyzed(IEnumerable<ErrorInfo> messages, string filePath, int analyzedFilesCount)
        {
            var eh = FileAnalyzed;

            if (eh != null)
                eh(this, new FileAnalyzedEventArgs(messages, filePath, analyzedFilesCount));
        }

        #endregion

        #region ProjectOpened

        public event ProjectOpenedHandler ProjectOpened;

        private void OnProjectOpened()
        {
            var eh = ProjectOpened;

            if (eh != null)
                eh(this, EventArgs.Empty);
        }
        #endregion

        #region ErrorEncountered

        public event ErrorEncounteredHandler ErrorEncountered;

        private void OnErrorEncountered(string errorMessage)
        {
            var eh = ErrorEncountered;

            if (eh != null)
                eh(this, new ErrorEncounteredEventArgs(errorMessage));
        }
        #endregion

        #region AnalysisStageChanged

        public event AnalysisStageChangedHandler AnalysisStageChanged;

        private void OnAnalysisStageChanged(int sourceFileCount, AnalysisStage analysisStage)
        {
            // The count is stored for every stage, but the event is suppressed in incremental mode
            // without intermodular analysis, except for the Licensing stage. Example: incremental
            // true, intermodular false, stage not Licensing, so the inner test is true, its
            // negation is false, and no event is raised.
            _sourceFileCount = sourceFileCount;

            if (!(!_intermodularAnalysisCpp && _incrementalAnalysisMode && analysisStage != AnalysisStage.Licensing))
            {
                var eh = AnalysisStageChanged;

                if (eh != null)
                    eh(this, new AnalysisStageChangedEventArgs(analysisStage, sourceFileCount));
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Kills the service process if it is still running, then disposes it. Any exception, such
        /// as the process exiting between the check and Kill, is ignored.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_serviceInstance != null)
                {
                    if (!_serviceInstance.HasExited)
                        _serviceInstance.Kill();

                    _serviceInstance.Dispose();                    
                }
            } catch(Exception) {}
        }
    }

    #region Custom EventArgs
    /// <summary>
    /// Carries one message from the service's output, error stream or channel failure to
    /// ErrorEncountered subscribers; the message can be null.
    /// </summary>
    public class ErrorEncounteredEventArgs : EventArgs
    {
        private readonly string _errorMessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorEncounteredEventArgs"/> class.
        /// </summary>
        public ErrorEncounteredEventArgs(string message)
        {
            _errorMessage = message;
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>The error message.</value>
        public string ErrorMessage
        {
            get { return _errorMessage; }
        }
    }


    /// <summary>
    /// SourceFileCount defaults to 0 when the caller omits it.
    /// </summary>
    public class AnalysisStageChangedEventArgs : EventArgs
    {
        public AnalysisStage AnalysisStage { get; }
        public int SourceFileCount { get; }

        public AnalysisStageChangedEventArgs(AnalysisStage analysisStage, int sourceFileCount = 0)
        {
            SourceFileCount = sourceFileCount;
            AnalysisStage = analysisStage;
        }
    }

    /// <summary>
    /// Carries the diagnostics for one analyzed file together with the service's running count of
    /// analyzed files.
    /// </summary>
    public class FileAnalyzedEventArgs : EventArgs
    {
        private readonly IEnumerable<ErrorInfo> _messages;
        private readonly string _filePath;
        private readonly int _analyzedFilesCount;

        /// <summary>
        /// Gets the messages.
        /// </summary>
        /// <value>The messages.</value>
        public IEnumerable<ErrorInfo> Messages
        {
            get { return _messages; }
        }

        public string FilePath
        {
            get { return _filePath; }
        }
        public int AnalyzedFilesCount
        {
            get { return _analyzedFilesCount; }
        }

        public FileAnalyzedEventArgs(IEnumerable<ErrorInfo> messages, string filePath, int analyzedFilesCount)
        {
            _messages = messages;
            _filePath = filePath;
            _analyzedFilesCount = analyzedFilesCount;
        }
    }
    #endregion
}
