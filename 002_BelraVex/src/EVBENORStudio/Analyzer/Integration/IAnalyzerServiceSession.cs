/*
 * Contract for one analysis run. Execute drives the run. Callers subscribe to the four events for
 * per-file results, parsed projects, errors and stage changes, and can poll Status,
 * AnalysisStarted and SourceFileCount meanwhile.
 */
using System;
using System.Collections.Generic;
using BelraVex.ObmeRix.CommonTypes;
using System.Threading;

namespace BelraVex.ObmeRix.Analyzer.Integration
{
    public interface IAnalyzerServiceSession : IDisposable
    {
        event FileAnalyzedHandler FileAnalyzed;
        event ProjectOpenedHandler ProjectOpened;
        event ErrorEncounteredHandler ErrorEncountered;
        event AnalysisStageChangedHandler AnalysisStageChanged;

        bool AnalysisStarted { get; }
        SessionStatus Status { get; }

        bool IsServiceActive { get; }

        int SourceFileCount { get; }


        void SetServiceActivityState(bool shouldbeActive);

        /// <summary>
        /// Keys of projectFilesMap group the file items; the bool flags are passed on to the
        /// analysis unchanged.
        /// </summary>
        void Execute(IDictionary<string, IEnumerable<IIndividualFileItem>> projectFilesMap, string platform,
            string configuration, string solutionName, CancellationToken cancelToken, bool obfuscateResult,
            bool incrementalAnalysisMode);
    }
}
