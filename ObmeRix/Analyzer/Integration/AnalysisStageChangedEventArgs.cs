using System;

namespace BelraVex.ObmeRix.Analyzer.Integration
{
	/// <summary>
	/// Contains data that notifies about the beginning of the new analysis stage.
	/// </summary>
	public class AnalysisStageChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Analysis stage.
		/// </summary>
		public AnalysisStage AnalysisStage { get; }

		/// <summary>
		/// Total amount of analyzed files.
		/// ALERT! Negative value means that this value has not been assigned yet  
		/// </summary>
		public int SourceFileCount { get; }

		/// <summary>
		/// The default of 0 means the count is unspecified, not the -1 "unknown" value.
		/// </summary>
		public AnalysisStageChangedEventArgs(AnalysisStage analysisStage, int sourceFileCount = 0)
		{
			this.SourceFileCount = sourceFileCount;
			this.AnalysisStage = analysisStage;
		}
	}
}
