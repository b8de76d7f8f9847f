/*
 * Operations the analysis service calls back on its client. There are start and stage-change
 * notices that carry a source file count and an AnalysisStage, a call with no arguments after each
 * project is parsed, and one call per analyzed file with its messages, paths and running count. A
 * finish notice ends the sequence.
 */
using System.Collections.Generic;
using System.ServiceModel;

using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.
		Analyzer.Integration {
	internal interface IAnalyzerContractCallback {
		[OperationContract]
		void AnalysisStarting(int sourceFileCount,
		                      AnalysisStage analysisStage);

		[OperationContract]
		void AnalysisStageChanged(int sourceFileCount,
		                          AnalysisStage analysisStage);

		[OperationContract]
		void SingleProjectParsed();

		[OperationContract]
		void FileAnalyzed(IEnumerable<ErrorInfo> messages,
		                  string filePath,
		                  string projectPath,
		                  int analyzedFilesCount);

		[OperationContract]
		void AnalysisFinished();
	}
}
