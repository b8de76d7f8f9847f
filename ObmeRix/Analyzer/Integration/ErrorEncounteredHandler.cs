namespace BelraVex.ObmeRix.Analyzer.Integration
{
	/// <summary>
	/// The error encountered handler.
	/// </summary>
	/// <param name="sender">
	/// The sender.
	/// </param>
	/// <param name="e">
	/// The e.
	/// </param>
	public delegate void ErrorEncounteredHandler(object sender, ErrorEncounteredEventArgs e);
}
