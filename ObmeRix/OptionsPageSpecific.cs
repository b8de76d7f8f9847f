/*
 * Property-grid options page in Visual Studio for general analyzer settings. Every public property
 * reads and writes a field of SettingsManager.Instance.Settings directly, so an edit changes the
 * shared settings object as soon as the grid sets the value, before OK or Apply. The Category and
 * Description attributes give the grid its grouping and help text. OnApply then saves the whole
 * settings object, and the storage and XML overrides do nothing. A few setters do more than pass
 * the value on: IntermodularAnalysisCpp can refuse a change, SaveModifiedLog and TraceMode update
 * other objects, and SourceTreeRoot validates and reshapes the path before storing it.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.IO;

using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;
using System.ComponentModel.Design;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// The fixed GUID gives this page type a stable COM identity, and Visual Studio uses it to tell
    /// registered option pages apart.
    /// </summary>
    [Guid("dc155c46-f46b-4e4c-93fa-0974f8fb8680")]
    public class OptionsPageSpecific : PropertyGridOptionsPage
    {
        protected override string GetPageName()
        {
            // Title text returned to the base page.
            return "Specific Analyzer Settings";
        }

        #region Properties
        [Category("Interface")]
        [Description("Allows to select the language to be used for the integrated online help when clicking " +
                    "on the message error code in the PVS-Studio output window.")]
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

        [Category("False Alarms")]
        [Description("PVS-Studio will save source code file after False Alarm mark. If you work on network drive " +
                     "you can disable it to gain speed-up.")]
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

        [Category("False Alarms")]
        [Description("Enable the display of messages marked as 'False Alarms' in the output window.")]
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
        
        [Category("False Alarms")]
        [Description("When using 'Mark as False Alarm' function, PVS-Studio can additionally insert analyzer message into your code.")]
        public bool InsertFalseAlarmComment
        {
            get
            {
                return SettingsManager.Instance.Settings.InsertFalseAlarmComment;
            }

            set
            {
                SettingsManager.Instance.Settings.InsertFalseAlarmComment = value;
            }
        }

        [Category("Analysis")]
        [Description("Abort analysis of a current file if it has been analyzed more time then specified. " +
                    "Avoid changing this option before consulting with documentation.")]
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

        [Category("Analysis")]
        [Description("Abort incremental analysis when it has been running more time then specified.")]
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

        [Category("Analysis")]
        [Description("You can make the analysis less \"noisy\" by disabling generation of Low Certainty (Level 3) messages. " +
                     "This option can be used to concentrate on fixing of more important analyzer messages first. " +
                     "For this option to take effect, restarting of analysis will be required.")]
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

        [Category("Analysis")]
        [Description("Enable the display of analyzer rules exceptions which can be specified by comments and .pvsconfig files.")]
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

        /// <summary>
        /// C# analyser provide intermodular analysis by default.
        /// </summary>
        [Category("Analysis")]
        [Description("Enable intermodular analysis for C and C++ projects. C# analyser provide intermodular analysis by default.")]
        public bool IntermodularAnalysisCpp
        {
            get
            {
                return SettingsManager.Instance.Settings.IntermodularAnalysisCpp;
            }

            set
            {
                // Only turning the option on is checked: when incremental analysis is enabled, the
                // user gets a warning and the setter returns without storing anything. Turning it
                // off is always stored.
                if (value && SettingsManager.Instance.Settings.IncrementalAnalysis)
                {
                    Utility.WarningMessage(Resources.ErrorIntermodularModWithIncrementalAnalysis);
                    return;
                }
                SettingsManager.Instance.Settings.IntermodularAnalysisCpp = value;
            }
        }

        [Category("Save/Load (analyzer report)")]
        [Description("Save\\Load log dialogs will use the folder containing current solution as ther initial directory. Changing this option " +
                    "will make the dialogs remember the last selected folder.")]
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

        [Category("Save/Load (analyzer report)")]
        [Description("In case the output window contains new, unsaved or modified analysis results, this setting specifies whether the " +
                     "'Save log' confirmation prompt should be displayed before starting the analysis, or the results should be automatically saved " +
                     "to a current log file, or they should be silently discarded.")]
        public SaveModifiedLogStates SaveModifiedLog
        {
            get
            {
                return SettingsManager.Instance.Settings.SaveModifiedLog;
            }

            set
            {
                if (value == SaveModifiedLogStates.Yes)
                {
                    // Choosing Yes also clears the current log file path of the shared error list
                    // control before the setting is stored.
                    UI.DynamicErrorList.DynamicErrorListControl.Instance.CurrentLogFile = string.Empty;
                }
                SettingsManager.Instance.Settings.SaveModifiedLog = value;
            }
        }

        [Category("External tools")]
        [Description("C/C++ only. Execute 'Custom Build Step' from Visual Studio project configuration before analyzing each project.")]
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

        [Category("External tools")]
        [Description("Use this setting to check out suppress files when updating them.")]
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

        [Category("Save/Load (analyzer report)")]
        [Description("Use this setting to specify the root of your source tree. PVS-Studio will use this value to generate relative paths for its "
            + "messages. If this value is not set, or the message is generated on a file outside of the specified tree root, absolute paths will be used.")]
        [Editor(typeof(EVBENORFolderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string SourceTreeRoot
        {
            get
            {
                // When the solution directory is used as the root, the grid shows this placeholder
                // text instead of the stored path, and the stored SourceTreeRoot stays as it was.
                return SettingsManager.Instance.Settings.UseSolutionDirAsSourceTreeRoot
                    ? "<Using solution path>"
                    : SettingsManager.Instance.Settings.SourceTreeRoot;
            }            

            set
            {
                // This early return stops any edit while the solution-directory option is on, so
                // the placeholder text shown by the getter is never saved as a path.
                if (SettingsManager.Instance.Settings.UseSolutionDirAsSourceTreeRoot)
                {
                    Utility.InformationMessage(Resources.SourceTreeRootDisabled);
                    return;
                }

                try
                {
                    // Null, empty or whitespace-only input becomes an empty string, which clears
                    // the root once it has passed through NormalizePath.
                    if (value == null || string.IsNullOrEmpty(value.Trim()))
                        value = string.Empty;
                    else
                    {
                        // check for invalid chars

                        foreach (var c in Path.GetInvalidPathChars())
                        {
                            // At the first invalid path character found, an error names that
                            // character and the setter returns, so the stored root stays
                            // unchanged.
                            if (value.Contains(c.ToString()))
                            {
                                Utility.ErrorMessage(string.Format(Resources.InvalidCharsInPath, c),
                                    CommonTypes.EnvironmentUtils.GetAppName());
                                return;
                            }
                        }

                        // Only drive-style rooted paths get through: a relative path fails
                        // IsPathRooted, and paths starting with a backslash or slash are rooted
                        // but turned away by the StartsWith checks. Turned-away input is still
                        // stored as an empty string, so it clears any existing root.
                        if (!Path.IsPathRooted(value) || value.StartsWith("\\") || value.StartsWith("/")) // supporting rooted: "c:\windows..." and "\windows..." and "/windows..."
                        {
                            Utility.InformationMessage(Resources.OnlyRootedPathsAreSupported);
                            value = string.Empty;
                        }
                        else if (!value.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        {
                            // A trailing separator is added, so on Windows "C:\src" is stored as
                            // "C:\src\" after normalization.
                            value = value + Path.DirectorySeparatorChar.ToString();
                        }
                    }

                    // A null result from NormalizePath is stored as an empty string, so this
                    // setting is never null.
                    SettingsManager.Instance.Settings.SourceTreeRoot = PathUtils.NormalizePath(value) ?? string.Empty;
                }
                catch (ArgumentException e)
                {
                    Utility.ErrorMessage(e.Message, CommonTypes.EnvironmentUtils.GetAppName());
                }
                catch (Exception exception)
                {
                    // Any other exception goes to the internal-error handler instead of leaving
                    // the setter.
                    Utility.ProcessInternalError(exception);
                }
            }
        }

        [Category("Save/Load (analyzer report)")]
        [Description("Use this setting to specify the root of your source tree. When enabled, the directory of the solution\\project that is opened\\analyzed will be used "
            + "as a root to generate relative paths for analyzer messages.")]
        public bool UseSolutionDirAsSourceTreeRoot
        {
            get
            {
                return SettingsManager.Instance.Settings.UseSolutionDirAsSourceTreeRoot;
            }

            set
            {
                // Changing this flag does not touch the stored SourceTreeRoot. It only changes
                // what the SourceTreeRoot getter shows and whether that setter accepts edits.
                SettingsManager.Instance.Settings.UseSolutionDirAsSourceTreeRoot = value;
            }
        }

        [Category("Interface")]
        [Description("PVS-Studio can notify you about analysis events through tray icon popup messages.")]
        public bool ShowTrayIcon
        {
            get
            {
                return SettingsManager.Instance.Settings.ShowEVBENORTrayIcon;
            }

            set
            {
                // The stored field name differs from the property name, and the grid shows the
                // property name.
                SettingsManager.Instance.Settings.ShowEVBENORTrayIcon = value;
            }
        }

        [Category("Maintenance")]
        [Description("PVS-Studio will save it's tracing output to '%AppData%\\PVS-Studio\\PVSTrace.log'")]
        public TraceMode TraceMode
        {
            get
            {
                return SettingsManager.Instance.Settings.TraceModeEVBENOR;
            }

            set
            {
                // The value is stored first and then handed to TraceGuard, so tracing changes as
                // soon as the grid sets the value, without waiting for Apply.
                SettingsManager.Instance.Settings.TraceModeEVBENOR = value;
                TraceGuard.SetTraceMode(value);
            }
        }

        [Category("Maintenance")]
        [Description("You can add additional settings files (xml) to '%AppData%\\PVS-Studio\\SettingsImports' folder. When this option is set to 'true', " +
                    "these settings files will be automatically imported into current settings.")]
        public bool AutomaticSettingsImport
        {
            get
            {
                return SettingsManager.Instance.Settings.AutoSettingsImport;
            }

            set
            {
                // Only the flag is stored here. No import is run when it changes.
                SettingsManager.Instance.Settings.AutoSettingsImport = value;
            }
        }

        [Category("Interface")]
        [Description("When incremental analysis starts, automatically switch to this level of display depth for incremental analysis results in the Output window.")]
        public IncrementalDepthLevels IncrementalResultsDisplayDepth
        {
            get
            {
                return SettingsManager.Instance.Settings.IncrementalDepthLevel;
            }

            set
            {
                // Stores which display depth to use. Nothing in this setter changes the output
                // window.
                SettingsManager.Instance.Settings.IncrementalDepthLevel = value;
            }
        }

        [Category("Save/Load (analyzer report)")]
        [Description("Automatically load PVS-Studio log after analyzing Unreal Engine project.")]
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
        #endregion

        #region Methods
        #region <Unused methods used in *OptionPage.cs>

        /// <summary>
        /// These persistence overrides are empty, so Visual Studio's own save, load, import and
        /// export calls do nothing for this page. Settings reach storage only through
        /// SettingsManager.Save in OnApply.
        /// </summary>
        public override void SaveSettingsToStorage()
        {
            // Abstract method implementation.
        }

        public override void LoadSettingsFromStorage()
        {
            // Abstract method implementation.
        }

        public override void SaveSettingsToXml(IVsSettingsWriter writer)
        {
            // Abstract method implementation
        }

        public override void LoadSettingsFromXml(IVsSettingsReader reader)
        {
            // Abstract method implementation
        }

        #endregion

        /// <summary>
        /// Does nothing and does not call the base implementation.
        /// </summary>
        protected override void OnDeactivate(CancelEventArgs e)
        {
        }

        protected override void OnApply(PageApplyEventArgs e) // user pressed OK or Apply.
        {
            // Saves the whole shared settings object with an empty string argument. Unlike the
            // detectable-errors page, there is no check for running processing here, so Apply
            // always saves.
            SettingsManager.Instance.Save("");
        }
        #endregion
    }
}
