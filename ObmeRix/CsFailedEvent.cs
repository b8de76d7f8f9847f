/*
 * Reports that C# analysis of one file failed.
 */
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class CsFailedEvent : IBackendEvent, ILogEvent
	{
		public enum FailReason
		{
			AnalysisUnitAlreadyExecuted,
		}

		public string fileId;
		/// <summary>
		/// Stored as a string; the nested enum lists a single reason and is not the type of this
		/// field.
		/// </summary>
		public string failReason;

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "cs-failed";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
