using System.Collections.Generic;
using System.ServiceModel;

namespace BelraVex.ObmeRix.Analyzer.Integration
{
	#region Using directives
		
	#endregion

	/// <summary>
	/// SessionMode.Required means the binding must support sessions. The callback contract makes
	/// the channel duplex, so the service can call the client back during analysis.
	/// </summary>
	[ServiceContract(CallbackContract = typeof(IAnalyzerContractCallback), SessionMode = SessionMode.Required)]
	internal interface IAnalyzerContract
	{
		#region Methods

		/// <summary>
		/// The stop.
		/// </summary>
		[OperationContract]
		void Stop();

		/// <summary>
		/// The start analysis.
		/// </summary>
		/// <param name="projectToFilesMap">
		/// The project to files map.
		/// </param>
		/// <param name="obfuscateResults">
		/// The obfuscate results.
		/// </param>
		[OperationContract]
		void StartAnalysis(
			IDictionary<string, IEnumerable<string>> projectToFilesMap,
			bool obfuscateResults,
			bool incrementalAnalysisMode);

		/// <summary>
		/// The set activity state.
		/// </summary>
		/// <param name="shouldBeActive">true to set active, false to set inactive</param>
		[OperationContract]
		void SetActivityState(bool shouldBeActive);

		#endregion
	}
}
