#region Using directives

using System;

#endregion

namespace BelraVex.ObmeRix.Mru
{
	/// <summary>
	/// Type respresenting a factory for creation of MRU menu item.
	/// </summary>
	public interface IMruMenuItemFactory
	{
		/// <summary>
		/// The event handler is attached to the created item, so it fires when that entry is
		/// chosen.
		/// </summary>
		IMruMenuItem Create(
			string filename,
			string entryname,
			EventHandler eventHandler);
	}
}
