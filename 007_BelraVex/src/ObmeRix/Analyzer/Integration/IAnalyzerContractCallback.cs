using System.Collections.Generic;
using System.ServiceModel;

namespace BelraVex.ObmeRix.Analyzer.Integration
{
	#region Using directives

	using CommonTypes;

	#endregion

	/// <summary>
	/// The i analyzer contract callback.
	/// </summary>
	internal interface IAnalyzerContractCallback
	{
		#region Public Methods and Operators

		/// <summary>
		/// The analysis finished.
		/// </summary>
		[OperationContract]
		void AnalysisFinished();

		/// <summary>
		/// The analysis starting.
		/// </summary>
		/// <param name="sourceFileCount">
		/// The source file count.
		/// </param>
		/// <param name="analysisStage">
		/// The analysis stage.
		/// </param>
		[OperationContract]
		void AnalysisStarting(int sourceFileCount, AnalysisStage analysisStage);

		/// <summary>
		/// The analysis stage changed.
		/// </summary>
		/// <param name="sourceFileCount">
		/// The source file count.
		/// </param>
		/// <param name="analysisStage">
		/// The analysis stage.
		/// </param>
		[OperationContract]
		void AnalysisStageChanged(int sourceFileCount, AnalysisStage analysisStage);

		/// <summary>
		/// The file analyzed.
		/// </summary>
		/// <param name="messages">
		/// The messages.
		/// </param>
		/// <param name="filePath">
		/// The file path.
		/// </param>
		/// <param name="projectPath">
		/// The project path.
		/// </param>
		/// <param name="analyzedFilesCount">
		/// The analyzed files count.
		/// </param>
		[OperationContract]
		void FileAnalyzed(
			IEnumerable<ErrorInfo> messages,
			string filePath,
			string projectPath,
			int analyzedFilesCount);

		/// <summary>
		/// The single project parsed.
		/// </summary>
		[OperationContract]
		void SingleProjectParsed();

		#endregion
	}
}
