namespace BelraVex.ObmeRix.Analyzer.Integration
{
	#region Using directives

	#endregion

	/// <summary>
	/// The session status.
	/// </summary>
	public enum SessionStatus
	{
		/// <summary>
		/// The not started.
		/// </summary>
		NotStarted,

		/// <summary>
		/// The starting.
		/// </summary>
		Starting,

		/// <summary>
		/// The running.
		/// </summary>
		Running,

		/// <summary>
		/// The finished.
		/// </summary>
		Finished
	}
}
