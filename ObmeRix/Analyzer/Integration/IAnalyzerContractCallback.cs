/*
 * Declares the WCF operations the analyzer process uses to report back to the IDE session:
 * analysis start and stage changes with the source file count, a parsed project, and each analyzed
 * file's messages with a running count, and the finish.
 */
using System.Collections.Generic;
using BelraVex.ObmeRix.CommonTypes;
using System.ServiceModel;

namespace BelraVex.ObmeRix.Analyzer.Integration
{
    /// <summary>
    /// Calls sent from the analyzer process back to the IDE session.
    /// </summary>
    interface IAnalyzerContractCallback
    {
        [OperationContract]
        void AnalysisStarting(int sourceFileCount, AnalysisStage analysisStage);

        [OperationContract]
        void AnalysisStageChanged(int sourceFileCount, AnalysisStage analysisStage);

        [OperationContract]
        void SingleProjectParsed();

        [OperationContract]
        void FileAnalyzed(IEnumerable<ErrorInfo> messages, string filePath, string projectPath , int analyzedFilesCount);

        [OperationContract]
        void AnalysisFinished();
    }
}
