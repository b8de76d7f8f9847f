namespace BelraVex.ObmeRix.Suppression
{
	/// <summary>
	/// Type representing different state of data table.
	/// </summary>
	enum TableStatus
	{
		/// <summary>
		/// Storage file data and table are the same.
		/// </summary>
		UpToDate,

		/// <summary>
		/// Storage file data and table are not the same and must be reloaded.
		/// </summary>
		OutOfDate
	}
}
