/*
 * Records one suppression found in a C# source: its text, the source it came from and its line
 * number.
 */
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class CsSuppressionInSourceFileEvent : IBackendEvent, ILogEvent
	{
		public string text;
		public string source;
		public int line;

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "cs-suppression-in-file";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
