/*
 * Reports the C# executor's result as an integer status code and a failure flag, with no per-file
 * id.
 */
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class CsExecutorOutputEvent : IBackendEvent, ILogEvent
	{
		public int statusCode;
		public bool isFailed;

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "cs-executor-output";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
