/*
 * Closes preprocessing for one fileId with a failure flag and an integer status code, which are
 * false and 0 until set.
 */
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class CppPreprocessingEndEvent : IBackendEvent, ILogEvent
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
			return "cpp-preprocessing-end";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
