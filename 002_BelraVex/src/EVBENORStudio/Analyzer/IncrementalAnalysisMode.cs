using System.Collections.Concurrent;
using BelraVex.EVBENORStudio.Analyzer;

namespace BelraVex.EVBENORStudio.Analyzer
{
	/// <summary>
	/// Lists the modes of incremental analysis.
	/// </summary>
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
