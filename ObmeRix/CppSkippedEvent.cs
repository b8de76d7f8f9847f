/*
 * Log event recording that one file was skipped, with the reason stored as text in skipReason;
 * Transform passes it only to a BackendTransformerBase.
 */
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class CppSkippedEvent : IBackendEvent, ILogEvent
	{
		/// <summary>
		/// Names only; skipReason holds the text form.
		/// </summary>
		public enum SkipReason
		{
			MissingFile,
			UnknownPreprocessor,
			AnalysisUnsuccessful,
			AnalyzeSourceFiles,
			AnalyzeChangedFiles,
			FileOrPathMask,
			EvaluatedIncludeNotInFiles
		}

		public string fileId;
		/// <summary>
		/// A plain string, so any text is logged unchecked, not only SkipReason names.
		/// </summary>
		public string skipReason;

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "cpp-skipped";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
