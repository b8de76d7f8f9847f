/*
 * Closes regular analysis for one fileId, recording whether it failed and its integer status code;
 * Transform acts only for backend transformers.
 */
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class CppRegularAnalysisEndEvent : IBackendEvent, ILogEvent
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
			return "cpp-regular-analysis-end";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
