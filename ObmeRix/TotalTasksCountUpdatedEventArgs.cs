/*
 * Event payload that fixes, at construction, a source file count and the analysis stage it belongs
 * to; both are read-only afterwards.
 */
using System;

namespace BelraVex.ObmeRix
{
    class TotalTasksCountUpdatedEventArgs : EventArgs
    {
        public int SourceFileCount { get; }

        public AnalysisStage AnalysisStage { get; }

        public TotalTasksCountUpdatedEventArgs(int sourceFileCount, AnalysisStage analysisStage)
        {
            SourceFileCount = sourceFileCount;
            AnalysisStage = analysisStage;
        }
    }
}
