/*
 * Incremental analysis modes with implicit values 0 to 5 in declaration order, so
 * NoIncrementalAnalysis is the default.
 */
using System.Collections.Concurrent;
using BelraVex.ObmeRix.Analyzer;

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
	};
}
