/*
 * Holds the process-wide application settings as a singleton whose static Instance is built when
 * the type is initialized. Construction creates the per-user data folder, loads the default
 * settings file, writes it straight back and reloads license data from it. Load and Save hand the
 * XML work to SettingsUtils, and Save goes through SyncSettingsUpdate so the write runs under a
 * mutex keyed on the target path. Export and import wrap Save and Load in file dialogs. The reset
 * methods rebuild Settings from a fresh ApplicationSettings and save it to the default file.
 */
using System;
using System.ComponentModel;
using System.IO;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace BelraVex.ObmeRix
{
    public class SettingsManager
    {
        /// <summary>
        /// Always the default settings path, not the path of the last export or import.
        /// </summary>
        public string FileName
        {
            get
            {
                return _defaultSettingsPath;
            }
        }

        /// <summary>
        /// Replaced by a new object when a default-path Load fails and by ResetToDefaults. A failed
        /// load of another path leaves it as it was, because SettingsUtils assigns it only after a
        /// successful read.
        /// </summary>
        public ApplicationSettings Settings;
        public readonly LicenseInfo LicenseInfo = new LicenseInfo();

        public string SettingsStorageRoot;

        private const string ConfigFilter = "Configuration files (*.xml)|*.xml";

        public static SettingsManager Instance = new SettingsManager();
       
        private readonly string _defaultSettingsPath;

        private SettingsManager()
        {
            // safely create application data folder 
            string appDataDir = EnvironmentUtils.GetCurrentUserEVBENORDataFolder();

            _defaultSettingsPath = EnvironmentUtils.GetDefaultSettingsPath();
            
            if (!Directory.Exists(appDataDir))
                Directory.CreateDirectory(appDataDir);

            SettingsStorageRoot = appDataDir;
            Load(); // load the user settings...
            // When the default file was missing or unreadable, Load's finally block has built
            // fresh defaults, so this Save writes them out as a new file.
            Save(); // ...then save it again, just in case things have been moved around!
            
            try
            {
                // Runs after Load and Save, so it sees the settings as just written. A
                // Win32Exception is ignored and anything else goes to the internal error handler,
                // so license trouble never stops construction.
                LicenseInfo.Reload(Settings);
            }
            catch (Win32Exception)
            {

            }
            catch (Exception e)
            {
                Utility.ProcessInternalError(e);
            }
        }

        public void ExportConfig()
        {
            try
            {
                var d = new System.Windows.Forms.SaveFileDialog();
                d.AddExtension = true;
                d.DefaultExt = "xml";
                d.Filter = ConfigFilter;
                d.FileName = "Settings.xml";
                d.OverwritePrompt = true;
                // Only an OK result saves, and SaveToFile reports its own write errors.
                if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    Save(d.FileName);
            }
            catch (Exception i)
            {
                Utility.ErrorMessage(i.Message, Resources.ExportError);
            }
        }

        public void ImportConfig()
        {
            try
            {
                var d = new System.Windows.Forms.OpenFileDialog();
                d.AddExtension = true;
                d.DefaultExt = "xml";
                d.Filter = ConfigFilter;
                if (d.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;

                // User name and serial number survive the import, so an imported config cannot
                // replace them. The result is then saved to the default path, not back to the
                // imported file.
                var curUser = Settings.UserName;
                var curSN = Settings.SerialNumber;

                // If this fails, Load only reports it and leaves Settings unchanged, because its
                // reset applies only to the default path, so the save below rewrites the current
                // settings.
                Load(d.FileName);

                Settings.UserName = curUser;
                Settings.SerialNumber = curSN;

                Save();
            }
            catch (Exception e)
            {
                Utility.ErrorMessage(String.Format(Resources.SettingsImportFailed, e.Message));
            }
        }

        private void SaveToFile(string settingsPath)
        {
            try
            {
                // Save passes an empty string by default, which maps here to the default file.
                if (string.IsNullOrEmpty(settingsPath))
                {
                    settingsPath = _defaultSettingsPath;
                }

                SettingsUtils.SaveSettings(settingsPath, Settings);
            }
            catch (IOException e)
            {
                // Expected file-system failures become a user message naming the path, and any
                // other exception goes to the internal error handler, so saving does not throw to
                // the caller.
                Utility.ErrorMessage(string.Format(Resources.SettingsErrorWrite, settingsPath, e.Message), EnvironmentUtils.GetAppName());
            }
            catch (UnauthorizedAccessException e)
            {
                Utility.ErrorMessage(string.Format(Resources.SettingsErrorWrite, settingsPath, e.Message), EnvironmentUtils.GetAppName());
            }
            catch (Exception e)
            {
                Utility.ProcessInternalError(e);
            }
        }

        public void Save(string fullFileName_Save = "")
        {
            SyncSettingsUpdate(SaveToFile, fullFileName_Save);
        }

        public void Load(string settingsPath = "")
        {
            // Set on every failure and on a missing default file. The finally block acts on it
            // only for the default path, so a failed import never discards the current settings.
            bool resetToDefaults = false;

            try
            {
                if (string.IsNullOrEmpty(settingsPath))
                {
                    settingsPath = _defaultSettingsPath;
                    if (!File.Exists(settingsPath))
                    {
                        resetToDefaults = true;
                        // The return still runs the finally block, which builds fresh defaults on
                        // a first start.
                        return;
                    }
                }

                SettingsUtils.LoadSettings(settingsPath, ref Settings);
            }
            catch (SettingsLoadException e)
            {
                resetToDefaults = true;
                Utility.ErrorMessage(e.Message, EnvironmentUtils.GetAppName());
            }
            catch (TargetInvocationException tie)
            {
                resetToDefaults = true;

                //we use InvalidOperationException to throw exception that we reach FIPS security policy
                var fipsException = tie.InnerException as InvalidOperationException;
                if (fipsException != null && fipsException.Message.Contains("FIPS"))
                {
                    Utility.ErrorMessage(String.Format(Resources.EnabledFIPSSecurityPolicy, fipsException.Message));
                    return;
                }

                // The exception is rethrown, but the finally block has already reset Settings if
                // the default file was being read.
                throw;
            }
            catch (Exception e)
            {
                resetToDefaults = true;
                Utility.ProcessInternalError(e);
            }
            finally
            {
                // The fresh defaults are stamped with the current short version before they are
                // saved.
                if (resetToDefaults && settingsPath.Equals(_defaultSettingsPath))
                {
                    Settings = new ApplicationSettings();
                    Settings.Version = EnvironmentUtils.GetShortCurrentVersion().ToString();
                }
            }
        }

        private void SyncSettingsUpdate(Action<string> func, string filename)
        {
            // The mutex name is an MD5 hash, and when HasFIPSException is set the call runs
            // without the mutex, skipping the hash.
            if (EnvironmentUtils.HasFIPSException)
            {
                func.Invoke(filename);
                return;
            }

            // The key is the MD5 of the lowercased path, the same key SettingsUtils uses when
            // reading, so a save and a load of one file share one lock. The lambda still passes
            // the original filename, and SaveToFile picks the default itself.
            var settingsPath = !string.IsNullOrWhiteSpace(filename)? filename : _defaultSettingsPath;
            EnvironmentUtils.ExecuteSynchronousOperationThroughMutex(() => func.Invoke(filename), settingsPath.ToLower().GetMD5());
        }

        public void ResetErrorsToDefaults()
        {
            // Only DisableDetectableErrors returns to the value a new ApplicationSettings starts
            // with, and every other setting is kept.
            Settings.DisableDetectableErrors = (new ApplicationSettings()).DisableDetectableErrors;
            Save();
        }

        public void ResetToDefaults()
        {
            // keep user settings
            var userName = Settings.UserName;
            // Only the license fields carry over to the fresh object. The trace mode is applied at
            // once from the new defaults, which may differ from the running mode.
            var sn = Settings.SerialNumber;
            Settings = new ApplicationSettings();
            Settings.UserName = userName;
            Settings.SerialNumber = sn;
            Settings.Version = EnvironmentUtils.GetShortCurrentVersion().ToString();
            TraceGuard.SetTraceMode(Settings.TraceModeEVBENOR);
            Save();
        }
    }
}
