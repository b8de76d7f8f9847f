/*
 * Holds per-run message counts in four nested layers. Each run maps analyzer types to code tables,
 * and each code maps numeric levels to a pair of counters.
 */
using System;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Statistics
{
    public class MessageCountStatistics
    {
        /// <summary>
        /// Counts for one code at one level. Suppressed messages are tallied apart from
        /// MessagesCount.
        /// </summary>
        public Int32 MessagesCount;
        public Int32 SuppressedMessagesCount;
    }


    public class ErrorCodeStatistics
    {
        /// <summary>
        /// Message count by level
        /// </summary>
        public SerializableDictionary<UInt32, MessageCountStatistics> Levels = new SerializableDictionary<UInt32, MessageCountStatistics>();
    }


    public class AnalyzerTypeStatistics
    {
        /// <summary>
        /// Message count by code
        /// </summary>
        public SerializableDictionary<string, ErrorCodeStatistics> Codes = new SerializableDictionary<string, ErrorCodeStatistics>();
    }

    public class AnalysisRunStatistics
    {
        /// <summary>
        /// StatFilterController compares this against MinStamp and MaxStamp to decide whether the
        /// whole run is kept.
        /// </summary>
        public DateTime CreationStamp;

        /// <summary>
        /// Message count by analyzer type
        /// </summary>
        public SerializableDictionary<AnalyzerType, AnalyzerTypeStatistics> Groups = new SerializableDictionary<AnalyzerType, AnalyzerTypeStatistics>();

        /// <summary>
        /// Leaves CreationStamp at DateTime.MinValue and Groups empty.
        /// </summary>
        public AnalysisRunStatistics()
        {
        }

        public AnalysisRunStatistics(DateTime stamp)
        {
            CreationStamp = stamp;
        }
    }
}
