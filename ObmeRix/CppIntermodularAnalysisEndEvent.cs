/*
 * Closing log event for one file's intermodular analysis stage, matched to its begin event through
 * fileId.
 */
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	/// <summary>
	/// Ends the intermodular stage for the matching fileId.
	/// </summary>
	public class CppIntermodularAnalysisEndEvent : IBackendEvent, ILogEvent
	{
		public string fileId;
		public bool isFailed;
		/// <summary>
		/// Kept apart from isFailed, so a nonzero code does not set the flag by itself.
		/// </summary>
		public int statusCode;
		
		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "cpp-intermodular-analysis-end";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
