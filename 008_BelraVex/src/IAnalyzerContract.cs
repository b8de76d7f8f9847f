/*
 * WCF duplex service contract for driving an analysis within one session. The client starts an
 * analysis with a map from each project to its file paths and two mode switches, and can stop it
 * or switch it between active and inactive. The service reports progress through the callback
 * contract named in the attribute.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace BelraVex.ObmeRix.
		Analyzer.Integration {
	[ServiceContract(CallbackContract =
			typeof(IAnalyzerContractCallback),
			SessionMode = SessionMode.Required)]
	internal interface IAnalyzerContract {
		[OperationContract]
		void Stop();

		[OperationContract]
		void StartAnalysis(IDictionary<string,
		                               IEnumerable<string>>
		                               projectToFilesMap,
		                   bool obfuscateResults,
		                   bool incrementalAnalysisMode);

		[OperationContract]
		void SetActivityState(bool shouldBeActive);
	}
}
