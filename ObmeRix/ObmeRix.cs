/*
 * Hosts a code analyzer inside Visual Studio as an async package, and is the IDE-side plugin that
 * ProcessingEngine calls back into. InitializeAsync runs PerformInitialize on the main thread,
 * which registers menu commands, the recent-logs menu and event handlers, and then subscribes to
 * shell events. OnPackageLoaded creates the error list tool window and opens any report named on
 * the command line. Solution and project events keep shared state in step: the loaded-projects
 * map, a lazily built project-configuration map, the background ProjectEvaluationCache and the
 * cached solution path and directory. Build begin and done handlers collect modified files into
 * static maps, and after a successful build they hand them to Application for incremental
 * analysis.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Workspace.VSIntegration;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.Analyzer.Integration;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Mru;
using BelraVex.ObmeRix.Reminder;
using BelraVex.ObmeRix.Suppression;
using BelraVex.ObmeRix.UI;
using BelraVex.ObmeRix.UI.About;
using BelraVex.ObmeRix.UI.DynamicErrorList;

namespace BelraVex.ObmeRix
{
	[PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
	[InstalledProductRegistration("#110", "#112", "7.20.63382.3731", IconResourceID = 400)]
	[ProvideLoadKey("Standard", "7.20", "ObmeRix", "ObmeRix LLC", 100)]
	[ProvideMenuResource("Menus.ctmenu", 1)]
	[ProvideOptionPage(typeof(OptionsPageRegistration), "ObmeRix", "Registration", 113, 114, false)]
	[ProvideOptionPage(typeof(OptionsPageCommon), "ObmeRix", "CommonAnalyzerSettings", 113, 118, false)]
	[ProvideOptionPage(typeof(OptionsPageDetectableErrorsCpp), "ObmeRix", "DetectableErrors (C++)", 113, 119, false)]
	[ProvideOptionPage(typeof(OptionsPageDetectableErrorsCs), "ObmeRix", "DetectableErrors (C#)", 113, 126, false)]
	[ProvideOptionPage(typeof(OptionsPageMessageSuppression), "ObmeRix", "KeywordMessageFiltering", 113, 120, false)]
	[ProvideOptionPage(typeof(OptionsPageDontCheckFiles), "ObmeRix", "ExcludeFilesFromAnalysis", 113, 121, false)]
	[ProvideOptionPage(typeof(OptionsPageSpecific), "ObmeRix", "SpecificAnalyzerSettings", 113, 123, false)]
	[ProvideAutoLoad(UIContextGuids80.NoSolution, PackageAutoLoadFlags.BackgroundLoad)]
	[ProvideToolWindow(typeof(DynamicWindowPane), Orientation = ToolWindowOrientation.Right, Width = 500, Height = 250, Style = VsDockStyle.Tabbed, Window = "{34E76E81-EE4A-11D0-AE2E-00A0C90FFFC3}", Transient = true, PositionX = 300, PositionY = 300)]
	[Guid("638d6007-3e50-4e32-a6a9-c80f92211f88")]
	public sealed partial class ObmeRix : AsyncPackage, IVsInstalledProduct, IVsShellPropertyEvents, IVsSolutionLoadEvents, IVsSolutionEvents, IVsUpdateSolutionEvents3, IObmeRixPlugin, IVsPackageLoadEvents
	{
		// Registers this instance as ProcessingEngine.PluginInstance first, because
		// InitializeAsync later casts that reference to the event interfaces. The loaded-projects
		// cache only gets a back-reference here and enumerates nothing until ProjectsMap is first
		// read.
		public ObmeRix()
		{
			Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering constructor for: {0}", this.ToString()));
			ProcessingEngine.PluginInstance = this;
			this._loadedProjectsCache = new ObmeRix.LoadedProjectsCache(this);
		}

		// Order matters here. PerformInitialize creates commands and queries services, so it runs
		// only after the switch to the main thread. The shell subscriptions come afterwards. The
		// property-change cookie is discarded, while the package-load cookie is kept so that
		// OnPackageLoaded can unsubscribe.
		protected override async System.Threading.Tasks.Task InitializeAsync(System.Threading.CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
		{
			await base.InitializeAsync(cancellationToken, progress);
			await base.JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
			this.PerformInitialize();
			this.FinishInitialization();

			IVsShell service = await GetServiceAsync(typeof(SVsShell)) as IVsShell;
			if (service != null)
			{
				service.AdviseShellPropertyChanges((IVsShellPropertyEvents)ProcessingEngine.PluginInstance, out uint pdwCookie);

				this._vsShell6 = service as IVsShell6;
				if (this._vsShell6 != null)
				{
					// Stored as a nullable value so OnPackageLoaded can tell whether a
					// subscription exists before it calls UnadvisePackageLoadEvents.
					this._packageLoadEventsCookie = this._vsShell6.AdvisePackageLoadEvents((IVsPackageLoadEvents)ProcessingEngine.PluginInstance);
				}
			}
		}

		// Acts only when this package's own GUID is reported. It unsubscribes at once, so the body
		// runs a single time, then creates the error list pane, opens a report given on the
		// command line and activates the guidOnLoadUIContext context. The finally block sets
		// _deferredLoadingCompleted even when a step throws or returns early, and it also does so
		// for the load events of other packages. The theme and solution handlers read that flag
		// before they touch DynamicErrorListControl.
		void IVsPackageLoadEvents.OnPackageLoaded(ref Guid packageGuid, IVsPackage package)
		{
			try
			{
				if (packageGuid.Equals(GuidList.guidObmeRixPkg))
				{
					if ((this._vsShell6 != null) && this._packageLoadEventsCookie.HasValue)
					{
						this._vsShell6.UnadvisePackageLoadEvents(this._packageLoadEventsCookie.Value);
					}
					// Passing true lets InitializeErrorListWindow silently drop a COMException
					// wrapped in an AggregateException, instead of reporting it as an internal
					// error during package load.
					this.InitializeErrorListWindow(true);
					this.CheckOpenLogAtStart();

					IVsMonitorSelection monitorSelectionService = this.GetService(typeof(IVsMonitorSelection)) as IVsMonitorSelection;
					if (monitorSelectionService == null)
					{
						return;
					}

					Guid guidLoadedUIContext = GuidList.guidOnLoadUIContext;
					uint cookieLoadedContext;
					if (monitorSelectionService.GetCmdUIContextCookie(ref guidLoadedUIContext, out cookieLoadedContext) != VSConstants.S_OK)
					{
						return;
					}

					// Activates the UI context (value 1) through the cookie obtained above. If the
					// selection service or the cookie lookup fails, the context stays inactive,
					// but the finally block still marks deferred loading as complete.
					monitorSelectionService.SetCmdUIContext(cookieLoadedContext, 1);
				}
			}
			finally
			{
				this._deferredLoadingCompleted = true;
			}
		}

		// Looks for a '/command' switch whose next argument contains ObmeRix.OpenAnalysisReport,
		// and treats the rest of that argument as the log path. The loop starts at 1 to skip the
		// executable and stops one short of the end, so args[index + 1] is always in range.
		// Example: arguments '/command' and 'ObmeRix.OpenAnalysisReport C:\r.log' give logPath
		// 'C:\r.log' after Replace and Trim. Only the first matching switch is honoured.
		private void CheckOpenLogAtStart()
		{
			string[] args = Environment.GetCommandLineArgs();
			for (int index = 1; index < args.Length - 1; index++)
			{
				if (args[index].Equals("/command", StringComparison.OrdinalIgnoreCase))
				{
					string command = args[index + 1];
					if (command.Contains("ObmeRix.OpenAnalysisReport"))
					{
						this.StatusBarClear();

						string logPath = command.Replace("ObmeRix.OpenAnalysisReport", string.Empty).Trim();

						// The pane is shown before LoadLog so the loaded messages have a created,
						// visible DynamicErrorListControl to fill.
						this.ShowDynamicErrorList(null, null);
						ProcessingEngine.Instance.LoadLog(logPath);
						return;
					}
				}
			}
		}

		// Must run on the main thread before any command can be invoked. It sets trace mode from
		// settings and stores this instance in the static Package field, which the DTE and service
		// properties rely on. It then registers the command handlers under
		// GuidList.guidObmeRixCmdSet, creates the Application instance, loads the recent-logs list
		// and hooks suppression, incremental-analysis and theme events. It throws when the menu
		// command service is missing, because every AddCommand call would fail anyway.
		private void PerformInitialize()
		{
			TraceGuard.SetTraceMode(SettingsManager.Instance.Settings.TraceModeEVBENOR);
			TraceGuard.TraceMessage("ObmeRix Version: 7.20.63382.3731", TraceEventType.Information);
			TraceGuard.TraceMessage("Entering package initialization", TraceEventType.Information);

			// Assigned early because the static DTE property returns null while Package is unset,
			// and _IVsSolution and SolutionWorkspaceService dereference it directly.
			ObmeRix.Package = this;

			Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering Initialize() of: {0}", this.ToString()));
			base.Initialize();
			this.CppProjectEngineInstance = new MSVCProjectEngine();
			ObmeRix.MCS = this.GetService(typeof(IMenuCommandService)) as OleMenuCommandService;

			if (ObmeRix.MCS == null)
			{
				Exception exception = new InvalidOperationException("Unable to retrieve menu command service.");
				Utility.ProcessInternalError(exception);
				throw exception;
			}

			// Each id is combined with GuidList.guidObmeRixCmdSet inside AddCommand, and the
			// handler receives the OleMenuCmdEventArgs that GetParamFromEventArgs reads for
			// optional arguments.
			this.AddCommand(257, new EventHandler(this.ProcessCurrentFile));
			this.AddCommand(266, new EventHandler(this.ProcessOpenFiles));
			this.AddCommand(258, new EventHandler(this.ProcessCurrentProject));
			this.AddCommand(259, new EventHandler(this.ProcessSolution));
			this.AddCommand(310, new EventHandler(this.ProcessSelectedItems));
			this.AddCommand(260, new EventHandler(this.ShowOptions));
			this.AddCommand(265, new EventHandler(this.ShowRegistration));
			this.AddCommand(307, new EventHandler(this.ResetSettingstoDefaults));
			this.AddCommand(297, new EventHandler(this.ResetErrorstoDefaults));
			this.AddCommand(308, new EventHandler(this.ExportConfig));
			this.AddCommand(309, new EventHandler(this.ImportConfig));
			this.AddCommand(261, new EventHandler(this.LoadLog));
			this.AddCommand(262, new EventHandler(this.SaveLog));
			this.AddCommand(263, new EventHandler(this.SaveCurrentLog));
			this.AddCommand(264, new EventHandler(this.SaveHtmlLog));
			this.AddCommand(4499, new EventHandler(this.ShowRetiredMessageWizzard));
			this.AddCommand(4502, new EventHandler(this.EnableIncrementalAnalysis));
			this.AddCommand(4503, new EventHandler(this.DisableIncrementalAnalysis));
			// These two display toggles also get a BeforeQueryStatus handler that copies the
			// current setting into Checked each time the menu is queried. That is what lets
			// EnableCweDisplay and EnableSASTDisplay flip the setting by negating Checked.
			this.AddCommand(4505, new EventHandler(this.EnableCweDisplay)).BeforeQueryStatus += this.EnableCweCommand_BeforeQueryStatus;
			this.AddCommand(4608, new EventHandler(this.EnableSASTDisplay)).BeforeQueryStatus += this.EnableSASTCommand_BeforeQueryStatus;

			this.AddCommand(291, new EventHandler(this.ShowDocumentationPdf));
			this.AddCommand(292, new EventHandler(this.ShowDocumentationHtml));
			this.AddCommand(322, new EventHandler(this.ShowDocumentationOutput));
			this.AddCommand(294, new EventHandler(this.AskSupport));
			this.AddCommand(305, new EventHandler(this.TestGUI));
			this.AddCommand(306, new EventHandler(this.CheckForUpdate));
			this.AddCommand(327, new EventHandler(this.About));
			this.AddCommand(304, new EventHandler(this.ShowDynamicErrorList));
			this.AddCommand(295, new EventHandler(this.NavigateToNext));
			this.AddCommand(296, new EventHandler(this.NavigateToPrev));

			this.AddCommand(328, new EventHandler(this.MarkMessagesAsFalseAlarms));
			this.AddCommand(329, new EventHandler(this.UnMarkMessagesAsFalseAlarms));
			this.AddCommand(336, new EventHandler(this.AddMessagesToSuppress));
			this.AddCommand(337, new EventHandler(this.RemoveMessagesFromSuppress));
			this.AddCommand(338, new EventHandler(this.MarkMessagesAsImportant));

			// Registered with no handler and hidden, then passed to OleMruRootItem below as the
			// root of the recent-logs menu. EnableCommands later toggles its Enabled state through
			// RootMenuItem.
			OleMenuCommand recentFilesCommand = this.AddCommand(4357, null);
			recentFilesCommand.Visible = false;

			CommandManager.EnableCommands(enable: true);

			ObmeRix.AppInstance = new Application();
			ObmeRix.UIShell = (IVsUIShell)this.GetService(typeof(SVsUIShell));
			ObmeRix.MonitorUserContext = (IVsMonitorUserContext)this.GetService(typeof(SVsMonitorUserContext));
			// Looked up by id after registration so that their initial checked state can mirror
			// the saved IncrementalAnalysis setting.
			MenuCommand incrementalAnalysisEnableMenuItem = ObmeRix.MCS.FindCommand(new CommandID(GuidList.guidObmeRixCmdSet, 4502));
			MenuCommand incrementalAnalysisDisableMenuItem = ObmeRix.MCS.FindCommand(new CommandID(GuidList.guidObmeRixCmdSet, 4503));

			if (this.GetService(typeof(SVsShell)) is IVsShell shellService)
			{
				// ThrowOnFailure turns a failing HRESULT into an exception, which aborts the rest
				// of initialization. The returned cookie is kept in the cookie field.
				ErrorHandler.ThrowOnFailure(shellService.AdviseShellPropertyChanges(this, out this.cookie));
			}

			if (incrementalAnalysisEnableMenuItem != null && incrementalAnalysisDisableMenuItem != null)
			{
				incrementalAnalysisDisableMenuItem.Enabled = incrementalAnalysisEnableMenuItem.Enabled = true;
				// The nested assignment sets Enable.Checked to the setting and Disable.Checked to
				// its negation, so exactly one of the pair is checked. Example:
				// IncrementalAnalysis true gives Enable checked and Disable unchecked.
				incrementalAnalysisDisableMenuItem.Checked = !(incrementalAnalysisEnableMenuItem.Checked = SettingsManager.Instance.Settings.IncrementalAnalysis);
			}
			// Ids 325 and 326 reuse the ProcessSelectedItems and ProcessSolution handlers already
			// bound to 310 and 259. Only these two get BeforeQueryStatus logic that controls their
			// visibility and enabled state.
			OleMenuCommand startFilteredAnalysisCmd = this.AddCommand(325, new EventHandler(ProcessSelectedItems));
			OleMenuCommand startAnalysisCmd = this.AddCommand(326, new EventHandler(ProcessSolution));
			startFilteredAnalysisCmd.BeforeQueryStatus += this.AnalyzewithObmeRix_BeforeQueryStatus;
			startAnalysisCmd.BeforeQueryStatus += this.AnalyzewithObmeRixSln_BeforeQueryStatus;

			// The recent-logs file lives under the settings storage root. The MD5 of this path is
			// used as the mutex key both when loading here and when saving in
			// DTEEvents_OnBeginShutdown.
			this._recentLogsMruStoragePath = SettingsManager.Instance.SettingsStorageRoot + Path.DirectorySeparatorChar + "RecentLogsVS.mru";
			var itemFactory = new OleMruMenuItemFactory(MCS, 8192);
			// MruItemClickedEventHandler receives the entry number and file path when a recent log
			// is chosen. The same factory instance is given to both the root item and the menu.
			this._recentLogsMruList = new MruStripMenu(new OleMruRootItem(recentFilesCommand, MCS, itemFactory),
				MruItemClickedEventHandler,
				new FileInfo(this._recentLogsMruStoragePath),
				10,
				itemFactory);

			// When EnvironmentUtils.HasFIPSException is set, the list is loaded directly without
			// the path-hash mutex. DTEEvents_OnBeginShutdown makes the same choice when saving.
			if (EnvironmentUtils.HasFIPSException)
			{
				this._recentLogsMruList.LoadFromFileStorage();
			}
			else
			{
				EnvironmentUtils.ExecuteSynchronousOperationThroughMutex(
					() => { this._recentLogsMruList.LoadFromFileStorage(); },
					_recentLogsMruStoragePath.GetMD5());
			}

			// Forwards the message and project name from SuppressionUtils to the extension log in
			// the background, with an empty first argument.
			SuppressionUtils.SeveralSuppressFilesFound += delegate(object sender, SeveralSuppressFilesFoundEventArgs e)
			{
				Utility.LogMessageFromExtensionInBackground(string.Empty, e.Message, e.ProjectName);
			};

			// Keeps one error message per project during incremental preparation: the first
			// message for a project wins and later ones are dropped. The map stays null until
			// PrepareForIncrementalAnalysis creates it, so errors raised before the first build
			// are ignored.
			IncrementalAnalysisManager.ErrorOnProjectProcessing += delegate(object sender, IncrementalAnalysisProjectProcessingErrorEventArgs e)
			{
				if (ProjectsToIAProcessingErrorsMap != null && !ProjectsToIAProcessingErrorsMap.ContainsKey(e.ProjectName))
				{
					ProjectsToIAProcessingErrorsMap.Add(e.ProjectName, e.ErrorMessage);
				}
			};

			VSColorTheme.ThemeChanged += VSColorTheme_ThemeChanged;

			// Creates the first lazy configuration map. Nothing is computed until
			// GetConfigurationForProject or GetSuppressFilePathsForProject reads Value.
			ResetProjectConfigurationsCache();
		}

		// Theme colours are always rescanned. The error list control is repainted only once
		// deferred loading has completed and the control instance exists.
		private void VSColorTheme_ThemeChanged(ThemeChangedEventArgs e)
		{
			ColorThemeManager.Manager.RescanColorTheme();
			if (this._deferredLoadingCompleted && DynamicErrorListControl.Instance != null)
			{
				DynamicErrorListControl.Instance.UpdateColorTheme();
			}
		}

		// Reacts only to shell property -9014. When its value becomes false, initialization is
		// finished and the error list pane is created. Every other property is ignored, and 0 is
		// returned in all cases.
		public int OnShellPropertyChange(int propid, object var)
		{
			if (-9014 == propid)
			{
				if (!(bool)var)
				{
					this.FinishInitialization();
					this.InitializeErrorListWindow();
				}
			}

			return 0;
		}

		// The load and save events share one handler, which adds the log path to the recent-logs
		// menu. Calling this method again would subscribe the handler a second time.
		public void AssignDynamicErrorListEvents()
		{
			DynamicErrorListControl.Instance.LogLoaded += this.LogLoadedOrSavedEventHandler;
			DynamicErrorListControl.Instance.LogSaved += this.LogLoadedOrSavedEventHandler;
		}

		// Returns true when the solution service reports open-folder mode. In that case it also
		// clears all cached solution state (the current log name, configuration map, solution path
		// and directory, loaded projects, inter-project message cache and evaluation cache) and
		// warns the user. A failing HRESULT or a non-bool property value counts as false. Callers
		// such as ShowRetiredMessageWizzard stop when it returns true.
		public bool CheckFolderViewMode()
		{
			bool folderViewMode = false;
			Microsoft.VisualStudio.Shell.Interop.IVsSolution solutionService = ObmeRix._IVsSolution;
			if (solutionService != null)
			{
				object isSolutionFolderMode;
				var result = solutionService.GetProperty((int)__VSPROPID7.VSPROPID_IsInOpenFolderMode, out isSolutionFolderMode);
				if (result == VSConstants.S_OK)
				{
					if (isSolutionFolderMode is bool)
					{
						folderViewMode = (bool)isSolutionFolderMode;
					}
					if (folderViewMode)
					{
						DynamicErrorListControl.Instance.CurrentLogFile = string.Empty;
						this.ResetProjectConfigurationsCache();
						this.CurrentSolutionDirectory = null;
						this.CurrentSolutionPath = null;
						this._loadedProjectsCache.Clear();

						ProcessingEngine.RetiredMessageBase.ResetInterProjectCache();
						// Passing true makes the background reset skip reading DTE, so
						// ProjectEvaluationCache receives empty solution, platform and
						// configuration.
						this.ResetProjectEvaluationCache(true);
						Utility.WarningMessage(Resources.FolderViewModeUnavailable);
					}
				}
			}
			return folderViewMode;
		}

		// Replaces the lazy map only when it has already been evaluated or never existed. An
		// unevaluated Lazy is kept, because its factory will read the current solution state on
		// first use anyway.
		private void ResetProjectConfigurationsCache()
		{
			if (this._projectConfigurationsCache == null || this._projectConfigurationsCache.IsValueCreated)
			{
				this._projectConfigurationsCache = new Lazy<ConcurrentDictionary<string, Tuple<string, string>>>(GetProjectConfigurations);
			}
		}

		public int OnBeforeActiveSolutionCfgChange(Microsoft.VisualStudio.Shell.Interop.IVsCfg pOldActiveSlnCfg, Microsoft.VisualStudio.Shell.Interop.IVsCfg pNewActiveSlnCfg)
		{
			return 0;
		}

		// Builds a case-insensitive map from project path to a tuple, taken from
		// ProjectEvaluationCache for the active solution configuration. GetConfigurationForProject
		// reads Item1 as the platform and Item2 as the configuration. When the platform,
		// configuration or solution path is blank (for example with no solution open), an empty
		// map is returned and stays cached until the next reset. Lookups then return null for
		// every project.
		private ConcurrentDictionary<string, Tuple<string, string>> GetProjectConfigurations()
		{
			using (new TraceGuard(System.Reflection.MethodBase.GetCurrentMethod().Name, TraceEventType.Verbose))
			{
				this.GetActiveConfigurationAndPlatform(out string platform, out string configuration);
				string solution = this.GetProjectGroupFilename();
				TraceGuard.TraceMessage(() => $"{platform}|{configuration}|{solution}", TraceEventType.Verbose);

				var projectsMap = new ConcurrentDictionary<string, Tuple<string, string>>(StringComparer.OrdinalIgnoreCase);
				if (String.IsNullOrWhiteSpace(platform) || String.IsNullOrWhiteSpace(configuration) || String.IsNullOrWhiteSpace(solution))
				{
					TraceGuard.TraceMessage("No project configurations retrieved.", TraceEventType.Verbose);
					return projectsMap;
				}

				foreach (var projectConfig in ProjectEvaluationCache.GetProjectsFromSolution(solution, platform, configuration, out int errorCode))
				{
					TraceGuard.TraceMessage(
						() => $"Retrieved configuration: {projectConfig.Key}|{projectConfig.Value.Item1}|{projectConfig.Value.Item2}",
						TraceEventType.Verbose);
					var newVal = new Tuple<string, string>(projectConfig.Value.Item1, projectConfig.Value.Item2);
					// Uses a last-wins updater: if the evaluation cache yields the same path
					// twice, even differing only in case, the later tuple replaces the earlier
					// one.
					_ = projectsMap.AddOrUpdate(projectConfig.Key, newVal, (key, oldVal) => newVal);
				}
				return projectsMap;
			}
		}

		// Changing the active configuration invalidates all three caches. The evaluation cache is
		// refreshed on a background thread with the newly active platform and configuration.
		public int OnAfterActiveSolutionCfgChange(Microsoft.VisualStudio.Shell.Interop.IVsCfg pOldActiveSlnCfg, Microsoft.VisualStudio.Shell.Interop.IVsCfg pNewActiveSlnCfg)
		{
			this._loadedProjectsCache.Clear();
			this.ResetProjectConfigurationsCache();
			this.ResetProjectEvaluationCache(false);

			return 0;
		}

		// Runs on a new thread so the calling solution event does not wait for
		// ProjectEvaluationCache. The lock makes overlapping resets reach the cache one at a time,
		// in lock-acquisition order rather than call order. It does nothing once the IDE is
		// shutting down. A COMException while reading DTE falls back to empty strings, and any
		// other exception is reported as an internal error instead of ending the process.
		private void ResetProjectEvaluationCache(bool onCloseSolution = false)
		{
			new System.Threading.Thread(() =>
			{
				try
				{
					if (this.IDEWantsShutDown())
					{
						return;
					}

					lock (this._evaluationResetLocker)
					{
						string platform = string.Empty;
						string configuration = string.Empty;
						string solutionPath = string.Empty;

						// On solution close the three empty strings are kept, so the evaluation
						// cache is given no solution and no configuration.
						if (!onCloseSolution)
						{
							try
							{
								this.GetActiveConfigurationAndPlatform(out platform, out configuration);
								solutionPath = this.GetProjectGroupFilename();
							}
							catch (COMException e)
							{
								var emptyString = string.Empty;

								solutionPath = emptyString;
								configuration = emptyString;
								platform = emptyString;

								TraceGuard.TraceMessage("COM exception was encountered.", TraceEventType.Verbose);
								TraceGuard.TraceMessage(e.ToString(), TraceEventType.Verbose);
							}
						}

						ProjectEvaluationCache.SetSolutionAndConfiguration(solutionPath, platform, configuration);
					}
				}
				catch (Exception e)
				{
					Utility.ProcessInternalError(e);
				}
			}).Start();
		}

		// Walks MenuBar, then Extensions, then ObmeRix in the DTE command bars, and sets icons on
		// every button found below that submenu. Any failure, such as a missing menu entry or a
		// failed cast, is swallowed and leaves the icons unchanged.
		public void UpdateMenuIcons()
		{
			try
			{
				var solutionExplorerPath = @"MenuBar";
				var commandBar = ((CommandBars)ObmeRix.DTE.CommandBars)[solutionExplorerPath];
				CommandBarPopup extensionsMenuItem = (CommandBarPopup)commandBar.Controls["Extensions"];
				CommandBarPopup evbenorMenuItem = (CommandBarPopup)extensionsMenuItem.Controls["ObmeRix"];

				this.InternalUpdateMenuIcons(evbenorMenuItem.Controls);
			}
			catch (Exception)
			{
			}
		}

		// Matches each button's tooltip against the keys of PkgCmdIDList.MenuIcons after stripping
		// '&amp;', '&' and '.' and trimming, ignoring case. Popups recurse into their controls.
		// Example: tooltip 'Check &Solution...' and key 'Check Solution' both reduce to 'Check
		// Solution'. A clone is converted, which leaves the shared MenuIcons bitmap untouched.
		private void InternalUpdateMenuIcons(CommandBarControls controls)
		{
			foreach (var ctrl in controls)
			{
				Func<string, string> trim = s => s.Replace("&amp;", "").Replace("&", "").Replace(".", "").Trim();

				if (ctrl is CommandBarButton)
				{
					//menu items other than ObmeRix submenu.
					var cmdBtnControl = ctrl as Microsoft.VisualStudio.CommandBars.CommandBarButton;
					//get the first key value pair where the menu items text to coressponding image text.
					var bmpForMenu = PkgCmdIDList.MenuIcons.Where(x => trim(x.Key).Equals(trim(cmdBtnControl.TooltipText), StringComparison.InvariantCultureIgnoreCase)).Select(x => x.Value).FirstOrDefault();

					if (bmpForMenu != null)
					{
						bmpForMenu = bmpForMenu.Clone() as System.Drawing.Bitmap;
						if (bmpForMenu != null)
						{
							cmdBtnControl.Picture = ImageHelper.BitmapToStdPicture(bmpForMenu);
						}
					}
				}
				else if (ctrl is CommandBarPopup)
				{
					var popupControl = ctrl as Microsoft.VisualStudio.CommandBars.CommandBarPopup;
					//recursively set images for ObmeRix submenus.
					this.InternalUpdateMenuIcons(popupControl.Controls);
				}
			}
		}

		private void GetIDEExtensionsList(out string extensionsList)
		{
			extensionsList = string.Empty;
			extensionsList += "Installed components:" + Environment.NewLine;
			extensionsList = VSSearchUtils.GetInstalledComponents();
		}

		// Marks background loading as complete and discards every project-derived cache, so the
		// next lookups enumerate the fully loaded solution and evaluate the current configuration.
		public int OnAfterBackgroundSolutionLoadComplete()
		{
			using (new TraceGuard(System.Reflection.MethodBase.GetCurrentMethod().Name, TraceEventType.Information))
			{
				BackgroundLoadingState = PackageBackgroundLoadingState.LoadingCompleted;

				this.ResetProjectConfigurationsCache();
				this.ResetProjectEvaluationCache();

				_loadedProjectsCache.Clear();
				CurrentSolutionPath = null;
				CurrentSolutionDirectory = null;

				return 0;
			}
		}

		public int OnAfterLoadProjectBatch(bool fIsBackgroundIdleBatch)
		{
			return 0;
		}

		public int OnBeforeBackgroundSolutionLoadBegins()
		{
			using (new TraceGuard(System.Reflection.MethodBase.GetCurrentMethod().Name, TraceEventType.Information))
			{
				BackgroundLoadingState = PackageBackgroundLoadingState.LoadingInProgress;
				return 0;
			}
		}

		// An idle background batch switches the state to LoadingInProgress if it is not already;
		// foreground batches leave the state unchanged.
		public int OnBeforeLoadProjectBatch(bool fIsBackgroundIdleBatch)
		{
			using (new TraceGuard(System.Reflection.MethodBase.GetCurrentMethod().Name, "fIsBackgroundIdleBatch is: " + fIsBackgroundIdleBatch, TraceEventType.Information))
			{
				if ((BackgroundLoadingState != PackageBackgroundLoadingState.LoadingInProgress) && (fIsBackgroundIdleBatch))
				{
					BackgroundLoadingState = PackageBackgroundLoadingState.LoadingInProgress;
				}

				TraceGuard.TraceMessage("BackgroundLoadingState on exit is: " + BackgroundLoadingState, TraceEventType.Information);

				return 0;
			}
		}

		public int OnBeforeOpenSolution(string pszSolutionFilename)
		{
			return 0;
		}

		// Returning false tells the shell to load the batch now rather than postpone it to the
		// next idle period.
		public int OnQueryBackgroundLoadProjectBatch(out bool pfShouldDelayLoadToNextIdle)
		{
			pfShouldDelayLoadToNextIdle = false;
			return 0;
		}

		// Wraps the IDE main window handle as a WinForms owner. Returns null when DTE has no main
		// window or the DTE call throws, and About then shows its dialog without an owner.
		public IWin32Window GetParent()
		{
			try
			{
				if (ObmeRix.DTE.MainWindow != null)
				{
					return new NativeWindowWrapper(ObmeRix.DTE.MainWindow.HWnd);
				}
			}
			catch (Exception)
			{
			}
			return null;
		}

		// Clears the project caches and starts a background reset with empty solution data. The
		// solution path and directory are recomputed on their next read.
		public int OnAfterCloseSolution(object pUnkReserved)
		{
			_loadedProjectsCache.Clear();

			this.ResetProjectConfigurationsCache();
			this.ResetProjectEvaluationCache(onCloseSolution: true);

			this.CurrentSolutionDirectory = null;
			this.CurrentSolutionPath = null;

			return 0;
		}

		// A project loaded into the solution changes the project set, so the enumerated projects,
		// the configuration map and the solution path and directory are discarded. The evaluation
		// cache is left as it is.
		public int OnAfterLoadProject(Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pStubHierarchy, Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pRealHierarchy)
		{
			this._loadedProjectsCache.Clear();
			this.ResetProjectConfigurationsCache();

			this.CurrentSolutionPath = null;
			this.CurrentSolutionDirectory = null;

			return 0;
		}

		public int OnAfterOpenProject(Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pHierarchy, int fAdded)
		{
			this._loadedProjectsCache.Clear();
			this.ResetProjectConfigurationsCache();

			this.CurrentSolutionPath = null;
			this.CurrentSolutionDirectory = null;

			return 0;
		}

		// Treats every solution open as the start of background loading and resets all cached
		// solution state, including the current log name and the inter-project message cache. For
		// a solution recognized by Utility.IsUnrealEngineSolution, under a license that is neither
		// enterprise nor free, rows already in the error list are cleared. That check runs only
		// after deferred loading has completed.
		public int OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
		{
			this.BackgroundLoadingState = PackageBackgroundLoadingState.LoadingInProgress;

			if ((this._deferredLoadingCompleted) &&
				(DynamicErrorListControl.Instance != null))
			{
				DynamicErrorListControl.Instance.CurrentLogFile = string.Empty;
			}

			this.CurrentSolutionDirectory = null;
			this.CurrentSolutionPath = null;

			_loadedProjectsCache.Clear();

			ProcessingEngine.RetiredMessageBase.ResetInterProjectCache();
			this.ResetProjectEvaluationCache();

			bool isUnrealEngineSolution = (this._deferredLoadingCompleted) &&
										  (SettingsManager.Instance.LicenseInfo.licenseType != LicenseInfoExtensions.LicenseTypes.EnterpriseLicense) &&
										  (!SettingsManager.Instance.LicenseInfo.IsFreeLicense()) &&
										  (Utility.IsUnrealEngineSolution());

			if (isUnrealEngineSolution && (DynamicErrorListControl.Instance?.Plog.NumberOfRows != 0))
			{
				DynamicErrorListControl.Instance?.ClearErrorList();
			}

			return 0;
		}

		// Only the loaded-projects map is dropped. The configuration map keeps its entry for the
		// closing project until the next reset.
		public int OnBeforeCloseProject(Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pHierarchy, int fRemoved)
		{
			this._loadedProjectsCache.Clear();
			return 0;
		}

		public int OnBeforeCloseSolution(object pUnkReserved)
		{
			return 0;
		}

		public int OnBeforeUnloadProject(Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pRealHierarchy,
			Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pStubHierarchy)
		{
			return 0;
		}

		public int OnQueryCloseProject(Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel)
		{
			return 0;
		}

		public int OnQueryCloseSolution(object pUnkReserved, ref int pfCancel)
		{
			return 0;
		}

		public int OnQueryUnloadProject(Microsoft.VisualStudio.Shell.Interop.IVsHierarchy pRealHierarchy, ref int pfCancel)
		{
			return 0;
		}

		// Shows the error list before loading the chosen log. A path that no longer exists is
		// reported and removed from the menu by its entry number instead of being loaded.
		private void MruItemClickedEventHandler(int number, string filename)
		{
			this.ShowDynamicErrorList(null, null);

			if (!File.Exists(filename))
			{
				Utility.InformationMessage(string.Format(Resources.FIleDoesNotExist, filename));
				this._recentLogsMruList.RemoveFile(number);
				return;
			}

			ProcessingEngine.Instance.LoadLog(filename);
		}

		// The event can arrive off the UI thread, so the add is marshalled onto the error list
		// control's thread with Invoke, which blocks until the MRU list is updated. Before the
		// list exists the event is ignored.
		private void LogLoadedOrSavedEventHandler(object sender, LogEventArgs e)
		{
			if (this._recentLogsMruList == null)
			{
				return;
			}

			if (DynamicErrorListControl.Instance.InvokeRequired)
			{
				DynamicErrorListControl.Instance.Invoke(new Action<string>(this._recentLogsMruList.AddFile), e.LogPath);
				return;
			}
			this._recentLogsMruList.AddFile(e.LogPath);
		}

		// Reading the lazy Value builds the whole configuration map on the calling thread the
		// first time after each reset.
		public void GetConfigurationForProject(string projectPath, out string configuration, out string platform)
		{
			// A project missing from the cache gets null for both configuration and platform;
			// lookups ignore case.
			if (!this._projectConfigurationsCache.Value.TryGetValue(projectPath, out Tuple<string, string> projectConfig))
			{
				platform = null;
				configuration = null;
				return;
			}
			platform = projectConfig.Item1;
			configuration = projectConfig.Item2;
		}

		public IAnalyzerServiceSession GetAnalyzerServiceSession()
		{
			return new RemoteAnalyzerServiceSession();
		}

		// Recolours the bitmap using the theme manager's colour for the given index as the ARGB
		// foreground passed to GetThemedBitmap.
		public Bitmap ApplyColorTheme(Bitmap bmp, EVBENORColorIndexes backgroundColorIndex)
		{
			var forecolorARGB = ColorThemeManager.Manager.GetColorForComponent(backgroundColorIndex).Value;
			return ImageThemingUtilities.GetThemedBitmap(bmp, forecolorARGB);
		}

		// Checks Disable and unchecks Enable without touching the IncrementalAnalysis setting,
		// unlike ChangeIncrementalAnalysysState. Returns quietly when the menu service or either
		// command is missing.
		public void DisableIncrementalAnalysisMenuItem()
		{
			if (ObmeRix.MCS == null)
			{
				return;
			}

			MenuCommand incrementalAnalysisEnableMenuItem = ObmeRix.MCS.FindCommand(new CommandID(GuidList.guidObmeRixCmdSet, 4502));
			MenuCommand incrementalAnalysisDisableMenuItem = ObmeRix.MCS.FindCommand(new CommandID(GuidList.guidObmeRixCmdSet, 4503));

			if (incrementalAnalysisEnableMenuItem == null || incrementalAnalysisDisableMenuItem == null)
			{
				return;
			}

			incrementalAnalysisDisableMenuItem.Checked = !(incrementalAnalysisEnableMenuItem.Checked = false);
		}

		// Re-syncs the menu pair with the setting currently held by SettingsManager, saving only
		// when asked.
		public void UpdateIncrementalAnalysisMenuItem(bool saveAfterUpdate)
		{
			this.ChangeIncrementalAnalysysState(SettingsManager.Instance.Settings.IncrementalAnalysis, saveAfterUpdate);
		}

		// When UIShell accepts EnableModeless(0), the form is shown owned by the IDE main window
		// and modeless windows are re-enabled afterwards. Without UIShell, or when it refuses, the
		// form is shown without an owner.
		public void ShowModalDialogForIDE(Form frm)
		{
			if (ObmeRix.UIShell != null &&
				ObmeRix.UIShell.EnableModeless(0) == Microsoft.VisualStudio.VSConstants.S_OK)
			{
				frm.ShowDialog(new NativeWindowWrapper(ObmeRix.DTE.MainWindow.HWnd));
				ObmeRix.UIShell.EnableModeless(1);
			}
			else
			{
				frm.ShowDialog();
			}
		}

		// The identity is 'MSVS:' followed by the DTE version string that Application reports.
		public string GetIDEIdentity()
		{
			return "MSVS:" + this.GetIDEVersion();
		}

		// Returns the first line of an EnvDTE TextDocument, or its last line when TheEnd is true.
		// Any other object yields -1.
		public int GetDocBorderLineNumber(object IDESpecificDocument, bool TheEnd)
		{
			TextDocument document = IDESpecificDocument as TextDocument;
			if (document == null)
			{
				return -1;
			}

			if (TheEnd)
			{
				return document.EndPoint.Line;
			}
			else
			{
				return document.StartPoint.Line;
			}
		}

		// Reports the upper line of the current selection, whichever direction it was made in, and
		// -1 for non-TextDocument input.
		public int GetCurrentLineNumber(object IDESpecificDocument)
		{
			var document = IDESpecificDocument as TextDocument;

			if (document == null)
			{
				return -1;
			}

			return document.Selection.TopPoint.Line;
		}

		public void MoveSelectionToLineInIDEDocument(object IDESpecificDocument, int line)
		{
			TextDocument document = IDESpecificDocument as TextDocument;

			if (document == null)
			{
				return;
			}

			document.Selection.GotoLine(line);
		}

		// Selecting the whole line changes the editor selection as a side effect. The text is
		// returned with trailing whitespace removed, and null is returned for non-TextDocument
		// input.
		public string GetCurrentLineText(object IDESpecificDocument)
		{
			TextDocument document = IDESpecificDocument as TextDocument;

			if (document == null)
			{
				return null;
			}

			TextSelection selection = document.Selection;

			selection.SelectLine();

			return selection.Text.TrimEnd(Array.Empty<char>());
		}

		// Also toggles the recent-logs root menu item, which is null-checked because it exists
		// only after PerformInitialize.
		public void EnableCommands(bool enable)
		{
			CommandManager.EnableCommands(enable);
			if (this._recentLogsMruList != null)
			{
				this._recentLogsMruList.RootMenuItem.Enabled = enable;
			}
		}

		public void UpdateEVBENORWindowPaneTitleAndIconForNewMessages()
		{
			//if it is the only message returned by a check for new messages, 
			//do not update to new messages because no new messages were found
			if (DynamicErrorListControl.Instance.VisibleRowsCount == 1 && DynamicErrorListControl.Instance.Plog.RenewMessageIsPresent)
			{
				return;
			}

			// The caption change runs on the control's UI thread. One visible row uses the
			// singular resource; otherwise the count is formatted into the plural resource, so 3
			// rows put 3 into NewMessagesInEVBENORWindow.
			Utility.CommonUIInvoke(DynamicErrorListControl.Instance, new System.Action(() =>
			{
				if (DynamicErrorListControl.Instance.VisibleRowsCount == 1)
				{
					ObmeRix.SetEVBENORErrorCaption(Resources.NominalCaption + " " + Resources.NewMessagesInEVBENORWindow_one);
				}
				else
				{
					ObmeRix.SetEVBENORErrorCaption(Resources.NominalCaption + " " + string.Format(Resources.NewMessagesInEVBENORWindow, DynamicErrorListControl.Instance.VisibleRowsCount));
				}
			}));
		}

		// COMException from the DTE status bar is swallowed, so progress reporting never
		// interrupts the analysis that calls it.
		public void StatusBarMakeProgress(bool Progress, string Text, int completed, int total)
		{
			try
			{
				ObmeRix.DTE.StatusBar.Progress(Progress, Text, completed, total);
			}
			catch (COMException)
			{
			}
		}

		public void StatusBarClear()
		{
			ObmeRix.DTE.StatusBar.Clear();
		}

		public void StatusBarSetMessage(string message)
		{
			try
			{
				ObmeRix.DTE.StatusBar.Text = message;
			}
			catch (COMException)
			{
			}
		}

		// Reads InstallDir from a fixed HKLM key and appends devenv.exe. Returns an empty string
		// when the key or the value is missing.
		public string GetTrialExtensionReturnIconExePath()
		{
			string devenvExePath = string.Empty;
			string vsVersion = "14.0";
			var localMachineKeyPath = $@"HKEY_LOCAL_MACHINE\Software\Microsoft\VisualStudio\{vsVersion}";
			string vsRoot = Microsoft.Win32.Registry.GetValue(localMachineKeyPath, "InstallDir", null) as string;
			if (!string.IsNullOrEmpty(vsRoot))
			{
				devenvExePath = vsRoot + "devenv.exe";
			}

			return devenvExePath;
		}

		public string GetCurrentEditorSelection()
		{
			return ObmeRix.AppInstance.GetCurrentSelection();
		}

		public Hashtable GetControlColors(out bool result)
		{
			return this.GetCurrentColorsForTheme(out result);
		}

		// False until PerformInitialize creates AppInstance. Background work such as
		// ResetProjectEvaluationCache and InitializeErrorWindowAsync checks it to stop during
		// shutdown.
		public bool IDEWantsShutDown()
		{
			return ObmeRix.AppInstance != null && ObmeRix.AppInstance.VisualStudioWantShutdown();
		}

		public string PlaceTODOMArkInCode(ErrorInfo ei)
		{
			return ObmeRix.AppInstance.AddTODOtaskMark(ei);
		}

		public bool PlaceFAMarkInCode(ErrorInfo ei, bool enableMark)
		{
			return ObmeRix.AppInstance.ProcessMarkErrorInfo(ei, enableMark);
		}

		public bool OpenFileInIDEAndNavigateTo(string path, int line, int column, int[] hightLightLines = null)
		{
			return ObmeRix.AppInstance.OpenDocumentAndNavigateTo(path, line, column, hightLightLines);
		}

		public bool IsProjectGroupOpen()
		{
			return ObmeRix.AppInstance.IsSolutionOpen();
		}

		public void OpenProjectInIDE(string Path)
		{
			ObmeRix.AppInstance.OpenProjectInMSVS(Path);
		}

		public string GetIDEVersion()
		{
			return ObmeRix.AppInstance.GetDTEVersion();
		}

		public void BringEVBENORToolWindowToFront()
		{
			ObmeRix.AppInstance.BringEVBENORToolWindowToFront();
		}

		// Maps the command enum to its DTE command name and asks Application for its key binding.
		// An unlisted value passes an empty name to GetBindingForCommand.
		public string GetKeyBindingsForCommand(ObmeRixGLobalCommands Command)
		{
			string cmdString = string.Empty;

			if (Command == ObmeRixGLobalCommands.AnalyzerOutputNavigateToNext)
			{
				cmdString = "ObmeRix.NavigateToNextMessage";
			}
			else if (Command == ObmeRixGLobalCommands.AnalyzerOutputNavigateToPrevious)
			{
				cmdString = "ObmeRix.NavigateToPreviousMessage";
			}
			else if (Command == ObmeRixGLobalCommands.AnalyzerOutputMarkSelectedMessagesAsFalseAlarms)
			{
				cmdString = "ObmeRix.MarkSelectedMessagesAsFalseAlarms";
			}
			else if (Command == ObmeRixGLobalCommands.AnalyzerOutputRemoveFalseAlarmMarkFromSelectedMessages)
			{
				cmdString = "ObmeRix.RemoveFalseAlarmMarkFromSelectedMessages";
			}
			else if (Command == ObmeRixGLobalCommands.AnalyzerOutputAddSelectedMessagesToSuppressFile)
			{
				cmdString = "ObmeRix.AddSelectedMessagesToSuppressFile";
			}
			else if (Command == ObmeRixGLobalCommands.AnalyzerOutputRemoveSelectedMessagesFromSuppressFile)
			{
				cmdString = "ObmeRix.RemoveSelectedMessagesFromSuppressFile";
			}
			else if (Command == ObmeRixGLobalCommands.AnalyzerOutputMarkOrUnmarkSelectedMessagesAsImportant)
			{
				cmdString = "ObmeRix.MarkOrUnmarkSelectedMessagesAsImportant";
			}

			return ObmeRix.AppInstance.GetBindingForCommand(cmdString);
		}

		// Returns an empty string when DTE or its Solution2 object is unavailable, so
		// CurrentSolutionPath then caches an empty string rather than null.
		private static string GetSolution()
		{
			string solutionFile = string.Empty;

			Solution2 solution = null;
			if (DTE != null)
			{
				solution = DTE.Solution as Solution2;
			}

			if (solution != null)
			{
				solutionFile = solution.FileName;
			}

			return solutionFile;
		}

		// Lazily cached solution file path. Assigning null makes the next read query DTE again,
		// which is how the solution and project events invalidate it.
		private string CurrentSolutionPath
		{
			get
			{
				if (this._currentSolutionPath == null)
				{
					this._currentSolutionPath = GetSolution();
				}

				return this._currentSolutionPath;
			}

			set
			{
				this._currentSolutionPath = value;
			}
		}

		// Defaults to the user's Personal folder when the solution has an empty FullName;
		// otherwise returns the directory of the solution file.
		private static string GetSolutionDirectory()
		{
			string directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			string fullName = ObmeRix.DTE.Solution.FullName;
			if (fullName.Length != 0)
			{
				directory = Path.GetDirectoryName(fullName);
			}

			return directory;
		}

		// If the directory still comes back empty, the process current directory is used. The
		// result is cached until it is set to null.
		private string CurrentSolutionDirectory
		{
			get
			{
				if (this._currentSolutionDirectory == null)
				{
					string directory = ObmeRix.GetSolutionDirectory();
					if (string.IsNullOrEmpty(directory))
					{
						directory = Environment.CurrentDirectory;
					}

					this._currentSolutionDirectory = directory;
				}

				return this._currentSolutionDirectory;
			}

			set
			{
				this._currentSolutionDirectory = value;
			}
		}

		public string GetProjectGroupDirectory()
		{
			return this.CurrentSolutionDirectory;
		}

		public string GetProjectGroupFilename()
		{
			return this.CurrentSolutionPath;
		}

		// Project file paths from the loaded-projects map. Reading it enumerates the solution
		// hierarchy whenever the map is empty.
		public IEnumerable<string> LoadedProjectsPaths
		{
			get
			{
				return this._loadedProjectsCache.ProjectsMap.Values;
			}
		}

		// Linear, case-insensitive search by project name. It returns an empty string when the
		// project is not found, and the File.Exists check in GetSuppressFilePathsForProject then
		// treats the project as missing.
		public string GetProjectFullPathByName(string projectName)
		{
			using (new TraceGuard(System.Reflection.MethodBase.GetCurrentMethod().Name, "Project name is: " + projectName, TraceEventType.Information))
			{
				foreach (var prj in this._loadedProjectsCache.ProjectsMap)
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

		// Builds macro values (Platform, Configuration, SolutionDir with exactly one trailing
		// separator, SolutionName) and asks SuppressionUtils for the project's suppress files,
		// merged with the solution-level ones. Example: directory 'C:\s' or 'C:\s\' both give
		// SolutionDir 'C:\s\'. When the project has no name or no configuration entry and a
		// solution path exists, an empty list is returned at once. Without a solution path the
		// method carries on to the File.Exists check.
		public IEnumerable<string> GetSuppressFilePathsForProject(string projectName)
		{
			using (new TraceGuard(System.Reflection.MethodBase.GetCurrentMethod().Name, "Project name is: " + projectName, TraceEventType.Verbose))
			{
				Dictionary<string, string> substitutionSource = new Dictionary<string, string>();
				string projectFilePath = GetProjectFullPathByName(projectName);
				if (this._projectConfigurationsCache.Value.TryGetValue(projectFilePath, out Tuple<string, string> projectConfiguration))
				{
					TraceGuard.TraceMessage(() => "Project configuration is: " + projectConfiguration.Item1 + "|" + projectConfiguration.Item2, TraceEventType.Verbose);
					substitutionSource.Add("Platform", projectConfiguration.Item1);
					substitutionSource.Add("Configuration", projectConfiguration.Item2);
				}

				string solution = ObmeRix.Package.GetProjectGroupFilename();
				substitutionSource.Add("SolutionDir", ObmeRix.Package.GetProjectGroupDirectory().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
				substitutionSource.Add("SolutionName", Path.GetFileNameWithoutExtension(solution));
				TraceGuard.TraceMessage(() => "Solution is: " + solution, TraceEventType.Verbose);

				if (string.IsNullOrEmpty(projectName) || projectConfiguration == null)
				{
					if (!string.IsNullOrWhiteSpace(solution))
					{
						return new List<string>();
					}
				}

				if (File.Exists(projectFilePath))
				{
					var paths = SuppressionUtils.GetSuppressPaths(projectFilePath, substitutionSource, this.GetSolutionSuppressPaths());
					if (paths.Any())
					{
						TraceGuard.TraceMessage(() => "Suppress paths are: " + string.Join("; ", paths), TraceEventType.Verbose);
					}

					return paths;
				}

				TraceGuard.TraceMessage(() => "Project path does not exist.", TraceEventType.Verbose);
				return new List<string>();
			}
		}

		// Solutions recognized by Utility.IsUnrealEngineSolution are searched on disk across their
		// directories. If no file is found, all documents are saved with File.SaveAll and the
		// search is repeated once. Other solutions take their paths from ProjectEvaluationCache.
		public IEnumerable<string> GetSolutionSuppressPaths()
		{
			var solution = this.GetProjectGroupFilename();

			if (Utility.IsUnrealEngineSolution())
			{
				var suppressFilePaths = SuppressionUtils.GetSuppressFiles(Utils.GetSolutionDirectories(solution));
				if (suppressFilePaths.Count() == 0)
				{
					ObmeRix.AppInstance.ExecuteDTECommand("File.SaveAll");
					suppressFilePaths = SuppressionUtils.GetSuppressFiles(Utils.GetSolutionDirectories(solution));
				}
				return suppressFilePaths;
			}

			return ProjectEvaluationCache.GetSolutionSuppressPaths();
		}

		// Inverts the per-project results into one entry per suppress file, listing every project
		// that uses it; paths and names are compared case-insensitively. Example: projects A and B
		// both returning file F give a single SuppressFilePath for F with the set {A, B}.
		public IEnumerable<SuppressFilePath> GetSuppressPaths()
		{
			var pathsFromProjectDict = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
			foreach (var pair in this._loadedProjectsCache.ProjectsMap)
			{
				foreach (var suppressPath in this.GetSuppressFilePathsForProject(pair.Key))
				{
					if (pathsFromProjectDict.ContainsKey(suppressPath))
					{
						pathsFromProjectDict[suppressPath].Add(pair.Key);
					}
					else
					{
						pathsFromProjectDict.Add(suppressPath, new HashSet<string>(StringComparer.OrdinalIgnoreCase) { pair.Key });
					}
				}
			}

			return pathsFromProjectDict.Select(p => new SuppressFilePath(p.Key, p.Value));
		}

		// Returns true when the node's automation object is a supported, loaded C++ or C# project,
		// which stops EnumProjects from descending further. The project is recorded only when its
		// file exists and its name is new, so a second project with the same name in any case
		// keeps the first path. True is still returned in that case.
		private bool CheckHierarchyForProject(Microsoft.VisualStudio.Shell.Interop.IVsHierarchy hierarchy, uint itemId, IDictionary<string, string> projects, bool solutionLoadDeferred)
		{
			Action<string, string, IDictionary<string, string>> registerProject = (name, fullName, cache) =>
			{
				TraceGuard.TraceMessage(() => "Project found: " + name + "(" + fullName + ")", TraceEventType.Verbose);

				if (cache.ContainsKey(name) || !File.Exists(fullName))
				{
					return;
				}

				cache.Add(name, fullName);
			};

			object pvar;
			int result = hierarchy.GetProperty(itemId, (int)__VSHPROPID.VSHPROPID_ExtObject, out pvar);

			if (!ErrorHandler.Succeeded(result))
			{
				TraceGuard.TraceMessage(() => "Error when retrieving property from hierarchy: " + result, TraceEventType.Verbose);
				return false;
			}

			var project = pvar as Project;
			if (project == null)
			{
				TraceGuard.TraceMessage(() => "Property object is not a project.", TraceEventType.Verbose);
				return false;
			}

			if (!Application.IsProjectKindSupported(project.Kind) ||
				((!this.CppProjectEngineInstance.IsCppProject(project) && !VCsProjectEngine.IsCsProject(project)) ||
				 Application.ProjectUnloaded(project)))
			{
				TraceGuard.TraceMessage(() => "Unsupported project found: " + project.Name + "(" + project.FullName + ")", TraceEventType.Verbose);
				return false;
			}

			registerProject(project.Name, project.FullName, projects);
			return true;
		}

		// Depth-first walk of the solution hierarchy. A node whose nested hierarchy starts at its
		// root is followed into that hierarchy. Otherwise the node is checked as a project and, if
		// it is not one, its children are visited through FirstChild and NextSibling. Null and
		// data-connection hierarchies are skipped along with all their children.
		private void EnumProjects(Microsoft.VisualStudio.Shell.Interop.IVsHierarchy hierarchy, uint itemId, IDictionary<string, string> projects, bool solutionLoadDeferred)
		{
			using (new TraceGuard(System.Reflection.MethodBase.GetCurrentMethod().Name, TraceEventType.Verbose))
			{
				if (hierarchy == null)
				{
					return;
				}

				if (IsIgnoredHierarchy(hierarchy))
				{
					return;
				}

				IntPtr nestedHierarchyObj;
				uint nestedItemId;
				Guid hierGuid = typeof(IVsHierarchy).GUID;
				int result = hierarchy.GetNestedHierarchy(itemId, ref hierGuid, out nestedHierarchyObj, out nestedItemId);
				if (result == VSConstants.S_OK && nestedHierarchyObj != IntPtr.Zero && nestedItemId == VSConstants.VSITEMID_ROOT)
				{
					IVsHierarchy nestedHierarchy = Marshal.GetObjectForIUnknown(nestedHierarchyObj) as IVsHierarchy;
					// GetNestedHierarchy hands back an AddRef'd pointer, and GetObjectForIUnknown
					// takes its own reference for the wrapper, so the raw reference is released
					// here.
					Marshal.Release(nestedHierarchyObj);
					if (nestedHierarchy != null)
					{
						this.EnumProjects(nestedHierarchy, VSConstants.VSITEMID_ROOT, projects, solutionLoadDeferred);
					}
				}
				else
				{
					if (this.CheckHierarchyForProject(hierarchy, itemId, projects, solutionLoadDeferred))
					{
						return;
					}

					object visibleProperty;
					result = hierarchy.GetProperty(itemId, (int)__VSHPROPID.VSHPROPID_FirstChild, out visibleProperty);
					while (result == VSConstants.S_OK)
					{
						// Application.GetItemId converts the boxed property into an item id.
						// VSITEMID_NIL ends the sibling chain.
						uint visibleId = ObmeRix.AppInstance.GetItemId(visibleProperty);
						if (visibleId == VSConstants.VSITEMID_NIL)
						{
							TraceGuard.TraceMessage(() => "Property value is VSITEMID_NIL.", TraceEventType.Verbose);
							break;
						}

						// A negative boxed int also ends the loop, so such ids are never recursed
						// into.
						if (visibleProperty is int && (int)visibleProperty < 0)
						{
							break;
						}

						this.EnumProjects(hierarchy, visibleId, projects, solutionLoadDeferred);
						visibleProperty = null;
						result = hierarchy.GetProperty(visibleId, (int)__VSHPROPID.VSHPROPID_NextSibling, out visibleProperty);
					}

					TraceGuard.TraceMessage(() => "GetProperty result is: " + result + "; value is: " +
						(visibleProperty == null ? "null" : visibleProperty is int ? visibleProperty.ToString() : visibleProperty is uint ? visibleProperty.ToString() : "not 'int' or 'uint'"),
						TraceEventType.Verbose);
				}
			}
		}

		private static bool IsIgnoredHierarchy(Microsoft.VisualStudio.Shell.Interop.IVsHierarchy hierarchy)
		{
			return hierarchy is IVsProjectDataConnection;
		}

		public void OpenURLInIDEWindow(string url)
		{
			ObmeRix.AppInstance.NavigateToURLInWindow(url);
		}

		public bool? SearchForLine(uint TargetLineHash_Cur, uint TargetLineHash_Prev, uint TargetLineHash_Next, out int lineToGo)
		{
			return ObmeRix.AppInstance.FindLineInMSVSDocument(TargetLineHash_Cur, TargetLineHash_Prev, TargetLineHash_Next, out lineToGo);
		}

		// Both outputs stay null unless the active configuration is a SolutionConfiguration2.
		// GetProjectConfigurations then treats them as blank and builds an empty map.
		public void GetActiveConfigurationAndPlatform(out string platform, out string configuration)
		{
			platform = null;
			configuration = null;
			if (ObmeRix.DTE.Solution.SolutionBuild.ActiveConfiguration is SolutionConfiguration2 sc)
			{
				platform = sc.PlatformName;
				configuration = sc.Name;
			}
		}

		// Opens Tools > Options at the registration page by passing the page GUID to the
		// Tools.Options command. A failure shows a warning instead of throwing.
		public void ShowRegistrationPage()
		{
			try
			{
				ObmeRix.AppInstance.ExecuteDTECommand("Tools.Options", typeof(OptionsPageRegistration).GUID.ToString());
			}
			catch (Exception)
			{
				Utility.WarningMessage(Resources.UnableToShowOptions);
			}
		}

		// Marks a running build as canceled. BuildEvents_OnBuildDone then resets the flag and
		// returns without loading logs or starting incremental analysis.
		private void BuildCancelBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if (this.BuildInProgress)
			{
				this.BuildCanceled = true;
			}
		}

		// Fetched from Package on first use and cached in m_dte. Returns null while Package is
		// unset.
		public static EnvDTE80.DTE2 DTE
		{
			get
			{
				if (ObmeRix.m_dte != null)
				{
					return ObmeRix.m_dte;
				}
				else if (ObmeRix.Package != null)
				{
					ObmeRix.m_dte = (DTE2)(ObmeRix.Package.GetService(typeof(_DTE)) as EnvDTE.DTE);
					return ObmeRix.m_dte;
				}
				else
				{
					return null;
				}
			}
		}

		// Queried from the package on every access, not cached. Package must already be set.
		public static IVsSolution _IVsSolution
		{
			get
			{
				return (IVsSolution)ObmeRix.Package.GetService(typeof(SVsSolution));
			}
		}

		public static IVsSolution7 _IVsSolution7
		{
			get
			{
				return ObmeRix._IVsSolution as IVsSolution7;
			}
		}

		// Cached after a non-null result; a null result is requested again on the next read.
		public static IVsSolutionWorkspaceService SolutionWorkspaceService
		{
			get
			{
				if (ObmeRix._solutionWorkspaceService != null)
				{
					return _solutionWorkspaceService;
				}

				ObmeRix._solutionWorkspaceService = (IVsSolutionWorkspaceService)ObmeRix.Package.GetService(typeof(SVsSolutionWorkspaceService));

				return ObmeRix._solutionWorkspaceService;
			}
		}

		public static bool SolutionLoadDeferred
		{
			get
			{
				var solution = ObmeRix._IVsSolution7;

				if (solution == null)
				{
					return false;
				}

				// Stays false if CommonUIInvoke does not run the action, and false is also
				// returned when IVsSolution7 is unavailable.
				var isSolutionLoadDeferred = false;

				// Solution load deferral checking requires the UI thread...
				Utility.CommonUIInvoke(DynamicErrorListControl.Instance, new Action(() =>
				{
					isSolutionLoadDeferred = solution.IsSolutionLoadDeferred();
				}));

				return isSolutionLoadDeferred;
			}
		}

		// Any exception from DTE while reading the active document yields null instead of
		// propagating.
		static internal EnvDTE.Document IDEActiveDocument
		{
			get
			{
				try
				{
					return DTE.ActiveDocument as EnvDTE.Document;
				}
				catch
				{
					return null;
				}
			}
		}

		// Creates an OleMenuCommand in the package command set and registers it.
		// ParametersDescription '$' lets the command accept an argument, which
		// GetParamFromEventArgs reads from InValue. The command is returned so callers can attach
		// BeforeQueryStatus.
		private OleMenuCommand AddCommand(int id, EventHandler eh)
		{
			if (ObmeRix.MCS != null)
			{
				// Create the command for the menu item.
				var cmdId = new CommandID(GuidList.guidObmeRixCmdSet, id);
				var cmdItem = new OleMenuCommand(eh, cmdId);
				cmdItem.ParametersDescription = "$";
				ObmeRix.MCS.AddCommand(cmdItem);
				return cmdItem;
			}

			throw new InvalidOperationException("Unable to retrieve menu command service.");
		}

		// The solution-level command is always visible and is enabled only while no analysis is
		// running.
		private void AnalyzewithObmeRixSln_BeforeQueryStatus(object sender, EventArgs e)
		{
			if (!(sender is OleMenuCommand command))
			{
				return;
			}

			// turn the command on
			command.Visible = true;
			command.Enabled = !ProcessingStarted.IsRunning;
		}

		// Visible only when some selected item is a C++ or C# project or source file, or a
		// solution folder containing such a project. Any exception during the check hides the
		// command. The enabled state depends only on whether analysis is running.
		private void AnalyzewithObmeRix_BeforeQueryStatus(object sender, EventArgs e)
		{
			var command = sender as OleMenuCommand;

			if (command == null)
			{
				return;
			}

			SelectedItems selection = ObmeRix.DTE.SelectedItems;
			bool enabled = false;

			try
			{
				foreach (SelectedItem item in selection)
				{
					if ((item.Project != null && (this.CppProjectEngineInstance.IsCppProject(item.Project) || VCsProjectEngine.IsCsProject(item.Project)))
						|| (item.ProjectItem != null && (this.CppProjectEngineInstance.IsCPPSource(item.ProjectItem) || VCsProjectEngine.IsCsSourceFile(item.ProjectItem))))
					{
						enabled = true;
						break;
					}
					else if ((item.Project != null && item.Project.ProjectItems != null) && this.CheckableItemsPresentInSolutionFolder(item.Project))
					{
						enabled = true;
						break;
					}
				}
			}
			catch
			{
				enabled = false;
			}

			command.Visible = enabled;
			command.Enabled = !ProcessingStarted.IsRunning;
		}

		// Recurses through solution folders: a project item whose Object is itself a Project is
		// descended into. Example: folder F holding folder G holding a C# project returns true
		// after two levels of recursion.
		private bool CheckableItemsPresentInSolutionFolder(Project treeNode)
		{
			if (this.CppProjectEngineInstance.IsCppProject(treeNode) || VCsProjectEngine.IsCsProject(treeNode))
			{
				return true;
			}
			else
			{
				if (treeNode.ProjectItems != null)
				{
					foreach (Object item in treeNode.ProjectItems)
					{
						if (item is ProjectItem)
						{
							var genKind = ((ProjectItem)item).Object as Project;
							if (genKind != null)
							{
								if (this.CheckableItemsPresentInSolutionFolder(genKind))
								{
									return true;
								}
							}
						}
					}
				}
			}

			return false;
		}

		internal void ProcessSelectedItems(object sender, EventArgs e)
		{
			ObmeRix.AppInstance.ProcessSelectedItems();
		}

		// The optional command argument is passed to ProcessSolution as a path. Without an
		// argument, an empty string is passed.
		internal void ProcessSolution(object sender, EventArgs e)
		{
			var filePath = this.GetParamFromEventArgs(e);
			ObmeRix.AppInstance.ProcessSolution(filePath, false);
		}

		private void ProcessCurrentProject(object sender, EventArgs e)
		{
			ObmeRix.AppInstance.ProcessCurrentProject();
		}

		private void ProcessCurrentFile(object sender, EventArgs e)
		{
			ObmeRix.AppInstance.ProcessCurrentFile();
		}

		private void ProcessOpenFiles(object sender, EventArgs e)
		{
			ObmeRix.AppInstance.ProcessOpenFiles();
		}

		private void ShowOptions(object sender, EventArgs e)
		{
			try
			{
				ObmeRix.AppInstance.ExecuteDTECommand("Tools.Options", typeof(OptionsPageCommon).GUID.ToString());
			}
			catch (Exception exc)
			{
				Utility.WarningMessage(Resources.UnableToShowOptions + Environment.NewLine + Environment.NewLine + "Exception: " + exc.Message + Environment.NewLine + "GUID: " + typeof(OptionsPageCommon).GUID.ToString());
			}
		}

		private void ShowRegistration(object Sender, EventArgs e)
		{
			this.ShowRegistrationPage();
		}

		// Asks for confirmation. On Yes it resets the error settings, then resynchronises the
		// toolbar button states and refreshes the list when the control exists.
		private void ResetErrorstoDefaults(object sender, EventArgs e)
		{
			DialogResult r = Utility.QuestionMessage(Resources.ErrorsReset);

			if (r == DialogResult.Yes)
			{
				SettingsManager.Instance.ResetErrorsToDefaults();
				if (DynamicErrorListControl.Instance != null)
				{
					DynamicErrorListControl.Instance.SetInitialToolstripButtonsCheckState();
					DynamicErrorListControl.Instance.RefreshErrorList();
				}
			}
		}

		// After the reset, the incremental menu pair is re-synced with saveAfterUpdate false, so
		// no second save is made here.
		private void ResetSettingstoDefaults(object sender, EventArgs e)
		{
			DialogResult r = Utility.QuestionMessage(Resources.SettingsReset);

			if (r == DialogResult.Yes)
			{
				SettingsManager.Instance.ResetToDefaults();
				if (DynamicErrorListControl.Instance != null)
				{
					DynamicErrorListControl.Instance.RefreshErrorList();
				}
				this.UpdateIncrementalAnalysisMenuItem(false);
			}
		}

		private void ExportConfig(object sender, EventArgs e)
		{
			SettingsManager.Instance.ExportConfig();
		}

		private void ImportConfig(object sender, EventArgs e)
		{
			SettingsManager.Instance.ImportConfig();
			this.UpdateIncrementalAnalysisMenuItem(false);
		}

		// The optional command argument becomes the target file path. SaveHtmlLog instead passes
		// an empty path with a directory dialog.
		private void SaveLog(object sender, EventArgs e)
		{
			var filePath = this.GetParamFromEventArgs(e);
			ProcessingEngine.Instance.SaveLog(filePath, ProcessingEngine.SaveDialogType.File);
		}

		private void SaveHtmlLog(object sender, EventArgs e)
		{
			ProcessingEngine.Instance.SaveLog("", ProcessingEngine.SaveDialogType.Directory);
		}

		private void SaveCurrentLog(object sender, EventArgs e)
		{
			ProcessingEngine.Instance.SaveCurrentLog();
		}

		// Stops early in open-folder mode or when BackGroundLoadingCheck fails. A
		// MessageBaseException is shown as an error message; other exceptions go to internal-error
		// reporting.
		private void ShowRetiredMessageWizzard(object sender, EventArgs e)
		{
			try
			{
				if (Package.CheckFolderViewMode())
				{
					return;
				}

				if (!ObmeRix.AppInstance.BackGroundLoadingCheck())
				{
					return;
				}

				this.ShowModalDialogForIDE(new MessageBaseDialog(DynamicErrorListControl.Instance));
			}
			catch (MessageBaseException exceptionMessageBase)
			{
				Utility.ErrorMessage(exceptionMessageBase.Message, EnvironmentUtils.GetAppName());
			}
			catch (Exception excpt)
			{
				Utility.ProcessInternalError(excpt);
			}
		}

		private void EnableCweCommand_BeforeQueryStatus(object sender, EventArgs e)
		{
			if (!(sender is OleMenuCommand command))
			{
				return;
			}

			command.Checked = SettingsManager.Instance.Settings.DisplayCWE;
		}

		private void EnableSASTCommand_BeforeQueryStatus(object sender, EventArgs e)
		{
			if (!(sender is OleMenuCommand command))
			{
				return;
			}

			command.Checked = SettingsManager.Instance.Settings.DisplaySAST;
		}

		// Because BeforeQueryStatus keeps Checked equal to the setting, negating Checked flips it.
		// Example: DisplayCWE true shows as checked, and a click stores false. The setting is
		// saved at once and column visibility is refreshed.
		private void EnableCweDisplay(object sender, EventArgs e)
		{
			if (!(sender is OleMenuCommand command))
			{
				return;
			}

			SettingsManager.Instance.Settings.DisplayCWE = !command.Checked;
			SettingsManager.Instance.Save(string.Empty);
			if (DynamicErrorListControl.Instance != null)
			{
				DynamicErrorListControl.Instance.RefreshButtonAndColumnVisibility();
			}
		}

		// Same toggle pattern as EnableCweDisplay, applied to DisplaySAST.
		private void EnableSASTDisplay(object sender, EventArgs e)
		{
			if (!(sender is OleMenuCommand command))
			{
				return;
			}

			SettingsManager.Instance.Settings.DisplaySAST = !command.Checked;
			SettingsManager.Instance.Save(string.Empty);
			if (DynamicErrorListControl.Instance != null)
			{
				DynamicErrorListControl.Instance.RefreshButtonAndColumnVisibility();
			}
		}

		// Refuses to enable incremental analysis while IntermodularAnalysisCpp is on, showing a
		// warning and leaving both the menu and the setting unchanged.
		private void EnableIncrementalAnalysis(object sender, EventArgs e)
		{
			if (SettingsManager.Instance.Settings.IntermodularAnalysisCpp)
			{
				Utility.WarningMessage(Resources.ErrorIncrementalAnalysisWithIntermodularMod);
			}
			else
			{
				ChangeIncrementalAnalysysState(true, true);
			}
		}

		private void DisableIncrementalAnalysis(object sender, EventArgs e)
		{
			this.ChangeIncrementalAnalysysState(false, true);
		}

		// Keeps the two menu items mutually exclusive and writes the setting. If either command
		// cannot be found, the setting is not changed either.
		private void ChangeIncrementalAnalysysState(bool enabled, bool saveAfterUpdate)
		{
			if (ObmeRix.MCS == null)
			{
				return;
			}
			MenuCommand incrementalAnalysisEnableMenuItem = ObmeRix.MCS.FindCommand(new CommandID(GuidList.guidObmeRixCmdSet, 4502));
			MenuCommand incrementalAnalysisDisableMenuItem = ObmeRix.MCS.FindCommand(new CommandID(GuidList.guidObmeRixCmdSet, 4503));

			if (incrementalAnalysisEnableMenuItem != null && incrementalAnalysisDisableMenuItem != null)
			{
				incrementalAnalysisDisableMenuItem.Checked = !(incrementalAnalysisEnableMenuItem.Checked = enabled);
				SettingsManager.Instance.Settings.IncrementalAnalysis = enabled;
				if (saveAfterUpdate)
				{
					SettingsManager.Instance.Save(string.Empty);
				}
			}
		}

		// Shows the pane before loading so the log has a created target. The command argument,
		// possibly empty, is passed to LoadLog as is.
		private void LoadLog(object sender, EventArgs e)
		{
			var filePath = this.GetParamFromEventArgs(e);

			this.ShowDynamicErrorList(null, null);
			ProcessingEngine.Instance.LoadLog(filePath);
		}

		private void ShowDocumentationPdf(object sender, EventArgs e)
		{
			Utility.ShowDocumentationPdf();
		}

		private void AskSupport(object sender, EventArgs e)
		{
			ObmeRix.AppInstance.AskSupport();
		}

		private void TestGUI(object sender, EventArgs e)
		{
			Utility.TestGUI();
		}

		private void CheckForUpdate(object sender, EventArgs e)
		{
			ProcessingEngine.Instance.NeedUpdate(true);
		}

		// Uses the IDE main window as owner unless UIShell exists and rejects EnableModeless(0),
		// in which case the box has no owner. EnableModeless(1) is called afterwards only when an
		// owner was used and UIShell exists.
		private void About(object sender, EventArgs e)
		{
			IWin32Window parent = null;
			try
			{
				if (ProcessingEngine.PluginInstance != null)
				{
					parent = ProcessingEngine.PluginInstance.GetParent();
				}
				if (parent != null && ObmeRix.UIShell != null && ObmeRix.UIShell.EnableModeless(0) != Microsoft.VisualStudio.VSConstants.S_OK)
				{
					parent = null;
				}
				new AboutBox().ShowDialog(parent);
				if (parent != null && ObmeRix.UIShell != null)
				{
					ObmeRix.UIShell.EnableModeless(1);
				}
			}
			catch (Exception excpt)
			{
				Utility.ProcessInternalError(excpt);
			}
		}

		private void ShowDocumentationHtml(object sender, EventArgs e)
		{
			ObmeRix.AppInstance.ShowDocumentationHtml();
		}

		private void ShowDocumentationOutput(object sender, EventArgs e)
		{
			ObmeRix.AppInstance.ShowDocumentationOutputWindow();
		}

		// Reads the argument supplied with the command. A null or non-OleMenuCmdEventArgs value
		// throws inside the try, is reported as an internal error and yields an empty string.
		private string GetParamFromEventArgs(EventArgs e)
		{
			string param = string.Empty;

			try
			{
				OleMenuCmdEventArgs dte2CommandEventArgs = (OleMenuCmdEventArgs)e;

				if (dte2CommandEventArgs.InValue != null)
				{
					param = dte2CommandEventArgs.InValue.ToString();
				}
			}
			catch (Exception exc)
			{
				Utility.ProcessInternalError(exc);
			}

			return param;
		}

		// Creates the pane if needed and shows its frame. A pane without a frame raises a
		// COMException whose message is resource @102. All failures go to ProcessInternalError
		// instead of reaching the menu.
		internal void ShowDynamicErrorList(object sender, EventArgs arguments)
		{
			try
			{
				this.InitializeErrorListWindow();
				var frame = ObmeRix.EVBENORErrorList_pane.Frame as IVsWindowFrame;
				if (frame == null)
				{
					throw new COMException(this.GetResourceString("@102"));
				}

				ErrorHandler.ThrowOnFailure(frame.Show());
				if (DynamicErrorListControl.Instance != null)
				{
					DynamicErrorListControl.Instance.UpdateColorTheme();
					DynamicErrorListControl.Instance.DumpTestData();
				}
			}
			catch (Exception exc)
			{
				Utility.ProcessInternalError(exc);
			}
		}

		internal void NavigateToNext(object sender, EventArgs e)
		{
			if (this.PluginTableIsOnScreen())
			{
				DynamicErrorListControl.Instance.CycleMessage(true);
			}
		}

		// True only when the pane and the control exist and the frame reports itself on screen.
		// The message navigation and marking handlers below do nothing otherwise.
		internal bool PluginTableIsOnScreen()
		{
			if (ObmeRix.EVBENORErrorList_pane == null || DynamicErrorListControl.Instance == null)
			{
				return false;
			}

			(ObmeRix.EVBENORErrorList_pane.Frame as IVsWindowFrame).IsOnScreen(out int isOnScreen);
			return isOnScreen == 1;
		}

		internal void MarkMessagesAsFalseAlarms(object sender, EventArgs e)
		{
			if (this.PluginTableIsOnScreen())
			{
				DynamicErrorListControl.Instance.MarkMessagesAsFalseAlarms();
			}
		}

		internal void UnMarkMessagesAsFalseAlarms(object sender, EventArgs e)
		{
			if (this.PluginTableIsOnScreen())
			{
				DynamicErrorListControl.Instance.UnMarkMessagesAsFalseAlarms();
			}
		}

		internal void AddMessagesToSuppress(object sender, EventArgs e)
		{
			if (this.PluginTableIsOnScreen())
			{
				DynamicErrorListControl.Instance.AddSelectedMessagesToSuppressionBase();
			}
		}

		internal void RemoveMessagesFromSuppress(object sender, EventArgs e)
		{
			if (this.PluginTableIsOnScreen())
			{
				DynamicErrorListControl.Instance.RemoveFromRetiredMessages();
			}
		}

		internal void MarkMessagesAsImportant(object sender, EventArgs e)
		{
			if (this.PluginTableIsOnScreen())
			{
				DynamicErrorListControl.Instance.MarkSelecledMessagesAsImportant();
			}
		}

		internal void UnMarkMessagesAsImportant(object sender, EventArgs e)
		{
			if (this.PluginTableIsOnScreen())
			{
				DynamicErrorListControl.Instance.MarkSelecledMessagesAsImportant();
			}
		}

		internal void NavigateToPrev(object sender, EventArgs e)
		{
			if (this.PluginTableIsOnScreen())
			{
				DynamicErrorListControl.Instance.CycleMessage(false);
			}
		}

		// Each entry pairs an IDE system colour id with one of the analyzer's colour slots.
		// GetVSSysColorEx reads the colour, and ColorTranslator converts the Win32 COLORREF into a
		// Color. Several slots share the same id. result is false when IVsUIShell2 is unavailable
		// or any step throws; after a throw, the table may already hold some entries.
		public Hashtable GetCurrentColorsForTheme(out bool result)
		{
			Hashtable ht = new Hashtable();

			try
			{
				var VSColorThemeIndexesList = new List<VSColorThemeIndexes>();
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-68, EVBENORColorIndexes.GridHeaderBackground));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-69, EVBENORColorIndexes.GridHeaderText));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-202, EVBENORColorIndexes.GridSelection));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-201, EVBENORColorIndexes.RetiredMessageText));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-217, EVBENORColorIndexes.GridBackground));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-219, EVBENORColorIndexes.GridText));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-203, EVBENORColorIndexes.GridTextSelected));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-51, EVBENORColorIndexes.GridLink));

				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-20, EVBENORColorIndexes.ToolStripCheckedButtonBackground));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-16, EVBENORColorIndexes.ToolStripHoveredButtonBackground));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-18, EVBENORColorIndexes.ToolStripHoveredCheckedButtonBackground));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-147, EVBENORColorIndexes.ToolStripPressedButtonBackground));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-25, EVBENORColorIndexes.ToolStripPressedButtonText));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-19, EVBENORColorIndexes.ToolStripPressedButtonBorder));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-22, EVBENORColorIndexes.ToolStripUnPressedButtonText));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-13, EVBENORColorIndexes.ToolStripBackgroundGradientBegin));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-15, EVBENORColorIndexes.ToolStripBackgroundGradientMiddle));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-14, EVBENORColorIndexes.ToolStripBackgroundGradientEnd));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-202, EVBENORColorIndexes.ToolStripSeparatorHighlight));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-311, EVBENORColorIndexes.ToolStripSeparatorBackground));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-413, EVBENORColorIndexes.SearchFieldBackground));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-199, EVBENORColorIndexes.SearchFieldText));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-201, EVBENORColorIndexes.SearchFieldDefaultText));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-162, EVBENORColorIndexes.ToolWindowBackgroundCommon));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-472, EVBENORColorIndexes.PropertyGridBorder));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-170, EVBENORColorIndexes.PropertyGridTextBold));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-201, EVBENORColorIndexes.PropertyGridText));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-266, EVBENORColorIndexes.PropertyComboBoxBackground));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-170, EVBENORColorIndexes.PropertyComboBoxText));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-284, EVBENORColorIndexes.MenuBackgroundGradientBegin));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-285, EVBENORColorIndexes.MenuBackgroundGradientEnd));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-290, EVBENORColorIndexes.MenuSubmenuGlyph));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-289, EVBENORColorIndexes.MenuSeparatorBackground));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-22, EVBENORColorIndexes.MenuText));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-295, EVBENORColorIndexes.MenuMouseOverColorMain));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-295, EVBENORColorIndexes.MenuMouseOverColor1));
				VSColorThemeIndexesList.Add(new VSColorThemeIndexes(-298, EVBENORColorIndexes.MenuMouseOverColor2));

				Microsoft.VisualStudio.Shell.Interop.IVsUIShell2 vsShell = this.GetService(typeof(SVsUIShell)) as IVsUIShell2;
				if (vsShell != null)
				{
					uint color;

					foreach (var mapping in VSColorThemeIndexesList)
					{
						vsShell.GetVSSysColorEx(mapping.ID, out color);
						ht.Add(mapping.EVBENORIndex, ColorTranslator.FromWin32((int)color));
					}

					result = true;
				}
				else
				{
					result = false;
				}
			}
			catch (Exception excpt)
			{
				Utility.ProcessInternalError(excpt);
				result = false;
			}

			return ht;
		}

		// Both IVsInstalledProduct image callbacks return resource 400, the same id given as
		// IconResourceID in the registration attribute.
		public int IdBmpSplash(out uint pIdBmp)
		{
			pIdBmp = 400u;
			return 0;
		}

		public int IdIcoLogoForAboutbox(out uint pIdIco)
		{
			pIdIco = 400u;
			return 0;
		}

		// The name and details come from package resources @110 and @112, matching #110 and #112
		// in InstalledProductRegistration.
		public int OfficialName(out string pbstrName)
		{
			pbstrName = this.GetResourceString("@110");
			return 0;
		}

		public int ProductDetails(out string pbstrProductDetails)
		{
			pbstrProductDetails = this.GetResourceString("@112");
			return 0;
		}

		public int ProductID(out string pbstrPID)
		{
			pbstrPID = "7.20.63382.3731";
			return 0;
		}

		// Loads a string from this package's resources, identified by the type GUID. Throws
		// InvalidOperationException before the package is sited and a COM exception when the load
		// fails.
		public string GetResourceString(string resourceName)
		{
			var resourceManager = this.GetService(typeof(SVsResourceManager)) as IVsResourceManager;
			if (resourceManager == null)
			{
				throw new InvalidOperationException("Could not get SVsResourceManager service. Make sure the package is Sited before calling this method");
			}

			string retVal;
			var packageGuid = this.GetType().GUID;
			ErrorHandler.ThrowOnFailure(resourceManager.LoadResourceString(ref packageGuid, -1, resourceName, out retVal));
			return retVal;
		}

		// Blocks on the asynchronous pane lookup, so failures arrive wrapped in
		// AggregateException. A wrapped COMException is ignored only when the call comes from the
		// package-loaded event; everything else is traced and reported.
		public void InitializeErrorListWindow(bool isFromPackageLoadedEvent = false)
		{
			try
			{
				ObmeRix.Package.InitializeErrorWindowAsync().Wait();
			}
			catch (Exception e)
			{
				using (new TraceGuard(System.Reflection.MethodBase.GetCurrentMethod().Name, $"Can't get DynamicWindowPane {Environment.NewLine}{e.Message}", TraceEventType.Error))
				{
					if (isFromPackageLoadedEvent &&
						(e is AggregateException) &&
						((e as AggregateException).InnerException is COMException))
					{
						return;
					}
					Utility.ProcessInternalError(e);
				}
			}
		}

		// Parameterless overload that reports every failure.
		public void InitializeErrorListWindow()
		{
			this.InitializeErrorListWindow(false);
		}

		// Does nothing during shutdown. FindToolWindowAsync with create set to true returns the
		// existing pane or makes one. The static field is assigned only while it is null, so the
		// first pane is kept.
		private async System.Threading.Tasks.Task InitializeErrorWindowAsync()
		{
			if (this.IDEWantsShutDown())
			{
				return;
			}

			await this.JoinableTaskFactory.SwitchToMainThreadAsync();

			var pane = await base.FindToolWindowAsync(typeof(DynamicWindowPane), 0, true, CancellationToken.None) as DynamicWindowPane;

			if (ObmeRix.EVBENORErrorList_pane == null)
			{
				ObmeRix.EVBENORErrorList_pane = pane;
			}
		}

		public static void SetEVBENORErrorCaption(string nominalCaption)
		{
			if (ObmeRix.EVBENORErrorList_pane != null)
			{
				ObmeRix.EVBENORErrorList_pane.Caption = nominalCaption;
			}
		}

		// Stops a running analysis before the solution closes.
		public void SolutionEvents_BeforeClosing()
		{
			if (ProcessingStarted.IsRunning)
			{
				ProcessingEngine.Instance.StopAnalysis();
			}
		}

		// Only C++ project removals matter, and only while an analysis is running; they set
		// ProjectItemsHaveBeenChanged so the engine can react.
		public void m_SolutionEvents_ProjectRemoved(Project project)
		{
			if (!this.CppProjectEngineInstance.IsCppProject(project))
			{
				return;
			}

			if (ProcessingStarted.IsRunning)
			{
				ProcessingStarted.ProjectItemsHaveBeenChanged = true;
			}
		}

		// Increments WantShutdown atomically, marks loading complete and saves the recent-logs
		// list, through the mutex unless HasFIPSException is set. Outside GUI test mode it hides
		// the tray icon. If an analysis is running and SafeToControlShutdown allows it, the method
		// blocks in one-second sleeps until the analysis ends. When idle and not run from the
		// command line, it runs the shutdown log-modification check instead.
		public void DTEEvents_OnBeginShutdown()
		{
			Interlocked.Increment(ref WantShutdown);

			this.BackgroundLoadingState = PackageBackgroundLoadingState.LoadingCompleted;

			if (EnvironmentUtils.HasFIPSException)
			{
				this._recentLogsMruList.SaveToFileStorage();
			}
			else
			{
				EnvironmentUtils.ExecuteSynchronousOperationThroughMutex(
					() => { this._recentLogsMruList.SaveToFileStorage(); },
					this._recentLogsMruStoragePath.GetMD5());
			}

			if (Utility.GUITestMode)
			{
				return;
			}

			if (DynamicErrorListControl.Instance != null)
			{
				DynamicErrorListControl.Instance.tray_EVBENOR.HideIcon();
			}

			if (ProcessingStarted.IsRunning)
			{
				if (ProcessingEngine.SafeToControlShutdown)
				{
					while (ProcessingStarted.IsRunning)
					{
						System.Threading.Thread.Sleep(1000);
					}
				}
			}
			else if (!ProcessingEngine.Instance.RunFromCommandLine)
			{
				ProcessingEngine.Instance.LogModificationCheck(ProcessingEngine.LogModificationCheckType.OnShutwown);
			}
		}

		// Adds the selected projects that are C++ or C# and not excluded from build. With nothing
		// selected, a solution whose Projects count is 2 contributes Item(1) if that item is not
		// excluded, without a type check; any other count adds nothing. If reading
		// ActiveSolutionProjects throws, the list is left untouched.
		private void GetSelectedProjects(List<Project> supportedProjects)
		{
			object[] selectedProjects = null;
			try
			{
				selectedProjects = (object[])ObmeRix.DTE.ActiveSolutionProjects;
			}
			catch (Exception)
			{
				return;
			}

			if (selectedProjects.Length == 0)
			{
				if (ObmeRix.DTE.Solution.Projects.Count == 2)
				{
					//solutions have 1 project and a solution folder. 
					if (!ObmeRix.AppInstance.ProjectExcludedFromBuild(ObmeRix.DTE.Solution.Projects.Item(1)))
					{
						supportedProjects.Add(ObmeRix.DTE.Solution.Projects.Item(1));
					}
				}
				else
				{
					return;
				}
			}
			else
			{
				//project was selected
				foreach (var selectedItem in selectedProjects)
				{
					if (selectedItem is Project project)
					{
						if (this.CppProjectEngineInstance.IsCppProject(project) || VCsProjectEngine.IsCsProject(project))
						{
							if (!ObmeRix.AppInstance.ProjectExcludedFromBuild(project))
							{
								supportedProjects.Add(project);
							}
						}
					}
				}
			}
		}

		// Acts only on a plain Build action and resets the error map first. For project or batch
		// scope it collects modified files from the selected projects plus the project of the
		// current file. For solution scope, or scope 0, it asks once for the whole solution.
		// SolutionDir and SolutionName are passed as macro values. When an exception is caught,
		// IncrementalProjectsToFilesMap keeps its previous value.
		private void PrepareForIncrementalAnalysis(vsBuildScope scope, vsBuildAction action)
		{
			try
			{
				if (action != vsBuildAction.vsBuildActionBuild)
				{
					return;
				}

				ObmeRix.ProjectsToIAProcessingErrorsMap = new Dictionary<string, string>();
				// [project path : [files list]]
				IDictionary<string, IEnumerable<string>> projectsToFilesMap = new Dictionary<string, IEnumerable<string>>();
				IDictionary<string, string> envVars = new Dictionary<string, string>();
				envVars.Add("SolutionDir", ObmeRix.Package.GetProjectGroupDirectory().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
				envVars.Add("SolutionName", Path.GetFileNameWithoutExtension(ObmeRix.Package.GetProjectGroupFilename()));

				// Retrieve the project items that have changed
				if (scope == vsBuildScope.vsBuildScopeBatch || scope == vsBuildScope.vsBuildScopeProject)
				{
					List<Project> supportedProjects = new List<Project>();
					this.GetSelectedProjects(supportedProjects);

					ProjectItem currentFile = ObmeRix.AppInstance.GetCurrentFile();
					if (currentFile != null && currentFile.ContainingProject != null)
					{
						if (this.CppProjectEngineInstance.IsCppProject(currentFile.ContainingProject) || VCsProjectEngine.IsCsProject(currentFile.ContainingProject))
						{
							if (!supportedProjects.Contains(currentFile.ContainingProject))
							{
								supportedProjects.Add(currentFile.ContainingProject);
							}
						}
					}

					// clear active configuration cache...especially in the case of the build batch processing
					ObmeRix.AppInstance.PatternsForActiveConfigurationsCache.Clear();
					// Get modified project files
					if (supportedProjects.Count > 0)
					{
						foreach (Project project in supportedProjects)
						{
							if (string.IsNullOrWhiteSpace(project.FullName))
							{
								continue; // solution folder/item
							}
							// A pattern that does not split on '|' into exactly two parts, an
							// empty string for example, skips the project.
							string[] configurationpair = ObmeRix.AppInstance.GetConfigurationPattern(project).Split('|');
							if (configurationpair.Length != 2)
							{
								continue;
							}

							// Merges this project's results and keeps the existing entry for any
							// project key already present, rebuilding the dictionary each pass.
							// Example: if two selected projects both report project P, the files
							// from the first call are kept.
							projectsToFilesMap = projectsToFilesMap
								.Concat(IncrementalAnalysisManager
									.GetModifiedFiles(project.FullName, configurationpair[1], configurationpair[0], envVars, IncrementalAnalysisMode.Plugin, out _)
									.Where(kvp => !projectsToFilesMap.ContainsKey(kvp.Key)))
								.ToDictionary(x => x.Key, x => x.Value);
						}
					}
				} // Retrieve the solution items that have changed
				else if (scope == vsBuildScope.vsBuildScopeSolution || scope == 0)
				{
					var solutionFullName = Package.GetProjectGroupFilename();
					if (ObmeRix.DTE.Solution != null)
					{
						GetActiveConfigurationAndPlatform(out var configuration, out var platform);

						if (!String.IsNullOrWhiteSpace(configuration) && !String.IsNullOrWhiteSpace(platform) && !String.IsNullOrWhiteSpace(solutionFullName))
						{
							projectsToFilesMap = IncrementalAnalysisManager.GetModifiedFiles(solutionFullName, configuration, platform, envVars, IncrementalAnalysisMode.Plugin, out _);
						}
					}
				}

				// Published through the static volatile field that BuildEvents_OnBuildDone reads
				// to decide whether to start incremental analysis.
				ObmeRix.IncrementalProjectsToFilesMap = projectsToFilesMap;
			}
			catch (Microsoft.Build.Exceptions.InvalidProjectFileException)
			{
				// Can be caused by user's custom build infrastructure and project extensions they use. Silently skip to not confuse user.
			}
			catch (InvalidCastException)
			{
				// Loading projects of some type (e.g. AzureProject) may cause InvalidCastException,
				// but it's not actually a problem because these projects are not for C/C++. So it's safe to ignore this exception.
			}
			catch (NotImplementedException)
			{
				//ignore this exception for Cpp2Objc etc.
			}
			catch (IncrementalAnalysisManagerException e)
			{
				Utility.LogMessageFromExtensionInBackground(string.Empty, e.Message, e.ProjectName);
			}
			catch (Exception e)
			{
				// A Win32Exception thrown by Process.StartWithCreateProcess means an external
				// process could not be launched. It is shown with the InstallCorruptedState
				// message instead of being reported as an internal error.
				if ((e is System.ComponentModel.Win32Exception) &&
					(e.TargetSite != null) &&
					(e.TargetSite.Name.Equals("StartWithCreateProcess")) &&
					(e.TargetSite.DeclaringType != null) &&
					(e.TargetSite.DeclaringType.Equals(typeof(System.Diagnostics.Process))))
				{
					Utility.ErrorMessage(string.Format(Resources.InstallCorruptedState, e.Message), EnvironmentUtils.GetAppName() + " falal error");
					return;
				}

				Utility.ProcessInternalError(e);
			}
		}

		// Lazily built map from project name to project file path, rebuilt from the solution
		// hierarchy whenever it is empty. Clear swaps in a new dictionary instead of mutating the
		// old one, and the volatile field publishes the swap to other threads. Building uses
		// double-checked locking so that concurrent readers enumerate only once. A solution with
		// no supported projects is enumerated again on every read.
		private sealed class LoadedProjectsCache
		{
			private object _locker = new object();
			private readonly ObmeRix _plugin;
			private volatile Dictionary<string, string> _cache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			public LoadedProjectsCache(ObmeRix plugin)
			{
				this._plugin = plugin;
			}

			/// <summary>
			/// Skips the allocation when the map is already empty.
			/// </summary>
			public void Clear()
			{
				if (this._cache.Keys.Count != 0)
				{
					_cache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				}
			}

			public IDictionary<string, string> ProjectsMap
			{
				get
				{
					if (this._cache.Keys.Count == 0)
					{
						lock (this._locker)
						{
							if (this._cache.Keys.Count == 0)
							{
								var solution = ObmeRix._IVsSolution;
								// Without a solution service the empty map is returned unchanged,
								// and the next read tries again.
								if (solution != null)
								{
									IVsHierarchy hierarchy = (IVsHierarchy)solution;
									var projectsWithPath = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

									var isSolutionLoadDeferred = false;
									isSolutionLoadDeferred = ObmeRix.SolutionLoadDeferred;

									this._plugin.EnumProjects(hierarchy, VSConstants.VSITEMID_ROOT, projectsWithPath, isSolutionLoadDeferred);

									// Assigned only after enumeration finishes into a local
									// dictionary, so other threads never see a half-filled map
									// through the field.
									this._cache = projectsWithPath;
									TraceGuard.TraceMessage(() => "Loaded projects cache was recreated. Projects in cache: " + this._cache.Count(), TraceEventType.Verbose);
								}
							}
						}
					}

					return this._cache;
				}
			}
		}

		// Pairs an IDE system colour id with one of the analyzer's colour slots for
		// GetCurrentColorsForTheme.
		private sealed class VSColorThemeIndexes
		{
			public readonly int ID;
			public readonly EVBENORColorIndexes EVBENORIndex;

			public VSColorThemeIndexes(int id, EVBENORColorIndexes PVSID)
			{
				ID = id;
				EVBENORIndex = PVSID;
			}
		}

		// Set by the solution load events, and to LoadingCompleted at shutdown.
		public enum PackageBackgroundLoadingState
		{
			Undefined = 0,
			LoadingInProgress = 1,
			LoadingCompleted = 2,
		}

		// Sets BuildInProgress and clears the cancel flag before anything else, so cancel tracking
		// works even while an analysis is running. With incremental analysis on, it shows the
		// analyzer output window and makes sure the error list pane exists. It then switches to
		// the Output window, marks the analyzer window as not visible and collects modified files.
		// A COMException is only traced.
		public void BuildEvents_OnBuildBegin(vsBuildScope scope, vsBuildAction action)
		{
			try
			{
				this.BuildInProgress = true;
				this.BuildCanceled = false;

				if (ProcessingStarted.IsRunning)
				{
					return;
				}

				// Saved only when no analysis is running. OnBuildDone decides from this value
				// rather than from its own action argument.
				this._buildAction = action;

				if (SettingsManager.Instance.Settings.IncrementalAnalysis)
				{
					ObmeRix.AppInstance.ExecuteDTECommand("ObmeRix.ShowObmeRixOutputWindow");

					// Tries once more to create the tool window pane; if it still cannot be
					// created, incremental preparation is skipped for this build.
					if (ObmeRix.EVBENORErrorList_pane == null)
					{
						this.InitializeErrorListWindow();
					}
					if (ObmeRix.EVBENORErrorList_pane == null)
					{
						return;
					}

					ObmeRix.AppInstance.ExecuteDTECommand("View.Output");
					// With this flag false, LoadEVBENORLogForUEProject updates the pane caption
					// and tray when it loads rows.
					ProcessingEngine.EVBENORWindowIsVisible = false;

					this.PrepareForIncrementalAnalysis(scope, this._buildAction);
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
		// Clears BuildInProgress, then returns if the build was canceled (resetting that flag) or
		// an analysis is running. After a Build or Rebuild of a solution recognized by
		// Utils.IsUnrealEngineSolution, a log named in the build output may be loaded and shown
		// instead. Otherwise incremental analysis starts only for a plain Build with collected
		// files or recorded errors, and only when the Output text is readable and shows no linker
		// error.
		public void BuildEvents_OnBuildDone(vsBuildScope scope, vsBuildAction action)
		{
			try
			{
				this.BuildInProgress = false;
				if (this.BuildCanceled)
				{
					this.BuildCanceled = false;
					return;
				}
				if (ProcessingStarted.IsRunning)
				{
					return;
				}

				if (this._buildAction == vsBuildAction.vsBuildActionBuild || this._buildAction == vsBuildAction.vsBuildActionRebuildAll)
				{
					if (Utils.IsUnrealEngineSolution(Package.GetProjectGroupFilename()))
					{
						if (LoadEVBENORLogForUEProject())
						{
							this.ShowDynamicErrorList(null, null);
							return;
						}
					}
				}

				if (ObmeRix.IncrementalProjectsToFilesMap == null || ObmeRix.IncrementalProjectsToFilesMap.Count == 0)
				{
					if ((ObmeRix.ProjectsToIAProcessingErrorsMap == null) || (ObmeRix.ProjectsToIAProcessingErrorsMap.Count == 0))
					{
						return;
					}
				}

				if (this._buildAction == vsBuildAction.vsBuildActionBuild)
				{
					string buildOutput = GetTextFromOutputWindow();
					// Matches text such as 'error LNK1234:', meaning the word error, one
					// whitespace character, LNK in one of three casings, four digits and a colon.
					// A match, like unreadable output, skips incremental analysis.
					if (buildOutput == null ||
						new Regex(@"(error(\s)){1}(LNK|lnk|Lnk){1}((\d){4}:)").IsMatch(buildOutput))
					{
						return;
					}

					if (((ObmeRix.IncrementalProjectsToFilesMap != null) && (ObmeRix.IncrementalProjectsToFilesMap.Count > 0)) ||
						((ObmeRix.ProjectsToIAProcessingErrorsMap != null) && (ObmeRix.ProjectsToIAProcessingErrorsMap.Count > 0)))
					{
						ObmeRix.AppInstance.ProcessIncrementalFiles();
					}
				}
			}
			catch (Exception exc)
			{
				Utility.ProcessInternalError(exc);
			}
		}

		// Returns the full text of the pane that Application.GetOutputWindowPane selects. Returns
		// null when the Output window or the pane is missing or reading throws.
		private static string GetTextFromOutputWindow()
		{
			if (DTE.ToolWindows.OutputWindow == null)
			{
				return null;
			}
			EnvDTE.OutputWindowPane outputWindowPane = ObmeRix.AppInstance.GetOutputWindowPane();
			if (outputWindowPane != null)
			{
				try
				{
					EnvDTE.TextDocument outputTextDocument = outputWindowPane.TextDocument;
					return outputTextDocument.StartPoint.CreateEditPoint().GetText(outputTextDocument.EndPoint.CreateEditPoint());
				}
				catch (Exception)
				{
				}
			}
			return null;
		}

		// Searches the build output for a line announcing diagnostics written to a .pvslog file.
		// When autoload is on and the license is enterprise or free, it loads that log and returns
		// true, even if the file is missing. With autoload off, those licenses get a reminder
		// offering autoload at most once per IDE run. Other licenses with autoload on get a
		// restriction message and false.
		private static bool LoadEVBENORLogForUEProject()
		{
			bool result = false;
			var buildOutput = GetTextFromOutputWindow();
			if (!String.IsNullOrEmpty(buildOutput))
			{
				// Example: 'Written 3 diagnostics to C:\b\out.pvslog' matches, and group 1
				// captures 'C:\b\out'.
				Regex reg = new Regex(@"Written \d{1,} diagnostics? to (.+)(\.pvslog)", RegexOptions.IgnoreCase);
				var match = reg.Match(buildOutput);
				if (match.Success)
				{
					if (!SettingsManager.Instance.Settings.AutoloadUnrealEngineLog)
					{
						if ((SettingsManager.Instance.LicenseInfo.licenseType == LicenseInfoExtensions.LicenseTypes.EnterpriseLicense) ||
							(SettingsManager.Instance.LicenseInfo.IsFreeLicense()))
						{
							if (!_isUnrealEngineReminderShowedForThisRunVisualStudio)
							{
								_isUnrealEngineReminderShowedForThisRunVisualStudio = true;
								// OK in the reminder disables future notifications, turns on
								// AutoloadUnrealEngineLog and saves settings. A previous opt-out
								// via DontShowAgain skips the dialog.
								using (ReminderDialog dialog = new ReminderDialog(Resources.UnrealEngineAutoloadOptionEnableTip, Resources.UnrealEngineAutoloadOptionEnableMessage))
								{
									if (!dialog.DontShowAgain)
									{
										dialog.ShowDialog();

										if (dialog.DialogResult == DialogResult.OK)
										{
											dialog.DisableNotification();
											SettingsManager.Instance.Settings.AutoloadUnrealEngineLog = true;
											SettingsManager.Instance.Save(string.Empty);
										}
									}
								}
							}
						}
					}

					if (!SettingsManager.Instance.Settings.AutoloadUnrealEngineLog)
					{
						return result;
					}

					if (SettingsManager.Instance.LicenseInfo.licenseType != LicenseInfoExtensions.LicenseTypes.EnterpriseLicense && !SettingsManager.Instance.LicenseInfo.IsFreeLicense())
					{
						MessageBoxLink mb = new MessageBoxLink(Resources.UnrealEngineRestrictionMessageAutoload, Resources.EvbenorDownloadTrialUrl);
						mb.ShowDialog();
						return result;
					}
					else
					{
						result = true;
						// Takes everything after the first 'to' in the whole match and trims it.
						// For the example above this gives 'C:\b\out.pvslog'.
						var fileLogPath = match.Value.Substring(match.Value.IndexOf("to") + "to".Length).Trim();
						if (File.Exists(fileLogPath))
						{
							ProcessingEngine.Instance.LoadUnparsedLogForUEProject(new List<string> { fileLogPath });

							// When the analyzer window is not visible and rows arrived, the
							// caption is updated, and the tray notification too if it is enabled
							// and not in GUI test mode.
							if (!ProcessingEngine.EVBENORWindowIsVisible)
							{
								if (DynamicErrorListControl.Instance.VisibleRowsCount > 0)
								{
									ProcessingEngine.PluginInstance.UpdateEVBENORWindowPaneTitleAndIconForNewMessages();

									if (SettingsManager.Instance.Settings.ShowEVBENORTrayIcon && !Utility.GUITestMode)
									{
										DynamicErrorListControl.Instance.UpdateTrayNotification();
									}
								}
							}
						}
						else
						{
							Utility.LogMessageFromExtension(string.Empty, string.Format(Resources.EVBENORLogFromUENotFound, fileLogPath), string.Empty);
						}
					}
				}
			}
			return result;
		}
		// Action of the last build that began while no analysis was running.
		private EnvDTE.vsBuildAction _buildAction;
		// Serializes the background evaluation-cache resets started by
		// ResetProjectEvaluationCache.
		private object _evaluationResetLocker = new object();
		public volatile PackageBackgroundLoadingState BackgroundLoadingState;
		// Set by OnPackageLoaded. It guards the handlers that touch DynamicErrorListControl.
		private volatile bool _deferredLoadingCompleted = false;
		// Null means the value is recomputed on the next read of CurrentSolutionPath.
		private volatile string _currentSolutionPath = null;
		// Null means the value is recomputed on the next read of CurrentSolutionDirectory.
		private volatile string _currentSolutionDirectory = null;
		private ObmeRix.LoadedProjectsCache _loadedProjectsCache;
		public IMSVSProjectEngine CppProjectEngineInstance = null;
		public static IVsMonitorUserContext MonitorUserContext = null;
		public static IVsUIShell UIShell = null;
		public static Application AppInstance = null;
		public volatile bool PackageInitializationComplete;
		public static Microsoft.VisualStudio.Shell.OleMenuCommandService MCS = null;
		public static ObmeRix Package;
		private EnvDTE.DTEEvents m_DTEEvents;
		private EnvDTE.SolutionEvents m_SolutionEvents;
		private EnvDTE.BuildEvents m_BuildEvents;
		EnvDTE.CommandEvents m_BuildCancelCommandEvents;
		private MruStripMenu _recentLogsMruList;
		private string _recentLogsMruStoragePath;
		private static EnvDTE80.DTE2 m_dte = null;
		private static IVsSolutionWorkspaceService _solutionWorkspaceService = null;
		// Assigned by InitializeErrorWindowAsync and never replaced once set. Null until the pane
		// is first created.
		public static volatile DynamicWindowPane EVBENORErrorList_pane;
		// Incremented with Interlocked at shutdown.
		public static int WantShutdown = 0;
		public static bool InteractiveMode = false;
		// Shared by the build begin, cancel and done handlers.
		public volatile bool BuildInProgress = false;
		public volatile bool BuildCanceled = false;
		// Filled by PrepareForIncrementalAnalysis and read by BuildEvents_OnBuildDone.
		public static volatile IDictionary<string, IEnumerable<string>> IncrementalProjectsToFilesMap = null;
		internal static volatile IDictionary<string, string> ProjectsToIAProcessingErrorsMap = null;
		private Microsoft.VisualStudio.Shell.Interop.IVsShell6 _vsShell6;
		// Null until AdvisePackageLoadEvents has returned a cookie.
		private uint? _packageLoadEventsCookie;
		private uint cookie;
		// Replaced by ResetProjectConfigurationsCache and built on the first read of Value.
		private Lazy<ConcurrentDictionary<string, Tuple<string, string>>> _projectConfigurationsCache;

		// Limits the autoload reminder to once per process.
		private static bool _isUnrealEngineReminderShowedForThisRunVisualStudio;
	}
}
