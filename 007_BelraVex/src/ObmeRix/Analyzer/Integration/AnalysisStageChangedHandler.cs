namespace BelraVex.ObmeRix.Analyzer.Integration
{
	#region Using directives

	#endregion

	/// <summary>
	/// The analysis stage changed handler.
	/// </summary>
	/// <param name="sender">
	/// The sender.
	/// </param>
	/// <param name="e">
	/// The e.
	/// </param>
	public delegate void AnalysisStageChangedHandler(
		object sender,
		AnalysisStageChangedEventArgs e);
}
