/*
 * Hosts the analyzer inside Visual Studio as a package. Initialize registers the menu commands,
 * creates the Application helper and subscribes to shell property changes, and
 * OnShellPropertyChange finishes setup once the shell leaves its zombie state. Solution and
 * project events clear three caches: the loaded-projects map, the lazily built map from project
 * path to platform and configuration, and the ProjectEvaluationCache, which is refreshed on a
 * background thread. Later lookups then rebuild these caches from the current solution. Many
 * plugin members simply forward to AppInstance or DTE, while the suppress-file lookups combine the
 * project maps with solution macros. Build-begin and build-done handlers collect modified files
 * and, when the build was not canceled and the output shows no linker errors, start incremental
 * analysis.
 */
using EnvDTE;
using Microsoft.Build.Exceptions;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.Analyzer.Integration;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Logic;
using BelraVex.ObmeRix.Monitoring;
using BelraVex.ObmeRix.Mru;
using BelraVex.ObmeRix.PendingLogMonitoring;
using BelraVex.ObmeRix.Settings;
using BelraVex.ObmeRix.Suppression;
using BelraVex.ObmeRix.UI;
using BelraVex.ObmeRix.UI.About;
using BelraVex.ObmeRix.UI.DynamicErrorList;
using BelraVex.ObmeRix.UI.FileLoadingProgressForm;
using BelraVex.ObmeRix.UI.MessageBox;
using BelraVex.ObmeRix.UI.OptionsPages;
using BelraVex.ObmeRix.UI.OptionsPages.CommonPages;
using BelraVex.ObmeRix.UI.OptionsPages.CPPCommonPages;
using BelraVex.ObmeRix.UI.OptionsPages.Specific;
using BelraVex.ObmeRix.UI.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Process = System.Diagnostics.Process;
using Thread = System.Threading.Thread;

namespace BelraVex.ObmeRix
{
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[InstalledProductRegistration("#110", "#112", "7.20.63382.3731", IconResourceID = 400)]
	[ProvideLoadKey("Standard", "7.20", "EVBENOR-Studio", "EVBENOR-Studio LLC", 100)]

	[ProvideMenuResource("Menus.ctmenu", 1)]
	[ProvideOptionPage(typeof(OptionsPageRegistration), "EVBENOR-Studio", "Registration", 113, 114, false)]
	[ProvideOptionPage(typeof(OptionsPageCommon), "EVBENOR-Studio", "CommonAnalyzerSettings", 113, 118, false)]
	[ProvideOptionPage(typeof(OptionsPageDetectableErrorsCpp), "EVBENOR-Studio", "DetectableErrors (C++)", 113, 119, false)]
	[ProvideOptionPage(typeof(OptionsPageDetectableErrorsCs), "EVBENOR-Studio", "DetectableErrors (C#)", 113, 126,
	   false)]
	[ProvideOptionPage(typeof(OptionsPageMessageSuppression), "EVBENOR-Studio", "KeywordMessageFiltering", 113, 120,
	   false)]
	[ProvideOptionPage(typeof(OptionsPageDontCheckFiles), "EVBENOR-Studio", "ExcludeFilesFromAnalysis", 113, 121,
	   false)]
	[ProvideOptionPage(typeof(OptionsPageSpecific), "EVBENOR-Studio", "SpecificAnalyzerSettings", 113, 123, false)]
	[ProvideAutoLoad("{ADFC4E64-0397-11D1-9F4E-00A0C911004F}")]
	[ProvideToolWindow(typeof(DynamicWindowPane), Orientation = ToolWindowOrientation.Right, Style = VsDockStyle.Tabbed, Window = EnvDTE.Constants.vsWindowKindOutput, Transient = true, Width = 500, Height = 250, PositionX = 300, PositionY = 300)]
	[Guid("0fae5799-cec7-406e-bf47-b505e6fd695d")]
	public sealed partial class EVBENORStudio : Package, IVsInstalledProduct, IVsShellPropertyEvents, IVsSolutionEvents, IVsUpdateSolutionEvents3, IPVSStudioPlugin
	{
		// Registration cookie returned by AdviseShellPropertyChanges in Initialize; it identifies
		// this package as the listener for shell property changes such as the zombie-state switch.
		private uint cookie;

		public volatile bool PackageInitializationComplete = false;

		// Serializes the background threads started by ResetProjectEvaluationCache, so that two
		// resets never call ProjectEvaluationCache.SetSolutionAndConfiguration at the same time.
		private readonly object _evaluationResetLocker = new object();

		// Maps a project path, compared case-insensitively, to a (platform, configuration) pair.
		// It stays null until the end of Initialize, so lookups before that point fail; the Lazy
		// defers the solution query to the first read.
		private Lazy<ConcurrentDictionary<string, Tuple<string, string>>> _projectConfigurationsCache;

		// Backing field for CurrentSolutionPath; null means "not yet read from DTE", and event
		// handlers set it back to null to force a fresh read.
		private volatile string _currentSolutionPath;

		// Backing field for CurrentSolutionDirectory; it follows the same null-means-stale rule as
		// _currentSolutionPath.
		private volatile string _currentSolutionDirectory;

		// Starts as true; OnAfterOpenSolution clears the current log file and applies the license
		// check only while this flag is true.
		private volatile bool _deferredLoadingCompleted = true;

		// Name-to-path map of supported projects, rebuilt on demand after any solution or project
		// event clears it.
		private LoadedProjectsCache _loadedProjectsCache;

		public IMSVSProjectEngine CppProjectEngineInstance;

		public static IVsMonitorUserContext MonitorUserContext;
		public static IVsUIShell UIShell;

		public static BelraVex.ObmeRix.Application AppInstance;
		public static OleMenuCommandService MCS;
		public static EVBENORStudio Package;

		// Events
		private DTEEvents m_DTEEvents;

		private SolutionEvents m_SolutionEvents;

		private BuildEvents m_BuildEvents;

		private CommandEvents m_BuildCancelCommandEvents;

		private MruStripMenu _recentLogsMruList;

		private string _recentLogsMruStoragePath;

		private static EnvDTE80.DTE2 m_dte;

		public static volatile DynamicWindowPane EVBENORErrorList_pane;

		// Shutdown counter, raised atomically by DTEEvents_OnBeginShutdown; a nonzero value
		// signals that the IDE is closing.
		public static int WantShutdown;
		public static bool InteractiveMode;
		// Set at build begin and cleared at build done. BuildCancelBeforeExecute reads it to
		// decide whether a cancel command refers to a running build.
		public volatile bool BuildInProgress = false;
		public volatile bool BuildCanceled = false;

		// Map from project to its modified source files, produced by PrepareForIncrementalAnalysis
		// at build begin and read by BuildEvents_OnBuildDone to decide whether incremental
		// analysis runs.
		public static volatile IDictionary<string, IEnumerable<string>> IncrementalProjectsToFilesMap;
		// Map from project name to the first incremental-analysis error reported for it. It is
		// recreated for each Build action, and the ErrorOnProjectProcessing handler adds to it
		// only while it is non-null.
		internal static volatile IDictionary<string, string> ProjectsToIAProcessingErrorsMap;

		// Static, so the reminder offered by LoadEVBENORLogForUEProject appears at most once for
		// each running IDE process, whatever solution is loaded.
		private static bool _isUnrealEngineReminderShowedForThisRunVisualStudio;

		// Action captured in BuildEvents_OnBuildBegin and consulted in BuildEvents_OnBuildDone,
		// because the done handler decides from the begin-time value whether to look for logs or
		// run incremental analysis.
		private vsBuildAction _buildAction;

		public EVBENORStudio()
		{
			Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering constructor for: {0}", new object[] { ToString() }));
			// Registering the instance with ProcessingEngine here, before Initialize runs, lets
			// the engine call back into the plugin (GetParent, caption updates) as soon as the
			// package object exists.
			ProcessingEngine.PluginInstance = this;
			_loadedProjectsCache = new LoadedProjectsCache(this);
		}

		protected override void Initialize()
		{
			// Trace mode is applied before any other step, so every trace message written during
			// initialization already honours the user's setting.
			TraceGuard.SetTraceMode(SettingsManager.Instance.Settings.TraceModeEVBENOR);
			TraceGuard.TraceMessage("EVBENOR-Studio Version: 7.20.63382.3731", TraceEventType.Information);
			TraceGuard.TraceMessage("Entering package initialization", TraceEventType.Information);
			// The static Package must be set before anything reads the DTE or _IVsSolution
			// properties, because both get their services through it.
			Package = this;
			Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering Initialize() of: {0}",
				new object[] { ToString() }));
			base.Initialize();

			CppProjectEngineInstance = new MSVCProjectEngine();

			// Without the menu command service no command can be registered, so initialization
			// reports an internal error and aborts by throwing.
			MCS = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
			if (MCS == null)
			{
				var exception = new InvalidOperationException("Unable to retrieve menu command service.");
				Utility.ProcessInternalError(exception);
				throw exception;
			}

			// Each AddCommand call binds a command ID in the package's command set to its handler;
			// two further registrations near the end of this method reuse the ProcessSelectedItems
			// and ProcessSolution handlers for other IDs.
			AddCommand(257, ProcessCurrentFile);
			AddCommand(266, ProcessOpenFiles);
			AddCommand(258, ProcessCurrentProject);
			AddCommand(259, ProcessSolution);
			AddCommand(310, ProcessSelectedItems);
			AddCommand(260, ShowOptions);
			AddCommand(265, ShowRegistration);
			AddCommand(307, ResetSettingstoDefaults);
			AddCommand(297, ResetErrorstoDefaults);
			AddCommand(308, ExportConfig);
			AddCommand(309, ImportConfig);
			AddCommand(261, LoadLog);
			AddCommand(262, SaveLog);
			AddCommand(263, SaveCurrentLog);
			AddCommand(264, SaveHtmlLog);
			AddCommand(4499, ShowRetiredMessageWizzard);
			AddCommand(4502, EnableIncrementalAnalysis);
			AddCommand(4503, DisableIncrementalAnalysis);

			// The CWE and SAST display toggles get a BeforeQueryStatus handler that copies the
			// current setting into the check mark, so each click handler can flip the value by
			// negating cmd.Checked.
			var showCweMenuItem = AddCommand(4505, EnableCweDisplay);
			showCweMenuItem.BeforeQueryStatus += EnableCweCommand_BeforeQueryStatus;
			var showSastMenuItem = AddCommand(4608, EnableSASTDisplay);
			showSastMenuItem.BeforeQueryStatus += EnableSASTCommand_BeforeQueryStatus;

			AddCommand(291, ShowDocumentationPdf);
			AddCommand(292, ShowDocumentationHtml);
			AddCommand(322, ShowDocumentationOutput);
			AddCommand(294, AskSupport);
			AddCommand(305, TestGUI);
			AddCommand(306, CheckForUpdate);
			AddCommand(327, About);
			AddCommand(304, ShowDynamicErrorList);

			AddCommand(295, NavigateToNext);
			AddCommand(296, NavigateToPrev);
			AddCommand(328, MarkMessagesAsFalseAlarms);
			AddCommand(329, UnMarkMessagesAsFalseAlarms);
			AddCommand(336, AddMessagesToSuppress);
			AddCommand(337, RemoveMessagesFromSuppress);
			AddCommand(338, MarkMessagesAsImportant);

			// A hidden command with no handler serves as the root item to which the recent-logs
			// MRU list attaches its entries.
			var cmd = AddCommand(4357, null);
			cmd.Visible = false;

			CommandManager.EnableCommands(true);

			AppInstance = new BelraVex.ObmeRix.Application();
			UIShell = (IVsUIShell)GetService(typeof(SVsUIShell));
			MonitorUserContext = (IVsMonitorUserContext)GetService(typeof(SVsMonitorUserContext));

			MenuCommand cmdIncrementalAnalysisOn = MCS.FindCommand(
				new CommandID(GuidList.guidEVBENORStudioCmdSet, 4502));
			MenuCommand cmdIncrementalAnalysisOff = MCS.FindCommand(
				new CommandID(GuidList.guidEVBENORStudioCmdSet, 4503));

			var shell = GetService(typeof(SVsShell)) as IVsShell;
			if (shell != null)
			{
				// Subscribing makes the shell call OnShellPropertyChange, which completes
				// initialization when the zombie state ends.
				ErrorHandler.ThrowOnFailure(shell.AdviseShellPropertyChanges(this, out cookie));
			}

			if (cmdIncrementalAnalysisOn != null && cmdIncrementalAnalysisOff != null)
			{
				cmdIncrementalAnalysisOn.Enabled = cmdIncrementalAnalysisOff.Enabled = true;
				// The assignment inside the expression sets the "on" item's check mark from the
				// setting and then gives the "off" item the opposite mark, so exactly one of the
				// two is checked.
				cmdIncrementalAnalysisOff.Checked = !(cmdIncrementalAnalysisOn.Checked = SettingsManager.Instance.Settings.IncrementalAnalysis);
			}

			OleMenuCommand analyzeFileOrFolderMenuItem = AddCommand(325,
													 ProcessSelectedItems);
			OleMenuCommand analyzeSolutionMenuItem =
				AddCommand(326, ProcessSolution);
			analyzeFileOrFolderMenuItem.BeforeQueryStatus += AnalyzewithEVBENORStudio_BeforeQueryStatus;
			analyzeSolutionMenuItem.BeforeQueryStatus += AnalyzewithEVBENORStudioSln_BeforeQueryStatus;

			string rootPath = SettingsManager.Instance.SettingsStorageRoot;
			// The MRU file sits under the settings storage root; the MruStripMenu below keeps at
			// most 10 recent log paths.
			_recentLogsMruStoragePath = rootPath + Path.DirectorySeparatorChar + "RecentLogsVS.mru";
			var mruItemFactory = new OleMruMenuItemFactory(MCS, 8192);
			_recentLogsMruList = new MruStripMenu(
				new OleMruRootItem(cmd, MCS, mruItemFactory),
				MruItemClickedEventHandler,
				new FileInfo(_recentLogsMruStoragePath),
				10,
				mruItemFactory
			);

			// Normally the load runs under a mutex named by the MD5 hash of the storage path,
			// which serializes access to the MRU file. When HasFIPSException is set, that
			// hash-named mutex is skipped and the file is read directly.
			if (EnvironmentUtils.HasFIPSException)
			{
				_recentLogsMruList.LoadFromFileStorage();
			}
			else
			{
				EnvironmentUtils.ExecuteSynchronousOperationThroughMutex(() =>
				{
					_recentLogsMruList.LoadFromFileStorage();
				}, _recentLogsMruStoragePath.GetMD5(), true);
			}

			SuppressionUtils.SeveralSuppressFilesFound += (sender, e) =>
			{
				Utility.LogMessageFromExtensionInBackground(string.Empty, e.Message, e.ProjectName);
			};

			// Only the first error per project is kept; later errors for the same project are
			// dropped. No error is stored until PrepareForIncrementalAnalysis has created the map.
			IncrementalAnalysisManager.ErrorOnProjectProcessing += (sender, e) =>
			{
				if ((ProjectsToIAProcessingErrorsMap != null) && (!ProjectsToIAProcessingErrorsMap.ContainsKey(e.ProjectName)))
				{
					ProjectsToIAProcessingErrorsMap.Add(e.ProjectName, e.ErrorMessage);
				}
			};

			// Creates the first Lazy for the project configuration cache.
			// GetConfigurationForProject and GetSuppressFilePathsForProject read its Value, so it
			// must exist before they are used.
			ResetProjectConfigurationsCache();
		}
		public int OnShellPropertyChange(int propid, object var)
		{
			// Only the zombie property matters. Its change to false means the shell has finished
			// starting, which is when the remaining setup and the error list window can be
			// created.
			if ((int)__VSSPROPID.VSSPROPID_Zombie == propid)
			{
				bool isZombie = (bool)var;

				if (!isZombie)
				{
					FinishInitialization();
					InitializeErrorListWindow();
				}
			}

			return VSConstants.S_OK;
		}

		public void AssignDynamicErrorListEvents()
		{
			DynamicErrorListControl.Instance.LogLoaded += LogLoadedOrSavedEventHandler;
			DynamicErrorListControl.Instance.LogSaved += LogLoadedOrSavedEventHandler;
		}

		public bool CheckFolderViewMode()
		{
			bool detected = false;

			return detected;
		}

		// Replaces the Lazy only when it is missing or has already been evaluated. A Lazy that has
		// not run yet is kept, because its first read will query the current solution anyway.
		private void ResetProjectConfigurationsCache()
		{
			if ((_projectConfigurationsCache == null) || (_projectConfigurationsCache.IsValueCreated))
			{
				_projectConfigurationsCache =
					new Lazy<ConcurrentDictionary<string, Tuple<string, string>>>(GetProjectConfigurations);
			}
		}

		public int OnBeforeActiveSolutionCfgChange(IVsCfg pOldActiveSlnCfg, IVsCfg pNewActiveSlnCfg)
		{
			return VSConstants.S_OK;
		}

		// Builds the cache behind _projectConfigurationsCache from the active solution
		// configuration. It returns an empty map when the platform, configuration or solution path
		// is blank, for example when no solution is open.
		private ConcurrentDictionary<string, Tuple<string, string>> GetProjectConfigurations()
		{
			using (new TraceGuard(MethodBase.GetCurrentMethod().Name, TraceEventType.Verbose))
			{
				string platform, configuration;
				GetActiveConfigurationAndPlatform(out platform, out configuration);
				string solution = GetProjectGroupFilename();

				TraceGuard.TraceMessage(() => string.Format("{0}|{1}|{2}", platform, configuration, solution), TraceEventType.Verbose);

				var result = new ConcurrentDictionary<string, Tuple<string, string>>(StringComparer.OrdinalIgnoreCase);

				if (string.IsNullOrWhiteSpace(platform)
					|| string.IsNullOrWhiteSpace(configuration)
					|| string.IsNullOrWhiteSpace(solution))
				{
					TraceGuard.TraceMessage("No project configurations retrieved.", TraceEventType.Verbose);
					return result;
				}

				IDictionary<string, Tuple<string, string, string>> projectConfigurationsDictionary;
				int configCount;
				// ProjectEvaluationCache returns a triple for each project; only the first two
				// items are kept as (platform, configuration), the order that
				// GetConfigurationForProject reads back.
				projectConfigurationsDictionary = ProjectEvaluationCache.GetProjectsFromSolution(solution,
					platform,
					configuration, out configCount);

				foreach (var projectConfig in projectConfigurationsDictionary)
				{
					TraceGuard.TraceMessage(
						() =>
							"Retrieved configuration: " +
							string.Format("{0}|{1}|{2}", projectConfig.Key, projectConfig.Value.Item1, projectConfig.Value.Item2),
						TraceEventType.Verbose);

					var newVal = new Tuple<string, string>(projectConfig.Value.Item1, projectConfig.Value.Item2);
					// Keys are compared case-insensitively, so two entries whose paths differ only
					// in letter case collapse into one, and the later entry wins.
					result.AddOrUpdate(projectConfig.Key, newVal, (key, oldVal) => newVal);
				}
				return result;
			}
		}

		// A configuration switch invalidates every cached project mapping and evaluation, since
		// both depend on the active platform and configuration.
		public int OnAfterActiveSolutionCfgChange(IVsCfg pOldActiveSlnCfg, IVsCfg pNewActiveSlnCfg)
		{
			_loadedProjectsCache.Clear();
			ResetProjectConfigurationsCache();
			ResetProjectEvaluationCache();
			return VSConstants.S_OK;
		}

		// Runs on a new thread, so solution events do not wait for project evaluation. When
		// onCloseSolution is true, empty strings are passed to clear the evaluation cache instead
		// of reading the now-closing solution.
		private void ResetProjectEvaluationCache(bool onCloseSolution = false)
		{
			new Thread(() =>
			{
				try
				{
					// Skips the work when the IDE is shutting down, since DTE queries may then
					// fail.
					if (IDEWantsShutDown()) return;
					lock (_evaluationResetLocker)
					{
						var platform = string.Empty;
						var configuration = string.Empty;
						var solution = string.Empty;

						if (!onCloseSolution)
						{
							try
							{
								GetActiveConfigurationAndPlatform(out platform, out configuration);
								solution = GetProjectGroupFilename();
							}
							catch (COMException ex)
							{
								// A COM failure while reading the solution state falls back to the
								// same empty values used on close, so the cache is cleared rather
								// than left holding stale data.
								platform = configuration = solution = string.Empty;

								TraceGuard.TraceMessage("COM exception was encountered.", TraceEventType.Verbose);
								TraceGuard.TraceMessage(ex.ToString(), TraceEventType.Verbose);
							}
						}

						ProjectEvaluationCache.SetSolutionAndConfiguration(solution, platform, configuration);
					}
				}
				catch (Exception ex)
				{
					Utility.ProcessInternalError(ex);
				}
			}).Start();
		}

		// Builds a text listing: first the connected add-ins, then the subkey names under the
		// IDE's InstalledProducts registry key. When that key is missing, only the add-in part is
		// returned.
		private void GetIDEExtensionsList(out string extensionsList)
		{
			extensionsList = string.Empty;

			extensionsList += "AddIns (loaded):" + Environment.NewLine;
			foreach (var ai in DTE.AddIns)
			{
				var addIn = (AddIn)ai;
				if (addIn.Connected)
					extensionsList += addIn.Name + Environment.NewLine;
			}

			var productsKey = Registry.LocalMachine.OpenSubKey(DTE.RegistryRoot + "\\InstalledProducts", false);
			if (productsKey == null)
				return;
			var subKeyNames = productsKey.GetSubKeyNames();
			if (subKeyNames != null)
			{
				extensionsList += "Installed Products:" + Environment.NewLine;
				foreach (string subKeyName in subKeyNames)
					extensionsList += subKeyName + Environment.NewLine;
			}
		}

		// Wraps the IDE main window handle so that WinForms dialogs can use it as their owner. Any
		// failure, such as no main window being available, yields null and the dialog then has no
		// owner.
		public IWin32Window GetParent()
		{
			try
			{
				if (DTE.MainWindow != null)
				{
					int intPtr = DTE.MainWindow.HWnd;
					return new NativeWindowWrapper(new IntPtr(intPtr));
				}
			}
			catch (Exception)
			{
				// ignored
			}
			return null;
		}

		// Besides clearing the caches, this drops the cached solution path and directory, so the
		// next read returns the values for whatever solution is opened next.
		public int OnAfterCloseSolution(object pUnkReserved)
		{
			_loadedProjectsCache.Clear();
			ResetProjectConfigurationsCache();
			ResetProjectEvaluationCache(true);
			CurrentSolutionDirectory = null;
			CurrentSolutionPath = null;
			return VSConstants.S_OK;
		}

		// Loading or opening a project changes the project set, so the project map and
		// configuration cache are dropped and the solution path and directory are read again on
		// next use.
		public int OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy)
		{
			_loadedProjectsCache.Clear();
			ResetProjectConfigurationsCache();
			CurrentSolutionPath = null;
			CurrentSolutionDirectory = null;
			return VSConstants.S_OK;
		}

		public int OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded)
		{
			_loadedProjectsCache.Clear();
			ResetProjectConfigurationsCache();
			CurrentSolutionPath = null;
			CurrentSolutionDirectory = null;
			return VSConstants.S_OK;
		}

		// The error list's current log path is cleared only when deferred loading is complete, so
		// that a new solution does not keep the previous log's file name.
		public int OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
		{
			if (_deferredLoadingCompleted && (DynamicErrorListControl.Instance != null))
			{
				DynamicErrorListControl.Instance.CurrentLogFile = string.Empty;
			}

			CurrentSolutionDirectory = null;
			CurrentSolutionPath = null;
			_loadedProjectsCache.Clear();
			// Cross-project state in the suppression base belongs to the previous solution, so it
			// is reset along with the project caches.
			ProcessingEngine.RetiredMessageBase.ResetInterProjectCache();
			ResetProjectEvaluationCache();

			// For licenses that are neither enterprise nor free, messages left in the list are
			// removed when a solution that Utility.IsUnrealEngineSolution recognizes is opened.
			if (_deferredLoadingCompleted &&
				(SettingsManager.Instance.LicenseInfo.licenseType != LicenseInfoExtensions.LicenseTypes.EnterpriseLicense) &&
				!SettingsManager.Instance.LicenseInfo.IsFreeLicense() &&
				Utility.IsUnrealEngineSolution())
			{
				// When Instance is null the comparison is null != 0, which is true; the
				// null-conditional call on the next line then does nothing.
				if (DynamicErrorListControl.Instance?.Plog.NumberOfRows != 0)
				{
					DynamicErrorListControl.Instance?.ClearErrorList();
				}
			}

			return VSConstants.S_OK;
		}

		public int OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved)
		{
			_loadedProjectsCache.Clear();
			return VSConstants.S_OK;
		}

		public int OnBeforeCloseSolution(object pUnkReserved)
		{
			return VSConstants.S_OK;
		}

		public int OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy)
		{
			return VSConstants.S_OK;
		}

		public int OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel)
		{
			return VSConstants.S_OK;
		}

		public int OnQueryCloseSolution(object pUnkReserved, ref int pfCancel)
		{
			return VSConstants.S_OK;
		}

		public int OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel)
		{
			return VSConstants.S_OK;
		}

		// Handler for an MRU entry click: the list window is shown first. A path that no longer
		// exists is reported and its entry, identified by position number, is removed instead of
		// being loaded.
		private void MruItemClickedEventHandler(int number, string filename)
		{
			ShowDynamicErrorList(null, null);

			if (!File.Exists(filename))
			{
				Utility.InformationMessage(string.Format(Resources.FIleDoesNotExist, filename));
				_recentLogsMruList.RemoveFile(number);
				return;
			}

			ProcessingEngine.Instance.LoadLog(filename);
		}

		private void LogLoadedOrSavedEventHandler(object sender, LogEventArgs e)
		{
			if (_recentLogsMruList == null)
			{
				return;
			}

			// MRU menu items must be changed on the control's UI thread, so the add is marshalled
			// through Invoke when the event arrives on another thread.
			if (DynamicErrorListControl.Instance.InvokeRequired)
			{
				DynamicErrorListControl.Instance.Invoke(new Action<string>(_recentLogsMruList.AddFile), e.LogPath);
			}
			else
			{
				_recentLogsMruList.AddFile(e.LogPath);
			}
		}

		// On a miss in the cache both configuration and platform are returned as null.
		public void GetConfigurationForProject(string projectPath, out string configuration, out string platform)
		{
			Tuple<string, string> config;
			// Returns null for both values when the path is not in the cache, for example for an
			// unsupported project or when no active configuration exists.
			if (!_projectConfigurationsCache.Value.TryGetValue(projectPath, out config))
			{
				platform = null;
				configuration = null;
				return;
			}

			platform = config.Item1;
			configuration = config.Item2;
		}

		public IAnalyzerServiceSession GetAnalyzerServiceSession()
		{
			return new RemoteAnalyzerServiceSession();
		}

		public Bitmap ApplyColorTheme(Bitmap bmp, EVBENORColorIndexes backgroundColorIndex)
		{
			return bmp;
		}

		public void DisableIncrementalAnalysisMenuItem()
		{
			if (MCS == null)
				return;

			MenuCommand cmdIncrementalAnalysisOn = MCS.FindCommand(
				new CommandID(GuidList.guidEVBENORStudioCmdSet, 4502));
			MenuCommand cmdIncrementalAnalysisOff = MCS.FindCommand(
				new CommandID(GuidList.guidEVBENORStudioCmdSet, 4503));

			if (cmdIncrementalAnalysisOn == null || cmdIncrementalAnalysisOff == null)
				return;

			// Only the menu check marks change here, with "on" unchecked and "off" checked; the
			// IncrementalAnalysis setting itself is left as it is.
			cmdIncrementalAnalysisOff.Checked = !(cmdIncrementalAnalysisOn.Checked = false);
		}

		public void UpdateIncrementalAnalysisMenuItem(bool saveAfterUpdate)
		{
			ChangeIncrementalAnalysysState(SettingsManager.Instance.Settings.IncrementalAnalysis, saveAfterUpdate);
		}

		// EnableModeless(0) suspends the IDE's modeless windows for the lifetime of the dialog,
		// and EnableModeless(1) restores them. If UIShell is missing or refuses, the dialog is
		// shown without an IDE owner.
		public void ShowModalDialogForIDE(Form frm)
		{
			if (UIShell != null && UIShell.EnableModeless(0) == VSConstants.S_OK)
			{
				frm.ShowDialog(new NativeWindowWrapper(new IntPtr(DTE.MainWindow.HWnd)));
				UIShell.EnableModeless(1);
				return;
			}
			frm.ShowDialog();
		}

		public string GetIDEIdentity()
		{
			string versionStr = GetIDEVersion();
			return @"MSVS:" + versionStr;
		}

		// Returns the first line of the document when TheEnd is false and the last line when it is
		// true, or -1 for any object that is not a TextDocument.
		public int GetDocBorderLineNumber(object IDESpecificDocument, bool TheEnd)
		{
			TextDocument txtDoc = IDESpecificDocument as TextDocument;
			if (txtDoc == null)
				return -1;

			if (!TheEnd)
				return txtDoc.StartPoint.Line;

			return txtDoc.EndPoint.Line;
		}

		public int GetCurrentLineNumber(object IDESpecificDocument)
		{
			var textDocument = IDESpecificDocument as TextDocument;
			if (textDocument == null)
				return -1;

			TextSelection objSelection = textDocument.Selection;
			return objSelection.TopPoint.Line;
		}

		public void MoveSelectionToLineInIDEDocument(object IDESpecificDocument, int line)
		{
			TextDocument txtDoc = IDESpecificDocument as TextDocument;
			if (txtDoc == null)
				return;

			TextSelection objSelection = txtDoc.Selection;
			objSelection.GotoLine(line, false);
		}

		// SelectLine moves the document's selection onto the whole current line as a side effect.
		// TrimEnd then removes the trailing line break and spaces from the returned text.
		public string GetCurrentLineText(object IDESpecificDocument)
		{
			TextDocument txtDoc = IDESpecificDocument as TextDocument;
			if (txtDoc == null)
				return null;

			TextSelection objSelection = txtDoc.Selection;
			objSelection.SelectLine();

			return objSelection.Text.TrimEnd();
		}

		public void EnableCommands(bool enable)
		{
			CommandManager.EnableCommands(enable);
			if (_recentLogsMruList != null)
			{
				// The MRU root item is not a command, so it is enabled or disabled separately to
				// stay in step with the command set.
				_recentLogsMruList.RootMenuItem.Enabled = enable;
			}
		}

		public void UpdateEVBENORWindowPaneTitleAndIconForNewMessages()
		{
			// One visible row that is the renew message does not count as new results, so the
			// caption is left as it is.
			if ((DynamicErrorListControl.Instance.VisibleRowsCount == 1) && DynamicErrorListControl.Instance.Plog.RenewMessageIsPresent)
			{
				return;
			}

			// The caption is set on the list control's UI thread. For example, 3 visible rows give
			// the nominal caption followed by NewMessagesInEVBENORWindow formatted with 3, while
			// exactly 1 row uses the singular resource.
			Utility.CommonUIInvoke(DynamicErrorListControl.Instance, new Action(() =>
			{
				if (DynamicErrorListControl.Instance.VisibleRowsCount == 1)
				{
					SetEVBENORErrorCaption(Resources.NominalCaption + " " + Resources.NewMessagesInEVBENORWindow_one);
				}
				else
				{
					SetEVBENORErrorCaption(Resources.NominalCaption + " " + string.Format(Resources.NewMessagesInEVBENORWindow, DynamicErrorListControl.Instance.VisibleRowsCount));
				}
			}), new object[0]);
		}

		public void StatusBarMakeProgress(bool Progress, string Text, int completed, int total)
		{
			try
			{
				// COM errors from the status bar are swallowed here and in StatusBarSetMessage, so
				// progress reporting never interrupts an analysis; StatusBarClear does not catch
				// them.
				DTE.StatusBar.Progress(Progress, Text, completed, total);
			}
			catch (COMException)
			{
				// Do nothing
			}
		}

		public void StatusBarClear()
		{
			DTE.StatusBar.Clear();
		}

		public void StatusBarSetMessage(string message)
		{
			try
			{
				DTE.StatusBar.Text = message;
			}
			catch (COMException)
			{
				// Do nothing
			}
		}

		public string GetTrialExtensionReturnIconExePath()
		{
			string visualStudioGuid = "10.0";

			var visualStudioDir = "HKEY_LOCAL_MACHINE\\Software\\Microsoft\\VisualStudio\\" + visualStudioGuid;
			// Registry.GetValue returns null when the key or value is missing; the "as string"
			// cast then also yields null, and the method returns an empty string.
			string installDir = Registry.GetValue(visualStudioDir, "InstallDir", null) as string;

			if (!string.IsNullOrEmpty(installDir))
			{
				// The InstallDir value is concatenated directly with the executable name, so it
				// must already end with a directory separator.
				return installDir + "devenv.exe";
			}

			return string.Empty;
		}

		public string GetCurrentEditorSelection()
		{
			return AppInstance.GetCurrentSelection();
		}

		public bool IDEWantsShutDown()
		{
			// Also returns false before Initialize has created AppInstance, so background threads
			// can call this at any time.
			return AppInstance != null && AppInstance.VisualStudioWantShutdown();
		}

		public string PlaceTODOMArkInCode(ErrorInfo ei)
		{
			return AppInstance.AddTODOtaskMark(ei);
		}

		public bool PlaceFAMarkInCode(ErrorInfo ei, bool enableMark)
		{
			return AppInstance.ProcessMarkErrorInfo(ei, enableMark);
		}

		public bool OpenFileInIDEAndNavigateTo(string path, int line, int column, int[] hightLightLines = null)
		{
			return AppInstance.OpenDocumentAndNavigateTo(path, line, column, hightLightLines);
		}

		public bool IsProjectGroupOpen()
		{
			return AppInstance.IsSolutionOpen();
		}

		public void OpenProjectInIDE(string Path)
		{
			AppInstance.OpenProjectInMSVS(Path);
		}

		public string GetIDEVersion()
		{
			return AppInstance.GetDTEVersion();
		}

		public void BringEVBENORToolWindowToFront()
		{
			AppInstance.BringEVBENORToolWindowToFront();
		}

		public string GetKeyBindingsForCommand(EVBENORStudioGLobalCommands Command)
		{
			// An enum value not listed below leaves the name empty, and that empty name is passed
			// on to GetBindingForCommand.
			string cmdName = string.Empty;

			if (Command == EVBENORStudioGLobalCommands.AnalyzerOutputNavigateToNext)
			{ cmdName = "EVBENORStudio.NavigateToNextMessage"; }
			else if (Command == EVBENORStudioGLobalCommands.AnalyzerOutputNavigateToPrevious)
			{ cmdName = "EVBENORStudio.NavigateToPreviousMessage"; }
			else if (Command == EVBENORStudioGLobalCommands.AnalyzerOutputMarkSelectedMessagesAsFalseAlarms)
			{ cmdName = "EVBENORStudio.MarkSelectedMessagesAsFalseAlarms"; }
			else if (Command == EVBENORStudioGLobalCommands.AnalyzerOutputRemoveFalseAlarmMarkFromSelectedMessages)
			{ cmdName = "EVBENORStudio.RemoveFalseAlarmMarkFromSelectedMessages"; }
			else if (Command == EVBENORStudioGLobalCommands.AnalyzerOutputAddSelectedMessagesToSuppressFile)
			{ cmdName = "EVBENORStudio.AddSelectedMessagesToSuppressFile"; }
			else if (Command == EVBENORStudioGLobalCommands.AnalyzerOutputRemoveSelectedMessagesFromSuppressFile)
			{ cmdName = "EVBENORStudio.RemoveSelectedMessagesFromSuppressFile"; }
			else if (Command == EVBENORStudioGLobalCommands.AnalyzerOutputMarkOrUnmarkSelectedMessagesAsImportant)
			{ cmdName = "EVBENORStudio.MarkOrUnmarkSelectedMessagesAsImportant"; }

			return AppInstance.GetBindingForCommand(cmdName);
		}

		// Returns an empty string, never null, when DTE is not available or the solution does not
		// expose Solution2. The CurrentSolutionPath getter then keeps that empty string until it
		// is reset to null.
		private static string GetSolution()
		{
			var solutionFullPath = string.Empty;

			EnvDTE80.Solution2 dteSolution = null;

			if (DTE != null)
			{
				dteSolution = DTE.Solution as EnvDTE80.Solution2;
			}

			if (dteSolution != null)
			{
				solutionFullPath = dteSolution.FileName;
			}

			return solutionFullPath;
		}

		private string CurrentSolutionPath
		{
			get
			{
				if (_currentSolutionPath == null)
				{
					_currentSolutionPath = GetSolution();
				}
				return _currentSolutionPath;
			}
			set
			{
				_currentSolutionPath = value;
			}
		}

		// Falls back to the user's Personal folder when the solution has no full name, for example
		// when no solution file exists.
		private static string GetSolutionDirectory()
		{
			var tempPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			var solutionFullPath = DTE.Solution.FullName;
			if (solutionFullPath.Length > 0)
			{
				tempPath = Path.GetDirectoryName(solutionFullPath);
			}

			return tempPath;
		}

		private string CurrentSolutionDirectory
		{
			get
			{
				if (_currentSolutionDirectory == null)
				{
					// If the lookup still gives an empty string, the process's current directory
					// is used, so this property never returns an empty value.
					var solutionDirectory = GetSolutionDirectory();
					if (string.IsNullOrEmpty(solutionDirectory))
					{
						solutionDirectory = Directory.GetCurrentDirectory();
					}
					_currentSolutionDirectory = solutionDirectory;
				}
				return _currentSolutionDirectory;
			}
			set
			{
				_currentSolutionDirectory = value;
			}
		}

		public string GetProjectGroupDirectory()
		{
			return CurrentSolutionDirectory;
		}

		public string GetProjectGroupFilename()
		{
			return CurrentSolutionPath;
		}

		// Reading this may rebuild the project map through the hierarchy walk; the values are full
		// project file paths.
		public IEnumerable<string> LoadedProjectsPaths => _loadedProjectsCache.ProjectsMap.Values;

		public string GetProjectFullPathByName(string projectName)
		{
			using (new TraceGuard(MethodBase.GetCurrentMethod().Name, "Project name is: " + projectName, TraceEventType.Information))
			{
				// A linear, case-insensitive scan of the project names. An empty string, not null,
				// signals that the name was not found.
				foreach (var prj in _loadedProjectsCache.ProjectsMap)
				{
					if (prj.Key.Equals(projectName, StringComparison.InvariantCultureIgnoreCase))
					{
						TraceGuard.TraceMessage(() => "Retrieved project path is: " + prj.Value, TraceEventType.Verbose);
						return prj.Value;
					}
				}
				return string.Empty;
			}
		}

		// Builds the macro values used in suppress-file paths and then asks SuppressionUtils for
		// the matching files. For project path D:\w\App\App.vcxproj in solution D:\w\Demo.sln,
		// SolutionDir becomes "D:\w\" (the separator is trimmed and then re-added once) and
		// SolutionName becomes "Demo".
		public IEnumerable<string> GetSuppressFilePathsForProject(string projectName)
		{
			using (new TraceGuard(MethodBase.GetCurrentMethod().Name, "Project name is: " + projectName, TraceEventType.Verbose))
			{
				Tuple<string, string> projectConfiguration;
				var customEnvVariables = new Dictionary<string, string>();

				string projectPath = GetProjectFullPathByName(projectName);

				if (_projectConfigurationsCache.Value.TryGetValue(projectPath, out projectConfiguration))
				{
					TraceGuard.TraceMessage(() => "Project configuration is: " + projectConfiguration.Item1 + "|" + projectConfiguration.Item2,
												 TraceEventType.Verbose);
					// Platform and Configuration are only set when the project has a cached
					// configuration; other projects get just the two solution macros.
					customEnvVariables.Add("Platform", projectConfiguration.Item1);
					customEnvVariables.Add("Configuration", projectConfiguration.Item2);
				}

				string solution = GetProjectGroupFilename();

				customEnvVariables.Add("SolutionDir", GetProjectGroupDirectory().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
				customEnvVariables.Add("SolutionName", Path.GetFileNameWithoutExtension(solution));

				TraceGuard.TraceMessage(() => "Solution is: " + solution, TraceEventType.Verbose);

				// With an open solution, an unnamed project or a project without a cached
				// configuration yields no suppress files at all.
				if (string.IsNullOrEmpty(projectName) || projectConfiguration == null)
				{
					if (!string.IsNullOrWhiteSpace(solution))
					{
						return new List<string>();
					}
				}

				// A path that is empty or no longer on disk also yields an empty list instead of
				// an exception.
				if (File.Exists(projectPath))
				{
					IEnumerable<string> suppressPaths = SuppressionUtils.GetSuppressPaths(projectPath, customEnvVariables,
																	GetSolutionSuppressPaths(), null, null);
					if (suppressPaths.Any())
					{
						TraceGuard.TraceMessage(() => "Suppress paths are: " + string.Join("; ", suppressPaths),
							 TraceEventType.Verbose);
					}

					return suppressPaths;
				}
				else
				{
					TraceGuard.TraceMessage(() => "Project path does not exist.", TraceEventType.Verbose);
				}

				return new List<string>();
			}
		}

		// For a solution that Utility.IsUnrealEngineSolution recognizes, suppress files are
		// searched in the solution's directories. If none are found, all files are saved and the
		// search is repeated once, which picks up newly created suppress files that exist only in
		// memory.
		public IEnumerable<string> GetSolutionSuppressPaths()
		{
			string solutionPath = GetProjectGroupFilename();

			if (Utility.IsUnrealEngineSolution())
			{
				var suppressFiles = SuppressionUtils.GetSuppressFiles(Utils.GetSolutionDirectories(solutionPath));
				if (suppressFiles.Count() == 0)
				{
					AppInstance.ExecuteDTECommand("File.SaveAll");
					suppressFiles = SuppressionUtils.GetSuppressFiles(Utils.GetSolutionDirectories(solutionPath));
				}

				return suppressFiles;
			}

			return ProjectEvaluationCache.GetSolutionSuppressPaths();
		}

		// Inverts the project-to-files lists into file-to-projects sets. For example, if projects
		// A and B both use D:\w\x.suppress, the result holds one SuppressFilePath listing both A
		// and B. Paths and project names are compared case-insensitively.
		public IEnumerable<SuppressFilePath> GetSuppressPaths()
		{
			var result = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

			foreach (var prj in _loadedProjectsCache.ProjectsMap)
			{
				foreach (var path in GetSuppressFilePathsForProject(prj.Key))
				{
					if (result.ContainsKey(path))
						result[path].Add(prj.Key);
					else
						result.Add(path, new HashSet<string>(StringComparer.OrdinalIgnoreCase) { prj.Key });
				}
			}

			// The Select is deferred, so SuppressFilePath objects are created each time the result
			// is enumerated.
			return result.Select(p => new SuppressFilePath(p.Key, p.Value));
		}

		// Returns true when the item is a supported project, meaning it is a C++ or C# project of
		// a supported kind and not unloaded. Such a node ends EnumProjects' descent into its
		// children. It returns false for non-projects and for failed queries, and then the walk
		// continues into the children.
		private bool CheckHierarchyForProject(IVsHierarchy hierarchy,
											  uint itemId,
											  IDictionary<string, string> projects,
											  bool solutionLoadDeferred)
		{
			Action<string, string, IDictionary<string, string>> checkProjectFound =
			(name, fullName, cache) =>
			{
				TraceGuard.TraceMessage(() => "Project found: " + name + "(" + fullName + ")", TraceEventType.Verbose);
				// The first project seen with a given name wins, and projects whose file is
				// missing on disk are not recorded, although they still count as found.
				if (cache.ContainsKey(name) || !File.Exists(fullName)) return;
				cache.Add(name, fullName);
			};

			object extObj;

			int hr = hierarchy.GetProperty(itemId, (int)__VSHPROPID.VSHPROPID_ExtObject, out extObj);
			if (!ErrorHandler.Succeeded(hr))
			{
				TraceGuard.TraceMessage(() => "Error when retrieving property from hierarchy: " + hr, TraceEventType.Verbose);
				return false;
			}

			var project = extObj as Project;
			if (project == null)
			{
				TraceGuard.TraceMessage(() => "Property object is not a project.", TraceEventType.Verbose);
				return false;
			}

			if (!BelraVex.ObmeRix.Application.IsProjectKindSupported(project.Kind) ||
				(CppProjectEngineInstance.IsCppProject(project) == false &&
				VCsProjectEngine.IsCsProject(project) == false) ||
				BelraVex.ObmeRix.Application.ProjectUnloaded(project)
			   )
			{
				TraceGuard.TraceMessage(() => "Unsupported project found: " + project.Name + "(" + project.FullName + ")",
											 TraceEventType.Verbose);
				return false;
			}

			checkProjectFound(project.Name, project.FullName, projects);
			return true;
		}

		// Walks the solution hierarchy depth-first, filling projects with name-to-path entries. A
		// node that roots a nested hierarchy is followed into that hierarchy; any other node is
		// tested as a project, and only non-projects are expanded through their FirstChild and
		// NextSibling chain.
		private void EnumProjects(IVsHierarchy hierarchy,
								  uint itemId,
								  IDictionary<string, string> projects,
								  bool solutionLoadDeferred)
		{
			using (new TraceGuard(MethodBase.GetCurrentMethod().Name, TraceEventType.Verbose))
			{
				if (hierarchy == null)
				{
					return;
				}

				// Hierarchies that implement IVsProjectDataConnection are skipped together with
				// everything below them.
				if (IsIgnoredHierarchy(hierarchy))
				{
					return;
				}

				IntPtr ptr = IntPtr.Zero;
				uint id = 0;
				object value = null;

				Guid nestedHierarchyGuid = typeof(IVsHierarchy).GUID;
				int hr = hierarchy.GetNestedHierarchy(itemId, ref nestedHierarchyGuid, out ptr, out id);

				if ((hr == VSConstants.S_OK) && (ptr != IntPtr.Zero) && (id == (uint)VSConstants.VSITEMID.Root))
				{
					IVsHierarchy nestedHierarchy = Marshal.GetObjectForIUnknown(ptr) as IVsHierarchy;
					// GetNestedHierarchy hands back an AddRef'd IUnknown; the runtime wrapper
					// takes its own reference, so the raw pointer is released here to keep the
					// count balanced.
					Marshal.Release(ptr);

					if (nestedHierarchy != null)
					{
						EnumProjects(nestedHierarchy, (uint)VSConstants.VSITEMID.Root, projects, solutionLoadDeferred);
					}
				}
				else if (!CheckHierarchyForProject(hierarchy, itemId, projects, solutionLoadDeferred))
				{
					hr = hierarchy.GetProperty(itemId, (int)__VSHPROPID.VSHPROPID_FirstChild, out value);
					while (hr == VSConstants.S_OK)
					{
						// Child IDs can arrive as int or uint; GetItemId normalizes them, and
						// VSITEMID_NIL marks the end of the sibling chain.
						uint id2 = AppInstance.GetItemId(value);
						if (id2 == VSConstants.VSITEMID_NIL)
						{
							TraceGuard.TraceMessage(() => "Property value is VSITEMID_NIL.", TraceEventType.Verbose);
							break;
						}

						// A negative int value also ends the loop, because it cannot be a valid
						// item ID.
						if (value is int && (int)value < 0)
						{
							break;
						}

						EnumProjects(hierarchy, id2, projects, solutionLoadDeferred);
						value = null;
						hr = hierarchy.GetProperty(id2, (int)__VSHPROPID.VSHPROPID_NextSibling, out value);
					}

					TraceGuard.TraceMessage(() => "GetProperty result is: " + hr + "; value is: "
												 + ((value == null) ? "null" :
												   ((value is int) ? ((int)value).ToString() :
												   (value is uint) ? ((uint)value).ToString() : "not 'int' or 'uint'")), TraceEventType.Verbose);
				}
			}
		}

		private static bool IsIgnoredHierarchy(IVsHierarchy hierarchy)
		{
			return hierarchy is IVsProjectDataConnection;
		}

		public void OpenURLInIDEWindow(string url)
		{
			AppInstance.NavigateToURLInWindow(url);
		}

		public bool? SearchForLine(uint TargetLineHash_Cur, uint TargetLineHash_Prev, uint TargetLineHash_Next, out int lineToGo)
		{
			return AppInstance.FindLineInMSVSDocument(TargetLineHash_Cur, TargetLineHash_Prev, TargetLineHash_Next, out lineToGo);
		}
		// Both values stay null when the active solution configuration is not a
		// SolutionConfiguration2, for example when no solution is loaded.
		public void GetActiveConfigurationAndPlatform(out string platform, out string configuration)
		{
			platform = null;
			configuration = null;

			EnvDTE80.SolutionConfiguration2 activeConfiguration = DTE.Solution.SolutionBuild.ActiveConfiguration as EnvDTE80.SolutionConfiguration2;
			if (activeConfiguration != null)
			{
				platform = activeConfiguration.PlatformName;
				configuration = activeConfiguration.Name;
			}
		}

		public void ShowRegistrationPage()
		{
			// Next line makes sure that VS opens OUR settings page.
			Guid regPageGuid = typeof(OptionsPageRegistration).GUID;
			try
			{
				// Passing the page's GUID as the command argument makes the Options dialog open
				// directly on the registration page.
				AppInstance.ExecuteDTECommand("Tools.Options", regPageGuid.ToString());
			}
			catch (Exception)
			{
				Utility.WarningMessage(Resources.UnableToShowOptions);
			}
		}

		// Fires before the cancel-build command runs. It only records the cancel while a build is
		// in progress, so that BuildEvents_OnBuildDone skips analysis for that build.
		private void BuildCancelBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut,
											  ref bool CancelDefault)
		{
			if (BuildInProgress)
			{
				BuildCanceled = true;
			}
		}

		public int IdBmpSplash(out uint pIdBmp)
		{
			pIdBmp = 400;
			return VSConstants.S_OK;
		}

		public int IdIcoLogoForAboutbox(out uint pIdIco)
		{
			pIdIco = 400;
			return VSConstants.S_OK;
		}

		public int OfficialName(out string pbstrName)
		{
			pbstrName = GetResourceString("@110");
			return VSConstants.S_OK;
		}

		public int ProductDetails(out string pbstrProductDetails)
		{
			pbstrProductDetails = GetResourceString("@112");
			return VSConstants.S_OK;
		}

		public int ProductID(out string pbstrPID)
		{
			pbstrPID = "7.20.63382.3731";
			return VSConstants.S_OK;
		}

		// The DTE object is fetched through the static Package on first use and cached. If
		// GetService returns null, m_dte stays null and the next read tries again; before Package
		// is set, the property returns null.
		public static EnvDTE80.DTE2 DTE
		{
			get
			{
				if (m_dte != null)
				{
					return m_dte;
				}

				if (Package != null)
				{
					var dte = Package.GetService(typeof(_DTE)) as EnvDTE.DTE;
					m_dte = (EnvDTE80.DTE2)dte;
					return m_dte;
				}

				return null;
			}
		}

		// Unlike DTE, this service is not cached; it is requested again on each read and requires
		// Package to be set.
		public static IVsSolution _IVsSolution
		{
			get
			{
				var solution = (IVsSolution)Package.GetService(typeof(SVsSolution));
				return solution;
			}
		}

		internal static Document IDEActiveDocument
		{
			get
			{
				try { return DTE.ActiveDocument; }
				catch
				{
					//If message initialized from extension, no document could be active.
					return null;
				}
			}
		}

		// Loads a string resource of this package by name through the resource manager. It throws
		// when the package is not yet sited or when loading fails, so callers must not use it
		// before initialization.
		public string GetResourceString(string resourceName)
		{
			string resourceValue;
			var serv = (IVsResourceManager)GetService(typeof(SVsResourceManager));

			if (serv == null)
			{
				throw new InvalidOperationException("Could not get SVsResourceManager service. Make sure the package is Sited before calling this method");
			}

			Guid packageGuid = GetType().GUID;
			int hr = serv.LoadResourceString(ref packageGuid, -1, resourceName, out resourceValue);

			// will throw if hr is a failure code
			ErrorHandler.ThrowOnFailure(hr);

			return resourceValue;
		}

		// Every command is created in the package's command set. The "$" parameter description
		// lets the command accept an argument string, which GetParamFromEventArgs reads from
		// InValue.
		private OleMenuCommand AddCommand(int id, EventHandler eh)
		{
			if (MCS != null)
			{
				var cmdId = new CommandID(GuidList.guidEVBENORStudioCmdSet, id);
				var newCommand = new OleMenuCommand(eh, cmdId);
				newCommand.ParametersDescription = "$";
				MCS.AddCommand(newCommand);

				return newCommand;
			}

			throw new InvalidOperationException("Unable to retrieve menu command service.");
		}

		private void AnalyzewithEVBENORStudioSln_BeforeQueryStatus(object sender, EventArgs e)
		{
			var cmd = sender as OleMenuCommand;
			if (cmd == null)
			{
				return;
			}

			cmd.Visible = true;
			// The solution command always stays visible and is only greyed out while an analysis
			// is running.
			cmd.Enabled = !ProcessingStarted.IsRunning;
		}

		// Shows the context-menu command only when a selected item is a C++ or C# project or
		// source file, or a project node, such as a folder, that contains such projects somewhere
		// below it. Any exception while inspecting the selection hides the command.
		private void AnalyzewithEVBENORStudio_BeforeQueryStatus(object sender, EventArgs e)
		{
			var cmd = sender as OleMenuCommand;

			if (cmd == null)
			{
				return;
			}

			var selItems = DTE.SelectedItems;
			var selItemsAreCheckable = false;
			try
			{
				foreach (SelectedItem selItem in selItems)
				{
					if ((selItem.Project != null && (CppProjectEngineInstance.IsCppProject(selItem.Project) || VCsProjectEngine.IsCsProject(selItem.Project))) ||
						(selItem.ProjectItem != null && (CppProjectEngineInstance.IsCPPSource(selItem.ProjectItem) || VCsProjectEngine.IsCsSourceFile(selItem.ProjectItem))))
					{
						selItemsAreCheckable = true;
						break;
					}

					if (selItem.Project != null && selItem.Project.ProjectItems != null &&
						CheckableItemsPresentInSolutionFolder(selItem.Project))
					{
						selItemsAreCheckable = true;
						break;
					}
				}
			}
			catch
			{
				selItemsAreCheckable = false;
			}
			cmd.Visible = selItemsAreCheckable;
			cmd.Enabled = !ProcessingStarted.IsRunning;
		}

		/// <summary>
		/// Checkes whether selected item contains any c++ projects in its hierarchy.
		/// </summary>
		/// <param name="treeNode"></param>
		/// <returns></returns>
		private bool CheckableItemsPresentInSolutionFolder(Project treeNode)
		{
			if (CppProjectEngineInstance.IsCppProject(treeNode) || VCsProjectEngine.IsCsProject(treeNode))
			{
				return true;
			}

			if (treeNode.ProjectItems != null)
			{
				foreach (ProjectItem treeNodeChild in treeNode.ProjectItems)
				{
					if (treeNodeChild.Object is Project && CheckableItemsPresentInSolutionFolder((Project)treeNodeChild.Object))
					{
						return true;
					}
				}
			}
			return false;
		}
		internal void ProcessSelectedItems(object sender, EventArgs e)
		{
			AppInstance.ProcessSelectedItems();
		}

		internal void ProcessSolution(object sender, EventArgs e)
		{
			var solutionPath = GetParamFromEventArgs(e);
			AppInstance.ProcessSolution(solutionPath, false);
		}

		private void ProcessCurrentProject(object sender, EventArgs e)
		{
			AppInstance.ProcessCurrentProject();
		}

		private void ProcessCurrentFile(object sender, EventArgs e)
		{
			AppInstance.ProcessCurrentFile();
		}

		private void ProcessOpenFiles(object sender, EventArgs e)
		{
			AppInstance.ProcessOpenFiles();
		}

		// Opens Tools.Options on the common settings page; on failure the warning includes the
		// exception message and the page GUID.
		private void ShowOptions(object sender, EventArgs e)
		{
			// Next line makes sure that VS opens OUR options page.
			Guid commonGuid = typeof(OptionsPageCommon).GUID;
			try
			{
				AppInstance.ExecuteDTECommand("Tools.Options", commonGuid.ToString());
			}
			catch (Exception exc)
			{
				Utility.WarningMessage(Resources.UnableToShowOptions + Environment.NewLine + Environment.NewLine +
									   "Exception: " + exc.Message + Environment.NewLine + "GUID: " + commonGuid);
			}
		}

		private void ShowRegistration(object Sender, EventArgs e)
		{
			ShowRegistrationPage();
		}

		// Asks for confirmation first. After the reset, the list's toolstrip buttons and rows are
		// refreshed so they match the restored defaults.
		private void ResetErrorstoDefaults(object sender, EventArgs e)
		{
			if (Utility.QuestionMessage(Resources.ErrorsReset) == DialogResult.Yes)
			{
				SettingsManager.Instance.ResetErrorsToDefaults();

				if (DynamicErrorListControl.Instance != null)
				{
					DynamicErrorListControl.Instance.SetInitialToolstripButtonsCheckState();
					DynamicErrorListControl.Instance.RefreshErrorList();
				}
			}
		}

		private void ResetSettingstoDefaults(object sender, EventArgs e)
		{
			if (Utility.QuestionMessage(Resources.SettingsReset) == DialogResult.Yes)
			{
				SettingsManager.Instance.ResetToDefaults();

				if (DynamicErrorListControl.Instance != null)
				{
					DynamicErrorListControl.Instance.RefreshErrorList();
				}

				// Resetting settings can change IncrementalAnalysis, so the menu check marks are
				// synced again without a further save.
				UpdateIncrementalAnalysisMenuItem(false);
			}
		}

		private void ExportConfig(object sender, EventArgs e)
		{
			SettingsManager.Instance.ExportConfig();
		}

		private void ImportConfig(object sender, EventArgs e)
		{
			SettingsManager.Instance.ImportConfig();
			// An imported configuration can also change IncrementalAnalysis, so the menu marks are
			// refreshed afterwards.
			UpdateIncrementalAnalysisMenuItem(false);
		}

		private void SaveLog(object sender, EventArgs e)
		{
			// The file name comes from the command argument and is empty when the command is run
			// without one.
			var fileName = this.GetParamFromEventArgs(e);
			ProcessingEngine.Instance.SaveLog(fileName, ProcessingEngine.SaveDialogType.File);
		}

		private void SaveHtmlLog(object sender, EventArgs e)
		{
			// Passes an empty name together with the Directory dialog type, unlike SaveLog, which
			// passes the command argument with the File type.
			ProcessingEngine.Instance.SaveLog(string.Empty, ProcessingEngine.SaveDialogType.Directory);
		}

		private void SaveCurrentLog(object sender, EventArgs e)
		{
			ProcessingEngine.Instance.SaveCurrentLog();
		}

		private void ShowRetiredMessageWizzard(object sender, EventArgs e)
		{
			try
			{
				// if current Solution is in DirectoryView mode we cannot get the SolutionName value so abort.
				if (Package.CheckFolderViewMode())
				{
					return;
				}

				if (!AppInstance.BackGroundLoadingCheck())
				{
					return;
				}

				// Reaching this point requires that background loading has finished, because
				// BackGroundLoadingCheck returns false otherwise.
				ShowModalDialogForIDE(new MessageBaseDialog(DynamicErrorListControl.Instance));
			}
			catch (MessageBaseException exc)
			{
				// MessageBaseException errors are shown to the user as plain error messages; any
				// other exception is reported as an internal error.
				Utility.ErrorMessage(exc.Message, EnvironmentUtils.GetAppName());
			}
			catch (Exception exc)
			{
				Utility.ProcessInternalError(exc);
			}
		}

		private void EnableCweCommand_BeforeQueryStatus(object sender, EventArgs e)
		{
			var cmd = sender as OleMenuCommand;
			if (cmd == null)
			{
				return;
			}

			cmd.Checked = SettingsManager.Instance.Settings.DisplayCWE;
		}

		private void EnableSASTCommand_BeforeQueryStatus(object sender, EventArgs e)
		{
			var cmd = sender as OleMenuCommand;
			if (cmd == null)
			{
				return;
			}

			cmd.Checked = SettingsManager.Instance.Settings.DisplaySAST;
		}

		private void EnableCweDisplay(object sender, EventArgs e)
		{
			var cmd = sender as OleMenuCommand;
			if (cmd == null)
			{
				return;
			}

			// Checked mirrors the stored setting (synced in BeforeQueryStatus), so negating it
			// toggles DisplayCWE, which is then saved and applied to the list's buttons and
			// columns.
			SettingsManager.Instance.Settings.DisplayCWE = !cmd.Checked;
			SettingsManager.Instance.Save("");

			if (DynamicErrorListControl.Instance != null)
			{
				DynamicErrorListControl.Instance.RefreshButtonAndColumnVisibility();
			}
		}

		private void EnableSASTDisplay(object sender, EventArgs e)
		{
			var cmd = sender as OleMenuCommand;
			if (cmd == null)
			{
				return;
			}

			// Same toggle pattern as EnableCweDisplay, applied to DisplaySAST.
			SettingsManager.Instance.Settings.DisplaySAST = !cmd.Checked;
			SettingsManager.Instance.Save("");

			if (DynamicErrorListControl.Instance != null)
			{
				DynamicErrorListControl.Instance.RefreshButtonAndColumnVisibility();
			}
		}

		private void EnableIncrementalAnalysis(object sender, EventArgs e)
		{
			// Incremental analysis cannot be switched on while intermodular C++ analysis is
			// enabled; the user gets a warning and the state stays unchanged.
			if (SettingsManager.Instance.Settings.IntermodularAnalysisCpp)
			{
				Utility.WarningMessage(Resources.ErrorIncrementalAnalysisWithIntermodularMod);
				return;
			}

			ChangeIncrementalAnalysysState(true, true);
		}

		private void DisableIncrementalAnalysis(object sender, EventArgs e)
		{
			ChangeIncrementalAnalysysState(false, true);
		}

		// Updates the paired menu marks and the stored setting together. If either menu command
		// cannot be found, the setting is left unchanged as well.
		private void ChangeIncrementalAnalysysState(bool enabled, bool saveAfterUpdate)
		{
			if (MCS == null)
				return;

			MenuCommand cmdIncrementalAnalysisOn = MCS.FindCommand(
				new CommandID(GuidList.guidEVBENORStudioCmdSet, 4502));
			MenuCommand cmdIncrementalAnalysisOff = MCS.FindCommand(
				new CommandID(GuidList.guidEVBENORStudioCmdSet, 4503));

			if (cmdIncrementalAnalysisOn != null && cmdIncrementalAnalysisOff != null)
			{
				cmdIncrementalAnalysisOff.Checked = !(cmdIncrementalAnalysisOn.Checked = enabled);
				SettingsManager.Instance.Settings.IncrementalAnalysis = enabled;
				if (saveAfterUpdate)
				{
					SettingsManager.Instance.Save("");
				}
			}
		}

		private void LoadLog(object sender, EventArgs e)
		{
			var fn = this.GetParamFromEventArgs(e);
			// The list window is shown before loading, so the loaded messages appear in a visible
			// pane.
			this.ShowDynamicErrorList(null, null);
			ProcessingEngine.Instance.LoadLog(fn);
		}

		private void ShowDocumentationPdf(object sender, EventArgs e)
		{
			Utility.ShowDocumentationPdf();
		}

		private void AskSupport(object sender, EventArgs e)
		{
			AppInstance.AskSupport();
		}

		private void TestGUI(object sender, EventArgs e)
		{
			Utility.TestGUI();
		}

		private void CheckForUpdate(object sender, EventArgs e)
		{
			ProcessingEngine.Instance.NeedUpdate(true);
		}

		private void About(object sender, EventArgs e)
		{
			IWin32Window caller = null;

			// The About box is owned by the IDE main window only if modeless windows can be
			// suspended. Otherwise caller becomes null and the box is shown without an owner, in
			// which case EnableModeless(1) is not called.
			try
			{
				if (ProcessingEngine.PluginInstance != null)
					caller = ProcessingEngine.PluginInstance.GetParent();

				if (caller != null && UIShell != null && UIShell.EnableModeless(0) != VSConstants.S_OK)
				{
					caller = null;
				}

				new AboutBox().ShowDialog(caller);

				if (caller != null && UIShell != null)
				{
					UIShell.EnableModeless(1);
				}
			}
			catch (Exception ex)
			{
				Utility.ProcessInternalError(ex);
			}
		}

		private void ShowDocumentationHtml(object sender, EventArgs e)
		{
			AppInstance.ShowDocumentationHtml();
		}

		private void ShowDocumentationOutput(object sender, EventArgs e)
		{
			AppInstance.ShowDocumentationOutputWindow();
		}

		// Returns the command's input argument as text, or an empty string. A missing argument, or
		// arguments that are not OleMenuCmdEventArgs, end up here as an empty result, and any
		// exception is reported as an internal error.
		private string GetParamFromEventArgs(EventArgs e)
		{
			string rslt = string.Empty;
			try
			{
				var oleArgs = (OleMenuCmdEventArgs)e;
				if (oleArgs.InValue != null)
				{
					rslt = oleArgs.InValue.ToString();
				}
			}
			catch (Exception ex)
			{
				Utility.ProcessInternalError(ex);
			}
			return rslt;
		}

		internal void ShowDynamicErrorList(object sender, EventArgs arguments)
		{
			try
			{
				// Creates the pane if needed; a frame that cannot be obtained is raised as a
				// COMException with a resource message and reported as an internal error.
				InitializeErrorListWindow();
				var windowFrame = EVBENORErrorList_pane.Frame as IVsWindowFrame;

				if (windowFrame == null)
				{
					throw new COMException(GetResourceString("@102"));
				}

				ErrorHandler.ThrowOnFailure(windowFrame.Show());
				if (DynamicErrorListControl.Instance != null)
				{
					DynamicErrorListControl.Instance.DumpTestData();
				}
			}
			catch (Exception exc)
			{
				Utility.ProcessInternalError(exc);
			}
		}

		/// <summary>
		/// Navigates to the next message
		/// </summary>
		internal void NavigateToNext(object sender, EventArgs e)
		{
			if (PluginTableIsOnScreen() == true)
			{
				DynamicErrorListControl.Instance.CycleMessage(true);
			}
		}

		// The list commands below act only while the pane's frame is on screen. They do nothing
		// before the pane or its control exists, or while the pane is hidden.
		internal bool PluginTableIsOnScreen()
		{
			if (EVBENORErrorList_pane == null || DynamicErrorListControl.Instance == null)
				return false;

			var windowFrame = EVBENORErrorList_pane.Frame as IVsWindowFrame;
			int isEVBENORTableOnScreen;

			windowFrame.IsOnScreen(out isEVBENORTableOnScreen);

			return isEVBENORTableOnScreen == 1;
		}

		internal void MarkMessagesAsFalseAlarms(object sender, EventArgs e)
		{
			if (PluginTableIsOnScreen() == true)
			{
				DynamicErrorListControl.Instance.MarkMessagesAsFalseAlarms();
			}
		}

		internal void UnMarkMessagesAsFalseAlarms(object sender, EventArgs e)
		{
			if (PluginTableIsOnScreen() == true)
			{
				DynamicErrorListControl.Instance.UnMarkMessagesAsFalseAlarms();
			}
		}

		internal void AddMessagesToSuppress(object sender, EventArgs e)
		{
			if (PluginTableIsOnScreen() == true)
			{
				DynamicErrorListControl.Instance.AddSelectedMessagesToSuppressionBase();
			}
		}

		internal void RemoveMessagesFromSuppress(object sender, EventArgs e)
		{
			if (PluginTableIsOnScreen() == true)
			{
				DynamicErrorListControl.Instance.RemoveFromRetiredMessages();
			}
		}

		internal void MarkMessagesAsImportant(object sender, EventArgs e)
		{
			if (PluginTableIsOnScreen() == true)
			{
				DynamicErrorListControl.Instance.MarkSelecledMessagesAsImportant();
			}
		}

		internal void UnMarkMessagesAsImportant(object sender, EventArgs e)
		{
			if (PluginTableIsOnScreen() == true)
			{
				DynamicErrorListControl.Instance.MarkSelecledMessagesAsImportant();
			}
		}

		internal void NavigateToPrev(object sender, EventArgs e)
		{
			if (PluginTableIsOnScreen() == true)
			{
				DynamicErrorListControl.Instance.CycleMessage(false);
			}
		}

		// When the call comes from the package-loaded event, an AggregateException wrapping a
		// COMException is only traced, through the guard, and not reported. Every other failure is
		// passed to ProcessInternalError.
		public void InitializeErrorListWindow(bool isFromPackageLoadedEvent = false)
		{
			try
			{
				InitializeErrorWindow();
			}
			catch (Exception ex)
			{
				using (new TraceGuard(MethodBase.GetCurrentMethod().Name, "Can't get DynamicWindowPane " + Environment.NewLine + ex.Message, TraceEventType.Error))
				{
					if (isFromPackageLoadedEvent)
					{
						AggregateException e = ex as AggregateException;
						if (e != null)
						{
							if (e.InnerException is COMException)
							{
								return;
							}
						}
					}

					Utility.ProcessInternalError(ex);
				}
			}
		}

		public void InitializeErrorListWindow()
		{
			InitializeErrorListWindow(false);
		}

		// FindToolWindow is called with create set to true, so the single pane instance, ID 0, is
		// created on first use; a null result is turned into a COMException.
		private void InitializeErrorWindow()
		{
			// Create dynamic tool pane.

			EVBENORErrorList_pane = (DynamicWindowPane)FindToolWindow(typeof(DynamicWindowPane), 0, true);

			if (EVBENORErrorList_pane == null)
			{
				throw new COMException(GetResourceString("@101"));
			}
		}

		public static void SetEVBENORErrorCaption(string nominalCaption)
		{
			if (EVBENORErrorList_pane != null)
			{
				EVBENORErrorList_pane.Caption = nominalCaption;
			}
		}

		// Stops a running analysis before the solution it works on is closed.
		public void SolutionEvents_BeforeClosing()
		{
			if (ProcessingStarted.IsRunning)
			{
				ProcessingEngine.Instance.StopAnalysis();
			}
		}

		// Only removal of a C++ project during a running analysis is recorded, through
		// ProjectItemsHaveBeenChanged.
		public void m_SolutionEvents_ProjectRemoved(Project project)
		{
			if (CppProjectEngineInstance.IsCppProject(project) == false)
			{
				return;
			}

			if (ProcessingStarted.IsRunning)
			{
				ProcessingStarted.ProjectItemsHaveBeenChanged = true;
			}
		}

		public void DTEEvents_OnBeginShutdown()
		{
			// The increment is atomic because background threads read WantShutdown while this
			// handler runs on the UI thread.
			Interlocked.Increment(ref WantShutdown);

			if (EnvironmentUtils.HasFIPSException)
			{
				// Saves the MRU list under the same mutex rule used when it was loaded in
				// Initialize.
				_recentLogsMruList.SaveToFileStorage();
			}
			else
			{
				EnvironmentUtils.ExecuteSynchronousOperationThroughMutex(() =>
				{
					_recentLogsMruList.SaveToFileStorage();
				}, _recentLogsMruStoragePath.GetMD5(), true);
			}

			if (Utility.GUITestMode == false)
			{
				if (DynamicErrorListControl.Instance != null)
				{
					DynamicErrorListControl.Instance.tray_EVBENOR.HideIcon();
				}
				if (ProcessingStarted.IsRunning)
				{
					// If the engine allows it, shutdown waits here and checks once a second until
					// the running analysis has finished.
					if (ProcessingEngine.SafeToControlShutdown)
					{
						while (ProcessingStarted.IsRunning)
						{
							Thread.Sleep(1000);
						}
					}
				}
				else if (ProcessingEngine.Instance.RunFromCommandLine == false)
				{
					// With no analysis running, and unless the run was started from the command
					// line, the engine checks for unsaved log changes before the IDE closes.
					ProcessingEngine.Instance.LogModificationCheck(ProcessingEngine.LogModificationCheckType.OnShutwown);
				}
			}
		}

		// Adds the selected C++ or C# projects that are not excluded from build. When nothing is
		// selected, a project is added only if the solution's Projects collection has exactly two
		// entries, and then it is Item(1), since EnvDTE collections are 1-based.
		private void GetSelectedProjects(List<Project> supportedProjects)
		{
			object[] activeProjects = null;

			try
			{
				activeProjects = (object[])DTE.ActiveSolutionProjects;
			}
			catch (Exception)
			{
				return;
			}

			if (activeProjects.Length == 0)
			{
				if ((DTE.Solution).Projects.Count == 2)
				{
					if (AppInstance.ProjectExcludedFromBuild(DTE.Solution.Projects.Item(1)) == false)
					{
						supportedProjects.Add(DTE.Solution.Projects.Item(1));
					}

				}
				else
				{
					return;
				}
			}
			else
			{
				foreach (object activeProject in activeProjects)
				{
					Project prj = activeProject as Project;
					if (prj != null)
					{
						if (CppProjectEngineInstance.IsCppProject(prj) || VCsProjectEngine.IsCsProject(prj))
						{
							if (AppInstance.ProjectExcludedFromBuild(prj) == false)
							{
								supportedProjects.Add(prj);
							}
						}
					}
				}
			}
		}

		// Runs only for the Build action. It resets the error map and collects the modified files
		// per project, either for the selected projects plus the project of the current file, or
		// for the whole solution. The result is published in IncrementalProjectsToFilesMap.
		private void PrepareForIncrementalAnalysis(vsBuildScope scope, vsBuildAction action)
		{
			try
			{
				if (action != vsBuildAction.vsBuildActionBuild)
				{
					return;
				}

				ProjectsToIAProcessingErrorsMap = new Dictionary<string, string>();

				IDictionary<string, IEnumerable<string>> projectsToFilesMap = new Dictionary<string, IEnumerable<string>>();
				IDictionary<string, string> macros = new Dictionary<string, string>
				{
					{ "SolutionDir", GetProjectGroupDirectory().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar },
					{ "SolutionName", Path.GetFileNameWithoutExtension(GetProjectGroupFilename()) }
				};

				// Batch and project builds use the selection, while a solution build or a scope of
				// 0 uses the whole solution.
				if (scope == vsBuildScope.vsBuildScopeBatch || scope == vsBuildScope.vsBuildScopeProject)
				{
					var selectedProjects = new List<Project>();

					GetSelectedProjects(selectedProjects);

					var activeDocumentOrFirstSelectedItem = AppInstance.GetCurrentFile();
					if ((activeDocumentOrFirstSelectedItem != null) &&
						(activeDocumentOrFirstSelectedItem.ContainingProject != null))
					{
						if (CppProjectEngineInstance.IsCppProject(activeDocumentOrFirstSelectedItem.ContainingProject) ||
						  VCsProjectEngine.IsCsProject(activeDocumentOrFirstSelectedItem.ContainingProject)
							)
						{
							if (!selectedProjects.Contains(activeDocumentOrFirstSelectedItem.ContainingProject))
							{
								selectedProjects.Add(activeDocumentOrFirstSelectedItem.ContainingProject);
							}
						}
					}

					AppInstance.PatternsForActiveConfigurationsCache.Clear();
					if (selectedProjects.Count > 0)
					{
						foreach (Project prj in selectedProjects)
						{
							if (!string.IsNullOrWhiteSpace(prj.FullName))
							{
								// The pattern is split as "Configuration|Platform": for
								// "Debug|x64", element 0 ("Debug") is passed in the configuration
								// position and element 1 ("x64") in the platform position. A
								// pattern without exactly one bar is skipped.
								string[] platformConfigArr = AppInstance.GetConfigurationPattern(prj).Split('|');
								if (platformConfigArr.Length == 2)
								{
									int filesCount;
									// Concatenating and rebuilding the dictionary keeps the entry
									// from the first project for any key that appears again, so a
									// duplicate key never throws.
									projectsToFilesMap = projectsToFilesMap
										.Concat(IncrementalAnalysisManager.GetModifiedFiles(prj.FullName, platformConfigArr[1], platformConfigArr[0], macros, IncrementalAnalysisMode.Plugin, out filesCount)
											.Where(kvp => !projectsToFilesMap.ContainsKey(kvp.Key)))
										.ToDictionary(x => x.Key, x => x.Value);
								}
							}
						}
					}
				}
				else if (scope == vsBuildScope.vsBuildScopeSolution || scope == 0)
				{
					var solutionPath = GetProjectGroupFilename();

					if (DTE.Solution != null)
					{
						string platform, configuration;
						GetActiveConfigurationAndPlatform(out platform, out configuration);

						if (!(string.IsNullOrWhiteSpace(platform) || string.IsNullOrWhiteSpace(configuration) || string.IsNullOrWhiteSpace(solutionPath)))
						{
							int filesCount;
							projectsToFilesMap = IncrementalAnalysisManager.GetModifiedFiles(solutionPath, platform, configuration, macros, IncrementalAnalysisMode.Plugin, out filesCount);
						}
					}
				}

				// Reached only when no exception occurred; on any of the exceptions below,
				// IncrementalProjectsToFilesMap keeps its previous value.
				IncrementalProjectsToFilesMap = projectsToFilesMap;
			}
			catch (InvalidProjectFileException) { }
			catch (InvalidCastException) { }
			catch (NotImplementedException) { }
			catch (IncrementalAnalysisManagerException ex)
			{
				Utility.LogMessageFromExtensionInBackground(string.Empty, ex.Message, ex.ProjectName);
			}
			catch (Exception exc)
			{
				// A Win32Exception raised while starting a process points to a damaged
				// installation and is shown to the user as such; every other exception is treated
				// as an internal error.
				if ((exc is Win32Exception) && (exc.TargetSite != null) && (exc.TargetSite.Name.Equals("StartWithCreateProcess"))
					&& (exc.TargetSite.DeclaringType != null) && (exc.TargetSite.DeclaringType.Equals(typeof(Process))))
				{
					Utility.ErrorMessage(string.Format(Resources.InstallCorruptedState, exc.Message), EnvironmentUtils.GetAppName() + " falal error");
				}
				else
				{
					Utility.ProcessInternalError(exc);
				}
			}
		}



		// Returns the full text of the pane returned by GetOutputWindowPane, from its start point
		// to its end point, or null when the output window or pane is missing or reading fails.
		private static string GetTextFromOutputWindow()
		{
			if (EVBENORStudio.DTE.ToolWindows.OutputWindow == null)
			{
				return null;
			}

			EnvDTE.OutputWindowPane outputWindowPane = AppInstance.GetOutputWindowPane();
			if (outputWindowPane != null)
			{
				try
				{
					TextDocument outputWindowPaneTextDocument = outputWindowPane.TextDocument;
					EditPoint outputWindowEditPoint = outputWindowPaneTextDocument.StartPoint.CreateEditPoint();
					return outputWindowEditPoint.GetText(outputWindowPaneTextDocument.EndPoint.CreateEditPoint());
				}
				catch (Exception)
				{ }
			}
			return null;
		}

		// Looks in the build output for the line that reports the written log file and loads that
		// log. It returns true only when autoloading is enabled and the license allows it, even if
		// the file then turns out to be missing.
		private static bool LoadEVBENORLogForUEProject()
		{
			bool succeed = false;

			string outWindowText = GetTextFromOutputWindow();
			if (!string.IsNullOrEmpty(outWindowText))
			{
				// For output such as "Written 12 diagnostics to D:\w\out.pvslog", the match covers
				// that text, and the code below cuts the value after the first "to", giving
				// D:\w\out.pvslog.
				Match uePluginMessageMatch = Regex.Match(outWindowText, @"Written \d{1,} diagnostics? to (.+)(\.pvslog)",
					RegexOptions.IgnoreCase);

				if (uePluginMessageMatch.Success)
				{
					if (!SettingsManager.Instance.Settings.AutoloadUnrealEngineLog)
					{
						// Only enterprise or free licenses are offered the reminder, and only once
						// per IDE run. Accepting it switches autoloading on and saves the setting.
						if (SettingsManager.Instance.LicenseInfo.licenseType == LicenseInfoExtensions.LicenseTypes.EnterpriseLicense
							|| SettingsManager.Instance.LicenseInfo.IsFreeLicense())
						{
							if (!_isUnrealEngineReminderShowedForThisRunVisualStudio)
							{
								_isUnrealEngineReminderShowedForThisRunVisualStudio = true;
								using (var reminderDlg = new BelraVex.ObmeRix.Reminder.ReminderDialog(Resources.UnrealEngineAutoloadOptionEnableTip,
											Resources.UnrealEngineAutoloadOptionEnableMessage, string.Empty, null, false))
								{
									if (!reminderDlg.DontShowAgain)
									{
										reminderDlg.ShowDialog();
										if (reminderDlg.DialogResult == DialogResult.OK)
										{
											reminderDlg.DisableNotification();
											SettingsManager.Instance.Settings.AutoloadUnrealEngineLog = true;
											SettingsManager.Instance.Save("");
										}
									}
								}
							}
						}
					}
					if (!SettingsManager.Instance.Settings.AutoloadUnrealEngineLog)
					{
						return succeed;
					}

					// Other licenses get a link message box instead of the loaded log, and the
					// method returns false.
					if (SettingsManager.Instance.LicenseInfo.licenseType != LicenseInfoExtensions.LicenseTypes.EnterpriseLicense
						&& !SettingsManager.Instance.LicenseInfo.IsFreeLicense())
					{
						var linkMsgBox = new MessageBoxLink(Resources.UnrealEngineRestrictionMessageAutoload, Resources.EvbenorDownloadTrialUrl, "here");
						linkMsgBox.ShowDialog();
						return succeed;
					}

					succeed = true;
					string evbenorLogPath = uePluginMessageMatch.Value.Substring(uePluginMessageMatch.Value.IndexOf("to") + "to".Length).Trim();
					if (File.Exists(evbenorLogPath))
					{
						ProcessingEngine.Instance.LoadUnparsedLogForUEProject(evbenorLogPath);

						// When the log arrives while the pane is hidden, the caption and, if
						// enabled and not in GUI test mode, the tray notification announce the new
						// rows.
						if (!ProcessingEngine.EVBENORWindowIsVisible && (DynamicErrorListControl.Instance.VisibleRowsCount > 0))
						{
							ProcessingEngine.PluginInstance.UpdateEVBENORWindowPaneTitleAndIconForNewMessages();
							if (SettingsManager.Instance.Settings.ShowEVBENORTrayIcon && !Utility.GUITestMode)
							{
								DynamicErrorListControl.Instance.UpdateTrayNotification();
							}
						}

					}
					else
					{
						Utility.LogMessageFromExtension(string.Empty, string.Format(Resources.EVBENORLogFromUENotFound, evbenorLogPath), string.Empty);
					}
				}
			}

			return succeed;
		}

		public void BuildEvents_OnBuildBegin(vsBuildScope scope, vsBuildAction action)
		{
			try
			{
				// The flags are reset at every build start, even when analysis is running and the
				// rest is skipped, so a cancel from an earlier build cannot leak into this one.
				BuildInProgress = true;
				BuildCanceled = false;
				if (ProcessingStarted.IsRunning)
				{
					return;
				}

				_buildAction = action;

				if (SettingsManager.Instance.Settings.IncrementalAnalysis)
				{
					// The tool window is opened and the Output window is then brought to front, so
					// the build log stays visible while the pane exists for later results.
					AppInstance.ExecuteDTECommand("EVBENORStudio.ShowEVBENORStudioOutputWindow");
					// Pauses once if the error list pane was not created by the command above, then
					// continues without it.
					if (EVBENORErrorList_pane == null)
					{
						Thread.Sleep(1000);
					}
					AppInstance.ExecuteDTECommand("View.Output");
					ProcessingEngine.EVBENORWindowIsVisible = false;
					// The action stored at build start is passed on, so a Rebuild produces no
					// incremental file map.
					PrepareForIncrementalAnalysis(scope, _buildAction);
				}
			}
			catch (COMException exc)
			{
				TraceGuard.TraceMessage(exc.Message, TraceEventType.Error);
			}
			catch (Exception exc)
			{
				Utility.ProcessInternalError(exc);
			}
		}

		// Runs the post-build steps in order: a canceled build only clears the flag, a running
		// analysis blocks further steps, and a Build or Rebuild of a solution that
		// Utils.IsUnrealEngineSolution recognizes may load that log instead. Otherwise incremental
		// analysis starts when files or errors were collected and the action was Build.
		public void BuildEvents_OnBuildDone(vsBuildScope scope, vsBuildAction action)
		{
			try
			{

				BuildInProgress = false;

				if (BuildCanceled)
				{
					BuildCanceled = false;
					return;
				}

				if (ProcessingStarted.IsRunning)
				{
					return;
				}

				if (_buildAction == vsBuildAction.vsBuildActionBuild || _buildAction == vsBuildAction.vsBuildActionRebuildAll)
				{
					if (Utils.IsUnrealEngineSolution(GetProjectGroupFilename()) && LoadEVBENORLogForUEProject())
					{
						ShowDynamicErrorList(null, null);
						return;
					}
				}

				if ((IncrementalProjectsToFilesMap == null || IncrementalProjectsToFilesMap.Count == 0)
					&& (ProjectsToIAProcessingErrorsMap == null || ProjectsToIAProcessingErrorsMap.Count == 0))
				{
					return;
				}

				if (_buildAction == vsBuildAction.vsBuildActionBuild)
				{
					var outputText = GetTextFromOutputWindow();
					if (outputText != null)
					{
						// A linker error such as "error LNK2019:" in the output stops incremental
						// analysis after this build.
						var linkerRegex = new Regex(@"(error(\s)){1}(LNK|lnk|Lnk){1}((\d){4}:)");
						if (linkerRegex.IsMatch(outputText))
						{
							return;
						}
					}

					if ((IncrementalProjectsToFilesMap != null && IncrementalProjectsToFilesMap.Count > 0)
					|| (ProjectsToIAProcessingErrorsMap != null && ProjectsToIAProcessingErrorsMap.Count > 0))
					{
						AppInstance.ProcessIncrementalFiles();
					}
				}
			}
			catch (Exception exc)
			{
				Utility.ProcessInternalError(exc);
			}
		}

		// Holds the map from project name to path for the plugin. Clear swaps in an empty
		// dictionary, and the next ProjectsMap read rebuilds it from the solution hierarchy.
		private sealed class LoadedProjectsCache
		{
			private readonly EVBENORStudio _plugin;
			private object _locker = new Object();
			/// <summary>
			/// Volatile, so the dictionary swapped in by Clear or by a rebuild is seen by other
			/// threads without holding the lock.
			/// </summary>
			private volatile Dictionary<string, string> _cache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			public LoadedProjectsCache(EVBENORStudio plugin)
			{
				_plugin = plugin;
			}

			public void Clear()
			{
				// A new empty dictionary is assigned instead of clearing the current one, so
				// readers that already hold the old dictionary keep enumerating an unchanged map.
				if (_cache.Keys.Count != 0)
				{
					_cache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				}
			}

			public IDictionary<string, string> ProjectsMap
			{
				get
				{
					// Double-checked locking: the count is checked again inside the lock, so only
					// one thread walks the hierarchy. A solution without supported projects leaves
					// the map empty, and every later read walks the hierarchy again.
					if (_cache.Keys.Count == 0)
					{
						lock (_locker)
						{
							if (_cache.Keys.Count == 0)
							{
								var solution = _IVsSolution;
								if (solution != null)
								{
									var hierarchy = (IVsHierarchy)solution;
									var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
									var solutionLoaded = true;
									// The deferred-load argument is always false here, because
									// solutionLoaded is fixed to true.
									_plugin.EnumProjects(hierarchy, (uint)VSConstants.VSITEMID.Root, result, !solutionLoaded);
									// The complete map is published in one assignment after the
									// walk, so readers never see a half-filled dictionary.
									_cache = result;

									TraceGuard.TraceMessage(() => "Loaded projects cache was recreated. Projects in cache: " + _cache.Count(), TraceEventType.Verbose);
								}
							}
						}
					}
					return _cache;
				}
			}
		}


	}
}
