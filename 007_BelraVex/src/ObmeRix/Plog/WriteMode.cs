namespace BelraVex.ObmeRix.Plog
{
	/// <summary>
	/// The write mode.
	/// </summary>
	public enum WriteMode
	{
		/// <summary>
		/// FullWithRetired is the only mode named as including retired messages.
		/// </summary>
		Full,
		Filtered,
		FullWithRetired
	}
}
