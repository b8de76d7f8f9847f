/*
 * Learns about a monitored compiler by running its executable and parsing the output.
 * GetCompilerVersion runs the image with a version flag. GetLanguageVersionByCompilerCommandLine
 * works out the target platform and base language. Both go through RunProcessWithArgs and cache
 * their answer per compiler image in static dictionaries, so later items built with the same
 * compiler reuse the first result. ShouldCompileAsC picks C or C++ from whichever language switch
 * appears last on the command line, falling back to the file extension. Smaller helpers map
 * compiler kinds, edit error tables, trim and group errors, and write an empty HTML report.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using EnvDTE;
using EnvDTE80;
using Microsoft.Build.Utilities;
using Microsoft.VisualStudio.Shell;
using Newtonsoft.Json;
using BelraVex.ObmeRix;
using EvbenorReportsLibrary.AnalyzerReport.Enums;
using EvbenorReportsLibrary.AnalyzerReport.Report;
using EvbenorReportsLibrary.AnalyzerReport.Report.FSStructs;
using EvbenorReportsLibrary.AnalyzerReport.Report.ReportItems;
using ErrorInfo = BelraVex.ObmeRix.CommonTypes.ErrorInfo;

namespace BelraVex.ObmeRix {
    /// <summary>
    /// Fixed Version values; Unknown is new Version(), that is 0.0, and GetCompilerVersion caches
    /// it for an image whose version could not be read.
    /// </summary>
    static class CompilerVersion {
        public static readonly Version Unknown = new Version();
        /// <summary>
        /// Parsed from text, giving Major 19 and Minor 23; the other values use the numeric
        /// constructor.
        /// </summary>
        public static readonly Version CLVerWithCPP20Support = new Version("19.23");
        public static readonly Version GCC4_2 = new Version(4, 2);
        public static readonly Version GCC5 = new Version(5, 0);
        public static readonly Version GCC6 = new Version(6, 0);
        public static readonly Version GCC8 = new Version(8, 0);
        public static readonly Version Clang3_5 = new Version(3, 5);
    }
}

namespace BelraVex.ObmeRix {
    class Common {

        #region Markers

        public const string CLMonitoringProgressMarker = "Compiler invocations detected: ";

        /// <summary>
        /// Returned by RunProcessWithArgs in place of the output when the child is killed on
        /// timeout; GetCompilerVersion detects it by exact equality with the whole output string.
        /// </summary>
        private const string ProcessTerminationByTimeoutMarker = "5C968E11-47C2-4353-9792-7AD0C0A44114";

        /// <summary>
        /// Process.WaitForExit treats -1 as an unbounded wait, so by default RunProcessWithArgs
        /// waits until the child exits on its own.
        /// </summary>
        private const int EndlessWaiting = -1;
        #endregion

        /// <summary>
        /// GCC, QCC and XC8 all collapse to the GCC preprocessor, and any kind not listed falls
        /// through to CL.
        /// </summary>
        public static PreprocessorEnum ConvertMonitoringPreprocessorToEnginePreprocessor(CLMonitoringPreprocessor preprocessor) {
            
            switch (preprocessor) {
                case CLMonitoringPreprocessor.CL:
                    return PreprocessorEnum.CL;
                case CLMonitoringPreprocessor.CLANG:
                    return PreprocessorEnum.CLANG;
                case CLMonitoringPreprocessor.CLANG_CL:
                    return PreprocessorEnum.CLANG_CL;
                case CLMonitoringPreprocessor.GCC:
                case CLMonitoringPreprocessor.QCC:
                case CLMonitoringPreprocessor.XC8:
                    return PreprocessorEnum.GCC;
                case CLMonitoringPreprocessor.BCC32:
                    return PreprocessorEnum.BCC32;
                case CLMonitoringPreprocessor.KEIL5Arm:
                    return PreprocessorEnum.KEIL5Arm;
                case CLMonitoringPreprocessor.IARArm:
                    return PreprocessorEnum.IARArm;
                case CLMonitoringPreprocessor.TiArmCGT:
                    return PreprocessorEnum.TiArmCGT;
                case CLMonitoringPreprocessor.TiC2000CGT:
                    return PreprocessorEnum.TiC2000CGT;
                case CLMonitoringPreprocessor.C6000:
                    return PreprocessorEnum.C6000;
                default:
                    return PreprocessorEnum.CL;
            }

        }

        /// <summary>
        /// Keyed by compiler image line, with the value packed as platform#language#version, e.g.
        /// "x64#C++#19.23"; a plain Dictionary filled the first time each image is seen.
        /// </summary>
        static private Dictionary<string, string> _compilersPlatformsAndCppVersion = new Dictionary<string, string>(CommonTypes.EnvironmentUtils.OSDependentPathComparer);

        /// <summary>
        /// Returns the language name for one preprocessed item and sets platform. Platform and base
        /// language come from the cache or, on the first sight of an image, from running the
        /// compiler; this item's own command line then chooses C, C++CLI or the base language.
        /// compilerVersion is passed by value, so anything parsed into it stays local.
        /// </summary>
        public static string GetLanguageVersionByCompilerCommandLine(PreprocessedFileInfo preprocessedItem, out string platform, Version compilerVersion) {
            // Defaults kept when no branch below matches, for example for BCC32 or QCC, which have
            // no branch of their own.
            platform = "Win32";
            string lang = "C++";

            string key = preprocessedItem.PreprocessorImageLine;
            CLMonitoringPreprocessor preprocessor = preprocessedItem.preprocessor;

            if (_compilersPlatformsAndCppVersion.ContainsKey(key)) {
                var values = _compilersPlatformsAndCppVersion[key].Split(new[] { '#' });
                platform = values[0];
                Version.TryParse(values[2], out compilerVersion);
                lang = values[1];
            }
            else {

                // -dumpmachine prints the target triple, matched case-insensitively, so
                // "x86_64-linux-gnu" gives x64 and a triple containing "arm" gives ARM, tested in
                // that order.
                if (preprocessor == CLMonitoringPreprocessor.GCC || preprocessor == CLMonitoringPreprocessor.CLANG) {
                    string output = Common.RunProcessWithArgs(preprocessedItem.PreprocessorImageLine, "-dumpmachine", preprocessedItem.Environment);
                    if (output.ToLower().Contains("x64") || output.ToLower().Contains("x86_64"))
                        platform = "x64";
                    else if (output.ToLower().Contains("arm"))
                        platform = "ARM";
                }
                else if (preprocessor == CLMonitoringPreprocessor.CL) {
                    // cl run with no arguments prints a banner; the substrings are matched with
                    // their case and leading space, and " ARM" also matches a banner containing "
                    // ARM64".
                    string output = Common.RunProcessWithArgs(preprocessedItem.PreprocessorImageLine, string.Empty, preprocessedItem.Environment);

                    if (output.Contains(" x64"))
                        platform = "x64";
                    else if (output.Contains(" ARM"))
                        platform = "ARM";
                    else if (output.Contains(" IA64"))
                        platform = "Itanium";

                    // C++CX is cached with the image, so every later item from this cl returns it
                    // unless the C or C++CLI checks below apply.
                    if (platform == "ARM")
                        lang = "C++CX";
                }
                else if (preprocessor == CLMonitoringPreprocessor.XC8) {
                    platform = "pic8";
                }
                else if (preprocessor == CLMonitoringPreprocessor.CLANG_CL) {
                    // clang-cl is queried with --version rather than -dumpmachine, and its output
                    // is tested the same way as for GCC and Clang.
                    string output = Common.RunProcessWithArgs(preprocessedItem.PreprocessorImageLine, "--version", preprocessedItem.Environment);
                    if (output.ToLower().Contains("x64") || output.ToLower().Contains("x86_64"))
                        platform = "x64";
                    else if (output.ToLower().Contains("arm"))
                        platform = "ARM";

                }
                else if (preprocessor == CLMonitoringPreprocessor.KEIL5Arm || preprocessor == CLMonitoringPreprocessor.IARArm
                              || preprocessor == CLMonitoringPreprocessor.TiArmCGT) {
                    platform = "ARM";
                }
                else if (preprocessor == CLMonitoringPreprocessor.TiC2000CGT) {
                    // The cache is keyed only by image, so the --abi choice seen on the first item
                    // for a compiler image is reused for all later items from that image.
                    platform = "tms_eabi";
                    if (preprocessedItem.PreprocessorCommandLine.Contains(@"--abi=coffabi"))
                        platform = "tms_coff";
                }
                else if (preprocessor == CLMonitoringPreprocessor.C6000) {
                    platform = "TMS";
                }

                // With a null compilerVersion the third field is empty, and Version.TryParse on a
                // later cache hit then fails.
                _compilersPlatformsAndCppVersion.Add(key, platform + '#' + lang + '#' + compilerVersion);
            }

            // The C check runs first, so a file judged to be C returns "C" even when /clr is
            // present.
            if (ShouldCompileAsC(preprocessedItem.PreprocessorCommandLine, preprocessedItem.SourceFileName, ConvertMonitoringPreprocessorToEnginePreprocessor(preprocessedItem.preprocessor), platform))
                return "C";
            else {
                // These are plain substring tests, so /clr:pure or -clr:netcore also count, as
                // does a __cplusplus_cli definition written with a space and quotes after D.
                if (preprocessedItem.PreprocessorCommandLine.Contains(@"/clr") ||
                    preprocessedItem.PreprocessorCommandLine.Contains(@"-clr") ||
                    preprocessedItem.PreprocessorCommandLine.Contains(@"D ""__cplusplus_cli"""))
                    return "C++CLI";
                return lang;
            }

        }

        /// <summary>
        /// Concurrent dictionary of versions per compiler image; failed lookups are stored as
        /// CompilerVersion.Unknown.
        /// </summary>
        static ConcurrentDictionary<string, Version> _compilerVersionsByImage = new ConcurrentDictionary<string, Version>(CommonTypes.EnvironmentUtils.OSDependentPathComparer);

        /// <summary>
        /// Returns the cached version for compilerImage. Otherwise it runs the image with a flag
        /// chosen by compiler kind and a 15 second limit, then parses the first pattern match. A
        /// failure is cached as Unknown and then thrown, so a second call for the same image
        /// returns 0.0 without running or throwing. When nothing matches, the kind is not IARArm
        /// and no timeout occurred, 0.0 is cached and returned without an exception.
        /// </summary>
        public static Version GetCompilerVersion(CLMonitoringPreprocessor preprocessor, string compilerImage, Dictionary<string, string> Environment = null) {
            if (_compilerVersionsByImage.ContainsKey(compilerImage))
                return _compilerVersionsByImage[compilerImage];
            if (Environment == null)
                Environment = new Dictionary<string, string>();
            Version ver = new Version(0, 0);

            // Two or more dot-separated numbers, e.g. 12.2.0 or 19.29.30133.
            string versionPattern = @"\d+(?:\.\d+)+";

            string versionCommand;

            switch (preprocessor) {
                case CLMonitoringPreprocessor.KEIL5Arm:
                    // Keil prints a bare number, so the pattern becomes five digits, which are
                    // reshaped after the match.
                    versionCommand = "--version_number";
                    versionPattern = @"\d{5}";
                    break;
                case CLMonitoringPreprocessor.TiArmCGT:
                case CLMonitoringPreprocessor.TiC2000CGT:
                    versionCommand = "-version";
                    break;
                case CLMonitoringPreprocessor.C6000:
                    versionCommand = "--compiler_revision";
                    break;
                case CLMonitoringPreprocessor.CL:
                case CLMonitoringPreprocessor.BCC32:
                    // Run with no arguments; the version is taken from whatever the compiler
                    // prints then.
                    versionCommand = string.Empty;
                    break;
                case CLMonitoringPreprocessor.QCC:
                    versionCommand = "-V";
                    break;
                default:
                    versionCommand = "--version";
                    break;
            }

            // stdout and stderr are merged, so a version printed on either stream is found.
            string output = RunProcessWithArgs(compilerImage, versionCommand, Environment, 15000);
            Match m = Regex.Match(output, versionPattern);
            Exception exception = null;
            if (m.Success) {
                string outVer = m.Value;
                if (preprocessor == CLMonitoringPreprocessor.KEIL5Arm) {
                    // Keeps the first three digits and inserts a dot after the first, e.g. 50601 →
                    // 506 → 5.06, which Version parses as 5.6.
                    outVer = outVer.Substring(0, 3).Insert(1, ".");
                }
                else if (preprocessor == CLMonitoringPreprocessor.GCC) {
                    // When the output contains a parenthesised Zephyr SDK version that is not at
                    // the very end, the first match is that SDK number, so the next match is used;
                    // "(Zephyr SDK 0.16.1) 12.2.0" yields 12.2.0.
                    var zephyrSdkPattern = @"\(Zephyr SDK \d+(?:\.\d+)+\)(?!$)";
                    if (Regex.Match(output, zephyrSdkPattern).Success)
                        outVer = m.NextMatch().Value;
                }

                // Version(string) throws ArgumentException for fewer than two or more than four
                // parts, e.g. 1.2.3.4.5; only that exception becomes a failure, and other parse
                // exceptions propagate with nothing cached.
                try {
                    ver = new Version(outVer);
                }
                catch (ArgumentException) {
                    exception = new FailedToGetCompilerVersionException(output);
                }
            }
            else if (preprocessor == CLMonitoringPreprocessor.IARArm) {
                exception = new FailedToGetCompilerVersionException(output);
            }
            else if (ProcessTerminationByTimeoutMarker.Equals(output)) {
                exception = new FailedToGetCompilerVersionException(Resources.ProcessTerminatedByTimeout);
            }

            // TryAdd leaves an existing entry in place, so a value another caller cached first is
            // kept.
            if (exception != null) {
                _compilerVersionsByImage.TryAdd(compilerImage, CompilerVersion.Unknown);
                throw exception;
            }

            _compilerVersionsByImage.TryAdd(compilerImage, ver);
            return ver;
        }

        /// <summary>
        /// Finds the position of the last C switch and the last C++ switch for the given compiler,
        /// and the later one wins, e.g. "/TC a /TP b" yields C++. Equal positions, normally both -1
        /// when neither switch appears, fall back to the .c extension test.
        /// </summary>
        public static bool ShouldCompileAsC(string compilerCommandLine, string sourceFileName, PreprocessorEnum preprocessor, string CurPlatName) {
            int IndexC = -1, IndexCPP = -1;
            bool LanguageC = false;
            if ((preprocessor == PreprocessorEnum.CL) || (preprocessor == PreprocessorEnum.CLANG_CL)) {
                // Each switch must be followed by a space, so one at the very end of the command
                // line is not seen.
                IndexC = Math.Max(Math.Max(compilerCommandLine.LastIndexOf("/TC "), compilerCommandLine.LastIndexOf("/Tc ")), Math.Max(compilerCommandLine.LastIndexOf("-TC "), compilerCommandLine.LastIndexOf("-Tc ")));
                IndexCPP = Math.Max(Math.Max(compilerCommandLine.LastIndexOf("/TP "), compilerCommandLine.LastIndexOf("/Tp ")), Math.Max(compilerCommandLine.LastIndexOf("-TP "), compilerCommandLine.LastIndexOf("-Tp ")));
            }
            else if (preprocessor == PreprocessorEnum.CLANG || preprocessor == PreprocessorEnum.GCC) {
                // RightToLeft returns the last occurrence. "-x c" must be followed by whitespace,
                // so "-x c++" does not count as C, while "-xc " with no space does.
                Match m1 = Regex.Match(compilerCommandLine, @"-x\s*c\s", RegexOptions.RightToLeft);
                Match m2 = Regex.Match(compilerCommandLine, @"-x\s*c\+\+", RegexOptions.RightToLeft);
                IndexC = m1.Success ? m1.Index : -1;
                IndexCPP = m2.Success ? m2.Index : -1;
            }
            else if (preprocessor == PreprocessorEnum.BCC32) {
                // On x64 or win64 the GCC-style -x switches are used; otherwise only -P is
                // searched, so its presence means C++ and its absence leaves the extension to
                // decide.
                if (CurPlatName.Equals("x64", StringComparison.InvariantCultureIgnoreCase) ||
                    CurPlatName.Equals("win64", StringComparison.InvariantCultureIgnoreCase)) {
                    Match m1 = Regex.Match(compilerCommandLine, @"-x\s*c\s", RegexOptions.RightToLeft);
                    Match m2 = Regex.Match(compilerCommandLine, @"-x\s*c\+\+", RegexOptions.RightToLeft);
                    IndexC = m1.Success ? m1.Index : -1;
                    IndexCPP = m2.Success ? m2.Index : -1;
                }
                else
                    IndexCPP = compilerCommandLine.LastIndexOf("-P");
            }
            else if (preprocessor == PreprocessorEnum.KEIL5Arm) {
                IndexC = Math.Max(compilerCommandLine.LastIndexOf("--c90"), compilerCommandLine.LastIndexOf("--c99"));
                IndexCPP = Math.Max(compilerCommandLine.LastIndexOf("--cpp"), compilerCommandLine.LastIndexOf("--cpp11"));
            }
            else if (preprocessor == PreprocessorEnum.IARArm) {
                // Only C++ switches are searched, tried in the order --c++, --eec++, --ec++.
                IndexCPP = compilerCommandLine.LastIndexOf("--c++");
                if (IndexCPP == -1)
                    IndexCPP = compilerCommandLine.LastIndexOf("--eec++");
                if (IndexCPP == -1)
                    IndexCPP = compilerCommandLine.LastIndexOf("--ec++");
                // Negation makes C the default. With no C++ switch, IndexCPP is -1 and IndexC is
                // 1, so C wins whatever the extension. With a switch at position 30, IndexC is -30
                // and C++ wins. Only a switch at position 0 ties and reaches the extension test.
                IndexC = -IndexCPP;
            }
            else if (preprocessor == PreprocessorEnum.TiArmCGT || preprocessor == PreprocessorEnum.C6000 || preprocessor == PreprocessorEnum.TiC2000CGT) {
                IndexC = Math.Max(compilerCommandLine.LastIndexOf("--c_file="), compilerCommandLine.LastIndexOf("-fc"));
                IndexCPP = Math.Max(Math.Max(compilerCommandLine.LastIndexOf("--cpp_file="), compilerCommandLine.LastIndexOf("-fp")), compilerCommandLine.LastIndexOf("--cpp_default"));
            }

            // The extension test ignores case; anything but .c, such as .cpp or .h, means C++.
            if (IndexC == IndexCPP)
                LanguageC = Path.GetExtension(sourceFileName).Equals(".c", StringComparison.InvariantCultureIgnoreCase);
            else
                LanguageC = IndexC > IndexCPP;
            return LanguageC;
        }

        /// <summary>
        /// Runs image with arg, giving it only the procEnv variables minus VS_UNICODE_OUTPUT and
        /// any MPCL_ name. It returns the stdout and stderr lines interleaved in arrival order,
        /// each followed by a newline. procEnv must not be null because it is enumerated. On
        /// timeout the process is killed and the marker string is returned instead.
        /// </summary>
        private static string RunProcessWithArgs(string image, string arg, IDictionary<string, string> procEnv, int waitingTimeMs = EndlessWaiting) {
            using(Process proc = new Process()) {
                ProcessStartInfo info = new ProcessStartInfo(image);
                info.Arguments = arg;
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                // Cleared first so the child inherits nothing from this process's own environment.
                info.EnvironmentVariables.Clear();
                foreach(var env in procEnv) {
                    if (!env.Key.Equals(@"VS_UNICODE_OUTPUT", StringComparison.OrdinalIgnoreCase) &&
                        !env.Key.StartsWith("MPCL_", StringComparison.OrdinalIgnoreCase)) {

                        info.EnvironmentVariables.Add(env.Key, env.Value);
                    }
                }

                info.RedirectStandardOutput = true;
                info.RedirectStandardError = true;
                proc.StartInfo = info;
                string Output = String.Empty;
                // Output and error events can be raised on different threads, so appends are
                // serialised on this lock.
                object locker = new object();
                DataReceivedEventHandler handler = (sender, e) => {
                    lock(locker) {
                        // A null Data at end of stream still appends an empty line.
                        Output += e.Data + Environment.NewLine;
                    }
                };

                proc.OutputDataReceived += handler;
                proc.ErrorDataReceived += handler;

                proc.Start();

                proc.BeginOutputReadLine();
                proc.BeginErrorReadLine();
                if (!proc.WaitForExit(waitingTimeMs)) {
                    proc.Kill();
                    return ProcessTerminationByTimeoutMarker;
                }

                // The unbounded WaitForExit after the timed one also waits for the redirected
                // streams to drain, so Output is complete when it is returned.
                proc.WaitForExit();
                return Output;
            }
        }

		/// <summary>
		/// StackTrace is null for an exception that was never thrown.
		/// </summary>
		public static string GetStack(System.Exception e) {
		   return e.StackTrace;
		}

		/// <summary>
		/// Looks up the row by the primary key built from errorInfo and removes it, returning false
		/// when none matches; Rows.Find requires the table to have a primary key.
		/// </summary>
		public static bool RemoveRowFromTableByErrorInfo(System.Data.DataTable table, ref BelraVex.ObmeRix.CommonTypes.ErrorInfo errorInfo) {
			System.Data.DataRow RowToRemove = table.Rows.Find(BelraVex.ObmeRix.CommonTypes.DataTableUtils.GetPrimaryKey(errorInfo));
			if(RowToRemove != null) {
				table.Rows.Remove(RowToRemove);
				return true;
			}
			else return false;
		}

        public static bool ErrorDetectionEnabled(string code, ApplicationSettings settings)
        {
            // The code is upper-cased and a space appended, so "v501" is looked up as "V501 ",
            // which does not match an entry "V5010 ".
            if (settings.DisableDetectableErrors.Contains(code.ToUpper() + " "))
                return false;
            return true;
        }

		/// <summary>
		/// In trial mode only the first 20 errors in enumeration order are kept; otherwise all are
		/// copied. Either way a new list is returned.
		/// </summary>
		static IEnumerable<ErrorInfo> LimitErrorInfos(IEnumerable<ErrorInfo> filteredErrors, bool isTrial) {
			   var result = new List<ErrorInfo>();

			   if(isTrial) {
					int counter = 0;
					foreach(var info in filteredErrors) {
						 if(counter == 20) {
							  break;
						 }
						 result.Add(info);
						 ++counter;
					}
			   }
			   else {
					result.AddRange(filteredErrors);
			   }

			   return result;
		}

		 /// <summary>
		 /// Groups errors in a SortedDictionary, so groups come out in enum value order. Every
		 /// defined AnalyzerType is seeded first so the indexer finds it, and empty groups are then
		 /// dropped; an info whose AnalyzerType is not a defined value raises KeyNotFoundException.
		 /// </summary>
		 static IDictionary<AnalyzerType, IList<ErrorInfo>> GroupByErrorInfo(IEnumerable<ErrorInfo> filteredErrors) {
			   var errorsByTypes = new SortedDictionary<AnalyzerType, IList<ErrorInfo>>();
			   var typeValues = (AnalyzerType[])Enum.GetValues(typeof(AnalyzerType));
			   foreach(var type in typeValues) {
					errorsByTypes.Add(type, new List<ErrorInfo>());
			   }

			   foreach(var info in filteredErrors) {
					errorsByTypes[info.AnalyzerType].Add(info);
			   }

			   foreach(var type in typeValues) {
					if(errorsByTypes[type].Count == 0) {
						 errorsByTypes.Remove(type);
					}
			   }

			   return errorsByTypes;
		}

		/// <summary>
		/// FileMode.Create truncates an existing file, and FileShare.Read lets others read it while
		/// it is written.
		/// </summary>
		public static void OutputEmptyHtml(string fileName) {
               using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read))
               using (TextWriter writer = new StreamWriter(fs))
                   writer.Write(Resources.EmptyHtml);
		}

    }
}
