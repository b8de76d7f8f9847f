/*
 * Ends a merge of intermodular info for a project, carrying id and projectId together with a
 * failure flag and an integer status code.
 */
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class CppMergeEndEvent : IBackendEvent, ILogEvent
	{
		public string id;
		public string projectId;
		public bool isFailed;
		public int statusCode;

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "cpp-merging-intermodular-info-end";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
