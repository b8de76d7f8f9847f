/*
 * Turns the timeout choices from application settings into TimeSpan values for the analyzer, with
 * one overload for the full analysis enum and one for the incremental analysis enum.
 */
using System;
using System.Threading;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    public static class ConvertApplicationSettingsinAnalyzerOptions
    {
        public static TimeSpan GetTimeout(AnalysisTimeout timeout)
        {
            switch (timeout)
            {
                case AnalysisTimeout.After_10_minutes:
                    return TimeSpan.FromMinutes(10);

                case AnalysisTimeout.After_30_minutes:
                    return TimeSpan.FromMinutes(30);

                case AnalysisTimeout.After_60_minutes:
                    return TimeSpan.FromMinutes(60);

                // Any other value, including one not named here, means no time limit:
                // Timeout.InfiniteTimeSpan, which is -1 milliseconds.
                default:
                    return System.Threading.Timeout.InfiniteTimeSpan;
            }
        }

        /// <summary>
        /// The same mapping for incremental runs, with the shorter steps of 1, 2, 5 or 10 minutes.
        /// </summary>
        public static TimeSpan GetTimeout(IncrementalAnalysisTimeout timeout)
        {
            switch (timeout)
            {
                case IncrementalAnalysisTimeout.After_1_minute:
                    return TimeSpan.FromMinutes(1);

                case IncrementalAnalysisTimeout.After_2_minutes:
                    return TimeSpan.FromMinutes(2);

                case IncrementalAnalysisTimeout.After_5_minutes:
                    return TimeSpan.FromMinutes(5);

                case IncrementalAnalysisTimeout.After_10_minutes:
                    return TimeSpan.FromMinutes(10);

                // Unlisted values again give an unlimited timeout.
                default:
                    return System.Threading.Timeout.InfiniteTimeSpan;
            }
        }
    }
}
