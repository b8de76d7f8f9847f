/*
 * Presents analyzer settings in a property grid. Each public property reads and writes one member
 * of the shared SettingsManager.Instance.Settings object, so a change lands in that object as soon
 * as its setter runs. Category and Description attributes group the properties and supply their
 * help text, and the grid shows each one under its C# name. Most setters simply store the value.
 * SourceTreeRoot validates and normalizes its path, SaveModifiedLog clears the current log file on
 * Discard, and TraceMode also hands its value to TraceGuard. OnApply saves the settings and then
 * refreshes the error list's buttons and columns.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio.Shell.Interop;

using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;
using BelraVex.ObmeRix.UI.DynamicErrorList;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// The page keeps no copies of its values: reads and writes go straight to the shared settings.
    /// The empty storage and XML overrides near the end leave saving to OnApply.
    /// </summary>
    [Guid("dc155c46-f46b-4e4c-93fa-0974f8fb8680")]
    public class OptionsPageSpecific : PropertyGridOptionsPage
    {
        protected override string GetPageName() => @"Specific Analyzer Settings";

        /// <summary>
        /// The grid labels this entry IntegratedHelpLanguage, but the value lives in
        /// Settings.HelpLanguage. Several properties below also differ in name from the member they
        /// store, so search by the Settings member when tracing where a value is used.
        /// </summary>
        [ReadOnly(false)]
        [Category("Interface")]
        [Description(@"Allows to select the language to be used for the integrated online help when clicking on the message error code in the EVBENOR-Studio output window.")]
        public IntegratedHelpLanguage IntegratedHelpLanguage
        {
            get
            {
                return SettingsManager.Instance.Settings.HelpLanguage;
            }
            set
            {
                SettingsManager.Instance.Settings.HelpLanguage = value;
            }
        }

        /// <summary>
        /// Stored as Settings.OfflineHelp, a separate flag from IntegratedHelpLanguage above, which
        /// keeps its value whichever way this is set.
        /// </summary>
        [ReadOnly(false)]
        [Category("Interface")]
        [Description(@"Allows to use offline help when clicking on the message error code in the EVBENOR-Studio output window.")]
        public bool UseOfflineHelp
        {
            get
            {
                return SettingsManager.Instance.Settings.OfflineHelp;
            }
            set
            {
                SettingsManager.Instance.Settings.OfflineHelp = value;
            }
        }

        /// <summary>
        /// Writes Settings.SaveAfterEachMarkAsFalseAlarm; the grid label and the stored member have
        /// different names.
        /// </summary>
        [ReadOnly(false)]
        [Category("False Alarms")]
        [Description(@"EVBENOR-Studio will save source code file after 'False Alarm' mark. This setting can have negative effects on IDE UI responsiveness in case the analyzed source files are located on a network drive.")]
        public bool SaveFileAfterFalseAlarmMark
        {
            get
            {
                return SettingsManager.Instance.Settings.SaveAfterEachMarkAsFalseAlarm;
            }
            set
            {
                SettingsManager.Instance.Settings.SaveAfterEachMarkAsFalseAlarm = value;
            }
        }

        /// <summary>
        /// Backed by Settings.FalseAlarmsEnabled, even though the grid names it DisplayFalseAlarms.
        /// </summary>
        [ReadOnly(false)]
        [Category("False Alarms")]
        [Description(@"Enables the display of messages marked as 'False Alarms' in the output window.")]
        public bool DisplayFalseAlarms
        {
            get
            {
                return SettingsManager.Instance.Settings.FalseAlarmsEnabled;
            }
            set
            {
                SettingsManager.Instance.Settings.FalseAlarmsEnabled = value;
            }
        }

        /// <summary>
        /// DisableSettingsPropertyEdit receives the name of the Settings member behind this
        /// property; here that name is the same as the property name.
        /// </summary>
        [DisableSettingsPropertyEdit("EnableFalseAlarmsWithHash")]
        [ReadOnly(false)]
        [Category("False Alarms")]
        [Description(@"Enables appending additional hash code to the 'False Alarm' mark. If the code line changes, any warnings issued for it will no longer be considered 'False Alarms' under the same hash.")]
        public bool EnableFalseAlarmsWithHash
        {
            get
            {
                return SettingsManager.Instance.Settings.EnableFalseAlarmsWithHash;
            }
            set
            {
                SettingsManager.Instance.Settings.EnableFalseAlarmsWithHash = value;
            }
        }

        /// <summary>
        /// Stored in Settings.ShowBestWarningsButton. The grid label is the property name exactly
        /// as spelled here, and OnApply refreshes the error list's button visibility once the page
        /// is applied.
        /// </summary>
        [ReadOnly(false)]
        [Category("Interface")]
        [Description(@"Shows the 'Best Warnings' button in the interface.")]
        public bool ShowBestWariningsButton
        {
            get
            {
                return SettingsManager.Instance.Settings.ShowBestWarningsButton;
            }
            set
            {
                SettingsManager.Instance.Settings.ShowBestWarningsButton = value;
            }
        }

        /// <summary>
        /// Stored under Settings.DisableSynchronizeSuppressFiles; true turns the synchronization
        /// off.
        /// </summary>
        [ReadOnly(false)]
        [Category("False Alarms")]
        [Description(@"Disables the synchronization of information about suppressed messages between projects.")]
        public bool DisableSynchronizationOfSuppressFiles
        {
            get
            {
                return SettingsManager.Instance.Settings.DisableSynchronizeSuppressFiles;
            }
            set
            {
                SettingsManager.Instance.Settings.DisableSynchronizeSuppressFiles = value;
            }
        }

        /// <summary>
        /// Typed as AnalysisTimeout, a different type from IncrementalAnalysisTimeout below, so the
        /// two limits are set independently.
        /// </summary>
        [ReadOnly(false)]
        [Category("Analysis")]
        [Description(@"Aborts the analysis of a file if it has been analyzed for more than the specified amount of time. Avoid changing this option before consulting with documentation.")]
        public AnalysisTimeout AnalysisTimeout
        {
            get
            {
                return SettingsManager.Instance.Settings.AnalysisTimeout;
            }
            set
            {
                SettingsManager.Instance.Settings.AnalysisTimeout = value;
            }
        }

        [ReadOnly(false)]
        [Category("Analysis")]
        [Description(@"You can make the analysis less ""noisy"" by disabling generation of Low Certainty (Level 3) messages. This setting can be used to focus on resolving more important analyzer messages first. Restarting the analysis is required for this setting to take effect.")]
        public bool NoNoise
        {
            get
            {
                return SettingsManager.Instance.Settings.NoNoise;
            }
            set
            {
                SettingsManager.Instance.Settings.NoNoise = value;
            }
        }

        [ReadOnly(false)]
        [Category("Analysis")]
        [Description(@"Disable the new parser for C++ analyzer and fall back to an old parser. Enable this setting if you experience any issues with C++ analyzer.")]
        public bool UseOldCppParser
        {
            get
            {
                return SettingsManager.Instance.Settings.UseOldCppParser;
            }
            set
            {
                SettingsManager.Instance.Settings.UseOldCppParser = value;
            }
        }

        [ReadOnly(false)]
        [Category("Analysis")]
        [Description(@"Enables the output of analyzer rule exceptions, which can be specified by comments and .pvsconfig files.")]
        public bool ReportDisabledRules
        {
            get
            {
                return SettingsManager.Instance.Settings.ReportDisabledRules;
            }
            set
            {
                SettingsManager.Instance.Settings.ReportDisabledRules = value;
            }
        }

        [DisableSettingsPropertyEdit("DisableTemplateInstantiationCpp")]
        [ReadOnly(false)]
        [Category("Analysis")]
        [Description(@"Disables template parameter substitution during C++ analysis. This reduces RAM consumption, but the analysis becomes less thorough.")]
        public bool DisableTemplateInstantiationCpp
        {
            get
            {
                return SettingsManager.Instance.Settings.DisableTemplateInstantiationCpp;
            }
            set
            {
                SettingsManager.Instance.Settings.DisableTemplateInstantiationCpp = value;
            }
        }

        [DisableSettingsPropertyEdit("SecurityRelatedIssues")]
        [ReadOnly(false)]
        [Category("Analysis")]
        [Description(@"Appends a SAST identifier to security related issues in the analyzer output. The setting will be applied after the next analyzer run.")]
        public bool SecurityRelatedIssues
        {
            get
            {
                return SettingsManager.Instance.Settings.SecurityRelatedIssues;
            }
            set
            {
                SettingsManager.Instance.Settings.SecurityRelatedIssues = value;
            }
        }

        [DisableSettingsPropertyEdit("DependencyCacheTrackingMode")]
        [ReadOnly(false)]
        [Category("Analysis")]
        [Description(@"Specifies the mode of tracking source files in the dependency cache. ModifiedFilesOnly - only modifications of source files are tracked in the hash. ModifiedAndWarningsContainingFiles - additionally tracks files with warnings found in previous analysis runs. The source file will remain marked for analysis as long as it contains analyzer warnings. Disabled - Disables file tracking and dependency cache updating.")]
        public DependencyCacheTrackingMode DependencyCacheTrackingMode
        {
            get
            {
                return SettingsManager.Instance.Settings.DependencyCacheTrackingMode;
            }
            set
            {
                SettingsManager.Instance.Settings.DependencyCacheTrackingMode = value;
            }
        }

        /// <summary>
        /// The attribute names MisraCppVersion, the Settings member, while the grid property is
        /// MISRACppVersion. In every use in this file, the attribute string follows the stored
        /// member rather than the grid label.
        /// </summary>
        [DisableSettingsPropertyEdit("MisraCppVersion")]
        [ReadOnly(false)]
        [Category("Coding Standards")]
        [Description(@"Sets the version of the MISRA C++ Coding Standard.")]
        public MisraCppVersion MISRACppVersion
        {
            get
            {
                return SettingsManager.Instance.Settings.MisraCppVersion;
            }
            set
            {
                SettingsManager.Instance.Settings.MisraCppVersion = value;
            }
        }

        [DisableSettingsPropertyEdit("MisraCVersion")]
        [ReadOnly(false)]
        [Category("Coding Standards")]
        [Description(@"Sets the version of the MISRA C Coding Standard.")]
        public MisraCVersion MISRACVersion
        {
            get
            {
                return SettingsManager.Instance.Settings.MisraCVersion;
            }
            set
            {
                SettingsManager.Instance.Settings.MisraCVersion = value;
            }
        }

        [DisableSettingsPropertyEdit("DisableIncrementalPCHTracking")]
        [ReadOnly(false)]
        [Category("Analysis (Incremental)")]
        [Description(@"Do not perform incremental analysis on modifications of precompiled headers and their includes. Changes to this parameter take effect the next time the project or solution is opened.")]
        public bool DisableIncrementalPCHTracking
        {
            get
            {
                return SettingsManager.Instance.Settings.DisableIncrementalPCHTracking;
            }
            set
            {
                SettingsManager.Instance.Settings.DisableIncrementalPCHTracking = value;
            }
        }

        [ReadOnly(false)]
        [Category("Analysis (Incremental)")]
        [Description(@"Aborts the incremental analysis if it has been running for more than the specified amount of time.")]
        public IncrementalAnalysisTimeout IncrementalAnalysisTimeout
        {
            get
            {
                return SettingsManager.Instance.Settings.IncrementalAnalysisTimeout;
            }
            set
            {
                SettingsManager.Instance.Settings.IncrementalAnalysisTimeout = value;
            }
        }

        [ReadOnly(false)]
        [Category("Save/Load (analyzer report)")]
        [Description(@"Enables Save/Load log dialogs to use the folder containing current project group file as their initial directory. Changing this option will make the dialogs remember the last selected folder.")]
        public bool UseSolutionFolderAsInitial
        {
            get
            {
                return SettingsManager.Instance.Settings.UseSolutionFolderAsInitial;
            }
            set
            {
                SettingsManager.Instance.Settings.UseSolutionFolderAsInitial = value;
            }
        }

        [ReadOnly(false)]
        [Category("Save/Load (analyzer report)")]
        [Description(@"Specifies whether the 'Save Log' confirmation prompt should appear before starting the analysis when output window contains unsaved analysis results, or the results should be automatically saved to a current log file, or they should be silently discarded.")]
        public SaveModifiedLogStates SaveModifiedLog
        {
            get
            {
                return SettingsManager.Instance.Settings.SaveModifiedLog;
            }
            set
            {
                // Choosing Discard empties DynamicErrorListControl's CurrentLogFile before the
                // setting is stored, so unsaved results are no longer tied to a log file. Any
                // other value leaves the current log file as it is, and switching away from
                // Discard does not restore the cleared name.
                if (value == SaveModifiedLogStates.Discard)
                {
                    DynamicErrorListControl.Instance.CurrentLogFile = string.Empty;
                }
                SettingsManager.Instance.Settings.SaveModifiedLog = value;
            }
        }

        /// <summary>
        /// The grid calls this PerformCustomBuildStep, but it is stored as
        /// Settings.PerformPreBuildStep.
        /// </summary>
        [ReadOnly(false)]
        [Category("External tools")]
        [Description(@"C/C++ only. Execute 'Custom Build Step' from Visual Studio project configuration before analyzing each project.")]
        public bool PerformCustomBuildStep
        {
            get
            {
                return SettingsManager.Instance.Settings.PerformPreBuildStep;
            }
            set
            {
                SettingsManager.Instance.Settings.PerformPreBuildStep = value;
            }
        }

        [ReadOnly(false)]
        [Category("External tools")]
        [Description(@"Use this setting to check out suppress files when updating them.")]
        public bool PerformTFVCCheckout
        {
            get
            {
                return SettingsManager.Instance.Settings.PerformTFVCCheckout;
            }
            set
            {
                SettingsManager.Instance.Settings.PerformTFVCCheckout = value;
            }
        }

        /// <summary>
        /// EVBENORFolderEditor is registered as this value's UITypeEditor, so the grid offers that
        /// editor alongside typing. Whatever either one supplies still goes through the checks in
        /// the setter.
        /// </summary>
        [ReadOnly(false)]
        [Category("Save/Load (analyzer report)")]
        [Description(@"Specifies the root of a project source tree. EVBENOR-Studio will use this value to generate relative paths for its messages. If this value is not set, or the message is generated for a file outside of the specified tree root, absolute paths will be used.")]
        [Editor(typeof(EVBENORFolderEditor), typeof(UITypeEditor))]
        public string SourceTreeRoot
        {
            get
            {
                // While UseSolutionDirAsSourceTreeRoot is on, the grid shows a fixed marker
                // instead of the stored path. The stored path is kept and reappears once the flag
                // is turned off.
                if (SettingsManager.Instance.Settings.UseSolutionDirAsSourceTreeRoot)
                {
                    return "<Using solution path>";
                }
                else
                {
                    return SettingsManager.Instance.Settings.SourceTreeRoot;
                }
            }
            set
            {
                // With the flag on, any edit is refused with a message and nothing is stored. This
                // also keeps the displayed marker text from ever being saved as a path.
                if (SettingsManager.Instance.Settings.UseSolutionDirAsSourceTreeRoot)
                {
                    Utility.InformationMessage(Resources.SourceTreeRootDisabled);
                    return;
                }

                try
                {
                    // Null or whitespace-only input clears the root. It becomes an empty string,
                    // which still passes through NormalizePath below.
                    if (value == null || string.IsNullOrEmpty(value.Trim()))
                    {
                        value = string.Empty;
                    }
                    else
                    {
                        // The first invalid path character found is reported by name and the
                        // setter returns, leaving the previously stored root unchanged.
                        foreach (char badChar in Path.GetInvalidPathChars())
                        {
                            if (value.Contains(badChar.ToString()))
                            {
                                Utility.ErrorMessage(string.Format(Resources.InvalidCharsInPath, badChar),
                                    EnvironmentUtils.GetAppName());
                                return;
                            }
                        }
                        // Only drive-qualified paths are kept. A relative path such as src fails
                        // IsPathRooted. Paths starting with a slash or backslash pass IsPathRooted
                        // on Windows but are turned away here, so both \src and \\server\share are
                        // rejected. Rejected input is stored as an empty root after a message,
                        // unlike the invalid-character case, which keeps the old root.
                        if (!Path.IsPathRooted(value) || value.StartsWith("\\") || value.StartsWith("/"))
                        {
                            Utility.InformationMessage(Resources.OnlyRootedPathsAreSupported);
                            value = string.Empty;
                        }
                        else
                        {
                            // A trailing separator is appended, so C:\src becomes C:\src\ while
                            // C:\src\ is left as is; every stored non-empty root therefore ends in
                            // one.
                            if (!value.EndsWith(Path.DirectorySeparatorChar.ToString()))
                            {
                                value = value + Path.DirectorySeparatorChar;
                            }
                        }
                    }
                    // NormalizePath's result is stored, with null replaced by an empty string.
                    // This assignment is the last step in the try block, so a throw from
                    // NormalizePath leaves the old root in place.
                    SettingsManager.Instance.Settings.SourceTreeRoot = PathUtils.NormalizePath(value) ?? string.Empty;
                }
                catch (ArgumentException ex)
                {
                    // An ArgumentException from the path checks or from normalization is shown to
                    // the user as an ordinary error message; any other exception goes to
                    // ProcessInternalError instead.
                    Utility.ErrorMessage(ex.Message, EnvironmentUtils.GetAppName());
                }
                catch (Exception ex)
                {
                    Utility.ProcessInternalError(ex);
                }
            }
        }

        /// <summary>
        /// Flipping this flag changes only what SourceTreeRoot shows and accepts; the stored
        /// SourceTreeRoot value is not touched.
        /// </summary>
        [ReadOnly(false)]
        [Category("Save/Load (analyzer report)")]
        [Description(@"Use this setting to specify the root of your source tree. When enabled, the directory of the solution\project that is opened\analyzed will be used as a root to generate relative paths for analyzer messages.")]
        public bool UseSolutionDirAsSourceTreeRoot
        {
            get
            {
                return SettingsManager.Instance.Settings.UseSolutionDirAsSourceTreeRoot;
            }
            set
            {
                SettingsManager.Instance.Settings.UseSolutionDirAsSourceTreeRoot = value;
            }
        }

        /// <summary>
        /// Stored as Settings.ShowEVBENORTrayIcon.
        /// </summary>
        [ReadOnly(false)]
        [Category("Interface")]
        [Description(@"Enables notifications about analysis events via tray icon pop-up messages.")]
        public bool ShowTrayIcon
        {
            get
            {
                return SettingsManager.Instance.Settings.ShowEVBENORTrayIcon;
            }
            set
            {
                SettingsManager.Instance.Settings.ShowEVBENORTrayIcon = value;
            }
        }

        [ReadOnly(false)]
        [Category("Maintenance")]
        [Description(@"Enables saving of EVBENOR-Studio IDE extension tracing output to ""%AppData%\PVS-Studio\EVBENORTrace.log'.")]
        public TraceMode TraceMode
        {
            get
            {
                return SettingsManager.Instance.Settings.TraceModeEVBENOR;
            }
            set
            {
                SettingsManager.Instance.Settings.TraceModeEVBENOR = value;
                // Besides storing the mode, the setter passes it to TraceGuard at once rather than
                // waiting for OnApply. Storing comes first, so the settings object already holds
                // the new mode when TraceGuard is called.
                TraceGuard.SetTraceMode(value);
            }
        }

        /// <summary>
        /// Stored as Settings.AutoSettingsImport.
        /// </summary>
        [ReadOnly(false)]
        [Category("Maintenance")]
        [Description(@"You can add additional settings files (xml) to '%AppData%\PVS-Studio\SettingsImports' folder. When this option is set to 'true', these settings files will be automatically imported into current settings.")]
        public bool AutomaticSettingsImport
        {
            get
            {
                return SettingsManager.Instance.Settings.AutoSettingsImport;
            }
            set
            {
                SettingsManager.Instance.Settings.AutoSettingsImport = value;
            }
        }

        /// <summary>
        /// Stored as Settings.IncrementalDepthLevel.
        /// </summary>
        [ReadOnly(false)]
        [Category("Interface")]
        [Description(@"When incremental analysis starts, automatically switch to this level of display depth for incremental analysis results in the Output window.")]
        public IncrementalDepthLevels IncrementalResultsDisplayDepth
        {
            get
            {
                return SettingsManager.Instance.Settings.IncrementalDepthLevel;
            }
            set
            {
                SettingsManager.Instance.Settings.IncrementalDepthLevel = value;
            }
        }

        [ReadOnly(false)]
        [Category("Save/Load (analyzer report)")]
        [Description(@"Automatically load EVBENOR-Studio log after analyzing Unreal Engine project.")]
        public bool AutoloadUnrealEngineLog
        {
            get
            {
                return SettingsManager.Instance.Settings.AutoloadUnrealEngineLog;
            }
            set
            {
                SettingsManager.Instance.Settings.AutoloadUnrealEngineLog = value;
            }
        }

        /// <summary>
        /// Left empty, like the three overrides after it. Values are never copied between the page
        /// and storage here, because the properties already edit the shared settings and OnApply
        /// saves them.
        /// </summary>
        public override void SaveSettingsToStorage()
        {
        }

        public override void LoadSettingsFromStorage()
        {
        }

        public override void SaveSettingsToXml(IVsSettingsWriter writer)
        {
        }

        public override void LoadSettingsFromXml(IVsSettingsReader reader)
        {
        }

        /// <summary>
        /// Does nothing and leaves e.Cancel unset, so this override never blocks leaving the page.
        /// </summary>
        protected override void OnDeactivate(CancelEventArgs e)
        {
        }

        protected override void OnApply(PageApplyEventArgs e)
        {
            // Saves the shared settings with filterProject set to an empty string, then has the
            // error list recompute its button and column visibility. The other pages in this
            // document call Save() with no arguments and no refresh.
            SettingsManager.Instance.Save(filterProject: "");
            DynamicErrorListControl.Instance.RefreshButtonAndColumnVisibility();
        }
    }
}
