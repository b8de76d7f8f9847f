/*
 * Internal two-state status of a table: UpToDate or OutOfDate.
 */
namespace BelraVex.ObmeRix.Suppression
{
	enum TableStatus
	{
		UpToDate,
		OutOfDate
	}
}
