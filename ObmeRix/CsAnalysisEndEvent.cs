/*
 * Closes C# analysis for one fileId with an integer status code and a failure flag, which default
 * to 0 and false.
 */
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class CsAnalysisEndEvent : IBackendEvent, ILogEvent
	{
		public string fileId;
		public int statusCode;
		public bool isFailed;

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "cs-analysis-end";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
