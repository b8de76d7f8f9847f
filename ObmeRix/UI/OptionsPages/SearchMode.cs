namespace BelraVex.ObmeRix.UI.OptionsPages
{
	#region Using dirs
	#endregion

	/// <summary>
	/// The search mode.
	/// </summary>
	public enum SearchMode
	{
		/// <summary>
		/// The instant.
		/// </summary>
		Instant = 0,

		/// <summary>
		/// The delayed.
		/// </summary>
		Delayed = 1
	}
}
