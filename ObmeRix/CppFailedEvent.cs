/*
 * Reports that C/C++ processing of one file failed, with the reason stored as text.
 */
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class CppFailedEvent : IBackendEvent, ILogEvent
	{
		public enum FailReason
		{
			FailedPreprocessing,
			UnknownStage
		}

		public string fileId;
		/// <summary>
		/// Plain string; the nested FailReason enum lists known reasons, but this field is not
		/// typed by it.
		/// </summary>
		public string failReason;

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "cpp-failed";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
