/*
 * Runs compiler monitoring from the command line in three modes. "trace" hosts the monitoring
 * contract on a named-pipe endpoint, watches compiler runs until a client or a line of input stops
 * it, and hands the result back through the contract's callback. "analyzeFromDump" reads a saved
 * compilation dump, turns each compiler run into a file item and analyzes them with output on the
 * console. "wrap" is what a wrapped compiler's start runs: it sends the call as XML to the
 * monitoring's pipe server named by serverId, then runs the real compiler and returns its exit
 * code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using BelraVex.ObmeRix.Analyzer.Integration;
using BelraVex.ObmeRix.CLMonitoringHelper;
using BelraVex.ObmeRix.CommonTypes;
using CommandLine;

namespace BelraVex.ObmeRix.CLMonitoring
{
    /// <summary>
    /// The verb names and option letters here are what the command-line parser in Main matches, so
    /// renaming them changes the program's command line.
    /// </summary>
    [Verb("trace", HelpText = "Monitors the compiler runs of this machine until a client stops it through the monitoring contract.")]
    internal class TraceOptions
    {
        [Option('a', "attached", HelpText = "Started by a client (the Standalone viewer): only the client stops the monitoring; otherwise a line on standard input stops it too.")]
        public bool Attached { get; set; }

        [Option('w', "wrapCompilers", HelpText = "Compilers (file names, separated by ';' or ',') to catch through wrappers instead of reading the process list.")]
        public string WrapCompilers { get; set; }

        [Option('k', "keepIntermediateFiles", HelpText = "Keeps the intermediate files and logs every captured process.")]
        public bool KeepIntermediateFiles { get; set; }
    }

    [Verb("analyzeFromDump", HelpText = "Analyzes the compiler runs of a compilation dump (a trace stopped with a dump path writes one): prints each file's progress and the messages found.")]
    internal class AnalyzeFromDumpOptions
    {
        [Value(0, MetaName = "dump", Required = true, HelpText = "The compilation dump (gzip; a name ending in .xml is read as plain XML).")]
        public string DumpPath { get; set; }

        [Option('s', "settings", HelpText = "The Settings.xml to analyze with (by default the user's).")]
        public string SettingsPath { get; set; }

        [Option('c', "rulesConfig", HelpText = "A rules config (.evbenorconfig) for the analysis.")]
        public string RulesConfigPath { get; set; }

        [Option('p', "preprocessOnly", HelpText = "Only preprocesses the files, and keeps the preprocessed files.")]
        public bool PreprocessOnly { get; set; }

        [Option('t', "timeTracking", HelpText = "Writes the time each file and folder took to <path>.FileStats.csv and <path>.DirStats.csv.")]
        public string TimeTrackingPath { get; set; }
    }

    /// <summary>
    /// The contract the client calls: stop the monitoring (writing the dump when asked) and send
    /// the preprocessing jobs back through the callback.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class CLMonitoringService : ICLMonitoringContract
    {
        /// <summary>
        /// The one monitoring this service controls, shared with Trace; the host is built around
        /// this single instance.
        /// </summary>
        private readonly ClMonitoring _monitoring;

        public CLMonitoringService(ClMonitoring monitoring)
        {
            _monitoring = monitoring;
        }

        /// <summary>
        /// Reached from the client through the WCF endpoint that Trace opens; the dump path is
        /// passed straight to the monitoring's StopMonitoring.
        /// </summary>
        public void StopMonitoring(string dumpPath)
        {
            // The callback channel is taken here because OperationContext.Current is only set
            // during this call, while the handler below runs later, when monitoring completes.
            var callback = OperationContext.Current.GetCallbackChannel<ICLMonitoringContractCallback>();
            // The handler is added before stopping so that the completion raised by StopMonitoring
            // reaches the client with the preprocessing list and the precompiled header includes.
            _monitoring.MonitoringCompleted += (sender, e) =>
                callback.MonitoringComplete(e.PreprocessingList, e.PrecompiledHeaderIncludes, true);
            _monitoring.StopMonitoring(dumpPath);
        }
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            // "wrap <serverId> <compiler> <arguments…>", as a compiler's Image File Execution Options
            // Debugger value starts it: the compiler's arguments are not CLMonitor's options.
            if (args.Length > 0 && args[0] == "wrap")
            {
                // At least the server id and the compiler are needed: "wrap p1 cl.exe /c a.cpp"
                // calls Wrap("p1", ["cl.exe", "/c", "a.cpp"]), while "wrap p1" prints the usage
                // and returns 1.
                if (args.Length >= 3)
                    return Wrap(args[1], args.Skip(2).ToArray());
                Console.Error.WriteLine("Usage: CLMonitor.exe wrap <serverId> <compiler> [arguments]");
                return 1;
            }
            // Each verb maps to its handler's return value; a parse error or unknown verb yields
            // 1.
            return Parser.Default.ParseArguments(args, typeof(TraceOptions), typeof(AnalyzeFromDumpOptions))
                .MapResult((TraceOptions options) => Trace(options),
                    (AnalyzeFromDumpOptions options) => AnalyzeFromDump(options), errors => 1);
        }

        /// <summary>
        /// What the Standalone's "analyze from dump" does, on the command line: the dump's compiler
        /// runs become preprocessing jobs, which the analysis session runs with progress on standard
        /// output (ExecuteFromCmdClient).
        /// </summary>
        private static int AnalyzeFromDump(AnalyzeFromDumpOptions options)
        {
            List<ClMonitoring.CompilerProcessInfo> invocations;
            try
            {
                invocations = ClMonitoring.ReadCompilationDump(options.DumpPath);
            }
            catch (Exception e) when (e is InvalidDataException || e is IOException || e is InvalidOperationException)
            {
                // The errors the monitoring client refuses a dump with (Mono reports bad gzip data
                // as IOException).
                Console.Error.WriteLine(Resources.DumpReadingError + ": " + (e.InnerException ?? e).Message);
                return 1;
            }
            // Parse problems in single invocations are printed to standard error and do not stop
            // the analysis of the rest.
            ClMonitoring.ParsePreprocessorInfo(invocations, e => Console.Error.WriteLine(e.Message),
                out List<PreprocessedFileInfo> preprocessingList, out Dictionary<string, List<string>> precompiledIncludeDirs);

            var settings = new ApplicationSettings();
            // An explicit settings path is always passed to LoadSettings; the default path only
            // when the file exists, otherwise the defaults of a new ApplicationSettings stay.
            string settingsPath = options.SettingsPath ?? EnvironmentUtils.GetDefaultSettingsPath();
            if (options.SettingsPath != null || File.Exists(settingsPath))
                SettingsUtils.LoadSettings(settingsPath, ref settings);
            // Each preprocessing entry becomes one file item carrying the precompiled include
            // directories and the RemoveIntermediateFiles setting.
            var items = preprocessingList.Select(info => (IIndividualFileItem)new CLMonitoringProjectItem(info, precompiledIncludeDirs,
                settings.RemoveIntermediateFiles)).ToList();
            var license = new LicenseInfo();
            var session = new StandaloneServiceSession(settings, license, options.RulesConfigPath);
            session.ErrorEncountered += (sender, e) => Console.Error.WriteLine(e.ErrorMessage);
            session.FileAnalyzed += (sender, e) =>
            {
                foreach (ErrorInfo message in e.Messages)
                    Console.WriteLine(message);
            };
            try
            {
                // With a licence entered, the analyzer core is asked about it first.
                license.Reload(settings);
                // All items go in under one key, the dump path, so the dump is analyzed as a
                // single group.
                session.ExecuteFromCmdClient(new Dictionary<string, IEnumerable<IIndividualFileItem>> { { options.DumpPath, items } },
                    false, options.PreprocessOnly, options.TimeTrackingPath != null);
            }
            catch (Exception e) when (e is AggregateException || e is System.ComponentModel.Win32Exception)
            {
                // The analyzer core that could not be started (for the licence, or for a file's
                // analysis), or another file's run that failed: the Standalone reports these as
                // errors too.
                foreach (Exception error in (e as AggregateException)?.InnerExceptions ?? (IEnumerable<Exception>)new[] { e })
                    Console.Error.WriteLine(error.Message);
                return 1;
            }
            finally
            {
                // In the finally block, so the time statistics gathered so far are written even
                // when the analysis failed and 1 is returned.
                if (options.TimeTrackingPath != null)
                    new TimeTracking().Write(options.TimeTrackingPath, session._dataForTimeTracking);
            }
            return 0;
        }

        /// <summary>
        /// The wrapper a wrapped compiler's start runs instead (see BackupRegIFEO): sends the call,
        /// as the process-list monitoring would have read it, to the monitoring's pipe server, then
        /// runs the compiler with the same arguments, its standard streams and exit code passed on.
        /// </summary>
        private static int Wrap(string serverId, string[] compilerArgs)
        {
            // Resolves the compiler's name against the current directory; when that gives null,
            // the name as given is used.
            string image = Analyzer.ProcessUtils.GetFullExePath(compilerArgs[0], null, Environment.CurrentDirectory) ?? compilerArgs[0];
            // The command line is rebuilt with every argument quoted and the resolved image first,
            // so the monitoring sees the same shape it would read from a process's command line.
            string commandLine = String.Join(" ", compilerArgs.Skip(1).Select(QueryInformationProcess.QuoteArgument).Prepend(QueryInformationProcess.QuoteArgument(image)));
            var source = new TraceSource("CLMonitor");
            source.Listeners.Clear();
            var logger = new TraceSourceWrapper(source);
            // Undetermined means the compiler is not one the monitoring handles: then nothing is
            // sent, but the compiler still runs below.
            CLMonitoringPreprocessor preprocessor = new ClMonitoring(logger).GetPreprocessorByImagePath(image);
            string currentDirectory = Environment.CurrentDirectory;
            // ReadResponseFile may rewrite this copy by ref to expand response files; the
            // unexpanded commandLine is kept to start the compiler and is stored alongside in the
            // info.
            string expandedCommandLine = commandLine;
            if (preprocessor != CLMonitoringPreprocessor.Undetermined
                && ClMonitoring.ReadResponseFile(ref expandedCommandLine, currentDirectory, preprocessor, logger))
            {
                // Copied case-insensitively, since Windows environment variable names are not
                // case-sensitive.
                var environment = new SerializableDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (System.Collections.DictionaryEntry variable in Environment.GetEnvironmentVariables())
                    environment[(string)variable.Key] = (string)variable.Value;
                // The wrapper's own process id is recorded, as the compiler itself has not been
                // started yet.
                var info = new ClMonitoring.CompilerProcessInfo(Process.GetCurrentProcess().Id, currentDirectory, expandedCommandLine,
                    image, preprocessor, environment, commandLine);
                var message = new StringWriter();
                new System.Xml.Serialization.XmlSerializer(typeof(ClMonitoring.CompilerProcessInfo)).Serialize(message, info);
                try
                {
                    using (var client = new NamedPipeClientStream(".", serverId, PipeDirection.Out))
                    {
                        // Waits at most 5000 ms for the server; the resulting TimeoutException is
                        // caught below, so a missing server only delays the build.
                        client.Connect(5000);
                        // UTF8Encoding(false) writes no byte-order mark ahead of the XML;
                        // disposing the writer flushes the text and closes the pipe.
                        using (var writer = new StreamWriter(client, new UTF8Encoding(false)))
                            writer.Write(message.ToString());
                    }
                }
                catch (Exception e) when (e is TimeoutException || e is IOException)
                {
                    // The monitoring has ended: the build goes on without it.
                    logger.TraceEvent(TraceEventType.Warning, 0, "CLMonitor pipe " + serverId + ": " + e.Message);
                }
            }
            // On Windows the original command line goes through RunPastDebugger; elsewhere the
            // compiler is started directly.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                return RunPastDebugger(commandLine);
            // Mono splits the arguments string with shell rules.
            string arguments = String.Join(" ", compilerArgs.Skip(1).Select(QueryInformationProcess.QuotePosixArgument));
            // UseShellExecute must be false for the child to share this console's standard
            // streams; the compiler's exit code becomes the wrapper's.
            using (Process compiler = Process.Start(new ProcessStartInfo(image, arguments) { UseShellExecute = false }))
            {
                compiler.WaitForExit();
                return compiler.ExitCode;
            }
        }

        /// <summary>
        /// Mirrors the Win32 STARTUPINFOW layout field by field; the order and types must match for
        /// CreateProcess to read it, and cb must hold its marshaled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct StartupInfo
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        /// <summary>
        /// Mirrors PROCESS_INFORMATION, which CreateProcess fills; the two handles must be closed
        /// by the caller.
        /// </summary>
        private struct ProcessInformation
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        /// <summary>
        /// The command line is a StringBuilder because CreateProcess may write into that buffer.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateProcess(string applicationName, StringBuilder commandLine, IntPtr processAttributes, IntPtr threadAttributes,
            bool inheritHandles, int creationFlags, IntPtr environment, string currentDirectory, ref StartupInfo startupInfo, out ProcessInformation processInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DebugActiveProcessStop(int processId);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetStdHandle(int stdHandle);

        [DllImport("kernel32.dll")]
        private static extern int WaitForSingleObject(IntPtr handle, int milliseconds);

        [DllImport("kernel32.dll")]
        private static extern bool GetExitCodeProcess(IntPtr process, out int exitCode);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Windows: a compiler started as a debugger's child (DEBUG_ONLY_THIS_PROCESS) is not sent to
        /// its Image File Execution Options Debugger, which is this wrapper; it is detached at once
        /// and runs on its own with this process's standard handles.
        /// </summary>
        private static int RunPastDebugger(string commandLine)
        {
            const int DebugOnlyThisProcess = 0x2, UseStdHandles = 0x100, Infinite = -1;
            // STARTF_USESTDHANDLES makes the child use these handles (-10, -11 and -12 are the
            // standard input, output and error), and inheritHandles is true in the call below so
            // the child can use them.
            var startup = new StartupInfo { dwFlags = UseStdHandles, hStdInput = GetStdHandle(-10), hStdOutput = GetStdHandle(-11), hStdError = GetStdHandle(-12) };
            // Set after the other fields, from the marshaled size of the struct, as the Win32 call
            // requires.
            startup.cb = Marshal.SizeOf(startup);
            // A failed start throws Win32Exception, which carries the last error that SetLastError
            // keeps.
            if (!CreateProcess(null, new StringBuilder(commandLine), IntPtr.Zero, IntPtr.Zero, true, DebugOnlyThisProcess, IntPtr.Zero, null,
                ref startup, out ProcessInformation process))
                throw new System.ComponentModel.Win32Exception();
            try
            {
                // Detaching right after creation lets the compiler run on its own; from here this
                // process only waits for it.
                DebugActiveProcessStop(process.dwProcessId);
                WaitForSingleObject(process.hProcess, Infinite);
                // The wait is infinite, so by now the process has exited and its exit code is
                // final.
                GetExitCodeProcess(process.hProcess, out int exitCode);
                return exitCode;
            }
            finally
            {
                // Both handles are closed in the finally block, on the path that returns the exit
                // code as well.
                CloseHandle(process.hThread);
                CloseHandle(process.hProcess);
            }
        }

        /// <summary>
        /// Blocks for the whole monitoring: opens the service host, starts monitoring, and closes
        /// the host once monitoring returns.
        /// </summary>
        private static int Trace(TraceOptions options)
        {
            // Without listeners the wrapper writes to standard error, which the client shows.
            var source = new TraceSource("CLMonitor");
            source.Listeners.Clear();
            var logger = new TraceSourceWrapper(source);
            // Intermediate files are removed unless KeepIntermediateFiles is set.
            var monitoring = new ClMonitoring(logger, !options.KeepIntermediateFiles);
            // Example: "cl.exe;clang.exe,," gives the set {cl.exe, clang.exe}, matched
            // case-insensitively, because empty entries are dropped.
            if (!String.IsNullOrWhiteSpace(options.WrapCompilers))
                monitoring.WrappedCompilers = new HashSet<string>(
                    options.WrapCompilers.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries), StringComparer.OrdinalIgnoreCase);

            monitoring.MonitoringCompleted += (sender, e) =>
                Console.WriteLine("Monitoring completed: " + e.PreprocessingList.Count + " source files to analyze.");

            // Passing an instance to ServiceHost needs the single-instance mode declared on
            // CLMonitoringService, and that one service object serves all calls.
            var host = new ServiceHost(new CLMonitoringService(monitoring));
            host.AddServiceEndpoint(typeof(ICLMonitoringContract), PipeCredentials.CreateBinding(), PipeCredentials.Address);
            host.Open();
            // Added before StartMonitoring below, so the start message is printed with the
            // endpoint address.
            monitoring.MonitoringStarted += (sender, e) => Console.WriteLine("Monitoring started: " + PipeCredentials.Address);

            // Only when not attached does standard input also stop the monitoring; the background
            // thread does not keep the process alive after Trace returns.
            if (!options.Attached)
            {
                new Thread(() =>
                {
                    // The end of standard input is no line: then only the contract stops it.
                    if (Console.ReadLine() != null)
                        monitoring.StopMonitoring();
                }) { IsBackground = true }.Start();
            }

            // Returns once the monitoring has stopped and its result was handed on.
            monitoring.StartMonitoring(0);
            // Closed only after StartMonitoring returns, so the client's StopMonitoring call and
            // its callback can finish first.
            host.Close();
            return 0;
        }
    }
}
