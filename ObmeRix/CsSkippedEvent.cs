/*
 * Reports that C# analysis of one file was skipped, and the reason.
 */
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class CsSkippedEvent : IBackendEvent, ILogEvent
	{
		public enum SkipReason
		{
			RegenerateDependencyCacheAndSkipAnalysis,
			AnalyzeChangedFiles,
			FileOrPathMask
		}

		public string fileId;
		/// <summary>
		/// Plain string; the SkipReason enum names three known reasons but does not restrict this
		/// value.
		/// </summary>
		public string skipReason;

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "cs-skipped";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
