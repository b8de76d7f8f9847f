namespace BelraVex.ObmeRix {
    // The members 002_BelraVex/src/EVBENORStudio/Resources.Designer.cs holds and the built copy
    // beside this file lacks, and the message-budget, task and statistics texts the report window
    // reads and the help-button, update and renewal texts CustomResources reads, which no copy holds.
    internal partial class Resources {
        /// <summary>
        /// Each getter looks its text up under a key spelled exactly like the property. If no
        /// resource has that key, the getter returns null rather than throwing. Lookups use
        /// resourceCulture and fall back through the resource manager's parent cultures.
        /// </summary>
        internal static string AboutEVBENORStudio {
            get {
                return ResourceManager.GetString("AboutEVBENORStudio", resourceCulture);
            }
        }

        internal static string BestWarningStartUse {
            get {
                return ResourceManager.GetString("BestWarningStartUse", resourceCulture);
            }
        }

        /// <summary>
        /// GetObject returns null for an absent key, and the cast keeps it null. A resource of
        /// another type under this key makes the getter throw InvalidCastException.
        /// </summary>
        internal static System.Drawing.Bitmap BestWarningsTip {
            get {
                object obj = ResourceManager.GetObject("BestWarningsTip", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string BestWarningsTipLink {
            get {
                return ResourceManager.GetString("BestWarningsTipLink", resourceCulture);
            }
        }

        internal static string comments_msg {
            get {
                return ResourceManager.GetString("comments_msg", resourceCulture);
            }
        }

        internal static string NewMessagesInEVBENORWindow {
            get {
                return ResourceManager.GetString("NewMessagesInEVBENORWindow", resourceCulture);
            }
        }

        /// <summary>
        /// This is a key apart from NewMessagesInEVBENORWindow; either may be present without the
        /// other.
        /// </summary>
        internal static string NewMessagesInEVBENORWindow_one {
            get {
                return ResourceManager.GetString("NewMessagesInEVBENORWindow_one", resourceCulture);
            }
        }

        internal static string EvbenorDownloadTrialUrl {
            get {
                return ResourceManager.GetString("EvbenorDownloadTrialUrl", resourceCulture);
            }
        }

        internal static string EVBENORLogFromUENotFound {
            get {
                return ResourceManager.GetString("EVBENORLogFromUENotFound", resourceCulture);
            }
        }

        internal static string EvbenorStudioAnalysisUEProjectsDocumentationUrl {
            get {
                return ResourceManager.GetString("EvbenorStudioAnalysisUEProjectsDocumentationUrl", resourceCulture);
            }
        }

        internal static string EVBENORStudioCppAnalyzerNotFound {
            get {
                return ResourceManager.GetString("EVBENORStudioCppAnalyzerNotFound", resourceCulture);
            }
        }

        internal static string EVBENORStudioMSBuildXML {
            get {
                return ResourceManager.GetString("EVBENORStudioMSBuildXML", resourceCulture);
            }
        }

        /// <summary>
        /// The string key keeps this exact spelling. Renaming the property does not change the key,
        /// so the stored entry must match the literal.
        /// </summary>
        internal static string EVBENORStudioPluginNotSuppportAnalysisUEProjects {
            get {
                return ResourceManager.GetString("EVBENORStudioPluginNotSuppportAnalysisUEProjects", resourceCulture);
            }
        }

        /// <summary>
        /// Same cast rule as BestWarningsTip: null when the key is absent, InvalidCastException
        /// when the stored object is not a Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap EvbenorTrayAnim_Orig {
            get {
                object obj = ResourceManager.GetObject("EvbenorTrayAnim_Orig", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string EVBENORTrayInProgress {
            get {
                return ResourceManager.GetString("EVBENORTrayInProgress", resourceCulture);
            }
        }

        internal static string EVBENORTrayMessage {
            get {
                return ResourceManager.GetString("EVBENORTrayMessage", resourceCulture);
            }
        }

        internal static string EVBENORTrayPauseAnalysis {
            get {
                return ResourceManager.GetString("EVBENORTrayPauseAnalysis", resourceCulture);
            }
        }

        internal static string EVBENORTrayResumeAnalysis {
            get {
                return ResourceManager.GetString("EVBENORTrayResumeAnalysis", resourceCulture);
            }
        }

        internal static string EVBENORTrayTooltip {
            get {
                return ResourceManager.GetString("EVBENORTrayTooltip", resourceCulture);
            }
        }

        /// <summary>
        /// The key keeps this spelling; a resource entry spelled any other way is not found and the
        /// getter returns null.
        /// </summary>
        internal static string RequestHelpAdress {
            get {
                return ResourceManager.GetString("RequestHelpAdress", resourceCulture);
            }
        }

        /// <summary>
        /// The key keeps this spelling; a resource entry spelled any other way is not found and the
        /// getter returns null.
        /// </summary>
        internal static string SupressionOfFalsePositivesWarningsURL {
            get {
                return ResourceManager.GetString("SupressionOfFalsePositivesWarningsURL", resourceCulture);
            }
        }

        internal static string WildcardNotSupported {
            get {
                return ResourceManager.GetString("WildcardNotSupported", resourceCulture);
            }
        }

        /// <summary>
        /// Looked up on every read. The resource manager caches its resource sets, but nothing here
        /// caches the string itself.
        /// </summary>
        internal static string SpecialMessageBudget {
            get {
                return ResourceManager.GetString("SpecialMessageBudget", resourceCulture);
            }
        }

        internal static string MediumLevelMessageBudgetWithTask {
            get {
                return ResourceManager.GetString("MediumLevelMessageBudgetWithTask", resourceCulture);
            }
        }

        internal static string MediumLevelMessageBudget {
            get {
                return ResourceManager.GetString("MediumLevelMessageBudget", resourceCulture);
            }
        }

        internal static string TaskAlreadyExist {
            get {
                return ResourceManager.GetString("TaskAlreadyExist", resourceCulture);
            }
        }

        internal static string StatisticsSelectSomething {
            get {
                return ResourceManager.GetString("StatisticsSelectSomething", resourceCulture);
            }
        }

        internal static string StatisticsExcelNotFound {
            get {
                return ResourceManager.GetString("StatisticsExcelNotFound", resourceCulture);
            }
        }

        internal static string AdditionalUpdateMessage {
            get {
                return ResourceManager.GetString("AdditionalUpdateMessage", resourceCulture);
            }
        }

        internal static string HelpText {
            get {
                return ResourceManager.GetString("HelpText", resourceCulture);
            }
        }

        internal static string HelpToolTip {
            get {
                return ResourceManager.GetString("HelpToolTip", resourceCulture);
            }
        }

        internal static string HelpUrl {
            get {
                return ResourceManager.GetString("HelpUrl", resourceCulture);
            }
        }

        internal static string RenewLicenseAddress {
            get {
                return ResourceManager.GetString("RenewLicenseAddress", resourceCulture);
            }
        }
    }
}
