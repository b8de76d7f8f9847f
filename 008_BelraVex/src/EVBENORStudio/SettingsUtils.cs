/*
 * Loads, saves and migrates ApplicationSettings XML files. A load reads the file under a lock
 * keyed by its path, retrying reads that fail, and may then merge every XML file from the user's
 * imports folder through MergeFrom before calling Upgrade. LoadSettings also borrows the license
 * name and serial number from the default settings file when a separately given file has none or
 * an invalid one, and raises OnSettingsContainsNonValidLicense in the invalid case. Helpers edit
 * the disabled-code string, check mask patterns and combine the Disable flags into an analyzer
 * mode bitmask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Threading;
using BelraVex.ObmeRix.CommonTypes;
using System.Text.RegularExpressions;


namespace BelraVex.ObmeRix
{
    public static class SettingsUtils
    {
        /// <summary>
        /// Raised by LoadSettings, with a null sender, when the specified file's license is not
        /// valid but the default file's license is.
        /// </summary>
        public static event SettingsContainsNonValidLicense OnSettingsContainsNonValidLicense;

        public delegate void SettingsContainsNonValidLicense(Object sender, SettingsContainsNonValidLicenseEventArgs e);

        /// <summary>
        /// Adds a code (enable false) or removes every occurrence of it (enable true), then
        /// normalises the string. For example, adding "v2" to "V001 ": the code becomes "V2 " and
        /// is not found, so the string becomes "V001  V2 ". Trimming and re-adding a space keep it
        /// "V001  V2 ", and the final Replace yields "V001 V2 ". The lookup is a substring match on
        /// "CODE ".
        /// </summary>
        public static void ModifyDetactableErrors(ref string disabledErrorCodes, string code, bool enable)
        {
            code = code.ToUpper() + " ";
            if (disabledErrorCodes.Contains(code))
            {
                if (enable)
                    disabledErrorCodes = disabledErrorCodes.Replace(code, String.Empty);
            }
            else if(!enable)
                disabledErrorCodes = disabledErrorCodes + " " + code;
            disabledErrorCodes = disabledErrorCodes.Trim();
            disabledErrorCodes = disabledErrorCodes + " ";
            disabledErrorCodes = disabledErrorCodes.Replace("  ", " ");
        }

        /// <summary>
        /// Returns null only when throwException is false and reading or importing failed; when
        /// throwException is true, the stored exception is thrown instead.
        /// </summary>
        private static ApplicationSettings LoadSettingsInternal(string settingsPath, bool autoSettingsImportRequired = true, bool throwException = true)
        {
            System.Exception readException = null;

            ApplicationSettings settings = null;
            // The read is wrapped in a delegate so it can run either directly or inside
            // ExecuteSynchronousOperationThroughMutex.
            var settingsLocker = new Action( () =>
            {
                readException = DeserializeSettingsFile(settingsPath, ref settings);
            });

            // When HasFIPSException is set, the read runs without the lock. Otherwise the lock key
            // is GetMD5 of the lowercased path, so different casings of one path share a lock.
            if(EnvironmentUtils.HasFIPSException)
                settingsLocker();
            else
                  EnvironmentUtils.ExecuteSynchronousOperationThroughMutex(settingsLocker,
                  settingsPath.ToLower().GetMD5(), true);

            // Settings import makes sense only if current settings file has been successfully readed
            if (readException == null)
            {
                // Imports are applied only when the caller asks for them and the loaded file
                // itself has AutoSettingsImport set.
                if (!autoSettingsImportRequired || !settings.AutoSettingsImport)
                    return settings;
                readException = AppendImports(ref settings);
                if (readException == null)
                    return settings;
                // otherwise go to the end of the method and (if it's required) throw an exception
            }
            if (throwException)
                throw readException;

            return null;
        }

        public static void LoadSettings(string settingsPath, ref ApplicationSettings appSettings)
        {
            string settingsWithLicensePath;
            LoadSettings(settingsPath, ref appSettings, out settingsWithLicensePath);
        }

        /// <summary>
        /// settingsWithLicensePath reports which file supplied the name and serial number. It is
        /// the specified path by default, the default path when credentials were borrowed from it,
        /// or empty when a fallback was tried and found nothing usable. The fallback runs only on
        /// Windows and only when settingsPath differs from the default path.
        /// </summary>
        public static void LoadSettings(string settingsPath, ref ApplicationSettings appSettings, out string settingsWithLicensePath)
        {
            // If an opened settings path is resolved by the default way (settingsPath is null),
            // then we have written a license using the current user name and serial number, and
            // it's OK. If it's resolved by a specified path, then we should check default settings
            // file to guarantee that the license was written into it.
            appSettings = LoadSettingsInternal(settingsPath);

            var localAppSettings = appSettings;
            settingsWithLicensePath = settingsPath;

            string defaultSettingsPath = EnvironmentUtils.GetDefaultSettingsPath();

            if(EnvironmentUtils.IsWindows)
                if (!string.Equals(settingsPath, defaultSettingsPath, 
                    EnvironmentUtils.OSDependentPathComparisonOption))
            {
                // With no credentials at all, the default file is read without throwing on
                // failure; its values are used only when both are non-blank.
                if (String.IsNullOrWhiteSpace(localAppSettings.UserName) && String.IsNullOrWhiteSpace(localAppSettings.SerialNumber))
                {
                    settingsWithLicensePath = string.Empty;

                    // Imports are requested for the default file only when the specified file's
                    // own AutoSettingsImport was off.
                    ApplicationSettings defaultAppSettings = LoadSettingsInternal(defaultSettingsPath, autoSettingsImportRequired:!localAppSettings.AutoSettingsImport, throwException:false);

                    if(defaultAppSettings != null &&
                       !String.IsNullOrWhiteSpace(defaultAppSettings.UserName) &&
                       !String.IsNullOrWhiteSpace(defaultAppSettings.SerialNumber))
                    {
                        settingsWithLicensePath = defaultSettingsPath;

                        localAppSettings.UserName = defaultAppSettings.UserName;
                        localAppSettings.SerialNumber = defaultAppSettings.SerialNumber;
                    }
                }
                else
                {
                    string licenseMessage, licenseStatus, licenseInfo;
                    LicenseInfoExtensions.LicenseTypes licenseType;
                    LicenseInfoExtensions.GetLicenseInfo(out licenseMessage, out licenseStatus, out licenseType, out licenseInfo, localAppSettings);

                    // The status must equal "valid" exactly. Any other status triggers the
                    // fallback, which copies credentials only if the default file's license is
                    // valid.
                    if (licenseStatus != "valid")
                    {
                        settingsWithLicensePath = string.Empty;

                        ApplicationSettings defaultAppSettings = LoadSettingsInternal(defaultSettingsPath, autoSettingsImportRequired:!localAppSettings.AutoSettingsImport, throwException:false);

                        if(defaultAppSettings != null)
                        {
                            string defaultLicensStatus;
                            LicenseInfoExtensions.LicenseTypes defaultLicensType;
                            string defaultLicenseMessage, defaultLicenseInfo;
                            LicenseInfoExtensions.GetLicenseInfo(out defaultLicenseMessage, out defaultLicensStatus, out defaultLicensType, out defaultLicenseInfo, defaultAppSettings);
                            if(defaultLicensStatus == "valid")
                            {
                                settingsWithLicensePath = defaultSettingsPath;

                                localAppSettings.UserName = defaultAppSettings.UserName;
                                localAppSettings.SerialNumber = defaultAppSettings.SerialNumber;

                                if(OnSettingsContainsNonValidLicense != null)
                                    OnSettingsContainsNonValidLicense(null, 
                                        new SettingsContainsNonValidLicenseEventArgs(settingsPath, defaultSettingsPath));
                            }
                        }
                    }
                }
            }

            if(!Directory.Exists(EnvironmentUtils.GetCurrentUserEVBENORDataFolder()))
                    Directory.CreateDirectory(EnvironmentUtils.GetCurrentUserEVBENORDataFolder());

            appSettings = localAppSettings;
            // Upgrade runs last, after imports and borrowed credentials, so values from import
            // files also go through the migrations.
            appSettings.Upgrade(EnvironmentUtils.GetShortCurrentVersion());
        }

        /// <summary>
        /// Immutable carrier for the two paths involved in the license fallback.
        /// </summary>
        public class SettingsContainsNonValidLicenseEventArgs
        {
            readonly string _specifiedSettingsPath;
            readonly string _defaultSettingsPath;

            public string SpecifiedSettingsPath
            {
                get { return _specifiedSettingsPath; }
            }

            public string DefaultSettingsPath
            {
                get { return _defaultSettingsPath; }
            }

            public SettingsContainsNonValidLicenseEventArgs(string specifiedSettingsPath, string defaultSettingsPath)
            {
                _specifiedSettingsPath = specifiedSettingsPath;
                _defaultSettingsPath = defaultSettingsPath;
            }
        }

        /// <summary>
        /// Rejects a null, empty or whitespace path, creates the parent directory if needed, and
        /// writes the whole settings object as XML.
        /// </summary>
        public static void SaveSettings(string settingsPath, ApplicationSettings settings)
        {
            if (string.IsNullOrWhiteSpace(settingsPath)) throw new ArgumentException("Path to settings can't be empty or whitespace");

            string settingsDir = Path.GetDirectoryName(settingsPath);
            if (!Directory.Exists(settingsDir))
                Directory.CreateDirectory(settingsDir);
            SerializeSettingsToFile(settingsPath, settings);
        }

        static void SerializeSettingsToFile(string settingsPath, ApplicationSettings settings)
        {
            var ns = new XmlSerializer(typeof(ApplicationSettings));
            // FileMode.Create truncates an existing file, and the UTF-8 writer starts it with a
            // byte order mark.
            using (FileStream fs = new FileStream(settingsPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                using (TextWriter textWriter = new StreamWriter(fs, encoding:Encoding.UTF8))
                {
                    ns.Serialize(textWriter, settings);
                }
            }
        }

        /// <summary>
        /// Makes up to five attempts. On success it returns null and settings holds the new object.
        /// When specifiedNodes is given, the names of the direct child elements of the
        /// ApplicationSettings root are appended to it.
        /// </summary>
        static SettingsLoadException DeserializeSettingsFile(string settingsPath, ref ApplicationSettings settings, List<string> specifiedNodes = null)
        {
            SettingsLoadException result = null;

            var ns = new XmlSerializer(typeof(ApplicationSettings));
            FileStream fs = null;

            int i = 0;
            while (true)
            {
                try
                {
                    using (fs = new FileStream(settingsPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        settings = (ApplicationSettings)ns.Deserialize(fs);
                        result = null;
                    }

                    if (specifiedNodes != null)
                    {
                        List<string> actualSpecifiedNodes = new List<string>();

                        XmlDocument doc = new XmlDocument();
                        // Setting XmlResolver to null stops the document from resolving external
                        // resources, such as DTDs or entities, that the file references.
                        doc.XmlResolver = null;
                        doc.Load(settingsPath);
                        foreach (var rootNode in doc.ChildNodes)
                            if ((rootNode is XmlNode) && ((XmlNode)rootNode).Name.Equals(typeof(ApplicationSettings).Name))
                                foreach (var item in ((XmlNode)rootNode).ChildNodes)
                                    if (item is XmlNode)
                                        actualSpecifiedNodes.Add(((XmlNode)item).Name);

                        // Names are collected in a local list and added only after the whole
                        // document has been read, so a failed Load leaves specifiedNodes unchanged
                        // before the retry.
                        specifiedNodes.AddRange(actualSpecifiedNodes);
                    }

                    break;
                }
                catch (Exception ex)
                {
                    // Failures with i from 0 to 3 retry at once, so the code below sees only the
                    // fifth failure. That failure is wrapped and returned after 100 ms if it is an
                    // access, IO or InvalidOperationException (XmlSerializer reports malformed XML
                    // this way), and rethrown otherwise.
                    if (i < 4)
                    { i++; continue; }

                    if (ex is UnauthorizedAccessException ||
                        ex is InvalidOperationException ||
                        ex is IOException)
                    {
                        result = new SettingsLoadException(ex, settingsPath);
                        Thread.Sleep(100);
                        return result;
                    }
                    else 
                    {
                        throw;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Merges each *.xml file from the SettingsImports folder under the user data folder, in
        /// the order Directory.GetFiles returns them, so a later file overwrites scalar fields an
        /// earlier one set. A missing folder gives null. The first file that fails to load stops
        /// the loop and its error is returned, with earlier imports already merged.
        /// </summary>
        static System.Exception AppendImports(ref ApplicationSettings settings)
        {
            string importsDir = Path.Combine(EnvironmentUtils.GetCurrentUserEVBENORDataFolder(), ImportsDirName);
            if (!Directory.Exists(importsDir))
                return null;

            System.Exception result = null;
            string[] possibleImports = Directory.GetFiles(importsDir, "*.xml");
            foreach (string importCandidate in possibleImports)
            {
                ApplicationSettings toMerge = null;
                // Collects the names of the elements actually present in the import file, which
                // limits MergeFrom to those fields, so the defaults of absent elements never
                // overwrite local values.
                List<string> specifiedNodes = new List<string>();
                result = DeserializeSettingsFile(importCandidate, ref toMerge, specifiedNodes);

                if (result != null)
                    return result;

                if (toMerge != null)
                    settings.MergeFrom(toMerge, specifiedNodes);
            }

            return result;
        }

        //In order not to break backward compatibility the mask patterns of ApplicationSettings.PathMasks and ApplicationSettings.FileMasks fields don't have the same format.
        public static bool IsMaskPatternSupported(string pattern)
        {
            // Leading and trailing asterisks are removed first; then any '*' or '?' with at least
            // one character on each side rejects the pattern. "*.tlh" becomes ".tlh" and passes,
            // "foo*bar" fails, and "foo?" passes because nothing follows the '?'.
            pattern = pattern.Trim('*');

            var rx = new Regex(@"(.+(\*|\?).+)");
            if (rx.IsMatch(pattern))
            {
                return false;
            }
            return true;
        }

        public const string LicenseFileName = "EVBENOR-Studio.lic";

        const string ImportsDirName = "SettingsImports";

        /// <summary>
        /// Returns the combined flags as an int, replacing an empty combination with NonAnalyze.
        /// </summary>
        public static int GetAnalysisMode(ApplicationSettings settings)
        {
            int analyzersMode = (int)GetAnalysisModeInternal(settings);
            if (analyzersMode == (int)AnalyzerMode.None)
                return (int)AnalyzerMode.NonAnalyze;
            return analyzersMode;
        }

        /// <summary>
        /// Each enabled analyzer contributes its flag and each disabled one contributes None. With
        /// the class defaults, only DisableGAAnalysis and DisableOPAnalysis are false, giving
        /// AnalyzerGeneral | AnalyzerOptimizations.
        /// </summary>
        static AnalyzerMode GetAnalysisModeInternal(ApplicationSettings settings)
        {
            return (
                (settings.Disable64BitAnalysis ? AnalyzerMode.None : AnalyzerMode.Analyzer64Bit) |
                (settings.DisableGAAnalysis ? AnalyzerMode.None : AnalyzerMode.AnalyzerGeneral) |
                (settings.DisableOPAnalysis ? AnalyzerMode.None : AnalyzerMode.AnalyzerOptimizations) |
                (settings.DisableCSAnalysis ? AnalyzerMode.None : AnalyzerMode.AnalyzerCS) |
                (settings.DisableMISRAAnalysis ? AnalyzerMode.None : AnalyzerMode.AnalyzerMISRA) |
                (settings.DisableAUTOSARAnalysis ? AnalyzerMode.None : AnalyzerMode.AnalyzerAUTOSAR) |
                (settings.DisableOWASPAnalysis ? AnalyzerMode.None : AnalyzerMode.AnalyzerOWASP)
            );
        }
    }

    [Serializable]
    public class SettingsLoadException : Exception
    {
        /// <summary>
        /// Builds a message naming the settings file; only the original exception's message text is
        /// carried over.
        /// </summary>
        public SettingsLoadException(Exception originalException, string settingsPath)
            : base(string.Format("An error was encountered while reading EVBENOR-Studio settings file '{0}': {1}",
                    settingsPath, originalException.Message))
        { }

        /// <summary>
        /// Serialization constructor used when a serialized exception is restored.
        /// </summary>
        protected SettingsLoadException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
