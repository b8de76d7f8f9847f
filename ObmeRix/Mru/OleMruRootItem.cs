/*
 * Manages a root menu command and the ordered list of Mru entries beneath it. Entries don't keep
 * fixed commands: on insert or removal the OleMenuCommands are passed along the list, so each
 * position keeps its command while entries shift across them, and only the last position takes a
 * new or cached command from the factory. Clicks on any entry command reach one handler that finds
 * the entry holding it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Shell;

namespace BelraVex.ObmeRix.Mru
{
	internal class OleMruRootItem
		: IMruRootItem
	{
		private readonly OleMenuCommand _underlyingRootItem;
		private readonly OleMenuCommandService _service;
		private readonly OleMruMenuItemFactory _itemsFactory;

		public bool Visible
		{
			get
			{
				return _underlyingRootItem.Visible;
			}
			set
			{
				// VisibleChanged fires only on a real change, after the new value is applied.
				var isVisibleChanged = _underlyingRootItem.Visible != value;
				_underlyingRootItem.Visible = value;
				if (isVisibleChanged) OnVisibleChanged();
			}
		}

		public bool Enabled
		{
			get
			{
				return _underlyingRootItem.Enabled;
			}
			set
			{
				_underlyingRootItem.Enabled = value;
				// Relies on every listed entry holding a command, which Insert and RemoveMruItemAt
				// keep true.
				_dropDownItems.ForEach((item) =>
				{
					item.UnderlyingOleItem.Enabled = value;
				});
			}
		}

		public bool Checked
		{
			get
			{
				return _underlyingRootItem.Checked;
			}
			set
			{
				_underlyingRootItem.Checked = value;
			}
		}

		readonly List<OleMruMenuItem> _dropDownItems = new List<OleMruMenuItem>();
		public OleMruRootItem(OleMenuCommand underlyingRootItem,
							OleMenuCommandService service,
							OleMruMenuItemFactory itemsFactory)
		{
			_underlyingRootItem = underlyingRootItem;
			_service = service;
			_itemsFactory = itemsFactory;
		}

		public bool HasDropDownItems
		{
			get{ return _dropDownItems.Any(); }
		}

		public event EventHandler VisibleChanged;
		void OnVisibleChanged()
		{
			var handler = VisibleChanged;
			if (handler != null)
				handler(this, new EventArgs());
		}

		public void Insert(int startIndex, IMruMenuItem itemToInsert)
		{
			var item = (OleMruMenuItem)itemToInsert;
			// Attaching throws while a command is held, so an entry that still has one gives it up
			// first.
			if (item.IsAttachedToOleCommandService)
				item.DetatchFromOleCommandService();

			_dropDownItems.Insert(startIndex, item);
			// Each entry from startIndex on takes the command of the one after it, and the last
			// gets a free one: inserting N at 0 into [A,B] gives [N,A,B], where N takes A's
			// command, A takes B's, and B gets a new or cached command.
			for (int j = startIndex; j < _dropDownItems.Count; j++)
			{
				var current = _dropDownItems[j];
				if (j == _dropDownItems.Count - 1)
				{
					// The list already holds every reassigned command, so the factory can return
					// only one no entry holds.
					var newCommand = _itemsFactory.GetFreeOleItem(_dropDownItems, 
						(sender, args) => OleCommandClickCommonHandler(sender, args));
					current.AttachToOleCommand(newCommand);
					break;
				}

				var next = _dropDownItems[j + 1];
				var toAttach = next.DetatchFromOleCommandService();
				current.AttachToOleCommand(toAttach);
			}
		}

		public void OleCommandClickCommonHandler(object sender, EventArgs args)
		{
			var oleCommand = (OleMenuCommand)sender;
			// Matched by reference to the command that raised the click; a command no entry holds
			// is ignored.
			var item = _dropDownItems.FirstOrDefault((oleItem) => oleItem.UnderlyingOleItem == oleCommand);
			if (item != null)
			{
				item.Invoke();
			}
		}

		public void RemoveMruItemAt(int index)
		{
			var toRemove = _dropDownItems[index];
			_dropDownItems.RemoveAt(index);

			// Each later entry takes the command of the position before it, and the last command
			// left over stays hidden in the factory cache: removing A from [A,B,C] gives A's
			// command to B and B's to C, and frees C's.
			var replacementFormerOleItem = toRemove.DetatchFromOleCommandService();
			if (index < _dropDownItems.Count)
			{
				for (var j = index; j < _dropDownItems.Count; j++)
				{
					var current = _dropDownItems[j];
					var attachedFormerOleItem = current.DetatchFromOleCommandService();
					current.AttachToOleCommand(replacementFormerOleItem);
					replacementFormerOleItem = attachedFormerOleItem;
				}
			}
		}

		public void ClearMruItems()
		{
			// Detached commands are blank and hidden but stay in the factory cache, so later
			// inserts reuse them.
			_dropDownItems.ForEach((item) =>
			{
				item.DetatchFromOleCommandService();
			});

			_dropDownItems.Clear();
		}

		public IMruMenuItem GetAt(int index)
		{
			return _dropDownItems[index];
		}

		public int IndexOf(IMruMenuItem item)
		{
			return _dropDownItems.IndexOf((OleMruMenuItem)item);
		}		

		public System.Collections.Generic.IEnumerator<IMruMenuItem> GetEnumerator()
		{
			return _dropDownItems.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _dropDownItems.GetEnumerator();
		}
	}
}
