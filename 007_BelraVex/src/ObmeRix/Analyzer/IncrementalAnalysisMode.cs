/*
 * Six incremental analysis modes; an unset value defaults to NoIncrementalAnalysis, the zero
 * member.
 */
namespace BelraVex.ObmeRix.Analyzer
{
    /// <summary>
    /// Incremental analysis mode.
    /// </summary>
    public enum IncrementalAnalysisMode
    {
        NoIncrementalAnalysis,
        Scan,
        AppendScan,
        Analyze,
        ScanAndAnalyze,
        Plugin,
    }
}
