/*
 * Lists incremental analysis modes with fixed codes. NoIncrementalAnalysis is the zero default.
 */
namespace BelraVex.ObmeRix.Analyzer
{
    public enum IncrementalAnalysisMode
    {
        NoIncrementalAnalysis = 0,
        Scan = 1,
        AppendScan = 2,
        Analyze = 3,
        ScanAndAnalyze = 4,
        Plugin = 5
    }
}
