/*
 * Wraps a WinForms menu item so that its drop-down list can be handled as a list of IMruMenuItem
 * entries. The state properties pass straight through, the index, insert and remove calls go to
 * DropDownItems, and the item's VisibleChanged event is forwarded. Drop-down entries must be
 * ToolStripMruMenuItem instances for IndexOf and Insert, and at least IMruMenuItem for GetAt and
 * enumeration, because those members cast them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.Mru
{
    public class ToolStripMruRootItem : IMruRootItem, IEnumerable<IMruMenuItem>, System.Collections.IEnumerable
    {
        private readonly ToolStripMenuItem _underlyingItem;

        public bool Visible
        {
            get { return _underlyingItem.Visible; }
            set { _underlyingItem.Visible = value; }
        }

        public bool Enabled
        {
            get { return _underlyingItem.Enabled; }
            set { _underlyingItem.Enabled = value; }
        }

        public bool Checked
        {
            get { return _underlyingItem.Checked; }
            set { _underlyingItem.Checked = value; }
        }

        public bool HasDropDownItems
        {
            get { return _underlyingItem.HasDropDownItems; }
        }

        public ToolStripMruRootItem(ToolStripMenuItem underlyingItem)
        {
            _underlyingItem = underlyingItem;
            // Re-raises the event with the underlying item as sender, not this wrapper. Copying
            // the handler to a local first avoids a race if the last subscriber leaves between the
            // null check and the call.
            _underlyingItem.VisibleChanged += (sender, args) =>
            {
                var handler = VisibleChanged;
                if (handler != null)
                    handler(sender, args);
            };
        }

        public int IndexOf(IMruMenuItem item)
        {
            // The cast throws InvalidCastException for any IMruMenuItem that is not a
            // ToolStripMruMenuItem; an item that is not in the list gives -1.
            return _underlyingItem.DropDownItems.IndexOf((ToolStripMruMenuItem)item);
        }

        public void RemoveMruItemAt(int index)
        {
            _underlyingItem.DropDownItems.RemoveAt(index);
        }

        public void Insert(int startIndex, IMruMenuItem itemToInsert)
        {
            _underlyingItem.DropDownItems.Insert(startIndex, (ToolStripMruMenuItem)itemToInsert);
        }

        public void ClearMruItems()
        {
            _underlyingItem.DropDownItems.Clear();
        }

        public IMruMenuItem GetAt(int index)
        {
            return (IMruMenuItem)_underlyingItem.DropDownItems[index];
        }

        public event EventHandler VisibleChanged;

        public IEnumerator<IMruMenuItem> GetEnumerator()
        {
            // Each entry is cast, so a separator or plain menu item added to the drop-down makes
            // enumeration throw when it is reached.
            foreach (var item in _underlyingItem.DropDownItems)
                yield return (IMruMenuItem)item;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach (var item in _underlyingItem.DropDownItems)
                yield return (IMruMenuItem)item;
        }
    }
}
