/*
 * Marks the start of intermodular info collection for the file named by fileId and records where
 * its cfg and raw log artifacts are; transformers that are not backend transformers ignore it.
 */
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class CppCollectingIntermodularInfoBeginEvent : IBackendEvent, ILogEvent
	{
		public string fileId;
		public Artifacts artifacts = new Artifacts();

		public class Artifacts
		{
			public string cfg;
			public string rawLog;
		}

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "cpp-collecting-intermodular-info-begin";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
