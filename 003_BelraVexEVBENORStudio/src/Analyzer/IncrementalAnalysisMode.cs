/*
 * Incremental analysis modes, from disabled to scanning, analyzing and plugin.
 */
namespace BelraVex.ObmeRix.Analyzer
{
	public enum IncrementalAnalysisMode
	{
		NoIncrementalAnalysis,
		Scan,
		AppendScan,
		Analyze,
		ScanAndAnalyze,
		Plugin
	}
}
