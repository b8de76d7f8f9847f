using System;

namespace BelraVex.ObmeRix.Analyzer.Integration
{
	/// <summary>
	/// The project opened handler.
	/// </summary>
	/// <param name="sender">
	/// The sender.
	/// </param>
	/// <param name="e">
	/// The e.
	/// </param>
	public delegate void ProjectOpenedHandler(object sender, EventArgs e);
}
