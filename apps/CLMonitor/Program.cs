using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using BelraVex.ObmeRix.Analyzer.Integration;
using BelraVex.ObmeRix.CommonTypes;
using CommandLine;

namespace BelraVex.ObmeRix.CLMonitoring
{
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
        private readonly ClMonitoring _monitoring;

        public CLMonitoringService(ClMonitoring monitoring)
        {
            _monitoring = monitoring;
        }

        public void StopMonitoring(string dumpPath)
        {
            var callback = OperationContext.Current.GetCallbackChannel<ICLMonitoringContractCallback>();
            _monitoring.MonitoringCompleted += (sender, e) =>
                callback.MonitoringComplete(e.PreprocessingList, e.PrecompiledHeaderIncludes, true);
            _monitoring.StopMonitoring(dumpPath);
        }
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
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
            ClMonitoring.ParsePreprocessorInfo(invocations, e => Console.Error.WriteLine(e.Message),
                out List<PreprocessedFileInfo> preprocessingList, out Dictionary<string, List<string>> precompiledIncludeDirs);

            var settings = new ApplicationSettings();
            string settingsPath = options.SettingsPath ?? EnvironmentUtils.GetDefaultSettingsPath();
            if (options.SettingsPath != null || File.Exists(settingsPath))
                SettingsUtils.LoadSettings(settingsPath, ref settings);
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
                if (options.TimeTrackingPath != null)
                    new TimeTracking().Write(options.TimeTrackingPath, session._dataForTimeTracking);
            }
            return 0;
        }

        private static int Trace(TraceOptions options)
        {
            // Without listeners the wrapper writes to standard error, which the client shows.
            var source = new TraceSource("CLMonitor");
            source.Listeners.Clear();
            var logger = new TraceSourceWrapper(source);
            var monitoring = new ClMonitoring(logger, !options.KeepIntermediateFiles);
            if (!String.IsNullOrWhiteSpace(options.WrapCompilers))
                monitoring.WrappedCompilers = new HashSet<string>(
                    options.WrapCompilers.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries), StringComparer.OrdinalIgnoreCase);

            monitoring.MonitoringCompleted += (sender, e) =>
                Console.WriteLine("Monitoring completed: " + e.PreprocessingList.Count + " source files to analyze.");

            var host = new ServiceHost(new CLMonitoringService(monitoring));
            host.AddServiceEndpoint(typeof(ICLMonitoringContract), PipeCredentials.CreateBinding(), PipeCredentials.Address);
            host.Open();
            monitoring.MonitoringStarted += (sender, e) => Console.WriteLine("Monitoring started: " + PipeCredentials.Address);

            if (!options.Attached)
            {
                new Thread(() =>
                {
                    Console.ReadLine();
                    monitoring.StopMonitoring();
                }) { IsBackground = true }.Start();
            }

            // Returns once the monitoring has stopped and its result was handed on.
            monitoring.StartMonitoring(0);
            host.Close();
            return 0;
        }
    }
}
