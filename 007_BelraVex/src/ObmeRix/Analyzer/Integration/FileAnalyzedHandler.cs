namespace BelraVex.ObmeRix.Analyzer.Integration
{
	#region Using directives
	#endregion

	/// <summary>
	/// The file analyzed handler.
	/// </summary>
	/// <param name="sender">
	/// The sender.
	/// </param>
	/// <param name="e">
	/// The e.
	/// </param>
	public delegate void FileAnalyzedHandler(object sender, FileAnalyzedEventArgs e);
}
