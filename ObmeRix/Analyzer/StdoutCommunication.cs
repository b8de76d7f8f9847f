using System;
using System.Threading;

namespace BelraVex.ObmeRix.Analyzer
{
    /// <summary>
    /// The command line's exchange with the program that starts it with --writeToStdout: the report goes to
    /// standard output, and a line holding <see cref="CancelAnalysisMarker"/> on standard input cancels the run.
    /// </summary>
    internal static class StdoutCommunication
    {
        /// <summary>
        /// The line a client writes to the analyzer's standard input to cancel the analysis.
        /// </summary>
        public const string CancelAnalysisMarker = "#CANCEL_ANALYSIS#";

        /// <summary>
        /// Reads standard input on a background thread until it ends or <paramref name="isAnalysisFinished"/> says the
        /// run is over; the cancel marker cancels <paramref name="cancellationTokenSource"/>. Read errors go to
        /// <paramref name="logError"/>.
        /// </summary>
        public static void ProcessCancelAnalysisMarkerInStdIn(CancellationTokenSource cancellationTokenSource, Func<bool> isAnalysisFinished, Action<string> logError)
        {
            var reader = new Thread(() =>
            {
                try
                {
                    string line;
                    while (!isAnalysisFinished() && (line = Console.In.ReadLine()) != null)
                    {
                        if (string.Equals(line.Trim(), CancelAnalysisMarker, StringComparison.Ordinal))
                        {
                            if (!isAnalysisFinished())
                            {
                                cancellationTokenSource.Cancel();
                            }
                            break;
                        }
                    }
                }
                // The reader is aborted at the process's exit while it waits for a line: no error.
                catch (Exception e) when (!(e is ThreadAbortException))
                {
                    logError(e.Message);
                }
            })
            { IsBackground = true, Name = nameof(StdoutCommunication) };
            reader.Start();
        }
    }
}
