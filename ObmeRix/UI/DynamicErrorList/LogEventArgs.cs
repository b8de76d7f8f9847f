/*
 * Event data that carries one log file path, set at construction and read-only afterward.
 */
using System;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
	public class LogEventArgs : EventArgs
	{
		private readonly string _logPath;

		public LogEventArgs(string logPath)
		{
			_logPath = logPath;
		}

		public string LogPath
		{
			get { return _logPath; }
		}
	}
}
