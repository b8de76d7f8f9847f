namespace BelraVex.ObmeRix.Analyzer.Integration
{
	#region Using directives
	#endregion

	/// <summary>
	/// Pipe connection settings of the analyzer service.
	/// </summary>
	internal static class AnalyzerPipeCredentials
	{
		#region Fields

		/// <summary>
		/// The pipe root.
		/// </summary>
		public const string PipeRoot = "net.pipe://localhost/";

		/// <summary>
		/// The endpoint name.
		/// </summary>
		public const string EndpointName = "PVSStudioAnalyzer";

		/// <summary>
		/// The max message size.
		/// </summary>
		public const long MaxMessageSize = 524288000;

        #endregion
	}
}
