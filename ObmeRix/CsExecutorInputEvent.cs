/*
 * Records what the C# executor was started with: its argument list, a timestamp kept as text, and
 * its logging settings.
 */
using System.Collections.Generic;
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class CsExecutorInputEvent : IBackendEvent, ILogEvent
	{
		public List<string> arguments = new List<string>();
		public string timestamp;
		public LoggingSettings logging = new LoggingSettings();

		/// <summary>
		/// Holds a source log path plus category and option lists; both lists start empty, while
		/// sourceLog stays null until set.
		/// </summary>
		public class LoggingSettings
		{
			public string sourceLog;
			public List<string> categories = new List<string>();
			public List<string> options = new List<string>();
		}

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "cs-executor-input";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
