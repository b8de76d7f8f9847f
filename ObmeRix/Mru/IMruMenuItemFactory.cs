/*
 * Factory that builds a menu item from a file name, an entry name and an event handler.
 */
using System;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Mru
{
	public interface IMruMenuItemFactory
	{
		IMruMenuItem Create(string filename, string entryname, EventHandler eventHandler);
	}
}
