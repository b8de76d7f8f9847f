/*
 * Runs analysis requests from Visual Studio commands and provides the IDE helpers they need. Each
 * public Process* method checks settings and solution state, then starts its private *Internal
 * counterpart on an STA thread through Utility. That method checks license and solution state
 * inside a ProcessingStarted scope, gathers EnvDTE ProjectItems, wraps them with
 * CreateSpecificProjectItems and passes them to ProcessingEngine.ProcessFiles. Gathering walks
 * IVsHierarchy trees through EnumHierarchyItemsFlat into one deduplicated list.
 * PatternsForActiveConfigurationsCache, which is cleared before each gathering pass, and the
 * static isClIncludeCpp flag are shared between runs, while the remaining helpers locate, navigate
 * to and edit reported source lines and open help pages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using EnvDTE;
using EnvDTE80;
using System.Threading;
using System.Runtime.InteropServices;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.UI.DynamicErrorList;
using System.IO;
using System.Runtime.Remoting.Contexts;
using System.Diagnostics;
using System.Text.RegularExpressions;
using BelraVex.ObmeRix.UI;

#pragma warning disable 219

namespace BelraVex.ObmeRix
{
    public partial class Application
    {
        /// <summary>
        /// Selects which items EnumHierarchyItemsFlatInternal collects from a hierarchy. CppProject
        /// and CsProject stop at the first matching source file of each project, so a solution run
        /// yields one representative file per project. CppSource, CsSource, CppHeader,
        /// NonBuildableItems and SolutionItems collect every match. AllSourceFiles is only a filter
        /// value for WalkSolutionFolders and GetFilesForAnalysisForSolution: passed straight to the
        /// hierarchy walk, it reaches the switch default and throws ObmeRixException.
        /// </summary>
        public enum HierarchyFileType
        {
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
        /// The path is wrapped in double quotes after a leading space, so a path containing spaces
        /// reaches File.OpenProject as one argument. For example, a b.csproj becomes the argument
        /// string  "a b.csproj".
        /// </summary>
        public void OpenProjectInMSVS(string Path)
        {
            ObmeRix.AppInstance.ExecuteDTECommand("File.OpenProject", " \"" + Path + "\"");
        }

        public string GetDTEVersion()
        {
            return ObmeRix.DTE.Version;
        }

        public bool IsSolutionOpen()
        {
            // The cast yields null if the DTE solution object does not implement Solution2, and
            // that case is reported as closed.
            Solution2 solution = ObmeRix.DTE.Solution as Solution2;
            if (solution == null)
            {
                return false;
            }

            return solution.IsOpen;
        }

        /// <summary>
        /// Activates the IDE main window before showing the output window through its command. The
        /// tray icon is hidden only while no processing run is active; during a run it is left as
        /// it is.
        /// </summary>
        public void BringEVBENORToolWindowToFront()
        {
            ObmeRix.DTE.MainWindow.Activate();
            if (!ProcessingStarted.IsRunning)
            {
                global::BelraVex.ObmeRix.UI.DynamicErrorList.DynamicErrorListControl.Instance.tray_EVBENOR.HideIcon();
            }

            ExecuteDTECommand("ObmeRix.ShowObmeRixOutputWindow");
        }

        public string GetBindingForCommand(string Command)
        {
            // Returns the key text of the command's first binding, or an empty string when the
            // command has no bindings.
            Command DTE_Command = ObmeRix.DTE.Commands.Item(Command, -1);
            object[] bindingsArray = (object[])DTE_Command.Bindings;

            if (bindingsArray.Length == 0)
            {
                return string.Empty;
            }

            // The greedy pattern matches from the first double colon to the end of the string, and
            // TrimStart then removes the leading colons. For example, Global::Ctrl+Shift+A gives
            // the match ::Ctrl+Shift+A and the result Ctrl+Shift+A. A binding with no double colon
            // gives an empty match, so the result is empty.
            Regex r = new Regex(@"(::.+)+");
            return r.Match((string)bindingsArray[0]).ToString().TrimStart(':');
        }

        /// <summary>
        /// Returns false, with lineToGo left at -1, when no document is active. Otherwise the three
        /// hash values and the document's text object go to
        /// DynamicErrorListControl.FindLineInOpenDocument, and its nullable result and lineToGo are
        /// returned unchanged.
        /// </summary>
        public bool? FindLineInMSVSDocument(uint TargetLineHash_Cur, uint TargetLineHash_Prev, uint TargetLineHash_Next, out int lineToGo)
        {
            lineToGo = -1;
            Document doc = ObmeRix.IDEActiveDocument;
            if (doc == null)
            {
                return false;
            }

            TextDocument textDoc = (TextDocument)doc.Object(string.Empty);
            return DynamicErrorListControl.Instance.FindLineInOpenDocument(
                TargetLineHash_Cur, TargetLineHash_Prev, TargetLineHash_Next, textDoc, out lineToGo);
        }

        public void NavigateToURLInWindow(string url)
        {
            ObmeRix.DTE.ItemOperations.Navigate(url, vsNavigateOptions.vsNavigateOptionsNewWindow);
        }
        
        /// <summary>
        /// Reports whether the project lists x64 among its supported platforms. Each entry is
        /// compared to Resources.PlatformX64 by exact, case-sensitive string equality. When the
        /// configuration manager cannot be read (its getter throws or returns null), the answer is
        /// true, so CanCheckCppProject lets the project through. An empty platform list gives
        /// false, which makes CanCheckCppProject show the install message and cancel.
        /// </summary>
        private bool IsX64CompilerInstalled(Project project)
        {
            ConfigurationManager cfgManager = null;

            try
            {
                cfgManager = project.ConfigurationManager;
            }
            catch (Exception)
            {
            }

            if (cfgManager == null)
            {
                return true;
            }

            Array SupportedPlatforms = (Array)cfgManager.SupportedPlatforms;
            if (SupportedPlatforms.Length == 0)
            {
                return false;
            }

            bool found = false;
            foreach (string platform in SupportedPlatforms)
            {
                if (platform == Resources.PlatformX64)
                {
                    found = true;
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Reports whether the active configuration targets Resources.PlatformX64 or
        /// Resources.PlatformItanium. Unreadable state counts as active: a missing configuration
        /// manager or active configuration returns true. An ArgumentException from
        /// ActiveConfiguration also logs a V005 message for the project. Only an exception while
        /// reading PlatformName gives false. Example: the manager is readable but
        /// ActiveConfiguration throws ArgumentException, so the message is logged, cfg stays null
        /// and the result is true; CanCheckCppProject then goes on to IsX64CompilerInstalled.
        /// </summary>
        private bool IsX64PlatformActive(Project project)
        {
            ConfigurationManager cfgManager = null;

            try
            {
                cfgManager = project.ConfigurationManager;
            }
            catch (Exception)
            {
            }

            if (cfgManager == null)
            {
                return true;
            }

            Configuration cfg = null;
            try
            {
                cfg = cfgManager.ActiveConfiguration;
            }
            catch (ArgumentException)
            {
                LogInvalidConfigurationException(project.Name);
            }
            catch (Exception)
            {
            }

            if (cfg == null)
            {
                return true;
            }

            try
            {
                string platformName = cfg.PlatformName;

                return platformName == Resources.PlatformX64
                       || platformName == Resources.PlatformItanium;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Uses DialogResult as a go/stop answer and returns only Yes or Cancel. Cancel comes back
        /// only for a C++ project whose platform passes IsX64PlatformActive while
        /// IsX64CompilerInstalled is false, and only after the user has been told to install the
        /// compiler. Non-C++ projects and every other combination return Yes.
        /// EnumHierarchyItemsFlatInternal skips a project's whole subtree on anything but Yes, and
        /// ProcessCurrentFileInternal ends the run on Cancel.
        /// </summary>
        public DialogResult CanCheckCppProject(Project project)
        {
            if (ObmeRix.Package.CppProjectEngineInstance.IsCppProject(project))
            {
                if (IsX64PlatformActive(project))
                {
                    if (IsX64CompilerInstalled(project))
                    {
                        return DialogResult.Yes;
                    }
                    Utility.InformationMessage(Resources.InstallX64Compiler);

                    return DialogResult.Cancel;
                }
            }
            return DialogResult.Yes;
        }

        public void ExecuteDTECommand(string command)
        {
            ExecuteDTECommand(command, string.Empty);
        }

        public void ExecuteDTECommand(string command, string arg)
        {
            // IDE commands issued by this class go through here to DTE.ExecuteCommand. The
            // one-argument overload sends an empty argument string.
            ObmeRix.DTE.ExecuteCommand(command, arg);
        }

        public void SaveAllFiles()
        {
            ExecuteDTECommand("File.SaveAll");
        }

        public void SaveSelectedFiles()
        {
            ExecuteDTECommand("File.SaveSelectedItems");
        }

        private PreprocessorEnum GetCurrentPreprocessor()
        {
            // The stored Preprocessor setting is converted on every call, so a changed setting
            // applies to the next run.
            return EnumConverter.ToPreprocessorEnum(SettingsManager.Instance.Settings.Preprocessor);
        }

        /// <summary>
        /// Entry point for whole-solution analysis; only quick guard checks run on the calling
        /// thread before work moves to a background STA thread. The checks run in order, and each
        /// one stops the request: intermodular and incremental settings both enabled, folder view
        /// mode, a solution matched by IsUnrealEngineSolution, and an active FIPS policy exception.
        /// The FIPS case clears the error list and logs a message there instead of showing a
        /// dialog.
        /// </summary>
        public void ProcessSolution(string param, bool IncrementalBuild)
        {
            if (SettingsManager.Instance.Settings.IntermodularAnalysisCpp &&
                SettingsManager.Instance.Settings.IncrementalAnalysis)
            {
                Utility.WarningMessage(Resources.ErrorIntermodularModWithIncrementalAnalysis);
                return;
            }
            if (ObmeRix.Package.CheckFolderViewMode())
            {
                return;
            }
            if (Utility.IsUnrealEngineSolution())
            {
                Utility.ShowPVSStudioPluginNotSuppportAnalysisUEProjectsMessage();
                return;
            }
            if (EnvironmentUtils.HasFIPSException)
            {
                DynamicErrorListControl.Instance.ClearErrorList();
                Utility.LogMessageFromExtension(
                    string.Empty,
                    string.Format(Resources.EnabledFIPSSecurityPolicy, string.Empty),
                    string.Empty,
                    string.Empty,
                    0u,
                    true);
                return;
            }

            // Incremental runs and runs with a parameter both use the parameterized thread start.
            // ProcessSolutionInternal(object) expects the thread argument to arrive as an object
            // array holding the parameter string and the incremental flag. A non-empty parameter
            // is rejected inside the thread with the CommandLineNotSupported message. The
            // LogModificationCheck gate applies only to the non-incremental, empty-parameter path.
            if (IncrementalBuild)
            {
                Utility.RunCommandInThreadWithParam(
                    new ParameterizedThreadStart(ProcessSolutionInternal),
                    param,
                    IncrementalBuild,
                    ApState: ApartmentState.STA
                );
            }
            else
            {
                if(string.IsNullOrEmpty(param))
                {
                    if (ProcessingEngine.Instance.LogModificationCheck(
                        ProcessingEngine.LogModificationCheckType.OnFileProcessing) == false)
                    { 
                        return; 
                    }
                    Utility.RunCommandInThread(
                    new ThreadStart(this.ProcessSolutionInternal),
                    ApartmentState.STA
                );
                }
                else
                {
                    Utility.RunCommandInThreadWithParam(
                        new ParameterizedThreadStart(ProcessSolutionInternal),
                        param,
                        IncrementalBuild,
                        ApState: ApartmentState.STA
                    );
                }
                
            }
        }
              
        /// <summary>
        /// Thread entry for the non-incremental, empty-parameter path. It builds the same
        /// two-element array that the parameterized path delivers, so both routes share one
        /// implementation.
        /// </summary>
        private void ProcessSolutionInternal()
        {
            ProcessSolutionInternal(new object[] { string.Empty, false });
        }

        /// <summary>
        /// Closes the IDE through File.Exit to end command-line runs. Nothing is issued when
        /// ObmeRix.WantShutdown already signals that the IDE is shutting down.
        /// </summary>
        private void SilentExit()
        {
            if (!VisualStudioWantShutdown())
            {
                ExecuteDTECommand("File.Exit");
            }
        }

        private void ProcessSolutionInternal(object data)
        {
            // Drops the request silently while another run is active; this check happens before
            // the ProcessingStarted scope below is entered.
            if (ProcessingStarted.IsRunning)
            {
                return;
            }

            // data must be an object[] of { string param, bool incremental }. Any other shape
            // throws here, before the try block, so neither the handlers below nor the finally
            // SilentExit run.
            string param = (string)((object[])data)[0];
            bool IncrementalBuild = (bool)((object[])data)[1];
            ProcessingEngine.Instance.CurrentLogIsIncremental = IncrementalBuild;
            // Interactive mode follows SystemInformation.UserInteractive. visibleMode is then
            // fixed for the rest of the run and decides whether progress dialogs are created and
            // finished, including in the catch handlers.
            ObmeRix.InteractiveMode = SystemInformation.UserInteractive;
            bool visibleMode = ObmeRix.InteractiveMode;

            try
            {
                using (new TraceGuard(MethodBase.GetCurrentMethod().Name, TraceEventType.Information))
                {
                    if (!string.IsNullOrEmpty(param))
                    {
                        Utility.ErrorMessage(
                            Resources.CommandLineNotSupported,
                            EnvironmentUtils.GetAppName()
                        );
                        return;
                    }

                    if (DynamicErrorListControl.Instance != null)
                    {
                        DynamicErrorListControl.Instance.ClearErrorList();
                    }

                    // Everything from here to ProcessFiles runs inside a ProcessingStarted scope,
                    // the class whose IsRunning was tested on entry. Each early return below
                    // leaves through this using block.
                    using (new ProcessingStarted(false))
                    {
                        if (!BackGroundLoadingCheck())
                            return;

                        if (!IncrementalBuild)
                        {
                            ExecuteDTECommand("ObmeRix.ShowObmeRixOutputWindow");
                        }

                        // The NeedUpdate check is skipped when ProcessingEngine reports a
                        // command-line run, so a non-interactive run does not stop here.
                        if (!ProcessingEngine.Instance.RunFromCommandLine)
                        {
                            if (ProcessingEngine.Instance.NeedUpdate(false))
                                return;
                        }

                        // An invalid license ends the run. On the command line the IDE is closed
                        // at once, and the finally block below calls SilentExit again.
                        if (Utility.IsLicenseInvalid())
                        {
                            if (ProcessingEngine.Instance.RunFromCommandLine)
                            {
                                SilentExit();
                            }

                            return;
                        }

                        EnvDTE80.Solution2 solution = (Solution2)ObmeRix.DTE.Solution;

                        if (!solution.IsOpen)
                        {
                            Utility.WarningMessage(Resources.SolutionNotOpen);
                            return;
                        }

                        // A solution with no projects ends the run without any message.
                        Projects projects = solution.Projects;
                        if (projects.Count == 0)
                            return;

                        if (IntelCPPProjectsPresentInSolution())
                        {
                            Utility.InformationMessage(Resources.IntelProjectsPresent);
                            return;
                        }

                        // In visible mode the progress dialog is sized by the top-level project
                        // count. It is finished before analysis starts, whether or not collection
                        // succeeded.
                        if (visibleMode)
                        {
                            ProcessingEngine.Instance.CreateThreadAndProjectProgressDialog(IncrementalBuild);
                            ProcessingEngine.Instance.SetProjectProgressDialogCount(projects.Count);
                        }

                        SaveAllFiles();
                        List<ProjectItem> files = new List<ProjectItem>();
                        //GetFilesForAnalysisForSolution - we check Unmanaged or Managed, so there should no other files in result (except of some random cpp/cs project item will be added on "fixed" list).
                        if (!GetFilesForAnalysisForSolution(files, visibleMode) || files.Count == 0)
                        {
                            // Reached when collection returned false (a close request from the
                            // progress dialog, or a non-COM failure in a project) or found
                            // nothing. The warning appears only for the empty case, so a stopped
                            // run that already gathered files ends without it.
                            if (visibleMode)
                                ProcessingEngine.Instance.FinishProjectProgressDialog();
                            if (files.Count == 0)
                            {
                                Utility.WarningMessage(Resources.CheckableFilesNotFoundVisualCpp);
                            }

                            if (ProcessingEngine.Instance.RunFromCommandLine)
                            {
                                SilentExit();
                            }

                            return;
                        }

                        if (visibleMode)
                            ProcessingEngine.Instance.FinishProjectProgressDialog();

                        PreprocessorEnum preprocessor = GetCurrentPreprocessor();
                        bool UseClangToBuild = false;

                        // VisualCPPAfterClang is preprocessed with Clang. The same mapping appears in
                        // every entry point; ProcessingEngine.ProcessFiles takes no flag for it (its
                        // fifth argument is the intermodular C++ analysis switch).
                        if (preprocessor == PreprocessorEnum.VisualCPPAfterClang) {
                            UseClangToBuild = true;
                            preprocessor = PreprocessorEnum.Clang;
                        }

                        // addAsProjects true turns each collected file into a project-level item.
                        // Worked example: project A has three C++ sources and project B has two C#
                        // sources. Because the CppProject and CsProject walk modes stop per
                        // project, files becomes { first source of A, first source of B }, and
                        // Sources becomes { VsPkgCppProject(that file of A),
                        // VsPkgCsProject(project B) }.
                        List<IProcessableItem> Sources = CreateSpecificProjectItems(files, preprocessor, true);
                        ProcessingEngine.Instance.ProcessFiles(Sources, visibleMode, ProcessingEngine.Instance.RunFromCommandLine, IncrementalBuild, SettingsManager.Instance.Settings.IntermodularAnalysisCpp, true);
                    }
                }
            }
            catch (COMException comException)
            {
                // A COM failure after the IDE started shutting down is ignored. Otherwise it is
                // traced and the progress dialog is finished in visible mode. Command-line runs
                // then report it through ProcessInternalError, and interactive runs show the COM
                // interop message.
                if (!VisualStudioWantShutdown())
                {
                    TraceGuard.TraceMessage("COM exception was encountered.", TraceEventType.Verbose);
                    TraceGuard.TraceMessage(comException.ToString(), TraceEventType.Verbose);

                    if (visibleMode)
                        ProcessingEngine.Instance.FinishProjectProgressDialog();

                    if (ProcessingEngine.Instance.RunFromCommandLine)
                        Utility.ProcessInternalError(comException);
                    else
                        Utility.ErrorMessage(
                            Resources.ComInteropException,
                            EnvironmentUtils.GetAppName()
                        );
                }
            }
            catch (Exception ex)
            {
                if (!VisualStudioWantShutdown())
                {
                    if (visibleMode)
                        ProcessingEngine.Instance.FinishProjectProgressDialog();
                    Utility.ProcessInternalError(ex, ProcessingEngine.PluginInstance.GetProjectGroupFilename());
                }
            }
            finally
            {
                // Every command-line run ends by closing the IDE, whether it completed, returned
                // early or failed. Early exits such as the license check may already have called
                // SilentExit once.
                if (ProcessingEngine.Instance.RunFromCommandLine)
                {
                    SilentExit();
                }
            }
        }

        /// <summary>
        /// Applies a solution configuration and a platform through IDE commands and reports whether
        /// both were set. The loop below is 1-based, as EnvDTE collections are. The flag named
        /// IsSolutionConfigurationAvailable stays true only when no solution configuration name
        /// equals the requested one exactly; that case shows ConfigurationNotFound and returns
        /// false.
        /// </summary>
        private bool SetPlatfromAndConfiguration(string platform, string configuration)
        {
            EnvDTE.SolutionConfigurations SolutionConfigurations = ((_Solution)ObmeRix.DTE.Solution).SolutionBuild.SolutionConfigurations;
            var IsSolutionConfigurationAvailable = true;

            for (int i = 1; i <= SolutionConfigurations.Count; i++)
            {
                EnvDTE.SolutionConfiguration cfg = SolutionConfigurations.Item(i);
                if (cfg.Name == configuration)
                {
                    IsSolutionConfigurationAvailable = false;
                    break;
                }
            }

            if (IsSolutionConfigurationAvailable)
            {
                Utility.InformationMessage(string.Format(Resources.ConfigurationNotFound, configuration));
                return false;
            }

            // Command-line runs wait five seconds before switching the configuration, and each
            // switch command is followed by a one-second sleep. The code relies on these fixed
            // intervals and never checks whether a command has completed.
            if (ProcessingEngine.Instance.RunFromCommandLine)
            {
                System.Threading.Thread.Sleep(5000);
            }

            try
            {
                ExecuteDTECommand("Build.SolutionConfigurations", configuration);
                System.Threading.Thread.Sleep(1000);
            }
            catch (COMException)
            {
                Utility.ErrorMessage(
                    string.Format(Resources.CannotSetConfiguration, configuration),
                    EnvironmentUtils.GetAppName()
                );

                return false;
            }

            // Platform support is checked by lower-case substring containment, not equality. A
            // requested platform passes when its lower-cased text contains any of the five
            // lower-cased resource names. If none match, the message lists every name separated by
            // commas and ends with a period.
            var platformsSupported = new List<string> { 
                    Resources.PlatformWin32.ToLower(), 
                    Resources.PlatformX64.ToLower(), 
                    Resources.PlatformItanium.ToLower(),
                    Resources.PlatformARMV4.ToLower(),
                    Resources.PlatformX86.ToLower()
                };

            var supported = false;
            foreach (string p in platformsSupported)
            {
                if (platform.ToLower().Contains(p))
                {
                    supported = true;
                }
            }

            // A rejected platform returns after the configuration command has already run, so the
            // solution stays on the new configuration.
            if (!supported)
            {
                string result = string.Format(Resources.PlatformNotSupported, platform);
                foreach (string p in platformsSupported)
                {
                    result += p;
                    if (p == platformsSupported[platformsSupported.Count - 1])
                    {
                        result += ".";
                    }
                    else
                    {
                        result += ", ";
                    }
                }
                Utility.InformationMessage(result);
                return false;
            }

            ExecuteDTECommand("Build.SolutionPlatforms", platform);
            System.Threading.Thread.Sleep(1000);

            return true;
        }

        /// <summary>
        /// Entry point for analysing the project of the active document or of the selection. It
        /// applies the guards of ProcessSolution but runs LogModificationCheck before the
        /// IsUnrealEngineSolution check. It then starts ProcessCurrentProjectInternal on an STA
        /// thread.
        /// </summary>
        public void ProcessCurrentProject()
        {
            if (SettingsManager.Instance.Settings.IntermodularAnalysisCpp &&
                SettingsManager.Instance.Settings.IncrementalAnalysis)
            {
                Utility.WarningMessage(Resources.ErrorIntermodularModWithIncrementalAnalysis);
                return;
            }

            if (ObmeRix.Package.CheckFolderViewMode())
            {
                return;
            }

            if (ProcessingEngine.Instance.LogModificationCheck(
                ProcessingEngine.LogModificationCheckType.OnFileProcessing) == false)
            { 
                return; 
            }

            if (Utility.IsUnrealEngineSolution())
            {
                Utility.ShowPVSStudioPluginNotSuppportAnalysisUEProjectsMessage();
                return;
            }

            if (EnvironmentUtils.HasFIPSException)
            {
                DynamicErrorListControl.Instance.ClearErrorList();
                Utility.LogMessageFromExtension(
                    string.Empty,
                    string.Format(Resources.EnabledFIPSSecurityPolicy, string.Empty),
                    string.Empty,
                    string.Empty,
                    0u,
                    true);
                return;
            }

            Utility.RunCommandInThread(
                new ThreadStart(ProcessCurrentProjectInternal),
                ApartmentState.STA
            );
        }

        /// <summary>
        /// Uses the same guard order as ProcessCurrentProject and then starts
        /// ProcessSelectedItemsInternal on an STA thread.
        /// </summary>
        public void ProcessSelectedItems()
        {
            if (SettingsManager.Instance.Settings.IntermodularAnalysisCpp &&
                SettingsManager.Instance.Settings.IncrementalAnalysis)
            {
                Utility.WarningMessage(Resources.ErrorIntermodularModWithIncrementalAnalysis);
                return;
            }

            if (ObmeRix.Package.CheckFolderViewMode())
            {
                return;
            }

            if (ProcessingEngine.Instance.LogModificationCheck(
                ProcessingEngine.LogModificationCheckType.OnFileProcessing) == false)
            {
                return;
            }

            if (Utility.IsUnrealEngineSolution())
            {
                Utility.ShowPVSStudioPluginNotSuppportAnalysisUEProjectsMessage();
                return;
            }

            if (EnvironmentUtils.HasFIPSException)
            {
                DynamicErrorListControl.Instance.ClearErrorList();
                Utility.LogMessageFromExtension(
                    string.Empty,
                    string.Format(Resources.EnabledFIPSSecurityPolicy, string.Empty),
                    string.Empty,
                    string.Empty,
                    0u,
                    true);
                return;
            }
            
            Utility.RunCommandInThread(
                new ThreadStart(ProcessSelectedItemsInternal),
                ApartmentState.STA
            );
        }

        /// <summary>
        /// Incremental entry point. The intermodular setting alone blocks it with a warning, while
        /// a solution matched by IsUnrealEngineSolution is skipped without a message. No
        /// folder-view, FIPS or log-modification check runs here. The log check runs later inside
        /// ProcessIncrementalFilesInternal, and only when there is something to process.
        /// </summary>
        public void ProcessIncrementalFiles()
        {
            if (SettingsManager.Instance.Settings.IntermodularAnalysisCpp)
            {
                Utility.WarningMessage(Resources.ErrorIncrementalAnalysisWithIntermodularMod);
                return;
            }
            if (Utility.IsUnrealEngineSolution())
            {
                return;
            }
            Utility.RunCommandInThread(
                    new ThreadStart(this.ProcessIncrementalFilesInternal),
                    ApartmentState.STA
                );
        }

        /// <summary>
        /// Resolves the project's hierarchy GUID through IVsSolution. An unloaded project, a
        /// missing solution service or a project the solution cannot find by its FullName gives
        /// Guid.Empty. A failing GUID lookup on a found hierarchy throws through ThrowOnFailure.
        /// </summary>
        private static Guid GetProjectGuid(System.IServiceProvider serviceProvider, Project project)
        {
            if (ProjectUnloaded(project))
            {
                return Guid.Empty;
            }

            var solution = (IVsSolution)serviceProvider.GetService(typeof(SVsSolution));

            if (solution == null)
            {
                return Guid.Empty;
            }

            IVsHierarchy hierarchy;
            solution.GetProjectOfUniqueName(project.FullName, out hierarchy);

            if (hierarchy != null)
            {
                Guid guid;
                ErrorHandler.ThrowOnFailure(hierarchy.GetGuidProperty(
                    (uint)VSConstants.VSITEMID.Root, (int)__VSHPROPID.VSHPROPID_ProjectIDGuid, out guid
                ));
                return guid;
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Returns null whenever GetProjectGuid yields Guid.Empty. EnumHierarchyItemsFlatInternal
        /// returns at once on a null hierarchy, so an unloaded or unknown project contributes no
        /// files instead of failing.
        /// </summary>
        public static IVsHierarchy ToHierarchy(Project project)
        {
            System.IServiceProvider serviceProvider = new ServiceProvider(project.DTE as Microsoft.VisualStudio.OLE.Interop.IServiceProvider);
            Guid projectGuid = GetProjectGuid(serviceProvider, project);
            if (projectGuid == Guid.Empty)
                return null;
            return VsShellUtilities.GetHierarchy(serviceProvider, projectGuid);
        }

        /// <summary>
        /// Consumes the project-to-files map and the project-to-errors map held in ObmeRix. The
        /// finally block clears both, so each batch is handled at most once whatever the outcome.
        /// Every exception is swallowed without a message.
        /// </summary>
        private void ProcessIncrementalFilesInternal()
        {
            try
            {
                using (new TraceGuard(MethodBase.GetCurrentMethod().Name, TraceEventType.Information))
                {
                    ProcessingEngine.Instance.CurrentLogIsIncremental = true;

                    ObmeRix.InteractiveMode = SystemInformation.UserInteractive;

                    bool visibleMode = ObmeRix.InteractiveMode;
                    List<ProjectItem> files = new List<ProjectItem>();
                    using (new ProcessingStarted(true))
                    {
                        // Unlike the solution run, NeedUpdate is checked unconditionally here, and
                        // an invalid license ends the run without closing the IDE.
                        if (ProcessingEngine.Instance.NeedUpdate(false))
                            return;

                        if (Utility.IsLicenseInvalid())
                            return;

                        PreprocessorEnum preprocessor = GetCurrentPreprocessor();
                        bool UseClangToBuild = (preprocessor == PreprocessorEnum.VisualCPPAfterClang);

                        // Nothing is done when both maps are absent.
                        if (ObmeRix.IncrementalProjectsToFilesMap == null &&
                            ObmeRix.ProjectsToIAProcessingErrorsMap == null)
                            return;

                        List<IProcessableItem> Sources = new List<IProcessableItem>();

                        // Keys are project file paths, and their lower-cased extension picks the
                        // item type. A project with a non-empty file list becomes one item per
                        // file, and a null or empty list becomes a single whole-project item.
                        // Example: { a.vcxproj: [x.cpp, y.cpp], b.csproj: [] } yields two
                        // VSPkgCppProjectItem entries and one VsPkgCsProject. Keys with any other
                        // extension are ignored.
                        foreach (KeyValuePair<string, IEnumerable<string>> kvp in ObmeRix.IncrementalProjectsToFilesMap)
                        {
                            string extension = Path.GetExtension(kvp.Key).ToLower();
                            bool FilesToAnalyze = kvp.Value != null && kvp.Value.Any();

                            switch (extension)
                            {
                                case ".vcxproj":
                                {
                                    if (FilesToAnalyze)
                                    {
                                        Sources.AddRange(kvp.Value.Select((filePath) => new VSPkgCppProjectItem(filePath, kvp.Key)));
                                    }
                                    else
                                    {
                                        Sources.Add(new VsPkgCppProject(kvp.Key));
                                    }
                                    break;
                                }

                                case ".csproj":
                                {
                                    if(FilesToAnalyze)
                                    {
                                        Sources.AddRange(kvp.Value.Select((filePath) => new VsPkgCsProjectItem(filePath, kvp.Key)));
                                    }
                                    else
                                    {
                                        Sources.Add(new VsPkgCsProject(kvp.Key));
                                    }
                                    break;
                                }
                            }
                        }

                        // Work goes ahead when there are sources or stored per-project errors. The
                        // log-modification check runs only at this point, so an empty batch never
                        // reaches it.
                        if (Sources.Count > 0 || ObmeRix.ProjectsToIAProcessingErrorsMap.Count > 0)
                        {
                            if (ProcessingEngine.Instance.LogModificationCheck(
                                ProcessingEngine.LogModificationCheckType.OnIncremental) == false) 
                            { 
                                return; 
                            }

                            // The caption reset goes through CommonUIInvoke on the error list
                            // control, while the error list clear and the depth update run
                            // directly. All three are skipped when the error list pane does not
                            // exist.
                            if (ObmeRix.EVBENORErrorList_pane != null)
                            {
                                var captionTitle = (Action)(() => ObmeRix.SetEVBENORErrorCaption(ObmeRix.EVBENORErrorList_pane.NominalCaption));
                                Utility.CommonUIInvoke(DynamicErrorListControl.Instance, captionTitle);

                                DynamicErrorListControl.Instance.ClearErrorList();
                                // Preserve_Current_Levels keeps the levels as they are, so the
                                // depth is set only for the other values.
                                if (SettingsManager.Instance.Settings.IncrementalDepthLevel !=
                                    IncrementalDepthLevels.Preserve_Current_Levels)
                                    DynamicErrorListControl.Instance.SetIncrementalAnalysisDepth(
                                        SettingsManager.Instance.Settings.IncrementalDepthLevel
                                    );
                            }

                            // Stored per-project errors are logged, with the error text as the
                            // message and the project key as the third argument, before any file
                            // is analysed.
                            foreach (var item in ObmeRix.ProjectsToIAProcessingErrorsMap)
                            {
                                Utility.LogMessageFromExtensionInBackground(string.Empty, item.Value, item.Key);
                            }

                            if (Sources.Count > 0)
                            {
                                // The flags differ from the interactive runs: not a command-line
                                // run, incremental, no intermodular analysis, and false for the
                                // last argument.
                                ProcessingEngine.Instance.ProcessFiles(Sources, visibleMode, false, true, false, false);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                if (ProcessingStarted.IsRunning)
                    return;
            }
            finally
            {
                ObmeRix.IncrementalProjectsToFilesMap = null;
                ObmeRix.ProjectsToIAProcessingErrorsMap = null;
            }
        }

        /// <summary>
        /// Collects analysable files under one tree node into files. A Project node is expanded
        /// through GetFilesFromProject in source mode, with true passed as its isIncremental
        /// argument. A ProjectItem that is a C++ or C# source and not yet listed is added, which
        /// ends that branch. Any other item, including a source already in the list, has its
        /// children walked recursively. Objects of any other type are ignored.
        /// </summary>
        private void WalkProjectItemTree(object CurrentItem, ref List<ProjectItem> files, bool ShowProgressDialog)
        {
            EnvDTE.Project prj = null;
            prj = CurrentItem as EnvDTE.Project;
            if (prj != null)
            {
                HierarchyFileType fileType = HierarchyFileType.CppSource;
                if (VCsProjectEngine.IsCsProject(prj))
                    fileType = HierarchyFileType.CsSource;
                GetFilesFromProject(prj, fileType, ShowProgressDialog, files, true);
                return;
            }

            EnvDTE.ProjectItem prItem = null;
            prItem = CurrentItem as EnvDTE.ProjectItem;
            if (prItem != null)
            {
                if (ObmeRix.Package.CppProjectEngineInstance.IsCPPSource(prItem) && !files.Contains(prItem))
                {
                    files.Add(prItem);
                    return;
                }
                else if (VCsProjectEngine.IsCsSourceFile(prItem) && !files.Contains(prItem))
                {
                    files.Add(prItem);
                    return;
                }
                if ((prItem.ProjectItems != null) && (prItem.ProjectItems.Count > 0))
                {
                    foreach (var currentItem in prItem.ProjectItems)
                    {
                        WalkProjectItemTree(currentItem, ref files, ShowProgressDialog);
                    }
                }
            }

        }

        /// <summary>
        /// Gathers files from one solution node. A node of a supported kind is handled as a C++ or
        /// C# project, according to fileType. Any other node is treated as a folder whose
        /// ProjectItems are searched for nested projects. Unloaded nested projects are skipped, and
        /// each other nested project is walked with the same arguments.
        /// </summary>
        public void WalkSolutionFolders(EnvDTE.Project prj, ref List<ProjectItem> files,
                                        HierarchyFileType fileType = HierarchyFileType.AllSourceFiles, 
                                        bool wholeProjectTraverse = true)
        {
            using (new TraceGuard(System.Reflection.MethodBase.GetCurrentMethod().Name, TraceEventType.Information))
            {
                if (IsProjectKindSupported(prj.Kind))
                {
                    if (fileType == HierarchyFileType.AllSourceFiles ||
                        fileType == HierarchyFileType.CppHeader ||
                        fileType == HierarchyFileType.CppSource)
                    {
                        // A C++ project is enumerated in CppSource mode even when fileType is
                        // CppHeader. The method returns here even for a project excluded from
                        // build, so the C# branch below is never reached for a C++ project.
                        if (ObmeRix.Package.CppProjectEngineInstance.IsCppProject(prj))
                        {
                            if (ProjectExcludedFromBuild(prj))
                            {
                                return;
                            }
                            IVsHierarchy hierarchy = ToHierarchy(prj);
                            EnumHierarchyItemsFlat((uint)VSConstants.VSITEMID.Root, hierarchy, 0, false,
                                        files, false, HierarchyFileType.CppSource);
                            return;
                        }
                    }

                    if (fileType == HierarchyFileType.AllSourceFiles ||
                        fileType == HierarchyFileType.CsProject ||
                        fileType == HierarchyFileType.CsSource)
                    {
                        // wholeProjectTraverse chooses CsSource, which collects every C# source,
                        // or CsProject, which stops after the first source of each project.
                        if (VCsProjectEngine.IsCsProject(prj) && !ProjectExcludedFromBuild(prj))
                        {
                            IVsHierarchy hierarchy = ToHierarchy(prj);


                            EnumHierarchyItemsFlat((uint)VSConstants.VSITEMID.Root, hierarchy, 0, false,
                                files, false, wholeProjectTraverse ? HierarchyFileType.CsSource : HierarchyFileType.CsProject);
                        }
                    }
                }
                else
                {
                    if (prj.ProjectItems != null)
                    {
                        foreach (ProjectItem pi in prj.ProjectItems)
                        {
                            EnvDTE.Project subProject = pi.Object as EnvDTE.Project;
                            if (subProject == null)
                                continue;
                            if (!ProjectUnloaded(subProject))
                            {
                                WalkSolutionFolders(subProject, ref files, fileType, wholeProjectTraverse);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Accepts only .csproj and .vcxproj paths, compared case-insensitively. A path without an
        /// extension gives false, as does one that Path.GetExtension rejects with
        /// ArgumentException.
        /// </summary>
        public static bool IsProjectPathSupported(string projectPath)
        {
            try
            {
                string fileExtention = Path.GetExtension(projectPath);
                if (string.IsNullOrEmpty(fileExtention))
                {
                    return false;
                }

                return fileExtention.Equals(".csproj", StringComparison.InvariantCultureIgnoreCase) ||
                       fileExtention.Equals(".vcxproj", StringComparison.InvariantCultureIgnoreCase);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Compares the kind GUID, braces included, case-insensitively against three fixed project
        /// kinds. These are the same GUIDs that GetFilesForAnalysisForSolution pairs with
        /// CppProject and CsProject. WalkSolutionFolders and ProcessSelectedItemsInternal treat any
        /// other kind as a container of nested projects.
        /// </summary>
        public static bool IsProjectKindSupported(string kindGuid)
        {
            if (kindGuid.ToLower().Equals("{" + "8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942".ToLower() + "}") ||
                kindGuid.ToLower().Equals("{" + "FAE04EC0-301F-11D3-BF4B-00C04F79EFBC".ToLower() + "}") ||
                kindGuid.ToLower().Equals("{" + "9A19103F-16F7-4668-BE54-9A1E7A4F7556".ToLower() + "}"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Analyses the IDE selection returned by LightweightLoad.GetSelectedItems. Like
        /// ProcessSolutionInternal, it returns at once when a run is already active.
        /// </summary>
        private void ProcessSelectedItemsInternal()
        {
            if (ProcessingStarted.IsRunning)
            {
                return;
            }


            ObmeRix.InteractiveMode = SystemInformation.UserInteractive;
            bool visibleMode = ObmeRix.InteractiveMode;

            try
            {
                using (new TraceGuard(MethodBase.GetCurrentMethod().Name, TraceEventType.Information))
                {
                    ProcessingEngine.Instance.CurrentLogIsIncremental = false;

                    if (DynamicErrorListControl.Instance != null)
                    {
                        DynamicErrorListControl.Instance.ClearErrorList();
                    }

                    using (new ProcessingStarted(false))
                    {
                        if (!BackGroundLoadingCheck())
                            return;

                        ExecuteDTECommand("ObmeRix.ShowObmeRixOutputWindow");

                        if (ProcessingEngine.Instance.NeedUpdate(false))
                            return;

                        if (Utility.IsLicenseInvalid())
                            return;

                        SaveAllFiles();
                        List<ProjectItem> SelectedFiles = new List<ProjectItem>();

                        // Cleared before collection so that configuration patterns are read fresh
                        // for this run.
                        PatternsForActiveConfigurationsCache.Clear();

                        if (IntelCPPProjectsPresentInSolution())
                        {
                            Utility.InformationMessage(Resources.IntelProjectsPresent);
                            return;
                        }

                        var selectedItems = LightweightLoad.GetSelectedItems();
                        if (selectedItems == null)
                        {
                            return;
                        }

                        // Each selected entry is either a project or a project item. A project of
                        // a supported kind is expanded in C++ or C# source mode; a supported kind
                        // that is neither adds nothing. Other projects are walked as folders
                        // unless unloaded. Source items are added once, and non-source items with
                        // children are walked. Contains checks keep the list free of duplicates
                        // when selections overlap, for example a project together with one of its
                        // files.
                        foreach (var item in selectedItems)
                        {
                            if(item.Project != null)
                            {
                                if(IsProjectKindSupported(item.Project.Kind))
                                {
                                    if (ObmeRix.Package.CppProjectEngineInstance.IsCppProject(item.Project))
                                    {
                                        GetFilesFromProject(item.Project, HierarchyFileType.CppSource, visibleMode, SelectedFiles, true);
                                    }
                                    else if (VCsProjectEngine.IsCsProject(item.Project))
                                    {
                                        GetFilesFromProject(item.Project, HierarchyFileType.CsSource, visibleMode, SelectedFiles, true);
                                    }
                                }
                                else
                                {
                                    if (item.Project.ProjectItems != null)
                                    {
                                        if (!ProjectUnloaded(item.Project))
                                        {
                                            WalkSolutionFolders(item.Project, ref SelectedFiles);
                                        }
                                        TraceGuard.TraceMessage(
                                            "#D118DD8#-2 WalkSolutionFolders: Total files " + SelectedFiles.Count,
                                            TraceEventType.Information); 
                                    }
                                    continue;
                                }
                            }
                            else if(item.ProjectItem != null)
                            {
                                if (ObmeRix.Package.CppProjectEngineInstance.IsCPPSource(item.ProjectItem))
                                {
                                    if (!SelectedFiles.Contains(item.ProjectItem))
                                        SelectedFiles.Add(item.ProjectItem);
                                }
                                else if (VCsProjectEngine.IsCsSourceFile(item.ProjectItem))
                                {
                                    if (!SelectedFiles.Contains(item.ProjectItem))
                                        SelectedFiles.Add(item.ProjectItem);
                                }
                                else if (item.ProjectItem.ProjectItems != null && item.ProjectItem.ProjectItems.Count > 0)
                                {
                                    WalkProjectItemTree(item.ProjectItem, ref SelectedFiles, visibleMode);
                                }
                            }
                        }

                        if (SelectedFiles.Count == 0)
                        {
                            Utility.WarningMessage(Resources.CheckableFilesNotFoundVisualCpp);
                            return;
                        }

                        // The static isClIncludeCpp flag records whether any collected item has
                        // the CLInclude item type. The message is informational, and the run
                        // continues with the collected list.
                        isClIncludeCpp = SelectedFiles.Where((file) => ObmeRix.Package.CppProjectEngineInstance.IsCLIncludeCppItemType(file)).Any();
                        if (isClIncludeCpp)
                        {
                            Utility.InformationMessage(Resources.WrongCppSourceItemType);
                        }

                        PreprocessorEnum preprocessor = GetCurrentPreprocessor();

                        bool UseClangToBuild = false;

                        if (preprocessor == PreprocessorEnum.VisualCPPAfterClang) {
                            UseClangToBuild = true;
                            preprocessor = PreprocessorEnum.Clang;
                        }

                        // Items are created per file (addAsProjects false), so only the chosen
                        // files are analysed, not whole projects.
                        List<IProcessableItem> Sources = CreateSpecificProjectItems(SelectedFiles, preprocessor);

                        ProcessingEngine.Instance.ProcessFiles(Sources, visibleMode, false, false, false, false);
                    }
                }
            }
            catch (COMException comException)
            {
                if (!VisualStudioWantShutdown())
                {
                    TraceGuard.TraceMessage("COM exception was encountered.", TraceEventType.Verbose);
                    TraceGuard.TraceMessage(comException.ToString(), TraceEventType.Verbose);

                    if (visibleMode)
                        ProcessingEngine.Instance.FinishProjectProgressDialog();

                    Utility.ErrorMessage(
                        Resources.ComInteropException,
                        EnvironmentUtils.GetAppName()
                    );
                }
            }
            catch (Microsoft.Build.Exceptions.InvalidProjectFileException ex)
            {
                // An invalid project file is logged to the error list instead of being shown as a
                // dialog.
                if (!VisualStudioWantShutdown())
                {
                    if (visibleMode)
                        ProcessingEngine.Instance.FinishProjectProgressDialog();

                    Utility.LogMessageFromExtension(string.Empty, ex.Message, string.Empty);
                }
            }
            catch (Exception ex)
            {
                if (!VisualStudioWantShutdown())
                {
                    if (visibleMode)
                        ProcessingEngine.Instance.FinishProjectProgressDialog();

                    Utility.ProcessInternalError(ex, ProcessingEngine.PluginInstance.GetProjectGroupFilename());
                }
            }

        }

        public bool BackGroundLoadingCheck()
        {
            return true;
        }

        /// <summary>
        /// Analyses one project. Interactive mode is read before the try block, so visibleMode is
        /// available to the catch handlers.
        /// </summary>
        private void ProcessCurrentProjectInternal()
        {
            ObmeRix.InteractiveMode = SystemInformation.UserInteractive;
            bool visibleMode = ObmeRix.InteractiveMode;

            try
            {
                using (new TraceGuard(MethodBase.GetCurrentMethod().Name, TraceEventType.Information))
                {
                    ProcessingEngine.Instance.CurrentLogIsIncremental = false;

                    if (DynamicErrorListControl.Instance != null)
                    {
                        DynamicErrorListControl.Instance.ClearErrorList();
                    }

                    using (new ProcessingStarted(false))
                    {
                        if (!BackGroundLoadingCheck())
                            return;

                        ExecuteDTECommand("ObmeRix.ShowObmeRixOutputWindow");

                        if (ProcessingEngine.Instance.NeedUpdate(false))
                            return;

                        if (Utility.IsLicenseInvalid())
                            return;

                        if (IntelCPPProjectsPresentInSolution())
                        {
                            Utility.InformationMessage(Resources.IntelProjectsPresent);
                            return;
                        }

                        // The project comes from the active document, with the first selected
                        // project as fallback. If neither is found the run ends silently, before
                        // any file is saved.
                        EnvDTE.Project project = LightweightLoad.GetProjectForDocument(ObmeRix.IDEActiveDocument);
                        if (project == null)
                        {
                            project = LightweightLoad.GetFirstSelectedProject();
                            if (project == null)
                            {
                                return;
                            }
                        }

                        SaveAllFiles();
                        if (!IsProjectKindSupported(project.Kind))
                        {
                            Utility.InformationMessage(Resources.ProjectTypeNotSupported);
                            return;
                        }
                        List<ProjectItem> files = new List<ProjectItem>();

                        // A C# project is collected in CsSource mode; every other supported kind
                        // goes through CppSource mode.
                        HierarchyFileType HierFileType = HierarchyFileType.CppSource;
                        if(VCsProjectEngine.IsCsProject(project)) {
                            HierFileType = HierarchyFileType.CsSource;
                        }

                        GetFilesFromProject(project, HierFileType, visibleMode, files);
                        if (files.Count == 0)
                        {
                            Utility.WarningMessage(Resources.CheckableFilesNotFoundVisualCpp);
                            return;
                        }

                        isClIncludeCpp = files.Where((file) => ObmeRix.Package.CppProjectEngineInstance.IsCLIncludeCppItemType(file)).Any();
                        if (isClIncludeCpp)
                        {
                            Utility.InformationMessage(Resources.WrongCppSourceItemType);
                        }

                        PreprocessorEnum preprocessor = GetCurrentPreprocessor();
                        bool UseClangToBuild = false;

                        if (preprocessor == PreprocessorEnum.VisualCPPAfterClang) {
                            UseClangToBuild = true;
                            preprocessor = PreprocessorEnum.Clang;
                        }

                        List<IProcessableItem> Sources = CreateSpecificProjectItems(files, preprocessor);

                        ProcessingEngine.Instance.ProcessFiles(Sources, visibleMode, false, false, false, false);
                    }
                }
            }
            catch (COMException e)
            {
                if (!VisualStudioWantShutdown())
                {
                    TraceGuard.TraceMessage("COM exception was encountered.", TraceEventType.Verbose);
                    TraceGuard.TraceMessage(e.ToString(), TraceEventType.Verbose);
                    Utility.ErrorMessage(
                        Resources.ComInteropException,
                        EnvironmentUtils.GetAppName()
                    );
                }
            }
            catch (Exception ex)
            {
                // Unlike in the COM handler, the progress dialog is finished here even while the
                // IDE is shutting down.
                if (visibleMode)
                    ProcessingEngine.Instance.FinishProjectProgressDialog();

                if (!VisualStudioWantShutdown())
                {
                    Utility.ProcessInternalError(ex, ProcessingEngine.PluginInstance.GetProjectGroupFilename());
                }
            }
        }
        /// <summary>
        /// Entry point for the active file. Here the FIPS check comes second, before the folder
        /// view, log-modification and IsUnrealEngineSolution checks. The work continues in
        /// ProcessCurrentFileInternal on an STA thread.
        /// </summary>
        public void ProcessCurrentFile()
        {


            if (SettingsManager.Instance.Settings.IntermodularAnalysisCpp &&
                SettingsManager.Instance.Settings.IncrementalAnalysis)
            {
                Utility.WarningMessage(Resources.ErrorIntermodularModWithIncrementalAnalysis);
                return;
            }

            if (EnvironmentUtils.HasFIPSException)
            {
                DynamicErrorListControl.Instance.ClearErrorList();
                Utility.LogMessageFromExtension(
                    string.Empty,
                    string.Format(Resources.EnabledFIPSSecurityPolicy, string.Empty),
                    string.Empty,
                    string.Empty,
                    0u,
                    true);
                return;
            }

            if (ObmeRix.Package.CheckFolderViewMode())
            {
                return;
            }

            if (ProcessingEngine.Instance.LogModificationCheck(
                ProcessingEngine.LogModificationCheckType.OnFileProcessing) == false)
            {
                return;
            }

            if (Utility.IsUnrealEngineSolution())
            {
                Utility.ShowPVSStudioPluginNotSuppportAnalysisUEProjectsMessage();
                return;
            }

            Utility.RunCommandInThread(
                new ThreadStart(ProcessCurrentFileInternal),
                ApartmentState.STA
            );
        }

        /// <summary>
        /// Uses the same guard order as ProcessCurrentProject and then starts
        /// ProcessOpenFilesInternal on an STA thread.
        /// </summary>
        public void ProcessOpenFiles()
        {
            if (SettingsManager.Instance.Settings.IntermodularAnalysisCpp &&
                SettingsManager.Instance.Settings.IncrementalAnalysis)
            {
                Utility.WarningMessage(Resources.ErrorIntermodularModWithIncrementalAnalysis);
                return;
            }

            if (ObmeRix.Package.CheckFolderViewMode())
            {
                return;
            }

            if (ProcessingEngine.Instance.LogModificationCheck(
                ProcessingEngine.LogModificationCheckType.OnFileProcessing) == false)
            {
                return;
            }

            if (Utility.IsUnrealEngineSolution())
            {
                Utility.ShowPVSStudioPluginNotSuppportAnalysisUEProjectsMessage();
                return;
            }

            if (EnvironmentUtils.HasFIPSException)
            {
                DynamicErrorListControl.Instance.ClearErrorList();
                Utility.LogMessageFromExtension(
                    string.Empty,
                    string.Format(Resources.EnabledFIPSSecurityPolicy, string.Empty),
                    string.Empty,
                    string.Empty,
                    0u,
                    true);
                return;
            }
            Utility.RunCommandInThread(
                    new ThreadStart(ProcessOpenFilesInternal),
                    ApartmentState.STA
                );
        }

        /// <summary>
        /// Analyses files open in visible document windows. The error list is cleared only after
        /// collection, and SaveAllFiles runs just before items are created, later than in the other
        /// runs.
        /// </summary>
        private void ProcessOpenFilesInternal()
        {
            try
            {
                using (new TraceGuard(MethodBase.GetCurrentMethod().Name, TraceEventType.Information))
                {
                    using (new ProcessingStarted(false))
                    {
                        if (!BackGroundLoadingCheck())
                            return;

                        ExecuteDTECommand("ObmeRix.ShowObmeRixOutputWindow");

                        if (ProcessingEngine.Instance.NeedUpdate(false))
                            return;

                        if (Utility.IsLicenseInvalid())
                            return;

                        if (IntelCPPProjectsPresentInSolution())
                        {
                            Utility.InformationMessage(Resources.IntelProjectsPresent);
                            return;
                        }

                        ProcessingEngine.Instance.CurrentLogIsIncremental = false;
                        ObmeRix.InteractiveMode = SystemInformation.UserInteractive;
                        bool visibleMode = ObmeRix.InteractiveMode;

                        bool wrongItemTypesWereFound = false;

                        List<ProjectItem> files = new List<ProjectItem>();
                        if (ObmeRix.DTE.Documents != null)
                        {
                            PatternsForActiveConfigurationsCache.Clear();
                            // Only documents whose active window is visible are considered, and
                            // each must map to a project item and pass
                            // StandAloneProjectItemCanBeVerified. A CLInclude item is noted for
                            // the message below even though that filter rejects it.
                            foreach (EnvDTE.Document doc in ObmeRix.DTE.Documents)
                            {
                                if (doc.ActiveWindow != null && doc.ActiveWindow.Visible)
                                {
                                    ProjectItem projectItem = LightweightLoad.GetProjectItemForDocument(doc);
                                    if (projectItem != null)
                                    {
                                        if (ObmeRix.Package.CppProjectEngineInstance.IsCLIncludeCppItemType(projectItem))
                                        {
                                            wrongItemTypesWereFound = true;
                                        }
                                        if (StandAloneProjectItemCanBeVerified(projectItem))
                                        {
                                            files.Add(projectItem);
                                        }
                                    }
                                }
                            }
                        }

                        // The two messages are exclusive. When a CLInclude item was seen, the
                        // information message is shown and the run goes on; otherwise an empty
                        // list ends the run with NoFilesOpenInIDE.
                        if (wrongItemTypesWereFound)
                        {
                            Utility.InformationMessage(Resources.WrongCppSourceItemType);
                        }
                        else if (files.Count == 0)
                        {
                            Utility.InformationMessage(Resources.NoFilesOpenInIDE);
                            return;
                        }

                        if (DynamicErrorListControl.Instance != null)
                        {
                            DynamicErrorListControl.Instance.ClearErrorList();
                        }

                        PreprocessorEnum preprocessor = GetCurrentPreprocessor();

                        bool UseClangToBuild = false;

                        if (preprocessor == PreprocessorEnum.VisualCPPAfterClang) {
                            UseClangToBuild = true;
                            preprocessor = PreprocessorEnum.Clang;
                        }

                        SaveAllFiles();
                        List<IProcessableItem> Sources = CreateSpecificProjectItems(files, preprocessor);
                        ProcessingEngine.Instance.ProcessFiles(Sources, visibleMode, false, false, false, false);
                    }
                }
            }
            catch (COMException comException)
            {
                TraceGuard.TraceMessage("COM exception was encountered.", TraceEventType.Verbose);
                TraceGuard.TraceMessage(comException.ToString(), TraceEventType.Verbose);
                
                Utility.ErrorMessage(
                    Resources.ComInteropException,
                    EnvironmentUtils.GetAppName()
                );
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
        }
        /// <summary>
        /// Maps project items to IProcessableItem wrappers. An item counts as C++ if it is a C++
        /// source or belongs to a C++ project, and this test wins when both languages apply;
        /// otherwise the same pair of tests decides C#. With addAsProjects, the C++ wrapper is
        /// still built from the file, while the C# one is built from its containing project. Items
        /// matching neither test are traced as warnings and dropped, so the result can be shorter
        /// than the input.
        /// </summary>
        private List<IProcessableItem> CreateSpecificProjectItems(IEnumerable<ProjectItem> items, PreprocessorEnum preprocessor, bool addAsProjects = false)
        {
            var Sources = new List<IProcessableItem>();
            foreach (var file in items)
            {
                if (ObmeRix.Package.CppProjectEngineInstance.IsCPPSource(file) ||
                    ObmeRix.Package.CppProjectEngineInstance.IsCppProject(file.ContainingProject))
                {
                    Sources.Add(addAsProjects ? new VsPkgCppProject(file) : (IProcessableItem)new VSPkgCppProjectItem(file));
                }
                else if (VCsProjectEngine.IsCsSourceFile(file) ||
                    VCsProjectEngine.IsCsProject(file.ContainingProject)) 
                {
                    Sources.Add(addAsProjects ? new VsPkgCsProject(file.ContainingProject) : (IProcessableItem)new VsPkgCsProjectItem(file));
                }
                else
                {
                    TraceGuard.TraceMessage("Unexpected 'ProjectItem': " + file.Name, TraceEventType.Warning);
                }
            }
            return Sources;
        }
        /// <summary>
        /// Filter for open files. It rejects items whose project has either of two fixed kind GUIDs
        /// or an unsupported kind, non-C# items failing IsCompilerRight, C++ headers, CLInclude
        /// items, and anything that is neither a C++ nor a C# source. An item is accepted only when
        /// every test passes.
        /// </summary>
        private bool StandAloneProjectItemCanBeVerified(ProjectItem item)
        {
            if (item.ContainingProject.Kind.Equals("{66A2671D-8FB5-11D2-AA7E-00C04F688DDE}") ||
                item.ContainingProject.Kind.Equals("{66A26720-8FB5-11D2-AA7E-00C04F688DDE}") ||
                !IsProjectKindSupported(item.ContainingProject.Kind)
                )
            {
                return false;
            }
            if (!VCsProjectEngine.IsCsSourceFile(item) && !ObmeRix.Package.CppProjectEngineInstance.IsCompilerRight(item))
            {
                return false;
            }
            if (ObmeRix.Package.CppProjectEngineInstance.IsCPPHeader(item))
            {
                return false;
            }
            if (ObmeRix.Package.CppProjectEngineInstance.IsCLIncludeCppItemType(item))
            {
                return false;
            }
            if (!ObmeRix.Package.CppProjectEngineInstance.IsCPPSource(item) && !VCsProjectEngine.IsCsSourceFile(item))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Analyses the single current file. Each rejection shows its own message, and header or
        /// CLInclude files get a warning instead of analysis.
        /// </summary>
        private void ProcessCurrentFileInternal()
        {
            ProcessingEngine.Instance.CurrentLogIsIncremental = false;
            ObmeRix.InteractiveMode = SystemInformation.UserInteractive;
            bool visibleMode = ObmeRix.InteractiveMode;

            ProjectItem currentItem = null;
            try
            {
                using (new TraceGuard(MethodBase.GetCurrentMethod().Name, TraceEventType.Information))
                {
                    if (!BackGroundLoadingCheck())
                        return;

                    // GetCurrentFile prefers the active document and falls back to the first
                    // selected item. A null result ends the run before the ProcessingStarted scope
                    // is opened.
                    currentItem = GetCurrentFile();
                    if (currentItem == null)
                    {
                        Utility.WarningMessage(Resources.CurrentFileInNotVisualCPP);
                        return;
                    }

                    if (DynamicErrorListControl.Instance != null)
                    {
                        DynamicErrorListControl.Instance.ClearErrorList();
                    }

                    using (new ProcessingStarted(false))
                    {
                        ExecuteDTECommand("ObmeRix.ShowObmeRixOutputWindow");

                        if (ProcessingEngine.Instance.NeedUpdate(false))
                            return;

                        if (Utility.IsLicenseInvalid())
                            return;

                        if (IntelCPPProjectsPresentInSolution())
                        {
                            Utility.InformationMessage(Resources.IntelProjectsPresent);
                            return;
                        }

                        PatternsForActiveConfigurationsCache.Clear();

                        // Cancel has already shown the install message, so returning here skips
                        // the remaining checks.
                        DialogResult CanCheckProject = CanCheckCppProject(currentItem.ContainingProject);
                        if (CanCheckProject == DialogResult.Cancel)
                        {
                            return;
                        }

                        // The two fixed kind GUIDs rejected here are the same ones
                        // StandAloneProjectItemCanBeVerified rejects; for the current file they
                        // produce the CurrentFileIsNotInSolution message.
                        if (currentItem.ContainingProject.Kind.Equals("{66A2671D-8FB5-11D2-AA7E-00C04F688DDE}") ||
                            currentItem.ContainingProject.Kind.Equals("{66A26720-8FB5-11D2-AA7E-00C04F688DDE}"))
                        {
                            Utility.InformationMessage(Resources.CurrentFileIsNotInSolution);
                            return;
                        }

                        if (!IsProjectKindSupported(currentItem.ContainingProject.Kind))
                        {
                            Utility.InformationMessage(Resources.CurrentFileInNotVisualCPP);
                            return;
                        }

                        if (!VCsProjectEngine.IsCsSourceFile(currentItem) && !ObmeRix.Package.CppProjectEngineInstance.IsCompilerRight(currentItem))
                        {
                            Utility.InformationMessage(Resources.CurrentFileInNotVisualCPP);
                            return;
                        }

                        // The branches are ordered: a header is reported before the CLInclude
                        // test, and only a file that is neither reaches the source test. Anything
                        // left gets the no-checkable-files warning.
                        if (ObmeRix.Package.CppProjectEngineInstance.IsCPPHeader(currentItem))
                        {
                            Utility.WarningMessage(Resources.CannotProcessHeaderFile);
                        }
                        else if (ObmeRix.Package.CppProjectEngineInstance.IsCLIncludeCppItemType(currentItem))
                        {
                            Utility.WarningMessage(Resources.WrongItemType);
                        }
                        else if (ObmeRix.Package.CppProjectEngineInstance.IsCPPSource(currentItem) || VCsProjectEngine.IsCsSourceFile(currentItem))
                        {
                            if (CanCheckProject == DialogResult.Yes)
                            {
                                PreprocessorEnum preprocessor = GetCurrentPreprocessor();
                                bool UseClangToBuild = false;

                                if (preprocessor == PreprocessorEnum.VisualCPPAfterClang) {
                                    UseClangToBuild = true;
                                    preprocessor = PreprocessorEnum.Clang;
                                }

                                SaveAllFiles();
                                List<IProcessableItem> Sources = CreateSpecificProjectItems(new List<ProjectItem> { currentItem}, preprocessor);
                                ProcessingEngine.Instance.ProcessFiles(Sources, visibleMode, false, false, false, false);

                            }
                        }
                        else
                        {
                            Utility.WarningMessage(Resources.CheckableFilesNotFoundVisualCpp);
                        }
                    }
                }
            }
            catch (Microsoft.Build.Exceptions.InvalidProjectFileException ex)
            {
                Utility.LogMessageFromExtension(string.Empty, ex.Message, string.Empty);
            }
            catch (COMException e)
            {
                TraceGuard.TraceMessage("COM exception was encountered.", TraceEventType.Verbose);
                TraceGuard.TraceMessage(e.ToString(), TraceEventType.Verbose);
                
                Utility.ErrorMessage(
                    Resources.ComInteropException,
                    EnvironmentUtils.GetAppName()
                );
            }
            catch (Exception ex)
            {
                // When the item was resolved, the error is reported with its project, file,
                // platform and configuration through ProcessProjectItemError; otherwise it is
                // reported as a plain internal error.
                if (currentItem != null)
                {
                    ProcessProjectItemError(ex, currentItem);
                }
                else
                {
                    Utility.ProcessInternalError(ex);
                }
            }
        }

        public ProjectItem GetCurrentFile()
        {
            // Returns null when neither the active document nor the selection resolves to a
            // project item.
            ProjectItem projectItem = LightweightLoad.GetProjectItemForDocument(ObmeRix.IDEActiveDocument);
            if (projectItem == null)
            {
                projectItem = LightweightLoad.GetFirstSelectedProjectItem();                
            }
            return projectItem;
        }

        /// <summary>
        /// does returns a Microsoft.VisualStudio.VSConstants.VSITEMID as pvar? seems its longer on x64
        /// </summary>
        public uint GetItemId(object pvar)
        {
            // Hierarchy properties arrive as boxed numbers of varying width, and each is converted
            // to uint. A boxed int -1 becomes 0xFFFFFFFF, which equals VSConstants.VSITEMID_NIL
            // and ends the caller's sibling loop. A long keeps only its low 32 bits. Null and any
            // other type also yield VSITEMID_NIL, which stops enumeration at that level.
            if (pvar == null) return VSConstants.VSITEMID_NIL;
            if (pvar is int) return (uint)((int)pvar);
            if (pvar is uint) return (uint)pvar;
            if (pvar is short) return (uint)((short)pvar);
            if (pvar is ushort) return (ushort)pvar;
            if (pvar is long) return (uint)((long)pvar);
            return VSConstants.VSITEMID_NIL;
        }

        /// <summary>
        /// Returns true as soon as the solution enumerates one loaded project matching the fixed
        /// type GUID below. A missing solution service, a failed enumeration or no such project
        /// gives false. Several runs stop with an information message when it is true.
        /// </summary>
        public bool IntelCPPProjectsPresentInSolution()
        {
            IVsSolution solution = ObmeRix._IVsSolution;
            if (solution != null)
            {
                IEnumHierarchies ppEnum = null;

                Guid projectTypeGuid = Guid.Empty;
                Guid projectGUID = new Guid("EAF909A5-FA59-4C3D-9431-0FCC20D5BCF9");

                int hr = solution.GetProjectEnum(
                    (uint)(__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION | __VSENUMPROJFLAGS.EPF_MATCHTYPE),
                    ref projectGUID, out ppEnum);

                if (hr == VSConstants.S_OK)
                {
                    if (ppEnum != null)
                    {
                        uint fetched;

                        IVsHierarchy[] hierarchies = new IVsHierarchy[1];
                        while (ppEnum.Next(1, hierarchies, out fetched) == VSConstants.S_OK && (fetched == 1))
                        {
                            if (hierarchies[0] != null)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            else return false;
        }

        /// <summary>
        /// Starts a hierarchy walk with a fresh skip flag, so an early stop in one call never
        /// carries over into the next.
        /// </summary>
        public void EnumHierarchyItemsFlat(
            uint itemid, IVsHierarchy hierarchy, int recursionLevel, bool visibleNodesOnly,
            List<ProjectItem> files, bool showProgressDialog,
            HierarchyFileType itemTypeToSearchFor)
        {
            bool breakdown = false;
            EnumHierarchyItemsFlatInternal(itemid, hierarchy, recursionLevel, visibleNodesOnly,
                    files, showProgressDialog, itemTypeToSearchFor, ref breakdown);
        }

        /// <summary>
        /// Depth-first walk of one hierarchy node and its children. A node whose automation object
        /// is a ProjectItem is tested against itemTypeToSearchFor and, on a match, appended once to
        /// files. A node whose automation object is a Project marks a project boundary: it advances
        /// the progress dialog, may be skipped whole, and is where the shared skip flag is reset.
        /// Children are reached through first-child and next-sibling properties, limited to visible
        /// nodes when visibleNodesOnly is set.
        /// </summary>
        private void EnumHierarchyItemsFlatInternal(
            uint itemid, IVsHierarchy hierarchy, int recursionLevel, bool visibleNodesOnly,
            List<ProjectItem> files, bool showProgressDialog,
            HierarchyFileType itemTypeToSearchFor, ref bool skipToProjectLevel)
        {
            using (new TraceGuard(System.Reflection.MethodBase.GetCurrentMethod().Name, TraceEventType.Information))
            {
                if (hierarchy == null)
                    return;

                int hr;
                object pvarProp;
                bool isFile = false;
                bool isNeedProjectCheck = false;

                hr = hierarchy.GetProperty(itemid, (int)__VSHPROPID.VSHPROPID_ExtObject, out pvarProp);

                ProjectItem oLeaf = pvarProp as ProjectItem;
                if (oLeaf != null)
                {
                    switch (itemTypeToSearchFor)
                    {
                        // CppSource mode collects every source. A COM failure while testing an
                        // item is logged and sets the skip flag, which abandons the rest of the
                        // enclosing project.
                        case HierarchyFileType.CppSource:
                            try
                            {
                                if (ObmeRix.Package.CppProjectEngineInstance.IsCPPSource(oLeaf))
                                {
                                    isFile = true;
                                    if (!files.Contains(oLeaf))
                                    {
                                        files.Add(oLeaf);
                                    }
                                }
                            }
                            catch (COMException comException)
                            {
                                TraceGuard.TraceMessage("COM exception was encountered on cheking item type.", TraceEventType.Verbose);
                                TraceGuard.TraceMessage(comException.ToString(), TraceEventType.Verbose);
                                Utility.LogMessageFromExtensionInBackground(string.Empty, string.Format(Resources.COMExceptionMessage, oLeaf.Name, comException.Message), string.Empty);
                                skipToProjectLevel = true;
                            }
                            break;
                        case HierarchyFileType.CppProject:
                            try
                            {
                                if (ObmeRix.Package.CppProjectEngineInstance.IsCPPSource(oLeaf))
                                {
                                    isFile = true;
                                    if (!files.Contains(oLeaf))
                                    {
                                        files.Add(oLeaf);
                                    }
                                    // Stops after the first match: the flag makes every ancestor
                                    // return until the enclosing project node clears it. Example:
                                    // project P contains folder F with a.cpp and b.cpp. a.cpp is
                                    // added and sets the flag. F sees the flag and returns with it
                                    // still set. P resets it, because it is a project node, and
                                    // returns. b.cpp is never visited, and P contributes only
                                    // a.cpp.
                                    skipToProjectLevel = true;
                                    return;
                                }
                            }
                            catch (COMException comException)
                            {
                                TraceGuard.TraceMessage("COM exception was encountered on cheking item type.", TraceEventType.Verbose);
                                TraceGuard.TraceMessage(comException.ToString(), TraceEventType.Verbose);
                                Utility.LogMessageFromExtensionInBackground(string.Empty, string.Format(Resources.COMExceptionMessage, oLeaf.Name, comException.Message), string.Empty);
                                skipToProjectLevel = true;
                            }
                            break;                   
                        // Header mode collects headers and CLInclude items alike.
                        case HierarchyFileType.CppHeader:
                            if (ObmeRix.Package.CppProjectEngineInstance.IsCPPHeader(oLeaf) ||
                                ObmeRix.Package.CppProjectEngineInstance.IsCLIncludeCppItemType(oLeaf))
                            {
                                isFile = true;
                                if (!files.Contains(oLeaf))
                                {
                                    files.Add(oLeaf);
                                }
                            }
                            break;
                        case HierarchyFileType.CsSource:
                            if (VCsProjectEngine.IsCsSourceFile(oLeaf))
                            {
                                isFile = true;
                                if (!files.Contains(oLeaf))
                                {
                                    files.Add(oLeaf);
                                }
                            }
                            break;
                        // Applies the same per-project stop as CppProject, but the item must be a
                        // C# source inside a C# project.
                        case HierarchyFileType.CsProject:
                            if (VCsProjectEngine.IsCsSourceFile(oLeaf) && VCsProjectEngine.IsCsProject(oLeaf.ContainingProject))
                            {
                                isFile = true;
                                if (!files.Contains(oLeaf))
                                {
                                    files.Add(oLeaf);
                                }
                                skipToProjectLevel = true;
                                return;
                            }
                            break;
                        // Solution-items mode matches on a fixed ProjectItem kind GUID rather than
                        // on a file-type test.
                        case HierarchyFileType.SolutionItems:
                            if (oLeaf.Kind == "{66A26722-8FB5-11D2-AA7E-00C04F688DDE}")
                            {
                                isFile = true;
                                if (!files.Contains(oLeaf))
                                {
                                    files.Add(oLeaf);
                                }
                            }
                            break;
                        case HierarchyFileType.NonBuildableItems:
                            if (ObmeRix.Package.CppProjectEngineInstance.IsCppNonBuildabaleFile(oLeaf))
                            {
                                isFile = true;
                                if (!files.Contains(oLeaf))
                                {
                                    files.Add(oLeaf);
                                }
                            }
                            break;
                        // AllSourceFiles is the only enum value that reaches this default.
                        default:
                            throw new ObmeRixException("Incorrect hierarchy item type.");
                    }
                }

                if (!isFile)
                {
                    // Reached for any node that is not a collected file. A Project node is checked
                    // before its children are visited. If CanCheckCppProject does not answer Yes,
                    // or the project is excluded from build outside SolutionItems mode, the whole
                    // subtree is skipped. isNeedProjectCheck marks this frame as the level that
                    // resets the skip flag.
                    Project _prj = pvarProp as Project;
                    if (_prj != null)
                    {
                        if (showProgressDialog)
                        {
                            ProcessingEngine.Instance.PerformProjectProgressDialogStep(1, _prj.FullName);
                        }

                        DialogResult Result = ObmeRix.AppInstance.CanCheckCppProject(_prj);
                        if (Result != DialogResult.Yes ||
                            ((itemTypeToSearchFor != HierarchyFileType.SolutionItems) && ObmeRix.AppInstance.ProjectExcludedFromBuild(_prj))
                            )
                        {
                            return;
                        }
                        isNeedProjectCheck = true;
                    }
                }

                recursionLevel++;

                hr = hierarchy.GetProperty(itemid, visibleNodesOnly ? (int)__VSHPROPID.VSHPROPID_FirstVisibleChild :
                       (int)__VSHPROPID.VSHPROPID_FirstChild, out pvarProp);

                // ThrowOnFailure throws only for failure HRESULTs. A success code other than S_OK,
                // such as S_FALSE, passes it and is then skipped by the S_OK test, so none of the
                // node's children are visited.
                ErrorHandler.ThrowOnFailure(hr);

                if (hr == VSConstants.S_OK)
                {
                    try
                    {
                        uint itemidChild = ObmeRix.AppInstance.GetItemId(pvarProp);
                        while (itemidChild != VSConstants.VSITEMID_NIL)
                        {
                            EnumHierarchyItemsFlatInternal(itemidChild, hierarchy, recursionLevel, visibleNodesOnly, files,
                                showProgressDialog, itemTypeToSearchFor, ref skipToProjectLevel);

                            // A frame that is not a project boundary returns with the flag still
                            // set, so the stop travels upward. The project frame clears the flag
                            // and returns, which ends the walk of that project.
                            if (skipToProjectLevel)
                            {
                                if (isNeedProjectCheck)
                                    skipToProjectLevel = false;
                                return;
                            }
                            hr = hierarchy.GetProperty(itemidChild, visibleNodesOnly ? (int)__VSHPROPID.VSHPROPID_NextVisibleSibling :
                                    (int)__VSHPROPID.VSHPROPID_NextSibling, out pvarProp);

                            // A failing sibling lookup throws, while a non-failing code other than
                            // S_OK ends the loop at this level.
                            if (hr == VSConstants.S_OK)
                            {
                                itemidChild = ObmeRix.AppInstance.GetItemId(pvarProp);
                            }
                            else
                            {
                                ErrorHandler.ThrowOnFailure(hr);
                                break;
                            }
                        }
                    }
                    catch (Microsoft.Build.Exceptions.InvalidProjectFileException ex)
                    {
                        // An invalid project file met while walking children is logged to the
                        // error list, and the rest of this level is skipped; the caller's walk
                        // continues.
                        Utility.LogMessageFromExtension(string.Empty, ex.Message, string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the files of one project in the given mode. With showProgressDialog, a one-step
        /// progress dialog is created before the walk and finished after it; isIncremental is used
        /// only for creating that dialog. The configuration pattern cache is cleared first. files
        /// can stay unchanged, for example when ToHierarchy gives null for an unloaded project.
        /// </summary>
        public void GetFilesFromProject(
            EnvDTE.Project project, HierarchyFileType type, bool showProgressDialog, List<ProjectItem> files, bool isIncremental = false)
        {
            if (showProgressDialog)
            {
                ProcessingEngine.Instance.CreateThreadAndProjectProgressDialog(isIncremental);
                ProcessingEngine.Instance.SetProjectProgressDialogCount(1);
            }

            IVsHierarchy hierarchy = ToHierarchy(project);

            PatternsForActiveConfigurationsCache.Clear();
            EnumHierarchyItemsFlat((uint)VSConstants.VSITEMID.Root, hierarchy, 0, false,
                    files, showProgressDialog, type);
            TraceGuard.TraceMessage(
                "#D118DD8#-1 EnumHierarchyItemsFlat: Total files " + files.Count,
                TraceEventType.Information);

            if (showProgressDialog)
                ProcessingEngine.Instance.FinishProjectProgressDialog();
        }

        /// <summary>
        /// Get all sources only for Native or Managed projects
        /// </summary>
        /// <param name="itemType">Project kind to collect files for, or AllSourceFiles for all source projects</param>
        public bool GetFilesForAnalysisForSolution(List<ProjectItem> files, bool ShowProgressDialog, 
            HierarchyFileType itemType = HierarchyFileType.AllSourceFiles)
        {
            // Walks every loaded project whose type GUID matches one of four fixed entries, each
            // paired with the walk mode used for it. false tells the caller to stop: it comes from
            // a non-COM failure in one project or from a close request in the progress dialog.
            // true is returned even when the solution service is missing and nothing was
            // collected.
            IVsSolution solution = ObmeRix._IVsSolution;

            if (solution != null)
            {
                IEnumHierarchies ppEnum = null;

                Guid projectTypeGuid = (default(Guid));

                //Available kind of projects DO NOT check shared project here
                List<Tuple<Guid, HierarchyFileType>> guids = new List<Tuple<Guid,HierarchyFileType>>();
                guids.Add(new Tuple<Guid, HierarchyFileType>(new Guid("8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942"),
                    HierarchyFileType.CppProject));
                guids.Add(new Tuple<Guid, HierarchyFileType>(new Guid("FAE04EC0-301F-11D3-BF4B-00C04F79EFBC"),
                    HierarchyFileType.CsProject));
                guids.Add(new Tuple<Guid, HierarchyFileType>(new Guid("9A19103F-16F7-4668-BE54-9A1E7A4F7556"),
                    HierarchyFileType.CsProject));
                guids.Add(new Tuple<Guid, HierarchyFileType>(new Guid("2150E333-8FDC-42A3-9474-1A3956D46DE8"),
                    HierarchyFileType.SolutionItems));

                foreach (var projectType in guids)
                {
                    Guid guid = projectType.Item1;
                    HierarchyFileType fileType = projectType.Item2;
                    if(itemType == HierarchyFileType.AllSourceFiles || itemType == fileType)
                    {
                        // Because && binds tighter than ||, an entry is used unless it is the
                        // SolutionItems entry under an AllSourceFiles request. Trace: itemType
                        // AllSourceFiles uses the three project entries and skips SolutionItems;
                        // itemType SolutionItems uses only the fourth entry; itemType CsProject
                        // uses the two CsProject entries.
                        if (fileType != HierarchyFileType.NonBuildableItems && fileType != HierarchyFileType.SolutionItems ||
                            itemType != HierarchyFileType.AllSourceFiles ) // NonBuildableItems are added for all cases excluding AllSourceFiles
                        {
                            projectTypeGuid = guid;
                            int hr = solution.GetProjectEnum((uint)(__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION | __VSENUMPROJFLAGS.EPF_MATCHTYPE),
                                ref projectTypeGuid, out ppEnum);

                            ErrorHandler.ThrowOnFailure(hr);
                            if (hr == VSConstants.S_OK)
                            {
                                if (ppEnum != null)
                                {
                                    uint fetched;

                                    IVsHierarchy[] hierarchies = new IVsHierarchy[1];

                                    // The cache is cleared once per project type, before that
                                    // type's projects are walked.
                                    PatternsForActiveConfigurationsCache.Clear();

                                    while (ppEnum.Next(1, hierarchies, out fetched) == VSConstants.S_OK && (fetched == 1))
                                    {
                                        try
                                        {
                                            EnumHierarchyItemsFlat((uint)VSConstants.VSITEMID.Root, hierarchies[0], 0, false,
                                                    files, ShowProgressDialog, fileType);
                                            TraceGuard.TraceMessage(
                                                "#D118DD8#-1 EnumHierarchyItemsFlat: Total files " + files.Count,
                                                TraceEventType.Information); 
                                        }
                                        catch (COMException comException)
                                        {
                                            // While the IDE is shutting down, a COM failure in one
                                            // project is swallowed and the next project is tried;
                                            // otherwise it is rethrown to the run's COM handler.
                                            TraceGuard.TraceMessage("COM interop exception was rethrown", TraceEventType.Information);
                                            TraceGuard.TraceMessage(comException.ToString(), TraceEventType.Verbose);
                                            if (!VisualStudioWantShutdown())
                                            {
                                                throw;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Any other failure is reported unless the IDE is
                                            // shutting down, and it ends collection with false.
                                            // The files gathered so far stay in the list.
                                            if (!VisualStudioWantShutdown())
                                            {
                                                Utility.ProcessInternalError(ex, ProcessingEngine.PluginInstance.GetProjectGroupFilename());
                                            }
                                            return false;
                                        }

                                        if (ShowProgressDialog)
                                        {
                                            // Polled after each project, so a close request takes
                                            // effect between projects, not in the middle of one.
                                            if (ProcessingEngine.Instance.ProjectProgressDialogWantToClose())
                                            {
                                                return false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// A project counts as excluded when it is the &lt;MiscFiles&gt; container, when the
        /// solution has no active configuration, when its solution context has ShouldBuild false,
        /// or when the context cannot be read. Only the last case logs BuildConfigurationIssue, and
        /// not when FullName is non-blank with the .vcxitems extension; such projects are excluded
        /// without a message.
        /// </summary>
        public bool ProjectExcludedFromBuild(Project project)
        {
            if (project.UniqueName.Equals("<MiscFiles>", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            var solution = (Solution2)ObmeRix.DTE.Solution;
            SolutionBuild2 sb = (SolutionBuild2)solution.SolutionBuild;

            if (sb.ActiveConfiguration == null)
            {
                return true;
            }

            var contexts = sb.ActiveConfiguration.SolutionContexts;
            try
            {
                // The as cast yields null for an unexpected context object, and the resulting
                // NullReferenceException lands in the catch below like a failed lookup.
                var value = (contexts.Item(project.UniqueName) as SolutionContext).ShouldBuild;
                return !value;
            }
            catch (Exception)
            {
                // some C++ Shared type projects
                if (String.IsNullOrWhiteSpace(project.FullName) ||
                    !Path.GetExtension(project.FullName).ToLower().Equals(".vcxitems"))
                {
                    Utility.LogMessageFromExtension(
                               string.Empty,
                               Resources.BuildConfigurationIssue,
                               project.Name);
                }

            }

            return true;
        }

        /// <summary>
        /// Detects an unloaded project by comparing its Kind, case-insensitively, with one fixed
        /// GUID. GetProjectGuid, WalkSolutionFolders and ProcessSelectedItemsInternal use it to
        /// skip such projects.
        /// </summary>
        public static bool ProjectUnloaded(Project project)
        {
            if (string.Compare("{67294A52-A4F0-11D2-AA88-00C04F688DDE}", project.Kind, StringComparison.OrdinalIgnoreCase) == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Pattern will used only for Managed project
        /// </summary>
        public string GetConfigurationPattern(Project project)
        {
            // Starts the lookup with lastChance false, which allows one retry after a one-second
            // pause.
            return GetConfigurationPattern(project, false);
        }

        /// <summary>
        /// Maps a project's UniqueName to its active configuration pattern. GetConfigurationPattern
        /// fills it, and the file-collection methods clear it before each walk, so patterns are
        /// read again on each run.
        /// </summary>
        internal Hashtable PatternsForActiveConfigurationsCache = new Hashtable();

        /// <summary>
        /// Pattern will used only for Managed project
        /// </summary>
        public string GetConfigurationPattern(Project project, bool lastChance)
        {
            // Builds "Configuration|Platform" from the active configuration and caches it per
            // UniqueName; Debug and x64 give Debug|x64. A null configuration manager returns an
            // empty string without caching. An ArgumentException logs V005 and returns empty. Any
            // other failure is swallowed, and the first attempt sleeps one second and retries with
            // lastChance true. A failure on that retry throws InvalidConfigurationException with
            // the project name, or with an empty string when Name is null.
            try
            {
                using (new TraceGuard(System.Reflection.MethodBase.GetCurrentMethod().Name, project.Name, TraceEventType.Verbose))
                {
                    if (PatternsForActiveConfigurationsCache.ContainsKey(project.UniqueName))
                    {
                        return (string)PatternsForActiveConfigurationsCache[project.UniqueName];
                    }

                    ConfigurationManager cfgManager = project.ConfigurationManager;
                    if (cfgManager == null)
                    {
                        return string.Empty;
                    }
                    Configuration cfg = cfgManager.ActiveConfiguration;
                    string platformName = cfg.PlatformName;
                    string cfgName = cfg.ConfigurationName;
                    string pattern = cfgName + "|" + platformName;

                    PatternsForActiveConfigurationsCache.Add(project.UniqueName, pattern);
                    TraceGuard.TraceMessage("Leaving GetConfigurationPattern with pattern: " + pattern, TraceEventType.Verbose);
                    return pattern;
                }
            }
            catch (ArgumentException)
            {
                LogInvalidConfigurationException(project.Name == null ? "current" : project.Name);
                return string.Empty;
            }
            catch (Exception)
            {
            }

            if (lastChance)
            {
                if (project.Name != null)
                {
                    throw new InvalidConfigurationException(project.Name);
                }
                else
                {
                    throw new InvalidConfigurationException(string.Empty);
                }
            }

            System.Threading.Thread.Sleep(1000);
            return GetConfigurationPattern(project, true);
        }

        /// <summary>
        /// Any non-zero ObmeRix.WantShutdown counts as shutdown. The error handlers use it to stay
        /// quiet while the IDE closes.
        /// </summary>
        public bool VisualStudioWantShutdown()
        {
            return (ObmeRix.WantShutdown != 0);
        }

        /// <summary>
        /// Method returns full path to file from projectItem, or an empty string if the path is missing or invalid.
        /// </summary>
        public static string GetSourceFilename(ProjectItem projectItem)
        {
            // get_FileNames uses 1-based indexes. The FileInfo instance is built only to validate
            // the path and is then discarded: a constructor exception, such as one for invalid
            // path characters, turns into the empty-string result. The file does not need to
            // exist.
            string sourceFilename = projectItem.get_FileNames(1);
            if (!string.IsNullOrEmpty(sourceFilename))
            {
                try
                {
                    new FileInfo(sourceFilename);
                    return sourceFilename;
                }
                catch (Exception)
                {
                }
            }
            return string.Empty;
        }


        /// <summary>
        /// Looks up a property by name in a 1-based EnvDTE Properties collection. A usualKnownIndex
        /// other than -1 is tried first as a shortcut, and an exception there is not caught. The
        /// fallback scan swallows errors per index and keeps going, so a property that throws on
        /// access is skipped instead of ending the search. null comes back when no name matches,
        /// and also when the matching Value is null.
        /// </summary>
        public static object GetPropertyValue(string propertyName, Properties propertiesCollection, int usualKnownIndex = -1)
        {
            if (usualKnownIndex != -1)
            {
                Property property = propertiesCollection.Item(usualKnownIndex);
                if (property.Name == propertyName)
                {
                    return property.Value;
                }
            }

            for (int i = 1; i <= propertiesCollection.Count + 1; i++)
            {
                try
                {
                    Property property = propertiesCollection.Item(i);
                    if (property.Name == propertyName)
                    {
                        return property.Value;
                    }
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the containing project's full path, or an empty string when there is no
        /// containing project or no path.
        /// </summary>
        public string GetVCProjectPath(ProjectItem projectItem)
        {
            if (projectItem.ContainingProject == null || projectItem.ContainingProject.FullName == null)
            {
                return string.Empty;
            }
            return projectItem.ContainingProject.FullName;
        }

        /// <summary>
        /// Checks the project, configuration manager, active configuration and platform name in
        /// turn, returning an empty string at the first null. Exceptions from these COM getters
        /// propagate, and GetPlatform catches them around this call.
        /// </summary>
        public string GetPlatformName(ProjectItem projectitem)
        {
            Project prj = projectitem.ContainingProject;
            if (prj == null)
            {
                return string.Empty;
            }
            var cfgManager = prj.ConfigurationManager;
            if (cfgManager == null)
            {
                return string.Empty;
            }
            if(cfgManager.ActiveConfiguration == null)
            {
                return string.Empty;
            }
            if(cfgManager.ActiveConfiguration.PlatformName == null)
            {
                return string.Empty;
            }
            return cfgManager.ActiveConfiguration.PlatformName;
           
        }

        private string GetPlatform(ProjectItem projectItem)
        {
            try
            {
                return GetPlatformName(projectItem);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the active configuration name of the containing project. An ArgumentException
        /// logs V005 for the item and returns empty; any other failure, including a null project or
        /// manager, returns empty without a message.
        /// </summary>
        private string GetConfiguration(ProjectItem projectItem)
        {
            try
            {
                ConfigurationManager cfgManager = projectItem.ContainingProject.ConfigurationManager;
                Configuration cfg = cfgManager.ActiveConfiguration;
                string platform = cfg.ConfigurationName;

                return platform;
            }
            catch (ArgumentException)
            {
                LogInvalidConfigurationException(projectItem.Name);
                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private string GetFile(ProjectItem projectItem)
        {
            // GetFile and GetProject feed ProcessProjectItemError and return an empty string for a
            // null item or a missing project.
            string file = string.Empty;

            if (projectItem != null)
            {
                file = projectItem.Name;
            }

            return file;
        }

        private string GetProject(ProjectItem projectItem)
        {
            string project = string.Empty;
            if (projectItem == null)
            {
                return string.Empty;
            }
            if (projectItem.ContainingProject == null)
            {
                return string.Empty;
            }

            project = projectItem.ContainingProject.Name;

            return project;
        }

        /// <summary>
        /// Logs under code V005 with the formatted InvalidConfigurationException text, naming the
        /// project both in the message and as the project argument.
        /// </summary>
        private void LogInvalidConfigurationException(string ProjectName)
        {
            Utility.LogMessageFromExtension(
                "V005",
                string.Format(Resources.InvalidConfigurationException, ProjectName),
                ProjectName);
        }

        /// <summary>
        /// Finds the IDE Build output pane. Guid.ToString gives a lower-case form without braces,
        /// so braces are added and the comparison with each pane's Guid string ignores case.
        /// Returns null when no such pane is in the collection.
        /// </summary>
        public OutputWindowPane GetOutputWindowPane()
        {
            OutputWindowPane buildPane = null;
            Guid outputWindowPaneGuid;
            outputWindowPaneGuid = default(Guid);
            outputWindowPaneGuid = Microsoft.VisualStudio.VSConstants.OutputWindowPaneGuid.BuildOutputPane_guid;

            foreach (OutputWindowPane item in ObmeRix.DTE.ToolWindows.OutputWindow.OutputWindowPanes)
            {
                if (item.Guid.Equals("{" + outputWindowPaneGuid.ToString() + "}", StringComparison.InvariantCultureIgnoreCase))
                {
                    buildPane = item;
                    break;
                }
            }
            return buildPane;
        }

        public bool OpenDocumentAndNavigateTo(string path, int line, int column, int[] linesForHighlight = null)
        {
            var dte = Package.GetGlobalService(typeof(IVsUIShellOpenDocument)) as IVsUIShellOpenDocument;
            if (dte == null)
                return false;
            IVsWindowFrame frame = null;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider provider;
            IVsUIHierarchy hierarchy;
            uint itemId;
            Guid logicalView = VSConstants.LOGVIEWID_Code;
            if (ErrorHandler.Failed(dte.OpenDocumentViaProject(
                    path, ref logicalView, out provider, out hierarchy, out itemId, out frame)) || frame == null)
                return false;
            object docData;
            frame.GetProperty((int)__VSFPROPID.VSFPROPID_DocData, out docData);
            // The document data is used directly when it is a VsTextBuffer. Otherwise a buffer
            // provider is asked for its text lines, and false is returned if those are not a
            // VsTextBuffer either.
            Microsoft.VisualStudio.TextManager.Interop.VsTextBuffer buffer = docData as Microsoft.VisualStudio.TextManager.Interop.VsTextBuffer;
            if (buffer == null)
            {
                var bufferProvider = docData as Microsoft.VisualStudio.Shell.Interop.IVsTextBufferProvider;
                if (bufferProvider != null)
                {
                    Microsoft.VisualStudio.TextManager.Interop.IVsTextLines lines;
                    ErrorHandler.ThrowOnFailure(bufferProvider.GetTextBuffer(out lines));
                    buffer = lines as Microsoft.VisualStudio.TextManager.Interop.VsTextBuffer;
                    if (buffer == null)
                        return false;
                }
            }
            var mgr = Package.GetGlobalService(typeof(Microsoft.VisualStudio.TextManager.Interop.VsTextManagerClass)) as Microsoft.VisualStudio.TextManager.Interop.IVsTextManager;
            if (mgr == null)
                return false;
            mgr.NavigateToLineAndColumn(buffer, ref logicalView, line, column, line, column);
            EvbenorHighlightWordTagger.HighlightLines(buffer, linesForHighlight);
            return true;
        }

        /// <summary>
        /// Returns the open document for fileName, or null when it is not open. Both paths are
        /// normalised with Path.GetFullPath and lower-cased, so a relative path or a different
        /// letter case still matches. Any exception, such as GetFullPath rejecting a name, shows
        /// the COM interop message and also returns null.
        /// </summary>
        private Document FileAlreadyOpenInIDE(string fileName)
        {
            Document currentDocument = null;

            try
            {
                string compareDocFileFullName = Path.GetFullPath(fileName);
                compareDocFileFullName = compareDocFileFullName.ToLower();

                Documents Documents = ObmeRix.DTE.Documents;
                for (int i = 1; i <= Documents.Count; i++)
                {
                    Document doc = Documents.Item(i);
                    string currentDocFileFullName = Path.GetFullPath(doc.FullName);
                    currentDocFileFullName = currentDocFileFullName.ToLower();

                    if (compareDocFileFullName == currentDocFileFullName)
                    {
                        return doc;
                    }
                }

                return currentDocument;
            }
            catch (Exception comException)
            {
                TraceGuard.TraceMessage("COM exception was encountered.", TraceEventType.Verbose);
                TraceGuard.TraceMessage(comException.ToString(), TraceEventType.Verbose);
                Utility.InformationMessage(Resources.ComInteropException);
                return null;
            }
        }

        private bool InsertFalseAlarmWithIDE(Document doc, ErrorInfo ei, bool enableMark)
        {
            TextDocument txdoc = null;
            EditPoint ep = null;

            txdoc = (TextDocument)doc.Object("TextDocument");
            ep = txdoc.StartPoint.CreateEditPoint();
            int currentLine = txdoc.Selection.CurrentLine;
            ep.LineDown(currentLine - 1);

            EditPoint ep2 = txdoc.StartPoint.CreateEditPoint();
            ep2.LineDown(currentLine - 1);
            ep2.CharRight(ep2.LineLength);

            string line = ep.GetText((object)ep.LineLength);
            string modLine = DynamicErrorListControl.ProcessLineForFalseAlarmMark(line, ei, enableMark);

            try
            {
                ep.ReplaceText(ep2, modLine, (int)vsEPReplaceTextOptions.vsEPReplaceTextKeepMarkers);
            }
            catch (COMException)
            {
                return false;
            }

            return true;
        }

        private string InsertTODOTaskWithIDE(Document doc, ErrorInfo ei)
        {
            TextDocument txdoc = null;
            EditPoint ep = null;

            txdoc = (TextDocument)doc.Object("TextDocument");
            ep = txdoc.StartPoint.CreateEditPoint();
            int currentLine = txdoc.Selection.CurrentLine;
            ep.LineDown(currentLine - 1);

            EditPoint ep2 = txdoc.StartPoint.CreateEditPoint();
            ep2.LineDown(currentLine - 1);
            ep2.CharRight(ep2.LineLength);
            var russian = SettingsManager.Instance.Settings.HelpLanguage == IntegratedHelpLanguage.Russian;
            string line = ep.GetText((object)ep.LineLength);
            var vivaUrlCode = ErrorCodeUrlHelper.GetVivaUrlCode(ei.ErrorCode, russian, false);
            string modLine = String.Format("{0} //TODO: {1} {2} {3}", line, ei.ErrorCode, vivaUrlCode, ei.Message);

            try
            {
                ep.Delete(ep2);
                ep.Insert(modLine);
            }
            catch (COMException)
            {
                return null;
            }

            return modLine;
        }

        /// <summary>
        /// Rewrites the file on disk with the marked line. It reads with the system default ANSI
        /// encoding and writes back with the same encoding and WriteLine endings. A read-only file
        /// is cleared only after the user agrees. All failures are rethrown as
        /// ObmeRixException with the file name appended.
        /// </summary>
        private bool EditFileWithoutIDE(ErrorInfo ei, bool enableMark)
        {
            // ei.LineNumber is 1-based: a value past the last line throws, and the line at index
            // LineNumber - 1 is rewritten. Example: LineNumber 3 on a five-line file rewrites
            // strings[2]. A LineNumber of 0 gives index -1, and that exception is rewrapped by the
            // catch below like any other.
            string fileName = ei.FileName;

            try
            {
                FileInfo fi = new FileInfo(fileName);
                if ((fi.Attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                {
                    string msg = string.Format(Resources.ReadonlyFile, fileName);
                    if (Utility.InformationMessageYesNo(msg) == DialogResult.Yes)
                    {
                        // XOR clears the read-only bit here because the test above found it set.
                        fi.Attributes = fi.Attributes ^ System.IO.FileAttributes.ReadOnly;
                    }
                    else
                    {
                        return false;
                    }
                }

                List<string> strings;
                using (StreamReader sr = new StreamReader(fileName, System.Text.Encoding.Default))
                {
                    strings = new List<string>();

                    string currentLine = null;
                    while ((currentLine = sr.ReadLine()) != null)
                    {
                        strings.Add(currentLine);
                    }
                }

                if (ei.LineNumber > strings.Count)
                {
                    throw new ObmeRixException("Message line number exceeds number of lines in corresponding file");
                }

                strings[(int)ei.LineNumber - 1] = DynamicErrorListControl.ProcessLineForFalseAlarmMark(strings[(int)ei.LineNumber - 1], ei, enableMark);

                // The writer targets the same path as the reader and replaces the file in place,
                // after it has been read fully into memory.
                string tempFile = fileName;

                using (StreamWriter sw = new StreamWriter(tempFile, false, System.Text.Encoding.Default))
                {
                    foreach (string s in strings)
                    {
                        sw.WriteLine(s);
                    }
                }
            }
            catch (Exception e)
            {
                string msg = e.Message;
                msg += Environment.NewLine + "Filename: " + fileName;
                throw new ObmeRixException(msg);
            }

            return true;
        }

        /// <summary>
        /// Marks a reported message as a false alarm in the source. The steps run in order: reject
        /// a message without an error code, open and navigate to the reported line, search for the
        /// line by its stored current, previous and next codes, then edit the open document.
        /// retFind is a bool?, and both true and null count as found; only false shows
        /// UnableToLocateMessage. The file is saved only when SaveAfterEachMarkAsFalseAlarm is on.
        /// </summary>
        public bool ProcessMarkErrorInfo(ErrorInfo ei, bool enableMark)
        {
            if (String.IsNullOrEmpty(ei.ErrorCode))
            {
                return false;
            }

            if (!OpenDocumentAndNavigateTo(ei.FileName, ei.LineNumber - 1, 1))
            {
                return false;
            }

            int lineToGo;
            bool? retFind = DynamicErrorListControl.Instance.SearchForLine(
                    ei.CodeCurrent, ei.CodePrev, ei.CodeNext, out lineToGo);

            if (retFind != false)
            {
                Document doc = FileAlreadyOpenInIDE(ei.FileName);
                if (doc == null || !InsertFalseAlarmWithIDE(doc, ei, enableMark)) return false;
                    
                if (SettingsManager.Instance.Settings.SaveAfterEachMarkAsFalseAlarm)
                {
                    SaveSelectedFiles();
                }
                return true;
            }

            Utility.InformationMessage(string.Format(Resources.UnableToLocateMessage, ei.LineNumber));
            return false;

        }

        /// <summary>
        /// Returns the active document's selected text, or an empty string when there is no active
        /// document, no text document or no selection text.
        /// </summary>
        public string GetCurrentSelection()
        {
            Document doc = ObmeRix.IDEActiveDocument;

            if (doc == null) return String.Empty;
            TextDocument txdoc = (TextDocument)doc.Object(String.Empty);

            if (txdoc == null) return String.Empty;
            return txdoc.Selection.Text ?? String.Empty;
        }

        public string AddTODOtaskMark(ErrorInfo ei)
        {
            if (String.IsNullOrEmpty(ei.ErrorCode))
            {
                return null;
            }

            if (!OpenDocumentAndNavigateTo(ei.FileName, ei.LineNumber - 1, 1))
            {
                return null;
            }

            int lineToGo;
            var retFind = DynamicErrorListControl.Instance.SearchForLine(ei.CodeCurrent, ei.CodePrev,
                ei.CodeNext,
                out lineToGo);

            if (retFind != false)
            {
                Document doc = FileAlreadyOpenInIDE(ei.FileName);
                if (doc == null) return null;
                var result = InsertTODOTaskWithIDE(doc, ei);
                SaveSelectedFiles();
                return result;
            }

            Utility.InformationMessage(string.Format(Resources.UnableToLocateMessage, ei.LineNumber));
            return null;
        }

        /// <summary>
        /// Picks the Russian or the default documentation resource from the HelpLanguage setting
        /// and opens it through OpenWebPage.
        /// </summary>
        public void ShowDocumentationHtml()
        {
            if (SettingsManager.Instance.Settings.HelpLanguage == IntegratedHelpLanguage.Russian)
            {
                OpenWebPage(Resources.DocumentationAdress_RU);
            }
            else {
                OpenWebPage(Resources.DocumentationAdress);
            }
        }

        public void ShowDocumentationOutputWindow()
        {
            if (SettingsManager.Instance.Settings.HelpLanguage == IntegratedHelpLanguage.Russian)
            {
                OpenWebPage(Resources.DocumentationOutputWindow_RU);
            }
            else
            {
                OpenWebPage(Resources.DocumentationOutputWindow);
            }
        }

        /// <summary>
        /// Reports an exception raised for one project item. One specific COM HRESULT is shown only
        /// as the busy message. Every other exception goes to Utility.ExceptionMessage with the
        /// project group file and the item's project, file, platform and configuration, gathered
        /// through helpers that return empty strings when data is missing.
        /// </summary>
        public void ProcessProjectItemError(Exception e, ProjectItem projectItem)
        {
            COMException comE = e as COMException;
            if (comE != null && comE.ErrorCode == unchecked((int)0x80010001))   
            {
                Utility.InformationMessage(Resources.VSCOMIsBusy);
                return;
            }

            Utility.ExceptionMessage(e, ProcessingEngine.PluginInstance.GetProjectGroupFilename(),
                GetProject(projectItem), GetFile(projectItem),
                GetPlatform(projectItem), GetConfiguration(projectItem));

        }

        public void AskSupport()
        {
            OpenWebPage(Resources.RequestHelpAdress);
        }

        /// <summary>
        /// Process.Start hands the URL to the operating system shell, which opens it with the
        /// default handler; the returned process object is discarded.
        /// </summary>
        private void OpenWebPage(string url)
        {
            System.Diagnostics.Process.Start(url);
        }
        /// <summary>
        /// Static, so every Application instance shares it and it keeps its value between runs. The
        /// current-project and selected-items runs set it to record whether any collected item had
        /// the CLInclude item type.
        /// </summary>
        public static bool isClIncludeCpp = false;
    }
}
