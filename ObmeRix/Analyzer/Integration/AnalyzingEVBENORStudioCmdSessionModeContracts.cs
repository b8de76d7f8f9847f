/*
 * WCF duplex contract with the analyzer process. The client calls StartAnalysis, Stop and
 * SetActivityState. The process reports back through IAnalyzerContractCallback with notifications
 * for analysis start, stage changes, per-file results, each parsed project and completion.
 * SessionMode.Required rejects bindings without sessions, so all calls share one session channel.
 */
using System.Collections.Generic;
using System.ServiceModel;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Integration
{
	[ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IAnalyzerContractCallback))]
	interface IAnalyzerContract
	{
		[OperationContract]
		void Stop();

		[OperationContract]
		void StartAnalysis(IDictionary<string, IEnumerable<string>> projectToFilesMap, bool obfuscateResults, bool incrementalAnalysisMode);

		[OperationContract]
		void SetActivityState(bool shouldBeActive);
	}

	interface IAnalyzerContractCallback
	{
		[OperationContract]
		void AnalysisStarting(int sourceFileCount, AnalysisStage analysisStage);

		[OperationContract]
		void AnalysisStageChanged(int sourceFileCount, AnalysisStage analysisStage);

		[OperationContract]
		void FileAnalyzed(IEnumerable<ErrorInfo> messages,
			string filePath,
			string projectPath,
			int analyzedFilesCount);

		[OperationContract]
		void SingleProjectParsed();

		[OperationContract]
		void AnalysisFinished();
	}
}
