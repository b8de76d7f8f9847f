/*
 * Ties a file to its project, giving the fileId that per-file events carry, the owning projectId
 * and the file's path.
 */
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class ProjectFileEvent : IBackendEvent, ILogEvent
	{
		public string projectId;
		public string fileId;
		public string filePath;

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "project-file";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
