/*
 * Reads, merges and writes the XML application settings. LoadSettings deserializes the given file
 * through LoadSettingsInternal, which guards the read with a mutex keyed by a hash of the path,
 * retries failing reads and, when enabled, merges every XML file in the user's SettingsImports
 * folder field by field. On Windows, for a non-default settings path whose license fields are
 * blank or not valid, LoadSettings borrows the user name and serial number from the default
 * settings file. It raises OnSettingsContainsNonValidLicense only when it replaces a license that
 * was not valid. SaveSettings serializes the settings back to UTF-8 XML, and the remaining helpers
 * edit the disabled-error list, check file masks and combine analysis-mode flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using BelraVex.ObmeRix.CommonTypes;


namespace BelraVex.ObmeRix
{
    public static class SettingsUtils
    {
        /// <summary>
        /// Handler signature for OnSettingsContainsNonValidLicense; LoadSettings invokes it with a
        /// null sender.
        /// </summary>
        public delegate void SettingsContainsNonValidLicense(object sender, SettingsContainsNonValidLicenseEventArgs e);
        /// <summary>
        /// Carries the path whose license was not valid and the default settings path whose valid
        /// license replaced it in memory.
        /// </summary>
        public class SettingsContainsNonValidLicenseEventArgs
        {
            private readonly string _specifiedSettingsPath;
            private readonly string _defaultSettingsPath;
            public string SpecifiedSettingsPath { get { return _specifiedSettingsPath; } }
            public string DefaultSettingsPath { get { return _defaultSettingsPath; } }
            public SettingsContainsNonValidLicenseEventArgs(string specifiedSettingsPath, string defaultSettingsPath)
            {
                _specifiedSettingsPath = specifiedSettingsPath;
                _defaultSettingsPath = defaultSettingsPath;
            }
        }
            
        public const string LicenseFileName = "EVBENOR-Studio.lic";
        private const string ImportsDirName = "SettingsImports";
        /// <summary>
        /// Edits a space-separated list in which each code is followed by one space; enable removes
        /// the code from the list, and disabling adds it when it is absent.
        /// </summary>
        public static void ModifyDetactableErrors(ref string disabledErrorCodes, string code, bool enable)
        {
            // Upper-casing matches the code against an upper-case list, and the appended space
            // makes a removal take the code's separator along with it.
            code = code.ToUpper() + " ";
            if (disabledErrorCodes.Contains(code))
            {
                if (enable)
                {
                    disabledErrorCodes = disabledErrorCodes.Replace(code, string.Empty);
                }
            }
            else if (!enable)
            {
                disabledErrorCodes = disabledErrorCodes + " " + code;
            }
            // Normalizes to single spaces with exactly one trailing space. Example: disabling
            // "v502" in "V501 " gives "V501  V502" after the trim, "V501  V502 " after the append
            // and "V501 V502 " after the replace; enabling "V501" afterwards yields "V502 ".
            disabledErrorCodes = disabledErrorCodes.Trim();
            disabledErrorCodes = disabledErrorCodes + " ";
            disabledErrorCodes = disabledErrorCodes.Replace("  ", " ");
        }
  
        /// <summary>
        /// Reads one settings file and, unless autoSettingsImportRequired is false or the file
        /// turns AutoSettingsImport off, merges the import files into it. A failed read or import
        /// either throws the captured exception or, with throwException false, returns null; a
        /// failed import also discards the settings that were already read.
        /// </summary>
        private static ApplicationSettings LoadSettingsInternal(string settingsPath, bool autoSettingsImportRequired = true, bool throwException = true)
        {
            Exception readException = null;
            ApplicationSettings settings = null;
            Action actionToExecute = delegate
                {
                    readException = DeserializeSettingsFile(settingsPath, ref settings);
                };
            // Under the FIPS condition the read runs directly; otherwise it goes through
            // ExecuteSynchronousOperationThroughMutex with the MD5 of the lower-cased path as key,
            // so the same file in any letter case gets the same key.
            if (EnvironmentUtils.HasFIPSException)
                actionToExecute();
            else
                EnvironmentUtils.ExecuteSynchronousOperationThroughMutex(actionToExecute, settingsPath.ToLower().GetMD5());
            if (readException == null)
            {
                if (!autoSettingsImportRequired || !settings.AutoSettingsImport)
                {
                    return settings;
                }
                readException = AppendImports(ref settings);
                if (readException == null)
                {
                    return settings;
                }
            }
            if (throwException)
            {
                throw readException;
            }
            return null;
        }

        /// <summary>
        /// Raised by LoadSettings after it has replaced a license that was not valid with the valid
        /// one from the default settings.
        /// </summary>
        public static event SettingsContainsNonValidLicense OnSettingsContainsNonValidLicense;

        /// <summary>
        /// Overload for callers that don't need to know which file supplied the license data.
        /// </summary>
        public static void LoadSettings(string settingsPath, ref ApplicationSettings appSettings)
        {
            string settingsWithLicensePath;
            LoadSettings(settingsPath, ref appSettings, out settingsWithLicensePath);
        }

        /// <summary>
        /// Loads settings and works out which file supplies the license. settingsWithLicensePath
        /// ends up as the given path, as the default settings path when the license came from
        /// there, or as empty when neither file supplies a usable one. Load errors in the given
        /// file are thrown, while errors in the default file only leave the license as it was.
        /// </summary>
        public static void LoadSettings(string settingsPath, ref ApplicationSettings appSettings, out string settingsWithLicensePath)
        {
            appSettings = LoadSettingsInternal(settingsPath);
            var settings = appSettings;

            settingsWithLicensePath = settingsPath; // by default, license data will be read from the original settings

            var defaultSettingsPath = EnvironmentUtils.GetDefaultSettingsPath();
            // The license is taken from the default settings only on Windows, and only when the
            // given path differs from the default path under the OS path comparison.
            if (EnvironmentUtils.IsWindows && !string.Equals(settingsPath, defaultSettingsPath, EnvironmentUtils.OSDependentPathComparisonOption))
            {
                // When both license fields are blank, the default file's user name and serial
                // number are used only if both are non-blank there.
                if (string.IsNullOrWhiteSpace(settings.UserName) && string.IsNullOrWhiteSpace(settings.SerialNumber))
                {
                    settingsWithLicensePath = string.Empty;

                    // Imports are merged into the default file only when the given settings don't
                    // already auto-import them; a failed read yields null and leaves the license
                    // blank.
                    var defaultSettings = LoadSettingsInternal(defaultSettingsPath, !settings.AutoSettingsImport, false /* to prevent exceptions due to errors in import files */);
                    if (defaultSettings != null && !string.IsNullOrWhiteSpace(defaultSettings.UserName) && !string.IsNullOrWhiteSpace(defaultSettings.SerialNumber))
                    {
                        settingsWithLicensePath = defaultSettingsPath;

                        settings.UserName = defaultSettings.UserName;
                        settings.SerialNumber = defaultSettings.SerialNumber;
                    }
                }
                else
                {
                    string message, licenselevel, status;
                    LicenseInfoExtensions.LicenseTypes licenseType;
                    // A license is present, so its status decides whether the default file's
                    // license should replace it.
                    LicenseInfoExtensions.GetLicenseInfo(out licenselevel, out status, out licenseType, out message, settings);
                    if (status != "valid")
                    {
                        settingsWithLicensePath = string.Empty;
                        var defaultSettings = LoadSettingsInternal(defaultSettingsPath, !settings.AutoSettingsImport, false /* to prevent exceptions due to errors in import files */);
                        if (defaultSettings != null)
                        {
                            string message_ds, licenselevel_ds, expirationDate_ds;
                            LicenseInfoExtensions.LicenseTypes licenseType_ds;
                            // message_ds takes the second out position, the same one status takes
                            // above, so the check below compares the default license's status.
                            LicenseInfoExtensions.GetLicenseInfo(out licenselevel_ds, out message_ds, out licenseType_ds, out expirationDate_ds, defaultSettings);
                            if (message_ds == "valid")
                            {
                                settingsWithLicensePath = defaultSettingsPath;

                                // Imported licensed data appears to be valid, need to replace license data in  memory
                                settings.UserName = defaultSettings.UserName;
                                settings.SerialNumber = defaultSettings.SerialNumber;

                                // Copying the event to a local before the null check means a
                                // handler removed meanwhile can't turn the call into a null
                                // invocation.
                                var eh = OnSettingsContainsNonValidLicense;
                                if (eh != null)
                                    eh(null, new SettingsContainsNonValidLicenseEventArgs(settingsPath, defaultSettingsPath));
                            }
                        }
                    }
                }
            }
            
            // Makes sure the per-user data folder exists after every load, whichever file the
            // settings came from.
            if (!Directory.Exists(EnvironmentUtils.GetCurrentUserEVBENORDataFolder()))
            {
                Directory.CreateDirectory(EnvironmentUtils.GetCurrentUserEVBENORDataFolder());
            }

            appSettings = settings;
            // Every load ends by calling Upgrade with the short current version, after the license
            // fields have been settled.
            appSettings.Upgrade(EnvironmentUtils.GetShortCurrentVersion());
        }

        /// <summary>
        /// Rejects a blank path, creates the target directory when needed and then overwrites the
        /// file with the serialized settings.
        /// </summary>
        public static void SaveSettings(string settingsPath, ApplicationSettings settings)
        {
            if (string.IsNullOrWhiteSpace(settingsPath))
            {
                throw new ArgumentException("Path to settings can't be empty or whitespace");
            }
            string dirName = Path.GetDirectoryName(settingsPath);
            if (!Directory.Exists(dirName))
            {
                Directory.CreateDirectory(dirName);
            }
            SerializeSettingsToFile(settingsPath, settings);
        }
        
        /// <summary>
        /// FileMode.Create truncates an existing file, and FileShare.ReadWrite lets
        /// DeserializeSettingsFile read it meanwhile, since that method opens with the same
        /// sharing. A StreamWriter using Encoding.UTF8 writes a byte-order mark before the XML.
        /// </summary>
        private static void SerializeSettingsToFile(string settingsPath, ApplicationSettings settings)
        {
            var xmlSerializer = new XmlSerializer(typeof(ApplicationSettings));
            using (var fs = new FileStream(settingsPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            using (TextWriter writer = new StreamWriter(fs, Encoding.UTF8))
            {
                xmlSerializer.Serialize(writer, settings);
            }
        }

           
#pragma warning disable S101 // Types should be named in PascalCase
        /// <summary>
        /// Deserializes one file into settings and returns null on success. A failing attempt is
        /// retried at once up to four times, so there are five attempts in all. After the fifth
        /// failure, UnauthorizedAccessException, InvalidOperationException and IOException come
        /// back wrapped in a SettingsLoadException after a 100 ms pause, and any other exception is
        /// rethrown.
        /// </summary>
        private static SettingsLoadException DeserializeSettingsFile(string settingsPath, ref ApplicationSettings settings, List<string> specifiedNodes = null)
#pragma warning restore S101 // Types should be named in PascalCase
        {
            SettingsLoadException result = null;
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ApplicationSettings));
            FileStream fs = null;
            
            int tries = 0;
            while (true)
            {
                try
                {
                    using (fs = new FileStream(settingsPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        settings = (ApplicationSettings)xmlSerializer.Deserialize(fs);
                        result = null; // read operation is validated as success
                    }

                    if (specifiedNodes != null) // parse xml file to find real nodes with settings values (other stay default which should be ignored during append)
                    {
                        // Names are gathered from the direct children of the root element named
                        // like the ApplicationSettings type and appended only after the walk.
                        // Example: a root holding only DisableGAAnalysis adds just that name, and
                        // AppendImports passes it to MergeFrom as the list of fields present.
                        var readNodes = new List<string>();

                        var doc = new XmlDocument();
                        doc.Load(settingsPath);

                        foreach (var child in doc.ChildNodes)
                        {
                            if (child is XmlNode && ((XmlNode)child).Name.Equals(typeof(ApplicationSettings).Name))
                            {
                                foreach (var innerChild in ((XmlNode)child).ChildNodes)
                                {
                                    if (innerChild is XmlNode)
                                        readNodes.Add(((XmlNode)innerChild).Name);
                                }
                            }
                        }
                        specifiedNodes.AddRange(readNodes);
                    }
                }
                catch (Exception exception)
                {
                    if (tries < 4)
                    {
                        tries++;
                        continue;
                    }

                    if (exception is UnauthorizedAccessException
                        || exception is InvalidOperationException
                        || exception is IOException)
                    {
                        result = new SettingsLoadException(exception, settingsPath);

                        Thread.Sleep(100);

                        return result;
                    }
                    
                    throw;
                }
                break;
            }

            return result;
        }

        /// <summary>
        /// Merges each *.xml file in the SettingsImports folder under the user's data folder into
        /// settings, in the order Directory.GetFiles returns them, passing MergeFrom only the
        /// element names each file contains. The first file that fails to load stops the loop and
        /// its exception is returned, while files merged before it stay merged. A missing folder,
        /// or a loop with no failures, returns null.
        /// </summary>
        private static Exception AppendImports(ref ApplicationSettings settings)
        {
            var appendDir = Path.Combine(EnvironmentUtils.GetCurrentUserEVBENORDataFolder(), ImportsDirName);
            if (!Directory.Exists(appendDir))
            {
                return null; // silently, nothing to append
            }

            Exception readException = null;
            foreach (var path in Directory.GetFiles(appendDir, "*.xml"))
            {
                ApplicationSettings additionalSettings = null;
                List<string> specifiedFileds = new List<string>();
                readException = DeserializeSettingsFile(path, ref additionalSettings, specifiedFileds);
                
                if (readException != null)
                    return readException;

                if (additionalSettings == null)
                    continue;

                settings.MergeFrom(additionalSettings, specifiedFileds);
            }

            return readException;
        }

        /// <summary>
        /// Trims asterisks from both ends, then rejects the mask if a '*' or '?' is still left with
        /// at least one character on each side. Examples: "*.cpp" and "*foo*" pass, "a*b" and
        /// "src?x" fail, and "?abc" passes because nothing precedes the '?'.
        /// </summary>
        public static bool IsMaskPatternSupported(string pattern)
        {
            pattern = pattern.Trim(new[] { '*' });
            var regEx = new Regex(@"(.+(\*|\?).+)");
            if (regEx.IsMatch(pattern))
                return false;
            return true;
        }

        /// <summary>
        /// Returns the combined mode flags, falling back to StandartAnalyzer when every analysis is
        /// disabled and the sum is zero.
        /// </summary>
        public static int GetAnalysisMode(ApplicationSettings settings)
        {
            int useAnalysisModes = (int)GetAnalysisModeInternal(settings);
            if (useAnalysisModes == 0)
                useAnalysisModes = (int)AnalyzerMode.StandartAnalyzer;
            return useAnalysisModes;
        }

        /// <summary>
        /// Adds the value of each analysis mode whose Disable flag is false; the literal zero term
        /// adds nothing.
        /// </summary>
        private static AnalyzerMode GetAnalysisModeInternal(ApplicationSettings settings)
        {
            return (AnalyzerMode)((settings.Disable64BitAnalysis ? 0 : (int)AnalyzerMode.AnalysisMode64Bit) +
                   (0) +
                   (settings.DisableGAAnalysis ? 0 : (int)AnalyzerMode.AnalysisModeGA) +
                   (settings.DisableOPAnalysis ? 0 : (int)AnalyzerMode.AnalysisModeOP) +
                   (settings.DisableCSAnalysis ? 0 : (int)AnalyzerMode.AnalysisModeCS) +
                   (settings.DisableMISRAAnalysis ? 0 : (int)AnalyzerMode.AnalysisModeMISRA) +
                   (settings.DisableAUTOSARAnalysis ? 0 : (int)AnalyzerMode.AnalysisModeAUTOSAR) +
                   (settings.DisableOWASPAnalysis ? 0 : (int)AnalyzerMode.AnalysisModeOWASP));
        }
    }

    /// <summary>
    /// Wraps a read failure in a message that names the settings file and quotes the original
    /// exception's message; the protected constructor serves runtime serialization.
    /// </summary>
    [Serializable]
    public class SettingsLoadException : Exception
    {
        protected SettingsLoadException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public SettingsLoadException(Exception originalException, string settingsPath)
            : base(String.Format("An error was encountered while reading EVBENOR-Studio settings file '{0}': {1}",
                settingsPath, originalException.Message)) { }
    }
}
