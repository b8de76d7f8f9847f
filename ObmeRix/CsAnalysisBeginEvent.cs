/*
 * Marks the start of C# analysis for one file; the only artifact recorded is the raw log path,
 * held in a nested object created with the event.
 */
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class CsAnalysisBeginEvent : IBackendEvent, ILogEvent
	{
		public string fileId;
		public Artifacts artifacts = new Artifacts();

		public class Artifacts
		{
			public string rawLog;
		}

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "cs-analysis-begin";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
