using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Text;
using Microsoft.Build.Exceptions;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Events;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using EnvDTE;
using EnvDTE80;
using ThreadHelper = Microsoft.VisualStudio.Shell.ThreadHelper;
using System.Threading.Tasks;
using VSOLE = Microsoft.VisualStudio.OLE.Interop;
using ProjectItem = EnvDTE.ProjectItem;
using Thread = System.Threading.Thread;
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.UI.DynamicErrorList;

namespace BelraVex.ObmeRix {
    /// <summary>
    /// The IDE is reached through the static PVSStudio, ProcessingEngine, Utility, SettingsManager
    /// and DynamicErrorListControl singletons rather than through injected services, so every
    /// member assumes the package is already initialized.
    /// </summary>
    public class Application {
        /// <summary>
        /// Selects what EnumHierarchyItemsFlat collects. CppSource, CsSource, CppHeader,
        /// SolutionItems and NonBuildableItems gather every matching item. CppProject and CsProject
        /// stop at the first match in each project. AllSourceFiles works only as a filter for
        /// GetFilesForAnalysisForSolution and WalkSolutionFolders; passed straight to the hierarchy
        /// walk, it reaches the switch's default case and throws.
        /// </summary>
        public enum HierarchyFileType {
            AllSourceFiles = 0,
            CppSource,
            CppHeader,
            CppProject,
            CsSource,
            CsProject,
            NonBuildableItems,
            SolutionItems
        }

        /// <summary>
        /// Kinds of the pseudo-projects that hold loose files. StandAloneProjectItemCanBeVerified
        /// and ProcessCurrentFileInternal turn away items whose containing project has one of these
        /// kinds, using case-sensitive string.Equals.
        /// </summary>
        private const string MiscFilesProjectKind = "{66A2671D-8FB5-11D2-AA7E-00C04F688DDE}";
        private const string SolutionItemsProjectKind = "{66A26720-8FB5-11D2-AA7E-00C04F688DDE}";

        /// <summary>
        /// Maps a project's UniqueName to its "Configuration|Platform" string, as built by
        /// GetConfigurationPattern. Each enumeration pass clears it first, so a configuration
        /// switched between runs is read again rather than served from a stale entry.
        /// </summary>
        internal Hashtable PatternsForActiveConfigurationsCache = new Hashtable();
        /// <summary>
        /// Set by ProcessSelectedItemsInternal and ProcessCurrentProjectInternal. It is true when
        /// any collected file is a C++ source held under the CLInclude item type; these methods
        /// then show WrongCppSourceItemType but still go on with the analysis.
        /// </summary>
        public static bool isClIncludeCpp = false;


        public Application() {
        }

        #region Public methods of Visual Studio plugin API

        #region
        /// <summary>
        /// The path is quoted and prefixed with a space before being passed as the command
        /// argument, so C:\a b\x.sln becomes  "C:\a b\x.sln" and survives embedded spaces.
        /// </summary>
        public void OpenProjectInMSVS(string Path) {
            const string ProjectExtensionPattern = " \"{0}\"";

            const string OpenProjectCommand = "File.OpenProject";

            PVSStudio.AppInstance.ExecuteDTECommand(OpenProjectCommand, string.Format(ProjectExtensionPattern, Path));
        }

        public string GetDTEVersion() {
            return PVSStudio.DTE.Version;
        }

        /// <summary>
        /// When the DTE solution cannot be cast to Solution2, this reports no open solution instead
        /// of throwing.
        /// </summary>
        public bool IsSolutionOpen() {
            Solution2 solution2 = PVSStudio.DTE.Solution as Solution2;
            if (solution2 == null) {
                return false;
            }

            return solution2.IsOpen;
        }

        /// <summary>
        /// Same Solution2 cast as IsSolutionOpen; a failed cast counts as not saved, which makes
        /// SaveSolutionFileIfNotSaved save everything.
        /// </summary>
        public bool IsSolutionSaved() {
            Solution2 solution2 = PVSStudio.DTE.Solution as Solution2;
            if (solution2 == null) {
                return false;
            }

            return solution2.Saved;
        }

        /// <summary>
        /// If a solution is already open, the callable runs at once on the caller's thread;
        /// otherwise it runs on the next solution-open event raised by the shell.
        /// </summary>
        public void CallWhenHasSolution(Action callable) {
            if (this.IsSolutionOpen()) {
                callable();
            } else {
                this.AddOnSolutionLoadedEvent(callable);
            }
        }

        /// <summary>
        /// Each call adds a new handler and none is ever removed. The delegate therefore runs after
        /// every later solution open, and registering the same action twice runs it twice per open.
        /// </summary>
        public void AddOnSolutionLoadedEvent(Action del) {
            Microsoft.VisualStudio.Shell.Events.SolutionEvents.OnAfterOpenSolution += (sender, e) => {
                del();
            };
        }

        public void ShowPvsStudioOutputWindow() {
            ExecuteDTECommand("PVSStudio.ShowPVSStudioOutputWindow");
        }

        /// <summary>
        /// Activates the main IDE window first. The tray icon is hidden only while no analysis is
        /// running, so an icon tied to a running analysis stays visible.
        /// </summary>
        public void BringPVSToolWindowToFront() {
            PVSStudio.DTE.MainWindow.Activate();
            if (!ProcessingStarted.IsRunning) {
                DynamicErrorListControl.Instance.tray_PVS.HideIcon();
            }
            this.ShowPvsStudioOutputWindow();
        }

        /// <summary>
        /// Only the first binding is used. For a DTE binding string of the form
        /// "Global::Ctrl+Shift+F5", the regex matches "::Ctrl+Shift+F5", and TrimStart(':') leaves
        /// "Ctrl+Shift+F5". A command with no bindings yields an empty string.
        /// </summary>
        public string GetBindingForCommand(string Command) {
            object[] bindings = PVSStudio.DTE.Commands.Item(Command, -1).Bindings as object[];
            if (bindings.Length == 0) {
                return string.Empty;
            }

            Regex regex = new Regex("(::.+)+");
            return regex.Match((string)bindings[0]).ToString().TrimStart(':');
        }

        /// <summary>
        /// Returns false when no document is active, with lineToGo left at -1. Otherwise the three
        /// line hashes (current, previous, next) are matched by DynamicErrorListControl, whose
        /// nullable result passes through unchanged.
        /// </summary>
        public bool? FindLineInMSVSDocument(uint TargetLineHash_Cur, uint TargetLineHash_Prev, uint TargetLineHash_Next, out int lineToGo) {
            lineToGo = -1;

            Document document = PVSStudio.IDEActiveDocument;
            if (document == null) {
                return false;
            }

            TextDocument activeTextDocument = (TextDocument)document.Object(string.Empty);
            return DynamicErrorListControl.Instance.FindLineInOpenDocument(TargetLineHash_Cur, TargetLineHash_Prev, TargetLineHash_Next, activeTextDocument, out lineToGo);
        }

        public void NavigateToURLInWindow(string url) {
            PVSStudio.DTE.ItemOperations.Navigate(url, vsNavigateOptions.vsNavigateOptionsNewWindow);
        }
        #endregion

        #region Support methods for plugin macro commands
        /// <summary>
        /// Decides whether the project lists the x64 platform among its supported platforms. A
        /// project whose ConfigurationManager cannot be read passes the check, an empty platform
        /// list fails it, and the first exact match with Resources.PlatformX64 ends the loop with
        /// true.
        /// </summary>
        private bool IsX64CompilerInstalled(Project project) {
            ConfigurationManager cfm = null;

            #pragma warning disable CA1031
            // Any exception while reading ConfigurationManager leaves cfm null, and that is
            // treated as nothing to check.
            try {
                cfm = project.ConfigurationManager;
            } catch (System.Exception) { }
            #pragma warning restore CA1031

            if (cfm == null) {
                return true;
            }

            Array supportedPlatforms = cfm.SupportedPlatforms as Array;
            if (supportedPlatforms.Length == 0) {
                return false;
            }

            bool hasx64compiler = false;
            foreach (object o in supportedPlatforms) {
                if ((string)o == Resources.PlatformX64) {
                    hasx64compiler = true;
                    break;
                }
            }

            return hasx64compiler;
        }

        /// <summary>
        /// True when the active configuration's platform equals the x64 or the Itanium resource
        /// name. Missing configuration data counts as active, so CanCheckCppProject goes on to the
        /// compiler check. Only a failure while reading PlatformName returns false.
        /// </summary>
        private bool IsX64PlatformActive(Project project) {
            ConfigurationManager cfm = null;

            #pragma warning disable CA1031
            try {
                cfm = project.ConfigurationManager;
            } catch (System.Exception) { }
            #pragma warning restore
            if (cfm == null) {
                return true;
            }

            Configuration ac = null;
            try {
                ac = cfm.ActiveConfiguration;
            } catch (ArgumentException) {
                // An ArgumentException here is logged as a V005 invalid-configuration message
                // naming the project; any other failure is ignored. In both cases ac stays null
                // and the method returns true.
                this.LogInvalidConfigurationException(project.Name);
            } catch (System.Exception) { }

            if (ac == null) {
                return true;
            }

            string platform = string.Empty;

            try {
                platform = ac.PlatformName;
                return platform == Resources.PlatformX64 || platform == Resources.PlatformItanium;
            } catch (System.Exception) { }

            return false;
        }

        /// <summary>
        /// Returns only Yes or Cancel. Non-C++ projects and C++ projects on a non-64-bit platform
        /// get Yes. A C++ project on x64 or Itanium whose platform list lacks x64 shows
        /// InstallX64Compiler and gets Cancel, which callers treat as "skip this project".
        /// </summary>
        public DialogResult CanCheckCppProject(Project project) {
            if (!PVSStudio.Package.CppProjectEngineInstance.IsCppProject(project)) {
                return System.Windows.Forms.DialogResult.Yes;
            }

            if (this.IsX64PlatformActive(project)) {
                if (this.IsX64CompilerInstalled(project)) {
                    return DialogResult.Yes;
                }

                Utility.InformationMessage(Resources.InstallX64Compiler);
                return DialogResult.Cancel;
            } else {
                return System.Windows.Forms.DialogResult.Yes;
            }
        }
        #endregion

        #region Commands defined in plugin .vsct file
        /// <summary>
        /// Runs a named DTE command with no argument.
        /// </summary>
        public void ExecuteDTECommand(string command) {
            this.ExecuteDTECommand(command, string.Empty);
        }

        /// <summary>
        /// Every exception thrown by DTE.ExecuteCommand is reported through
        /// Utility.ProcessInternalError and not rethrown, so callers cannot tell whether the
        /// command ran.
        /// </summary>
        public void ExecuteDTECommand(string command, string arg) {
            #pragma warning disable CA1031
            try {
                PVSStudio.DTE.ExecuteCommand(command, arg);
            } catch (Exception exception) {
                Utility.ProcessInternalError(exception);
            }
            #pragma warning restore CA1031
        }

        /// <summary>
        /// Uses the solution's Saved flag only as a trigger. When it is false, File.SaveAll saves
        /// every modified document, not just the solution file.
        /// </summary>
        public void SaveSolutionFileIfNotSaved() {
            if (this.IsSolutionSaved()) {
                return;
            }

            this.SaveAllFiles();
        }

        public void SaveAllFiles() {
            this.ExecuteDTECommand("File.SaveAll");
        }

        public void SaveSelectedFiles() {
            this.ExecuteDTECommand("File.SaveSelectedItems");
        }

        /// <summary>
        /// Converts the stored Preprocessor setting into the enum that the analysis steps read when
        /// items are created.
        /// </summary>
        private PreprocessorEnum GetCurrentPreprocessor() {
            return EnumConverter.ToPreprocessorEnum(
                SettingsManager.Instance.Settings.Preprocessor);
        }

        /// <summary>
        /// Runs on the command's calling thread. In order, it checks folder view mode, an Unreal
        /// Engine solution and the FIPS policy (which clears the error list and logs a message).
        /// The log-modification prompt runs only when param is empty.
        /// </summary>
        public void ProcessSolution(string param, bool intermodularAnalysisCpp, bool analyzeModifiedFiles) {
            if (PVSStudio.Package.CheckFolderViewMode()) {
                return;
            }

            if (Utility.IsUnrealEngineSolution()) {
                Utility.ShowPVSStudioPluginNotSuppportAnalysisUEProjectsMessage();
                return;
            }

            if (EnvironmentUtils.HasFIPSException) {
                DynamicErrorListControl.Instance.ClearErrorList();
                Utility.LogMessageFromExtension("", string.Format(Resources.EnabledFIPSSecurityPolicy, ""), "", "", 0, true);
                return;
            }

            // A non-empty param skips this prompt; the worker rejects such a call later with
            // CommandLineNotSupported.
            if (string.IsNullOrEmpty(param)) {
                if (!ProcessingEngine.Instance.LogModificationCheck(ProcessingEngine.LogModificationCheckType.OnFileProcessing)) {
                    return;
                }
            }

            // The three values are packed for the worker thread and unpacked by
            // ProcessSolutionInternal in the same order: param, intermodularAnalysisCpp,
            // analyzeModifiedFiles.
            Utility.RunCommandInThreadWithParam(ProcessSolutionInternal, param, intermodularAnalysisCpp, analyzeModifiedFiles, ApartmentState.STA);
        }

        /// <summary>
        /// Closes the IDE through File.Exit, unless a shutdown is already in progress.
        /// </summary>
        private void SilentExit() {
            if (!this.VisualStudioWantShutdown()) {
                this.ExecuteDTECommand("File.Exit");
            }
        }

        /// <summary>
        /// Worker for whole-solution analysis. After the guard checks it enumerates C++ and C#
        /// projects with the project-level file types, turns the results into project-level
        /// processable items, and starts the engine. COM and other errors are reported only when
        /// the IDE is not shutting down. In command-line mode, the finally block closes the IDE
        /// whatever the outcome.
        /// </summary>
        private void ProcessSolutionInternal(object data) {
            // Returns silently if any analysis is already running, so a second command started
            // while one is active does nothing.
            if (ProcessingStarted.IsRunning) {
                return;
            }
            // Casts must match the argument order used in ProcessSolution, or the unboxing throws
            // InvalidCastException.
            string param = (string)((object[])data)[0];
            bool intermodularAnalysisCpp = (bool)((object[])data)[1];
            bool analyzeModifiedFiles = (bool)((object[])data)[2];

            ProcessingEngine.Instance.CurrentLogIsIncremental = false;
            // Interactive mode follows SystemInformation.UserInteractive. When false (as in a
            // non-interactive session), no progress dialogs are created.
            PVSStudio.InteractiveMode = SystemInformation.UserInteractive;
            bool useUI = PVSStudio.InteractiveMode;

            #pragma warning disable CA1031
            try {
                using (new TraceGuard(MethodBase.GetCurrentMethod().Name, System.Diagnostics.TraceEventType.Information)) {
                    // Command-line parameters are not handled by this path; any non-empty value
                    // ends the run with an error dialog.
                    if (!string.IsNullOrEmpty(param)) {
                        Utility.ErrorMessage(Resources.CommandLineNotSupported, EnvironmentUtils.GetAppName());
                        return;
                    }

                    if (DynamicErrorListControl.Instance != null) {
                        DynamicErrorListControl.Instance.ClearErrorList();
                    }

                    // The using block disposes the ProcessingStarted object on every return below,
                    // including the early ones.
                    using (ProcessingStarted processingStarted = new ProcessingStarted(false)) {
                        if (!this.BackGroundLoadingCheck()) {
                            return;
                        }
                        this.ShowPvsStudioOutputWindow();
                        // The update check runs only for interactive runs, so a command-line run
                        // is never held up by it.
                        if (!ProcessingEngine.Instance.RunFromCommandLine &&
                            ProcessingEngine.Instance.NeedUpdate(false)) {
                            return;
                        }

                        // With an invalid license, a command-line run also closes the IDE here,
                        // before the finally block does the same.
                        if (Utility.IsLicenseInvalid()) {
                            if (ProcessingEngine.Instance.RunFromCommandLine) {
                                this.SilentExit();
                            }

                            return;
                        }

                        // The Solution2 cast is not null-checked here, unlike in IsSolutionOpen.
                        Solution2 solution = PVSStudio.DTE.Solution as Solution2;
                        if (!solution.IsOpen) {
                            Utility.WarningMessage(Resources.SolutionNotOpen);
                            return;
                        }

                        Projects projects = solution.Projects;
                        if (projects.Count == 0) {
                            return;
                        }

                        // Legacy Intel C++ projects block the whole run with an information
                        // message.
                        if (this.IntelCPPProjectsPresentInSolution()) {
                            Utility.InformationMessage(Resources.IntelProjectsPresent);
                            return;
                        }

                        // The progress dialog counts top-level solution projects, and
                        // EnumHierarchyItemsFlatInternal steps it once per project node it visits.
                        if (useUI) {
                            ProcessingEngine.Instance.CreateThreadAndProjectProgressDialog(false);
                            ProcessingEngine.Instance.SetProjectProgressDialogCount(projects.Count);
                        }

                        // Save unsaved documents to prevent any data losses
                        this.SaveAllFiles();

                        List<ProjectItem> files = new List<ProjectItem>();

                        // If collection was aborted (returned false) while files were found, the
                        // run ends with no warning. If no files were found,
                        // CheckableFilesNotFoundVisualCpp is shown whether or not collection
                        // finished.
                        if (!this.GetFilesForAnalysisForSolution(files, useUI) || files.Count == 0) {
                            if (useUI) {
                                ProcessingEngine.Instance.FinishProjectProgressDialog();
                            }
                            if (files.Count == 0) {
                                Utility.WarningMessage(Resources.CheckableFilesNotFoundVisualCpp);
                            }
                            if (ProcessingEngine.Instance.RunFromCommandLine) {
                                this.SilentExit();
                            }
                            return;
                        }

                        if (useUI) {
                            ProcessingEngine.Instance.FinishProjectProgressDialog();
                        }

                        PreprocessorEnum preprocessor = this.GetCurrentPreprocessor();
                        // With addAsProjects true, each collected file becomes a project-level
                        // item. Under the CppProject and CsProject types, the hierarchy walk keeps
                        // just the first source file per project, so this yields roughly one item
                        // per project.
                        List<IProcessableItem> prcItems = this.CreateSpecificProjectItems(files, preprocessor, true);

                        ProcessingEngine.Instance.ProcessFiles(prcItems, useUI, false, false, intermodularAnalysisCpp, true, analyzeModifiedFiles);
                    }
                }
            } catch (COMException comE) {
                // During IDE shutdown, COM failures are expected and ignored. Otherwise,
                // command-line runs get the full internal-error report and interactive runs get a
                // short COM interop message.
                if (!this.VisualStudioWantShutdown()) {
                    TraceGuard.TraceMessage("COM exception was encountered.", TraceEventType.Verbose);
                    TraceGuard.TraceMessage(comE.ToString(), TraceEventType.Verbose);
                    if (useUI) {
                        ProcessingEngine.Instance.FinishProjectProgressDialog();
                    }

                    if (ProcessingEngine.Instance.RunFromCommandLine) {
                        Utility.ProcessInternalError(comE);
                    } else {
                        Utility.ErrorMessage(Resources.ComInteropException, EnvironmentUtils.GetAppName());
                    }
                }
            } catch (Exception e) {
                // Any other failure is reported with the project group file name attached, unless
                // the IDE is shutting down.
                if (!this.VisualStudioWantShutdown()) {
                    if (useUI) {
                        ProcessingEngine.Instance.FinishProjectProgressDialog();
                    }

                    Utility.ProcessInternalError(e, ProcessingEngine.PluginInstance.GetProjectGroupFilename());
                }
            } finally {
                // Runs after every exit path, including the early returns, so a command-line
                // session always ends.
                if (ProcessingEngine.Instance.RunFromCommandLine) {
                    this.SilentExit();
                }
            }
            #pragma warning restore CA1031
        }
        
        private bool SetPlatfromAndConfiguration(string platform, string configuration) {
            SolutionConfigurations solConfig = ((_Solution)PVSStudio.DTE.Solution).SolutionBuild.SolutionConfigurations;
            
            // Checks if corresponding config exists
            bool found = true;
            for (int i = 1; i <= solConfig.Count; ++i) {
                if (solConfig.Item(i).Name == configuration) {
                    found = false;
                    break;
                }
            }
            if (found) {
                Utility.InformationMessage(string.Format(Resources.ConfigurationNotFound, configuration));
                return false;
            }
            
            if (ProcessingEngine.Instance.RunFromCommandLine) {
                Thread.Sleep(5000);
            }

            string cmdConfig = @"Build.SolutionConfigurations";
            try {
                this.ExecuteDTECommand(cmdConfig, configuration);
                Thread.Sleep(1000);
            } catch (COMException) {
                Utility.ErrorMessage(string.Format(Resources.CannotSetConfiguration, configuration), EnvironmentUtils.GetAppName());
                return false;
            }

            // Platform names from resources are lower-cased, and the requested platform passes if
            // its lower-cased name contains any of them as a substring.
            List<string> validPlatforms = new List<string>(
                new[] {
                    Resources.PlatformWin32.ToLower(),
                    Resources.PlatformX64.ToLower(),
                    Resources.PlatformItanium.ToLower(),
                    Resources.PlatformARMV4.ToLower(),
                    Resources.PlatformX86.ToLower()
                });
            
            bool isFound = false;
            foreach (string valid in validPlatforms) {
                if (platform.ToLower().Contains(valid)) {
                    isFound = true;
                }
            }
            
            // The message lists every accepted name, joined by ", " and ending with "." after the
            // last entry.
            if (!isFound) {
                string msg = string.Format(Resources.PlatformNotSupported, platform);
                foreach (string valid in validPlatforms) {
                    msg += valid;
                    if (valid == validPlatforms[validPlatforms.Count - 1]) {
                        msg += ".";
                    } else {
                        msg += ", ";
                    }
                }
                Utility.InformationMessage(msg);
                return false;
            }

            // The platform is switched only after the configuration command has been sent.
            this.ExecuteDTECommand(@"Build.SolutionPlatforms", platform);
            Thread.Sleep(1000);
            return true;
        }

        /// <summary>
        /// Same guards as ProcessSolution, except that the log-modification prompt is shown first
        /// and unconditionally.
        /// </summary>
        public void ProcessCurrentProject() {
            if (PVSStudio.Package.CheckFolderViewMode()) {
                return;
            }

            if (!ProcessingEngine.Instance.LogModificationCheck(ProcessingEngine.LogModificationCheckType.OnFileProcessing)) {
                return;
            }

            if (Utility.IsUnrealEngineSolution()) {
                Utility.ShowPVSStudioPluginNotSuppportAnalysisUEProjectsMessage();
                return;
            }

            if (EnvironmentUtils.HasFIPSException) {
                DynamicErrorListControl.Instance.ClearErrorList();
                Utility.LogMessageFromExtension("", string.Format(Resources.EnabledFIPSSecurityPolicy, ""), "", "", 0, true);
                return;
            }

            // RunCommandInThread starts ProcessCurrentProjectInternal on an STA thread, as the
            // COM-based automation calls require.
            Utility.RunCommandInThread(new ThreadStart(this.ProcessCurrentProjectInternal), ApartmentState.STA);
        }

        /// <summary>
        /// ThreadStart delegates take no arguments, so the analyzeModifiedFiles flag is chosen by
        /// picking between two parameterless wrappers of ProcessSelectedItemsInternal.
        /// </summary>
        public void ProcessSelectedItems(bool analyzeModifiedFiles) {
            if (PVSStudio.Package.CheckFolderViewMode()) {
                return;
            }
            
            if (!ProcessingEngine.Instance.LogModificationCheck(ProcessingEngine.LogModificationCheckType.OnFileProcessing)) {
                return;
            }

            if (Utility.IsUnrealEngineSolution()) {
                Utility.ShowPVSStudioPluginNotSuppportAnalysisUEProjectsMessage();
                return;
            }

            if (EnvironmentUtils.HasFIPSException) {
                DynamicErrorListControl.Instance.ClearErrorList();
                Utility.LogMessageFromExtension("", string.Format(Resources.EnabledFIPSSecurityPolicy, ""), "", "", 0, true);
                return;
            }

            if (analyzeModifiedFiles) {
                Utility.RunCommandInThread(new ThreadStart(this.ProcessSelectedItemInternalModifiedFiles), ApartmentState.STA);
                return;
            }
            Utility.RunCommandInThread(new ThreadStart(this.ProcessSelectedItemsInternal), ApartmentState.STA);
        }

        /// <summary>
        /// Only the Unreal Engine check runs here, and it is silent. Loading, update and license
        /// checks happen inside the worker, which also returns without a message.
        /// </summary>
        public void ProcessIncrementalFiles() {
            if (Utility.IsUnrealEngineSolution()) {
                return;
            }

            Utility.RunCommandInThread(new ThreadStart(this.ProcessIncrementalFilesInternal), ApartmentState.STA);
        }

        /// <summary>
        /// Returns Guid.Empty for unloaded projects, when the solution service is missing, or when
        /// the project's unique name resolves to no hierarchy. A failing HRESULT from
        /// GetGuidProperty is thrown by ThrowOnFailure.
        /// </summary>
        private static Guid GetProjectGuid(IServiceProvider serviceProvider, Project project) {
            if (!ProjectUnloaded(project)) {
                IVsSolution solution = (IVsSolution)serviceProvider.GetService(typeof(SVsSolution));
                if (solution != null) {
                    IVsHierarchy hierarchy;
                    solution.GetProjectOfUniqueName(project.FullName, out hierarchy);
                    if (hierarchy != null) {
                        Guid projectGuid;
                        ErrorHandler.ThrowOnFailure(hierarchy.GetGuidProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ProjectIDGuid, out projectGuid));
                        return projectGuid;
                    }
                }
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Builds a service provider from the project's DTE and resolves the project GUID to its
        /// IVsHierarchy. Returns null when no GUID is found; the hierarchy walkers return early on
        /// a null hierarchy.
        /// </summary>
        static public IVsHierarchy ToHierarchy(Project project) {
            IServiceProvider serviceProvider = new ServiceProvider((VSOLE.IServiceProvider)project.DTE);
            Guid projectGuid = GetProjectGuid(serviceProvider, project);

            if (projectGuid == Guid.Empty) {
                return null;
            }
            return VsShellUtilities.GetHierarchy(serviceProvider, projectGuid);
        }

        /// <summary>
        /// Handles a batch prepared elsewhere in PVSStudio.IncrementalProjectsToFilesMap and
        /// ProjectsToIAProcessingErrorsMap. Every exception is swallowed, and the finally block
        /// clears both maps, so each batch is handled at most once whether it succeeds, returns
        /// early or throws.
        /// </summary>
        private void ProcessIncrementalFilesInternal() {
            #pragma warning disable
            try {
                using (new TraceGuard(MethodBase.GetCurrentMethod().Name, System.Diagnostics.TraceEventType.Information)) {
                    ProcessingEngine.Instance.CurrentLogIsIncremental = true;
                    PVSStudio.InteractiveMode = SystemInformation.UserInteractive;
                    bool useUI = PVSStudio.InteractiveMode;
                    using (new ProcessingStarted(true)) {
                        // Unlike BackGroundLoadingCheck, this returns silently while background
                        // loading is in progress; the maps are still cleared by the finally block.
                        if (PVSStudio.Package.BackgroundLoadingState == PVSStudio.PackageBackgroundLoadingState.LoadingInProgress) {
                            return;
                        }

                        if (ProcessingEngine.Instance.NeedUpdate(false)) {
                            return;
                        }

                        if (Utility.IsLicenseInvalid()) {
                            return;
                        }

                        if (PVSStudio.IncrementalProjectsToFilesMap == null &&
                            PVSStudio.ProjectsToIAProcessingErrorsMap == null) {
                            return;

                        }

                        List<IProcessableItem> processableItems = new List<IProcessableItem>();

                        // Keys are project paths and values are changed files. For "b.vcxproj"
                        // with ["x.cpp", "y.cpp"], two VSPkgCppProjectItem objects are added. With
                        // a null or empty list, a single VsPkgCppProject for the whole project is
                        // added instead.
                        foreach (KeyValuePair<string, IEnumerable<string>> kvp in PVSStudio.IncrementalProjectsToFilesMap) {
                            string ext = Path.GetExtension(kvp.Key).ToLower();
                            bool isProject = kvp.Value != null && kvp.Value.Any();
                            switch (ext) {
                                case ".vcxproj":
                                    if (isProject) {
                                        processableItems.AddRange(kvp.Value.Select(
                                            filePath => new VSPkgCppProjectItem(filePath, kvp.Key)));
                                    } else {
                                        processableItems.Add(new VsPkgCppProject(kvp.Key));
                                    }
                                    break;
                                case ".csproj":
                                    if (isProject) {
                                        processableItems.AddRange(kvp.Value.Select(
                                            filePath => new VsPkgCsProjectItem(filePath, kvp.Key)));
                                    } else {
                                        processableItems.Add(new VsPkgCsProject(kvp.Key));
                                    }
                                    break;
                                // Keys with any other extension are skipped; continue moves on to
                                // the next map entry.
                                default:
                                    continue;
                            }
                        }

                        // The batch goes ahead if there is something to analyze or only errors to
                        // report.
                        if (processableItems.Count > 0 || PVSStudio.ProjectsToIAProcessingErrorsMap.Count > 0) {
                            if (!ProcessingEngine.Instance.LogModificationCheck(ProcessingEngine.LogModificationCheckType.OnIncremental)) {
                                return;
                            }

                            if (PVSStudio.PVSErrorList_pane != null) {
                                // The caption is set through CommonUIInvoke so the change happens
                                // on the control's UI thread, not on this STA worker.
                                Utility.CommonUIInvoke(DynamicErrorListControl.Instance, () => {
                                    PVSStudio.SetPVSErrorCaption(PVSStudio.PVSErrorList_pane.NominalCaption);
                                });
                                DynamicErrorListControl.Instance.ClearErrorList();
                                // The depth filter is applied only when the setting is something
                                // other than ShowAll.
                                if (SettingsManager.Instance.Settings.IncrementalDepthLevel !=
                                    IncrementalDepthLevels.ShowAll) {
                                    DynamicErrorListControl.Instance.SetIncrementalAnalysisDepth(SettingsManager
                                        .Instance.Settings.IncrementalDepthLevel);
                                }
                            }

                            // Each stored error is logged in the background, with the project key
                            // given as the message's project.
                            foreach (KeyValuePair<string, string> kvp in PVSStudio.ProjectsToIAProcessingErrorsMap) {
                                Utility.LogMessageFromExtensionInBackground(string.Empty, kvp.Value, kvp.Key);
                            }
                            if (processableItems.Count > 0) {
                                ProcessingEngine.Instance.ProcessFiles(processableItems, useUI, false, true, false, false, false);
                            }
                        }
                    }
                }
            } catch (Exception) {
                
            } finally {
                // Nulling both maps marks the batch as consumed.
                PVSStudio.IncrementalProjectsToFilesMap = null;
                PVSStudio.ProjectsToIAProcessingErrorsMap = null;
            }
            #pragma warning restore
        }

        /// <summary>
        /// Collects source files under a selected node. A Project node is handed to
        /// GetFilesFromProject. A C++ or C# source item is added once and not descended into. Any
        /// other item with children, such as a folder, is walked recursively, with files passed by
        /// reference.
        /// </summary>
        private void WalkProjectItemTree(object CurrentItem, ref List<ProjectItem> files, bool ShowProgressDialog) {
            Project itemAsProject = null;

            itemAsProject = CurrentItem as Project;
            if (itemAsProject != null) {
                // The fourth argument is true, so the progress dialog is created in its
                // incremental form.
                this.GetFilesFromProject(itemAsProject, ShowProgressDialog, files, true);
                return;
            }

            ProjectItem itemAsProjectItem = null;
            
            itemAsProjectItem = CurrentItem as ProjectItem;
            if (itemAsProjectItem != null) {
                if (PVSStudio.Package.CppProjectEngineInstance.IsCPPSource(itemAsProjectItem) && !files.Contains(itemAsProjectItem)) {
                    files.Add(itemAsProjectItem);
                    return;
                }
                
                if (VCsProjectEngine.IsCsSourceFile(itemAsProjectItem) && !files.Contains(itemAsProjectItem)) {
                    files.Add(itemAsProjectItem);
                    return;
                }

                // Reached only by items that are neither C++ nor C# sources, so the children of a
                // source file are never visited.
                if (itemAsProjectItem.ProjectItems != null && itemAsProjectItem.ProjectItems.Count > 0) {
                    foreach (object item in itemAsProjectItem.ProjectItems) {
                        this.WalkProjectItemTree(item, ref files, ShowProgressDialog);
                    }
                }
            }
        }
        
        /// <summary>
        /// Adds files from one project into files. C++ projects always use the CppSource walk, and
        /// C# projects use the full-file or first-file walk depending on wholeProjectTraverse.
        /// Projects of unsupported kinds, such as solution folders, are searched for nested
        /// projects, skipping unloaded ones.
        /// </summary>
        public void WalkSolutionFolders(Project prj, ref List<ProjectItem> files,
            HierarchyFileType fileType = HierarchyFileType.AllSourceFiles, bool wholeProjectTraverse = true) {
            using (new TraceGuard(MethodBase.GetCurrentMethod().Name, System.Diagnostics.TraceEventType.Information)) {
                if (Application.IsProjectKindSupported(prj.Kind)) {
                    bool cppFileType = fileType == HierarchyFileType.AllSourceFiles ||
                                       fileType == HierarchyFileType.CppSource ||
                                       fileType == HierarchyFileType.CppHeader;
                    // A C++ project returns here even when excluded from the build, so it never
                    // reaches the C# branch below.
                    if (cppFileType && PVSStudio.Package.CppProjectEngineInstance.IsCppProject(prj)) {
                        if (!this.ProjectExcludedFromBuild(prj)) {
                            IVsHierarchy hierarchy = ToHierarchy(prj);
                            this.EnumHierarchyItemsFlat(VSConstants.VSITEMID_ROOT,
                                hierarchy, 
                                0,
                                false, 
                                files,
                                false,
                                HierarchyFileType.CppSource);
                        }
                        return;
                    }

                    bool csFileType = fileType == HierarchyFileType.AllSourceFiles ||
                                      fileType == HierarchyFileType.CsProject ||
                                      fileType == HierarchyFileType.CsSource;
                    // wholeProjectTraverse picks CsSource (every C# file) or CsProject (only the
                    // first C# file, enough to stand for the project).
                    if (csFileType && VCsProjectEngine.IsCsProject(prj) && !this.ProjectExcludedFromBuild(prj)) {
                        IVsHierarchy hierarchy = ToHierarchy(prj);
                        this.EnumHierarchyItemsFlat(VSConstants.VSITEMID_ROOT,
                            hierarchy, 
                            0,
                            false, 
                            files,
                            false,
                            wholeProjectTraverse ? HierarchyFileType.CsSource : HierarchyFileType.CsProject);
                    }
                } else if (prj.ProjectItems != null) {
                    // Nested projects are reached through each item's Object, which is a Project
                    // only for sub-projects inside a solution folder.
                    foreach (ProjectItem item in prj.ProjectItems) {
                        Project internalProject = (item.Object as Project);
                        if (internalProject != null && !Application.ProjectUnloaded(internalProject)) {
                            this.WalkSolutionFolders(internalProject, ref files, fileType, wholeProjectTraverse);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares the extension case-insensitively, so "a\b.VCXPROJ" passes. A path without an
        /// extension, or one that makes Path.GetExtension throw ArgumentException, returns false.
        /// </summary>
        public static bool IsProjectPathSupported(string projectPath) {
            try {
                string projectExtension = Path.GetExtension(projectPath);
                if (string.IsNullOrEmpty(projectExtension)) {
                    return false;
                }

                return projectExtension.Equals(".csproj", StringComparison.InvariantCultureIgnoreCase) ||
                       projectExtension.Equals(".vcxproj", StringComparison.InvariantCultureIgnoreCase);
            } catch (ArgumentException) {
                return false;
            }
        }
        
        /// <summary>
        /// Lower-cases both sides and compares against three kind GUIDs named for C#, C++ and C#
        /// core projects. Any other kind, including solution folders and the loose-file kinds
        /// above, is unsupported.
        /// </summary>
        public static bool IsProjectKindSupported(string kindGuid) {
            const string CSProjectKindGuid = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
            const string CppProjectKindGuid = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";
            const string CsCoreProjectKindGuid = "{9A19103F-16F7-4668-BE54-9A1E7A4F7556}";

            return kindGuid.ToLower().Equals(CSProjectKindGuid.ToLower()) ||
                   kindGuid.ToLower().Equals(CppProjectKindGuid.ToLower()) ||
                   kindGuid.ToLower().Equals(CsCoreProjectKindGuid.ToLower());
        }

        /// <summary>
        /// Worker for "analyze selected items". It splits the Solution Explorer selection into
        /// whole projects and individual items, collects source files from both, warns about
        /// CLInclude C++ items, and processes the files per item. Like the solution worker, it
        /// returns silently if an analysis is already running and reports failures only when the
        /// IDE is not shutting down.
        /// </summary>
        private void ProcessSelectedItemsInternal(bool analyzeModifiedFiles) {
            if (ProcessingStarted.IsRunning) {
                return;
            }
            PVSStudio.InteractiveMode = SystemInformation.UserInteractive;
            bool useUI = PVSStudio.InteractiveMode;

            #pragma warning disable CA1031
            try {
                using (new TraceGuard(MethodBase.GetCurrentMethod().Name, System.Diagnostics.TraceEventType.Information)) {
                    ProcessingEngine.Instance.CurrentLogIsIncremental = false;

                    if (DynamicErrorListControl.Instance != null) {
                        DynamicErrorListControl.Instance.ClearErrorList();
                    }

                    using (new ProcessingStarted(false)) {
                        if (!this.BackGroundLoadingCheck()) {
                            return;
                        }

                        this.ShowPvsStudioOutputWindow();

                        if (ProcessingEngine.Instance.NeedUpdate(false)) {
                            return;
                        }

                        if (Utility.IsLicenseInvalid()) {
                            return;
                        }

                        // Save unsaved documents to prevent any data losses
                        this.SaveAllFiles();

                        List<ProjectItem> files = new List<ProjectItem>();
                        // Cleared before collection so that GetConfigurationPattern reads each
                        // project's current configuration.
                        this.PatternsForActiveConfigurationsCache.Clear();

                        if (this.IntelCPPProjectsPresentInSolution()) {
                            Utility.InformationMessage(Resources.IntelProjectsPresent);
                            return;
                        }

                        // A null selection ends the run silently. An empty list falls through and
                        // ends with the no-files warning.
                        IList<LightweightLoad.ProjectData> selectedItems = LightweightLoad.GetSelectedItems();
                        if (selectedItems == null) {
                            return;
                        }

                        var selectedProjects = new List<Project>();
                        
                        // Projects are set aside for GetFilesFromProjects. Sources are added
                        // directly without duplicates, and items with children are walked.
                        foreach (LightweightLoad.ProjectData projectItem in selectedItems) {
                            if (projectItem.Project != null) {
                                selectedProjects.Add(projectItem.Project);
                            } else if (projectItem.ProjectItem != null) {
                                if (PVSStudio.Package.CppProjectEngineInstance.IsCPPSource(projectItem.ProjectItem)) {
                                    if (!files.Contains(projectItem.ProjectItem)) {
                                        files.Add(projectItem.ProjectItem);
                                    }
                                } else if (VCsProjectEngine.IsCsSourceFile(projectItem.ProjectItem)) {
                                    if (!files.Contains(projectItem.ProjectItem)) {
                                        files.Add(projectItem.ProjectItem);
                                    }
                                } else {
                                    if (projectItem.ProjectItem.ProjectItems != null &&
                                        projectItem.ProjectItem.ProjectItems.Count > 0) {
                                        this.WalkProjectItemTree(projectItem.ProjectItem, ref files, useUI);
                                    }
                                }

                                // Runs after the item has been added. If any selected item's
                                // project is excluded from the active configuration, the whole
                                // command stops with a warning naming the ActiveConfig value, even
                                // if other items were valid.
                                if (this.ProjectExcludedFromBuild(projectItem.ProjectItem.ContainingProject)) {
                                    Utility.WarningMessage(string.Format(
                                        Resources.CheckableFilesAreInProjectExcludedFromBuild,
                                        ((_Solution)PVSStudio.DTE.Solution).Properties.Item("ActiveConfig").Value));
                                    return;
                                }
                            }
                        }

                        // Whole projects are collected after the loose items, with the progress
                        // dialog in incremental form.
                        if (selectedProjects.Count > 0) {
                            this.GetFilesFromProjects(selectedProjects, useUI, files, true);
                        }

                        if (files.Count == 0) {
                            Utility.WarningMessage(Resources.CheckableFilesNotFoundVisualCpp);
                            return;
                        }

                        // Sets the shared flag; the warning is informational only, and analysis
                        // still proceeds.
                        isClIncludeCpp = files.Where(file => PVSStudio.Package.CppProjectEngineInstance.IsCLIncludeCppItemType(file)).Any();
                        if (isClIncludeCpp) {
                            Utility.InformationMessage(Resources.WrongCppSourceItemType);
                        }

                        PreprocessorEnum preprocessor = this.GetCurrentPreprocessor();
                        List<IProcessableItem> prcItems = this.CreateSpecificProjectItems(files, preprocessor);
                        ProcessingEngine.Instance.ProcessFiles(prcItems, useUI, false, false, false, false, analyzeModifiedFiles);
                    }
                }
            } catch (COMException comE) {
                if (!this.VisualStudioWantShutdown()) {
                    TraceGuard.TraceMessage("COM exception was encountered.", TraceEventType.Verbose);
                    TraceGuard.TraceMessage(comE.ToString(), TraceEventType.Verbose);
                    if (useUI) {
                        ProcessingEngine.Instance.FinishProjectProgressDialog();
                    }

                    Utility.ErrorMessage(Resources.ComInteropException, EnvironmentUtils.GetAppName());
                }
            } catch (InvalidProjectFileException invalidProjExc) {
                // Project-file load errors are written to the error list as messages instead of
                // going through the internal-error report.
                if (!this.VisualStudioWantShutdown()) {
                    if (useUI) {
                        ProcessingEngine.Instance.FinishProjectProgressDialog();
                    }

                    Utility.LogMessageFromExtension(string.Empty, invalidProjExc.Message, string.Empty);
                }
            } catch (Exception e) {
                if (!this.VisualStudioWantShutdown()) {
                    if (useUI) {
                        ProcessingEngine.Instance.FinishProjectProgressDialog();
                    }

                    Utility.ProcessInternalError(e, ProcessingEngine.PluginInstance.GetProjectGroupFilename());
                }
            }
            #pragma warning restore CA1031
        }
        
        /// <summary>
        /// Parameterless wrapper so the method fits a ThreadStart delegate.
        /// </summary>
        private void ProcessSelectedItemsInternal() {
            this.ProcessSelectedItemsInternal(false);
        }

        /// <summary>
        /// Parameterless wrapper for the modified-files variant.
        /// </summary>
        private void ProcessSelectedItemInternalModifiedFiles() {
            this.ProcessSelectedItemsInternal(true);
        }

        /// <summary>
        /// Decides whether analysis may start while the package may still be loading in the
        /// background. A deferred solution load always passes. Command-line runs block by polling
        /// until loading finishes and then pass. Interactive runs fail with a message while loading
        /// is in progress.
        /// </summary>
        public bool BackGroundLoadingCheck() {
            if (PVSStudio.SolutionLoadDeferred) {
                return true;
            }
            
            using (new TraceGuard(MethodBase.GetCurrentMethod().Name,
                "BackgroundLoadingState is: " + PVSStudio.Package.BackgroundLoadingState.ToString() +
                "; PackageInitializationComplete is:" + PVSStudio.Package.PackageInitializationComplete.ToString(),
                TraceEventType.Information)) {
                // In command-line mode there is no user to retry, so the thread waits instead of
                // refusing.
                if (ProcessingEngine.Instance.RunFromCommandLine) {
                    bool useTimer = false;

                    if (PVSStudio.Package.PackageInitializationComplete) {
                        // If initialization is done but loading has not completed, the state is
                        // forced to LoadingInProgress, and the polling loop below waits until
                        // another component moves it on.
                        if (PVSStudio.Package.BackgroundLoadingState != PVSStudio.PackageBackgroundLoadingState.LoadingCompleted) {
                            PVSStudio.Package.BackgroundLoadingState = PVSStudio.PackageBackgroundLoadingState.LoadingInProgress;
                        } else {
                            return true;
                        }
                    } else {
                        // When the package is not yet initialized, an extra 30-second pause is
                        // added once initialization finishes, before the loading state is polled.
                        useTimer = true;
                    }
                    while (!PVSStudio.Package.PackageInitializationComplete) {
                        Thread.Sleep(1000);
                    }
                    if (useTimer) {
                        Thread.Sleep(30000);
                    }
                    while (PVSStudio.Package.BackgroundLoadingState == PVSStudio.PackageBackgroundLoadingState.LoadingInProgress) {
                        Thread.Sleep(1000);
                    }
                    return true;
                }

                if (PVSStudio.Package.BackgroundLoadingState == PVSStudio.PackageBackgroundLoadingState.LoadingInProgress) {
                    Utility.InformationMessage(Resources.BackgroundLoadingInProgress);
                    return false;
                }

                return true;
            }
        }
        
        /// <summary>
        /// Worker for "analyze current project". It has no running-analysis check of its own. The
        /// project comes from the active document or, failing that, the first selected project, and
        /// all of its source files are processed as separate items.
        /// </summary>
        private void ProcessCurrentProjectInternal() {
            PVSStudio.InteractiveMode = SystemInformation.UserInteractive;
            bool useUI = PVSStudio.InteractiveMode;
            
            try {
                using (new TraceGuard(MethodBase.GetCurrentMethod().Name, System.Diagnostics.TraceEventType.Information)) {
                    ProcessingEngine.Instance.CurrentLogIsIncremental = false;

                    if (DynamicErrorListControl.Instance != null) {
                        DynamicErrorListControl.Instance.ClearErrorList();
                    }

                    using (new ProcessingStarted(false)) {
                        if (!this.BackGroundLoadingCheck()) {
                            return;
                        }

                        this.ShowPvsStudioOutputWindow();

                        if (ProcessingEngine.Instance.NeedUpdate(false)) {
                            return;
                        }

                        if (Utility.IsLicenseInvalid()) {
                            return;
                        }

                        if (this.IntelCPPProjectsPresentInSolution()) {
                            Utility.InformationMessage(Resources.IntelProjectsPresent);
                            return;
                        }

                        Project cprj = LightweightLoad.GetProjectForDocument(PVSStudio.IDEActiveDocument);
                        
                        // Right-click context => no active document.
                        if (cprj == null) {
                            cprj = LightweightLoad.GetFirstSelectedProject();
                            if (cprj == null) {
                                return;
                            }
                        }

                        // Save unsaved documents to prevent any data losses
                        this.SaveAllFiles();

                        // The kind check runs after saving, so documents are saved even when the
                        // project type is then rejected.
                        if (!Application.IsProjectKindSupported(cprj.Kind)) {
                            Utility.InformationMessage(Resources.ProjectTypeNotSupported);
                            return;
                        }

                        List<ProjectItem> files = new List<ProjectItem>();

                        // Builds the progress dialog in its non-incremental form and walks the
                        // project with the file type matching its engine.
                        this.GetFilesFromProject(cprj, useUI, files);

                        if (files.Count == 0) {
                            Utility.WarningMessage(Resources.CheckableFilesNotFoundVisualCpp);
                            return;
                        }

                        isClIncludeCpp = files.Where(file => PVSStudio.Package.CppProjectEngineInstance.IsCLIncludeCppItemType(file)).Any();
                        if (isClIncludeCpp) {
                            Utility.InformationMessage(Resources.WrongCppSourceItemType);
                        }

                        PreprocessorEnum preprocessor = this.GetCurrentPreprocessor();
                        List<IProcessableItem> prcItems = this.CreateSpecificProjectItems(files, preprocessor);
                        ProcessingEngine.Instance.ProcessFiles(prcItems, useUI, false, false, false, false, false);
                    }
                }
            } catch (COMException comE) {
                if (!this.VisualStudioWantShutdown()) {
                    TraceGuard.TraceMessage("COM exception was encountered.", TraceEventType.Verbose);
                    TraceGuard.TraceMessage(comE.ToString(), TraceEventType.Verbose);
                    Utility.ErrorMessage(Resources.ComInteropException, EnvironmentUtils.GetAppName());
                }
            } catch (Exception e) {
                // The progress dialog is closed before the shutdown check, unlike the COM branch
                // above, which does not close it.
                if (useUI) {
                    ProcessingEngine.Instance.FinishProjectProgressDialog();
                }

                if (!this.VisualStudioWantShutdown()) {
                    Utility.ProcessInternalError(e, ProcessingEngine.PluginInstance.GetProjectGroupFilename());
                }
            }
        }

        /// <summary>
        /// The FIPS check runs first here, before the folder-view and log checks that the other
        /// entry points run first.
        /// </summary>
        public void ProcessCurrentFile() {
            if (EnvironmentUtils.HasFIPSException) {
                DynamicErrorListControl.Instance.ClearErrorList();
                Utility.LogMessageFromExtension("", string.Format(Resources.EnabledFIPSSecurityPolicy, ""), "", "", 0, true);
                return;
            }

            if (PVSStudio.Package.CheckFolderViewMode()) {
                return;
            }

            if (!ProcessingEngine.Instance.LogModificationCheck(ProcessingEngine.LogModificationCheckType.OnFileProcessing)) {
                return;
            }

            if (Utility.IsUnrealEngineSolution()) {
                Utility.ShowPVSStudioPluginNotSuppportAnalysisUEProjectsMessage();
                return;
            }

            Utility.RunCommandInThread(new ThreadStart(this.ProcessCurrentFileInternal), ApartmentState.STA);
        }

        public void ProcessOpenFiles() {
            if (PVSStudio.Package.CheckFolderViewMode()) {
                return;
            }

            if (!ProcessingEngine.Instance.LogModificationCheck(ProcessingEngine.LogModificationCheckType.OnFileProcessing)) {
                return;
            }

            if (Utility.IsUnrealEngineSolution()) {
                Utility.ShowPVSStudioPluginNotSuppportAnalysisUEProjectsMessage();
                return;
            }

            if (EnvironmentUtils.HasFIPSException) {
                DynamicErrorListControl.Instance.ClearErrorList();
                Utility.LogMessageFromExtension("", string.Format(Resources.EnabledFIPSSecurityPolicy, ""), "", "", 0, true);
                return;
            }

            Utility.RunCommandInThread(new ThreadStart(this.ProcessOpenFilesInternal), ApartmentState.STA);
        }

        /// <summary>
        /// Worker for "analyze open files". Only documents shown in a visible window and passing
        /// StandAloneProjectItemCanBeVerified are collected. Interactive mode is read only after
        /// the early checks pass.
        /// </summary>
        private void ProcessOpenFilesInternal() {
            #pragma warning disable CA1031
            try {
                using (new TraceGuard(MethodBase.GetCurrentMethod().Name, System.Diagnostics.TraceEventType.Information)) {
                    using (new ProcessingStarted(false)) {
                        if (!this.BackGroundLoadingCheck()) {
                            return;
                        }

                        this.ShowPvsStudioOutputWindow();

                        if (ProcessingEngine.Instance.NeedUpdate(false)) {
                            return;
                        }

                        if (Utility.IsLicenseInvalid()) {
                            return;
                        }

                        if (this.IntelCPPProjectsPresentInSolution()) {
                            Utility.InformationMessage(Resources.IntelProjectsPresent);
                            return;
                        }

                        ProcessingEngine.Instance.CurrentLogIsIncremental = false;
                        PVSStudio.InteractiveMode = SystemInformation.UserInteractive;
                        bool useUI = PVSStudio.InteractiveMode;
                        bool hasClIncludeCpp = false;
                        List<ProjectItem> files = new List<ProjectItem>();

                        if (PVSStudio.DTE.Documents != null) {
                            this.PatternsForActiveConfigurationsCache.Clear();
                            // Documents without an active window, or with a hidden one, are
                            // skipped, so only files actually shown in the editor are analyzed.
                            foreach (Document document in PVSStudio.DTE.Documents) {
                                if (document.ActiveWindow == null || !document.ActiveWindow.Visible) {
                                    continue;
                                }

                                ProjectItem projectItem = LightweightLoad.GetProjectItemForDocument(document);
                                if (projectItem == null) {
                                    continue;
                                }

                                // The CLInclude flag is recorded before the verification filter
                                // below, which rejects such items, so the warning can appear even
                                // though the item is not added.
                                if (PVSStudio.Package.CppProjectEngineInstance.IsCLIncludeCppItemType(projectItem)) {
                                    hasClIncludeCpp = true;
                                }

                                if (this.StandAloneProjectItemCanBeVerified(projectItem)) {
                                    files.Add(projectItem);
                                }
                            }
                        }

                        // When a CLInclude item was seen, its warning replaces the no-open-files
                        // message, and the run continues.
                        if (hasClIncludeCpp) {
                            Utility.InformationMessage(Resources.WrongCppSourceItemType);
                        } else if (files.Count == 0) {
                            Utility.InformationMessage(Resources.NoFilesOpenInIDE);
                            return;
                        }

                        if (DynamicErrorListControl.Instance != null) {
                            DynamicErrorListControl.Instance.ClearErrorList();
                        }

                        PreprocessorEnum preprocessor = this.GetCurrentPreprocessor();
                        // Save unsaved documents to prevent any data losses
                        this.SaveAllFiles();
                        List<IProcessableItem> prcItems = this.CreateSpecificProjectItems(files, preprocessor);
                        ProcessingEngine.Instance.ProcessFiles(prcItems, useUI, false, false, false, false, false);
                    }
                }
            } catch (COMException comE) {
                TraceGuard.TraceMessage("COM exception was encountered.", TraceEventType.Verbose);
                TraceGuard.TraceMessage(comE.ToString(), TraceEventType.Verbose);
                Utility.ErrorMessage(Resources.ComInteropException, EnvironmentUtils.GetAppName());
            } catch (Exception e) {
                Utility.ProcessInternalError(e);
            }
            #pragma warning restore CA1031
        }

        /// <summary>
        /// Wraps each ProjectItem in the processable type for its language. An item counts as C++
        /// or C# if either the file itself or its containing project matches. addAsProjects selects
        /// project-level wrappers: the C++ wrapper takes the item, while the C# wrapper takes the
        /// containing project.
        /// </summary>
        private List<IProcessableItem> CreateSpecificProjectItems(IEnumerable<ProjectItem> items, PreprocessorEnum preprocessor, bool addAsProjects = false) {
            List<IProcessableItem> processableItems = new List<IProcessableItem>();

            foreach (ProjectItem item in items) {
                if (PVSStudio.Package.CppProjectEngineInstance.IsCPPSource(item) ||
                    PVSStudio.Package.CppProjectEngineInstance.IsCppProject(item.ContainingProject)) {
                    processableItems.Add(addAsProjects
                        ? (IProcessableItem)new VsPkgCppProject(item)
                        : new VSPkgCppProjectItem(item));
                } else if (VCsProjectEngine.IsCsSourceFile(item) || VCsProjectEngine.IsCsProject(item.ContainingProject)) {
                    processableItems.Add(addAsProjects
                        ? (IProcessableItem)new VsPkgCsProject(item.ContainingProject)
                        : new VsPkgCsProjectItem(item));
                } else {
                    // Items matching neither language are only traced as warnings and left out of
                    // the result.
                    TraceGuard.TraceMessage("Unexpected 'ProjectItem': " + item.Name, TraceEventType.Warning);
                }
            }

            return processableItems;
        }

        /// <summary>
        /// Filter for files outside a full project walk. It rejects loose-file and unsupported
        /// project kinds, non-C# items whose compiler check fails, C++ headers and CLInclude C++
        /// items. It accepts only C++ or C# sources.
        /// </summary>
        private bool StandAloneProjectItemCanBeVerified(ProjectItem item) {
            string projectKind = item.ContainingProject.Kind;
            if (projectKind.Equals(MiscFilesProjectKind) ||
                projectKind.Equals(SolutionItemsProjectKind) ||
                !Application.IsProjectKindSupported(projectKind)) {
                return false;
            }

            if (!VCsProjectEngine.IsCsSourceFile(item) && !PVSStudio.Package.CppProjectEngineInstance.IsCompilerRight(item)) {
                return false;
            }

            if (PVSStudio.Package.CppProjectEngineInstance.IsCPPHeader(item)) {
                return false;
            }

            if (PVSStudio.Package.CppProjectEngineInstance.IsCLIncludeCppItemType(item)) {
                return false;
            }

            return PVSStudio.Package.CppProjectEngineInstance.IsCPPSource(item) || VCsProjectEngine.IsCsSourceFile(item);
        }

        /// <summary>
        /// Worker for "analyze current file". It applies the same kind, compiler, header, item-type
        /// and build-exclusion checks as StandAloneProjectItemCanBeVerified, but shows a specific
        /// message for each case, then processes the single file. An error raised once the file is
        /// known is reported with its project, platform and configuration details.
        /// </summary>
        private void ProcessCurrentFileInternal() {
            ProcessingEngine.Instance.CurrentLogIsIncremental = false;
            PVSStudio.InteractiveMode = SystemInformation.UserInteractive;
            bool useUI = PVSStudio.InteractiveMode;
            ProjectItem currentFile = null;

            #pragma warning disable CA1031
            try {
                using (new TraceGuard(MethodBase.GetCurrentMethod().Name, System.Diagnostics.TraceEventType.Information)) {
                    // Here the background-loading check and the file lookup run before the
                    // ProcessingStarted guard, unlike the other workers.
                    if (!this.BackGroundLoadingCheck()) {
                        return;
                    }

                    currentFile = this.GetCurrentFile();
                    if (currentFile == null) {
                        Utility.WarningMessage(Resources.CurrentFileInNotVisualCPP);
                        return;
                    }

                    if (DynamicErrorListControl.Instance != null) {
                        DynamicErrorListControl.Instance.ClearErrorList();
                    }

                    using (new ProcessingStarted(false)) {
                        this.ShowPvsStudioOutputWindow();

                        if (ProcessingEngine.Instance.NeedUpdate(false)) {
                            return;
                        }

                        if (Utility.IsLicenseInvalid()) {
                            return;
                        }

                        if (this.IntelCPPProjectsPresentInSolution()) {
                            Utility.InformationMessage(Resources.IntelProjectsPresent);
                            return;
                        }

                        this.PatternsForActiveConfigurationsCache.Clear();
                        // The cache is cleared before the platform check so configuration data is
                        // fresh for this single-file run.
                        DialogResult canCheck = this.CanCheckCppProject(currentFile.ContainingProject);
                        if (canCheck == DialogResult.Cancel) {
                            return;
                        }

                        string projectKind = currentFile.ContainingProject.Kind;
                        if (projectKind.Equals(MiscFilesProjectKind) || projectKind.Equals(SolutionItemsProjectKind)) {
                            Utility.InformationMessage(Resources.CurrentFileIsNotInSolution);
                            return;
                        }

                        if (!Application.IsProjectKindSupported(projectKind)) {
                            Utility.InformationMessage(Resources.CurrentFileInNotVisualCPP);
                            return;
                        }

                        if (!VCsProjectEngine.IsCsSourceFile(currentFile) &&
                            !PVSStudio.Package.CppProjectEngineInstance.IsCompilerRight(currentFile)) {
                            Utility.InformationMessage(Resources.CurrentFileInNotVisualCPP);
                            return;
                        }

                        // The order matters: headers, CLInclude items and build exclusion are
                        // reported before any source check, so a header is never analyzed even
                        // though it belongs to a C++ project.
                        if (PVSStudio.Package.CppProjectEngineInstance.IsCPPHeader(currentFile)) {
                            Utility.WarningMessage(Resources.CannotProcessHeaderFile);
                        } else if (PVSStudio.Package.CppProjectEngineInstance.IsCLIncludeCppItemType(currentFile)) {
                            Utility.WarningMessage(Resources.WrongItemType);
                        } else if (this.ProjectExcludedFromBuild(currentFile.ContainingProject)) {
                            Utility.WarningMessage(string.Format(
                                Resources.CheckableFilesAreInProjectExcludedFromBuild,
                                ((_Solution)PVSStudio.DTE.Solution).Properties.Item("ActiveConfig").Value));
                        } else if (PVSStudio.Package.CppProjectEngineInstance.IsCPPSource(currentFile) ||
                                   VCsProjectEngine.IsCsSourceFile(currentFile)) {
                            // CanCheckCppProject returns only Yes or Cancel, and Cancel has
                            // already returned above.
                            if (canCheck == DialogResult.Yes) {
                                PreprocessorEnum preprocessor = this.GetCurrentPreprocessor();
                                // Save unsaved documents to prevent any data losses
                                this.SaveAllFiles();
                                List<IProcessableItem> prcItems = this.CreateSpecificProjectItems(new List<ProjectItem> { currentFile }, preprocessor);
                                ProcessingEngine.Instance.ProcessFiles(prcItems, useUI, false, false, false, false, false);
                            }
                        } else {
                            Utility.WarningMessage(Resources.CheckableFilesNotFoundVisualCpp);
                        }
                    }
                }
            } catch (InvalidProjectFileException invalidProjExc) {
                Utility.LogMessageFromExtension(string.Empty, invalidProjExc.Message, string.Empty);
            } catch (COMException comE) {
                TraceGuard.TraceMessage("COM exception was encountered.", TraceEventType.Verbose);
                TraceGuard.TraceMessage(comE.ToString(), TraceEventType.Verbose);
                Utility.ErrorMessage(Resources.ComInteropException, EnvironmentUtils.GetAppName());
            } catch (Exception e) {
                // With a known file, the error report includes its project, file, platform and
                // configuration; otherwise a generic internal error is reported.
                if (currentFile != null) {
                    this.ProcessProjectItemError(e, currentFile);
                } else {
                    Utility.ProcessInternalError(e);
                }
            }
            #pragma warning restore CA1031
        }

        /// <summary>
        /// Prefers the item behind the active editor document and falls back to the first selected
        /// item, as happens when invoked from a context menu.
        /// </summary>
        public ProjectItem GetCurrentFile() {
            ProjectItem projectItem = LightweightLoad.GetProjectItemForDocument(PVSStudio.IDEActiveDocument);
            if (projectItem == null) {
                projectItem = LightweightLoad.GetFirstSelectedProjectItem();
            }

            return projectItem;
        }

        /// <summary>
        /// Converts a boxed VSHPROPID child or sibling value into an item id. Signed values wrap
        /// under default unchecked conversion: a boxed int -2 becomes 0xFFFFFFFE, which is
        /// VSITEMID_ROOT. Null and unrecognized types map to VSITEMID_NIL, which ends the sibling
        /// loop in EnumHierarchyItemsFlatInternal.
        /// </summary>
        public uint GetItemId(object pvar) {
            if (pvar == null) {
                return unchecked((uint)VSConstants.VSITEMID_NIL);
            }

            if (pvar is int) {
                return (uint) (int) pvar;
            }

            if (pvar is uint) {
                return (uint) pvar;
            }

            if (pvar is short) {
                return (uint) (short) pvar;
            }

            if (pvar is ushort) {
                return (ushort) pvar;
            }

            if (pvar is long) {
                return (uint) (long) pvar;
            }

            return unchecked((uint)VSConstants.VSITEMID_NIL);
        }
        
        /// <summary>
        /// Asks the solution for loaded projects of the Intel legacy project type and returns true
        /// at the first non-null hierarchy. A missing solution service or a failed enumeration
        /// counts as none present.
        /// </summary>
        public bool IntelCPPProjectsPresentInSolution() {
            Microsoft.VisualStudio.Shell.Interop.IVsSolution pCurrentIVsSolution = PVSStudio._IVsSolution;
            if (pCurrentIVsSolution != null) {
                Microsoft.VisualStudio.Shell.Interop.IEnumHierarchies hierachies;
                Guid intelLegacyProjectTypeGuid = new Guid("EAF909A5-FA59-4C3D-9431-0FCC20D5BCF9");
                int rc = pCurrentIVsSolution.GetProjectEnum(
                    (uint)(__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION | __VSENUMPROJFLAGS.EPF_MATCHTYPE),
                    ref intelLegacyProjectTypeGuid, out hierachies);
                if (rc == (int)VSConstants.S_OK && hierachies != null) {
                    uint fetched;
                    Microsoft.VisualStudio.Shell.Interop.IVsHierarchy[] hierarchy = new Microsoft.VisualStudio.Shell.Interop.IVsHierarchy[1];
                    while (hierachies.Next(1, hierarchy, out fetched) == (int)VSConstants.S_OK && fetched == 1) {
                        if (hierarchy[0] != null) {
                            return true;
                        }
                    }
                }

                return false;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Starts a walk with its own skip flag, so an early stop left over from one project cannot
        /// carry into the next call.
        /// </summary>
        public void EnumHierarchyItemsFlat(uint itemid, IVsHierarchy hierarchy, int recursionLevel, bool visibleNodesOnly, List<ProjectItem> files, bool showProgressDialog, HierarchyFileType itemTypeToSearchFor) {
            bool skipToProjectLevel = false;

            this.EnumHierarchyItemsFlatInternal(itemid, hierarchy, recursionLevel, visibleNodesOnly, files, showProgressDialog, itemTypeToSearchFor, ref skipToProjectLevel);
        }

        /// <summary>
        /// Depth-first walk of one hierarchy node and its children. A ProjectItem matching
        /// itemTypeToSearchFor is added to files once. A Project node is counted on the progress
        /// dialog and skipped entirely if it cannot be checked or is excluded from the build.
        /// skipToProjectLevel carries an early stop up to the nearest project node.
        /// </summary>
        private void EnumHierarchyItemsFlatInternal(uint itemid, IVsHierarchy hierarchy, int recursionLevel, bool visibleNodesOnly, List<ProjectItem> files, bool showProgressDialog, HierarchyFileType itemTypeToSearchFor, ref bool skipToProjectLevel) {
            using (new TraceGuard(MethodBase.GetCurrentMethod().Name, System.Diagnostics.TraceEventType.Information)) {
                if (hierarchy == null) {
                    return;
                }

                #pragma warning disable CA1031
                int rc;
                object pvar;
                // ExtObject is the automation object for the node: a ProjectItem for files and
                // folders, a Project for project roots.
                rc = hierarchy.GetProperty(itemid, (int) __VSHPROPID.VSHPROPID_ExtObject, out pvar);
                bool isFileOfCorrectType = false;
                bool isProject = false;

                ProjectItem projectItem = pvar as ProjectItem;
                if (projectItem != null) {
                    switch (itemTypeToSearchFor) {
                        case HierarchyFileType.CppSource:
                            try {
                                if (PVSStudio.Package.CppProjectEngineInstance.IsCPPSource(projectItem)) {
                                    isFileOfCorrectType = true;
                                    if (!files.Contains(projectItem)) {
                                        files.Add(projectItem);
                                    }
                                }
                            } catch (COMException e) {
                                TraceGuard.TraceMessage("COM exception was encountered on cheking item type.", TraceEventType.Verbose);
                                TraceGuard.TraceMessage(e.ToString(), TraceEventType.Verbose);
                                Utility.LogMessageFromExtensionInBackground(string.Empty, string.Format(Resources.COMExceptionMessage, projectItem.Name, e.Message), string.Empty);
                                // A COM failure on one item is logged, and the rest of the
                                // enclosing project is abandoned through the skip flag.
                                skipToProjectLevel = true;
                            }

                            break;
                        case HierarchyFileType.CppProject:
                            try {
                                if (PVSStudio.Package.CppProjectEngineInstance.IsCPPSource(projectItem)) {
                                    isFileOfCorrectType = true;
                                    if (!files.Contains(projectItem)) {
                                        files.Add(projectItem);
                                    }
                                    // The first C++ source is enough to stand for the project.
                                    // Setting the flag and returning stops the walk up to the
                                    // project node, so the project contributes exactly one item.
                                    skipToProjectLevel = true;
                                    return;
                                }
                            } catch (COMException e) {
                                TraceGuard.TraceMessage("COM exception was encountered on cheking item type.", TraceEventType.Verbose);
                                TraceGuard.TraceMessage(e.ToString(), TraceEventType.Verbose);
                                Utility.LogMessageFromExtensionInBackground(string.Empty, string.Format(Resources.COMExceptionMessage, projectItem.Name, e.Message), string.Empty);
                                skipToProjectLevel = true;
                            }

                            break;
                        case HierarchyFileType.CppHeader:
                            // Items under the CLInclude C++ item type are gathered together with
                            // real headers.
                            if (PVSStudio.Package.CppProjectEngineInstance.IsCPPHeader(projectItem) ||
                                PVSStudio.Package.CppProjectEngineInstance.IsCLIncludeCppItemType(projectItem)) {
                                isFileOfCorrectType = true;
                                if (!files.Contains(projectItem)) {
                                    files.Add(projectItem);
                                }
                            }

                            break;
                        case HierarchyFileType.CsSource:
                            if (VCsProjectEngine.IsCsSourceFile(projectItem)) {
                                isFileOfCorrectType = true;
                                if (!files.Contains(projectItem)) {
                                    files.Add(projectItem);
                                }
                            }

                            break;
                        case HierarchyFileType.CsProject:
                            // Like CppProject: the first C# source of a C# project stands for the
                            // project, and the walk skips back to the project level.
                            if (VCsProjectEngine.IsCsSourceFile(projectItem) &&
                                VCsProjectEngine.IsCsProject(projectItem.ContainingProject)) {
                                isFileOfCorrectType = true;
                                if (!files.Contains(projectItem)) {
                                    files.Add(projectItem);
                                }
                                skipToProjectLevel = true;
                                return;
                            }
                            break;
                        case HierarchyFileType.SolutionItems:
                            // Only items of this one kind GUID count as solution items.
                            if (projectItem.Kind == "{66A26722-8FB5-11D2-AA7E-00C04F688DDE}") {
                                isFileOfCorrectType = true;
                                if (!files.Contains(projectItem)) {
                                    files.Add(projectItem);
                                }
                            }
                            break;

                        case HierarchyFileType.NonBuildableItems:
                            if (PVSStudio.Package.CppProjectEngineInstance.IsCppNonBuildabaleFile(projectItem)) {
                                isFileOfCorrectType = true;
                                if (!files.Contains(projectItem)) {
                                    files.Add(projectItem);
                                }
                            }
                            break;

                        default:
                            // AllSourceFiles and CppProject-style values not listed here cannot be
                            // walked directly and throw. Callers resolve AllSourceFiles to a
                            // concrete type first.
                            throw new PVSStudioException("Incorrect hierarchy item type.");
                    }
                }

                // A node that was not added is checked as a project root; a file of another type
                // falls through to the child walk.
                if (!isFileOfCorrectType) {
                    Project project = pvar as Project;
                    if (project != null) {
                        if (showProgressDialog) {
                            ProcessingEngine.Instance.PerformProjectProgressDialogStep(1, project.FullName);
                        }

                        // The build-exclusion test is skipped for the solution-items walk, whose
                        // pseudo-project is never part of a build configuration.
                        if (PVSStudio.AppInstance.CanCheckCppProject(project) != DialogResult.Yes || (itemTypeToSearchFor != HierarchyFileType.SolutionItems && PVSStudio.AppInstance.ProjectExcludedFromBuild(project))) {
                            return;
                        }

                        // Marks this frame as the project level where a pending skip is consumed.
                        isProject = true;
                    }
                }

                recursionLevel++;
                rc = hierarchy.GetProperty(itemid, 
                        visibleNodesOnly ? 
                         (int) __VSHPROPID.VSHPROPID_FirstVisibleChild : (int) __VSHPROPID.VSHPROPID_FirstChild, 
                        out pvar);
                // ThrowOnFailure throws for failure HRESULTs. A success code other than S_OK, such
                // as a node without children, skips the child loop quietly.
                ErrorHandler.ThrowOnFailure(rc);
                if (rc == (int) VSConstants.S_OK) {
                    try {
                        uint child = this.GetItemId(pvar);
                        while (child != VSConstants.VSITEMID_NIL) {
                            this.EnumHierarchyItemsFlatInternal(child, hierarchy, recursionLevel, visibleNodesOnly, files, showProgressDialog, itemTypeToSearchFor, ref skipToProjectLevel);

                            // When a child requested a skip, a project frame resets the flag and
                            // stops walking its own children. A folder frame leaves the flag set
                            // and returns, so the request climbs up to the project.
                            if (skipToProjectLevel) {
                                if (isProject) {
                                    skipToProjectLevel = false;
                                }

                                return;
                            }

                            rc = hierarchy.GetProperty(child, 
                                visibleNodesOnly ?
                                    (int) __VSHPROPID.VSHPROPID_NextVisibleSibling : 
                                    (int) __VSHPROPID.VSHPROPID_NextSibling, 
                                out pvar);

                            // VSITEMID_NIL from the last sibling ends the loop. A failing HRESULT
                            // is thrown, and another success code breaks the loop.
                            if (rc == (int) VSConstants.S_OK) {
                                child = this.GetItemId(pvar);
                            } else {
                                ErrorHandler.ThrowOnFailure(rc);
                                break;
                            }
                        }
                    } catch (InvalidProjectFileException invex) {
                        // Project-file load errors met while walking children are logged to the
                        // error list, and the walk of this node ends.
                        Utility.LogMessageFromExtension(string.Empty, invex.Message, string.Empty);
                    }
                }
            }
            #pragma warning restore CA1031
        }

        /// <summary>
        /// Wraps a single project for GetFilesFromProjects.
        /// </summary>
        public void GetFilesFromProject(Project project, bool showProgressDialog, List<ProjectItem> files, bool isIncremental = false) {
            this.GetFilesFromProjects(new List<Project> {project}, showProgressDialog, files, isIncremental);
        }

        /// <summary>
        /// Collects source files from several projects into files. Supported kinds get a hierarchy
        /// walk with the type chosen by their language engine, and other non-unloaded projects go
        /// through WalkSolutionFolders. When requested, one progress dialog covers the whole list.
        /// </summary>
        public void GetFilesFromProjects(IList<Project> projects, bool showProgressDialog, List<ProjectItem> files, bool isIncremental = false) {
            if (showProgressDialog) {
                ProcessingEngine.Instance.CreateThreadAndProjectProgressDialog(isIncremental);
                ProcessingEngine.Instance.SetProjectProgressDialogCount(projects.Count);
            }
            
            HierarchyFileType searchForFileType = HierarchyFileType.CppSource;
            foreach (Project project in projects) {
                if (Application.IsProjectKindSupported(project.Kind)) {
                    if (PVSStudio.Package.CppProjectEngineInstance.IsCppProject(project)) {
                        searchForFileType = HierarchyFileType.CppSource;
                    } else if (VCsProjectEngine.IsCsProject(project)) {
                        searchForFileType = HierarchyFileType.CsSource;
                    }

                    IVsHierarchy hierarchy = ToHierarchy(project);
                    // Cleared for each project so configuration patterns are re-read during its
                    // walk.
                    this.PatternsForActiveConfigurationsCache.Clear();
                    this.EnumHierarchyItemsFlat(VSConstants.VSITEMID_ROOT,
                        hierarchy,
                        0,
                        false,
                        files,
                        showProgressDialog,
                        searchForFileType);
                    TraceGuard.TraceMessage("#D118DD8#-1 EnumHierarchyItemsFlat: Total files " + files.Count.ToString(),
                        TraceEventType.Information);
                } else if (project.ProjectItems != null) {
                    // Unloaded projects are skipped, but the file count is still traced.
                    if (!Application.ProjectUnloaded(project)) {
                        this.WalkSolutionFolders(project, ref files);
                    }
                    TraceGuard.TraceMessage("#D118DD8#-2 WalkSolutionFolders: Total files " + files.Count.ToString(),
                        TraceEventType.Information);
                }
            }
            
            if (showProgressDialog) {
                ProcessingEngine.Instance.FinishProjectProgressDialog();
            }
        }

        /// <summary>
        /// Collects source files for the whole solution, one project type at a time. Returns false
        /// only when an item-level error was reported or the user closed the progress dialog. A
        /// solution without the IVsSolution service, or with no matching projects, returns true
        /// with files unchanged.
        /// </summary>
        public bool GetFilesForAnalysisForSolution(List<ProjectItem> files, bool ShowProgressDialog, HierarchyFileType itemType = HierarchyFileType.AllSourceFiles) {
            IVsSolution pCurrentIVsSolution = PVSStudio._IVsSolution;
            if (pCurrentIVsSolution != null) {
                List<Tuple<Guid, HierarchyFileType>> projTypeTuples = new List<Tuple<Guid, HierarchyFileType>>();

                // Each pair links a project type GUID with the walk type used for its projects:
                // C++ projects yield one source each, both C# kinds yield one source each, and the
                // last GUID is walked for solution items.
                projTypeTuples.Add(new Tuple<Guid, HierarchyFileType>(new Guid("{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}"), HierarchyFileType.CppProject));
                projTypeTuples.Add(new Tuple<Guid, HierarchyFileType>(new Guid("{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}"), HierarchyFileType.CsProject));
                projTypeTuples.Add(new Tuple<Guid, HierarchyFileType>(new Guid("{9A19103F-16F7-4668-BE54-9A1E7A4F7556}"), HierarchyFileType.CsProject));
                projTypeTuples.Add(new Tuple<Guid, HierarchyFileType>(new Guid("{2150E333-8FDC-42A3-9474-1A3956D46DE8}"), HierarchyFileType.SolutionItems));

                IEnumHierarchies hierachies;
                Guid filterProjectTypeGuid = new Guid();
                
                foreach (Tuple<Guid, HierarchyFileType> projTuple in projTypeTuples) {
                    Guid projectTypeGuid = projTuple.Item1;
                    HierarchyFileType projFileType = projTuple.Item2;
                    // A specific itemType keeps only its own pairs; for example CsProject walks
                    // both C# GUIDs and skips the rest.
                    if (itemType != HierarchyFileType.AllSourceFiles && itemType != projFileType) {
                        continue;
                    }

                    // Solution items are gathered only on explicit request, never as part of an
                    // AllSourceFiles run.
                    if ((projFileType == HierarchyFileType.NonBuildableItems ||
                             projFileType == HierarchyFileType.SolutionItems) &&
                        itemType == HierarchyFileType.AllSourceFiles) {
                        continue;
                    }

                    filterProjectTypeGuid = projectTypeGuid;
                    int rc = pCurrentIVsSolution.GetProjectEnum((uint) (__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION | __VSENUMPROJFLAGS.EPF_MATCHTYPE),
                        ref filterProjectTypeGuid, out hierachies);
                    ErrorHandler.ThrowOnFailure(rc);

                    if (rc == (int) VSConstants.S_OK && hierachies != null) {
                        uint fetched;
                        IVsHierarchy[] hierarchy = new IVsHierarchy[1];
                        // Cleared once per project type, so patterns cached for one language are
                        // not reused for the next.
                        PatternsForActiveConfigurationsCache.Clear();
                        while (hierachies.Next(1, hierarchy, out fetched) == (int) VSConstants.S_OK && fetched == 1) {
                            try {
                                this.EnumHierarchyItemsFlat(VSConstants.VSITEMID_ROOT, hierarchy[0], 0, false, files, ShowProgressDialog, projFileType);
                                TraceGuard.TraceMessage("#D118DD8#-1 EnumHierarchyItemsFlat: Total files " + files.Count.ToString(), TraceEventType.Information);
                            } catch (COMException comE) {
                                // COM failures propagate to the calling worker's COM handler,
                                // unless the IDE is shutting down; then the failing project is
                                // skipped and enumeration continues.
                                TraceGuard.TraceMessage("COM interop exception was rethrown", TraceEventType.Information);
                                TraceGuard.TraceMessage(comE.ToString(), TraceEventType.Verbose);
                                if (!this.VisualStudioWantShutdown()) {
                                    throw;
                                }
                            } catch (Exception e) {
                                // Any other failure is reported, and collection stops with false,
                                // keeping the files gathered so far.
                                if (!this.VisualStudioWantShutdown()) {
                                    Utility.ProcessInternalError(e, ProcessingEngine.PluginInstance.GetProjectGroupFilename());
                                }

                                return false;
                            }

                            // Checked after each project, so closing the dialog stops collection
                            // between projects, not in the middle of one.
                            if (ShowProgressDialog && ProcessingEngine.Instance.ProjectProgressDialogWantToClose()) {
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }
        
        /// <summary>
        /// Treats a project as excluded when it is the miscellaneous-files pseudo-project, when
        /// there is no active solution configuration, or when its solution context says it should
        /// not build.
        /// </summary>
        public bool ProjectExcludedFromBuild(Project project) {
            if (project.UniqueName.Equals("<MiscFiles>", StringComparison.InvariantCultureIgnoreCase)) {
                return true;
            }

            SolutionBuild2 solutionBuild = (SolutionBuild2) ((Solution2) PVSStudio.DTE.Solution).SolutionBuild;
            if (solutionBuild.ActiveConfiguration == null) {
                return true;
            }

            SolutionContexts contexts = solutionBuild.ActiveConfiguration.SolutionContexts;

            try {
                // The context is looked up by the project's UniqueName. Projects missing from the
                // active configuration throw here.
                return !contexts.Item(project.UniqueName).ShouldBuild;
            } catch (Exception) {
                // Lookup failures are logged as a build-configuration issue, except for projects
                // whose file ends in .vcxitems, which are passed over without a message. Both
                // count as excluded.
                if (string.IsNullOrWhiteSpace(project.FullName) ||
                    !Path.GetExtension(project.FullName).ToLower().Equals(".vcxitems")) {
                    Utility.LogMessageFromExtension(string.Empty, Resources.BuildConfigurationIssue, project.Name);
                }
                return true;
            }
        }

        /// <summary>
        /// Compares the project kind with the unloaded-project kind, ignoring case.
        /// </summary>
        public static bool ProjectUnloaded(Project project) {
            const string UnloadedProjectKind = "{67294A52-A4F0-11D2-AA88-00C04F688DDE}";

            if (string.Compare(UnloadedProjectKind, project.Kind, StringComparison.OrdinalIgnoreCase) == 0) {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// First attempt; a second, final attempt follows internally if this one fails.
        /// </summary>
        public string GetConfigurationPattern(Project project) {
            return this.GetConfigurationPattern(project, false);
        }

        /// <summary>
        /// Returns "ConfigurationName|PlatformName" for the project's active configuration, for
        /// example "Release|Win32", and caches it by UniqueName. A missing ConfigurationManager
        /// gives an empty string that is not cached. An ArgumentException is logged and gives an
        /// empty string. Any other failure waits one second and retries once; a failure on that
        /// retry throws InvalidConfigurationException.
        /// </summary>
        public string GetConfigurationPattern(Project project, bool lastChance) {
            #pragma warning disable CA1031
            try {
                using (new TraceGuard(MethodBase.GetCurrentMethod().Name, project.Name, TraceEventType.Verbose)) {
                    // Cache hits skip all COM calls until the cache is cleared at the start of the
                    // next enumeration pass.
                    if (this.PatternsForActiveConfigurationsCache.ContainsKey(project.UniqueName)) {
                        return (string)this.PatternsForActiveConfigurationsCache[project.UniqueName];
                    } else {
                        ConfigurationManager cfm = project.ConfigurationManager;
                        if (cfm == null) {
                            return string.Empty;
                        }

                        Configuration activeConfig = cfm.ActiveConfiguration;
                        string platform = activeConfig.PlatformName;
                        string pattern = activeConfig.ConfigurationName + "|" + platform;
                        this.PatternsForActiveConfigurationsCache.Add(project.UniqueName, pattern);
                        TraceGuard.TraceMessage("Leaving GetConfigurationPattern with pattern: " + pattern, TraceEventType.Verbose);
                        return pattern;
                    }
                }
            } catch (ArgumentException) {
                // "current" stands in for the name in the log message when the project has no
                // name.
                string logEntailment = "current";
                if (project.Name != null) {
                    logEntailment = project.Name;
                }
                this.LogInvalidConfigurationException(logEntailment);
                return string.Empty;
            } catch (Exception) { }
            #pragma warning restore CA1031

            if (lastChance) {
                if (project.Name != null) {
                    throw new InvalidConfigurationException(project.Name);
                }

                throw new InvalidConfigurationException(string.Empty);
            }

            // Pauses for a second before the final retry.
            System.Threading.Thread.Sleep(1000);
            return this.GetConfigurationPattern(project, true);
        }

        /// <summary>
        /// Any nonzero WantShutdown value counts as a shutdown request. Workers check this to stay
        /// silent about errors caused by the IDE closing.
        /// </summary>
        public bool VisualStudioWantShutdown() {
            return PVSStudio.WantShutdown != 0;
        }

        /// <summary>
        /// get_FileNames takes a 1-based index, so 1 is the item's first file. The FileInfo
        /// constructor throws for malformed paths, so it serves as a path check: an unusable name
        /// gives an empty string.
        /// </summary>
        public static string GetSourceFilename(ProjectItem projectItem) {
            string filename = projectItem.get_FileNames(1);
            if (!string.IsNullOrEmpty(filename)) {
                #pragma warning disable CA1031
                try {
                    new FileInfo(filename);
                    return filename;
                } catch (Exception) { }
                #pragma warning restore CA1031
            }
            return string.Empty;
        }

        /// <summary>
        /// usualKnownIndex tries one slot by index before the full scan. The scan ignores failures
        /// at any single index and returns the value of the first property with a matching name, or
        /// null if none matches.
        /// </summary>
        public static object GetPropertyValue(string propertyName, EnvDTE.Properties propertiesCollection, int usualKnownIndex = -1) {
            if (usualKnownIndex != -1) {
                Property p = propertiesCollection.Item(usualKnownIndex);
                if (p.Name == propertyName) {
                    return p.Value;
                }
            }

            for (int i = 1; i <= propertiesCollection.Count + 1; i++) {
                #pragma warning disable CA1031
                try {
                    Property p = propertiesCollection.Item(i);
                    if (p.Name == propertyName) {
                        return p.Value;
                    }
                } catch (System.Exception) { }
                #pragma warning restore CA1031
            }

            return null;
        }

        /// <summary>
        /// Returns the containing project's full path, or an empty string when the item has no
        /// project or the path is null.
        /// </summary>
        public string GetVCProjectPath(ProjectItem projectItem) {
            if (projectItem.ContainingProject == null || projectItem.ContainingProject.FullName == null) {
                return string.Empty;
            }

            return projectItem.ContainingProject.FullName;
        }
        
        /// <summary>
        /// Each level is checked in turn, so a missing project, configuration manager, active
        /// configuration or platform name gives an empty string instead of a null.
        /// </summary>
        public string GetPlatformName(ProjectItem projectitem) {
            Project prj = projectitem.ContainingProject;
            if (prj == null) {
                return string.Empty;
            }
            
            ConfigurationManager cfm = prj.ConfigurationManager;
            if (cfm == null) {
                return string.Empty;
            }

            if (cfm.ActiveConfiguration == null) {
                return string.Empty;
            }

            if (cfm.ActiveConfiguration.PlatformName == null) {
                return string.Empty;
            }

            return cfm.ActiveConfiguration.PlatformName;
        }

        /// <summary>
        /// Catch-all wrapper so building an error report cannot itself throw while reading the
        /// platform.
        /// </summary>
        private string GetPlatform(ProjectItem projectItem) {
            #pragma warning disable CA1031
            try {
                return this.GetPlatformName(projectItem);
            } catch (System.Exception) { }
            #pragma warning restore CA1031
            return string.Empty;
        }

        /// <summary>
        /// Reads the active configuration name for error reports. An ArgumentException is logged as
        /// an invalid configuration, and any other failure gives an empty string.
        /// </summary>
        private string GetConfiguration(ProjectItem projectItem) {
            #pragma warning disable CA1031
            try {
                return projectItem.ContainingProject.
                    ConfigurationManager.ActiveConfiguration.ConfigurationName;
            } catch (ArgumentException) {
                this.LogInvalidConfigurationException(projectItem.Name);
                return string.Empty;
            } catch (System.Exception) { }
            #pragma warning restore CA1031
            return string.Empty;
        }

        /// <summary>
        /// The item's display name, or empty for a null item.
        /// </summary>
        private string GetFile(ProjectItem projectItem) {
            string file = string.Empty;
            if (projectItem != null) {
                file = projectItem.Name;
            }

            return file;
        }

        /// <summary>
        /// The containing project's name, or empty when the item or its project is null.
        /// </summary>
        private string GetProject(ProjectItem projectItem) {
            if (projectItem == null) {
                return string.Empty;
            }

            if (projectItem.ContainingProject == null) {
                return string.Empty;
            }

            return projectItem.ContainingProject.Name;
        }

        /// <summary>
        /// Logs under code V005, with the project name both in the message text and as the
        /// message's project.
        /// </summary>
        private void LogInvalidConfigurationException(string ProjectName) {
            Utility.LogMessageFromExtension(
                "V005", 
                string.Format(Resources.InvalidConfigurationException, ProjectName), 
                ProjectName);
        }
        
        /// <summary>
        /// Finds the Build output pane by comparing each pane's Guid string with the braced,
        /// case-insensitive form of BuildOutputPane_guid. Returns null when no such pane exists.
        /// </summary>
        public EnvDTE.OutputWindowPane GetOutputWindowPane() {
            EnvDTE.OutputWindowPane buildOutputPane = null;

            Guid buildOutputGuid = default(Guid);
            buildOutputGuid = VSConstants.OutputWindowPaneGuid.BuildOutputPane_guid;

            foreach (EnvDTE.OutputWindowPane pane in PVSStudio.DTE.ToolWindows.OutputWindow.OutputWindowPanes) {
                if (pane.Guid.Equals("{" + buildOutputGuid.ToString() + "}", StringComparison.InvariantCultureIgnoreCase)) {
                    buildOutputPane = pane;
                    break;
                }
            }

            return buildOutputPane;
        }

        /// <summary>
        /// Blocks the caller on the asynchronous open, which first switches to the main thread.
        /// </summary>
        public bool OpenDocumentAndNavigateTo(string path, int line, int column, int[] linesForHighlight = null) {
            return OpenAsync(path, line, column, linesForHighlight).Result;
        }

        /// <summary>
        /// Opens the file through its owning project, shows the frame, and moves the caret. It then
        /// highlights the given lines in the document's text buffer. Returns false when the open
        /// fails or the frame cannot be shown.
        /// </summary>
        public async Task<bool> OpenAsync(string file, int line, int column, int[] linesForHighlight = null) {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            IVsWindowFrame frame = await this.OpenViaProjectAsync(file);
            
            if (frame != null && ErrorHandler.Succeeded(frame.Show())) {
                TextSelection selection = PVSStudio.DTE.ActiveDocument.Selection as TextSelection;

                // To minimize scroll in small files
                if (((TextDocument)PVSStudio.DTE.ActiveDocument.Object("TextDocument")).EndPoint.Line > line) {
                    selection.MoveToLineAndOffset(line > 0 ? (line + 1) : 1, column > 0 ? (column + 1) : 1, false);
                }
            } else {
                return false;
            }

            // The document data behind the frame is passed to the highlighter as a VsTextBuffer;
            // any other type arrives as null.
            frame.GetProperty((int)__VSFPROPID.VSFPROPID_DocData, out object docData);

            await PvsHighlightWordTagger.HighlightLinesAsync(docData as VsTextBuffer, linesForHighlight);

            return true;
        }


        /// <summary>
        /// Opens the file in its text view through IVsUIShellOpenDocument. Returns null when the
        /// shell reports failure; the service provider, hierarchy and item id outputs are
        /// discarded.
        /// </summary>
        public async Task<IVsWindowFrame> OpenViaProjectAsync(string file) {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            var openDoc = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(IVsUIShellOpenDocument)) as IVsUIShellOpenDocument;
            Guid viewGuid = VSConstants.LOGVIEWID_TextView;

            if (ErrorHandler.Succeeded(
                    openDoc.OpenDocumentViaProject(
                        file,
                        ref viewGuid,
                        out var serviceProvider,
                        out var uiHierarchy,
                        out var itemID,
                        out var frame
                    ))) {
                return frame;
            }

            return null;
        }

        /// <summary>
        /// Finds an already open document by comparing full paths in lower case, so the same file
        /// spelled with different casing or relative segments still matches. Any failure is traced,
        /// shown as a COM interop message, and treated as not open.
        /// </summary>
        private Document FileAlreadyOpenInIDE(string fileName) {
            #pragma warning disable CA1031
            try {
                string normalizedFileName = Path.GetFullPath(fileName).ToLower();
                Documents documents = PVSStudio.DTE.Documents;
                for (int i = 1; i <= documents.Count; ++i) {
                    EnvDTE.Document doc = documents.Item(i);
                    string fullpath = Path.GetFullPath(doc.FullName).ToLower();
                    if (normalizedFileName == fullpath) {
                        return doc;
                    }
                }
                return null;
            } catch (Exception e) {
                TraceGuard.TraceMessage("COM exception was encountered.", TraceEventType.Verbose);
                TraceGuard.TraceMessage(e.ToString(), TraceEventType.Verbose);
                Utility.InformationMessage(Resources.ComInteropException);
                return null;
            }
            #pragma warning restore CA1031
        }

        /// <summary>
        /// Rewrites the line under the caret with the false-alarm mark added or removed. It relies
        /// on the caret having been placed by the earlier navigation. Returns false only when the
        /// replace throws a COMException.
        /// </summary>
        private bool InsertFalseAlarmWithIDE(EnvDTE.Document doc, ErrorInfo ei, bool enableMark) {
            EditPoint editPointStart = null;
            var textDoc = (TextDocument) doc.Object("TextDocument");
            
            editPointStart = textDoc.StartPoint.CreateEditPoint();
            int lineOfAnalysisResult = textDoc.Selection.CurrentLine;
            editPointStart.LineDown(lineOfAnalysisResult - 1);

            // A second edit point at the end of the same line bounds the text to replace.
            EditPoint editPointEnd = textDoc.StartPoint.CreateEditPoint();
            editPointEnd.LineDown(lineOfAnalysisResult - 1);
            editPointEnd.CharRight(editPointEnd.LineLength);

            string lineContent =
                DynamicErrorListControl.ProcessLineForFalseAlarmMark(
                    editPointStart.GetText(editPointStart.LineLength), ei, enableMark);
            #pragma warning disable CA1031
            try {
                // vsEPReplaceTextKeepMarkers keeps existing editor markers, such as bookmarks and
                // breakpoints, on the rewritten line.
                editPointStart.ReplaceText(editPointEnd, lineContent, (int)vsEPReplaceTextOptions.vsEPReplaceTextKeepMarkers);
            } catch (COMException) {
                return false;
            }
            #pragma warning restore

            return true;
        }

        private string InsertTODOTaskWithIDE(EnvDTE.Document doc, ErrorInfo ei) {
            EditPoint editPointStart = null;

            var textDoc = (TextDocument) doc.Object("TextDocument");

            editPointStart = textDoc.StartPoint.CreateEditPoint();
            int lineOfAnalysisResult = textDoc.Selection.CurrentLine;
            editPointStart.LineDown(lineOfAnalysisResult - 1);

            EditPoint editPointEnd = textDoc.StartPoint.CreateEditPoint();
            editPointEnd.LineDown(lineOfAnalysisResult - 1);
            editPointEnd.CharRight(editPointEnd.LineLength);

            bool isRus = SettingsManager.Instance.Settings.HelpLanguage == IntegratedHelpLanguage.rus;
            string line = editPointStart.GetText(editPointStart.LineLength);
            string vivaUrlCode = ErrorCodeUrlHelper.GetVivaUrlCode(ei.ErrorCode, isRus, false);
            string TODOTaskContent = string.Format("{0} //TODO: {1} {2} {3}", line, ei.ErrorCode, vivaUrlCode, ei.Message);
            
            #pragma warning disable CA1031
            try {
                editPointStart.Delete(editPointEnd);
                editPointStart.Insert(TODOTaskContent);
            } catch (COMException) {
                return null;
            }
            #pragma warning restore
            return TODOTaskContent;
        }

        /// <summary>
        /// Edits the file on disk instead of through the editor. If the file is read-only, the user
        /// is asked to clear the flag, and declining returns false. Otherwise every line is read,
        /// the target line is rewritten, and the file is written back in the system default
        /// encoding. Any failure is rethrown as PVSStudioException with the file name appended.
        /// </summary>
        private bool EditFileWithoutIDE(ErrorInfo ei, bool enableMark) {
            string fileName = ei.FileName;
            try {
                FileInfo fi = new FileInfo(fileName);
                if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
                    if (DialogResult.Yes == Utility.InformationMessageYesNo(string.Format(Resources.ReadonlyFile, fileName))) {
                        // The flag is known to be set here, so XOR clears it.
                        fi.Attributes = fi.Attributes ^ FileAttributes.ReadOnly;
                    } else {
                        return false;
                    }
                }

                List<string> listOfLines = new List<string>();

                using (StreamReader streamReader = new StreamReader(fileName, Encoding.Default)) {
                    string line;
                    while ((line = streamReader.ReadLine()) != null) {
                        listOfLines.Add(line);
                    }
                }

                // LineNumber is 1-based. A value past the end of the file is rejected before the
                // index is used.
                if (ei.LineNumber > listOfLines.Count) {
                    throw new PVSStudioException("Message line number exceeds number of lines in corresponding file");
                }

                listOfLines[ei.LineNumber - 1] = DynamicErrorListControl.ProcessLineForFalseAlarmMark(listOfLines[ei.LineNumber - 1], ei, enableMark);

                // The whole file is rewritten, and WriteLine adds a newline after every line,
                // including the last.
                using (StreamWriter streamWriter = new StreamWriter(fileName, false, Encoding.Default)) {
                    foreach (string lineOfFile in listOfLines) {
                        streamWriter.WriteLine(lineOfFile);
                    }
                }
            }
            catch (Exception e) {
                throw new PVSStudioException(e.Message + Environment.NewLine + "Filename: " + fileName);
            }

            return true;
        }

        /// <summary>
        /// Adds or removes a false-alarm mark on a message's source line. It navigates to the
        /// reported line, confirms the right line through the stored hashes of the current,
        /// previous and next lines, and then edits the open document. Messages without an error
        /// code are ignored, and a line that cannot be located shows UnableToLocateMessage.
        /// </summary>
        public bool ProcessMarkErrorInfo(ErrorInfo ei, bool enableMark) {
            if (string.IsNullOrEmpty(ei.ErrorCode)) {
                return false;
            }

            // LineNumber is 1-based and OpenAsync treats its argument as zero-based, so
            // subtracting one places the caret on the reported line.
            if (!this.OpenDocumentAndNavigateTo(ei.FileName, (ei.LineNumber - 1), 1)) {
                return false;
            }

            int AbsoluteLineNumber;

            // SearchForLine returns a nullable bool, and only an explicit false fails this check;
            // null is treated like a match.
            if (DynamicErrorListControl.Instance.SearchForLine(ei.CodeCurrent, ei.CodePrev, ei.CodeNext, out AbsoluteLineNumber) != false) {
                Document doc = this.FileAlreadyOpenInIDE(ei.FileName);
                if (doc != null && InsertFalseAlarmWithIDE(doc, ei, enableMark)) {
                    // Saving is optional here, whereas AddTODOtaskMark always saves.
                    if (SettingsManager.Instance.Settings.SaveAfterEachMarkAsFalseAlarm) {
                        this.SaveSelectedFiles();
                    }

                    return true;
                }
                return false;
            }
            Utility.InformationMessage(string.Format(Resources.UnableToLocateMessage, ei.LineNumber));
            return false;
        }
        
        /// <summary>
        /// Text of the active document's selection, or an empty string when there is no active
        /// document, no text document or no selected text.
        /// </summary>
        public string GetCurrentSelection() {
            Document doc = PVSStudio.IDEActiveDocument;
            if (doc == null) {
                return string.Empty;
            }

            TextDocument textDoc = (TextDocument) doc.Object(string.Empty);
            if (textDoc == null) {
                return string.Empty;
            }

            if (textDoc.Selection.Text != null) {
                return textDoc.Selection.Text;
            } else {
                return string.Empty;
            }
        }

        public string AddTODOtaskMark(ErrorInfo ei) {
            if (string.IsNullOrEmpty(ei.ErrorCode)) {
                return null;
            }

            if (!this.OpenDocumentAndNavigateTo(ei.FileName, (ei.LineNumber - 1), 1)) {
                return null;
            }

            int AbsoluteLineNumber;

            if (DynamicErrorListControl.Instance.SearchForLine(ei.CodeCurrent, ei.CodePrev, ei.CodeNext, out AbsoluteLineNumber) != false) {
                Document doc = this.FileAlreadyOpenInIDE(ei.FileName);
                if (doc == null) {
                    return null;
                }

                string todoComment = this.InsertTODOTaskWithIDE(doc, ei);
                // Runs even when InsertTODOTaskWithIDE returned null.
                this.SaveSelectedFiles();
                return todoComment;
            } else {
                Utility.InformationMessage(string.Format(Resources.UnableToLocateMessage, ei.LineNumber));
                return null;
            }
        }
        
        /// <summary>
        /// Opens the localized documentation page when the help language is Russian, otherwise the
        /// default page.
        /// </summary>
        public void ShowDocumentationOutputWindow() {
            if (SettingsManager.Instance.Settings.HelpLanguage == IntegratedHelpLanguage.rus) {
                Utility.OpenWebPage(Resources.DocumentationOutputWindow_RU);
            } else {
                Utility.OpenWebPage(Resources.DocumentationOutputWindow);
            }
        }

        /// <summary>
        /// Reports a failure tied to one project item. The COM "call rejected" error means the IDE
        /// is busy and only shows a short notice. Any other exception is shown with the project
        /// group file and the item's project, name, platform and configuration, each read by a
        /// helper that returns an empty string instead of throwing.
        /// </summary>
        public void ProcessProjectItemError(System.Exception e, ProjectItem projectItem) {
            COMException ce = e as COMException;
            if (ce != null && ce.ErrorCode == VSConstants.RPC_E_CALL_REJECTED) {
                Utility.InformationMessage(Resources.VSCOMIsBusy);
                return;
            }
            Utility.ExceptionMessage(e, ProcessingEngine.PluginInstance.GetProjectGroupFilename(), this.GetProject(projectItem), this.GetFile(projectItem), this.GetPlatform(projectItem), this.GetConfiguration(projectItem));
        }
        
        /// <summary>
        /// The page address comes from CustomResources under the RequestHelpAddress key.
        /// </summary>
        public void AskSupport() {
            Utility.OpenWebPage(CustomResources.Get("RequestHelpAddress"));
        }
        #endregion
        #endregion
    }
}
