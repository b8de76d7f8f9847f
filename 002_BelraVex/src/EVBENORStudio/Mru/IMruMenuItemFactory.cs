using System;
using BelraVex.EVBENORStudio.CommonTypes;

namespace BelraVex.EVBENORStudio.Mru
{
	public interface IMruMenuItemFactory
	{
		/// <summary>
		/// Takes the item's file name, its entry name and an event handler.
		/// </summary>
		IMruMenuItem Create(string filename, string entryname, EventHandler eventHandler);
	}
}
