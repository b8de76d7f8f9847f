/*
 * Works out how a compiler call is to be analysed: the monitoring preprocessor kind is mapped to
 * the engine's kind, the compiler image is run to read its platform and version, and the command
 * line decides between C, C++ and C++/CLI. Results from running a compiler are kept in two static
 * caches keyed by image path, so an image is normally run once and a failed version lookup is
 * remembered as Unknown. RunProcessWithArgs starts each process with a replaced environment and
 * returns a marker on timeout. Smaller helpers handle error entries and write an empty HTML
 * report.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BelraVex.ObmeRix.CommonTypes;
using System.Data;
using System.Collections;
using System.Diagnostics;

namespace BelraVex.ObmeRix
{
    internal class Common
    {
        public const string CLMonitoringProgressMarker = "Compiler invocations detected: ";

        /// <summary>
        /// RunProcessWithArgs returns this instead of output when it kills a process that outran
        /// its wait, and GetCompilerVersion compares the output with it to report a timeout.
        /// </summary>
        private const string ProcessTerminationByTimeoutMarker = "5C968E11-47C2-4353-9792-7AD0C0A44114";
        private const int EndlessWaiting = -1;

        /// <summary>
        /// Maps a compiler image path to "platform#language#version", for example "x64#C++#19.23".
        /// It is filled once per image and split back on '#' on later hits.
        /// </summary>
        private static Dictionary<string, string> _compilersPlatformsAndCppVersion =
          new Dictionary<string, string>(BelraVex.ObmeRix.CommonTypes.EnvironmentUtils.OSDependentPathComparer);

        /// <summary>
        /// Version per compiler image path. A failed lookup is stored as CompilerVersion.Unknown
        /// before the throw, so a later call for the same image returns Unknown without running the
        /// tool or throwing again.
        /// </summary>
        private static ConcurrentDictionary<string, Version> _compilerVersionsByImage =
            new ConcurrentDictionary<string, Version>(BelraVex.ObmeRix.CommonTypes.EnvironmentUtils.OSDependentPathComparer);
 

        /// <summary>
        /// GCC and XC8 both become gcc, and any value not listed here falls back to VisualCPP.
        /// </summary>
        public static PreprocessorEnum ConvertMonitoringPreprocessorToEnginePreprocessor( CLMonitoringPreprocessor preprocessor )
        {
            switch ( preprocessor )
            {
                case CLMonitoringPreprocessor.CL:
                    return PreprocessorEnum.VisualCPP;
                case CLMonitoringPreprocessor.CLANG:
                    return PreprocessorEnum.Clang;
                case CLMonitoringPreprocessor.CLANG_CL:
                    return PreprocessorEnum.ClangCL;
                case CLMonitoringPreprocessor.GCC:
                case CLMonitoringPreprocessor.XC8:
                    return PreprocessorEnum.gcc;
                case CLMonitoringPreprocessor.KEIL5Arm:
                    return PreprocessorEnum.keil5arm;
                case CLMonitoringPreprocessor.IARArm:
                    return PreprocessorEnum.iar_arm;
                case CLMonitoringPreprocessor.TiArmCGT:
                    return PreprocessorEnum.ti_arm_cgt;
                case CLMonitoringPreprocessor.C6000:
                    return PreprocessorEnum.c6000;
                default:
                    return PreprocessorEnum.VisualCPP;
            }
        }

        /// <summary>
        /// Returns "C", "C++CLI" or the cached base language ("C++", or "C++CX" for ARM cl), and
        /// sets platform; compilerVersion only feeds the third field of a new cache entry. Platform
        /// and base language are cached per image, but the C and C++/CLI checks at the end run on
        /// every call because they depend on this item's command line and source file.
        /// </summary>
        public static string GetLanguageVersionByCompilerCommandLine( PreprocessedFileInfo preprocessedItem, out string platform,
            Version compilerVersion )
        {
            // These defaults remain when the tool output matches none of the tests below, or when
            // the preprocessor has no branch.
            platform = "Win32";
            string langVerstion = "C++";
            string preprocessorImageLine = preprocessedItem.PreprocessorImageLine;
            var preprocessor = preprocessedItem.preprocessor;

            if ( _compilersPlatformsAndCppVersion.ContainsKey( preprocessorImageLine ) )
            {
                // Fields are platform, language and version, in that order. The version field is
                // empty when a null compilerVersion was cached, and TryParse then fails quietly.
                var cachedResult = _compilersPlatformsAndCppVersion[ preprocessorImageLine ].Split( '#' );
                platform = cachedResult[ 0 ];
                Version.TryParse( cachedResult[ 2 ], out compilerVersion );
                langVerstion = cachedResult[ 1 ];
            }
            else
            {
                // -dumpmachine prints the target triple: "x86_64-w64-mingw32" gives x64, and
                // "arm-none-eabi" gives ARM.
                if ( preprocessor == CLMonitoringPreprocessor.GCC || preprocessor == CLMonitoringPreprocessor.CLANG )
                {
                    string result = RunProcessWithArgs( preprocessedItem.PreprocessorImageLine,
                      "-dumpmachine", preprocessedItem.Environment );
                    if ( result.ToLower().Contains( "x64" ) ||
                         result.ToLower().Contains( "x86_64" ) )
                        platform = "x64";
                    else if ( result.ToLower().Contains( "arm" ) )
                        platform = "ARM";
                }
                else if ( preprocessor == CLMonitoringPreprocessor.CL )
                {
                    // cl run with no arguments prints its banner. The matches are case-sensitive
                    // and need a leading space, and x64 is tested before ARM and IA64.
                    string result = RunProcessWithArgs( preprocessedItem.PreprocessorImageLine,
                      string.Empty,
                      preprocessedItem.Environment);
                    if ( result.Contains( " x64" ) )
                        platform = "x64";
                    else if ( result.Contains( " ARM" ) )
                        platform = "ARM";
                    else if ( result.Contains( " IA64" ) )
                        platform = "Itanium";
                    if ( platform == "ARM" )
                        langVerstion = "C++CX";
                }
                else if ( preprocessor == CLMonitoringPreprocessor.XC8 )
                {
                    // XC8, the three ARM toolchains and C6000 get a fixed platform without running
                    // the compiler.
                    platform = "pic8";
                }
                else if (preprocessor == CLMonitoringPreprocessor.CLANG_CL)
                {
                    // Same lower-cased tests as for gcc and clang, applied to the --version
                    // output.
                    string result = RunProcessWithArgs(preprocessedItem.PreprocessorImageLine,
                      "--version",
                      preprocessedItem.Environment);
                    if (result.ToLower().Contains("x64") ||
                         result.ToLower().Contains("x86_64"))
                        platform = "x64";
                    else if (result.ToLower().Contains("arm"))
                        platform = "ARM";
                }
                else if ( preprocessor == CLMonitoringPreprocessor.KEIL5Arm ||
                  preprocessor == CLMonitoringPreprocessor.IARArm || preprocessor == CLMonitoringPreprocessor.TiArmCGT )
                {
                    platform = "ARM";
                }
                else if ( preprocessor == CLMonitoringPreprocessor.C6000 )
                {
                    platform = "TMS";
                }
                // Written for every preprocessor, including those with fixed values, so later
                // calls for this image skip all the branches above.
                _compilersPlatformsAndCppVersion.Add( preprocessorImageLine,
                    $"{platform}#{langVerstion}#{compilerVersion?.ToString()}" );
            }

            // Checked before C++/CLI, so an item forced to C returns "C" even if /clr also
            // appears.
            if ( ShouldCompileAsC( preprocessedItem.PreprocessorCommandLine, preprocessedItem.SourceFileName,
                ConvertMonitoringPreprocessorToEnginePreprocessor( preprocessedItem.preprocessor ), platform ) )
                return "C";
            // Plain substring tests, so variants such as "/clr:pure" also match.
            if ( preprocessedItem.PreprocessorCommandLine.Contains( "/clr" ) ||
                 preprocessedItem.PreprocessorCommandLine.Contains( "-clr" ) ||
                 preprocessedItem.PreprocessorCommandLine.Contains( "D \"__cplusplus_cli\"" ) )
                return "C++CLI";
            return langVerstion;
        }

        /// <summary>
        /// Runs the compiler image with a tool-specific switch and a 15000 ms limit, and takes the
        /// first version-like number from its combined output. The result, or Unknown on failure,
        /// is cached per image path, so only the first failing call for an image throws.
        /// </summary>
        public static Version GetCompilerVersion( CLMonitoringPreprocessor preprocessor,
          string compilerImage, Dictionary<string, string> Environment = null)
        {
            if ( _compilerVersionsByImage.ContainsKey( compilerImage ) )
                return _compilerVersionsByImage[ compilerImage ];
            // RunProcessWithArgs replaces the child's whole environment with this dictionary, so
            // null becomes an empty set.
            if(Environment == null)
              Environment = new Dictionary<string, string>();
            // Returned as 0.0, with no exception, when nothing matches, unless the compiler is IAR
            // or the run timed out.
            Version result = new Version( 0, 0 );
            // Digits followed by at least one dot-and-digits group: "19.29.30133" matches, a lone
            // "19" does not.
            string regexStr = @"\d+(?:\.\d+)+";
            string command;
            switch ( preprocessor )
            {
                case CLMonitoringPreprocessor.KEIL5Arm:
                    command = "--version_number";
                    regexStr = @"\d{5}";
                    break;
                case CLMonitoringPreprocessor.TiArmCGT:
                    command = "-version";
                    break;
                case CLMonitoringPreprocessor.C6000:
                    command = "--compiler_revision";
                    break;
                case CLMonitoringPreprocessor.CL:
                    // cl takes no switch, because the banner it prints with no arguments carries
                    // the version.
                    command = string.Empty;
                    break;
                default:
                    command = "--version";
                    break;
            }
            string consoleResults = RunProcessWithArgs( compilerImage, command, Environment, 15000 );
            Match m = Regex.Match( consoleResults, regexStr );
            Exception exception = null;
            if ( m.Success )
            {
                string versionNumber = m.Value;
                if ( preprocessor == CLMonitoringPreprocessor.KEIL5Arm )
                {
                    // For example "50607" becomes "506", then "5.06", which Version parses as 5.6.
                    versionNumber = versionNumber.Substring( 0, 3 ).Insert( 1, "." );
                }
                try
                {
                    // Version accepts two to four components, so a five-part match such as
                    // "1.2.3.4.5" throws ArgumentException and becomes a failure.
                    result = new Version( versionNumber );
                }
                catch ( ArgumentException )
                {
                    exception = new FailedToGetCompilerVersionException( consoleResults );
                }
            }
            else if ( preprocessor == CLMonitoringPreprocessor.IARArm )
            {
                exception = new FailedToGetCompilerVersionException( consoleResults );
            }
            else if ( ProcessTerminationByTimeoutMarker.Equals( consoleResults ) )
            {
                exception = new FailedToGetCompilerVersionException( Resources.ProcessTerminatedByTimeout );
            }

            if ( exception != null )
            {
                _compilerVersionsByImage.TryAdd( compilerImage, CompilerVersion.Unknown );
                throw exception;
            }
            // TryAdd keeps any entry another caller stored first, while this call still returns
            // its own result.
            _compilerVersionsByImage.TryAdd( compilerImage, result );
            return result;
        }

        /// <summary>
        /// Finds the last C-forcing and the last C++-forcing switch for the given preprocessor, and
        /// the one further right wins. When neither appears, both indexes stay -1 and the source
        /// file's extension decides.
        /// </summary>
        public static bool ShouldCompileAsC( string compilerCommandLine, string sourceFileName,
          PreprocessorEnum preprocessor, string CurPlatName )
        {

            int CIndex = -1;
            int CppIndex = -1;
            if ( preprocessor == PreprocessorEnum.VisualCPP || preprocessor == PreprocessorEnum.ClangCL )
            {
                // CL switches need a trailing space, so one at the very end of the line is not
                // found. For "/TP /TC ", /TC lies further right and the result is C.
                CIndex = Math.Max( Math.Max( compilerCommandLine.LastIndexOf( "/TC " ),
                    compilerCommandLine.LastIndexOf( "/Tc " ) ), Math.Max( compilerCommandLine.LastIndexOf( "-TC " ),
                    compilerCommandLine.LastIndexOf( "-Tc " ) ) );
                CppIndex =  Math.Max( Math.Max( compilerCommandLine.LastIndexOf("/TP "), 
          compilerCommandLine.LastIndexOf("/Tp ")) , Math.Max(compilerCommandLine.LastIndexOf("-TP "), 
          compilerCommandLine.LastIndexOf("-Tp "))  );
            }
            else if (preprocessor == PreprocessorEnum.Clang || preprocessor == PreprocessorEnum.gcc)
            {
                // RightToLeft finds the last occurrence, and the C pattern needs whitespace after
                // c, so "-x c++" is never counted as C.
                var cmatch = Regex.Match(compilerCommandLine, @"-x\s*c\s", RegexOptions.RightToLeft);
                var cppmatch = Regex.Match(compilerCommandLine, @"-x\s*c\+\+", RegexOptions.RightToLeft);
                CIndex = cmatch.Success ? cmatch.Index : -1;
                CppIndex = cppmatch.Success ? cppmatch.Index : -1;
            }
            else if ( preprocessor == PreprocessorEnum.keil5arm )
            {
                // --c90 or --c99 forces C, and --cpp, which also matches inside --cpp11, forces
                // C++.
                CIndex = Math.Max( compilerCommandLine.LastIndexOf( "--c90" ),
                    compilerCommandLine.LastIndexOf( "--c99" ) );
                CppIndex = Math.Max( compilerCommandLine.LastIndexOf( "--cpp" ),
                    compilerCommandLine.LastIndexOf( "--cpp11" ) );
            }
            else if ( preprocessor == PreprocessorEnum.iar_arm )
            {
                CppIndex = compilerCommandLine.LastIndexOf( "--c++" );
                if ( CppIndex == -1 )
                {
                    CppIndex = compilerCommandLine.LastIndexOf( "--eec++" );
                }
                if ( CppIndex == -1 )
                {
                    CppIndex = compilerCommandLine.LastIndexOf( "--ec++" );
                }
                // Makes C the IAR default. With no C++ switch, CppIndex is -1 and CIndex is 1, so
                // C wins whatever the extension; a switch at 12 gives CIndex -12 and C++. A switch
                // at position 0 makes both 0, which leaves it to the extension.
                CIndex = -CppIndex;
            }
            else if ( preprocessor == PreprocessorEnum.ti_arm_cgt || preprocessor == PreprocessorEnum.c6000 )
            {
                // --c_file= or -fc mark C; --cpp_file=, -fp or --cpp_default mark C++.
                CIndex = Math.Max( compilerCommandLine.LastIndexOf( "--c_file=" ),
                    compilerCommandLine.LastIndexOf("-fc") );
                CppIndex = Math.Max( Math.Max( compilerCommandLine.LastIndexOf( "--cpp_file=" ), compilerCommandLine.LastIndexOf("-fp")),
                    compilerCommandLine.LastIndexOf( "--cpp_default" ) );
                
            }
            bool shouldCompileAsC = false;
              // Equal indexes come from no switch found, from the IAR position-0 case, or from a
              // preprocessor with no branch above.
              if(CIndex == CppIndex)
                shouldCompileAsC = Path.GetExtension( sourceFileName ).Equals( ".c",
                  StringComparison.InvariantCultureIgnoreCase );
              else
              {
                shouldCompileAsC = CIndex > CppIndex;
              }
            return shouldCompileAsC;
        }

        /// <summary>
        /// Starts image with arg and waits up to waitingTimeMs. It returns standard output and
        /// standard error merged into one string in arrival order, each line followed by a newline.
        /// On timeout the process is killed and the marker replaces any partial output.
        /// Process.Start throws if the image cannot be launched.
        /// </summary>
        private static string RunProcessWithArgs( string image, string arg,
          IDictionary<string, string> procEnv, int waitingTimeMs = EndlessWaiting )
        {
            Process Proc = new System.Diagnostics.Process();
            ProcessStartInfo info = new ProcessStartInfo( image );
            info.Arguments = arg;
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            // The child gets only the variables in procEnv, minus VS_UNICODE_OUTPUT and any MPCL_
            // variable, and none of this process's environment.
            info.EnvironmentVariables.Clear();
            foreach ( var pair in procEnv )
            {
                if ( !pair.Key.Equals( "VS_UNICODE_OUTPUT", StringComparison.OrdinalIgnoreCase )
                    && !pair.Key.StartsWith("MPCL_", StringComparison.OrdinalIgnoreCase))
                  info.EnvironmentVariables.Add( pair.Key, pair.Value );
            }
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            Proc.StartInfo = info;
            string Output = string.Empty;
            var locker = new object();
            // Output and error events can arrive on different threads, so appends are serialized
            // on locker. The null Data that ends each stream adds an empty line.
            DataReceivedEventHandler DataRecieved = ( sender, e ) =>
            {
                lock ( locker )
                {
                    Output += e.Data + Environment.NewLine;
                }
            };

            Proc.OutputDataReceived += DataRecieved;
            Proc.ErrorDataReceived += DataRecieved;

            Proc.Start();
            // Reading must start after Start and before the wait, or a full pipe could block the
            // child.
            Proc.BeginOutputReadLine();
            Proc.BeginErrorReadLine();

            if ( !Proc.WaitForExit( waitingTimeMs ) )
            {
                Proc.Kill();
                return ProcessTerminationByTimeoutMarker;
            }
            // The wait without a timeout also waits for the asynchronous readers to reach the end
            // of both streams; without it the output may still be empty here.
            Proc.WaitForExit();
            return Output;
        }

        public static string GetStack( Exception e )
        {
            // Null for an exception that was never thrown.
            return e.StackTrace;
        }

        public static bool RemoveRowFromTableByErrorInfo( DataTable table, ref ErrorInfo errorInfo )
        {
            // Rows.Find needs the table to have a primary key. Returns false when no row matches
            // the key built from this error.
            DataRow row = table.Rows.Find( DataTableUtils.GetPrimaryKey( errorInfo ) );

            if ( row != null )
            {
                table.Rows.Remove( row );
                return true;
            }

            return false;
        }

        public static bool ErrorDetectionEnabled( string code, ApplicationSettings settings )
        {
            // The code is upper-cased and followed by one space before the lookup, so the settings
            // must hold it in that form.
            if ( settings.DisableDetectableErrors.Contains( code.ToUpper() + " " ) )
                return false;
            return true;
        }

        private static IEnumerable<ErrorInfo> LimitErrorInfos(
          IEnumerable<ErrorInfo> filteredErrors, bool isTrial )
        {
            List<ErrorInfo> resultErrors = new List<ErrorInfo>();
            // Trial / free version 20 errors limit
            if ( isTrial)
            {
                // Keeps the first 20 in enumeration order: with 35 errors, items 21 to 35 are
                // dropped.
                int cnt = 0;
                foreach ( ErrorInfo errorInfo in filteredErrors )
                {
                    if ( cnt == 20 )
                        break;
                    resultErrors.Add( errorInfo );
                    ++cnt;
                }
            }
            else
                resultErrors.AddRange( filteredErrors );

            return resultErrors;
        }

        private static IDictionary<AnalyzerType, IList<ErrorInfo>> GroupByErrorInfo(
          IEnumerable<ErrorInfo> filteredErrors )
        {
            // Sorted by enum value, so groups come out in AnalyzerType order.
            IDictionary<AnalyzerType, IList<ErrorInfo>> errorGrouping =
              new SortedDictionary<AnalyzerType, IList<ErrorInfo>>();

            AnalyzerType[] analyzerTypes = ( AnalyzerType[] )Enum.GetValues( typeof( AnalyzerType ) );

            // A list exists for every defined AnalyzerType before errors are added, so the indexer
            // below finds its group. Empty groups are removed afterwards.
            foreach ( AnalyzerType analyzerType in analyzerTypes )
                errorGrouping.Add( analyzerType, new List<ErrorInfo>() );

            foreach ( ErrorInfo errorInfo in filteredErrors )
                errorGrouping[ errorInfo.AnalyzerType ].Add( errorInfo );

            foreach ( AnalyzerType analyzerType in analyzerTypes )
                if ( errorGrouping[ analyzerType ].Count == 0 )
                    errorGrouping.Remove( analyzerType );

            return errorGrouping;
        }

        public static void OutputEmptyHtml( string fileName )
        {
            // FileMode.Create truncates an existing file, and FileShare.Read lets others read it
            // while it is written.
            using ( TextWriter writer = new StreamWriter( new FileStream( fileName, FileMode.Create,
              FileAccess.Write, FileShare.Read ) ) )
            {
                writer.Write( Resources.EmptyHtml );
            }
        }

    }
}
