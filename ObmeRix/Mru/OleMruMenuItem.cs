/*
 * Wraps one drop-down entry of an Mru menu, keeping its text, file name and click handler, and can
 * be attached to or detached from the OleMenuCommand that displays it. While attached, Text and
 * Visible go through to the command; while detached, text is kept only locally and Visible reads
 * false. The root item moves commands between entries with AttachToOleCommand and
 * DetatchFromOleCommandService, which throw when called in the wrong state.
 */
using System;
using Microsoft.VisualStudio.Shell;

namespace BelraVex.ObmeRix.Mru
{
	internal class OleMruMenuItem
		: IMruMenuItem
	{
		private readonly EventHandler _clickHandler;
		private string _textInternal = string.Empty;

		public OleMruMenuItem(string entryName, string fileName, EventHandler clickHandler)
		{
			_textInternal = entryName;
			Filename = fileName;
			_clickHandler = clickHandler;
		}

		public string Filename { get; set; }
		public string Text
		{
			get
			{
				return _textInternal;
			}

			set
			{
				// A rename shows in the menu at once, and the local copy is what the next attach
				// applies.
				if (_underlyingOleItem != null)
					_underlyingOleItem.Text = value;

				_textInternal = value;
			}
		}

		public bool Visible
		{
			get
			{
				if (_underlyingOleItem == null)
					return false;

				return _underlyingOleItem.Visible;
			}

			set
			{
				if (_underlyingOleItem == null)
					throw new System.InvalidOperationException("Mru item was dettached from Ole command service.");

				_underlyingOleItem.Visible = value;
			}
		}

		public bool IsAttachedToOleCommandService
		{
			get
			{
				return _underlyingOleItem != null;
			}
		}

		OleMenuCommand _underlyingOleItem;
		public OleMenuCommand UnderlyingOleItem
		{
			get { return _underlyingOleItem; }
		}

		

		/// <summary>
		/// The command is blanked and hidden before being handed back so it can serve another entry
		/// without showing stale text.
		/// </summary>
		public OleMenuCommand DetatchFromOleCommandService()
		{
			if (_underlyingOleItem == null)
				throw new InvalidOperationException("Mru item was already dettached from Ole command service.");

			var detachedOleItem = _underlyingOleItem;

			_underlyingOleItem = null;
			detachedOleItem.Text = string.Empty;
			detachedOleItem.Visible = false;

			return detachedOleItem;
		}

		public void AttachToOleCommand(OleMenuCommand newOleCommand)
		{
			if (_underlyingOleItem != null)
				throw new InvalidOperationException("Mru item was already attached to Ole command service.");

			// Attaching makes the command visible and enabled and copies the kept text onto it.
			_underlyingOleItem = newOleCommand;
			_underlyingOleItem.Visible = true;
			_underlyingOleItem.Enabled = true;
			_underlyingOleItem.Text = _textInternal;
		}

		public void Invoke()
		{
			// Called by the root item's shared click handler; the sender passed on is this item,
			// not the command.
			_clickHandler(this, new EventArgs());
		}
	}
}
