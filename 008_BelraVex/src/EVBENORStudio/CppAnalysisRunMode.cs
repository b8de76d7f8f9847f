/*
 * Lists C++ analysis run modes. AnalysisCanceled comes first, so it is the zero default.
 */
namespace BelraVex.ObmeRix
{
    public enum CppAnalysisRunMode
    {
        AnalysisCanceled,
        Default,
        FirstRun,
        MergeRun,
        SecondRun
    }
}
