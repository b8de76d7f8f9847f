/*
 * Constants for a local WCF named-pipe endpoint: its base address, endpoint name, and a
 * 524,288,000-byte (500 MiB) message cap.
 */
namespace BelraVex.ObmeRix.
		Analyzer.Integration {
	internal static class AnalyzerPipeCredentials {
		public const string PipeRoot = "net.pipe://localhost/";
		public const string EndpointName = "EVBENORStudioAnalyzer";
		public const long MaxMessageSize = 1024*1024*500L;
	}
}
