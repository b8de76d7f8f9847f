/*
 * Runs a compiler-monitoring session from the standalone UI and turns what it collects into an
 * analysis run. StartMonitoring launches CLMonitor.exe from the running executable's folder in
 * trace mode, sends its output to ServerOutputHandler, and starts a watcher thread that shows the
 * widget and checks whether the helper has exited. StopMonitoring starts an STA thread that
 * connects over a duplex WCF channel, asks the helper to stop, and waits for the callback or the
 * fault handler to set CurrentStatus back to NotRunning before RunAnalysis builds project items.
 * AnalyzeFromDump fills the same PreprocessingList and PrecompiledIncludeDirs from a saved dump
 * instead. CurrentStatus is the state these threads poll and set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;

namespace BelraVex.ObmeRix.Standalone
{
	public class CLMonitoringUIClient
	{
		/// <summary>
		/// Volatile because the WCF callback and the fault handler set it while loops on other
		/// threads poll it.
		/// </summary>
		public volatile MonitoringStatus CurrentStatus;
		/// <summary>
		/// Set in StartMonitoring and read by the watcher and stop threads; the stop thread's
		/// finally block kills it if it is still running.
		/// </summary>
		Process MonitoringServer;
		// The WPF windows are held in a class of their own, so that the client's fields name no WPF
		// type: Mono, which has no WPF, then loads the client (StandaloneTool creates one).
		sealed class WpfWindows { internal UI.MonitoringWidgetWPFDialog Widget; internal UI.ClMonitoringWPFDialog MainDialog; }
		WpfWindows _wpfWindowsCreated;
		/// <summary>
		/// Creates the holder on the first assignment; the getters read _wpfWindowsCreated with ?.
		/// and so return null before any window is assigned, without creating the holder.
		/// </summary>
		WpfWindows _wpfWindows => _wpfWindowsCreated ?? (_wpfWindowsCreated = new WpfWindows());
		UI.MonitoringWidgetWPFDialog widget
		{
			get => _wpfWindowsCreated?.Widget;
			set => _wpfWindows.Widget = value;
		}

		/// <summary>
		/// Null until callbacks or dump parsing fill it; set back to null on start, on a channel
		/// fault and after RunAnalysis hands the items off.
		/// </summary>
		private volatile List<PreprocessedFileInfo> PreprocessingList;

		/// <summary>
		/// When the callback fills this, it is rebuilt with OrdinalIgnoreCase keys; the dump path
		/// stores the dictionary exactly as parsing returned it.
		/// </summary>
		private volatile Dictionary<string, List<string>> PrecompiledIncludeDirs;

		private CLMonitoring.ICLMonitoringContract pipeProxy;

		public System.Drawing.Font font;

		public UI.ClMonitoringWPFDialog MainDialog
		{
			get => _wpfWindowsCreated?.MainDialog;
			set => _wpfWindows.MainDialog = value;
		}

		/// <summary>
		/// The font and pipeProxy are assigned only after ShowModalDialogForIDE returns.
		/// </summary>
		public void InitializeMonitoring(System.Drawing.Font font)
		{
			CurrentStatus = MonitoringStatus.NotRunning;

			MainDialog = new UI.ClMonitoringWPFDialog(this);
			StandaloneTool.instance.ShowModalDialogForIDE(MainDialog);

			this.font = font;

			pipeProxy = null;
		}

		/// <summary>
		/// Called on the process reader threads for both stdout and stderr. The data is split on
		/// '\n' and scanned from the last line backward, so the most recent line starting with the
		/// prefix is used. Contains checks the whole text, so if the prefix appears only inside a
		/// line, the label is set to an empty string.
		/// </summary>
		void ServerOutputHandler(object sender, DataReceivedEventArgs e)
		{
			try
			{
				if (!string.IsNullOrWhiteSpace(e.Data))
				{
					string[] lines = e.Data.Split('\n');
					string info = string.Empty;
					for (int i = lines.Length; i > 0; i--)
					{
						if (lines[i - 1].StartsWith("Compiler invocations detected: "))
						{
							info = lines[i - 1].Trim();
							break;
						}
					}
					if (e.Data.Contains("Compiler invocations detected: "))
					{
						if (widget != null)
							widget.SetInvocationsDetectedLabel(info);
					}
					else
					{
						// Any output without the invocation prefix is logged.
						Utility.LogMessageFromExtensionInBackground(string.Empty, e.Data, string.Empty);
					}
				}
			}
			catch (Exception exc)
			{
				// Exceptions are reported here so they never reach the reader thread.
				Utility.ProcessInternalError(exc);
			}
		}

		/// <summary>
		/// Does nothing while a session is active or if LogModificationCheck fails; that guard also
		/// meets RunAnalysis's NotRunning precondition. Parsing and analysis run inside one
		/// ProcessingStarted scope.
		/// </summary>
		public void AnalyzeFromDump(string suppressFilePath, string pvsConfigPath, string dumpPath)
		{
			if (CurrentStatus != MonitoringStatus.NotRunning ||
				!ProcessingEngine.Instance.LogModificationCheck(ProcessingEngine.LogModificationCheckType.OnFileProcessing))
				return;

			UI.DynamicErrorList.DynamicErrorListControl.Instance.ClearErrorList();
			ProcessingEngine.Instance.FinishProgressDialog();

			StandaloneTool.instance.SetSuppressFilePath(suppressFilePath);
			StandaloneTool.instance.SetEvbenorConfigPath(pvsConfigPath);

			try
			{
				using (new ProcessingStarted())
				{
					CLMonitoring.ClMonitoring.ParsePreprocessorInfo(CLMonitoring.ClMonitoring.ReadCompilationDump(dumpPath),
						(ex) =>
						{
							Utility.ProcessInternalError(ex);
						},
						out List<PreprocessedFileInfo> preprocessingList,
						out Dictionary<string, List<string>> precompiledIncludeDirs);

					PreprocessingList = preprocessingList;
					PrecompiledIncludeDirs = precompiledIncludeDirs;
					RunAnalysis();
				}
			}
			catch (Exception e)
			{
				// Data and operation errors while reading the dump are shown to the user as a
				// warning (Mono reports bad gzip data as IOException); anything else is reported
				// as an internal error.
				if (e is InvalidDataException || e is IOException || e is InvalidOperationException)
				{
					// The inner exception's message is shown when there is one, otherwise the
					// exception's own.
					Utility.WarningMessage(Resources.DumpReadingError + ": " + (e.InnerException ?? e).Message);
				}
				else
				{
					Utility.ProcessInternalError(e);
				}
			}
		}

		/// <summary>
		/// Returns false with no side effects if a session is active or the log check fails. Wrap
		/// mode is used only when wrapCompilers is set and suppressFilePath is empty. For example,
		/// wrapCompilers "gcc" gives trace --wrapCompilers "gcc", with " -k" appended when
		/// RemoveIntermediateFiles is off.
		/// </summary>
		public bool StartMonitoring(string suppressFilePath, string pvsConfigPath, string wrapCompilers)
		{
			if (CurrentStatus != MonitoringStatus.NotRunning)
				return false;

			if (!ProcessingEngine.Instance.LogModificationCheck(ProcessingEngine.LogModificationCheckType.OnFileProcessing))
				return false;

			// Cleared because MonitoringComplete appends to a non-null list, which would mix in
			// the previous session's files.
			PreprocessingList = null;

			UI.DynamicErrorList.DynamicErrorListControl.Instance.ClearErrorList();
			ProcessingEngine.Instance.FinishProgressDialog();

			string ServerPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + Path.DirectorySeparatorChar + "CLMonitor.exe";
			MonitoringServer = new Process();
			MonitoringServer.StartInfo.FileName = ServerPath;
			if (!string.IsNullOrEmpty(wrapCompilers) && string.IsNullOrEmpty(suppressFilePath))
				MonitoringServer.StartInfo.Arguments = "trace --wrapCompilers \"" + wrapCompilers.Replace("\"", string.Empty) + "\"" + (!SettingsManager.Instance.Settings.RemoveIntermediateFiles ? " -k" : string.Empty);
			else
				MonitoringServer.StartInfo.Arguments = "trace --attached" + (!SettingsManager.Instance.Settings.RemoveIntermediateFiles ? " -k" : string.Empty);
			MonitoringServer.StartInfo.CreateNoWindow = true;
			MonitoringServer.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			// Redirecting standard streams requires UseShellExecute to be false.
			MonitoringServer.StartInfo.UseShellExecute = false;
			MonitoringServer.StartInfo.RedirectStandardError = true;
			MonitoringServer.StartInfo.RedirectStandardOutput = true;
			MonitoringServer.ErrorDataReceived += ServerOutputHandler;
			MonitoringServer.OutputDataReceived += ServerOutputHandler;
			MonitoringServer.Start();
			// The asynchronous line reads can only begin after Start.
			MonitoringServer.BeginErrorReadLine();
			MonitoringServer.BeginOutputReadLine();

			// Set after the process starts; the watcher's loop runs only while this stays
			// Monitoring.
			CurrentStatus = MonitoringStatus.Monitoring;

			StandaloneTool.instance.SetSuppressFilePath(suppressFilePath);
			StandaloneTool.instance.SetEvbenorConfigPath(pvsConfigPath);

			StandaloneTool.ParentMDIForm.DisplayContiniousProgressAction(true, ResourcesIndependent.ProgressMonitoring);

			new Thread(this.WatchMonitoringProcess).Start();

			return true;
		}

		public void StopMonitoring()
		{
			// Win32 GetWindowPlacement requires length to hold the struct size before the call.
			NativeMethods.WINDOWPLACEMENT placement = default(NativeMethods.WINDOWPLACEMENT);
			placement.length = Marshal.SizeOf(placement);
			NativeMethods.GetWindowPlacement(ProcessingEngine.PluginInstance.GetParent().Handle, ref placement);
			if (placement.showCmd == NativeMethods.ShowWindowCommands.Minimized)
			{
				NativeMethods.ShowWindowAsync(ProcessingEngine.PluginInstance.GetParent().Handle, NativeMethods.SW_RESTORE);
			}

			ProcessingEngine.PluginInstance.BringEVBENORToolWindowToFront();
			// The stop thread is STA because it shows a WinForms question box and SaveFileDialog.
			if (CurrentStatus == MonitoringStatus.Monitoring)
			{
				Thread thread = new Thread(this.StopMonitoringAndRunAnalysis);
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();
			}
		}

		/// <summary>
		/// Shows the widget modally on its own STA thread inside a ProcessingStarted scope, which
		/// lasts until the widget closes. It then checks the helper every 5 s while Monitoring; if
		/// the helper has exited, it closes the widget and starts the stop sequence.
		/// </summary>
		private void WatchMonitoringProcess()
		{
			try
			{
				Thread thread = new Thread(() =>
				{
					using (new ProcessingStarted())
					{
						widget = new UI.MonitoringWidgetWPFDialog(this);
						widget.ShowDialog();
					}
				});
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();

				Thread.Sleep(5000);

				while (CurrentStatus == MonitoringStatus.Monitoring)
				{
					if (MonitoringServer.HasExited)
					{
						widget.CloseWidget();
						StopMonitoring();
					}
					Thread.Sleep(5000);
				}
			}
			catch (Exception exc)
			{
				Utility.ProcessInternalError(exc);
			}
		}

		/// <summary>
		/// Requires NotRunning and a non-empty list, and shows an information message when the list
		/// is null or empty. Each preprocessed file becomes a CLMonitoringProjectItem sharing the
		/// include-dir map, then the batch goes to ProcessFiles.
		/// </summary>
		private void RunAnalysis()
		{
			if (CurrentStatus != MonitoringStatus.NotRunning)
				return;

			if (PreprocessingList == null || !PreprocessingList.Any())
			{
				Utility.InformationMessage(ResourcesIndependent.NoFilesDurringMonitoring);
				return;
			}
			
			var ProjectItemList = new List<IProcessableItem>();

			foreach (PreprocessedFileInfo item in PreprocessingList)
			{
				// One item with an IncrediBuild environment cancels the whole run: a transient
				// error entry is added and no files are processed.
				if (Utils.HasIncrediBuildEnvironment(item.Environment))
				{
					var message = Resources.RunningCompilerFromIncrediBuild;

					UI.DynamicErrorList.DynamicErrorListControl.Instance.AppendErrorToErrorList(new CommonTypes.ErrorInfo
					{
						Message = message,
						AnalyzerType = EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.Transient
					});

					// Items wrapped before this one are dropped along with ProjectItemList.
					PreprocessingList.Clear();
					return;
				}

				var projItem = new CLMonitoringProjectItem(item, PrecompiledIncludeDirs, SettingsManager.Instance.Settings.RemoveIntermediateFiles);
				ProjectItemList.Add(projItem);
			}

			// Reset before processing so the next session or dump starts from an empty list.
			PreprocessingList = null;

			ProcessingEngine.Instance.ProcessFiles(ProjectItemList, true, false, false, false, true);
		}

		/// <summary>
		/// Waits in 100 ms steps for every ProcessingStarted scope to end, including the widget's,
		/// then holds its own scope for the stop and the analysis. If the helper has already
		/// exited, it logs this and resets the status. Otherwise it connects, sends StopMonitoring,
		/// and polls once a second until the status is NotRunning.
		/// </summary>
		private void StopMonitoringAndRunAnalysis()
		{
			try
			{
				while (ProcessingStarted.IsRunning)
				{
					Thread.Sleep(100);
				}
				using (new ProcessingStarted())
				{
					StandaloneTool.ParentMDIForm.DisplayContiniousProgressAction(false, "");

					if (MonitoringServer.HasExited)
					{
						Utility.LogMessageFromExtension(string.Empty, ResourcesIndependent.ServerNotRunning, string.Empty);
						CurrentStatus = MonitoringStatus.NotRunning;
						return;
					}

					// Waits 2 s before connecting to the helper's named pipe (TCP where the platform
					// has no duplex named pipes).
					Thread.Sleep(2000);

					var proxyCallback = new CLMonitoringContractCallback(this);
					var pipeFactory = new DuplexChannelFactory<CLMonitoring.ICLMonitoringContract>(
						proxyCallback, CLMonitoring.PipeCredentials.CreateBinding(),
						new EndpointAddress(CLMonitoring.PipeCredentials.Address));

					pipeProxy = pipeFactory.CreateChannel();

					var channel = (IContextChannel)pipeProxy;
					while (channel.State == CommunicationState.Opening)
					{
						Thread.Sleep(10);
					}

					// A channel that is faulted, closed or closing ends the session: the state's
					// name is logged and the status is reset.
					if (channel.State == CommunicationState.Faulted ||
						channel.State == CommunicationState.Closed ||
						channel.State == CommunicationState.Closing)
					{
						Utility.LogMessageFromExtension(string.Empty, 
							string.Format(ResourcesIndependent.ChannelClosedUnexpectedly, Enum.GetName(typeof(CommunicationState), channel.State)), string.Empty);
						CurrentStatus = MonitoringStatus.NotRunning;
						return;
					}

					// The 24-hour operation timeout applies to calls on this channel, including
					// StopMonitoring below.
					channel.OperationTimeout = new TimeSpan(24, 0, 0);
					// The fault handler resets the status, which also ends the wait loop below.
					channel.Faulted += ClMonitoringDialog_Faulted;

					string dumpFile = null;
					// A dump path is asked for only if the widget's save-dump box is checked and
					// the user answers Yes; a cancelled dialog or an exception leaves dumpFile
					// null.
					if (widget != null && widget.SaveDumpCheckBoxChecked && Utility.QuestionMessage(ResourcesIndependent.SaveDumpQuestion) == System.Windows.Forms.DialogResult.Yes)
					{
						try
						{
							string fileExt = ".gz";
							var saveFileDialog = new System.Windows.Forms.SaveFileDialog
							{
								DefaultExt = fileExt,
								Filter = "Dump File (*" + fileExt + @")|*" + fileExt,
								FileName = "CompilationDump",
								AddExtension = true
							};
							if (saveFileDialog.ShowDialog(StandaloneTool.instance.GetParent()) == System.Windows.Forms.DialogResult.OK)
							{
								dumpFile = saveFileDialog.FileName;
							}
						}
						catch (Exception e)
						{
							Utility.ErrorMessage(e.Message);
						}
					}

					pipeProxy.StopMonitoring(dumpFile);
					// Ends when the last MonitoringComplete callback or the fault handler sets
					// NotRunning.
					while (CurrentStatus != MonitoringStatus.NotRunning)
					{
						Thread.Sleep(1000);
					}

					// After a fault, PreprocessingList is null, so RunAnalysis shows the no-files
					// message.
					RunAnalysis();
				}
			}
			catch (Exception e)
			{
				Utility.ProcessInternalError(e);
			}
			finally
			{
				try
				{
					// Any exception here, such as the process exiting between the check and Kill,
					// is ignored.
					if (!MonitoringServer.HasExited)
					{
						MonitoringServer.Kill();
					}
				}
				catch (Exception) { }
			}
		}

		/// <summary>
		/// Acts only during a session: it logs the fault, discards collected files and closes a
		/// visible main dialog through its Dispatcher, because the event comes from a channel
		/// thread.
		/// </summary>
		private void ClMonitoringDialog_Faulted(object sender, EventArgs e)
		{
			try
			{
				if (CurrentStatus != MonitoringStatus.NotRunning)
				{
					Utility.LogMessageFromExtension(string.Empty, ResourcesIndependent.ConnectionFaulted, string.Empty);
					PreprocessingList = null;
					CurrentStatus = MonitoringStatus.NotRunning;
					
					if (this.MainDialog.IsVisible)
					{
						this.MainDialog.Dispatcher.BeginInvoke(new Action(() =>
						{
							this.MainDialog.Close();
						}));
					}
				}
			}
			catch (Exception exc)
			{
				Utility.ProcessInternalError(exc);
			}
		}

		/// <summary>
		/// Receives results in batches and appends each to the parent's list. The batch marked
		/// isLastCallBack also stores the include dirs and sets NotRunning, which releases the stop
		/// thread's wait.
		/// </summary>
		class CLMonitoringContractCallback : CLMonitoring.ICLMonitoringContractCallback
		{
			CLMonitoringUIClient Parent;

			public CLMonitoringContractCallback(CLMonitoringUIClient parent)
			{
				Parent = parent;
			}

			public void MonitoringComplete(List<PreprocessedFileInfo> preprocessingList, Dictionary<string, List<string>> precompiledHeaderIncludes, bool isLastCallBack)
			{
				try
				{
					// The first batch's list becomes the parent's list itself; later batches are
					// added to it.
					if (Parent.PreprocessingList == null)
						Parent.PreprocessingList = preprocessingList;
					else
						Parent.PreprocessingList.AddRange(preprocessingList);

					if (isLastCallBack)
					{
						Parent.PrecompiledIncludeDirs = new Dictionary<string, List<string>>(precompiledHeaderIncludes, StringComparer.OrdinalIgnoreCase);
						Parent.CurrentStatus = MonitoringStatus.NotRunning;
					}
				}
				catch (Exception e)
				{
					Utility.ProcessInternalError(e);
				}
			}
		}

	}
}
