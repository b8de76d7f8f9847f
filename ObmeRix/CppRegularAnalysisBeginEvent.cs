/*
 * Marks the start of regular analysis for one file and records its cfg, merged dfo and raw log
 * paths; unlike the intermodular begin event, it has no plain dfo path.
 */
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class CppRegularAnalysisBeginEvent : IBackendEvent, ILogEvent
	{
		public string fileId;
		public Artifacts artifacts = new Artifacts();

		public class Artifacts
		{
			public string cfg;
			public string dfoMerged;
			public string rawLog;
		}

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "cpp-regular-analysis-begin";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
