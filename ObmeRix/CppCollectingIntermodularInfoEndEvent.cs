/*
 * Closes intermodular info collection for one fileId, recording a failure flag and an integer
 * status code, which start as false and 0.
 */
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class CppCollectingIntermodularInfoEndEvent : IBackendEvent, ILogEvent
	{
		public string fileId;
		public bool isFailed;
		public int statusCode;

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "cpp-collecting-intermodular-info-end";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
