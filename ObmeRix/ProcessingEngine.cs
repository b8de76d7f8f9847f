/*
 * Runs code analysis from inside the IDE plugin and shows its results. ProcessFiles filters the
 * requested items and starts a task that prepares progress data. It then calls RunAnalyzerService,
 * which runs the analyzer service session on its own thread and moves the analyzer messages from a
 * concurrent queue into the error list. While it waits, it checks for stop, pause and IDE
 * shutdown. Progress shows on WinForms dialogs that run on their own threads and on the IDE main
 * window's WPF taskbar item. Messages are checked against suppress files through the shared
 * RetiredMessageBase, and per-project suppress paths are cached for one run and cleared by
 * ClearChaches. The engine also loads reports (including raw analyzer output parsed in chunks),
 * saves them, asks before discarding changes, and checks for a newer version by downloading an
 * update description.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Shell;
using Microsoft.Win32;
using BelraVex.ObmeRix.Analyzer.Integration;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;
using BelraVex.ObmeRix.Suppression;
using BelraVex.ObmeRix.UI;
using BelraVex.ObmeRix.UI.DynamicErrorList;
using EvbenorReportsLibrary.AnalyzerReport;
using Utils = BelraVex.ObmeRix.Utils;
using DialogResult = System.Windows.Forms.DialogResult;

namespace BelraVex.ObmeRix
{
	public sealed class ProcessingEngine
	{
		/// <summary>
		/// Must be assigned before analysis, report loading, suppress path checks or the TF path
		/// lookup run. Almost every method here calls it without a null check, including the static
		/// callbacks handed to RetiredMessageBase.
		/// </summary>
		public static IObmeRixPlugin PluginInstance = null; // interface to MSVS INTEGRATION
		/// <summary>
		/// Set on the first call to CheckMismatchVersion, so the version mismatch dialog is offered
		/// at most once per process.
		/// </summary>
		private static bool _IsShowMessageMismatchVersion = false;

		/// <summary>
		/// Selects which question LogModificationCheck asks. When the current log is not
		/// incremental, only OnFileProcessing, OnLoad and OnShutwown lead to a question. When it is
		/// incremental, only OnIncremental and MSBuild do.
		/// </summary>
		public enum LogModificationCheckType : int
		{
			OnFileProcessing=0,
			OnShutwown=1,
			OnIncremental=2,
			MSBuild=3,
			OnLoad = 4
		}

		/// <summary>
		/// Set by HandleSuppressedMessageError whenever the suppress base reports a failure, and
		/// reset to false at the start of each ProcessFiles run.
		/// </summary>
		public bool SuppressMessagesHaveErrors;
		// When set, suppressing a special message tells the user about the message budget.
		public bool DontShowMessageBudgetFlag;
		public bool InSelfTestingMode => Utility.IsProcessOpen("SelfTester");

		/// <summary>
		/// Clears the per-run caches: the per-project suppress path cache and the precompiled
		/// header map. It also replaces the queue of suppress files with errors. It runs at the
		/// start of ProcessFiles and again at the end of PerformPostAnalysisActions, so cached
		/// suppress paths never carry over from one run to the next.
		/// </summary>
		private void ClearChaches()
		{
			_projectNamesToSuppressPathsWithHasAnyPrimaryProjectSuppressFile.Clear();
			PrecompiledHeadersInCurrentRun.Clear();
			ResetSuppressFileErrors();
		}

		/// <summary>
		/// The path is computed once, on the first read of Value, and reused after that.
		/// CheckSettingsAndGetTfExePath reads it only while TFVC checkout is enabled.
		/// </summary>
		private static readonly Lazy<string> TfExePath = new Lazy<string>(GetTfExePath);

		/// <summary>
		/// Shared by every run. It receives two callbacks: one that tells whether a suppress file
		/// path belongs to the solution, and one that returns the TF path (or empty when checkout
		/// is off). The constructor subscribes to its error and retry events.
		/// </summary>
		public static readonly EVBENORMessageBase RetiredMessageBase = new SynchronousEVBENORMessageBase(SuppressFilePathIsPresentInSolution ,() => { return CheckSettingsAndGetTfExePath(); });
		public bool RunFromCommandLine;
		/// <summary>
		/// Maps a project name to a pair: its distinct, non-blank suppress paths, and whether any
		/// of them is a primary project suppress file. AppendNewMessages fills an entry on the
		/// first message it sees for that project. The stored sequence is a lazy LINQ query over
		/// the list fetched at that time.
		/// </summary>
		private Dictionary<string, Tuple<IEnumerable<string>, bool>> _projectNamesToSuppressPathsWithHasAnyPrimaryProjectSuppressFile = new Dictionary<string, Tuple<IEnumerable<string>, bool>>();
		/// <summary>
		/// PIDs of analyzer processes. Every access goes through ChangeCurrentProcessesList, which
		/// locks on this list.
		/// </summary>
		List<int> CurrentEVBENORProcesses = new List<int>();
		public Dictionary<string, Dictionary<string, string>> PrecompiledHeadersInCurrentRun = new Dictionary<string, Dictionary<string, string>>();
		/// <summary>
		/// Read by LogModificationCheck and PerformPostAnalysisActions. When true, the
		/// modified-report questions switch to the incremental branch, and the report is not marked
		/// modified after a run.
		/// </summary>
		public bool CurrentLogIsIncremental;
		private Thread DialogThreadObject;
		private Thread ProjectProgressThread;
		/// <summary>
		/// A new event is made for each dialog and handed to that dialog's constructor. The thread
		/// that created the dialog waits on it with no timeout, so that thread only returns after
		/// the dialog signals it.
		/// </summary>
		ManualResetEvent initEvent, initEvent_PrDlg;
		private ExecutionDlg _progressDialog;
		private ProjectsProgress _projectProgressDialog;
		// The WPF window is held in a class of its own, so that the engine's own fields name no WPF
		// type: Mono, which has no WPF, then loads the engine (the Standalone viewer runs it).
		private sealed class VsWindowHolder { internal Window Window; }
		private VsWindowHolder _vsWndHolder;
		/// <summary>
		/// Stays null until FinishProgressDialog first captures the IDE main window. Every
		/// Dispatcher.Invoke on it in this class depends on that call having happened.
		/// InitializeProgressAsync and the project progress thread make that call first.
		/// </summary>
		private Window _vsWnd
		{
			get => _vsWndHolder?.Window;
			set => (_vsWndHolder ?? (_vsWndHolder = new VsWindowHolder())).Window = value;
		}

		/// <summary>
		/// Volatile because the tool window code and the analysis threads read and write it from
		/// different threads. AppendNewMessages and PerformPostAnalysisActions use it to decide
		/// whether to flag new messages.
		/// </summary>
		private static volatile bool _EVBENORWindowIsVisible = false;
		/// <summary>
		/// Set to true when messages arrive while the window is hidden, at the same moment the
		/// plugin is asked to update the pane title and icon.
		/// </summary>
		public static volatile bool HasNewMessages = false;
		public static bool SafeToControlShutdown = false;
		/// <summary>
		/// Set by NeedUpdate. Once it is set, automatic checks (those not started from the menu)
		/// return false without contacting the update site.
		/// </summary>
		bool AlreadyUpdateChecked = false;


		public static bool EVBENORWindowIsVisible {
			get { return _EVBENORWindowIsVisible; }
			set { _EVBENORWindowIsVisible = value; }
		}

		/// <summary>
		/// Reads the setting on every call, so turning PerformTFVCCheckout on or off takes effect
		/// at once. The path itself comes from the lazy cache.
		/// </summary>
		private static string CheckSettingsAndGetTfExePath() =>
			SettingsManager.Instance.Settings.PerformTFVCCheckout ? TfExePath.Value : string.Empty;

		/// <summary>
		/// Builds the TF.exe path from the IDE version string. For example, "14.0" takes InstallDir
		/// from the registry key for 14.0 and appends TF.exe. "16.0" takes the directory of the
		/// version-16 IDE executable, then appends the Team Explorer extension folder and TF.exe.
		/// An unparsable version, a missing registry value or an empty directory gives an empty
		/// string.
		/// </summary>
		private static string GetTfExePath()
		{
			var result = string.Empty;
			var version = PluginInstance.GetIDEVersion();
			var numVersion = 0.0;

			// An unparsable version yields an empty path. Before version 15 the install directory
			// comes from the registry, and from 15 on from the location of that version's IDE
			// executable.
			if (!Double.TryParse(version, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out numVersion))
			{
				result = string.Empty;
			}
			else if (numVersion < 15)
			{
				// Registry.GetValue returns null when the key is missing, and the as-cast gives
				// null for a value that is not a string. The IsNullOrEmpty check below treats both
				// the same as an empty path.
				result = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\VisualStudio\" + version, "InstallDir", string.Empty) as string;
			}
			else
			{
				// The cast drops the fraction, so "17.0" looks up the IDE executable for version
				// 17.
				result = Path.GetDirectoryName(VSSearchUtils.GetVisualStudioExePath((uint)numVersion));
			}

			if (!string.IsNullOrEmpty(result))
			{
				if (numVersion > 14)
				{
					result = Path.Combine(result, @"CommonExtensions\Microsoft\TeamFoundation\Team Explorer");
				}
				result = Path.Combine(result, "TF.exe");
			}

			return result;
		}

		/// <summary>
		/// Volatile because the retry callback can run on a thread other than the UI. Once set, no
		/// further retry prompts appear until ResetIgnoreRiteredBaseErrorsFlag clears it.
		/// </summary>
		volatile bool _ignoreRetiredBaseErrors;

		/// <summary>
		/// Private, and reached once through the static Instance initializer. A second construction
		/// throws. Because RetiredMessageBase and the other event sources are static, these
		/// subscriptions are made once per process.
		/// </summary>
		ProcessingEngine()
		{
			if (Instance != null)
			{
				throw new ObmeRixException(Resources.ProcessingEngineStartFailure);
			}
			// Assigned here, before the field initializer finishes. That initializer then stores
			// the same object again.
			Instance = this;

			RetiredMessageBase.SuppressMessageError += HandleSuppressedMessageError;
			RetiredMessageBase.SuppressMessageErrorCallback += HandleRetiredBaseRetryRequest;

			// Errors from project evaluation do not stop the run. They are written to the output
			// in the background with the target path and the message.
			ProjectEvaluationCache.ErrorOnProjectEvaluation += (sender, e) =>
				Utility.LogMessageFromExtensionInBackground(string.Empty, String.Format(Resources.ProjectEvaluationError, e.TargetPath, e.ErrorMessage), string.Empty);

			WebUtils.NotificationMessageGenerated += (s, e) => Utility.InformationMessage(e.NotificationMessage, IntPtr.Zero);
		}

		/// <summary>
		/// Compares the given path against each solution suppress location, using invariant culture
		/// and ignoring case. An empty list of locations gives false. suppressFilePath must not be
		/// null, because Equals is called on it.
		/// </summary>
		private static bool SuppressFilePathIsPresentInSolution(string suppressFilePath)
		{
			var solutionSuppressPaths = PluginInstance.GetSuppressPaths();
			foreach (var suppressPath in solutionSuppressPaths)
			{
				if (suppressFilePath.Equals(suppressPath.SuppressFileLocation, StringComparison.InvariantCultureIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Marks the run as having suppress errors and queues the file for
		/// DequeueSuppressFilesWithErrors. Expected access, IO, version, constraint, XML and JSON
		/// failures are logged as plain messages. Any other exception type goes to the internal
		/// error handler.
		/// </summary>
		void HandleSuppressedMessageError(object sender, SuppressMessageErrorEventArgs e)
		{
			SuppressMessagesHaveErrors = true;

			//NOTE: It's important to not enqueue empty or null 
			if (!string.IsNullOrWhiteSpace(e.SuppressFile))
			{
				_suppressFilesWithErrors.Enqueue(e.SuppressFile);
			}
			// The message gets the formatted file name as a prefix only when the event names a
			// file.
			if (
				e.SuppressMessageError is UnauthorizedAccessException ||
				e.SuppressMessageError is IOException ||
				e.SuppressMessageError is MismatchVersionException ||
				e.SuppressMessageError is ConstraintException ||
				e.SuppressMessageError is System.Xml.XmlException ||
				e.SuppressMessageError is Newtonsoft.Json.JsonSerializationException ||
				e.SuppressMessageError is Newtonsoft.Json.JsonReaderException)
			{
				Utility.LogMessageFromExtensionInBackground(
					string.Empty,
					string.IsNullOrWhiteSpace(e.SuppressFile) ?
						e.SuppressMessageError.Message :
						string.Format(Resources.SuppressFileError, e.SuppressFile) + e.SuppressMessageError.Message,
					string.Empty
				);
			}
			else
			{
				Utility.ProcessInternalError(e.SuppressMessageError);
			}
		}

		public void ResetIgnoreRiteredBaseErrorsFlag()
		{
			_ignoreRetiredBaseErrors = false;
		}

		/// <summary>
		/// Returns true only when the user picks Retry. It returns false without asking when the
		/// file is blank, when an analysis (plain or incremental) is running, or after the user has
		/// chosen Ignore once. Choosing Ignore sets the flag that silences later prompts, and any
		/// other answer also gives false.
		/// </summary>
		bool HandleRetiredBaseRetryRequest(object sender, SuppressMessageErrorEventArgs e)
		{
			if(string.IsNullOrWhiteSpace(e.SuppressFile) || ProcessingStarted.IsRunning || ProcessingStarted.IsRunningAndIncremental )
			{
				return false;
			}

			if(_ignoreRetiredBaseErrors)
			{
				return false;
			}

			var dr = Utility.QuestionMessageRetry(
				string.Format(Resources.RetryOnFileMessage,
					e.SuppressFile,
					e.SuppressMessageError.Message),
				EnvironmentUtils.GetAppName()
			);

			if(dr == DialogResult.Ignore)
			{
				_ignoreRetiredBaseErrors = true;
			}
			else if(dr == DialogResult.Retry)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Volatile so that other threads see the new queue once ResetSuppressFileErrors swaps it
		/// in.
		/// </summary>
		volatile ConcurrentQueue<string> _suppressFilesWithErrors = new ConcurrentQueue<string>();
		/// <summary>
		/// Empties the queue into a list and returns it; with no errors the list is empty. A file
		/// reported twice appears twice, since nothing removes duplicates.
		/// </summary>
		public IEnumerable<string> DequeueSuppressFilesWithErrors()
		{
			var suppressFilesWithErrors = new List<string>();

			while (_suppressFilesWithErrors.Count > 0)
			{
				string file;

				if (_suppressFilesWithErrors.TryDequeue(out file))
				{
					suppressFilesWithErrors.Add(file);
				}
			}

			return suppressFilesWithErrors;
		}

		/// <summary>
		/// Swaps in a new empty queue instead of clearing the old one.
		/// </summary>
		void ResetSuppressFileErrors()
		{
			_suppressFilesWithErrors = new ConcurrentQueue<string>();
		}


		/// <summary>
		/// Set by StopAnalysis and by the cancel path of the project progress dialog. The main
		/// loop, the FileAnalyzed handler and the ProjectOpened handler all read it. ProcessFiles
		/// resets it at the start of a run and again before the post-analysis actions.
		/// </summary>
		volatile bool WantToStopAnalysisRun;
		public void StopAnalysis()
		{
			WantToStopAnalysisRun = true;
		}
		/// <summary>
		/// Runs the progress dialog's message loop on its own thread, so the dialog keeps
		/// responding while analysis threads block. An incremental run starts it minimized. The
		/// taskbar shows indeterminate progress until a count is known. The caller is held until
		/// the dialog signals initEvent, so later BeginInvoke calls have a window handle to post
		/// to.
		/// </summary>
		void CreateThreadAndProgressDialog(bool isIncremental, string solutionName)
		{
			initEvent = new ManualResetEvent(false);
			DialogThreadObject = new Thread(() =>
			{
				_progressDialog = new ExecutionDlg(initEvent, solutionName);
				if (isIncremental)
				{
					_progressDialog.WindowState = System.Windows.Forms.FormWindowState.Minimized;
				}
				System.Windows.Forms.Application.Run(_progressDialog);
				return;
			});
			DialogThreadObject.Name = "EVBENOR-Studio Progress Dialog";
			DialogThreadObject.Start();

			_vsWnd.Dispatcher.Invoke(() =>
			{
				_vsWnd.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
			});

			initEvent.WaitOne();	//wait for handle to be created
		}

		internal void FinishProgressDialog()
		{
			FinishProgressDialog(false);
		}
		/// <summary>
		/// At any stage other than Analysis, the shared counter goes back to 0 first, so the
		/// intermodular stage counts its files from zero. The value posted to the dialog is read
		/// after that reset.
		/// </summary>
		void SetProgressBarValueAndMaximumAndUpdateFilesCountAndTimesLabels(bool analyzeModifiedFiles, AnalysisStage analysisStage, ref int filesProcessed, int sourceFileCount)
		{
			if (_progressDialog != null && !_progressDialog.IsDisposed && _progressDialog.Visible)
			{
				if (analysisStage != AnalysisStage.Analysis)
				{
					Interlocked.Exchange(ref filesProcessed, 0);
				}
				_progressDialog.BeginInvoke(
					new Action<bool, int, int>(_progressDialog.SetProgressBarValueAndMaximumAndUpdateFilesCountAndTimesLabels),
					new object[] {analyzeModifiedFiles, filesProcessed, sourceFileCount});
			}
		}

		/// <summary>
		/// Polls every 10 ms until the dialog is visible, then posts the stage label change. The
		/// call therefore does not return before the dialog is shown.
		/// </summary>
		void ProgressBarChangeStageLabelStyle(AnalysisStage analysisStage, bool intermodularModeEnabled, bool hasEVBENOR_VERSIONInSoltuionEvbenorConfig)
		{
			if( _progressDialog == null )
				return;
			
			while( !_progressDialog.Visible )
			{
				Thread.Sleep(10); 
			}

			if( !_progressDialog.IsDisposed )
			{
				_progressDialog.BeginInvoke(
					new Action<AnalysisStage, bool, bool>(_progressDialog.ProgressBarChangeStageLabelStyle),
					new object[] { analysisStage , intermodularModeEnabled, hasEVBENOR_VERSIONInSoltuionEvbenorConfig });
			}
		}

		/// <summary>
		/// Posts the close request if the dialog is open, and hides the Stop button on the error
		/// list. On its first call it also takes the IDE main window as a WPF Window through
		/// HwndSource and gives it a TaskbarItemInfo; every other taskbar update in this class
		/// needs that first call. Finally it clears the taskbar progress.
		/// </summary>
		void FinishProgressDialog(bool isShutDown)
		{
			if (_progressDialog != null && !_progressDialog.IsDisposed && _progressDialog.Visible)
				_progressDialog.BeginInvoke(new Action<bool>(this._progressDialog.CloseDialog), new object[] { isShutDown });

			// DynamicErrorListControl.Instance must already exist, because Invoke is called on it
			// without a check.
			DynamicErrorListControl.Instance.Invoke(new Action(() => DynamicErrorListControl.Instance.toolStopAnalysis.Visible = false));

			if (_vsWnd == null)
			{
				var hWnd = ObmeRix.DTE.MainWindow.HWnd;
				var wavePtr = HwndSource.FromHwnd(hWnd);
				_vsWnd = (Window)(wavePtr.RootVisual);
				_vsWnd.Dispatcher.Invoke(() =>
				{
					_vsWnd.TaskbarItemInfo = new TaskbarItemInfo();
				});
			}

			_vsWnd.Dispatcher.Invoke(() => _vsWnd.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None);
		}
		/// <summary>
		/// A count of 0 switches the dialog to its countless mode and the taskbar to indeterminate.
		/// Any positive count sets a determinate bar and the normal taskbar state.
		/// InitializeProgressAsync passes 0 whenever only modified files are analyzed.
		/// </summary>
		void SetProgressDialogInitialCount(int count, long ElapsTime, long EstTime)
		{
			var param = new object[] { count, ElapsTime, EstTime };
			if (_progressDialog != null && !_progressDialog.IsDisposed && _progressDialog.Visible)
			{
				if (count == 0)
					_progressDialog.BeginInvoke(new InvokeDelegateTripleParam(this._progressDialog.SetInitialCountless), param);
				else
					_progressDialog.BeginInvoke(new InvokeDelegateTripleParam(this._progressDialog.SetInitialCount), param);
				_vsWnd.Dispatcher.Invoke(() => _vsWnd.TaskbarItemInfo.ProgressState = count > 0 ? TaskbarItemProgressState.Normal : TaskbarItemProgressState.Indeterminate);
			}
		}
		void SetPauseButtonVisibility(bool value, bool showProgressDialog)
		{
			if (showProgressDialog && _progressDialog != null && !_progressDialog.IsDisposed && _progressDialog.Visible)
				_progressDialog.PauseIsVissible = value;
		}
		bool ProgressDialogWantToClose(bool ShowProgressDialog)
		{
			if (ShowProgressDialog && _progressDialog != null && _progressDialog.WantStop != 0)
				return true;
			return false;
		}
		/// <summary>
		/// True when the progress dialog asks for a pause, or when the tray control does. The tray
		/// check applies even when no progress dialog is shown.
		/// </summary>
		bool WantToPause(bool showProgressDialog)
		{
			if ((showProgressDialog && _progressDialog != null && _progressDialog.WantPause > 0) ||
				DynamicErrorListControl.Instance != null && DynamicErrorListControl.Instance.tray_EVBENOR.WantPause == true)
				return true;
			return false;
		}
		void UpdateTimeEstimates(long ElapsTime, long EstTime)
		{
			var param = new object[] { ElapsTime, EstTime };
			if (_progressDialog != null && !_progressDialog.IsDisposed && _progressDialog.Visible)
				_progressDialog.BeginInvoke(new InvokeDelegateDoubleParam(this._progressDialog.UpdateTimeEstimates), param);
		}
		/// <summary>
		/// The step is posted asynchronously, while the taskbar fraction is read from the bar's
		/// current Value and Maximum. The taskbar can therefore trail the dialog by one step.
		/// </summary>
		void PerformProgressDialogStep(int step)
		{
			var param = new object[] { step };
			if (_progressDialog != null && !_progressDialog.IsDisposed && _progressDialog.Visible)
				_progressDialog.BeginInvoke(new InvokeDelegateParam(this._progressDialog.PerformStep), param);

			_vsWnd.Dispatcher.Invoke(() =>
				_vsWnd.TaskbarItemInfo.ProgressValue = (double)_progressDialog.progressBar.Value / (double)_progressDialog.progressBar.Maximum);
		}
		/// <summary>
		/// Sets the project count on the project progress dialog and puts the taskbar into the
		/// normal state.
		/// </summary>
		public void SetProjectProgressDialogCount(int count)
		{
			var param = new object[] { count };
			if (_projectProgressDialog != null && !_projectProgressDialog.IsDisposed && _projectProgressDialog.Visible)
				_projectProgressDialog.BeginInvoke(new InvokeDelegateParam(this._projectProgressDialog.SetCountDelegate), param);

			_vsWnd.Dispatcher.Invoke(() => _vsWnd.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal);
		}
		/// <summary>
		/// Advances the project dialog by step, then copies that dialog's bar position to the
		/// taskbar as a fraction between 0 and 1.
		/// </summary>
		public void PerformProjectProgressDialogStep(int step, string projectPath)
		{
			var param = new object[] { step };
			if (_projectProgressDialog != null && !_projectProgressDialog.IsDisposed && _projectProgressDialog.Visible)
				_projectProgressDialog.BeginInvoke(new InvokeDelegateParam(this._projectProgressDialog.PerformStepDelegate), param);

			_vsWnd.Dispatcher.Invoke(() =>
				_vsWnd.TaskbarItemInfo.ProgressValue = (double)_projectProgressDialog.progressBar_ProjectProgress.Value / (double)_projectProgressDialog.progressBar_ProjectProgress.Maximum);
		}
		public bool ProjectProgressDialogWantToClose()
		{
			if (_projectProgressDialog != null && _projectProgressDialog.WantStop != 0)
				return true;
			return false;
		}
		/// <summary>
		/// Closes the project dialog asynchronously, if it is open, and clears both the taskbar
		/// state and its value.
		/// </summary>
		public void FinishProjectProgressDialog()
		{
			if (_projectProgressDialog != null && !_projectProgressDialog.IsDisposed && _projectProgressDialog.Visible)
				_projectProgressDialog.BeginInvoke(new InvokeDelegate(this._projectProgressDialog.MyClose));

			_vsWnd.Dispatcher.Invoke(() =>
			{
				_vsWnd.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
				_vsWnd.TaskbarItemInfo.ProgressValue = 0;
			});
		}
		/// <summary>
		/// Closes the file progress dialog first, on the new thread, then runs the project dialog's
		/// message loop there. The hide setting both minimizes the dialog and removes it from the
		/// taskbar. An incremental run only minimizes it. The caller waits for initEvent_PrDlg,
		/// just as it does for the file dialog.
		/// </summary>
		public void CreateThreadAndProjectProgressDialog(bool isIncremental)
		{
			initEvent_PrDlg = new ManualResetEvent(false);
			ProjectProgressThread = new Thread(() =>
			{
				FinishProgressDialog();
				_projectProgressDialog = new ProjectsProgress(initEvent_PrDlg);
				if (isIncremental || SettingsManager.Instance.Settings.HideProgressWindow)
				{
					_projectProgressDialog.WindowState = System.Windows.Forms.FormWindowState.Minimized;
				}
				if (SettingsManager.Instance.Settings.HideProgressWindow)
				{
					_projectProgressDialog.ShowInTaskbar = false;
				}
				System.Windows.Forms.Application.Run(_projectProgressDialog);
				return;
			});
			ProjectProgressThread.Name = "EVBENOR-Studio Project Progress Dialog";
			ProjectProgressThread.Start();
			initEvent_PrDlg.WaitOne();	//wait for handle to be created
		}

		/// <summary>
		/// Declared after RetiredMessageBase. C# runs static initializers in textual order, so the
		/// base already exists when the constructor subscribes to its events. Moving this field
		/// above it would cause a null reference at type load.
		/// </summary>
		public static ProcessingEngine Instance = new ProcessingEngine();
		/// <summary>
		/// Main entry for a run. It runs validation, resets flags and caches, refreshes the
		/// suppress cache and filters the items. It then starts the progress task and runs the
		/// analyzer service, which blocks until the session ends. After that it either warns that
		/// nothing was checked or closes the dialog and runs the post-analysis actions. The finally
		/// block always disposes the session and sets UnchekedBestWarnings back to true.
		/// </summary>
		public void ProcessFiles(List<IProcessableItem> allFiles, bool showProgressDialog, bool runFromCommandLine, bool isIncremental,
			bool isIntermodularAnalysisCpp, bool solutionAnalyzing, bool analyzeModifiedFiles = false)
		{		
			//Validation
			if (isIntermodularAnalysisCpp && !solutionAnalyzing)
			{
				// Intermodular C++ analysis outside whole-solution analysis adds a V013 error to
				// the list, but the run still continues.
				if (allFiles.Any(file => file is ICppSourceFileItem))
				{
					DynamicErrorListControl.Instance.AppendErrorToErrorList(new ErrorInfo() {
						TrialMode = false,
						FileName = string.Empty,
						ErrorCode = "V013",
						Message = string.Format(Resources.V013ErrorMessage),
						FalseAlarmMark = false,
						Level = 3,
						AnalyzerType = default(EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType),
						ProjectNames = new List<string>()
					});
				}
			}

			// Solutions that Utility.IsUnrealEngineSolution detects get a message and a stop
			// request. This return happens before the try block, so neither the finally block nor
			// UnchekedBestWarnings(false) runs.
			if (Utility.IsUnrealEngineSolution())
			{
				Utility.ShowPVSStudioPluginNotSuppportAnalysisUEProjectsMessage();
				StopAnalysis();
				return;
			}


			DynamicErrorListControl.Instance.UnchekedBestWarnings(false);

			using (new TraceGuard(MethodBase.GetCurrentMethod().Name, TraceEventType.Information))
			{
				IAnalyzerServiceSession serviceSession = PluginInstance.GetAnalyzerServiceSession();
				try
				{
					SuppressMessagesHaveErrors = false;
					WantToStopAnalysisRun = false;
					Utility.ProcessInternalErrorFlag = false;
					DynamicErrorListControl.Instance.LogModified = false;

					ClearChaches();

					// The suppress locations are gathered and the base's inter-project cache is
					// refreshed before any message is checked.
					var uniqueSuppressFiles = PluginInstance.GetSuppressPaths().Distinct().Select(item => item.SuppressFileLocation).ToList();
					RetiredMessageBase.RefreshInterProjectCache(uniqueSuppressFiles, PluginInstance.GetSolutionSuppressPaths());

					TraceGuard.TraceMessage("#D118DD8#-9 ProcessFiles: Number of files on enter: " + allFiles.Count, TraceEventType.Information);
					SettingsManager.Instance.LicenseInfo.Reload(SettingsManager.Instance.Settings);

					// Incremental runs never show the progress dialog. The tray icon animates
					// instead.
					if (isIncremental)
					{
						showProgressDialog = false;
						DynamicErrorListControl.Instance.tray_EVBENOR.BeginAnimation();
					}
					// Kills any analyzer processes still recorded from an earlier run before this
					// one starts.
					ChangeCurrentProcessesList(false, 0, true);
					SettingsManager.Instance.LoadIgnoredSettings();
					DynamicErrorListControl.Instance.RefreshToolstripButtonsState();
					DynamicErrorListControl.Instance.RefreshErrorList();

					FileFilteringStatus filteringStatus;
					var fileItems = ApplyPreAnalysisFilters(allFiles, out filteringStatus);
					// Items whose file is missing, or that match the exclude masks or a fully
					// disabled analyzer, are dropped here. The counts of each kind are kept in
					// filteringStatus.
					if (fileItems == null)
					{
						return;
					}

					// Splits the items into C# and C++ lists. Items of other kinds are not passed
					// to the service.
					var csFiles = fileItems.Where(item => item is ICsProjectContainingItem).Select(item => item as ICsProjectContainingItem).ToList();
					var cppFiles = fileItems.Where(item => item is ICppProjectContainingItem).Select(item => item as ICppProjectContainingItem).ToList();

					if (isIncremental)
					{
						DynamicErrorListControl.Instance.tray_EVBENOR.ShowIcon();
					}
					else
					{
						DynamicErrorListControl.Instance.tray_EVBENOR.HideIcon();
					}
					
					var analysisWasAborted = false;
					var shutDownPending = false;

					var items = new List<IProjectContainingItem>();
					items.AddRange(cppFiles);
					items.AddRange(csFiles);

					var hasEVBENOR_VERSIONInSoltuionEvbenorConfig = PluginInstance.HasUseEvbenorStudioInstalledVersion();
					// The Pause button is hidden only when there are C# items and the solution
					// config asks for the installed version. A C++-only run always shows it.
					var showPauseAnalysisButton = !csFiles.Any() || !hasEVBENOR_VERSIONInSoltuionEvbenorConfig;
					// Progress setup runs on a task, in parallel with the service. The service's
					// event handlers and the code after RunAnalyzerService block on its Result.
					var initializeProgressTask = InitializeProgressAsync(showProgressDialog, showPauseAnalysisButton, isIncremental, isIntermodularAnalysisCpp, 0, serviceSession, analyzeModifiedFiles);

					RunAnalyzerService(items, showProgressDialog, ref analysisWasAborted, ref shutDownPending, initializeProgressTask, serviceSession, isIncremental, isIntermodularAnalysisCpp, analyzeModifiedFiles, hasEVBENOR_VERSIONInSoltuionEvbenorConfig);

					// The AnalysisStageChanged handler overwrites TotalFilesCount, so this is the
					// source count of the last stage reported, or the initial count if no stage
					// was reported.
					var totalFilesCount = initializeProgressTask.Result.TotalFilesCount;

					// A count of zero means nothing was analyzed. Outside the command line the
					// user sees the filtering reasons. The return skips the post-analysis actions,
					// but the finally block still runs.
					if (totalFilesCount == 0)
					{
						if (!runFromCommandLine)
						{
							Utility.WarningMessage(Resources.CheckableFilesWereFilteredOut + filteringStatus.StatusMessage);
						}
						return;
					}
					// Metadata is filled only after a run that had files to analyze.
					DynamicErrorListControl.Instance.Plog.FillMetadataTable(PluginInstance.GetProjectGroupFilename(), PluginInstance.GetIDEVersion());

					if (showProgressDialog) FinishProgressDialog(shutDownPending);
					GC.Collect();
					// Kills any recorded analyzer processes left alive after the service thread
					// ended.
					ChangeCurrentProcessesList(false, 0, true);
					if (ProgressDialogWantToClose(showProgressDialog) || WantToStopAnalysisRun)
						DynamicErrorListControl.Instance.tray_EVBENOR.HideIcon();

					if (DynamicErrorListControl.Instance.toolRevealProgress.Visible)
					{
						DynamicErrorListControl.Instance.Invoke(new Action(() =>
						{
							DynamicErrorListControl.Instance.toolRevealProgress.Visible = false;
							DynamicErrorListControl.Instance.toolPauseResumeAnalysis.Visible = false;
							DynamicErrorListControl.Instance.toolStopAnalysis.Visible = false;
						}));
					}

					// Cleared here so that a stop request from this run does not affect the next
					// one.
					WantToStopAnalysisRun = false;
					// When the IDE is shutting down, the report is left as it is: no post-analysis
					// actions and no status bar updates.
					if (!PluginInstance.IDEWantsShutDown())
					{
						PerformPostAnalysisActions(runFromCommandLine, totalFilesCount, isIncremental, analysisWasAborted);
						PluginInstance.StatusBarMakeProgress(false, Resources.AnalysisFinished, totalFilesCount, totalFilesCount);
						PluginInstance.StatusBarClear();
					}
				}
				catch (COMException cex)
				{
					TraceGuard.TraceMessage("COM interop exception was rethrown", TraceEventType.Information);
					TraceGuard.TraceMessage(cex.ToString(), TraceEventType.Verbose);

					if (showProgressDialog) FinishProgressDialog();
					if (!PluginInstance.IDEWantsShutDown())
						throw;
				}
				catch (Exception ex)
				{
					if (showProgressDialog) FinishProgressDialog();
					if (!PluginInstance.IDEWantsShutDown())
					{
						// An ObjectDisposedException can come from project items changing during
						// the run. After a 500 ms pause, if ProcessingStarted reports such a
						// change, the run ends with an information message instead of an internal
						// error.
						if (ex is ObjectDisposedException)
						{
							Thread.Sleep(500);
							if (ProcessingStarted.ProjectItemsHaveBeenChanged)
							{
								ChangeCurrentProcessesList(false, 0, true);
								Utility.InformationMessage(Resources.ProjectItemChanged);
								return;
							}
						}
						// A Win32Exception raised while Process starts a child process is reported
						// as a damaged installation rather than an internal error.
						if (ex is Win32Exception && ex.TargetSite != null && ex.TargetSite.Name.Equals("StartWithCreateProcess")
							&& ex.TargetSite.DeclaringType != null && ex.TargetSite.DeclaringType.Equals(typeof(Process)))
						{
							Utility.ErrorMessage(String.Format(Resources.InstallCorruptedState, ex.Message), EnvironmentUtils.GetAppName() + " falal error");
							return;
						}

						Utility.ProcessInternalError(ex, PluginInstance.GetProjectGroupFilename());
					}
				}
				finally
				{
					// The session came from the plugin at the start of this call, and it is
					// disposed on every path out of the try block.
					if (serviceSession != null)
						serviceSession.Dispose();
					DynamicErrorListControl.Instance.UnchekedBestWarnings(true);
				}
			}
		}

		/// <summary>
		/// Groups the items by lower-cased project path into a map from project to files. A group
		/// holding only a project-level item becomes an empty list. It optionally starts a project
		/// progress thread, wires the session events, runs Execute on its own thread, and then
		/// loops until that thread ends and the queue is empty. The return value is the shared
		/// processed-file counter.
		/// </summary>
		int RunAnalyzerService(IEnumerable<IProjectContainingItem> items, bool showProgressDialog, ref bool analysisWasAborted, ref bool shutDownPending,
			 Task<ProgressData> initializeProgressTask, IAnalyzerServiceSession serviceSession, bool incrementalAnalysisMode,
			bool intermodularAnalysisCpp, bool analyzeModifiedFiles, bool hasEVBENOR_VERSIONInSoltuionEvbenorConfig)
		{
			using (new TraceGuard(MethodBase.GetCurrentMethod().Name, TraceEventType.Information))
			{
				// A project item yields a null file here; individual files keep their item.
				var projectFilesMap = items.Select(item => new { item, sourceFile = item is IIndividualFileItem ? (IIndividualFileItem)item : null })
						.GroupBy(a => a.item.GetProjectPath()
							.ToLower(), // project name is case insensitive
							a => a.sourceFile)
						.Select(projGroup => projGroup)
						.ToDictionary(
							group => group.Key,
							group => (group.Count() == 1 && group.First() == null) ? new List<IIndividualFileItem>() : (IEnumerable<IIndividualFileItem>)group
						);
				// Shared by the event handlers, which update it with Interlocked, and by this
				// method, which returns it.
				int filesProcessed = 0;
				CancellationTokenSource tokenSource = new CancellationTokenSource();

				var messagesQueue = new ConcurrentQueue<ErrorInfo>();

				ProgressDialog projectProgressDialog = null;

				// The project progress dialog is used only when a dialog is wanted and there is
				// more than one project.
				if (showProgressDialog && projectFilesMap.Keys.Count > 1)
				{
					var projectProgressReportThread = new Thread(() =>
					{
						// When the hide setting is on, the dialog starts minimized, progress goes
						// to the status bar, and the error list's Stop button is wired to the
						// dialog's cancel handler.
						var hiddenProgress = SettingsManager.Instance.Settings.HideProgressWindow;
						projectProgressDialog =
							new ProgressDialog(projectFilesMap.Keys.Count, Resources.PreparingProjects, "projects", false, !hiddenProgress);
						if (hiddenProgress)
						{
							projectProgressDialog.WindowState = System.Windows.Forms.FormWindowState.Minimized;
						}
						Action<bool> actToggleStopButton = isVisible =>
						{
							DynamicErrorListControl.Instance.toolStopAnalysis.Visible = isVisible;
							DynamicErrorListControl.Instance.toolStopAnalysis.Checked = false;
							if (isVisible)
							{
								DynamicErrorListControl.Instance.toolStopAnalysis.Click += projectProgressDialog.buttonCancel_Click;
							}
							else
							{
								DynamicErrorListControl.Instance.toolStopAnalysis.Click -= projectProgressDialog.buttonCancel_Click;
							}
						};
						if (hiddenProgress)
						{
							DynamicErrorListControl.Instance.Invoke(actToggleStopButton, true);
						}
						// The progress action polls every 100 ms until the service reports that
						// analysis started, that the session finished, or that the IDE is shutting
						// down. The first cancel request hides the Stop button, sets the stop flag
						// and cancels the token; wasCanceled keeps this from running twice.
						projectProgressDialog.PerformProgressAction(
							(progressDialog, param) =>
							{
								bool wasCanceled = false;
								_vsWnd.Dispatcher.Invoke(() => _vsWnd.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal);
								while (!serviceSession.AnalysisStarted && serviceSession.Status != SessionStatus.Finished && !PluginInstance.IDEWantsShutDown())
								{
									if (hiddenProgress)
									{
										string progressString = string.Format(Resources.PreparingProjectsMini, progressDialog._counter, projectFilesMap.Keys.Count);
										PluginInstance.StatusBarMakeProgress(true, progressString, progressDialog._counter, projectFilesMap.Keys.Count);
									}
									// The taskbar fraction is projects opened so far divided by
									// the project count. For example, 3 of 12 gives 0.25.
									_vsWnd.Dispatcher.Invoke(() => _vsWnd.TaskbarItemInfo.ProgressValue = (double)progressDialog._counter / projectFilesMap.Keys.Count);
									if (!wasCanceled && progressDialog.CancelRequested)
									{
										DynamicErrorListControl.Instance.Invoke(actToggleStopButton, false);
										WantToStopAnalysisRun = true;
										tokenSource.Cancel();
										wasCanceled = true;
									}
									Thread.Sleep(100);
								}
								_vsWnd.Dispatcher.Invoke(() =>
								{
									_vsWnd.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
									_vsWnd.TaskbarItemInfo.ProgressValue = 0;
								});
								PluginInstance.StatusBarMakeProgress(false, "", projectFilesMap.Keys.Count, projectFilesMap.Keys.Count);
								PluginInstance.StatusBarClear();
								return true;
							},
							null, null);
					});

					projectProgressReportThread.Name = "Analyzer Service Project Progress.";
					projectProgressReportThread.Start();
				}


				// Each opened project moves the project dialog on by one step. Exceptions are
				// passed to the internal error handler so they do not escape into the session.
				serviceSession.ProjectOpened += (sender, e) =>
				{
					try
					{
						if (WantToStopAnalysisRun) return;
						if (projectProgressDialog != null)
						{
							projectProgressDialog.PerformProgress(1);
						}

					}
					catch (Exception ex)
					{
						Utility.ProcessInternalError(ex);
					}
				};

				// Blocks until progress setup has finished. It then rewrites the shared
				// ProgressData: a new stage start time, the stage's source count and the stage
				// itself. FileAnalyzed uses these values for its counts and estimates.
				serviceSession.AnalysisStageChanged += (o, e) =>
				{
					var data = initializeProgressTask.Result;

					var analysisStage = e.AnalysisStage;
					var sourceFileCount = e.SourceFileCount;

					// The stage label is updated only when the stage reports at least one source
					// file.
					if (sourceFileCount > 0)
					{
						ProgressBarChangeStageLabelStyle(analysisStage, intermodularAnalysisCpp, hasEVBENOR_VERSIONInSoltuionEvbenorConfig);
					}

					SetProgressBarValueAndMaximumAndUpdateFilesCountAndTimesLabels(analyzeModifiedFiles, analysisStage, ref filesProcessed, sourceFileCount);
					data.DateTime = DateTime.Now;
					data.TotalFilesCount = sourceFileCount;
					data.AnalysisStage = analysisStage;
				};

				// The captured counter is passed by ref so that the handler's Interlocked.Add
				// updates the same variable this method returns.
				serviceSession.FileAnalyzed += (o, e) => ServiceSession_FileAnalyzed(initializeProgressTask, ref filesProcessed, showProgressDialog, messagesQueue, e, analyzeModifiedFiles);

				serviceSession.ErrorEncountered += (sender, e) => Utility.LogMessageFromExtensionInBackground(string.Empty, e.ErrorMessage, string.Empty);

				// If reading the active configuration fails, the error is reported and Execute
				// receives null platform and configuration.
				string platform = null;
				string configuration = null;
				try
				{
					PluginInstance.GetActiveConfigurationAndPlatform(out platform, out configuration);
				}
				catch (Exception ex)
				{
					Utility.ProcessInternalError(ex);
				}

				// Execute runs on its own thread so that this thread can keep polling for stop and
				// pause. Its exceptions go to the internal error handler instead of escaping the
				// thread.
				var threadServiceSession = new Thread(() =>
				{
					try
					{
						var projectGroupFileName = PluginInstance.GetProjectGroupFilename();
						serviceSession.Execute(projectFilesMap, platform, configuration, projectGroupFileName, tokenSource.Token, false, incrementalAnalysisMode, intermodularAnalysisCpp, analyzeModifiedFiles);
					}
					catch (Exception ex)
					{
						Utility.ProcessInternalError(ex);
					}
				});

				threadServiceSession.Name = "EVBENOR-Studio Analyzer Service Thread";
				threadServiceSession.Start();

				// Read once per run and passed to every AppendNewMessages call.
				var disableSynchroniezeSuppressFilesFromEvbenorConfigOrFromSettingsXml =
					PVSRulesConfigUtils.GetDisableSynchronizeSuppressFiles(PluginInstance.GetProjectGroupFilename(), SettingsManager.Instance.Settings);

				// Takes a batch of queued messages, with its size capped. The main loop keeps
				// running while the queue is not empty, so later passes pick up the rest.
				Action messagesProcessingAction = () =>
				{
					var messagesToAppend = new Queue<ErrorInfo>();
					ErrorInfo errorInfo;
					while (messagesQueue.TryDequeue(out errorInfo) && messagesToAppend.Count <= 500000)
					{
						messagesToAppend.Enqueue(errorInfo);
					}
					int messagesCount = messagesToAppend.Count;

					if (messagesCount > 0)
					{
						AppendNewMessages(messagesToAppend, disableSynchroniezeSuppressFilesFromEvbenorConfigOrFromSettingsXml);
					}

					// A batch of 10,000 or more messages triggers a full collection that also
					// compacts the large object heap once.
					if (messagesCount >= 10000)
					{
						GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
						GC.Collect();
					}
				};

				Stopwatch uiUpdateWatch = new Stopwatch();
				uiUpdateWatch.Start();
				var prevProgressState = TaskbarItemProgressState.Normal;
				// Join(1000) makes each pass wait up to one second for the service thread. The
				// loop continues while the thread is alive or messages remain queued.
				while ((threadServiceSession.Join(1000) == false) || messagesQueue.Any())
				{
					if (WantToBreakFromMainProcessingLoop(showProgressDialog, ref analysisWasAborted, ref shutDownPending))
					{
						// Cancels the session, then waits for its thread, so that no event
						// handlers run after this method returns.
						tokenSource.Cancel();

						//waiting until the thread is joined
						threadServiceSession.Join();

						break;
					}
					else if(WantToPause(showProgressDialog))
					{
						// On a pause, the service is deactivated and the current taskbar state is
						// saved before the taskbar shows Paused, so resuming can restore the
						// state.
						if(serviceSession.IsServiceActive)
						{
							serviceSession.SetServiceActivityState(false);
							_vsWnd.Dispatcher.Invoke(() =>
							{
								prevProgressState = _vsWnd.TaskbarItemInfo.ProgressState;
								_vsWnd.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Paused;
							});
						}
					}
					else if( !WantToPause(showProgressDialog) )
					{
						if(!serviceSession.IsServiceActive)
						{
							serviceSession.SetServiceActivityState(true);
							_vsWnd.Dispatcher.Invoke(() => _vsWnd.TaskbarItemInfo.ProgressState = prevProgressState);
						}
					}

					// While the service runs, messages are added only after an interval that grows
					// with the list size. For example, 50,000 rows gives 30 seconds. Once the
					// thread has ended, every pass adds messages.
					if (threadServiceSession.IsAlive)
					{
						if (uiUpdateWatch.Elapsed.TotalMilliseconds < CalculateUIUpdateInterval(DynamicErrorListControl.Instance.Plog.NumberOfRows))
							continue;
					}
					messagesProcessingAction();
					uiUpdateWatch.Reset();
					uiUpdateWatch.Start();
				}
				// The final drain after the loop picks up messages queued after the last pass.
				_vsWnd.Dispatcher.Invoke(() => _vsWnd.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None);
				uiUpdateWatch.Stop();
				messagesProcessingAction();
				return filesProcessed;
			}
		}

		/// <summary>
		/// Adds the analyzed count to the shared counter and updates the status bar and the dialog.
		/// Unless only modified files are analyzed, it estimates the time left from the average so
		/// far. For example, 25 of 100 files in 50 s gives 2 s per file, and 75 × 2 = 150 s left.
		/// Messages are interned and queued for the main loop. When a stop was requested, nothing
		/// is counted or queued.
		/// </summary>
		private void ServiceSession_FileAnalyzed(Task<ProgressData> initializeProgressTask, ref int filesProcessed, bool showProgressDialog, ConcurrentQueue<ErrorInfo> messagesQueue, FileAnalyzedEventArgs e, bool analyzeModifiedFiles)
		{
			try
			{
				if (WantToStopAnalysisRun) return;
				var data = initializeProgressTask.Result;
				var dt = data.DateTime;
				// A negative total is treated as 0, which turns off counting and estimates for
				// this event.
				var totalFilesCount = data.TotalFilesCount >= 0 ? data.TotalFilesCount : 0;

				// A positive AnalyzedFilesCount keeps filesProcessed above zero, so the per-file
				// average below never divides by zero.
				if (totalFilesCount > 0 && e.AnalyzedFilesCount > 0)
				{
					Interlocked.Add(ref filesProcessed, e.AnalyzedFilesCount);

					string analysisMessage;

					if(data.AnalysisStage == AnalysisStage.Analysis)
					{
						analysisMessage = string.Format(Resources.AnalysisStarted, filesProcessed, totalFilesCount);
					}
					else
					{
						analysisMessage = string.Format(Resources.IntermodularStarted, filesProcessed, totalFilesCount);
					}

					PluginInstance.StatusBarMakeProgress(true, analysisMessage, filesProcessed, totalFilesCount);
					if (showProgressDialog)
					{
						PerformProgressDialogStep(e.AnalyzedFilesCount);
						if (!analyzeModifiedFiles)
						{
							var elapsedTime = DateTime.Now - dt;
							var estimatedTime = new TimeSpan((totalFilesCount - filesProcessed) * (elapsedTime.Ticks / filesProcessed));

							UpdateTimeEstimates(elapsedTime.Ticks, estimatedTime.Ticks);
						}
					}
				}

				// Messages are queued even when the event did not count any files.
				foreach (var item in e.Messages)
				{
					item.InternAllFields();
					messagesQueue.Enqueue(item);
				}
			}
			catch (Exception ex)
			{
				Utility.ProcessInternalError(ex);
			}
		}

		/// <summary>
		/// Returns the interval between list updates in milliseconds, chosen by current row count:
		/// under 20,000 rows gives 15 s, under 100,000 gives 30 s, under 200,000 gives 60 s, and
		/// anything larger gives 120 s.
		/// </summary>
		uint CalculateUIUpdateInterval(int rowsCount)
		{
			uint result;
			if (rowsCount < 20000)
			{
				result = 15000;
			}
			else if (rowsCount < 100000)
			{
				result = 30000;
			}
			else if (rowsCount < 200000)
			{
				result = 60000;
			}
			else
			{
				result = 120000;
			}

			return result;
		}

		/// <summary>
		/// For each message and each of its projects, it gets the project's cached suppress paths
		/// and checks the message against each one. If any path contains it, the message is marked
		/// retired, and the error list caches are told which files actually list it. Then the whole
		/// batch, retired messages included, is added to the list. A message with no project names
		/// is added without any suppression check.
		/// </summary>
		void AppendNewMessages(Queue<ErrorInfo> messagesToAppend, bool disableSynchroniezeSuppressFilesFromEvbenorConfigOrFromSettingsXml)
		{
			using (new TraceGuard(MethodBase.GetCurrentMethod().Name, TraceEventType.Verbose))
			{
				var solutionSuppressPaths = PluginInstance.GetSolutionSuppressPaths();
				foreach (var ei in messagesToAppend)
				{
					// In GUI test mode, a message whose file name contains a fixed marker throws
					// on purpose.
					if (Utility.GUITestMode && ei.FileName.ToUpper().Contains("200DF32A-B2EC-435E-924F-39357D073364"))
					{
						throw new ObmeRixException("crash for testing purpose");
					}

					foreach (var projectName in ei.ProjectNames)
					{
						TraceGuard.TraceMessage(() => "Appending analyzer message: " + ei, TraceEventType.Verbose);

						var messagesBase = RetiredMessageBase;

						//Read setting only when file is started process first time
						// After processing it was saved to collection
						Tuple<IEnumerable<string>, bool> suppressPathsWithIsFirstTime = new Tuple<IEnumerable<string>, bool>(Enumerable.Empty<string>(), false);


						// The per-project suppress paths and primary-file flag are worked out once
						// per project per run. Later messages from the same project reuse them.
						if (_projectNamesToSuppressPathsWithHasAnyPrimaryProjectSuppressFile.ContainsKey(projectName))
						{
							suppressPathsWithIsFirstTime = _projectNamesToSuppressPathsWithHasAnyPrimaryProjectSuppressFile[projectName];
						}
						else
						{
							// Blank entries are dropped, and duplicates are removed with the
							// OS-dependent path comparer.
							var suppressPaths = PluginInstance.GetAllSuppressPaths(projectName)
								.Where(supr => !string.IsNullOrWhiteSpace(supr))
								.Distinct(EnvironmentUtils.OSDependentPathComparer);

							bool hasAnyPrimaryProjectSuppressFile;
							// The primary-mark cache of the suppress base is updated once for each
							// project seen in the run.
							SuppressionUtils.UpdatePrimaryMarkSuppressFilesCache(
								messagesBase, solutionSuppressPaths, out hasAnyPrimaryProjectSuppressFile, suppressPaths.ToArray()
							);

							suppressPathsWithIsFirstTime = Tuple.Create(suppressPaths, hasAnyPrimaryProjectSuppressFile);

							_projectNamesToSuppressPathsWithHasAnyPrimaryProjectSuppressFile.Add(projectName, suppressPathsWithIsFirstTime);
						}


						var actualSuppressPaths = new List<string>();
						
						foreach (var suppressPath in suppressPathsWithIsFirstTime.Item1)
						{
							// ContainsMessage decides whether the message is retired, using the
							// merged sync setting. Only the paths where
							// ContainsMessageInSuppressFile also holds are recorded as files that
							// list it. IsRetired, once set by any project or path, stays set.
							if (!string.IsNullOrEmpty(suppressPath) && messagesBase.ContainsMessage(suppressPath, ei, projectName,
								SuppressionUtils.GetMergedDisableSuppressFileSyncStatus(
									disableSynchroniezeSuppressFilesFromEvbenorConfigOrFromSettingsXml,
									suppressPathsWithIsFirstTime.Item2,
									suppressPath,
									messagesBase,
									suppressPathsWithIsFirstTime.Item1,
									ei
								)))
							{
								TraceGuard.TraceMessage("Marking analyzer message as suppressed.", TraceEventType.Verbose);
								ei.IsRetired = true;

								if(messagesBase.ContainsMessageInSuppressFile(suppressPath, ei, projectName))
								{
									actualSuppressPaths.Add(suppressPath);
								}
							}
						}

						var suppressFilePathsInMessageMemonyCache = actualSuppressPaths.ToArray();

						DynamicErrorListControl.Instance.AddSuppressPathsForMessagesFromTableIfExistsToDisplayedSuppressFilesMemoryCache(suppressFilePathsInMessageMemonyCache);
						DynamicErrorListControl.Instance.Plog.AddSuppressFilesForErrorInfoToCache(ei, suppressFilePathsInMessageMemonyCache);
					}
				}

				DynamicErrorListControl.Instance.AppendMessagesToErrorList(messagesToAppend);

				// Set only when the window is hidden and some rows are visible, so a visible
				// window never shows the new-message marker.
				if (!EVBENORWindowIsVisible && DynamicErrorListControl.Instance.VisibleRowsCount > 0)
				{
					HasNewMessages = true;
					PluginInstance.UpdateEVBENORWindowPaneTitleAndIconForNewMessages();
				}
			}
		}

		/// <summary>
		/// Runs on the thread pool. It closes any earlier dialog, which also captures the main
		/// window for the taskbar, and adds the session's source count to knownFileCount. A dialog
		/// is shown only when wanted, not stopped, and there are files. The first estimate allows
		/// 40 s per file, divided by the thread count allowed for the license; 200 files on 8
		/// threads gives 1,000 s.
		/// </summary>
		Task<ProgressData> InitializeProgressAsync( bool showProgressDialog, bool showPauseAnalysisButton, bool isIncremental,
			bool isIntermodularAnalysisCpp, int knownFileCount, IAnalyzerServiceSession serviceSession, bool analyzeModifiedFiles)
		{
			return Task<ProgressData>.Factory.StartNew(() =>
			{
				FinishProgressDialog();
				_progressDialog = null;

				int filesCount = knownFileCount;

				if (serviceSession != null)
				{
					filesCount += serviceSession.SourceFileCount;
				}

				if (showProgressDialog && !WantToStopAnalysisRun && filesCount > 0)
				{

					string solutionFilePath = PluginInstance.GetProjectGroupFilename();

					CreateThreadAndProgressDialog(isIncremental, Path.GetFileNameWithoutExtension(solutionFilePath));

					int maxThreadCount;
					string warn;
					maxThreadCount = Utils.AdjustMaxThreadCountForLicenseType(SettingsManager.Instance.Settings.ThreadCount, SettingsManager.Instance.LicenseInfo.LicenseType, out warn);
					var estimatedRemainingTime = new TimeSpan(0, 0, filesCount * 40 / maxThreadCount);

					SetProgressDialogInitialCount(analyzeModifiedFiles ? 0 : filesCount, 0, estimatedRemainingTime.Ticks);
					SetPauseButtonVisibility(showPauseAnalysisButton, showProgressDialog);
				}

				// The first stage is Intermodular for intermodular C++ analysis and Analysis
				// otherwise. The start time is taken when the task completes.
				return new ProgressData(DateTime.Now, filesCount,
					isIntermodularAnalysisCpp ? AnalysisStage.Intermodular : AnalysisStage.Analysis);
			});
		}


		/// <summary>
		/// IDE shutdown, a dialog close request or a stop request marks the run as aborted;
		/// shutdown also sets shutDownPending. An internal error flag also ends the loop, but it is
		/// cleared and the run is not marked aborted.
		/// </summary>
		bool WantToBreakFromMainProcessingLoop(bool showProgressDialog, ref bool AnalysisWasAborted, ref bool shutDownPending)
		{
			if (PluginInstance.IDEWantsShutDown() || ProgressDialogWantToClose(showProgressDialog) || WantToStopAnalysisRun)
			{
				if (PluginInstance.IDEWantsShutDown()) shutDownPending = true;
				AnalysisWasAborted = true;
				return true;
			}
			if (Utility.ProcessInternalErrorFlag)
			{
				Utility.ProcessInternalErrorFlag = false;
				return true;
			}
			return false;
		}
		/// <summary>
		/// With MassacreAll set, it finds running processes named after the application whose PIDs
		/// are recorded, and starts Taskkill with /T /F for each, which forcibly ends the whole
		/// process tree. The list is then cleared; an empty list does nothing. Otherwise it adds a
		/// PID, ignoring duplicates, or removes one, ignoring absent ones. Taskkill is started and
		/// not waited for.
		/// </summary>
		private void ChangeCurrentProcessesList(bool AddToList, int PID, bool MassacreAll)
		{
			lock (CurrentEVBENORProcesses)
			{
				if (MassacreAll)
				{
					if (CurrentEVBENORProcesses.Count == 0)
						return;
					foreach (Process p in Process.GetProcessesByName(EnvironmentUtils.GetAppName()))
						if (CurrentEVBENORProcesses.Contains(p.Id))
						{
							Process.Start(new ProcessStartInfo("Taskkill.exe")
							{
								Arguments = " /PID " + p.Id.ToString() + " /T /F",
								UseShellExecute = false,
								WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System),
								CreateNoWindow = true
							});
						}
					CurrentEVBENORProcesses.Clear();
					return;
				}
				if (AddToList)
				{
					if (!CurrentEVBENORProcesses.Contains(PID))
					{
						CurrentEVBENORProcesses.Add(PID);
					}
				}
				else
				{
					if (CurrentEVBENORProcesses.Contains(PID))
					{
						CurrentEVBENORProcesses.Remove(PID);
					}
				}
			}
		}

		public enum SaveDialogType { Directory, File }

		/// <summary>
		/// Counts of the items dropped by ApplyPreAnalysisFilters, for each reason; ProcessFiles
		/// shows StatusMessage when nothing was left to analyze.
		/// </summary>
		internal sealed class FileFilteringStatus
		{
			public int FileDoesNotExists;
			public int FileToolsetIsNotSupported;
			public int FileExcludedByFilters;
			public int CppAnalyzerDisabled;
			public int CsAnalyzerDisabled;
			/// <summary>
			/// Builds one line per non-zero count. Lines get a bullet only when there is more than
			/// one reason. Each line starts with a newline, and one more newline goes in front of
			/// the whole text. With no reasons the text is empty. For example, FileDoesNotExists =
			/// 1 alone gives two newlines and then the missing-file text with "1 file was".
			/// </summary>
			public string StatusMessage
			{
				get
				{
					string result = string.Empty;
					var m = new List<string>();

					if (FileDoesNotExists > 0)
					{
						m.Add(String.Format(Resources.CheckableFiles_FileDoesNotExist, FileDoesNotExists.ToString() + (FileDoesNotExists == 1 ? " file was" : " files were")));
					}

					if (FileToolsetIsNotSupported > 0)
					{
						m.Add(String.Format(Resources.CheckableFiles_FileToolsetIsNotSupported, FileToolsetIsNotSupported.ToString() + (FileToolsetIsNotSupported == 1 ? " file" : " files")));
					}

					if (FileExcludedByFilters > 0)
					{
						m.Add(String.Format(Resources.CheckableFiles_FileFileredOut, FileExcludedByFilters.ToString() + (FileExcludedByFilters == 1 ? " file was" : " files were")));
					}

					if (CppAnalyzerDisabled > 0)
					{
						m.Add(String.Format(Resources.FilteredOutFiles, "C/C++", CppAnalyzerDisabled));
					}

					if (CsAnalyzerDisabled > 0)
					{
						m.Add(String.Format(Resources.FilteredOutFiles, "C#", CsAnalyzerDisabled));
					}

					foreach (var str in m)
					{
						result = result + Environment.NewLine + ((m.Count > 1) ? "● " : "") + str;
					}
					return (string.IsNullOrEmpty(result)) ? result : Environment.NewLine + result;
				}
			}
		}

		/// <summary>
		/// Items that are not individual files are always kept. C++ package items whose source file
		/// is missing are dropped and counted. Files that match a file or path mask are dropped and
		/// counted. After that, every C# item is dropped when all three C# groups are disabled, and
		/// every C++ source item when all seven C++ groups are disabled.
		/// </summary>
		IEnumerable<IProcessableItem> ApplyPreAnalysisFilters(IEnumerable<IProcessableItem> allFiles, out FileFilteringStatus status)
		{
			// Caches the mask decision for each file name within this call, so a file listed twice
			// is matched once.
			Hashtable pathExcludes = new Hashtable();
			status = new FileFilteringStatus();
			var filtered = new List<IProcessableItem>();
			foreach (var file in allFiles)
			{
				var projectItem = file as IIndividualFileItem;
				if (projectItem == null)
				{
					filtered.Add(file);
					continue;
				}
				var fileName = projectItem.GetSourceFileName();
				if (projectItem is VSPkgCppProjectItem && !NeedCreateCfgFiles((VSPkgCppProjectItem)projectItem))
				{
					status.FileDoesNotExists++;
					continue;
				}

				if (NeedExcludeFileByFileAndDirMasks(fileName, ref pathExcludes))
				{
					status.FileExcludedByFilters++;
					continue;
				}
				filtered.Add(projectItem);
			}
			if (SettingsManager.Instance.Settings.DisableGAAnalysisCs
				&& SettingsManager.Instance.Settings.DisableOWASPAnalysisCs
				&& SettingsManager.Instance.Settings.DisableOPAnalysisCs)
			{
				var cnt = filtered.Count;
				// This also drops project-level C# items, since it filters on
				// ICsProjectContainingItem; they count towards CsAnalyzerDisabled too.
				filtered = filtered.Where(file => !(file is ICsProjectContainingItem)).ToList();
				var res = cnt - filtered.Count();
				if (res > 0)
					status.CsAnalyzerDisabled = res;
			}
			if (SettingsManager.Instance.Settings.Disable64BitAnalysis
				&&SettingsManager.Instance.Settings.DisableCSAnalysis
				&& SettingsManager.Instance.Settings.DisableGAAnalysis
				&& SettingsManager.Instance.Settings.DisableOPAnalysis
				&& SettingsManager.Instance.Settings.DisableMISRAAnalysis
				&& SettingsManager.Instance.Settings.DisableOWASPAnalysis
				&& SettingsManager.Instance.Settings.DisableAUTOSARAnalysis
				)
			{
				var cnt = filtered.Count;
				filtered = filtered.Where(file => !(file is ICppSourceFileItem)).ToList();
				var res = cnt - filtered.Count();
				if (res > 0)
					status.CppAnalyzerDisabled = res;
			}
			
			return filtered;
		}
		/// <summary>
		/// Returns true exactly when the item's source file exists on disk. ApplyPreAnalysisFilters
		/// counts a false result as a missing file.
		/// </summary>
		bool NeedCreateCfgFiles(ICppSourceFileItem projectItem)
		{
			if (File.Exists(projectItem.GetSourceFileName()))
				return true;
			return false;
		}
		/// <summary>
		/// Returns the cached answer when this call has already seen the name. Otherwise it checks
		/// the file masks against the file name alone, then the path masks against the full
		/// normalized path. The first match caches and returns true; no match caches and returns
		/// false. An empty name returns false without caching.
		/// </summary>
		bool NeedExcludeFileByFileAndDirMasks(string fileName, ref Hashtable pathExcludes)
		{
			if (pathExcludes.Contains(fileName))
				return (bool)pathExcludes[fileName];

			using (new TraceGuard(MethodBase.GetCurrentMethod().Name, fileName, TraceEventType.Verbose))
			{
				bool result = false;
				try
				{
					if (string.IsNullOrEmpty(fileName))
					{
						result = false;
						return result;
					}

					// Both the file name and each mask are normalized before any comparison.
					var normalFileNameToExcludeByMask = PathUtils.NormalizePathMask(fileName);

					foreach (var fileMask in SettingsManager.Instance.Settings.FileMasks)
					{
						var fileNameMaskNormal = PathUtils.NormalizePathMask(fileMask);

						var fileNameToExcludeByFileMask = Path.GetFileName(normalFileNameToExcludeByMask);

						if (!String.IsNullOrEmpty(fileNameMaskNormal))
						{
							// A plain entry (not a mask) excludes names that start with it,
							// ignoring case; for example, "moc_" excludes "moc_widget.cpp". Every
							// entry, plain or not, is also tried with PathUtilsSpecific.FitsMask.
							if (!PathUtils.IsMask(fileNameMaskNormal) && fileNameToExcludeByFileMask.StartsWith(fileNameMaskNormal, StringComparison.InvariantCultureIgnoreCase))
							{
								result = true;
								pathExcludes.Add(fileName, result);
								return result;
							}
							else if (PathUtilsSpecific.FitsMask(fileNameToExcludeByFileMask, fileNameMaskNormal))
							{
								result = true;
								pathExcludes.Add(fileName, result);
								return result;
							}
						}
					}

					foreach (var pathMask in SettingsManager.Instance.Settings.PathMasks)
					{
						var normalFolder = PathUtils.NormalizePathMask(pathMask);
						if (!String.IsNullOrEmpty(normalFolder))
						{
							// A plain path entry excludes paths that start with it. Every entry is
							// also tried with FitsMask after being wrapped in '*' on both sides.
							if (!PathUtils.IsMask(normalFolder) && normalFileNameToExcludeByMask.StartsWith(normalFolder, StringComparison.InvariantCultureIgnoreCase))
							{
								result = true;
								pathExcludes.Add(fileName, result);
								return result;
							}
							else if (PathUtilsSpecific.FitsMask(normalFileNameToExcludeByMask, "*" + normalFolder + "*"))
							{
								result = true;
								pathExcludes.Add(fileName, result);
								return result;
							}
						}
					}

					result = false;
					pathExcludes.Add(fileName, result);
					return result;
				}
				catch (Exception)
				{
					throw;
				}
				finally
				{
					// Runs on every exit from the try, so the traced value is the one returned,
					// including false for an empty name.
					TraceGuard.TraceMessage("#D118DD8#-7 NeedExcludeFileByFileAndDirMasks: returning with value", TraceEventType.Verbose);
					TraceGuard.TraceMessage("#D118DD8#-7 " + result.ToString(), TraceEventType.Verbose);
				}
			}
		}

		/// <summary>
		/// Clears the list inside a non-incremental ProcessingStarted scope, then parses each log
		/// in order. All logs add to one shared errors list.
		/// </summary>
		private void StartUnparsedOutput(List<string> logsPathList)
		{

			using (var pStarted = new ProcessingStarted(IsIncremental: false))
			{
				DynamicErrorListControl.Instance.ClearErrorList();
				if (logsPathList.Count >= 1)
				{
					List<ErrorInfo> errors = new List<ErrorInfo>();
					foreach (string logPath in logsPathList)
					{
						ProcessUnparsedOutput(logPath, ref errors, true);
					}
				}
			}
		}

		/// <summary>
		/// A null list is ignored. Failures go to the internal error handler, and best warnings are
		/// turned back on in every case.
		/// </summary>
		public void LoadUnparsedLogForUEProject(List<string> logsPathList)
		{
			try
			{
				if (logsPathList != null)
				{
					StartUnparsedOutput(logsPathList);
				}
			}
			catch (Exception ex)
			{
				Utility.ProcessInternalError(ex);
			}
			finally
			{
				DynamicErrorListControl.Instance.UnchekedBestWarnings(true);
			}
		}

		/// <summary>
		/// Expects param to be an object array whose first element is the log path. Any other shape
		/// throws, and the exception goes to the internal error handler.
		/// </summary>
		public void LoadUnparsedLog(object param)
		{
			try
			{
				using (new ProcessingStarted(IsIncremental: false))
				{
					var filePath = (string)((object[])param)[0];
					DynamicErrorListControl.Instance.ClearErrorList();
					ProcessUnparsedOutput(filePath);
				}
			}
			catch (Exception ex)
			{
				Utility.ProcessInternalError(ex);
			}
			finally
			{
				DynamicErrorListControl.Instance.UnchekedBestWarnings(true);
			}
		}

		public void ProcessUnparsedOutput(string logFileName, bool isUnrealEngineProjectAutoLoadReport = false)
		{
			ProcessUnparsedOutput(logFileName, string.Empty, isUnrealEngineProjectAutoLoadReport, null);
		}

		public void ProcessUnparsedOutput(string logFileName, ref List<ErrorInfo> errors, bool isUnrealEngineProjectAutoLoadReport = false)
		{
			ProcessUnparsedOutput(logFileName, string.Empty, isUnrealEngineProjectAutoLoadReport, errors);
		}

		/// <summary>
		/// Reads the log line by line. Blank and '#' lines are skipped, and an encode marker line
		/// switches all later lines to decoding. Kept lines are trimmed and collected in chunks; a
		/// repeated line within a chunk is dropped. Each chunk is split at "Project:" lines into
		/// segments for each project. Each segment is parsed by the raw warnings processor, and the
		/// resulting messages are added to the error list.
		/// </summary>
		public void ProcessUnparsedOutput(string logFileName, string projectName, bool isUnrealEngineProjectAutoLoadReport = false, List<ErrorInfo> partialParsedOutput = null)
		{
			using (new TraceGuard(MethodBase.GetCurrentMethod().Name, TraceEventType.Information))
			{
				try
				{
					if (String.IsNullOrEmpty(logFileName))
						return;

					// A null project name becomes empty, so the processor always receives a
					// string.
					if (projectName == null) projectName = string.Empty;

					DynamicErrorListControl.Instance.RefreshErrorList();


					List<string> lines = new List<string>();

					string msgDir = PluginInstance.GetProjectGroupDirectory();
					using (StreamReader sr = new StreamReader(logFileName))
					{
						using (var analyzerProcessor = new CppCoreRawWarningsAnalyzerProcessor())
						{

							bool isEncoded = false;
							string str = String.Empty;
							long linesSize = 0;
							bool includesMultiProjects = false;
							while ((str = sr.ReadLine()) != null)
							{
								// A skipped line is passed over, except at end of stream: then it
								// falls through so the last chunk is still flushed.
								bool isSkipped = string.IsNullOrEmpty(str) || str.StartsWith("#");
								if (isSkipped && !sr.EndOfStream)
									continue;

								// The marker line itself is never kept. It only turns on decoding
								// for the lines after it.
								if (!isSkipped && str.StartsWith(CppAnalyzerDecoder.EncodeMarker))
								{
									isEncoded = true;
									isSkipped = true;
									if (!sr.EndOfStream)
										continue;
								}
								else if (isEncoded && !isSkipped)
								{
									str = CppAnalyzerDecoder.DecodeString(str, sr.CurrentEncoding);
								}

								// Project lines are kept even when repeated, because each one
								// starts a new segment.
								bool isProjectName = str.StartsWith("Project:", StringComparison.Ordinal);

								if (!isSkipped && (isProjectName || !lines.Contains(str)))
								{
									if (isProjectName)
										includesMultiProjects = true;
									var trimmed = str.Trim();
									lines.Add(trimmed);
									linesSize += trimmed.Length;
								}
								// Flushes every 20,000 lines, every 25,000,000 characters, or at
								// end of stream. A skipped last line still flushes the tail chunk.
								if (lines.Count == 20000 || linesSize >= 25000000 || sr.EndOfStream)
								{
									// Tells whether the chunk starts with a project line. If so,
									// segment 0 also carries a project name. Otherwise segment 0
									// belongs to the project already current.
									bool removeFirstEmpty = lines.Count > 0 ? lines[0].Contains("Project:") : false;
									var joinedLines = string.Join(Environment.NewLine, lines.ToArray()) + Environment.NewLine;
									lines.Clear();
									// For example, a chunk "Project:A", "m1", "Project:B", "m2"
									// splits into "A\r\nm1\r\n" and "B\r\nm2\r\n". Each segment
									// then gets project A or B and its messages.
									var multiResults = includesMultiProjects ? joinedLines.Split(new string[] { "Project:" }, StringSplitOptions.RemoveEmptyEntries) : new string[] { joinedLines };
									for (int i = 0; i < multiResults.Length; i++)
									{
										// The text before the first '\n' still ends in '\r' from
										// Environment.NewLine, and Trim removes it from the name.
										var firstLineEnds = multiResults[i].IndexOf('\n');
										if (firstLineEnds >= 0)
										{
											if (i != 0 || removeFirstEmpty)
											{
												if (firstLineEnds > 0)
												{
													// projectName carries over into later chunks, so
													// messages in a chunk without project lines go to
													// the last project named.
													projectName = multiResults[i].Substring(0, firstLineEnds).Trim();
													if (multiResults[i].Length > firstLineEnds + 1)
														multiResults[i] = multiResults[i].Substring(firstLineEnds + 1);
												}
											}

											var isUseSolutionDirAsSourceTreeRoot = PluginInstance.IsUseSolutionDirAsSourceTreeRoot();
											IList<string> serialNumbers;
											var currentEncoding = sr.CurrentEncoding;
											if (partialParsedOutput == null)
												partialParsedOutput = new List<ErrorInfo>();
											partialParsedOutput.AddRange(
												analyzerProcessor.ProcessAnalyzerOutput(
													string.Empty,
													projectName,
													string.Empty,
													multiResults[i],
													false,
													currentEncoding,
													SettingsManager.Instance.Settings,
													out serialNumbers,
													msgDir,
													isUseSolutionDirAsSourceTreeRoot,
													false
												));
										}
									}
									// Reports for the solution kind that
									// Utils.IsUnrealEngineSolution detects are checked against the
									// solution suppress files before they are shown.
									if (isUnrealEngineProjectAutoLoadReport)
									{
										partialParsedOutput = FilterMessagesFromSolutionSuppressFile(partialParsedOutput);
									}
									if (partialParsedOutput.Count > 0)
									{
										DynamicErrorListControl.Instance.AppendMessagesToErrorList(new Queue<ErrorInfo>(partialParsedOutput));
									}
									// The chunk counters are reset, and whether a chunk has
									// project lines is decided again for the next chunk.
									linesSize = 0;
									includesMultiProjects = false;
								}
							}
						}
					}
					TraceGuard.TraceMessage("#D118DD8#-5 ProcessUnparsedOutput: number of messages in DataTable is " + DynamicErrorListControl.Instance.Plog.NumberOfRows, TraceEventType.Information);
				}
				catch (Exception ex)
				{
					Utility.ProcessInternalError(ex, PluginInstance.GetProjectGroupFilename());
				}
			}
		}

		/// <summary>
		/// Works only when the list is not empty and Utils.IsUnrealEngineSolution accepts the
		/// solution. Each message is checked against every solution suppress file, using the
		/// solution file name without extension as the project name. Matches are marked retired,
		/// and the files that actually list them are recorded. The same list is returned, changed
		/// in place.
		/// </summary>
		public List<ErrorInfo> FilterMessagesFromSolutionSuppressFile(List<ErrorInfo> partialParsedOutput)
		{
			string projectGroupFilename = PluginInstance.GetProjectGroupFilename();
			if (partialParsedOutput.Count > 0 && Utils.IsUnrealEngineSolution(projectGroupFilename))
			{
				var solutionSuppressPaths = PluginInstance.GetSolutionSuppressPaths();
				// Iterates over a copy, so the loop does not depend on later changes to the list.
				foreach (var ei in partialParsedOutput.ToList())
				{
					var messagesBase = RetiredMessageBase;

					bool hasAnyPrimaryProjectSuppressFile;
					// The primary-mark cache is refreshed once for every message, with the
					// solution suppress paths as both inputs.
					SuppressionUtils.UpdatePrimaryMarkSuppressFilesCache(
						messagesBase, solutionSuppressPaths, out hasAnyPrimaryProjectSuppressFile, solutionSuppressPaths.ToArray()
					);

					var actuallySuppresPaths = new HashSet<string>(EnvironmentUtils.OSDependentPathComparer);
					foreach (var suppressPath in solutionSuppressPaths)
					{
						var projectName = Path.GetFileNameWithoutExtension(projectGroupFilename);

						if (messagesBase.ContainsMessage(suppressPath, ei, projectName, true))
						{
							ei.IsRetired = true;
							if (messagesBase.ContainsMessageInSuppressFile(suppressPath, ei, projectName))
							{
								actuallySuppresPaths.Add(suppressPath);
							}
						}
					}

					var suppressPathsArray = actuallySuppresPaths.ToArray();
					DynamicErrorListControl.Instance.AddSuppressPathsForMessagesFromTableIfExistsToDisplayedSuppressFilesMemoryCache(suppressPathsArray);
					DynamicErrorListControl.Instance.Plog.AddSuppressFilesForErrorInfoToCache(ei, suppressPathsArray);
				}
			}
			return partialParsedOutput;
		}

		/// <summary>
		/// Flags new messages for a hidden window. It sets the modified mark: one file or an
		/// incremental log gives not modified, and more than one file with rows gives modified.
		/// With zero files, the mark is left as it is. It then updates the tray, notes when all
		/// groups are disabled, and may add a "nothing found" or "aborted" line. Last, it clears
		/// the per-run caches and saves the suppress projects.
		/// </summary>
		public void PerformPostAnalysisActions(bool runFromCommandLine, int numberOfProcessedFiles, bool isIncremental, bool analysisWasAborted)
		{
			if (!EVBENORWindowIsVisible && DynamicErrorListControl.Instance.VisibleRowsCount > 0)
			{
				HasNewMessages = true;
				PluginInstance.UpdateEVBENORWindowPaneTitleAndIconForNewMessages();
			}

			var rowsCount = DynamicErrorListControl.Instance.Plog.FilteredRowsCount;

			if (numberOfProcessedFiles == 1 || CurrentLogIsIncremental)
			{
				DynamicErrorListControl.Instance.LogModified = false;
			}
			else if (numberOfProcessedFiles > 1 && rowsCount > 0)
			{
				DynamicErrorListControl.Instance.LogModified = true;
			}

			DynamicErrorListControl.Instance.tray_EVBENOR.HideIcon();

			// The tray notification appears only for interactive, non-test runs with visible rows
			// while the window is hidden.
			if (SettingsManager.Instance.Settings.ShowEVBENORTrayIcon && DynamicErrorListControl.Instance.VisibleRowsCount > 0 && !runFromCommandLine && !Utility.GUITestMode && !EVBENORWindowIsVisible)
				DynamicErrorListControl.Instance.UpdateTrayNotification();

			var AllGroupsDisabled = SettingsManager.Instance.Settings.Disable64BitAnalysis
				&& SettingsManager.Instance.Settings.DisableCSAnalysis
				&& SettingsManager.Instance.Settings.DisableOPAnalysis
				&& SettingsManager.Instance.Settings.DisableGAAnalysis
				&& SettingsManager.Instance.Settings.DisableGAAnalysisCs
				&& SettingsManager.Instance.Settings.DisableMISRAAnalysis
				&& SettingsManager.Instance.Settings.DisableOWASPAnalysis
				&& SettingsManager.Instance.Settings.DisableAUTOSARAnalysis
				&& SettingsManager.Instance.Settings.DisableOWASPAnalysisCs
				&& SettingsManager.Instance.Settings.DisableOPAnalysisCs;

			#region AllGroupsDisabled
			if (AllGroupsDisabled)
				Utility.LogMessageFromExtension(string.Empty,  Resources.AllGroupsDisabled, string.Empty);
			#endregion
			#region RowCount == 0 || (RowsCount == 1 && RenewMessage is present)

			// Treats the list as empty of real findings when it has no rows. The same holds for
			// one row that is the renew notice (with a valid registration) or the C# subprocess
			// notice, and for two rows that are both of these. For example, one renew notice under
			// a valid license still gives "no messages found".
			bool condition;
			switch (rowsCount)
			{
				case 0:
					condition = true;
					break;
				case 1: 
					condition = 
						(DynamicErrorListControl.Instance.Plog.RenewMessageIsPresent &&
						SettingsManager.Instance.LicenseInfo.RegistrationState == LicenseInfo.RegistrationStates.Valid) ||
						DynamicErrorListControl.Instance.Plog.StartingPvsCSharpAnalyzerSubprocessMessageIsPresent;
					break;
				case 2:
					condition =
						(DynamicErrorListControl.Instance.Plog.RenewMessageIsPresent &&
						SettingsManager.Instance.LicenseInfo.RegistrationState == LicenseInfo.RegistrationStates.Valid) &&
						DynamicErrorListControl.Instance.Plog.StartingPvsCSharpAnalyzerSubprocessMessageIsPresent;
					break;
				default:
					condition = false;
					break;
			}
			#endregion
			#region Message to user.
			// The transient line is only for interactive, non-incremental runs with at least one
			// group enabled. It says "aborted" when the loop was broken by a stop, a close or a
			// shutdown.
			if (!runFromCommandLine && !isIncremental &&
				condition &&
				!AllGroupsDisabled
				)
			{
				var transientMessage = !analysisWasAborted ? Resources.NoMessagesFound : Resources.AnalysisWasAborted;
				DynamicErrorListControl.Instance.AppendTransientMessageToErrorList(transientMessage);
			}
			#endregion

			ClearChaches();

			//Save all projects which needs to be saved in the part of the current analysis
			RetiredMessageBase.SaveAllProjects();
		}
		/// <summary>
		/// Offers to save a modified report first; Cancel ends the load. With no path given, a file
		/// dialog picks one. A path passed in is always loaded as a plog or JSON report. Loading
		/// runs on another thread, after best warnings are turned off.
		/// </summary>
		public void LoadLog(string logPath, bool isReloadReport = false)
		{
			try
			{
				if (DynamicErrorListControl.Instance == null) return;
				string filePath;
				bool isUnparsedLog = false;

				if (!LogModificationCheck(LogModificationCheckType.OnLoad, isReloadReport))
					return;

				if (string.IsNullOrEmpty(logPath))
				{
					System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
					openFileDialog1.AddExtension = true;
					// The default extension is set without its leading dot.
					openFileDialog1.DefaultExt = PlogFileExtensionUtils.PlogExtension.Substring(1);
					openFileDialog1.Filter = PlogFileExtensionUtils.PlogOpenFileDialogFilter;
					if (SettingsManager.Instance.Settings.UseSolutionFolderAsInitial)
						openFileDialog1.InitialDirectory = string.IsNullOrEmpty(DynamicErrorListControl.Instance.CurrentLogDirectory) ? PluginInstance.GetProjectGroupDirectory() : DynamicErrorListControl.Instance.CurrentLogDirectory;
					if (openFileDialog1.ShowDialog() != DialogResult.OK)
						return;
					filePath = openFileDialog1.FileName;
					string logPathExtension = Path.GetExtension(filePath);

					// A file chosen in the dialog whose extension is neither the plog nor the JSON
					// one, including no extension, is parsed as raw analyzer output.
					if (logPathExtension != null && !logPathExtension.Equals(PlogFileExtensionUtils.PlogExtension, StringComparison.InvariantCultureIgnoreCase)
						&& !logPathExtension.Equals(PlogFileExtensionUtils.JsonLogExtension, StringComparison.InvariantCultureIgnoreCase))
						isUnparsedLog = true;
				}
				else
				{
					filePath = logPath;
				}

				DynamicErrorListControl.Instance.UnchekedBestWarnings(false);
				Utility.RunCommandInThreadWithParam(!isUnparsedLog ?
					new ParameterizedThreadStart(DynamicErrorListControl.Instance.LoadPLog) :
					new ParameterizedThreadStart(LoadUnparsedLog), filePath, false);
			}
			catch (Exception ex)
			{
				Utility.ProcessInternalError(ex, PluginInstance.GetProjectGroupFilename());
			}
		}
		/// <summary>
		/// If the error list does not exist yet, it brings the tool window to the front and checks
		/// every second until the list exists, blocking the caller. The result is whatever
		/// SaveXMLLog returns.
		/// </summary>
		public bool SaveLog(string param, SaveDialogType saveDialogType = SaveDialogType.File)
		{
			if (DynamicErrorListControl.Instance == null)
			{
				PluginInstance.BringEVBENORToolWindowToFront();
				while (DynamicErrorListControl.Instance == null)
				{
					Thread.Sleep(1000);
				}
			}
			return DynamicErrorListControl.Instance.SaveXMLLog(param, saveDialogType);
		}

		public bool SaveCurrentLog()
		{
			// Passes the current report file, or an empty path when there is no error list yet.
			return SaveLog(DynamicErrorListControl.Instance == null ? string.Empty : DynamicErrorListControl.Instance.CurrentLogFile, SaveDialogType.File);
		}

		/// <summary>
		/// Returns true when the caller may go on. With no list, an unmodified report or the "No"
		/// save setting, it goes on without asking. For OnFileProcessing with a current file and
		/// the "Yes" setting, it saves silently. Otherwise it asks Yes/No/Cancel: Cancel stops, and
		/// Yes saves first. OnShutwown asks only Yes/No and always goes on. In the incremental
		/// branch, Cancel stops, and for OnIncremental it also turns incremental analysis off.
		/// </summary>
		public bool LogModificationCheck(LogModificationCheckType mode, bool isReloadReport = false)
		{
			if (DynamicErrorListControl.Instance == null || !DynamicErrorListControl.Instance.LogModified)
				return true;

			if (SettingsManager.Instance.Settings.SaveModifiedLog == SaveModifiedLogStates.No)
				return true;

			if (!Instance.CurrentLogIsIncremental)
			{
				if (mode == LogModificationCheckType.OnFileProcessing || mode == LogModificationCheckType.OnLoad )
				{
					// The mode check limits silent saving to OnFileProcessing, so loading a report
					// always asks.
					if (mode != LogModificationCheckType.OnLoad && !String.IsNullOrEmpty(DynamicErrorListControl.Instance.CurrentLogFile) && SettingsManager.Instance.Settings.SaveModifiedLog == SaveModifiedLogStates.Yes)
					{
						SaveCurrentLog();
						return true;
					}

					var result = Utility.QuestionMessage2(Resources.SaveModifiedLog);

					if (result == DialogResult.Cancel) return false;
					if (result == DialogResult.Yes)
					{
						// When reloading a report, the save gets an empty path instead of the
						// current report file.
						if (isReloadReport)
							SaveLog(string.Empty, SaveDialogType.File);
						else
							SaveCurrentLog();
						return true;
					}
				}
				else if (mode == LogModificationCheckType.OnShutwown)
				{
					if (Utility.QuestionMessage(Resources.SaveModifiedLog) == DialogResult.Yes)
					{
						SaveCurrentLog();
						return true;
					}
				}
			}

			else if (mode == LogModificationCheckType.OnIncremental)
			{
				var result = Utility.QuestionMessageWithTitle(Resources.SaveModifiedLogIncremental, Resources.IncrementalStarting);
				if (result == DialogResult.Yes)
				{
					SaveCurrentLog();
				}
				else if (result == DialogResult.Cancel)
				{
					// Turning incremental analysis off is saved to settings, and its menu item is
					// disabled, before false is returned.
					SettingsManager.Instance.Settings.IncrementalAnalysis = false;
					SettingsManager.Instance.Save("");
					PluginInstance.DisableIncrementalAnalysisMenuItem();
					return false;
				}
			}
			else if (mode == LogModificationCheckType.MSBuild)
			{
				var result = Utility.QuestionMessageWithTitle(Resources.SaveModifiedLogMSBuild, EnvironmentUtils.GetAppName());
				if (result == DialogResult.Yes)
				{
					SaveCurrentLog();
				}
				else if (result == DialogResult.Cancel)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Downloads and deserializes the update description with a 5 s timeout. The loop ends only
		/// when RequestProcessed is set. On an HTTP 407 it discards stored proxy credentials that
		/// came from the store and leaves the next step to HandleProxy. Other web errors and any
		/// other failure end with null; non-web failures also show an error.
		/// </summary>
		ApplicationUpdate LoadSiteFile()
		{
			ApplicationUpdate update = new ApplicationUpdate();
			System.Xml.Serialization.XmlSerializer serializer = null;
			try
			{
				serializer = new System.Xml.Serialization.XmlSerializer(typeof(ApplicationUpdate));
			}
			catch (Exception)
			{
			}
			Uri adress = null;

			using (var proxyWithAuthenticationData = new ProxyWithAuthenticationData
			{
				RequestProcessed = false,
				CredentialsFromStoreObtained = false,
				NeedToSaveCredentials = false,
				ProxyUri = null
			})
			{
				while (!proxyWithAuthenticationData.RequestProcessed)
				{
					try
					{
						WebClientWithTimeout wClient = new WebClientWithTimeout(5000);
						// A proxy with stored credentials is used only when both a stored
						// credential target and a proxy URI are present.
						if (proxyWithAuthenticationData.CredentialInStore.Target != null && proxyWithAuthenticationData.ProxyUri != null)
						{
							WebProxy wProxy = new WebProxy()
							{
								Credentials = new NetworkCredential(proxyWithAuthenticationData.CredentialInStore.Username, proxyWithAuthenticationData.CredentialInStore.Password),
								Address = proxyWithAuthenticationData.ProxyUri,
							};
							wClient.Proxy = wProxy;
						}

						adress = EnvironmentUtilsSpecific.GetUpdateUri();
						Stream stream = wClient.OpenRead(adress);
						update = (ApplicationUpdate)serializer.Deserialize(stream);
						// Credentials are saved only after a successful download.
						if (proxyWithAuthenticationData.NeedToSaveCredentials) proxyWithAuthenticationData.CredentialInStore.Save();
						proxyWithAuthenticationData.RequestProcessed = true;

					}
					catch (System.Net.WebException e)
					{
						if (!String.IsNullOrWhiteSpace(e.Status.ToString()))
						{
							// A proxy authentication request is recognised by "(407)" in the
							// exception message.
							if (e.Message.Contains("(407)"))
							{
								if (proxyWithAuthenticationData.CredentialsFromStoreObtained)
									proxyWithAuthenticationData.DeleteAndResetState();
								if (!proxyWithAuthenticationData.HandleProxy(adress, Utility.ProxyRequestHandler))
									update = null;
							}
							else
							{
								proxyWithAuthenticationData.RequestProcessed = true;
								update = null;
							}
						}
						else
						{
							update = null;
							proxyWithAuthenticationData.RequestProcessed = true;
						}
					}
					catch (Exception e)
					{
						Utility.ErrorMessage(e.Message, "EVBENOR-Studio Updater");
						update = null;
						proxyWithAuthenticationData.RequestProcessed = true;
					}
				}
				return update;
			}
		}

		/// <summary>
		/// Returns null when the download failed. A compatibility value other than "1" returns the
		/// current version, so the comparison in NeedUpdate finds no update.
		/// </summary>
		Version GetSiteVersion()
		{
			Version result = GetCurrentVersion();
			ApplicationUpdate update = LoadSiteFile();
			if (update == null)
				return null;
			if (update.CompatibilityVersion != "1")
				return result;
			result = new Version(update.Version);
			return result;
		}

		public static Version GetCurrentVersion()
		{
			Version result;
			result = EnvironmentUtilsSpecific.ProductVersion;
			return result;
		}

		/// <summary>
		/// The minor part is always padded to two digits, and the build part is added only when it
		/// is positive. For example, 7.5 with build 0 gives "7.05", and 7.12 with build 3 gives
		/// "7.12.3".
		/// </summary>
		string VersionToString(Version v)
		{
			string result = string.Empty;

			if (v.Build <= 0)
				result = v.Major.ToString() + "." + v.Minor.ToString("00");
			else
				result = v.Major.ToString() + "." + v.Minor.ToString("00") + "." + v.Build.ToString();

			return result;
		}
		/// <summary>
		/// An automatic check first runs the version mismatch check, then stops if checking is
		/// disabled or was already done. A check from the menu always runs and reports its result.
		/// If the site version is newer and the user accepts, the updater is copied to the temp
		/// folder and started. A "/proxy=" argument is added when the default proxy does not bypass
		/// the update URI. It returns true only when the updater was started.
		/// </summary>
		public bool NeedUpdate(bool CheckFromMenu)
		{
			if (!CheckFromMenu)
			{
				CheckMismatchVersion();
				if (!SettingsManager.Instance.Settings.CheckForNewVersions)
					return (false);
				if (AlreadyUpdateChecked)
					return (false);
			}
			AlreadyUpdateChecked = true;
			Version current = GetCurrentVersion();
			Version siteVersion = GetSiteVersion();
			if (siteVersion == null)
			{
				if (!CheckFromMenu) return (false);
				Utility.InformationMessage(Resources.NoConnectionFound);
				return false;
			}

			if (current < siteVersion)
			{
				string additionalMessage = CustomResources.Get("AdditionalUpdateMessage");
				if (Utility.InformationMessageYesNo(String.Format(String.IsNullOrEmpty(additionalMessage) ? Resources.NeedForUpdate : Resources.NeedForUpdate + "\n" + additionalMessage, VersionToString(current), VersionToString(siteVersion))) == DialogResult.Yes)
				{
					var updaterFilename = Resources.UpdaterFilename;
					var moduleDirectory = EnvironmentUtilsSpecific.GetModuleDirectory();

					var updatereSourcedirPath = moduleDirectory + Path.DirectorySeparatorChar + updaterFilename;
					var updatereDestdirPath = Path.GetTempPath() + Path.DirectorySeparatorChar + updaterFilename;
					File.Copy(updatereSourcedirPath, updatereDestdirPath, true);

					var updateUri = EnvironmentUtilsSpecific.GetUpdateUri();
					Process updater = new Process();
					updater.StartInfo.FileName = updatereDestdirPath;
					if (WebRequest.DefaultWebProxy != null && !WebRequest.DefaultWebProxy.IsBypassed(updateUri))
					{
						Uri proxy = WebRequest.DefaultWebProxy.GetProxy(updateUri);
						// Authority supplies the proxy as host and port, without a scheme.
						updater.StartInfo.Arguments = "/proxy=" + proxy.Authority;
						updater.StartInfo.UseShellExecute = false;
					}
					updater.Start();
					return true;
				}
			}
			else if (CheckFromMenu)
			{
				Utility.InformationMessage(string.Format(Resources.NoNeedForUpdate, VersionToString(current)));
				return false;
			}
			return false;
		}

		/// <summary>
		/// A path starting with "|?|" is resolved against the active source tree root. If that file
		/// is missing, the user can fix the root, either by opening a project or by choosing a
		/// folder that is saved as SourceTreeRoot. A declined prompt or a cancelled folder choice
		/// returns false. Any path that resolves to an existing file is written back through ref,
		/// and true is returned. An empty or whitespace path returns false; a null path throws on
		/// Trim.
		/// </summary>
		public bool CheckRelativePathCorrectness(ref string path, string messageForDialog)
		{
			string tmpPath = String.Empty;

			if (String.IsNullOrEmpty(path.Trim()))
				return false;

			PluginInstance.GetProjectGroupDirectory();

			if (path.StartsWith("|?|", StringComparison.InvariantCultureIgnoreCase))
			{
				string activeSourceTreeRoot;
				activeSourceTreeRoot = PathUtilsSpecific.GetActiveSourceTreeRoot(PluginInstance.GetProjectGroupFilename(), SettingsManager.Instance.Settings, PluginInstance.IsUseSolutionDirAsSourceTreeRoot(), false);
				tmpPath = PathUtils.TransformPathToAbsolute(path, activeSourceTreeRoot);

				if (!File.Exists(tmpPath))
				{
					string additionalMessageForDialog = string.Empty;
					string pathToSourceTreeRoot = PathUtilsSpecific.GetActiveSourceTreeRoot(PluginInstance.GetProjectGroupFilename(), SettingsManager.Instance.Settings, PluginInstance.IsUseSolutionDirAsSourceTreeRoot(), false).Trim();
					if (SettingsManager.Instance.Settings.UseSolutionDirAsSourceTreeRoot)
						additionalMessageForDialog = Resources.RelativeMarkerAsSolutionIncorrect;
					else if (String.IsNullOrEmpty(pathToSourceTreeRoot))
						additionalMessageForDialog = Resources.RelativeMarkerAbsent;
					else
						additionalMessageForDialog = String.Format(Resources.RelativeMarkerIncorrect, pathToSourceTreeRoot);

					if (Utility.QuestionMessage(messageForDialog + Environment.NewLine + additionalMessageForDialog) == DialogResult.Yes)
					{
						if (SettingsManager.Instance.Settings.UseSolutionDirAsSourceTreeRoot)
						{
							ObmeRix.AppInstance.ExecuteDTECommand("File.OpenProject");
							tmpPath = PathUtils.TransformPathToAbsolute(path, activeSourceTreeRoot);
						}
						else
						{
							var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
							folderBrowserDialog.ShowNewFolderButton = false;
							var owner = PluginInstance.GetParent();
							// While the folder dialog is open, modeless IDE windows are disabled.
							// If that call fails, the dialog is shown without an owner, and
							// modeless windows are not enabled again afterwards.
							if (ObmeRix.UIShell != null)
							{
								var result = ObmeRix.UIShell.EnableModeless(0);
								if (result != 0) owner = null;
							}
							var dr = folderBrowserDialog.ShowDialog(owner);
							if (ObmeRix.UIShell != null && owner != null)
							{
								ObmeRix.UIShell.EnableModeless(1);
							}
							if (dr == DialogResult.OK)
							{
								SettingsManager.Instance.Settings.SourceTreeRoot
									= activeSourceTreeRoot = folderBrowserDialog.SelectedPath + Path.DirectorySeparatorChar;
								SettingsManager.Instance.Save("");
								tmpPath = PathUtils.TransformPathToAbsolute(path, activeSourceTreeRoot);
							}
							else
								return false;
						}
					}
					else
						return false;
				}
				else
				{
					path = tmpPath;
					return true;
				}
			}
			else
				tmpPath = path;

			if (!File.Exists(tmpPath))
			{
				int tmpItem;
				string message = String.Format(Resources.FIleDoesNotExist, tmpPath);
				// A path that parses as an integer gets the trial-results message instead of the
				// missing-file one.
				if (Int32.TryParse(tmpPath, out tmpItem))
					message = Resources.TrialResultsObfuscated;
				Utility.InformationMessage(message);
				return false;
			}
			path = tmpPath;
			return true;
		}
		/// <summary>
		/// Builds the prompt with the relative marker removed from the path. It returns false when
		/// the path does not resolve; otherwise it returns the result of opening and navigating in
		/// the IDE.
		/// </summary>
		public bool OpenRelativePathAndPerformNavigation(string path, int line, int column, int[] hightLightLines=null)
		{
			bool result = false;

			if (CheckRelativePathCorrectness(ref path, String.Format(Resources.RelativeMarkerPresent, "file", path.Replace("|?|", String.Empty))))
			{
				result = PluginInstance.OpenFileInIDEAndNavigateTo(path, line, column, hightLightLines);
			}

			return result;
		}
		/// <summary>
		/// Runs only once per process. It shows the checkable message box only when the product
		/// version is newer than the short version from EnvironmentUtils.
		/// </summary>
		private static void CheckMismatchVersion()
		{
			if (_IsShowMessageMismatchVersion) return;
			_IsShowMessageMismatchVersion = true;
			string IncorrectPluginVersionChecedType = "{7881C5A8-11A5-42D3-AB25-E02D698C805B}";
			var settingsVersion = EnvironmentUtils.GetShortCurrentVersion();
			if (EnvironmentUtilsSpecific.ProductVersion > settingsVersion)
			{
				using (var dlg = new UI.CheckableMessageBox.CheckableMessageBox(String.Format(Resources.IncorrectPluginVersion, settingsVersion, EnvironmentUtilsSpecific.ProductVersion), IncorrectPluginVersionChecedType))
					dlg.ShowDialogIfNecessary();
			}
		}

		/// <summary>
		/// A single shared instance per run. The progress task creates it, the AnalysisStageChanged
		/// handler rewrites it, and FileAnalyzed reads it. DateTime marks the start of the current
		/// stage for the time estimates.
		/// </summary>
		private class ProgressData
		{
			public DateTime DateTime;
			public int TotalFilesCount;
			public AnalysisStage AnalysisStage;

			public ProgressData(DateTime dateTime, int totalFilesCount, AnalysisStage analysisStage)
			{
				DateTime = dateTime;
				TotalFilesCount = totalFilesCount;
				AnalysisStage = analysisStage;
			}
		}

		/// <summary>
		/// These signatures match the dialog methods posted with BeginInvoke, which has to be given
		/// a concrete delegate type.
		/// </summary>
		public delegate void InvokeDelegateParam(int maximum);
		delegate void InvokeDelegateTripleParam(int maximum, long ElapsTime, long EstTime);
		delegate void InvokeDelegateDoubleParam(long ElapsTime, long EstTime);
		delegate void InvokeDelegate();
	}
}
