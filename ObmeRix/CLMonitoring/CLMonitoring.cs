/*
 * Watches a build for compiler processes, records each one's image path, working directory,
 * command line and environment, and turns the records into per-source preprocessing jobs.
 * StartMonitoring starts a worker thread that runs PerformMonitoring. That thread captures
 * compilers in one of two ways: it polls the process list and queries each new PID on its own
 * thread, or it receives serialized records from registered compiler wrappers over a pipe. Both
 * paths add to the lock-guarded _processInfoList until StopMonitoring sets the stop flag. The list
 * is then optionally logged and dumped, de-duplicated, expanded by ParsePreprocessorInfo and
 * handed out through MonitoringCompleted.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.CLMonitoringHelper;
using System.Xml.Serialization;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Xml;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Policy;
using System.Resources;
using System.Collections;

namespace BelraVex.ObmeRix.CLMonitoring
{
    /// <summary>
    /// One monitoring session. The flags below are written by the worker thread and read by callers
    /// on other threads, which is why they are volatile.
    /// </summary>
    public class ClMonitoring
    {
        /// <summary>
        /// Worker thread created by StartMonitoring to run PerformMonitoring.
        /// </summary>
        private Thread _threadMonitoring = null;
        /// <summary>
        /// Guards _processInfoList, because per-PID query threads and pipe callbacks add records to
        /// it concurrently.
        /// </summary>
        private object _processInfoListLocker = new object();
        /// <summary>
        /// Captured invocations in arrival order. PerformMonitoring de-duplicates this list in
        /// place once capture has finished.
        /// </summary>
        private List<CompilerProcessInfo> _processInfoList = new List<CompilerProcessInfo>();
        /// <summary>
        /// Maps each compiler family to its executable-name patterns. A '*' at the start, end or
        /// both ends of a pattern means suffix, prefix or substring matching in
        /// GetPreprocessorByImagePath. Plain names must match exactly.
        /// </summary>
        private readonly Dictionary<CLMonitoringPreprocessor, List<string>>
            _supportedPreprocessors = new Dictionary<CLMonitoringPreprocessor, List<string>>();
        /// <summary>
        /// Flattened copy of every pattern in _supportedPreprocessors, built at the end of the
        /// constructor.
        /// </summary>
        private readonly List<string> _prepExeNames = new List<string>();
        /// <summary>
        /// When false, records with incomplete data are also kept, the pre-expansion command line
        /// is stored, and LoggingEnvironment writes a log file per captured process.
        /// </summary>
        private readonly bool _removeIntermediateFiles = true;
        /// <summary>
        /// True from the start of PerformMonitoring until its finally block. StartMonitoring waits
        /// on this flag becoming false.
        /// </summary>
        private volatile bool _bMonitoring = false;
        /// <summary>
        /// Set once MonitoringStarted handlers have returned. This class never resets it.
        /// </summary>
        private volatile bool _bStarted = false;
        /// <summary>
        /// Polled by both capture loops; once true, they finish their current pass and stop.
        /// </summary>
        private volatile bool _wantToStopMonitoring = false;
        /// <summary>
        /// Read by PerformMonitoring after capture ends. A null or whitespace value means no dump
        /// is written.
        /// </summary>
        private volatile string _dumpPath;
        /// <summary>
        /// Captured processes whose reported user differs from this value are dropped in
        /// QueryProcessInfo.
        /// </summary>
        public readonly string UserNameOfTheProcess = Environment.UserName;
        private TraceSourceWrapper _logger = null;
        /// <summary>
        /// When true, AddProcessInfo stops printing the running count to the console.
        /// </summary>
        private bool _disableProgressLogging = false;

        /// <summary>
        /// Cache of 8.3 short image paths to their long forms. It is case-insensitive and
        /// concurrent because many query threads resolve paths at the same time.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _shortToLongPathMap =
            new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Raised on the worker thread with the parsed preprocessing list. It is not raised when
        /// PerformMonitoring throws.
        /// </summary>
        public event MonitoringCompletedEventHandler MonitoringCompleted;
        public delegate void MonitoringCompletedEventHandler(object sender, MonitoringCompletedEventArgs e);
        /// <summary>
        /// Raised on the worker thread, with null event args, before capture begins.
        /// </summary>
        public event EventHandler MonitoringStarted;
        /// <summary>
        /// Null selects process polling. Any non-null set selects the wrapper and pipe mode, and
        /// its names are passed to BackupRegIFEO.RegisterWrappers.
        /// </summary>
        public HashSet<string> WrappedCompilers { get; set; } = null;

        /// <summary>
        /// Throws InvalidOperationException when QueryInformationProcess reports that the current
        /// process runs under WOW64, then fills the pattern table.
        /// </summary>
        public ClMonitoring(TraceSourceWrapper logger)
        {
            if (QueryInformationProcess.IsCurrentProcessWow64())
                throw new InvalidOperationException("CLMonitoring does not support operation under WOW64.");

            this._logger = logger;

            this._supportedPreprocessors.Add(CLMonitoringPreprocessor.CL,
                new List<string>() {
                    "cl"
                }
            );

            this._supportedPreprocessors.Add(CLMonitoringPreprocessor.CLANG_CL,
                new List<string>() {
                "clang-cl"
            });

            // '*clang' matches any name ending in "clang", for example "armclang". Note that
            // "clang++" also ends with "g++", so which family is returned depends on which family
            // the enumeration in GetPreprocessorByImagePath reaches first.
            this._supportedPreprocessors.Add(CLMonitoringPreprocessor.CLANG,
                new List<string>() {
                    "*clang++", "*clang", "bcc64", "cpp64"
                }
            );

            // '*gcc*' matches "gcc" anywhere in the name. "cc" matches only the exact name "cc",
            // because it has no wildcard.
            this._supportedPreprocessors.Add(CLMonitoringPreprocessor.GCC,
                new List<string>() {
                    "*gcc*", "*g++", "cc", "*c++", "*cpp", //compilers
                    "qcc", "q++"     // QNX
                }
            );

            this._supportedPreprocessors.Add(CLMonitoringPreprocessor.KEIL5Arm,
                new List<string>() { "armcc" }
            );
            this._supportedPreprocessors.Add(CLMonitoringPreprocessor.IARArm,
                new List<string>() { "iccarm" }
            );
            this._supportedPreprocessors.Add(CLMonitoringPreprocessor.TiArmCGT,
                new List<string>() { "armcl" }
            );

            this._supportedPreprocessors.Add(CLMonitoringPreprocessor.XC8,
                new List<string>() { "xc8-cc" }
            );

            // Prefix pattern: matches "cl6x" and any name that starts with it.
            this._supportedPreprocessors.Add(CLMonitoringPreprocessor.C6000,
                new List<string>() { "cl6x*" }
            );

            // Collects every pattern, in enumeration order, into _prepExeNames.
            foreach (KeyValuePair<CLMonitoringPreprocessor, List<string>> item in this._supportedPreprocessors)
            {
                this._prepExeNames.AddRange(item.Value);
            }
        }

        /// <summary>
        /// Same as the logger-only constructor, but lets the caller keep intermediate data and
        /// per-process logs by passing false.
        /// </summary>
        public ClMonitoring(TraceSourceWrapper logger, bool removeIntermediateFiles) : this(logger)
        {
            this._removeIntermediateFiles = removeIntermediateFiles;
        }

        /// <summary>
        /// Adds the console progress switch on top of the two-argument constructor.
        /// </summary>
        public ClMonitoring(TraceSourceWrapper logger, bool removeIntermediateFiles, bool disableProgressLogging) :
            this(logger, removeIntermediateFiles)
        {
            this._disableProgressLogging = disableProgressLogging;
        }

        public bool isMonitoring
        {
            get
            {
                return this._bMonitoring;
            }
        }

        public bool isStarted
        {
            get
            {
                return this._bStarted;
            }
        }

        /// <summary>
        /// Blocks the caller until monitoring has fully completed. It waits in 100 ms steps for
        /// _bStarted, then for _bMonitoring to clear. _bMonitoring is set before _bStarted, so the
        /// second loop cannot finish early. StopMonitoring must therefore come from another thread
        /// or from an event handler.
        /// </summary>
        public void StartMonitoring(int parentProcessID)
        {
            this._threadMonitoring = new Thread(() => PerformMonitoring(parentProcessID));
            this._threadMonitoring.Start();

            while (!this.isStarted)
            {
                Thread.Sleep(100);
            }
            while (this.isMonitoring)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Only requests the stop. The capture loop exits on its next pass, and PerformMonitoring
        /// then reads dumpPath.
        /// </summary>
        public void StopMonitoring(string dumpPath = null)
        {
            this._wantToStopMonitoring = true;
            this._dumpPath = dumpPath;
        }

        /// <summary>
        /// Response-file keys for each compiler, shared by the two tables below.
        /// </summary>
        private const string CommonResponseFileKey = "@";
        private const string IarResponseFileKey = "-f";
        private const string Keil5ResponseFileKey1 = "--via";
        private const string Keil5ResponseFileKey2 = "--Via";
        private const string TiArmCGTResponseFileKey1 = "-@";
        private const string TiArmCGTResponseFileKey2 = "--cmd_file=";

        /// <summary>
        /// Keys written as a standalone token, with the file name in the next token, for example
        /// "--via args.txt" or "@ args.rsp". ReadResponseFile compares these keys for exact token
        /// equality.
        /// </summary>
        private static readonly Dictionary<CLMonitoringPreprocessor, IEnumerable<string>>
                _separateResponseFileKeys = new Dictionary<CLMonitoringPreprocessor, IEnumerable<string>>
            {
                { CLMonitoringPreprocessor.CL, new[] { CommonResponseFileKey } },
                { CLMonitoringPreprocessor.CLANG_CL, new[] { CommonResponseFileKey } },
                { CLMonitoringPreprocessor.CLANG, new[] { CommonResponseFileKey } },
                { CLMonitoringPreprocessor.GCC, new[] { CommonResponseFileKey } },
                { CLMonitoringPreprocessor.XC8, new[] { CommonResponseFileKey } },
                { CLMonitoringPreprocessor.C6000, new[] { CommonResponseFileKey } },
                { CLMonitoringPreprocessor.KEIL5Arm, new[] { Keil5ResponseFileKey1, Keil5ResponseFileKey2 } },
                { CLMonitoringPreprocessor.IARArm, new[] { IarResponseFileKey } },
                { CLMonitoringPreprocessor.TiArmCGT, new[] { TiArmCGTResponseFileKey1, TiArmCGTResponseFileKey2 } }
            };

        private static readonly Dictionary<CLMonitoringPreprocessor, IEnumerable<string>>
                _adjacentResponseFileKeys = new Dictionary<CLMonitoringPreprocessor, IEnumerable<string>>
            {
                { CLMonitoringPreprocessor.CL, new[] { CommonResponseFileKey } },
                { CLMonitoringPreprocessor.CLANG_CL, new[] { CommonResponseFileKey } },
                { CLMonitoringPreprocessor.CLANG, new[] { CommonResponseFileKey } },
                { CLMonitoringPreprocessor.GCC, new[] { CommonResponseFileKey } },
                { CLMonitoringPreprocessor.XC8, new[] { CommonResponseFileKey } },
                { CLMonitoringPreprocessor.C6000, new[] { CommonResponseFileKey } },
                { CLMonitoringPreprocessor.KEIL5Arm, new[] { Keil5ResponseFileKey1+"=", Keil5ResponseFileKey2+"=" } },
                { CLMonitoringPreprocessor.IARArm, new[] { IarResponseFileKey } },
                { CLMonitoringPreprocessor.TiArmCGT, new[] { TiArmCGTResponseFileKey1, TiArmCGTResponseFileKey2 } }
            };

        /// <summary>
        /// Tokens that begin with an adjacent key but are not response files. IAR's "-fpu=..."
        /// starts with "-f", so it is excluded here and copied through unchanged.
        /// </summary>
        private static readonly Dictionary<CLMonitoringPreprocessor, IEnumerable<string>>
            _keysStartedWithAdjacentResponseFileKeys =
                new Dictionary<CLMonitoringPreprocessor, IEnumerable<string>>
                {
                    { CLMonitoringPreprocessor.IARArm, new[] { "-fpu=" } }
                };


        /// <summary>
        /// Takes the file name without its extension and tests every pattern of every family,
        /// ignoring case: "*x*" means contains, "*x" means ends with, "x*" means starts with, and
        /// otherwise the name must match exactly. The first hit wins. For example,
        /// "C:\bin\Clang-CL.EXE" gives "Clang-CL", which equals "clang-cl" and returns CLANG_CL.
        /// Any exception is logged and yields Undetermined.
        /// </summary>
        public CLMonitoringPreprocessor GetPreprocessorByImagePath(string ImagePath)
        {
            try
            {
                string str = Path.GetFileNameWithoutExtension(ImagePath);
                foreach (KeyValuePair<CLMonitoringPreprocessor, List<string>> item in this._supportedPreprocessors)
                {
                    foreach (string exeName in item.Value)
                    {
                        if ((
                            exeName.StartsWith("*") && exeName.EndsWith("*") &&
                            str.IndexOf(exeName.Trim(new char[] { '*' }), StringComparison.OrdinalIgnoreCase) > -1)
                        ||
                        (
                            exeName.StartsWith("*") && str.EndsWith(exeName.TrimStart(new char[] { '*' }),
                            StringComparison.OrdinalIgnoreCase)
                        )
                        ||
                        (
                            exeName.EndsWith("*") && str.StartsWith(exeName.TrimEnd(new char[] { '*' }),
                            StringComparison.OrdinalIgnoreCase)
                        )
                        ||
                        str.Equals(exeName, StringComparison.OrdinalIgnoreCase))
                        {
                            return item.Key;
                        }
                    }

                }
                return CLMonitoringPreprocessor.Undetermined;
            }
            catch (Exception e)
            {
                this._logger.TraceEvent(TraceEventType.Information, 0, ImagePath + Environment.NewLine + e.ToString());
                return CLMonitoringPreprocessor.Undetermined;
            }
        }

        /// <summary>
        /// Ignores null, which QueryProcessInfo returns for every filtered process. The progress
        /// count is read after the lock is released.
        /// </summary>
        private void AddProcessInfo(CompilerProcessInfo info)
        {
            if (info == null)
                return;

            lock (this._processInfoListLocker)
            {
                this._processInfoList.Add(info);
            }
            if (!this._disableProgressLogging)
            {
                Console.WriteLine("Compiler invocations detected: " + this._processInfoList.Count);
            }
        }

        /// <summary>
        /// Thread entry point for polling mode: queries one PID and stores the result.
        /// </summary>
        private void QueryProcessEnvironment(uint processID, int exprectedParentID)
        {
            AddProcessInfo(QueryProcessInfo(processID, exprectedParentID));
        }

        /// <summary>
        /// The attribute lets the catch blocks below handle corrupted-state exceptions, such as
        /// access violations, on .NET Framework. Reading another process's memory can raise these.
        /// The method returns null whenever the process is foreign, inaccessible, incomplete, not a
        /// supported compiler, owned by another user, or its response files fail to expand.
        /// Otherwise it returns a record whose command line has its response files expanded.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public CompilerProcessInfo QueryProcessInfo(uint processID, int exprectedParentID)
        {
            // Case-insensitive, and passed by ref so the native query can fill it in.
            IDictionary<string, string> environmentBlock = new SerializableDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string commandLine = String.Empty;
            string userName = String.Empty;
            string currentDirectory = String.Empty;
            string imageName = String.Empty;
            string originalCommandLine = String.Empty;

            try
            {
                // The parent check runs only for a positive expected parent ID. A Win32Exception
                // there skips the process instead of propagating.
                if (exprectedParentID > 0)
                {
                    try{
                        if (!QueryInformationProcess.CheckProcessParent(processID, (uint)exprectedParentID, _logger))
                            return null;
                    }
                    catch(System.ComponentModel.Win32Exception ex){
                        this._logger.TraceEvent(TraceEventType.Error, 0, "Win32Exception was encountered. Consider starting the process with elevated privileges."
                            + System.Environment.NewLine + ex.ToString() );
                        return null;
                    }

                }

                bool is64bit;
                IntPtr ptrProcessInformation;
                // Obtains bitness and a native information pointer. Without them the environment
                // cannot be read.
                if (!QueryInformationProcess.GetProcessInformation(processID, this._logger, out is64bit, out ptrProcessInformation))
                {
                    return null;
                }

                // Fills the directory, command line, image, user and environment from the target
                // process's parameters.
                QueryInformationProcess.GetProcessEnvironmentInformation(ptrProcessInformation, is64bit, out currentDirectory, out commandLine, out imageName, out userName, ref environmentBlock, this._logger);

                // Missing data usually means a system or half-started process. These are dropped,
                // but in keep-intermediate mode they are still stored for logging.
                // ParsePreprocessorInfo later skips them because it applies the same emptiness
                // checks.
                if (environmentBlock.Count == 0 || String.IsNullOrWhiteSpace(currentDirectory) || String.IsNullOrWhiteSpace(commandLine) || String.IsNullOrWhiteSpace(imageName))
                {
                    if (SystemImagePathCheck(imageName))
                        return null;

                    // Empty commandLine or currentDirectory may lead to reception of the system process CSRSS.exe

                    if (!this._removeIntermediateFiles)
                    {
                        // we need to log all information in order to resend it after building
                        lock (this._processInfoListLocker)
                        {
                            // The cast relies on environmentBlock still being the
                            // SerializableDictionary created above. This store bypasses
                            // AddProcessInfo, so it is not counted on the console.
                            this._processInfoList.Add(new CompilerProcessInfo((int)processID, currentDirectory, commandLine, imageName,
                                CLMonitoringPreprocessor.Undetermined, (SerializableDictionary<string, string>)environmentBlock, commandLine));
                        }
                    }
                    return null;
                }

                bool fileExist = true;
                // Kept before response-file expansion rewrites commandLine.
                originalCommandLine = commandLine;
                CLMonitoringPreprocessor preprocessor = CLMonitoringPreprocessor.Undetermined;
                try
                {
                    // Expand short path name
                    int tildaIndex = imageName.IndexOf('~');
                    // Example: "C:\PROGRA~1\x\cl.exe" has '~' followed by '1'. If GetLongPathName
                    // writes nothing, the short name is kept and nothing is cached.
                    if (tildaIndex != -1 && tildaIndex + 1 < imageName.Length && Char.IsDigit(imageName[tildaIndex + 1]))
                    {
                        // If there is probably a short file name in path 'c:\PROGRA~1\...'
                        // if so try resolves short file names into long names 'c:\Program files\...'
                        // get value from cache
                        string longPath;
                        if (this._shortToLongPathMap.TryGetValue(imageName, out longPath))
                        {
                            imageName = longPath;
                        }
                        else
                        {
                            // 32767 characters is the longest path the Windows API supports.
                            StringBuilder builder = new StringBuilder(32767);
                            NativeMethods.GetLongPathName(imageName, builder, builder.Capacity);
                            if (builder.Length > 0)
                            {
                                longPath = builder.ToString();
                                this._shortToLongPathMap.TryAdd(imageName, longPath);
                                imageName = longPath;
                            }
                        }
                    }

                    // FileInfo.FullName resolves a relative image path before the existence check.
                    fileExist = File.Exists(new FileInfo(imageName).FullName);

                    string name = Path.GetFileNameWithoutExtension(imageName);

                    // Anything that is not a supported compiler is dropped here. If an earlier
                    // step throws, this line is skipped and the catch marks the image as missing.
                    preprocessor = GetPreprocessorByImagePath(imageName);
                    if (preprocessor == CLMonitoringPreprocessor.Undetermined)
                        return null;
                }
                catch (System.Exception)
                {
                    fileExist = false;
                }


                // A missing, non-system image is logged. Processing continues so keep-intermediate
                // mode can still return a record for logging.
                if (!fileExist && !(SystemImagePathCheck(imageName)))
                {
                    this._logger.TraceEvent(TraceEventType.Error, 0, "Incorrect image captured on process with ID " + processID + ": " + imageName);
                }

                // Response files are expanded only when the image exists. An expansion failure
                // drops the whole invocation.
                if (fileExist && !ReadResponseFile(ref commandLine, currentDirectory, preprocessor, this._logger))
                {
                    this._logger.TraceEvent(TraceEventType.Information, 0, "Original CommandLine: " + originalCommandLine);
                    return null;
                }

                // The process's own user name takes precedence. If it is empty, the USERNAME
                // variable is compared instead. If neither is available, the process is kept.
                if (!String.IsNullOrEmpty(userName))
                {
                    if (userName != UserNameOfTheProcess)
                        return null;
                }
                else if (environmentBlock.Count > 0 && environmentBlock.ContainsKey("USERNAME") && environmentBlock["USERNAME"] != UserNameOfTheProcess)
                    return null;

                // Interning makes the many identical variable names and values shared by compiler
                // processes point to one string instance each.
                SerializableDictionary<string, string> environmentBlock2 = new SerializableDictionary<string, string>(environmentBlock.Count, StringComparer.OrdinalIgnoreCase);
                foreach (var pair in environmentBlock)
                {
                    environmentBlock2.Add(String.Intern(pair.Key), String.Intern(pair.Value));
                }

                // Keep-intermediate mode returns even records with a missing image or Undetermined
                // compiler, and includes originalCommandLine so LoggingEnvironment can write both
                // forms.
                if (!this._removeIntermediateFiles && !SystemImagePathCheck(imageName) )
                {
                    return new CompilerProcessInfo((int)processID, String.Intern(currentDirectory), commandLine, String.Intern(imageName),
                        preprocessor, environmentBlock2, originalCommandLine);
                }

                // Normal mode returns a record only for a known compiler whose image exists.
                if (preprocessor != CLMonitoringPreprocessor.Undetermined && fileExist)
                {
                    return new CompilerProcessInfo((int)processID, String.Intern(currentDirectory), commandLine, String.Intern(imageName),
                        preprocessor, environmentBlock2);
                }
            }
            catch (System.Exception e)
            {
                // Reports any other failure with the image and directory, using "<unknown>" when a
                // value was never read.
                this._logger.TraceEvent(TraceEventType.Error, 0, String.Format("IMG: {0}; CD: {1}.\n{2}",
                    (String.IsNullOrWhiteSpace(imageName)) ? ("<unknown>") : (imageName),
                    (String.IsNullOrWhiteSpace(currentDirectory)) ? ("<unknown>") : (currentDirectory),
                    (e.ToString())));
            }

            return null;
        }

        public static bool ReadResponseFile(ref string commandLine, string currentDirectory, CLMonitoringPreprocessor preprocessor, TraceSourceWrapper logger)
        {
            if (preprocessor == CLMonitoringPreprocessor.Undetermined)
            {
                logger.TraceEvent(TraceEventType.Information, 0, "Unknown preprocessor: " + "ReadResponseFile(...)");
                return false;
            }

            IEnumerable<string> separateResponseFileKeys;
            // A missing entry leaves the key set null, and the checks below treat null as having
            // no keys of that kind.
            _separateResponseFileKeys.TryGetValue(preprocessor, out separateResponseFileKeys);
            IEnumerable<string> adjacentResponseFileKeys;
            _adjacentResponseFileKeys.TryGetValue(preprocessor, out adjacentResponseFileKeys);
            IEnumerable<string> adjacentResponseFileKeysIsPrefix;
            _keysStartedWithAdjacentResponseFileKeys.TryGetValue(preprocessor, out adjacentResponseFileKeysIsPrefix);

            StringBuilder commandLineBuilder = new StringBuilder();
            bool success = true;
            int current = 0;
            int prevCommandLinePosition = 0;
            string responseFileName;
            bool whiteSpacePrepended = false;
            try
            {
                string token;
                // A key counts only at the start of a token that follows whitespace. The leading
                // executable token is therefore never expanded, and neither is a quoted part glued
                // to the previous token.
                while (ReadNextToken(ref commandLine, ref current, out token, out whiteSpacePrepended))
                {
                    // Query token without double quotes
                    token = token.Trim('\"');

                    if (whiteSpacePrepended && separateResponseFileKeys != null
                        && separateResponseFileKeys.Any(x => x == token))
                    {
                        // The file name is the next token. If there is no next token, the whole
                        // expansion fails.
                        if (ReadNextToken(ref commandLine, ref current, out responseFileName, out whiteSpacePrepended))
                        {
                            responseFileName = responseFileName.Trim('\"');
                        }
                        else
                        {
                            success = false;
                            logger.TraceEvent(TraceEventType.Information, 0, "Incorrect token: " + responseFileName);
                            break;
                        }
                    }
                    else
                    {
                        if (whiteSpacePrepended && adjacentResponseFileKeys != null
                            && adjacentResponseFileKeys.Any(x => token.StartsWith(x)))
                        {
                            // --via=<file>
                            if (adjacentResponseFileKeysIsPrefix == null || !adjacentResponseFileKeysIsPrefix.Any(x => token.StartsWith(x)))
                            {
                                // The first matching key is stripped. For example, "--via=x.txt"
                                // matches "--via=" and gives "x.txt".
                                string key = adjacentResponseFileKeys.First(x => token.StartsWith(x));
                                responseFileName = token.Substring(key.Length);
                            }
                            else
                            {
                                // -fpu=... -> don't treat as a response file
                                int length = Math.Min(current - prevCommandLinePosition, commandLine.Length - prevCommandLinePosition);
                                commandLineBuilder.Append(commandLine.Substring(prevCommandLinePosition, length));
                                prevCommandLinePosition = current;
                                continue;
                            }
                        }
                        else
                        {
                            int length = Math.Min(current - prevCommandLinePosition, commandLine.Length - prevCommandLinePosition);
                            commandLineBuilder.Append(commandLine.Substring(prevCommandLinePosition, length));
                            prevCommandLinePosition = current;
                            continue;
                        }
                    }

                    // If PathUtils.ExpandRelativePath returns false or the file does not exist,
                    // the whole expansion fails and the caller drops the invocation.
                    if (PathUtils.ExpandRelativePath(ref responseFileName, currentDirectory) && File.Exists(responseFileName))
                    {
                        commandLineBuilder.Append(' ');
                        // The contents are appended as plain text and are not scanned again, so a
                        // response file named inside another response file stays unexpanded.
                        string rspContent = File.ReadAllText(responseFileName).Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ').Trim();
                        if (preprocessor == CLMonitoringPreprocessor.TiArmCGT)
                        {
                            //  TI ARM CGT supports block comments in response files (-@)
                            //  ref: http://downloads.ti.com/docs/esd/SPNU187S//_reference_hh_term_toc_sdocs.html?DE=SYSW_ARM_TOOLS_UG&CO=ROV&FF=html&IC=RSTOCIBAB&l=en
                            commandLineBuilder.Append(SkipCStyleBlockComments(ref rspContent));
                        }
                        else
                        {
                            commandLineBuilder.Append(rspContent);
                        }
                    }
                    else
                    {
                        success = false;
                        logger.TraceEvent(TraceEventType.Information, 0, "Response file does not exist: " + responseFileName);
                        break;
                    }

                    // Skips over the key and file name so they are not copied into the result.
                    prevCommandLinePosition = current;
                }

                if (success)
                {
                    commandLine = commandLineBuilder.ToString();
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from an unterminated block comment, turns into a
                // false return and leaves commandLine unchanged.
                logger.TraceEvent(TraceEventType.Information, 0, e.ToString());
                success = false;
            }

            return success;
        }

        private static string SkipCStyleBlockComments(ref string buffer)
        {
            StringBuilder parsedBuffer = new StringBuilder();
            int curPos = 0;
            int prevPos = 0;
            while(true)
            {
                // The search restarts from curPos, which is either just past a lone '/' or just
                // past a closed comment.
                curPos = buffer.IndexOf('/', curPos);
                if (curPos == -1 || curPos >= buffer.Length)
                {
                    parsedBuffer.Append(buffer.Substring(prevPos));
                    break;
                }
                ++curPos;
                if (curPos < buffer.Length && buffer[curPos] == '*')
                {
                    // The length excludes the '/' that opened the comment.
                    parsedBuffer.Append(buffer.Substring(prevPos, curPos - prevPos - 1));
                    SkipCStyleBlockComment(ref buffer, ref curPos);
                    prevPos = curPos;
                }
            }

            return parsedBuffer.ToString().Trim();
        }

        private static void SkipCStyleBlockComment(ref string buffer, ref int curPos)
        {
            ++curPos;
            if (buffer[curPos] == '/')
                ++curPos;

            while (!(buffer[curPos++] == '/' && buffer[curPos - 2] == '*'))
            {
            }
        }

        /// <summary>
        /// Tokenizer states: before a token, inside an unquoted token, and inside a quoted token.
        /// </summary>
        private enum CmdLineTokenReadingStates
        {
            Start,
            InsideRegularToken,
            InsideDoubleQuotedToken
        }
        /// <summary>
        /// Skips leading whitespace, noting whether any was seen. It then reads either a quoted
        /// token up to and including its closing quote, leaving curPos after that quote, or an
        /// unquoted token up to whitespace or a quote, leaving curPos on that delimiter. For
        /// example, "-DX=\"a b\"" yields "-DX=" and then "\"a b\"" with whiteSpacePrepended false.
        /// It returns false when the result is empty or whitespace only, which ends the caller's
        /// loop at end of input.
        /// </summary>
        private static bool ReadNextToken(ref string commandLine, ref int curPos, out string strToken, out bool whiteSpacePrepended)
        {
            whiteSpacePrepended = false;
            StringBuilder tokenBuilder = new StringBuilder();
            CmdLineTokenReadingStates state = CmdLineTokenReadingStates.Start;
            while (curPos < commandLine.Length)
            {
                switch (state)
                {
                    case CmdLineTokenReadingStates.Start:
                        {
                            if (Char.IsWhiteSpace(commandLine, curPos))
                                whiteSpacePrepended = true;
                            else if (commandLine[curPos] == '\"')
                            {
                                state = CmdLineTokenReadingStates.InsideDoubleQuotedToken;
                                tokenBuilder.Append(commandLine[curPos]);
                            }
                            else
                            {
                                state = CmdLineTokenReadingStates.InsideRegularToken;
                                tokenBuilder.Append(commandLine[curPos]);
                            }
                        }
                        break;
                    case CmdLineTokenReadingStates.InsideDoubleQuotedToken:
                        {
                            if (commandLine[curPos] == '\"')
                            {
                                tokenBuilder.Append(commandLine[curPos]);
                                ++curPos;
                                strToken = tokenBuilder.ToString();
                                // An empty quoted pair "\"\"" still returns true here, because its
                                // two quote characters are not whitespace.
                                return !String.IsNullOrWhiteSpace(strToken);
                            }
                            else
                                tokenBuilder.Append(commandLine[curPos]);
                        }
                        break;
                    case CmdLineTokenReadingStates.InsideRegularToken:
                        {
                            if (Char.IsWhiteSpace(commandLine, curPos) || commandLine[curPos] == '\"')
                            {
                                strToken = tokenBuilder.ToString();
                                return !String.IsNullOrWhiteSpace(strToken);
                            }
                            else
                                tokenBuilder.Append(commandLine[curPos]);
                        }
                        break;
                    default:
                        throw new InvalidOperationException("Incorrect state when reading response file.");
                }
                ++curPos;
            }

            // Reached at end of input. An unterminated quoted token is returned as read, opening
            // quote included.
            strToken = tokenBuilder.ToString();
            return !String.IsNullOrWhiteSpace(strToken);
        }

        /// <summary>
        /// Writes the list as gzip-compressed XML, replacing any existing file. Disposing the
        /// GZipStream also closes the underlying FileStream.
        /// </summary>
        public static void WriteCompilationDump(string fileName, List<CompilerProcessInfo> collection)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<CompilerProcessInfo>));
            using (GZipStream outputFile = new GZipStream(new FileStream(fileName, FileMode.Create), CompressionMode.Compress))
                serializer.Serialize(outputFile, collection);
        }

        /// <summary>
        /// Reads dumps written by WriteCompilationDump. A name ending in ".xml" is read as plain
        /// XML and anything else is gunzipped. CheckCharacters is off so that characters not
        /// allowed in XML, which captured environment values may contain, do not stop
        /// deserialization.
        /// </summary>
        public static List<CompilerProcessInfo> ReadCompilationDump(string fileName)
        {
            using (FileStream inputFile = new FileStream(fileName, FileMode.Open))
            using (Stream stream = (fileName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)) ? ((Stream)inputFile)
                : ((Stream)new GZipStream(inputFile, CompressionMode.Decompress)))
            {
                var xmlReaderSettings = new XmlReaderSettings() { CheckCharacters = false };
                using (XmlReader xmlFile = XmlReader.Create(stream, xmlReaderSettings))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<CompilerProcessInfo>));
                    return (List<CompilerProcessInfo>)serializer.Deserialize(xmlFile);
                }
            }
        }

        /// <summary>
        /// Polling capture. Each pass lists all PIDs, forgets remembered PIDs that have exited so a
        /// reused PID is queried again, and starts one query thread per unseen PID. Thread.Sleep(0)
        /// only yields, so passes run back to back. After a stop is requested, every query thread
        /// is joined, so _processInfoList is complete before PerformMonitoring reads it.
        /// </summary>
        private void EventMonitoring(int parentProcessID)
        {
            List<Thread> listQueryEnvironments = new List<Thread>();
            List<uint> queriedPids = new List<uint>();
            do
            {
                var processIds = QueryInformationProcess.GetProcessIds();

                // Runs backwards so RemoveAt does not shift entries that have not been checked
                // yet.
                for (int pid = queriedPids.Count - 1; pid >= 0; pid--)
                {
                    uint alreadyUsingPid = queriedPids[pid];
                    bool found = false;
                    for (int i = processIds.Length - 1; i >= 0; i--)
                    {
                        if (processIds[i] == alreadyUsingPid)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                        queriedPids.RemoveAt(pid);
                }
                foreach (uint processId in processIds)
                {
                    if (!queriedPids.Contains(processId))
                    {
                        queriedPids.Add(processId);
                        // foreach declares a fresh processId on each iteration, so each thread
                        // captures its own PID.
                        Thread threadQueryEnvironment = new Thread(() => QueryProcessEnvironment(processId, parentProcessID));
                        threadQueryEnvironment.Name = "CLMonitor Querry Environment";
                        threadQueryEnvironment.Start();
                        listQueryEnvironments.Add(threadQueryEnvironment);
                    }
                }

                Thread.Sleep(0);
            } while (!this._wantToStopMonitoring);

            foreach (Thread eachThread in listQueryEnvironments)
            {
                eachThread.Join();
            }
        }

        /// <summary>
        /// Wrapper capture. BackupRegIFEO.RegisterWrappers registers the wrappers with this pipe
        /// server's ID. Each pipe message is one XML-serialized CompilerProcessInfo, added through
        /// AddProcessInfo. If registration fails, the method returns without starting the server
        /// and PerformMonitoring continues with whatever the list holds.
        /// </summary>
        private void WrapperMonitoring(int parentProcessID)
        {
            var server = new EVBENORPipes.PipeServer();
            server.MessageReceivedEvent += (sender, args) =>
            {
                var serializer = new XmlSerializer(typeof(CompilerProcessInfo));
                using (var reader = new StringReader(args.Message))
                {
                    var cpInfo = (CompilerProcessInfo)serializer.Deserialize(reader);
                    AddProcessInfo(cpInfo);
                }
            };

            var rIFEO = BackupRegIFEO.RegisterWrappers(server.ServerId, this.WrappedCompilers);
            if (!rIFEO)
            {//If you got ArgumentException here without REG program - you should check your WrappedCompilers argument
                return;
            }

            server.Start();
            // The server is stopped and the registry restored only after a stop is requested, so
            // wrapped compilers report for the whole session.
            while (!this._wantToStopMonitoring)
            {
                Thread.Sleep(100);
            }
            server.Stop();
            BackupRegIFEO.Restore();
        }

        /// <summary>
        /// Order matters. _bMonitoring is set before _bStarted so StartMonitoring's second wait
        /// holds. The logs and the dump are written from the raw list before de-duplication, so
        /// they contain every capture. De-duplication happens before parsing. Any exception is
        /// logged and MonitoringCompleted is skipped. The finally block always clears _bMonitoring,
        /// which releases StartMonitoring.
        /// </summary>
        private void PerformMonitoring(int parentProcessID)
        {
            try
            {
                this._bMonitoring = true;
                EventHandler monitoringStarted = MonitoringStarted;
                monitoringStarted?.Invoke(this, null);
                this._bStarted = true;

                if (WrappedCompilers == null)
                {
                    EventMonitoring(parentProcessID);
                }
                else
                {
                    WrapperMonitoring(parentProcessID);
                }

                if (!this._removeIntermediateFiles)
                {
                    LoggingEnvironment(this._processInfoList);
                }

                if (!String.IsNullOrWhiteSpace(this._dumpPath))
                {
                    WriteCompilationDump(this._dumpPath, this._processInfoList);
                }

                // Repeated invocations with the same command line and directory are parsed only
                // once.
                ClearingProcessInfoListOfDuplicates(ref this._processInfoList);

                List<PreprocessedFileInfo> preprocessingList;
                Dictionary<string, List<string>> precompiledHeaderIncludes;

                ParsePreprocessorInfo(this._processInfoList,
                    (ex) => this._logger.TraceEvent(TraceEventType.Error, 0, ex.ToString()),
                    out preprocessingList,
                    out precompiledHeaderIncludes,
                    (text) => this._logger.TraceEvent(TraceEventType.Error, 0, text));

                MonitoringCompleted?.Invoke(this, new MonitoringCompletedEventArgs(preprocessingList, precompiledHeaderIncludes));
            }
            catch (Exception e)
            {
                this._logger.TraceEvent(TraceEventType.Error, 0, e.ToString());
            }
            finally
            {
                this._bMonitoring = false;
            }

            return;
        }

        /// <summary>
        /// Static, so it can also process a list read back with ReadCompilationDump. It skips
        /// records with missing data, a missing image, an unsplittable command line, preprocessed
        /// input or an unknown compiler version. It then emits one PreprocessedFileInfo per source
        /// argument. precompiledHeaderIncludes is passed into every CreatePreprocessorCommandLine
        /// call, so its entries accumulate across invocations. The index advances in finally, so
        /// both continue and exceptions move on to the next record.
        /// </summary>
        public static void ParsePreprocessorInfo(List<CompilerProcessInfo> compilerProcessInfos, Action<Exception> exceptionCallback,
            out List<PreprocessedFileInfo> preprocessingList, out Dictionary<string, List<string>> precompiledHeaderIncludes, Action<string> textCallback = null)
        {
            preprocessingList = new List<PreprocessedFileInfo>();
            int i = 0;
            precompiledHeaderIncludes = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            while (i < compilerProcessInfos.Count)
            {
                try
                {
                    // The same emptiness checks as QueryProcessInfo. This drops the incomplete
                    // records stored in keep-intermediate mode.
                    if (compilerProcessInfos[i].Environment.Count == 0 || String.IsNullOrWhiteSpace(compilerProcessInfos[i].CurrentDirectory)
                        || String.IsNullOrWhiteSpace(compilerProcessInfos[i].CommandLine) || String.IsNullOrWhiteSpace(compilerProcessInfos[i].ImageLine))
                        continue;

                    bool fileExist = true;
                    try
                    {
                        fileExist = File.Exists(new FileInfo(compilerProcessInfos[i].ImageLine).FullName);
                    }
                    catch (Exception)
                    {
                        fileExist = false;
                    }
                    if (!fileExist)
                        continue;

                    var args = new CommandLineArguments(compilerProcessInfos[i].CommandLine);
                    if (!args.SplitCorrect)
                        continue;

                    string usePrecompiledHeaderKey;
                    CLMonitoringPreprocessor preprocessor = compilerProcessInfos[i].Preprocessor;
                    List<string> includeDirs;
                    List<CompilerArgument> preprocessingArgsInfos;
                    bool isFromPreprocessedSource;
                    string languageStandard;
                    string outputFileName;

                    preprocessingArgsInfos = args.CreatePreprocessorCommandLine(
                        preprocessor,
                        compilerProcessInfos[i].CurrentDirectory,
                        compilerProcessInfos[i].ImageLine,
                        out outputFileName,
                        out includeDirs,
                        precompiledHeaderIncludes,
                        out usePrecompiledHeaderKey,
                        out languageStandard,
                        out isFromPreprocessedSource);

                    // Inputs that are already preprocessed produce no jobs.
                    if (isFromPreprocessedSource)
                        continue;

                    // For CL, each variable whose name starts with "vssdk" adds its value as one
                    // directory. For every compiler, INCLUDE is split on ';', so "C:\a;C:\b" adds
                    // two entries.
                    foreach (KeyValuePair<string, string> envVar in compilerProcessInfos[i].Environment)
                    {
                        string key = envVar.Key;
                        string value = envVar.Value;
                        if (preprocessor == CLMonitoringPreprocessor.CL && key.StartsWith("vssdk", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!String.IsNullOrEmpty(value))
                                includeDirs.Add(value);
                        }
                        else if (key.Equals("include", StringComparison.OrdinalIgnoreCase) && !String.IsNullOrEmpty(value))
                            includeDirs.AddRange(value.Split(';'));
                    }

                    Version compilerVersion;
                    try
                    {
                        compilerVersion = Common.GetCompilerVersion(
                            preprocessor,
                            compilerProcessInfos[i].ImageLine,
                            compilerProcessInfos[i].Environment
                        );
                        // Unknown versions are skipped silently. Win32Exception and
                        // FailedToGetCompilerVersionException are reported through textCallback.
                        // Any other exception reaches the outer catch and exceptionCallback.
                        if (compilerVersion == CompilerVersion.Unknown)
                            continue;
                    }
                    catch (Exception e) when (e is Win32Exception || e is FailedToGetCompilerVersionException)
                    {
                        textCallback?.Invoke(String.Format(
                            Resources.UnableGetCompilerVersion, preprocessor, compilerProcessInfos[i].ImageLine, e.Message)
                        );
                        continue;
                    }

                    // All jobs from one invocation share the same includeDirs list and Environment
                    // instance.
                    for (int j = 0; j < preprocessingArgsInfos.Count; j++)
                    {
                        PreprocessedFileInfo pi = new PreprocessedFileInfo();
                        pi.UsePrecompiledHeaderKey = usePrecompiledHeaderKey;
                        pi.WorkingDir = compilerProcessInfos[i].CurrentDirectory;
                        pi.SourceFileName = preprocessingArgsInfos[j].Parameter;
                        pi.OwnerPID = compilerProcessInfos[i].Pid;
                        // The preprocessed file name is derived from the source name and the
                        // working directory, passed through RedirectToTempIfSystemPath.
                        pi.PreprocessedFileName = CommandLineArguments.GetIFIleName(pi.SourceFileName, PathUtils.RedirectToTempIfSystemPath(pi.WorkingDir));
                        pi.PreprocessorCommandLine = args.AppendCommandLineWithSourceAndPreprocessingFlags(preprocessor, outputFileName, preprocessingArgsInfos[j], pi.PreprocessedFileName, compilerVersion);
                        pi.Environment = compilerProcessInfos[i].Environment;
                        pi.PreprocessorImageLine = compilerProcessInfos[i].ImageLine;
                        pi.CompilerVersion = compilerVersion;
                        pi.IncludeDirs = includeDirs;
                        pi.preprocessor = preprocessor;
                        pi.LanguageStandard = languageStandard;

                        // Linear duplicate check on command line, directory and output name.
                        // Directory and output name compare case-insensitively, and the command
                        // line compares exactly.
                        bool duplicate = false;
                        foreach (PreprocessedFileInfo pf in preprocessingList)
                        {
                            if (pf.PreprocessorCommandLine.Equals(pi.PreprocessorCommandLine) && pf.WorkingDir.Equals(pi.WorkingDir, StringComparison.OrdinalIgnoreCase)
                                && pf.PreprocessedFileName.Equals(pi.PreprocessedFileName, StringComparison.OrdinalIgnoreCase))
                            {
                                duplicate = true;
                                break;
                            }
                        }
                        if (!duplicate)
                            preprocessingList.Add(pi);
                    }
                }
                catch (Exception e)
                {
                    exceptionCallback?.Invoke(e);
                }
                finally
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Keeps the first record of each group that shares a command line (exact comparison) and a
        /// directory (case-insensitive comparison), removing the later ones in place. For example,
        /// A, B, A' becomes A, B. The inner loop runs backwards so RemoveAt does not skip entries.
        /// </summary>
        private void ClearingProcessInfoListOfDuplicates(ref List<CompilerProcessInfo> InfoList)
        {

            for (int i = 0; i < InfoList.Count; i++)
            {
                CompilerProcessInfo info = InfoList[i];

                for (int j = InfoList.Count - 1; j > i; j--)
                {
                    if (InfoList[j].CommandLine.Equals(info.CommandLine) && InfoList[j].CurrentDirectory.Equals(info.CurrentDirectory, StringComparison.OrdinalIgnoreCase))
                    {
                        InfoList.RemoveAt(j);
                    }
                }
            }
        }

        /// <summary>
        /// This method creates test file - can be useful for debugging
        /// </summary>
        private void LoggingEnvironment(List<CompilerProcessInfo> InfoList)
        {
            // For each record, writes a UTF-16 file with four lines: image, directory, original
            // command line and expanded command line. The file is named
            // "<pid>.<random>.EVBENOR-Studio.log" and is placed in the working directory, or the
            // temp folder when that directory is missing. A failure for one record is logged and
            // the loop continues.
            string currentDir = string.Empty;
            foreach (CompilerProcessInfo pi in InfoList)
            {
                try
                {
                    bool dirExist = true;
                    try
                    {
                        currentDir = PathUtils.RedirectToTempIfSystemPath(pi.CurrentDirectory);
                        dirExist = Directory.Exists(new DirectoryInfo(currentDir).FullName);
                    }
                    catch (Exception)
                    {
                        dirExist = false;
                    }

                    // The temp folder is used when the directory check threw or the directory does
                    // not exist.
                    string tempPath = (dirExist) ? (currentDir + Path.DirectorySeparatorChar) : (Path.GetTempPath());
                    string fileName = tempPath + pi.Pid + "." + Path.GetRandomFileName() + ".EVBENOR-Studio";

                    if (!dirExist)
                        this._logger.TraceEvent(TraceEventType.Information, 0, "Some trace files were saved to: " + tempPath);

                    File.WriteAllLines(fileName + ".log", new string[]
                    {
                        pi.ImageLine,
                        currentDir,
                        pi.CommandLineOrigin,
                        pi.CommandLine
                    }, Encoding.Unicode);
                }
                catch (Exception ex)
                {
                    // I/O and permission errors log only their message. Other errors log the full
                    // exception.
                    var message = (ex is IOException || ex is UnauthorizedAccessException) ? ex.Message : ex.ToString();
                    this._logger.TraceEvent(TraceEventType.Error, 0, message);
                }
            }
        }

        /// <summary>
        /// One captured compiler process. Its public settable properties let XmlSerializer write it
        /// to dumps and pipe messages and read it back.
        /// </summary>
        [Serializable]
        public class CompilerProcessInfo
        {
            public int Pid { get; set; }
            public string CurrentDirectory { get; set; }
            public string CommandLine { get; set; }
            public string ImageLine { get; set; }
            public CLMonitoringPreprocessor Preprocessor { get; set; }
            public SerializableDictionary<string, string> Environment { get; set; }
            /// <summary>
            /// The command line before response-file expansion. It is empty when the six-argument
            /// constructor is used.
            /// </summary>
            public string CommandLineOrigin { get; set; }

            private CompilerProcessInfo()
            {
            }

            /// <summary>
            /// Used for normal records, so CommandLineOrigin is set to empty.
            /// </summary>
            public CompilerProcessInfo(int id, string cd, string cmd, string img, CLMonitoringPreprocessor processName, SerializableDictionary<string, string> environmantVariables)
            {
                this.Pid = id;
                this.CurrentDirectory = cd;
                this.CommandLine = cmd;
                this.ImageLine = img;
                this.Preprocessor = processName;
                this.Environment = environmantVariables;
                this.CommandLineOrigin = String.Empty;
            }

            /// <summary>
            /// Used in keep-intermediate mode to keep the pre-expansion command line for
            /// LoggingEnvironment.
            /// </summary>
            public CompilerProcessInfo(int id, string cd, string cmd, string img, CLMonitoringPreprocessor processName, SerializableDictionary<string, string> environmantVariables, string log_cmd)
            {
                this.Pid = id;
                this.CurrentDirectory = cd;
                this.CommandLine = cmd;
                this.ImageLine = img;
                this.Preprocessor = processName;
                this.Environment = environmantVariables;
                this.CommandLineOrigin = log_cmd;
            }
        }

        /// <summary>
        /// Case-sensitive suffix test after trimming trailing whitespace. For example,
        /// "C:\Windows\System32\csrss.exe " gives true, while "CSRSS.EXE" gives false. Null or
        /// empty gives false.
        /// </summary>
        private bool SystemImagePathCheck(string img)
        {
            return !String.IsNullOrEmpty(img) &&
                (img.TrimEnd().EndsWith("conhost.exe") || img.TrimEnd().EndsWith("csrss.exe") || img.TrimEnd().EndsWith("winlogon.exe"));
        }
    }
}
