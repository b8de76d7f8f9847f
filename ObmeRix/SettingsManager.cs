/*
 * Holds the process-wide application settings as a singleton and moves them between memory and XML
 * files. Construction creates the per-user data folder, loads the default settings file, writes it
 * straight back, and then reloads license data from the result. Every write goes through Save.
 * Save calls RestoreIgnoredSettings, then writes through ExecuteSynchronousOperationThroughMutex
 * with a key built from the target path, then calls LoadIgnoredSettings, which passes the project
 * group file to ChangeSettings. Load falls back to a fresh ApplicationSettings only when the
 * default path is missing or fails to load. Import and export use file dialogs and show failures
 * as messages.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;

namespace BelraVex.ObmeRix
{
    public class SettingsManager
    {
        // Common fields

        const string ConfigFilter = "Configuration files (*.xml)|*.xml";

        /// <summary>
        /// Created with the manager and filled by Reload in the constructor, from whatever Settings
        /// holds after the first Load and Save.
        /// </summary>
        public readonly LicenseInfo LicenseInfo = new LicenseInfo();

        /// <summary>
        /// This is always the default path fixed at construction, not the path of the last Load,
        /// import or export.
        /// </summary>
        public string FileName => _defaultSettingsPath;

        /// <summary>
        /// The loading and rules-config helpers take this by ref and can replace the object, so
        /// re-read Settings after Load or Save instead of keeping an old reference.
        /// </summary>
        public ApplicationSettings Settings;

        public SettingsSwitcher SettingsSwitcher;

        public string SettingsStorageRoot;

 	    readonly string _defaultSettingsPath;

        // Singleton instance

        public static SettingsManager Instance = new SettingsManager();

        SettingsManager()
        {
            string pvsFolder = EnvironmentUtilsSpecific.GetCurrentUserEVBENORDataFolder();
            _defaultSettingsPath = EnvironmentUtilsSpecific.GetDefaultSettingsPath();

            if (!Directory.Exists(pvsFolder))
            {
                Directory.CreateDirectory(pvsFolder);
            }

            SettingsStorageRoot = pvsFolder;
            // Load either reads the default file or, when it is absent or unreadable, builds fresh
            // defaults; the Save right after writes that state back, so a first run leaves a
            // settings file on disk.
            Load();
            Save();
            try
            {
                // A Win32Exception from Reload is ignored and any other exception goes to
                // ProcessInternalError, so construction does not fail at this step.
                LicenseInfo.Reload(Settings, null, null, false);
            }
            catch (Win32Exception)
            {
                //do nothing
            }
            catch (Exception exc)
            {
                Utility.ProcessInternalError(exc);
            }
        }
        #region Settings import/export

        /// <summary>
        /// Exports the settings to the selected xml file.
        /// </summary>
        public void ExportConfig()
        {
            //Show save dlg for exporting settings;
            try
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.AddExtension = true;
                sfd.DefaultExt = "xml";
                sfd.Filter = ConfigFilter;
                //Initial settings configuration is "Settings"
                sfd.FileName = "Settings.xml";
                sfd.OverwritePrompt = true;
                DialogResult result = sfd.ShowDialog();
                // Saving with an explicit path writes only the chosen file; the default settings
                // file is not rewritten by an export.
                if (result == DialogResult.OK)
                {
                    //sync save settings operation
                    Save(sfd.FileName);
                }
            }
            catch (Exception e)
            {
                Utility.ErrorMessage(e.Message, Resources.ExportError);
            }
        }

        /// <summary>
        ///  Imports the settings from the selected xml file.
        /// </summary>
        public void ImportConfig()
        {
            //Show open dlg for importing settings;
            try
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.AddExtension = true;
                ofd.DefaultExt = "xml";
                ofd.Filter = ConfigFilter;
                DialogResult result = ofd.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // UserName and SerialNumber are taken from the current settings and put back
                    // onto whatever object Load leaves in Settings, so an imported file cannot
                    // change them.
                    string temp = Settings.UserName;
                    string temp2 = Settings.SerialNumber;
                    // Load's fallback to fresh defaults applies only to the default path, so a
                    // failed import does not reset Settings to defaults.
                    Load(ofd.FileName);

                    Settings.UserName = temp;
                    Settings.SerialNumber = temp2;

                    // Saving with no argument writes the imported values to the default file,
                    // which makes the import persist.
                    Save();
                }
            }
            catch (Exception e)
            {
                Utility.ErrorMessage(String.Format(Resources.SettingsImportFailed, e.Message));
                return;
            }
        }
        #endregion

        /// <summary>
        /// An empty path means the default file. IO and access errors show the failing path to the
        /// user, and other exceptions go to ProcessInternalError. Nothing is rethrown, so Save
        /// returns normally even when the write fails.
        /// </summary>
        void SaveToFile(string settingsPath)
        {
            try
            {
                if (string.IsNullOrEmpty(settingsPath))
                {
                    settingsPath = _defaultSettingsPath;
                }

                SettingsUtils.SaveSettings(settingsPath, Settings);
            }
            catch (IOException e)
            {
                Utility.ErrorMessage(string.Format(Resources.SettingsErrorWrite, settingsPath, e.Message),
                    EnvironmentUtils.GetAppName());
            }
            catch (UnauthorizedAccessException e)
            {
                Utility.ErrorMessage(string.Format(Resources.SettingsErrorWrite, settingsPath, e.Message),
                    EnvironmentUtils.GetAppName());
            }
            catch (Exception exc)
            {
                Utility.ProcessInternalError(exc);
            }
        }

        /// <summary>
        /// Saves settings to the specified or default path
        /// </summary>
        public void Save(string fullFileName_Save = "")
        {
            // The write sits between RestoreSettings and ChangeSettings, and both take Settings
            // and SettingsSwitcher by ref, so the object written and the object left in Settings
            // afterwards can differ.
            RestoreIgnoredSettings();

            // The possibly empty argument is passed on unchanged; SaveToFile, not
            // SyncSettingsUpdate, turns an empty name into the default path.
            SyncSettingsUpdate(SaveToFile, fullFileName_Save);

            LoadIgnoredSettings();
        }

        /// <summary>
        /// Loads settings by path from the PVS config
        /// </summary>
        public void LoadIgnoredSettings()
        {
            // The ?. yields null when there is no plugin instance, which skips the change just as
            // an empty file name does.
            string projectGroupFilename = ProcessingEngine.PluginInstance?.GetProjectGroupFilename();
            if (!string.IsNullOrEmpty(projectGroupFilename) && Settings != null)
            {
                PVSRulesConfigUtils.ChangeSettings(projectGroupFilename, ref Settings, ref SettingsSwitcher);
            }
        }

        /// <summary>
        /// Unlike LoadIgnoredSettings, this runs without checking for a project group file or a
        /// null Settings.
        /// </summary>
        public void RestoreIgnoredSettings()
        {
            PVSRulesConfigUtils.RestoreSettings(ref Settings, ref SettingsSwitcher);
        }

        /// <summary>
        /// Loads settings for the specified or default path
        /// </summary>
        /// <param name="settingsPath">
        /// Settings path that will be loaded.
        /// Default one will be used if path is null or empty.
        /// </param>
        public void Load(string settingsPath = "")
        {
            bool needCreateDefaultSettings = false;

            try
            {
                // Only an empty path is checked for existence; an explicit path goes straight to
                // LoadSettings.
                if (string.IsNullOrEmpty(settingsPath))
                {
                    settingsPath = _defaultSettingsPath;

                    if (!File.Exists(settingsPath))
                    {
                        needCreateDefaultSettings = true;
                        // Returning here still runs the finally block, which builds defaults
                        // without the reset warning because the file does not exist.
                        return;
                    }
                }

                SettingsSpecific.LoadSettings(settingsPath, ref Settings);

                LoadIgnoredSettings();
            }
            catch (SettingsLoadException exc)
            {
                needCreateDefaultSettings = true;
                Utility.ErrorMessage(exc.Message, EnvironmentUtils.GetAppName());
            }
            catch (TargetInvocationException exc)
            {
                needCreateDefaultSettings = true;

                var invOpEx = exc.InnerException as InvalidOperationException;
                // Only an InvalidOperationException whose message contains "FIPS" is reported
                // here. Any other inner exception is rethrown, but the finally block runs first
                // and may still install defaults.
                if (invOpEx != null && invOpEx.Message.Contains("FIPS"))
                {
                    Utility.ErrorMessage(string.Format(Resources.EnabledFIPSSecurityPolicy, invOpEx.Message));
                }
                else
                {
                    throw;
                }
            }
            catch (Exception exception)
            {
                needCreateDefaultSettings = true;
                Utility.ProcessInternalError(exception);
            }
            finally
            {
                // For example, a corrupt default file gives the warning plus fresh defaults, a
                // missing default file gives defaults silently, and a corrupt import file gives
                // neither.
                if (needCreateDefaultSettings && settingsPath.Equals(_defaultSettingsPath))
                {
                    if (File.Exists(settingsPath))
                    {
                        Utility.WarningMessage(Resources.WarningResetSettings);
                    }

                    //If settings do not exist, create a new instance with the default settings
                    Settings = new ApplicationSettings();
                    Settings.Version = EnvironmentUtilsSpecific.ProductVersion.ToString();
                }
            }
        }

        void SyncSettingsUpdate(Action<string> func, string filename)
        {
            // When HasFIPSException is set, the call runs directly, without the mutex helper and
            // without building the lowercase GetMD5 key below.
            if (EnvironmentUtils.HasFIPSException)
            {
                func(filename);
                return;
            }

            // The key comes from the lowercased resolved path, so "Settings.xml" and
            // "settings.xml" share one key; func still receives the original, possibly empty,
            // filename.
            string path = string.IsNullOrWhiteSpace(filename) ? _defaultSettingsPath : filename;

            EnvironmentUtils.ExecuteSynchronousOperationThroughMutex(() => func(filename),
                path.ToLower().GetMD5(), true);
        }

        public void ResetErrorsToDefaults()
        {
            // Only DisableDetectableErrors is reset, using the value from a freshly constructed
            // ApplicationSettings, and the change is saved at once.
            Settings.DisableDetectableErrors = new ApplicationSettings().DisableDetectableErrors;

            Save();
        }

        public void ResetToDefaults()
        {
            // Everything except UserName and SerialNumber is replaced. Version is restamped, and
            // the new default trace mode is applied before saving.
            string user = Settings.UserName;
            string number = Settings.SerialNumber;

            Settings = new ApplicationSettings();
            Settings.UserName = user;
            Settings.SerialNumber = number;

            Settings.Version = EnvironmentUtilsSpecific.ProductVersion.ToString();

            TraceGuard.SetTraceMode(Settings.TraceModeEVBENOR);
            Save();
        }
    }
}
