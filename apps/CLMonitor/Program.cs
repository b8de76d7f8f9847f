using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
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
            return Parser.Default.ParseArguments(args, typeof(TraceOptions))
                .MapResult((TraceOptions options) => Trace(options), errors => 1);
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
