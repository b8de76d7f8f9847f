/*
 * Identifies the running utility by name, path, version, hash and log version, with a stability
 * flag that defaults to false.
 */
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class CsExecutorUtilityEvent : IBackendEvent, ILogEvent
	{
		public string name = "evbenor-studio-dotnet";
		public string path;
		public string version;
		public string hash;
		public int logVersion;
		public bool isStable = false;

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			// Uses the general id "utility", without the cs prefix the other C# events have.
			return "utility";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
