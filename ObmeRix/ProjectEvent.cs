/*
 * Links a projectId to its project file path as a backend log event; many of the other events
 * carry the same projectId field.
 */
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class ProjectEvent : IBackendEvent, ILogEvent
	{
		public string projectId;
		public string projectFile;

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "project";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
