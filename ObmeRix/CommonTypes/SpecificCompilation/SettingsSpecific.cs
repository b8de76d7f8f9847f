/*
 * Loads application settings from an XML file, fills a missing or invalid license from the default
 * settings file, merges extra XML files from an imports folder, and migrates the loaded object
 * forward by product version. LoadSettings reads the requested file through LoadSettingsInternal,
 * which guards the read with a cross-process mutex and calls AppendImports when auto-import is on.
 * It may then read the default file a second time to take its license. Upgrade runs last, stamping
 * the current version and applying each migration step whose threshold lies above the stored
 * version, before the result is stored in SettingsUtils.lastSavedAppSettings.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BelraVex.ObmeRix.CommonTypes.SpecificCompilation
{
    public class SettingsSpecific
    {
        /// <summary>
        /// Subfolder of the current user's data folder that AppendImports scans for extra *.xml
        /// settings files.
        /// </summary>
        private const string ImportsDirName = "SettingsImports";

        /// <summary>
        /// Migrates settings in place; the object is changed directly, and nothing is returned.
        /// </summary>
        public static void Upgrade(ApplicationSettings applicationSettings, Version currentEVBENORVersion)
        {
            // A missing or empty stored version counts as 0.0, which is below every threshold, so
            // such settings run through every step below; a malformed string makes the Version
            // constructor throw.
            Version prevSettingsVersion = new Version(0, 0);
            if (!string.IsNullOrEmpty(applicationSettings.Version))
                prevSettingsVersion = new Version(applicationSettings.Version);

            // Settings already at the current version are left untouched, so running Upgrade twice
            // changes nothing the second time.
            if (prevSettingsVersion == currentEVBENORVersion)
                return;

            // The new version is written before any step runs; the steps compare only against the
            // saved prevSettingsVersion, never against the current version.
            applicationSettings.Version = currentEVBENORVersion.ToString();

            // Steps are cumulative and run in ascending order: settings stored at 4.37 skip this
            // block and the next, but run the 4.38 step and every later one. Version compares
            // component by component, so a stored "4.36" is not below new Version(4, 36).
            if (prevSettingsVersion < new Version(4, 36))
            {
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V001", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V122", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V126", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V201", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V202", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V203", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2001", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2002", false);
            }

            if (prevSettingsVersion < new Version(4, 37))
            {
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2003", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2004", false);
            }

            if (prevSettingsVersion < new Version(4, 38))
            {
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2005", false);
            }

            if (prevSettingsVersion < new Version(4, 50))
            {
                // For settings older than 4.50 this value does not survive the whole run: the 6.21
                // step further down converts VisualCPPAfterClang to VisualCPP, so order between
                // the two blocks matters.
                applicationSettings.Preprocessor = PreprocessorOptions.VisualCPPAfterClang;
            }

            if(prevSettingsVersion < new Version(4, 51))
            {
                // Splits FileMasks: entries with a forward or back slash move to the end of
                // PathMasks, the rest stay. Example: FileMasks {"*.h", "gen/out"} becomes {"*.h"},
                // and "gen/out" is appended after the existing path masks.
                List<string> newPathMasks = new List<string>(applicationSettings.PathMasks);
                List<string> newFileMasks = new List<string>();

                foreach(var mask in applicationSettings.FileMasks)
                {
                    if (mask.Contains("/") || mask.Contains(@"\"))
                        newPathMasks.Add(mask);
                    else
                        newFileMasks.Add(mask);
                }

                applicationSettings.FileMasks = newFileMasks.ToArray();
                applicationSettings.PathMasks = newPathMasks.ToArray();
            }
            if (prevSettingsVersion < new Version(4, 52))
            {
                // Appends one entry by copying into an array one element longer, keeping every
                // existing path mask in its order.
                var newPathMasksArr = new string[applicationSettings.PathMasks.Length + 1];
                applicationSettings.PathMasks.CopyTo(newPathMasksArr, 0);
                newPathMasksArr[applicationSettings.PathMasks.Length] = @"\wxWidgets\";
                applicationSettings.PathMasks = newPathMasksArr;
            }
            if (prevSettingsVersion < new Version(4, 55))
            {
                var newPathMasksArr = new string[applicationSettings.PathMasks.Length + 1];
                applicationSettings.PathMasks.CopyTo(newPathMasksArr, 0);
                newPathMasksArr[applicationSettings.PathMasks.Length] = @"\libtiff\";
                applicationSettings.PathMasks = newPathMasksArr;
            }

            if (prevSettingsVersion < new Version(4, 60))
            {
                // Trailing spaces are trimmed first so the appended name, which carries its own
                // leading and trailing space, keeps a single separator: "a b  " becomes "a b
                // toolStripButton_OP ".
                applicationSettings.UncheckedButtons = applicationSettings.UncheckedButtons.TrimEnd(' ') + " toolStripButton_OP ";
            }

            if (prevSettingsVersion < new Version(4, 70))
            {
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2006", false);
            }

            if (prevSettingsVersion < new Version(4, 75))
            {
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2007", false);
            }

            if (prevSettingsVersion < new Version(5, 0))
            {
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2008", false);
            }

            if (prevSettingsVersion < new Version(5, 4))
            {
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2009", false);
            }
            if (prevSettingsVersion < new Version(5, 6))
            {
                // Only a non-blank root lacking the platform separator gets one appended; on
                // Windows "C:\src" becomes "C:\src\", while empty or whitespace roots stay as they
                // are.
                if(!string.IsNullOrWhiteSpace(applicationSettings.SourceTreeRoot) && !applicationSettings.SourceTreeRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    applicationSettings.SourceTreeRoot = applicationSettings.SourceTreeRoot + Path.DirectorySeparatorChar.ToString();
                }
            }
            if (prevSettingsVersion < new Version(5, 17))
            {
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2010", false);
            }
            if (prevSettingsVersion < new Version(5, 18))
            {
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2011", false);
            }
            if (prevSettingsVersion < new Version(5, 20))
            {
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2012", false);
            }
            if (prevSettingsVersion < new Version(5, 23))
            {
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2013", false);
            }
            if(prevSettingsVersion < new Version(5, 28))
            {
                // DisableCSAnalysis is only ever cleared here, never set, and only when the check
                // on the settings returns true.
                if(Utility.SettingsContainVisibleCSErrors(applicationSettings))
                {
                    applicationSettings.DisableCSAnalysis = false;
                }
            }
            // This threshold uses <= rather than <, so settings saved exactly at 6.16 also run
            // this step; the next block does the same for 6.21.
            if(prevSettingsVersion <= new Version(6, 16))
            {
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V1006", true);
            }
            if(prevSettingsVersion <= new Version(6, 21))
            {
                // Both Clang-based preprocessor options collapse to VisualCPP; any other choice is
                // kept.
                if(applicationSettings.Preprocessor == PreprocessorOptions.Clang ||
                    applicationSettings.Preprocessor == PreprocessorOptions.VisualCPPAfterClang)
                {
                    applicationSettings.Preprocessor = PreprocessorOptions.VisualCPP;
                }
            }
            if (prevSettingsVersion < new Version(6, 27))
            {
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2501", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2502", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2503", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2504", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2505", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2506", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2507", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2508", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2509", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2510", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2511", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2512", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2513", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2514", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2515", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2516", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2517", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2518", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2519", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2520", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2521", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2522", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2523", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2524", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V2525", false);
            }

            if (prevSettingsVersion < new Version(7, 10))
            {
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V3163", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V3164", false);
            }

            if (prevSettingsVersion < new Version(7, 22))
            {
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V051", false);
            }

            if (prevSettingsVersion < new Version(7, 23))
            {
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V3031", false);
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V3059", false);
            }

            if (prevSettingsVersion < new Version(7, 30))
            {
                // Like the V1006 step, this passes true rather than false to
                // ModifyDetactableErrors.
                SettingsUtils.ModifyDetactableErrors(ref applicationSettings.DisableDetectableErrors, "V009", true);
            }
        }

        #region Load Settings
        /// <summary>
        /// Handler type for the event raised when a loaded file's license is replaced by a valid
        /// one from the default settings file.
        /// </summary>
        public delegate void SettingsContainsNonValidLicense(object sender, SettingsUtils.SettingsContainsNonValidLicenseEventArgs e);

        /// <summary>
        /// Static event, so subscribers stay attached for the life of the process; it is raised
        /// with a null sender.
        /// </summary>
        public static event SettingsContainsNonValidLicense OnSettingsContainsNonValidLicense;

        /// <summary>
        /// Convenience overload that discards the path of the file the license came from.
        /// </summary>
        public static void LoadSettings(string settingsPath, ref ApplicationSettings appSettings)
        {
            LoadSettings(settingsPath, ref appSettings, out var outSettingsPath);
        }

        /// <summary>
        /// Loads settingsPath, throwing if it cannot be read or its imports fail.
        /// settingsWithLicensePath reports which file supplied the license: settingsPath, the
        /// default settings path, or empty when the default file was tried and gave no usable
        /// license.
        /// </summary>
        public static void LoadSettings(string settingsPath, ref ApplicationSettings appSettings, out string settingsWithLicensePath)
        {
            appSettings = LoadSettingsInternal(settingsPath, throwException: true);

            // settings refers to the same object as appSettings, so the license copies below
            // change the loaded settings directly.
            var settings = appSettings;
            settingsWithLicensePath = settingsPath;

            var defaultAppSettingsPath = EnvironmentUtilsSpecific.GetDefaultSettingsPath();

            // The license lookup only happens on Windows and only when the requested file is not
            // the default file, compared with the OS-dependent path rule; otherwise
            // settingsWithLicensePath stays settingsPath.
            if (EnvironmentUtils.IsWindows
                && !string.Equals(settingsPath, defaultAppSettingsPath, EnvironmentUtils.OSDependentPathComparisonOption))
            {
                //Если лицензия не задана, пытаемся взять её из Settings.xml по умолчанию
                if(string.IsNullOrWhiteSpace(settings.UserName) && string.IsNullOrWhiteSpace(settings.SerialNumber))
                {
                    // Cleared first so it stays empty if the default file yields no license.
                    settingsWithLicensePath = string.Empty;
                    // The default file is read without throwing; its imports are applied only when
                    // the loaded settings have AutoSettingsImport off, and LoadSettingsInternal
                    // also requires the default file's own AutoSettingsImport flag.
                    var sourcceSettings = LoadSettingsInternal(defaultAppSettingsPath, throwException: false, autoSettingsImportRequired: !settings.AutoSettingsImport);
                    // Both UserName and SerialNumber must be non-blank before they are copied; no
                    // event is raised in this branch.
                    if(sourcceSettings != null 
                        && !string.IsNullOrWhiteSpace(sourcceSettings.UserName) 
                        && !string.IsNullOrWhiteSpace(sourcceSettings.SerialNumber))
                    {
                        settingsWithLicensePath = defaultAppSettingsPath;
                        settings.UserName = sourcceSettings.UserName;
                        settings.SerialNumber = sourcceSettings.SerialNumber;
                    }
                }
                else
                {
                    //Заданная лицензия неправильна, пытаемся переключиться на валидную лицензию из 
                    //файла настроек по умолчанию
                    LicenseInfoExtensions.GetLicenseInfo(out _, out var warning, out _, out _, settings);
                    // Any warning other than the exact string "valid" triggers the fallback to the
                    // default file.
                    if(warning != "valid")
                    {
                        settingsWithLicensePath = string.Empty;
                        var sourcceSettings = LoadSettingsInternal(defaultAppSettingsPath, throwException: false, autoSettingsImportRequired: !settings.AutoSettingsImport);
                        if(sourcceSettings != null)
                        {
                            LicenseInfoExtensions.GetLicenseInfo(out _, out var sourceWarning, out _, out _, sourcceSettings);
                            // The default license is copied only if it is itself valid; otherwise
                            // the invalid license stays and settingsWithLicensePath remains empty.
                            if(sourceWarning == "valid")
                            {
                                settingsWithLicensePath = defaultAppSettingsPath;
                                settings.UserName = sourcceSettings.UserName;
                                settings.SerialNumber = sourcceSettings.SerialNumber;
                                // Carries both paths so subscribers know which file's license was
                                // replaced and where the valid one came from.
                                OnSettingsContainsNonValidLicense?.Invoke(sender: null, new SettingsUtils.SettingsContainsNonValidLicenseEventArgs(settingsPath, defaultAppSettingsPath));
                            }
                        }
                    }
                }
            }

            // Ensures the per-user data folder exists after loading; AppendImports only reads from
            // it and skips a missing folder.
            if (!Directory.Exists(EnvironmentUtilsSpecific.GetCurrentUserEVBENORDataFolder()))
                Directory.CreateDirectory(EnvironmentUtilsSpecific.GetCurrentUserEVBENORDataFolder());

            appSettings = settings;
            // Upgrade runs after any license copy, so the stored version and migrated values are
            // applied to the final object.
            Upgrade(appSettings, EnvironmentUtilsSpecific.ProductVersion);


            // The upgraded object is the one recorded, not the raw file contents.
            SettingsUtils.lastSavedAppSettings = appSettings;
        }

        /// <summary>
        /// Returns the deserialized settings with imports merged when requested; on a read or
        /// import error it throws that exception, or returns null when throwException is false.
        /// </summary>
        private static ApplicationSettings LoadSettingsInternal(string settingsPath, bool autoSettingsImportRequired = true, bool throwException = true)
        {
            Exception readException = null;
            ApplicationSettings settings = null;
            // The lambda writes to the captured locals, so readException and settings hold its
            // results after it runs by either path below.
            Action op = () => { readException = SettingsUtils.DeserializeSettingsFile(settingsPath, ref settings, null); };
            // When HasFIPSException is set the read runs directly, without the mutex whose name is
            // derived through GetMD5.
            if (EnvironmentUtils.HasFIPSException)
                op();
            else
                EnvironmentUtils.ExecuteSynchronousOperationThroughMutex(op, settingsPath.ToLower().GetMD5(), true); // Синхронизация между разными процессами - файл настроек это общий ресурс. А вдруг?

            if (readException is null)
            {
                // Imports are skipped when the caller does not ask for them or the file has
                // AutoSettingsImport off; both must be true for AppendImports to run.
                if(!autoSettingsImportRequired || !settings.AutoSettingsImport)
                {
                    return settings;
                }
                else
                {
                    readException = AppendImports(ref settings);
                    if (readException is null)
                        return settings;
                }
            }
            // Reached only with a non-null exception, from either the read or AppendImports.
            if (throwException)
                throw readException;
            else
                return null;
        }

        /// <summary>
        /// Merges every *.xml file in the imports folder into settings and returns the first read
        /// error, or null. A missing folder counts as success.
        /// </summary>
        private static Exception AppendImports(ref ApplicationSettings settings)
        {
            var importsFolder = Path.Combine(EnvironmentUtilsSpecific.GetCurrentUserEVBENORDataFolder(), ImportsDirName);
            if (!Directory.Exists(importsFolder))
                return null;

            Exception returnException = null;
            // Directory.GetFiles does not guarantee any order, so the order of merges can differ
            // between runs.
            foreach (var filename in Directory.GetFiles(importsFolder, "*.xml"))
            {
                ApplicationSettings appSettings = null;
                List<string> fileNameList = new List<string>();
                returnException = SettingsUtils.DeserializeSettingsFile(filename, ref appSettings, fileNameList);
                // The first failing file stops the loop; files merged before it stay merged into
                // settings.
                if (returnException is not null)
                    return returnException;
                // A file that reads without error but yields no object is skipped.
                if(appSettings is not null)
                    settings.MergeFrom(appSettings, fileNameList);
            }

            // Reaching this line means no file failed, so the value returned is null.
            return returnException;
        }
        #endregion Load Settings
    }
}
