/*
 * Describes a parent menu item that enumerates its child items and exposes visible, enabled and
 * checked state along with a visibility change event.
 */
using System;
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Mru
{
    public interface IMruRootItem : IEnumerable<IMruMenuItem>
    {
		bool Visible { get; set; }
		bool Enabled { get; set; }
		bool Checked { get; set; }

		bool HasDropDownItems { get; }

		/// <summary>
		/// Children are located, inserted, removed and fetched by zero-based position.
		/// </summary>
		int IndexOf(IMruMenuItem item);

		void RemoveMruItemAt(int index);

		void Insert(int startIndex, IMruMenuItem itemToInsert);

		void ClearMruItems();

		IMruMenuItem GetAt(int index);

		event EventHandler VisibleChanged;
    }
}
