/*
 * Creates Mru menu items and hands out OleMenuCommand objects for them to show through.
 * GetFreeOleItem first reuses a command it made earlier that no current item holds; only when none
 * is free does it register a new hidden command with the next id, so ids climb from startId and
 * this factory never removes commands from the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Shell;

namespace BelraVex.ObmeRix.Mru
{
	internal class OleMruMenuItemFactory
		: IMruMenuItemFactory
	{
		private readonly List<OleMenuCommand> _commandsCache = new List<OleMenuCommand>();
		private readonly OleMenuCommandService _service;
		private int _currentId;

		public OleMruMenuItemFactory(OleMenuCommandService service, 
									int startId)
		{
			_service = service;
			_currentId = startId;
		}

		/// <summary>
		/// The item starts detached and receives a command only once a root item inserts it.
		/// </summary>
		public IMruMenuItem Create(string filename, string entryname, EventHandler eventHandler)
		{
			var result = new OleMruMenuItem(entryname, filename, eventHandler);
			return result;
		}

		public OleMenuCommand GetFreeOleItem(IEnumerable<OleMruMenuItem> currentItems, EventHandler oleItemClickHandler)
		{
			// A cached command is free when no item in currentItems holds it; with three cached
			// commands and two held, the third one comes back.
			var cachedItem = _commandsCache.FirstOrDefault(
				(cacheItem) => !currentItems.Any(
					(item) => item.UnderlyingOleItem == cacheItem
				)
			);

			if (cachedItem != null)
				return cachedItem;

			var command = new System.ComponentModel.Design.CommandID(
							GuidList.guidEVBENORStudioCmdSet,
							_currentId);
			// Ids run startId, startId+1 and so on, one per newly registered command.
			++_currentId;

			var result = new OleMenuCommand(oleItemClickHandler, command);
			result.ParametersDescription = "$"; 
			// Created hidden; attaching an item to it makes it visible.
			result.Visible = false;
			_service.AddCommand(result);
			_commandsCache.Add(result);
			return result;
		}
	}
}
