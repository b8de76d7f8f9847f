/*
 * Reads and writes ApplicationSettings as XML files and supplies small helpers built on them. A
 * read takes a mutex keyed on the MD5 of the lowercased path (skipped when a FIPS exception is
 * flagged) and retries the deserialization. It may then merge every XML file in the
 * SettingsImports folder of the user data folder. LoadSettings adds a license fallback: on
 * Windows, a non-default file without valid credentials borrows them from the default settings
 * file and may raise OnSettingsContainsNonValidLicense. Load and save both record the resulting
 * object for GetLastLoadedSettings. The other helpers edit the space-separated list of disabled
 * error codes, check file masks and combine analyzer switches into one bitmask.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.IO;
using BelraVex.ObmeRix.CommonTypes;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace BelraVex.ObmeRix
{
    public static class SettingsUtils
    {
        public const string LicenseFileName = "EVBENOR-Studio.lic";

        /// <summary>
        /// Folder under the user data folder whose XML files are merged into loaded settings.
        /// </summary>
        private const string ImportsDirName = "SettingsImports";
        
        public static void ModifyDetactableErrors(ref string disabledErrorCodes, string code, bool enable)
        {
            // Keeps the list as uppercase codes, each followed by one space, so a match includes
            // the separator. Disabling "v503" in "V501 " appends to give "V501  V503 ". Trimming,
            // adding a trailing space and collapsing double spaces then give "V501 V503 ".
            code = code.ToUpper() + " ";

            if (disabledErrorCodes.Contains(code))
            {
                // Enabling removes the code with its space. Enabling an absent code or disabling a
                // present one changes only the spacing below.
                if (enable)
                    disabledErrorCodes = disabledErrorCodes.Replace(code, string.Empty);
            }
            else
            {
                if (!enable)
                    disabledErrorCodes = disabledErrorCodes + " " + code;
            }

            disabledErrorCodes = disabledErrorCodes.Trim();
            disabledErrorCodes = disabledErrorCodes + " ";
            disabledErrorCodes = disabledErrorCodes.Replace("  ", " ");
        }
        
        private static ApplicationSettings LoadSettingsInternal(string settingsPath, bool autoSettingsImportRequired = true, bool throwException = true)
        {
            // Captured by the lambda so the outcome of the read done inside the mutex can be
            // checked after it.
            Exception readException = null;
            ApplicationSettings settings = null;

            Action action = () =>
            {
                readException = DeserializeSettingsFile(settingsPath, ref settings);
            };

            if (EnvironmentUtils.HasFIPSException)
                action.Invoke();
            else
                EnvironmentUtils.ExecuteSynchronousOperationThroughMutex(action, settingsPath.ToLower().GetMD5());

            if (readException == null)
            {
                // Imports are merged only when the caller asks for it and the loaded file has
                // AutoSettingsImport set.
                if (!autoSettingsImportRequired ||
                    !settings.AutoSettingsImport)
                    return settings;

                // A failed import file fails the whole load even though the base file was read.
                // With throwException false the result is then null, not the partly merged
                // settings.
                readException = AppendImports(ref settings);
                if (readException == null)
                    return settings;
            }

            // readException is non-null here, coming either from the read or from the imports.
            if (throwException)
                throw readException;

            return null;
        }

        public delegate void SettingsContainsNonValidLicense(object sender, SettingsContainsNonValidLicenseEventArgs e);

        /// <summary>
        /// Raised with a null sender when the requested file's license is not valid and the default
        /// file's is, after the default credentials have been copied in.
        /// </summary>
        public static event SettingsContainsNonValidLicense OnSettingsContainsNonValidLicense;

        public static void LoadSettings(string settingsPath, ref ApplicationSettings appSettings)
        {
            string dummy;
            LoadSettings(settingsPath, ref appSettings, out dummy);
        }

        /// <summary>
        /// settingsWithLicensePath tells where the credentials in effect came from: the requested
        /// file, the default file when borrowed, or empty when neither holds usable ones. Off
        /// Windows, and for the default file itself, it stays the requested path.
        /// </summary>
        public static void LoadSettings(string settingsPath, ref ApplicationSettings appSettings, out string settingsWithLicensePath)
        {
            // Throws on a failed read before appSettings is assigned, so the caller's object stays
            // unchanged.
            appSettings = LoadSettingsInternal(settingsPath);

            ApplicationSettings settings = appSettings;
            settingsWithLicensePath = settingsPath;

            string defaultSettingsPath = EnvironmentUtils.GetDefaultSettingsPath();

            // Only a non-default file on Windows consults the default file. The comparison follows
            // the OS rule for path case.
            if (EnvironmentUtils.IsWindows &&
                !string.Equals(settingsPath, defaultSettingsPath, EnvironmentUtils.OSDependentPathComparisonOption))
            {
                if (string.IsNullOrWhiteSpace(settings.UserName) &&
                    string.IsNullOrWhiteSpace(settings.SerialNumber))
                {
                    settingsWithLicensePath = string.Empty;

                    // The import merge is asked for on the default file only when the requested
                    // file's AutoSettingsImport is off. A failure there gives null instead of an
                    // exception.
                    var defaultSettings = LoadSettingsInternal(defaultSettingsPath, !settings.AutoSettingsImport, throwException: false);

                    // Both fields must be present in the default file to be copied; otherwise the
                    // license path stays empty.
                    if (defaultSettings != null &&
                        !string.IsNullOrWhiteSpace(defaultSettings.UserName) &&
                        !string.IsNullOrWhiteSpace(defaultSettings.SerialNumber))
                    {
                        settingsWithLicensePath = defaultSettingsPath;
                        settings.UserName = defaultSettings.UserName;
                        settings.SerialNumber = defaultSettings.SerialNumber;
                    }
                }
                else
                {
                    string serialNumber;
                    string currentLicenseValidity;
                    string user;
                    LicenseInfoExtensions.LicenseTypes licenseType;

                    LicenseInfoExtensions.GetLicenseInfo(out user, out currentLicenseValidity, out licenseType, out serialNumber, settings);

                    // Any result other than the literal "valid" counts as unusable, so the default
                    // file is tried as a fallback.
                    if (currentLicenseValidity != "valid")
                    {
                        settingsWithLicensePath = string.Empty;

                        var defaultSettings = LoadSettingsInternal(defaultSettingsPath, !settings.AutoSettingsImport, throwException: false);

                        if (defaultSettings != null)
                        {
                            string defaultLicenseValidity;
                            string defaultLicenseUser;
                            string defaultSerialNumber;
                            LicenseInfoExtensions.LicenseTypes defaultLicenseType;

                            LicenseInfoExtensions.GetLicenseInfo(out defaultLicenseUser, out defaultLicenseValidity, out defaultLicenseType, out defaultSerialNumber, defaultSettings);

                            if (defaultLicenseValidity == "valid")
                            {
                                settingsWithLicensePath = defaultSettingsPath;
                                settings.UserName = defaultSettings.UserName;
                                settings.SerialNumber = defaultSettings.SerialNumber;

                                // Copied to a local before the null check, so a handler removed on
                                // another thread in between cannot cause a null reference.
                                var handle = OnSettingsContainsNonValidLicense;
                                if (handle != null)
                                    handle(null, new SettingsContainsNonValidLicenseEventArgs(settingsPath, defaultSettingsPath));
                            }
                        }

                    }
                }
            }

            // The data folder is ensured here too, because loading an explicit path does not need
            // it to exist.
            if (!Directory.Exists(EnvironmentUtils.GetCurrentUserEVBENORDataFolder()))
                Directory.CreateDirectory(EnvironmentUtils.GetCurrentUserEVBENORDataFolder());

            appSettings = settings;
            // Upgrade runs on every load with the current short version, after any credentials
            // were copied in.
            appSettings.Upgrade(EnvironmentUtils.GetShortCurrentVersion());
            lastSavedAppSettings = appSettings;
        }

        /// <summary>
        /// The settings last loaded (or saved) by this process; null before any.
        /// </summary>
        internal static ApplicationSettings lastSavedAppSettings;

        /// <summary>
        /// Returns the stored reference itself, so later edits to that object show here too.
        /// </summary>
        public static ApplicationSettings GetLastLoadedSettings()
        {
            return lastSavedAppSettings;
        }

        public static void SaveSettings(string settingsPath, ApplicationSettings settings)
        {
            // An empty path is an error here, where SettingsManager treats it as the default file.
            if (string.IsNullOrWhiteSpace(settingsPath))
                throw new ArgumentException("Path to settings can't be empty or whitespace");

            // Creates the parent folder, so a first start or a new export location can be written.
            string directory = Path.GetDirectoryName(settingsPath);
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            SerializeSettingsToFile(settingsPath, settings);
            lastSavedAppSettings = settings;
        }

        private static void SerializeSettingsToFile(string settingsPath, ApplicationSettings settings)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ApplicationSettings));
            // FileMode.Create truncates an existing file, and FileShare.ReadWrite lets readers
            // keep it open meanwhile, matching the shared open in DeserializeSettingsFile.
            using (var fileStream = new FileStream(settingsPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                // Encoding.UTF8 writes a byte order mark at the start of the file.
                using (TextWriter writer = new StreamWriter(fileStream, System.Text.Encoding.UTF8))
                {
                    xmlSerializer.Serialize(writer, settings);
                }
            }
        }

        internal static SettingsLoadException DeserializeSettingsFile(string settingsPath, ref ApplicationSettings settings, List<string> specifiedNodes = null)
        {
            SettingsLoadException settingsException = null;
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ApplicationSettings));
            // Four retries allow at most five attempts, run back to back with no wait between
            // them.
            const int retryCount = 4;
            var retry = 0;
            while (true)
            {
                try
                {
                    // Opened read-only with ReadWrite sharing, so a concurrent writer or reader
                    // does not block the read.
                    using (FileStream fileStream = new FileStream(settingsPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        settings = (ApplicationSettings)xmlSerializer.Deserialize(fileStream);
                        settingsException = null;
                    }

                    // Only the import merge passes a list. The file is then parsed again with
                    // XmlDocument to collect the names of the elements directly under the
                    // ApplicationSettings root.
                    if (specifiedNodes != null)
                    {
                        var result = new List<string>();
                        XmlDocument xDoc = new XmlDocument();
                        // A null resolver keeps the document from fetching external resources such
                        // as a DTD.
                        xDoc.XmlResolver = null;
                        xDoc.Load(settingsPath);

                        foreach (var node in xDoc.ChildNodes)
                        {
                            if (node is XmlNode &&
                                ((XmlNode)node).Name.Equals(typeof(ApplicationSettings).Name))
                            {
                                var root = (XmlNode)node;
                                foreach (var rNode in root.ChildNodes)
                                {
                                    if (rNode is XmlNode)
                                        result.Add(((XmlNode)rNode).Name);
                                }
                            }
                        }
                        // Names are added only after the whole scan succeeds, so an attempt that
                        // fails and is retried leaves no partial list.
                        specifiedNodes.AddRange(result);
                    }
                }
                catch (Exception ex)
                {
                    if (retry < retryCount)
                    {
                        retry++;
                        continue;
                    }

                    // XmlSerializer reports malformed XML as InvalidOperationException, so bad
                    // content is also wrapped and returned rather than thrown.
                    if (ex is UnauthorizedAccessException ||
                        ex is InvalidOperationException ||  // we use it to throw FIPS policy exception
                        ex is IOException)
                    {
                        settingsException = new SettingsLoadException(ex, settingsPath);
                        System.Threading.Thread.Sleep(100);
                        return settingsException;
                    }

                    // Any other exception type escapes to the caller after the last attempt.
                    throw;
                }
                break;
            }

            return settingsException;
        }

        private static Exception AppendImports(ref ApplicationSettings settings)
        {
            // A missing imports folder means nothing to merge and no error.
            var importedSettingsDir = Path.Combine(EnvironmentUtils.GetCurrentUserEVBENORDataFolder(), ImportsDirName);

            if (!Directory.Exists(importedSettingsDir))
                return null;

            Exception exception = null;
            var configs = Directory.GetFiles(importedSettingsDir, "*.xml");
            foreach (var config in configs)
            {
                ApplicationSettings importedSettings = null;
                var specifiedNodes = new List<string>();

                // Each import is read without the mutex, together with the names of the settings
                // elements it contains, which MergeFrom receives.
                exception = DeserializeSettingsFile(config, ref importedSettings, specifiedNodes);

                // The first unreadable import ends the loop, and imports merged before it stay
                // merged into settings.
                if (exception != null)
                    return exception;

                if (importedSettings != null)
                    settings.MergeFrom(importedSettings, specifiedNodes);
            }

            return exception;
        }

        public static bool IsMaskPatternSupported(string pattern)
        {
            // We read masks without *, so don't accept masks with underlying asterisk
            pattern = pattern.Trim('*');
            // After asterisks are trimmed from both ends, the pattern matches a * or ? with at
            // least one character on each side. "*foo*" is supported and "a*b" or "x?y" are not.
            // "?ab" passes, because only asterisks are trimmed and the ? has nothing before it.
            var unsupportedCharsCondition = new Regex(@"(.+(\*|\?).+)");

            if (unsupportedCharsCondition.IsMatch(pattern))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A mask with a wildcard inside it ("a*b"), which a filter's LIKE can't take.
        /// </summary>
        public static bool IsWildCardPattern(string pattern)
        {
            return !IsMaskPatternSupported(pattern);
        }

        public static int GetAnalysisMode(ApplicationSettings settings)
        {
            var s = (int)GetAnalysisModeInternal(settings);
            // With no analyzer enabled the mask is 0, which is replaced by 1024, so the result is
            // never 0.
            return s == 0 ? 1024 : s;
        }

        private static AnalyzerMode GetAnalysisModeInternal(ApplicationSettings settings)
        {
            // Each analyzer that is not disabled contributes its AnalyzerMode flag, and the flags
            // are OR-ed into one value.
            return (AnalyzerMode)((settings.Disable64BitAnalysis ? 0 : (int)AnalyzerMode.Garsanor) |
                                  (settings.DisableGAAnalysis ? 0 : (int)AnalyzerMode.GA) |
                                  (settings.DisableOPAnalysis ? 0 : (int)AnalyzerMode.OP) |
                                  (settings.DisableCSAnalysis ? 0 : (int)AnalyzerMode.CS) |
                                  (settings.DisableMISRAAnalysis ? 0 : (int)AnalyzerMode.MISRA) |
                                  (settings.DisableAUTOSARAnalysis ? 0 : (int)AnalyzerMode.AUTOSAR) |
                                  (settings.DisableOWASPAnalysis ? 0 : (int)AnalyzerMode.OWASP));
        }

        /// <summary>
        /// Immutable pair of paths sent with OnSettingsContainsNonValidLicense: the requested
        /// settings file and the default file whose license was used.
        /// </summary>
        public class SettingsContainsNonValidLicenseEventArgs
        {
            public string SpecifiedSettingsPath
            {
                get { return _specifiedSettingsPath; }
            }

            public string DefaultSettingsPath
            {
                get { return _defaultSettingsPath; }
            }

            private readonly string _specifiedSettingsPath;
            private readonly string _defaultSettingsPath;

            public SettingsContainsNonValidLicenseEventArgs(string specifiedSettingsPath, string defaultSettingsPath)
            {
                _specifiedSettingsPath = specifiedSettingsPath;
                _defaultSettingsPath = defaultSettingsPath;
            }
        }
    }

    [Serializable]
    public class SettingsLoadException: Exception
    {
        /// <summary>
        /// Serialization constructor that lets this [Serializable] exception be rebuilt when
        /// deserialized.
        /// </summary>
        protected SettingsLoadException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
		base(info, context)
        {
        }

        /// <summary>
        /// Only the original message is kept, combined here with the path; the original exception
        /// is not stored as InnerException.
        /// </summary>
        public SettingsLoadException(Exception originalException, string settingsPath)
            : base(string.Format("An error was encountered while reading EVBENOR-Studio settings file '{0}': {1}",
                                    settingsPath, originalException.Message))
        {
        }

    }
}
