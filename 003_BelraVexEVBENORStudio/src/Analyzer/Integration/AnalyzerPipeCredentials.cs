/*
 * Named-pipe address parts, plus a message limit of 524,288,000 bytes (512 × 1024 × 1000).
 */
namespace BelraVex.ObmeRix.Analyzer.Integration
{
	internal static class AnalyzerPipeCredentials
	{
		public const string PipeRoot = @"net.pipe://localhost/";
		public const string EndpointName = "EVBENORStudioAnalyzer";
		public const long MaxMessageSize = (long)512 * 1024 * 1000;
	}
}
