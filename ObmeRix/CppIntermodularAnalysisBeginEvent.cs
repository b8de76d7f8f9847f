/*
 * Marks the start of intermodular analysis for one file and records its cfg, dfo, merged dfo and
 * raw log artifact paths.
 */
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class CppIntermodularAnalysisBeginEvent : IBackendEvent, ILogEvent
	{
		public string fileId;
		/// <summary>
		/// Created with the event, so artifact paths can be assigned without allocating the object
		/// first.
		/// </summary>
		public Artifacts artifacts = new Artifacts();
		
		public class Artifacts
		{
			public string cfg;
			public string dfo;
			public string dfoMerged;
			public string rawLog;
		}
		
		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "cpp-intermodular-analysis-begin";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
