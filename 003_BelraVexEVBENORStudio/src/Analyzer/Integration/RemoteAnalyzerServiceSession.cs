/*
 * Runs one analysis in a separate command-line analyzer process and exchanges data with it over a
 * WCF duplex named pipe. Execute starts the process with a fresh GUID pipe name and waits for the
 * named event "<pipe>_event" to be set. It then opens the channel and sends the file lists, and
 * polls until the process exits, forwarding cancellation as Stop and closing the channel once the
 * finish callback has set its flag. Callbacks from the process are re-raised as events. Volatile
 * flags are shared between that polling loop, the callbacks and the SourceFileCount getter, and
 * _proxyLocker keeps channel closing, activity-state calls and the finish flag from interleaving.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.ServiceModel;
using System.Threading;
using System.ServiceModel.Channels;
using System.Resources;
using BelraVex.ObmeRix.CommonTypes;

using BelraVex.ObmeRix.Analyzer.Integration;
using BelraVex.ObmeRix.CommonTypes.Helpers;

namespace BelraVex.ObmeRix.Analyzer.Integration
{
	internal class RemoteAnalyzerServiceSession : IAnalyzerServiceSession, IDisposable, IAnalyzerContractCallback
	{
		/// <summary>
		/// Stays -1 until OnAnalysisStageChanged stores a count reported by the analyzer process.
		/// </summary>
		private volatile int _sourceFileCount = -1;
		private volatile bool _finishSignalRecieved;
		private volatile bool _analysisStarted;
		private volatile SessionStatus _status = SessionStatus.InitialyCreated;

		/// <summary>
		/// Copied from Execute's arguments and forwarded unchanged in StartAnalysis.
		/// </summary>
		private bool _obfuscateResults,
			_incrementalAnalysisMode;

		private volatile Process _serviceInstance;
		private readonly object _proxyLocker = new object();
		private volatile bool _channelOpen;
		/// <summary>
		/// Null until the first SetServiceActivityState call, so that first call always passes the
		/// inequality check and IsServiceActive reads false until then.
		/// </summary>
		private bool? _serviceActivityState;

		public bool IsServiceActive
		{
			get
			{
				return _serviceActivityState == true;
			}
		}

		public bool AnalysisStarted { get { return _analysisStarted; } }

		public bool FinishSignalRecived { get { return _finishSignalRecieved; } }

		public SessionStatus Status { get { return _status; } }

		public int SourceFileCount
		{
			get
			{
				// Blocks the caller in 100 ms steps until the start callback, the finish signal or
				// the end of Execute, so it can wait indefinitely before Execute runs. It still
				// returns -1 if the session finished without any count being reported.
				while (!_analysisStarted && !_finishSignalRecieved && _status != SessionStatus.Finished)
				{
					Thread.Sleep(100);
				}

				return _sourceFileCount;
			}
		}

		private IAnalyzerContract _serviceProxy;

		public void Execute(IDictionary<string, IEnumerable<IIndividualFileItem>> projectFilesMap,
			string platform, string configuration, string solutionName, CancellationToken cancelToken, bool obfuscateResults, bool incrementalAnalysisMode)
		{
			try
			{
				// Only this method moves the status away from InitialyCreated, so a session object
				// runs at most once.
				if (_status != SessionStatus.InitialyCreated)
					throw new EVBENORStudioException("Session was already started.");

				_status = SessionStatus.Starting;

				// Returning here still runs the finally block, so the status becomes Finished
				// without any process having been started.
				if (cancelToken.IsCancellationRequested)
					return;

				_obfuscateResults = obfuscateResults;
				_incrementalAnalysisMode = incrementalAnalysisMode;

				// A unique name per session keeps concurrent sessions apart; it is also used to
				// build the event name and the endpoint address.
				var pipeName = Guid.NewGuid().ToString();

				_serviceInstance = PrepareAnalyzerProcess(pipeName, platform, configuration, solutionName);

				_serviceInstance.Start();

				// Asynchronous reading can only begin after Start; every line from either stream
				// goes to Analyzer_OutputDataReceived.
				_serviceInstance.BeginErrorReadLine();
				_serviceInstance.BeginOutputReadLine();

				var pipeCreated = false;
				// Opens or creates a manual-reset named event and waits in 1 s slices until it is
				// set or the child exits; it is reset before being released.
				using (var eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, pipeName + "_event"))
				{
					while (!pipeCreated && !_serviceInstance.HasExited)
						pipeCreated = eventWaitHandle.WaitOne(1000);
					eventWaitHandle.Reset();
				}

				// A child that exited before or right after signalling is reported as an
				// unexpectedly closed channel, and no proxy is created.
				if (_serviceInstance.HasExited)
				{
					OnErrorEncountered(Resources.AnalyzerChannelClosedUnexpectedly);
					return;
				}

				// Source file names are lower-cased before being sent, keyed by the caller's
				// project key.
				_serviceProxy = StartRemoteAnalysis(projectFilesMap.ToDictionary(kvp => kvp.Key,
					kvp => kvp.Value.Select(file => file.GetSourceFileName().ToLower())),
					pipeName);

				// StartRemoteAnalysis returns null when the channel could not be used, and in that
				// case the polling loop is skipped.
				if (pipeCreated && _serviceProxy != null)
				{
					_status = SessionStatus.Running;

					var stopCalled = false;
					// The loop ends only when the child process exits; cancellation and finishing
					// just send Stop or close the channel.
					while (!_serviceInstance.WaitForExit(100))
					{
						if (_channelOpen)
						{
							// Stop is sent at most once and never after the finish signal has
							// arrived.
							if (!stopCalled && !_finishSignalRecieved && cancelToken.IsCancellationRequested)
							{
								_serviceProxy.Stop();
								stopCalled = true;
							}
							else if (_finishSignalRecieved)
							{
								// Clearing _channelOpen inside the lock stops
								// SetServiceActivityState from calling a closing proxy, and it
								// keeps this branch from closing the channel twice.
								lock (_proxyLocker)
								{
									_channelOpen = false;
									IContextChannel contextChannel = (IContextChannel)_serviceProxy;
									contextChannel.Close();
								}
							}
						}
					}
				}

			}
			catch (EndpointNotFoundException)
			{
				// A missing endpoint is reported with the application name and is not rethrown.
				Utility.ErrorMessage(Resources.PipeEndpointNotFoundError, EnvironmentUtils.GetAppName());
			}
			catch (CommunicationException)
			{
				// The 1 s pause gives Channel_Faulted or the finish handling time to clear
				// _channelOpen; the exception is rethrown only if the channel still counts as
				// open.
				Thread.Sleep(1000);
				if (_channelOpen)
					throw;
			}
			finally
			{
				// Finished is set on every exit path, which releases callers waiting in
				// SourceFileCount.
				_status = SessionStatus.Finished;
			}
		}

		public void SetServiceActivityState(bool shouldbeActive)
		{
			// The state is recorded even when no channel is open, so a repeated value is never
			// sent twice.
			if (_serviceActivityState != shouldbeActive)
			{
				lock (_proxyLocker)
				{
					if (_channelOpen && _serviceProxy != null)
						_serviceProxy.SetActivityState(shouldbeActive);
				}

				_serviceActivityState = shouldbeActive;
			}
		}


		#region start microservice process

		/// <summary>
		/// Builds the process and its arguments but does not start it; Execute calls Start.
		/// </summary>
		private Process PrepareAnalyzerProcess(string pipeName, string platform, string configuration, string solutionName)
		{
			ProcessStartInfo processStartInfo = new ProcessStartInfo(Path.Combine(EnvironmentUtils.GetModuleDirectory(), "EVBENOR-Studio_Cmd.exe"));

			// The pipe name and the settings file path are always passed; the remaining arguments
			// are added only when present.
			processStartInfo.Arguments = "--pipe " + pipeName + string.Format(" --settings \"{0}\"", SettingsManager.Instance.FileName);

			if (!string.IsNullOrWhiteSpace(platform))
				processStartInfo.Arguments += string.Format(" --platform \"{0}\"", EscapeArgument(platform));
			if (!string.IsNullOrWhiteSpace(configuration))
				processStartInfo.Arguments += string.Format(" --configuration \"{0}\"", EscapeArgument(configuration));
			// When hosted in devenv, its directory is passed as DevEnvDir with the separator
			// doubled: "C:\IDE" becomes "C:\IDE\\", which parses as "C:\IDE\" because the pair
			// stands for one backslash before the closing quote.
			var executablePath = Process.GetCurrentProcess().MainModule.FileName;
			if (Path.GetFileNameWithoutExtension(executablePath)
					.Equals("devenv", StringComparison.InvariantCultureIgnoreCase))
			{
				processStartInfo.Arguments +=
					string.Format(" --msBuildProperties \"DevEnvDir={0}\"",
						Path.GetDirectoryName(executablePath) + Path.DirectorySeparatorChar +
						Path.DirectorySeparatorChar);
			}
			if (!string.IsNullOrWhiteSpace(solutionName))
			{
				// The target is passed only if the solution file exists on disk.
				if (File.Exists(solutionName))
					processStartInfo.Arguments += string.Format(" --target \"{0}\"", solutionName);
			}

			// Shell execution must be off for stream redirection; both streams are decoded as
			// UTF-8.
			processStartInfo.UseShellExecute = false;
			processStartInfo.CreateNoWindow = true;

			processStartInfo.StandardErrorEncoding = Encoding.UTF8;
			processStartInfo.StandardOutputEncoding = Encoding.UTF8;
			processStartInfo.RedirectStandardOutput = true;
			processStartInfo.RedirectStandardError = true;

			Process process = new Process();
			// Both output and error lines use the same handler, so ordinary output is raised as
			// ErrorEncountered too.
			process.OutputDataReceived += Analyzer_OutputDataReceived;
			process.ErrorDataReceived += Analyzer_OutputDataReceived;
			process.StartInfo = processStartInfo;

			return process;
		}

		/// <summary>
		/// Escapes a value placed inside quotes for Windows argument parsing. Backslashes before a
		/// quote are doubled and the quote escaped, so a"b becomes a\"b and a\"b becomes a\\\"b;
		/// trailing backslashes are doubled, so x\ becomes x\\ and does not escape the closing
		/// quote.
		/// </summary>
		private static string EscapeArgument(string value)
		{
			string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
			return Regex.Replace(escaped, @"(\\+)$", "$1$1");
		}

		/// <summary>
		///     Handles the OutputDataReceived and ErrorDataReceived events of the Analyzer process.
		///     Occures when there is data available to read.
		///     Used when an error occured.
		/// </summary>
		/// <param name="sender">Event sender. Actually can be null..</param>
		/// <param name="e">Event arguments contain the remote -data.</param>
		private void Analyzer_OutputDataReceived(object sender, DataReceivedEventArgs e)
		{
			// At end of stream the process reports a null Data, so a null message can also be
			// raised.
			OnErrorEncountered(e.Data);
		}
		#endregion

		#region analysis launch and data exchange

		/// <summary>
		/// The duplex factory is given this object as the callback instance, so the
		/// IAnalyzerContractCallback methods below receive the process's notifications.
		/// </summary>
		private IAnalyzerContract StartRemoteAnalysis(IDictionary<string, IEnumerable<string>> projectFilesMap, string channelName)
		{
			NetNamedPipeBinding pipe = new NetNamedPipeBinding();
			pipe.MaxReceivedMessageSize = AnalyzerPipeCredentials.MaxMessageSize;

			ChannelFactory<IAnalyzerContract> channel =
				new DuplexChannelFactory<IAnalyzerContract>(this, pipe, new EndpointAddress(AnalyzerPipeCredentials.PipeRoot + channelName + "/" + AnalyzerPipeCredentials.EndpointName));

			IAnalyzerContract analysis = channel.CreateChannel();
			IContextChannel contextChannel = (IContextChannel)analysis;
			// Spins in 10 ms steps only while the channel reports Opening; any other state
			// continues immediately.
			while (contextChannel.State == CommunicationState.Opening) //Waiting for EVBENOR-Studio_Cmd to open the chanel
			{
				Thread.Sleep(10);
			}

			// A closing, closed or faulted channel is reported by state name and yields null, so
			// Execute skips its polling loop.
			if (contextChannel.State == CommunicationState.Closing
				|| contextChannel.State == CommunicationState.Closed
				|| contextChannel.State == CommunicationState.Faulted)
			{
				OnErrorEncountered(string.Format(Resources.AnalyzerChannelState, Enum.GetName(typeof(CommunicationState), contextChannel.State)));
				return null;
			}


			// A 24-hour timeout keeps long calls on the channel from hitting the default operation
			// timeout.
			contextChannel.OperationTimeout = new TimeSpan(24, 0, 0);
			contextChannel.Faulted += Channel_Faulted;
			// _channelOpen is set only after StartAnalysis returns; if the call throws, Execute's
			// catch blocks handle it while the flag is still false.
			analysis.StartAnalysis(projectFilesMap, _obfuscateResults, _incrementalAnalysisMode);
			_channelOpen = true;
			return analysis;
		}

		/// <summary>
		/// Clearing the flag stops Execute from calling Stop or Close on the faulted proxy.
		/// </summary>
		private void Channel_Faulted(object sender, EventArgs e)
		{
			_channelOpen = false;
			OnErrorEncountered(Resources.AnalyzerChannelClosedUnexpectedly);
		}

		/// <summary>
		///     Remoting callback function called by EVBENOR-Studio_Cmd
		/// </summary>
		void IAnalyzerContractCallback.AnalysisFinished()
		{
			// The flag is set on a new thread so the callback returns at once instead of waiting
			// for _proxyLocker, and it never changes while Execute is closing the channel under
			// that lock.
			Thread thread = new Thread(() =>
			{
				lock (_proxyLocker) //Don't allow call abortion during Close().
				{
					_finishSignalRecieved = true;
				}
			});
			thread.Start();
		}

		/// <summary>
		///		Metadata: analysis started, number or source files is known.
		/// </summary>
		void IAnalyzerContractCallback.AnalysisStarting(int sourceFileCount, AnalysisStage analysisStage)
		{
			// Setting this flag unblocks callers waiting in SourceFileCount.
			_analysisStarted = true;
			OnAnalysisStageChanged(sourceFileCount, analysisStage);
		}

		/// <summary>
		///     Remoting callback function to indicate that the analysis phase of the analysis is started.
		/// </summary>
		void IAnalyzerContractCallback.AnalysisStageChanged(int sourceFileCount, AnalysisStage analysisStage)
		{
			OnAnalysisStageChanged(sourceFileCount, analysisStage);
		}

		/// <summary>
		///     Remoting callback function called by EVBENOR-Studio_Cmd.
		/// </summary>
		void IAnalyzerContractCallback.FileAnalyzed(IEnumerable<ErrorInfo> messages, string filePath, string projectPath,
			int analyzedFilesCount)
		{
			// projectPath is received but not passed on to subscribers.
			OnFileAnalyzed(messages, filePath, analyzedFilesCount);
		}

		void IAnalyzerContractCallback.SingleProjectParsed()
		{
			OnProjectOpened();
		}

		#endregion

		#region events

		/// <summary>
		/// Occurs when analysis analyzes a file.
		/// </summary>
		public event FileAnalyzedHandler FileAnalyzed;
		public event ProjectOpenedHandler ProjectOpened;

		/// <summary>
		/// Occurs when analysis encounters a problem.
		/// </summary>
		public event ErrorEncounteredHandler ErrorEncountered;

		public event AnalysisStageChangedHandler AnalysisStageChanged;

		private void OnFileAnalyzed(IEnumerable<ErrorInfo> messages, string filePath, int analyzedFilesCount)
		{
			// Copying the delegate to a local avoids a race with unsubscription between the null
			// check and the call.
			var handler = FileAnalyzed;

			if (handler != null)
				handler(this, new FileAnalyzedEventArgs(messages, filePath, analyzedFilesCount));
		}

		private void OnProjectOpened()
		{
			var handler = ProjectOpened;

			if (handler != null)
				handler(this, new EventArgs());
		}

		private void OnErrorEncountered(string errorMessage)
		{
			ErrorEncounteredHandler handler = ErrorEncountered;
			if (handler != null)
				handler(this, new ErrorEncounteredEventArgs(errorMessage));
		}

		private void OnAnalysisStageChanged(int sourceFileCount, AnalysisStage analysisStage)
		{
			// The count is always stored, but the event is raised only when incremental analysis
			// is off in the settings.
			_sourceFileCount = sourceFileCount;
			if (!SettingsManager.Instance.Settings.IncrementalAnalysis)
			{
				AnalysisStageChanged?.Invoke(this, new AnalysisStageChangedEventArgs(analysisStage, sourceFileCount));
			}
		}
		#endregion

		/// <summary>
		/// Exceptions are swallowed, including the one HasExited throws when Execute returned
		/// before Start, leaving no process associated.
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
			}
			catch (Exception)
			{
			}
		}
	}
}
