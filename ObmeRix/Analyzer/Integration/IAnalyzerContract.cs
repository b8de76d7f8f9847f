/*
 * Declares the three operations a client can call on the analyzer service: start an analysis of
 * files grouped by project, stop it, and set whether the service is active.
 */
using System.Collections.Generic;
using BelraVex.ObmeRix.CommonTypes;
using System.ServiceModel;

namespace BelraVex.ObmeRix.Analyzer.Integration
{
    /// <summary>
    /// Sessionful duplex contract; the callbacks go through IAnalyzerContractCallback on the same
    /// channel.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required,
        CallbackContract = typeof (IAnalyzerContractCallback))]
    interface IAnalyzerContract
    {
        [OperationContract]
        void Stop();

        /// <summary>
        /// Each key of projectToFilesMap names a project, and its value lists that project's files
        /// to analyze.
        /// </summary>
        [OperationContract]
        void StartAnalysis(IDictionary<string, IEnumerable<string>> projectToFilesMap, bool obfuscateResults,
            bool incrementalAnalysisMode);

        [OperationContract]
        void SetActivityState(bool shouldBeActive);
    }
}
