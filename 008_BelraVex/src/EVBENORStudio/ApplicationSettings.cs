/*
 * Holds the user settings of the studio, which are stored as XML, and the logic that works on
 * them. XmlSerializer fills a public field only when that field's element is present in the file,
 * so each field initializer is the value used for older files that lack it. SettingsUtils first
 * deserializes a file and may merge import files into it through MergeFrom. It then calls Upgrade,
 * which compares the stored Version with the running version and applies each migration step that
 * is newer than the file. The path helpers choose the source tree root, and GenerateLicFile
 * mirrors UserName and SerialNumber into a two-line license file, rewriting it only when its
 * contents differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BelraVex.ObmeRix.CommonTypes;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Diagnostics.CodeAnalysis;


namespace BelraVex.ObmeRix
{
    public class ApplicationSettings
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor: it creates the instance first, then
        /// overwrites only the fields whose elements appear in the XML.
        /// </summary>
        public ApplicationSettings()
        { }

        /// <summary>
        /// Stamps the given version, so a later Upgrade with the same version returns at once and
        /// applies no migrations.
        /// </summary>
        public ApplicationSettings(Version version):this()
        {
            this.Version = version.ToString();
        }

        public const string SourceTreeRootMarker = "|?|";

        [XmlArray]
        public string[] Filters = new string[] { };

        /// <summary>
        /// File name masks. For files older than 4.51, Upgrade moves any mask containing a slash or
        /// backslash from this list into PathMasks, and drops masks that IsMaskPatternSupported
        /// rejects.
        /// </summary>
        [XmlArray]
        public string[] FileMasks = new string[] { "*.tlh", "*.tli" };

        /// <summary>
        /// Path fragments written with backslash separators. MergeFrom unions this array with an
        /// imported one and removes duplicates, and several Upgrade steps append single entries to
        /// it.
        /// </summary>
        [XmlArray]
        public string[] PathMasks = new string[] { 
            "\\boost\\", "\\zlib\\", "\\png\\", "\\libpng\\", "\\pnglib\\",
            "\\freetype\\", "\\ImageMagick\\", "\\jpeglib\\", "\\libxml\\", "\\libxslt\\",
            "\\tifflib\\", "\\wxWidgets\\", "\\libtiff\\", "\\mesa\\", "\\cximage\\", "\\bzip2-",
            "\\bzip2\\", "\\Epic Games\\UE_"
        };

        /// <summary>
        /// Space-separated names of toolbar buttons; the 4.60 upgrade step appends one more name to
        /// this string.
        /// </summary>
        public string UncheckedButtons = 
            "toolstrip_L3Warnings " +
            "toolStripButton_OP " + 
            "toolStripButton_64";

        // Note: Do not forget to update SettingsUtils.IsMaskPatternSupported method if you add
        // a new exlude mask here.
        public bool FalseAlarmsEnabled;
        public bool InsertFalseAlarmComment;

        /// <summary>
        /// Must equal the name of the field below, because MergeFrom finds that field by comparing
        /// FieldInfo.Name with this constant, so it can union the codes instead of overwriting
        /// them.
        /// </summary>
        const string DisableDetectableErrorsName = "DisableDetectableErrors";
        /// <summary>
        /// Space-separated upper-case codes, each followed by one space, including the last one.
        /// ModifyDetactableErrors keeps this form because it looks a code up as "CODE " with a
        /// trailing space.
        /// </summary>
        public string DisableDetectableErrors = 
            "V001 V122 V126 V201 V202 V203 V2001 V2002 V2003 V2004 V2005 V2006 V2007 V2008 V2009 V2010 " +
            "V2011 V2012 V2013 V2501 V2502 V2503 V2504 V2505 V2506 V2507 V2508 V2509 V2510 " +
            "V2511 V2512 V2513 V2514 V2515 V2516 V2517 V2518 V2519 V2520 V2521 V2522 V2523 " +
            "V2524 V2525 V3163 V3164 ";

        public bool EnableSuppressedMessagesInStatistics;
        public bool ReportDisabledRules;
        public bool AutoloadUnrealEngineLog;
        public bool IntermodularAnalysisCpp;
        public string UserName = String.Empty;
        public string SerialNumber = String.Empty;
        public string Version = String.Empty;
        public string InstallDir = String.Empty;
        public SerializableDictionary<AnalyzerType, List<uint>> StatisticsFilter = new SerializableDictionary<AnalyzerType, List<uint>>();

        public bool RemoveIntermediateFiles = true;
        public bool IncrementalAnalysis = true;
        public bool UseSolutionFolderAsInitial = true;
        public bool Disable64BitAnalysis = true;
        public bool DisableGAAnalysis;
        public bool DisableOPAnalysis;
        public bool DisableCSAnalysis = true;
        public bool DisableGAAnalysisCs;
        public bool DisableMISRAAnalysis = true;
        public bool DisableAUTOSARAnalysis = true;
        public bool DisableOWASPAnalysis = true;
        public bool DisableOWASPAnalysisCs = true;
        public bool PerformPreBuildStep;
        public bool PerformTFVCCheckout;
        public bool AutoSettingsImport;
        /// <summary>
        /// Defaults to the processor count; Math.Max keeps the value at 1 or more.
        /// </summary>
        public int ThreadCount = Math.Max(1, Environment.ProcessorCount);
        public bool NoNoise;
        public bool CheckForNewVersions = true;
        public PreprocessorOptions Preprocessor;
        public string TypesForNonLargeArrays = String.Empty;
        /// <summary>
        /// Root used for relative paths unless UseSolutionDirAsSourceTreeRoot is set. The 5.6
        /// upgrade step makes a non-empty value end with the directory separator.
        /// </summary>
        public string SourceTreeRoot = string.Empty;
        /// <summary>
        /// When true, GetActiveSourceTreeRoot returns the solution directory passed by the caller
        /// and ignores SourceTreeRoot.
        /// </summary>
        public bool UseSolutionDirAsSourceTreeRoot = false;

        public ColumnStates ColumnStates = new ColumnStates();


        public SaveModifiedLogStates SaveModifiedLog = SaveModifiedLogStates.SaveOneFormat;
        public bool ShowEVBENORTrayIcon = true;
        public bool DisplayCWE = false;
        public bool DisplaySAST = false;
        public IncrementalDepthLevels IncrementalDepthLevel = IncrementalDepthLevels.Show_Level1_and_Level2;
        public string SafeTypes = string.Empty;

        public TraceMode TraceModeEVBENOR = TraceMode.Off;
        public IntegratedHelpLanguage HelpLanguage = IntegratedHelpLanguage.NotSet;
        public bool DontCloseAfterAnalysis;
        public bool SaveAfterEachMarkAsFalseAlarm = true;

        public AnalysisTimeout AnalysisTimeout = AnalysisTimeout.After_10_minutes;
        public IncrementalAnalysisTimeout IncrementalAnalysisTimeout = IncrementalAnalysisTimeout.After_2_minutes;

        /// <summary>
        /// Migrates settings read from an older file, in place. A missing Version counts as 0.0, so
        /// every step below runs; a malformed Version makes the Version constructor throw. The
        /// steps are separate ifs in ascending order, so a file from 4.40 passes every step from
        /// 4.50 on: the 4.50 step sets Preprocessor to VisualCPPAfterClang, and the 6.21 step then
        /// turns that into VisualCPP. A file newer than the running version matches no step but is
        /// still stamped with the running version.
        /// </summary>
        public void Upgrade(Version currentEVBENORVersion)
        {
            Version version = new Version(0, 0);
            if (!String.IsNullOrEmpty(Version))
            {
                version = new Version(Version);
            }

            // Equal versions mean the file was already written or upgraded by this version, so
            // nothing is changed.
            if (version == currentEVBENORVersion)
            {
                return;
            }

            // Settings structure was changed in the provided version
            Version = currentEVBENORVersion.ToString();

            // Port ApplicationSettings from version 4.35 and below to 4.36 version
            if (version < new Version(4, 36))
            {
                // Passing false adds the code to the disabled list when it is not there yet; a
                // code already in the list stays listed once.
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V001", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V122", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V126", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V201", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V202", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V203", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2001", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2002", false);
            }

            if (version < new Version(4, 37))
            {
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2003", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2004", false);
            }

            if (version < new Version(4, 38))
            {
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2005", false);
            }

            if (version < new Version(4, 50))
            {
                Preprocessor = PreprocessorOptions.VisualCPPAfterClang;
            }

            if (version < new Version(4, 51))
            {
                // Starts from the existing path masks, so file masks that contain a path separator
                // can be appended to them.
                List<string> pathMasks = new List<string>(PathMasks);

                List<string> fileMasks = new List<string>();
                foreach (string mask in FileMasks)
                {
                    // Unsupported masks are dropped. Supported ones are routed by whether they
                    // contain a slash or backslash: for example "*.tlh" stays a file mask, while
                    // "\gen\*" becomes a path mask.
                    if (SettingsUtils.IsMaskPatternSupported(mask))
                    {
                        if (mask.Contains("/") || mask.Contains("\\"))
                        {
                            pathMasks.Add(mask);
                        }
                        else
                        {
                            fileMasks.Add(mask);
                        }
                    }
                }

                // Walks backwards so RemoveAt does not shift entries not yet visited. Empty masks
                // are kept, and unsupported path masks are removed.
                for (Int32 j = pathMasks.Count - 1; j >= 0; j --)
                {
                    string mask = pathMasks[j];
                    if (!string.IsNullOrEmpty(mask) && !SettingsUtils.IsMaskPatternSupported(mask))
                    {
                        pathMasks.RemoveAt(j);
                    }
                }

                FileMasks = fileMasks.ToArray();
                PathMasks = pathMasks.ToArray();
            }

            if (version < new Version(4, 52))
            {
                // Grows the array by one and stores the new mask at the last index.
                string[] pathMasks = new string[PathMasks.Length + 1];
                PathMasks.CopyTo(pathMasks, 0);
                pathMasks[PathMasks.Length] = "\\wxWidgets\\";
                PathMasks = pathMasks;
            }

            if (version < new Version(4, 55))
            {
                string[] pathMasks = new string[PathMasks.Length + 1];
                PathMasks.CopyTo(pathMasks, 0);
                pathMasks[PathMasks.Length] = "\\libtiff\\";
                PathMasks = pathMasks;
            }

            if (version < new Version(4, 60))
            {
                // Trimming first avoids a double space before the appended name; the result again
                // ends with a space.
                UncheckedButtons = UncheckedButtons.TrimEnd(' ') + " toolStripButton_OP ";
            }

            if (version < new Version(4, 70))
            {
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2006", false);
            }

            if (version < new Version(4, 75))
            {
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2007", false);
            }

            if (version < new Version(5, 0))
            {
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2008", false);
            }

            if (version < new Version(5, 4))
            {
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2009", false);
            }

            if (version < new Version(5, 6))
            {
                // Only a non-empty root is changed; for example C:\src becomes C:\src\ on Windows.
                if (!string.IsNullOrEmpty(SourceTreeRoot))
                {
                    if (!SourceTreeRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        SourceTreeRoot += Path.DirectorySeparatorChar;
                    }
                }
            }

            if (version < new Version(5, 17))
            {
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2010", false);
            }

            if (version < new Version(5, 18))
            {
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2011", false);
            }

            if (version < new Version(5, 20))
            {
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2012", false);
            }

            if (version < new Version(5, 23))
            {
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2013", false);
            }

            // This step uses <= and passes enable: true, so V1006 is removed from the disabled
            // list rather than added, including for files written by 6.16 itself.
            if (version <= new Version(6, 16))
            {
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V1006", enable:true);
            }


            // Also uses <=. Both Clang and VisualCPPAfterClang become VisualCPP, and other values
            // stay as they are.
            if (version <= new Version(6, 21))
            {
                if (Preprocessor == PreprocessorOptions.Clang || Preprocessor == PreprocessorOptions.VisualCPPAfterClang)
                {
                    Preprocessor = PreprocessorOptions.VisualCPP;
                }
            }

            if (version < new Version(6, 27))
            {
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2501", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2502", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2503", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2504", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2505", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2506", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2507", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2508", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2509", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2510", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2511", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2512", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2513", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2514", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2515", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2516", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2517", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2518", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2519", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2520", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2521", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2522", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2523", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2524", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V2525", false);
            }

            if (version < new Version(7, 10))
            {
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V3163", false);
                SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V3164", false);
            }
        }

        /// <summary>
        /// Makes a file path relative to the active root. If UseSolutionDirAsSourceTreeRoot is set
        /// and solutionDir keeps its default of null, the root passed on is null.
        /// </summary>
        public string TransformPathToRelative(string absolutePath, string solutionDir = null)
        {
            return PathUtils.TransformPathToRelative(
                absolutePath,
                GetActiveSourceTreeRoot(solutionDir),
                isMakingFilePath: true
            );
        }

        /// <summary>
        /// Returns solutionDir exactly as given, which may be null or empty, when the flag is set.
        /// </summary>
        public string GetActiveSourceTreeRoot(string solutionDir)
        {
            return UseSolutionDirAsSourceTreeRoot ?
                solutionDir :
                SourceTreeRoot;
        }

        /// <summary>
        /// Inverse of TransformPathToRelative with the same choice of root; here solutionDir
        /// defaults to an empty string instead of null.
        /// </summary>
        public string TransformPathToAbsolute(string relativePath, string solutionDir = "")
        {
            return PathUtils.TransformPathToAbsolute(
                relativePath,
                GetActiveSourceTreeRoot(solutionDir)
            );
        }

        /// <summary>
        /// Writes UserName and SerialNumber, one per line, in UTF-8 with its byte order mark. That
        /// is exactly the form IsLicenseFileRelevant accepts, so a file that is already current is
        /// left alone. If either value is empty, the license file is deleted instead.
        /// </summary>
        public void GenerateLicFile(string licenseFilePath)
        {
            if (UserName.Length == 0 || SerialNumber.Length == 0)
            {
                File.Delete(licenseFilePath);
                return;
            }
            Encoding licenseEncoding = Encoding.UTF8;
            if (!IsLicenseFileRelevant(licenseFilePath, licenseEncoding))
            {
                // FileMode.Create truncates an existing file; closing the writer flushes it and
                // closes the underlying stream.
                var f = new FileStream(licenseFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                StreamWriter theStreamWriter = new StreamWriter(f, licenseEncoding);
                theStreamWriter.WriteLine(UserName);
                theStreamWriter.WriteLine(SerialNumber);
                theStreamWriter.Close();
            }
        }

        /// <summary>
        /// True only when all of these hold: the file starts with the encoding's preamble, has
        /// bytes after it, and its text gives exactly two lines that equal UserName and
        /// SerialNumber, case-sensitively. The text is split on '\n', each line is trimmed and
        /// blank lines are dropped. Trimming removes the '\r' of CRLF endings, so "NAME\r\nKEY\r\n"
        /// after the preamble yields ["NAME", "KEY"].
        /// </summary>
        bool IsLicenseFileRelevant(string licenseFilePath, Encoding licenseEncoding)
        {
            if (!File.Exists(licenseFilePath))
                return false;
            var fileContent = File.ReadAllBytes(licenseFilePath);
            byte[] preamble = licenseEncoding.GetPreamble();
            // A file that is empty or holds only the preamble counts as out of date.
            if (fileContent.Length == 0 || fileContent.Length <= preamble.Length)
                return false;
            for (int i = 0; i < preamble.Length; i++)
            {
                if (preamble[i] != fileContent[i])
                    return false;
            }

            List<string> lines = licenseEncoding.GetString(fileContent.ToList().Skip(preamble.Length).ToArray())
                                                .Split('\n').Select((string line) => { return line.Trim(); })
                                                .Where((string line) => { return !String.IsNullOrWhiteSpace(line); })
                                                .ToList();
            if (lines.Count != 2)
                return false;
            string userName = lines[0], serialNum = lines[1];

            return UserName.Equals(userName) && SerialNumber.Equals(serialNum);

        }

        /// <summary>
        /// Copies only the public instance fields whose names match an entry of specifiedNodes,
        /// ignoring case; fields not named there keep their current values. Array fields become the
        /// union of both arrays without duplicates. DisableDetectableErrors becomes the union of
        /// both code lists. Every other named field is overwritten by the imported value.
        /// </summary>
        public void MergeFrom(ApplicationSettings settignsToMerge, IEnumerable<string> specifiedNodes)
        {
            FieldInfo[] settignsToMergeFields = settignsToMerge.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)
                .Where((field) => { return specifiedNodes.Any((node) => { return node.Equals(field.Name, StringComparison.InvariantCultureIgnoreCase); }); })
                .ToArray();
            foreach (FieldInfo field in settignsToMergeFields)
            {
                // The cast to object[] succeeds for arrays of a reference type such as string[];
                // for other arrays it yields null, and the field is left unchanged.
                if (field.FieldType.IsArray && field.FieldType.HasElementType)
                {
                    Type elementType = field.FieldType.GetElementType();

                    object[] localArray = field.GetValue(this) as object[];
                    object[] targetArray = field.GetValue(settignsToMerge) as object[];
                    if (localArray != null && targetArray != null && elementType != null)
                    {
                        List<object> mergedList = new List<object>(localArray);
                        mergedList.AddRange(targetArray);
                        // Duplicates, including repeats within one array, are removed using
                        // default equality, which compares strings by value.
                        mergedList = mergedList.Distinct().ToList();

                        // A new array of the element type is built because the field is typed, for
                        // example, string[], and an object[] could not be assigned to it.
                        Array mergedArray = Array.CreateInstance(elementType, mergedList.Count);
                        for (int i = 0; i < mergedArray.Length; i++)
                        {
                            mergedArray.SetValue(mergedList[i], i);
                        }

                        field.SetValue(this, mergedArray);
                    }
                }
                else if (field.Name == DisableDetectableErrorsName)
                {
                    string localValue = field.GetValue(this) as string;
                    string targetValue = field.GetValue(settignsToMerge) as string;
                    if (localValue != null && targetValue != null)
                    {
                        // Each imported code is added to the local list through
                        // ModifyDetactableErrors, so a code disabled in either file ends up
                        // disabled and is listed once.
                        string[] targetCodes = targetValue.Split(' ');
                        foreach(string code in targetCodes)
                        {
                            SettingsUtils.ModifyDetactableErrors(ref localValue, code.Trim(), false);
                        }

                        field.SetValue(this, localValue);
                    }
                }
                else
                {
                    field.SetValue(this, field.GetValue(settignsToMerge));
                }
            }
        }
    }
}
