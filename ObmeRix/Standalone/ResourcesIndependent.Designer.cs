namespace BelraVex.ObmeRix.Standalone {
    /// <summary>
    /// Strings and images of the Standalone viewer that are the same in every language, read from
    /// ResourcesIndependent.resx.
    /// </summary>
    internal class ResourcesIndependent {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("BelraVex.ObmeRix.Standalone.ResourcesIndependent", typeof(ResourcesIndependent).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string ButtonContentAnalyzeDump {
            get { return ResourceManager.GetString("ButtonContentAnalyzeDump", resourceCulture); }
        }

        internal static string ButtonContentStartMonitoring {
            get { return ResourceManager.GetString("ButtonContentStartMonitoring", resourceCulture); }
        }

        internal static string CannotSuppress {
            get { return ResourceManager.GetString("CannotSuppress", resourceCulture); }
        }

        internal static string ChannelClosedUnexpectedly {
            get { return ResourceManager.GetString("ChannelClosedUnexpectedly", resourceCulture); }
        }

        internal static string ConnectionFaulted {
            get { return ResourceManager.GetString("ConnectionFaulted", resourceCulture); }
        }

        internal static string DefaultWebTitle {
            get { return ResourceManager.GetString("DefaultWebTitle", resourceCulture); }
        }

        internal static string ElevatedPrivilegesRequired {
            get { return ResourceManager.GetString("ElevatedPrivilegesRequired", resourceCulture); }
        }

        internal static string FileNotExists {
            get { return ResourceManager.GetString("FileNotExists", resourceCulture); }
        }

        internal static string IncorrectFileForDependencySearch {
            get { return ResourceManager.GetString("IncorrectFileForDependencySearch", resourceCulture); }
        }

        internal static string MonitoringDescription {
            get { return ResourceManager.GetString("MonitoringDescription", resourceCulture); }
        }

        internal static string MonitoringOptionsDumpFileDescription {
            get { return ResourceManager.GetString("MonitoringOptionsDumpFileDescription", resourceCulture); }
        }

        internal static string MonitoringOptionsPVSConfigFileDescription {
            get { return ResourceManager.GetString("MonitoringOptionsPVSConfigFileDescription", resourceCulture); }
        }

        internal static string MonitoringOptionsSuppressFileDescription {
            get { return ResourceManager.GetString("MonitoringOptionsSuppressFileDescription", resourceCulture); }
        }

        internal static string MonitoringOptionsWrapCompilersDescription {
            get { return ResourceManager.GetString("MonitoringOptionsWrapCompilersDescription", resourceCulture); }
        }

        internal static string NoFilesDurringMonitoring {
            get { return ResourceManager.GetString("NoFilesDurringMonitoring", resourceCulture); }
        }

        internal static string ProgressMonitoring {
            get { return ResourceManager.GetString("ProgressMonitoring", resourceCulture); }
        }

        internal static string SaveDumpQuestion {
            get { return ResourceManager.GetString("SaveDumpQuestion", resourceCulture); }
        }

        internal static string ServerNotRunning {
            get { return ResourceManager.GetString("ServerNotRunning", resourceCulture); }
        }

        internal static string SymlinkDetected {
            get { return ResourceManager.GetString("SymlinkDetected", resourceCulture); }
        }

        internal static string UnableToOpenFile {
            get { return ResourceManager.GetString("UnableToOpenFile", resourceCulture); }
        }

        internal static string WidgetDescription {
            get { return ResourceManager.GetString("WidgetDescription", resourceCulture); }
        }

        internal static System.Drawing.Bitmap text_html {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("text_html", resourceCulture); }
        }

        internal static System.Drawing.Bitmap text_x_c__src {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("text_x_c__src", resourceCulture); }
        }
    }
}
