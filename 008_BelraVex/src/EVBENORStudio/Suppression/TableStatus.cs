namespace BelraVex.EVBENORStudio.Suppression
{
	enum TableStatus
	{
		/// <summary>
		/// UpToDate is first, so default(TableStatus) is UpToDate.
		/// </summary>
		UpToDate,
		OutOfDate
	}
}
