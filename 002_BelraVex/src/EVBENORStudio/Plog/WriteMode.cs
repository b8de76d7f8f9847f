using BelraVex.EVBENORStudio.CommonTypes;

namespace BelraVex.EVBENORStudio.Plog
{
	/// <summary>
	/// Full is 0, so an unset WriteMode field reads as Full.
	/// </summary>
	public enum WriteMode
	{
		Full,
		Filtered,
		FullWithRetired
	}
}
