/*
 * Chooses whether a log is written in full, filtered, or in full including retired entries.
 */
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Plog
{
	public enum WriteMode
	{
		Full,
		Filtered,
		FullWithRetired
	}
}
