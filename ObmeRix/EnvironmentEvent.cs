using System.Collections.Generic;
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	/// <summary>
	/// The environment variables of the run.
	/// </summary>
	public class EnvironmentEvent : IBackendEvent, ILogEvent
	{
		public Dictionary<string, string> variables = new Dictionary<string, string>();

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "environment";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
