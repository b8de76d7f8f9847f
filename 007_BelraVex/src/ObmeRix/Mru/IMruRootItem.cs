/*
 * The root container of Mru menu entries. It enumerates them and supports inserting, finding,
 * fetching and removing entries by index. It also exposes visible, enabled and checked flags and
 * raises an event when visibility changes.
 */
#region Using directives

using System;
using System.Collections.Generic;

#endregion

namespace BelraVex.ObmeRix.Mru
{
	/// <summary>
	/// Type representing a mru root container.
	/// </summary>
	public interface IMruRootItem : System.Collections.Generic.IEnumerable<IMruMenuItem>
	{
		bool Visible { get; set; }
		bool Enabled { get; set; }
		bool Checked { get; set; }

		bool HasDropDownItems { get; }

		int IndexOf(IMruMenuItem item);
		void RemoveMruItemAt(int index);

		void Insert(int startIndex, IMruMenuItem itemToInsert);

		void ClearMruItems();

		IMruMenuItem GetAt(int index);

		event EventHandler VisibleChanged;
	}
}
