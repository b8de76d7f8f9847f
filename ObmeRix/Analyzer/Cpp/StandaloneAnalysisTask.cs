/*
 * Prepares the analysis of one source file captured by compiler monitoring, combining the captured
 * item's preprocessor, language, platform and flags with the application settings.
 * GenerateAndWritePVSCFGFile writes the per-file configuration in a directory derived from the
 * captured working directory. It picks exclude paths, the intermodular mode and the preprocessor
 * dialect. It also calls GetLanguageStandard, which maps the compiler's standard flag, or the
 * compiler kind and version when no flag was given, to a standard name. CreateCfgMergeFile writes
 * a separate merge configuration in the per-user data folder, listing earlier intermodular files
 * plus the shared merge file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelraVex.ObmeRix.Cpp;
using BelraVex.ObmeRix.CommonTypes;
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.Build.Framework;
using static BelraVex.ObmeRix.CommonTypes.LicenseInfo;
using Environment = System.Environment;

namespace BelraVex.ObmeRix.Analyzer.Cpp
{
    internal class StandaloneAnalysisTask : CppAnalysisTask
    {
        public CLMonitoringProjectItem CLMonitoringItem { get; }

        /// <summary>
        /// The preprocessed file name lives on the monitoring item, not in this task, and reading
        /// with no item gives an empty string. Each assignment first passes through
        /// GetUniquePreprocessedFile, so the stored name can differ from the one assigned.
        /// </summary>
        public override string PreprocessedFile
        {
            get => CLMonitoringItem?.PreprocessedFilename ?? String.Empty;
            set => CLMonitoringItem.PreprocessedFilename = GetUniquePreprocessedFile(value, SourceFilePath, CompilerWorkingDirectory);
        }

        // ReSharper disable once UnusedAutoPropertyAccessor.Local
        public override string MergeDfoFile { get; }

        public StandaloneAnalysisTask(string sourceFile, string compilerWorkingDirectory, ApplicationSettings settings, CLMonitoringProjectItem preprocessedItem)
            : base(sourceFile, compilerWorkingDirectory, settings)
        {
            CLMonitoringItem = preprocessedItem;
            // Every standalone task gets this same merge file in the per-user data folder, the
            // folder CreateCfgMergeFile also writes its configuration to.
            MergeDfoFile = Path.Combine(EnvironmentUtils.GetCurrentUserEVBENORDataFolder(), "CLMonitorRun.merge.dfo");
        }

        /// <summary>
        /// System paths are filtered relative to the folder part of the preprocessor image line
        /// recorded by monitoring.
        /// </summary>
        protected override string GetPreprocessorInstallDir()
        {
            return Path.GetDirectoryName(CLMonitoringItem.PreprocessedInfo.PreprocessorImageLine);
        }

        /// <summary>
        /// An explicit flag decides the standard, with two exceptions. CL in C mode always gives
        /// c99. CL in C++ mode with c++latest gives c++20 from the version with C++20 support on,
        /// and c++17 below it. Without a flag, the compiler kind and version choose a default, and
        /// an unrecognized flag falls back to c99 or c++14.
        /// </summary>
        private string GetLanguageStandard()
        {
            // Returns the map key whose flag set contains the captured standard flag, ignoring
            // case; for example gnu++1y gives c++14. Each flag appears in only one set per map, so
            // at most one key can match. No match yields a null key, which is replaced by
            // defaultValue.
            string GetLanguageStandardFromFlagsMap(Dictionary<string, HashSet<string>> standardToFlagsMap, string defaultValue)
            {
                var standard = standardToFlagsMap
                    .FirstOrDefault(kvp => kvp.Value.Contains(CLMonitoringItem.PreprocessedInfo.LanguageStandard))
                    .Key;
                if (string.IsNullOrWhiteSpace(standard))
                    standard = defaultValue;
                return standard;
            }

            const string c90 = "c90";
            const string c99 = "c99";
            const string c11 = "c11";

            const string cxx98 = "c++98";
            const string cxx14 = "c++14";
            const string cxx17 = "c++17";
            const string cxx20 = "c++20";

            var outputLanguageStd = String.Empty;
            var preprocessor = CLMonitoringItem.PreprocessedInfo.preprocessor;
            var compilerVersion = CLMonitoringItem.CompilerVersion;
            // Any Language other than C, compared ignoring case, takes the C++ branch.
            if (String.Equals(CLMonitoringItem.Language, "C", StringComparison.OrdinalIgnoreCase))
            {
                if (preprocessor == CLMonitoringPreprocessor.CL)
                    outputLanguageStd = c99;
                else if (String.IsNullOrWhiteSpace(CLMonitoringItem.PreprocessedInfo.LanguageStandard))
                {
                    switch (preprocessor)
                    {
                        case CLMonitoringPreprocessor.GCC:
                            // GCC below GCC5 defaults to c90, from GCC5 up to below GCC8 to c11,
                            // and later versions to c17, following the ordering of
                            // CompilerVersion.
                            outputLanguageStd = compilerVersion < CompilerVersion.GCC5
                                                    ? c90
                                                    : compilerVersion < CompilerVersion.GCC8
                                                        ? c11
                                                        : "c17";
                            break;
                        case CLMonitoringPreprocessor.CLANG:
                            // Clang up to and including Clang3_5 defaults to c99, and newer Clang
                            // to c11.
                            outputLanguageStd = compilerVersion <= CompilerVersion.Clang3_5
                                                    ? c99
                                                    : c11;
                            break;
                        case CLMonitoringPreprocessor.KEIL5Arm:
                            outputLanguageStd = c11;
                            break;
                        case CLMonitoringPreprocessor.IARArm:
                            outputLanguageStd = "c17";
                            break;
                        case CLMonitoringPreprocessor.TiArmCGT:
                        case CLMonitoringPreprocessor.XC8:
                            outputLanguageStd = c90;
                            break;
                        case CLMonitoringPreprocessor.C6000:
                            outputLanguageStd = c90;
                            break;
                        default:
                            outputLanguageStd = c99;
                            break;
                    }
                }
                else
                    outputLanguageStd = GetLanguageStandardFromFlagsMap(CLanguageStandardToCfgParam, c99);
            }
            else
            {
                if (preprocessor == CLMonitoringPreprocessor.CL
                    && string.Equals(CLMonitoringItem.PreprocessedInfo.LanguageStandard, "c++latest", StringComparison.OrdinalIgnoreCase))
                {
                    outputLanguageStd = compilerVersion.CompareTo(CompilerVersion.CLVerWithCPP20Support) >= 0 ? cxx20 : cxx17;
                }
                else if (string.IsNullOrWhiteSpace(CLMonitoringItem.PreprocessedInfo.LanguageStandard))
                {
                    switch (preprocessor)
                    {
                        case CLMonitoringPreprocessor.GCC:
                        case CLMonitoringPreprocessor.CLANG:
                            // GCC and Clang are both compared with GCC6 here: below it the default
                            // is c++98, otherwise c++14.
                            outputLanguageStd = compilerVersion < CompilerVersion.GCC6
                                                    ? cxx98
                                                    : cxx14;
                            break;
                        case CLMonitoringPreprocessor.IARArm:
                            outputLanguageStd = cxx17;
                            break;
                        default:
                            outputLanguageStd = cxx14;
                            break;
                    }
                }
                else
                    outputLanguageStd = GetLanguageStandardFromFlagsMap(CPPLanguageStandardToCfgParam, cxx14);
            }

            return outputLanguageStd;
        }

        /// <summary>
        /// Maps each C standard name written to the configuration to the flag spellings that select
        /// it. Lookups ignore case, so GNU99 matches c99.
        /// </summary>
        private static readonly Dictionary<string, HashSet<string>> CLanguageStandardToCfgParam =
            new Dictionary<string, HashSet<string>>()
            {
                {
                    "c90", new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                    {
                        "c89", "c90", "iso9899:1990", "iso9899:199409", "gnu90", "gnu89", "ansi"
                    }
                },
                {
                    "c99", new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                    {
                        "c99", "c9x", "iso9899:1999", "iso9899:199x", "gnu99", "gnu9x"
                    }
                },
                {
                    "c11", new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                    {
                        "c11", "c1x", "iso9899:2011", "gnu11", "gnu1x"
                    }
                },
                {
                    "c17", new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                    {
                        "c17", "c18", "iso9899:2017", "iso9899:2018", "gnu17", "gnu18"
                    }
                },
                {
                    "c20", new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                    {
                        "c20", "gnu2x"
                    }
                },
            };

        /// <summary>
        /// The C++ counterpart of the map above. Here ansi maps to c++98, while in the C map it
        /// maps to c90, and default maps to c++14.
        /// </summary>
        private static readonly Dictionary<string, HashSet<string>> CPPLanguageStandardToCfgParam =
            new Dictionary<string, HashSet<string>>()
            {
                {
                    "c++98", new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                    {
                        "c++98", "gnu++98", "ansi"
                    }
                },
                {
                    "c++03", new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                    {
                        "c++03", "gnu++03"
                    }
                },
                {
                    "c++11", new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                    {
                        "c++11", "c++0x", "gnu++11", "gnu++0x", "cpp11"
                    }
                },
                {
                    "c++14", new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                    {
                        "c++14", "c++1y", "gnu++14", "gnu++1y", "default"
                    }
                },
                {
                    "c++17", new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                    {
                        "c++17", "c++1z", "gnu++17", "gnu++1z"
                    }
                },
                {
                    "c++20", new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                    {
                        "c++2a", "gnu++20", "gnu++2a", "c++20"
                    }
                },
            };

        /// <summary>
        /// Overwrites the merge configuration in the per-user data folder and lists each given
        /// intermodular file that exists. It then adds the task's merge file and creates that file
        /// empty, truncating earlier content, and returns the configuration path.
        /// </summary>
        public string CreateCfgMergeFile(StandaloneAnalysisTask task, IEnumerable<string> intermodularFiles)
        {
            var mergeFileFullName = Path.Combine(EnvironmentUtils.GetCurrentUserEVBENORDataFolder(), "CLMonitorRun.merge.cfg");
            using (TextWriter tw = new StreamWriter(new FileStream(mergeFileFullName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite), Encoding.Default))
            {
                tw.WriteLine("intermodular=merge-info");
                foreach (var intermodularFile in intermodularFiles)
                {
                    if (File.Exists(intermodularFile))
                        tw.WriteLine("intermodular-file=" + intermodularFile);
                }
                tw.WriteLine("intermodular-file=" + task.MergeDfoFile);
                File.Create(task.MergeDfoFile).Close();
            }

            return mergeFileFullName;
        }

        /// <summary>
        /// Writes one key = value line per setting into a new configuration file and returns its
        /// path. Item data comes from this task's monitoring item, while the source path and
        /// intermodular file paths come from task.
        /// </summary>
        public string GenerateAndWritePVSCFGFile(StandaloneAnalysisTask task, bool obfuscateResults, RegistrationStates registrationState, string licFilePath, IEnumerable<string> pvsRulesConfigPaths, CppAnalysisRunMode cppAnalysisRunMode)
        {
            var item = CLMonitoringItem;
            var preprocessor = item.PreprocessedInfo.preprocessor;

            // The name combines the preprocessed file name without its tool extension, the source
            // file's extension and a fixed suffix. FileMode.Create overwrites an existing file of
            // that name.
            var cfgFile = Path.Combine(PathUtils.RedirectToTempIfSystemPath(item.PreprocessedInfo.WorkingDir), PathUtils.GetFilenameWithoutEVBENORStudioExtension(item.PreprocessedFilename))
                            + Path.GetExtension(task.SourceFilePath) + ".PVS-Studio.cfg";
            TextWriter tw = new StreamWriter(new FileStream(cfgFile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite), Encoding.Default);

            tw.WriteLine("source-file = " + item.SourcefileName);
            tw.WriteLine(@"new-output-format=yes");

            var excludeList = new List<string>();

            foreach (var excludePathMask in Settings.PathMasks)
            {
                if (IsDirectoryMask(excludePathMask))
                {
                    string mask = excludePathMask;
                    if (Path.IsPathRooted(excludePathMask) && !excludePathMask.Contains(':'))
                        mask = @"*" + excludePathMask + @"*";
                    excludeList.Add(mask);
                }
            }

            // Walks up from the preprocessor's folder, itself included, to the first folder whose
            // full name ends in bin and that has a grandparent, then excludes that folder's
            // parent. For C:\tools\gcc\bin the excluded path is C:\tools\gcc; any name ending in
            // those letters matches, not only bin itself.
            var path = new DirectoryInfo(Path.GetDirectoryName(item.PreprocessedInfo.PreprocessorImageLine));
            for (; path.Parent != null; path = path.Parent)
            {
                if (path.Parent.Parent != null &&
                    path.FullName.EndsWith("bin", StringComparison.InvariantCultureIgnoreCase))
                {
                    excludeList.Add(path.Parent.FullName);
                    break;
                }

            }

            excludeList.AddRange(item.SystemInclRoot);

            // Each exclusion is written after dropping one trailing slash or backslash, then
            // surrounding spaces, then double quotes, and empty results are skipped. For example
            // C:\inc\ becomes C:\inc, and a quoted "C:\inc" loses its quotes.
            foreach (var excludedPath in excludeList)
            {
                if (excludedPath == string.Empty)
                    continue;

                string path2Exclude = excludedPath;
                if (excludedPath.EndsWith(@"\") || excludedPath.EndsWith(@"/"))
                {
                    path2Exclude = excludedPath.Remove(excludedPath.Length - 1);
                }

                path2Exclude = path2Exclude.Trim();

                if(string.IsNullOrEmpty(path2Exclude))
                    continue;

                tw.WriteLine("exclude-path = " + path2Exclude.Trim('\"'));
            }

            tw.WriteLine("analysis-mode=" + SettingsUtils.GetAnalysisMode(Settings).ToString());
            tw.WriteLine("independent=no");
            tw.WriteLine("skip-cl-exe = yes");

            tw.WriteLine("i-file = " + item.PreprocessedFilename);

            // A first run creates an empty intermodular file for this source and points the
            // configuration at it. A second run points at the shared merge file instead, and other
            // modes write no intermodular lines.
            switch (cppAnalysisRunMode)
            {
                case CppAnalysisRunMode.FirstRun:
                    tw.WriteLine("intermodular=first-run");
                    File.Create(task.DfoFile).Close();
                    tw.WriteLine("intermodular-file=" + task.DfoFile);
                    break;

                case CppAnalysisRunMode.SecondRun:
                    tw.WriteLine("intermodular=second-run");
                    tw.WriteLine("intermodular-file=" + task.MergeDfoFile);
                    break;
            }

            // A timeout of 999999 is written as 0; any other value is written as the setting's
            // integer value.
            var val = (int) Settings.AnalysisTimeout;
            if (val == 999999)
                val = 0;

            tw.WriteLine("timeout=" + val.ToString());

            var nonLargeArrayTypes = Settings.TypesForNonLargeArrays;
            if (!string.IsNullOrEmpty(nonLargeArrayTypes))
                tw.WriteLine("safe-types-filename=" + nonLargeArrayTypes);

            var safeGroups = Settings.SafeTypes;
            if (!string.IsNullOrEmpty(safeGroups))
                tw.WriteLine("disabled-safe-types-groups=" + safeGroups);

            tw.WriteLine();

            tw.WriteLine("platform = " + item.Platfrom);

            tw.WriteLine("language = " + item.Language);
            tw.WriteLine("std = " + GetLanguageStandard());

            if (ParseOnly)
                tw.WriteLine("skip-analysis=yes");

            tw.WriteLine("funsigned-char = " + (item.DefCharIsUnsigned ? "yes" : "no"));
            tw.WriteLine("fshort-float = " + (item.DefShortFloat ? "yes" : "no"));
            tw.WriteLine("fshort-double = " + (item.DefShortDouble ? "yes" : "no"));
            // GetLanguageStandard is evaluated a second time here. A c++20 result disables MS
            // extensions even when the monitored item left them enabled.
            tw.WriteLine("disable-ms-extensions = " + (item.MSExtensionsDisabled || GetLanguageStandard() == "c++20" ? "yes" : "no"));

            if (item.MsvcAwait)
                tw.WriteLine("msvc-await=yes");

            tw.WriteLine("stage=inprogress");

            tw.WriteLine(@"remove-intermediate-files=" + (Settings.RemoveIntermediateFiles ? "yes" : "no"));
            tw.WriteLine(@"display-dependencies=yes");

            // Maps the monitored preprocessor to a dialect name. GCC, XC8 and TiArmCGT all map to
            // gcc, CLANG and CLANG_CL map to clang, and any kind not listed maps to unknown.
            if (preprocessor == CLMonitoringPreprocessor.CL)
            {
                tw.WriteLine(@"preprocessor= visualcpp");
            }
            else if (preprocessor == CLMonitoringPreprocessor.CLANG || preprocessor == CLMonitoringPreprocessor.CLANG_CL)
            {
                tw.WriteLine(@"preprocessor= clang");
            }
            else if (preprocessor == CLMonitoringPreprocessor.GCC || preprocessor == CLMonitoringPreprocessor.XC8)
            {
                tw.WriteLine(@"preprocessor= gcc");
            }
            else if (preprocessor == CLMonitoringPreprocessor.KEIL5Arm)
            {
                // Keil gets its GNU dialect only when the captured command line, split on spaces
                // and tabs, has a token exactly equal to --gnu. The match is case-sensitive, so
                // --GNU does not count.
                bool useGnuMode = item.PreprocessedInfo.PreprocessorCommandLine.Split(new[] { ' ', '\t' })
                    .Select(arg => arg.Trim())
                    .Any(arg => arg.Equals("--gnu"));

                tw.WriteLine(@"preprocessor= keil5" + (useGnuMode ? "_gnu" : ""));
            }
            else if (preprocessor == CLMonitoringPreprocessor.IARArm)
            {
                tw.WriteLine(@"preprocessor= iar");
            }
            else if (preprocessor == CLMonitoringPreprocessor.TiArmCGT)
            {
                tw.WriteLine(@"preprocessor= gcc");
            }
            else if (preprocessor == CLMonitoringPreprocessor.C6000)
            {
                tw.WriteLine(@"preprocessor= c6000");
            }
            else
            {
                tw.WriteLine(@"preprocessor= unknown");
            }

            // The license line is written only for a valid registration, and one rules-config line
            // follows for each configuration path given.
            if (registrationState == RegistrationStates.Valid)
                tw.WriteLine(@"lic-file=" + licFilePath);

            foreach (var pvsConfigPath in pvsRulesConfigPaths)
                tw.WriteLine(@"rules-config=" + pvsConfigPath);

            tw.Close();

            return cfgFile;
        }

        private bool IsDirectoryMask(string fileMask)
        {
            return (fileMask.Contains(@"\") ||
                    fileMask.Contains(@"/") ||
                    fileMask.Contains(":"));
        }
    }
}
