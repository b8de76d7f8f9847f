/*
 * Modes of a C++ analysis run, with explicit values 0 through 4.
 */
namespace BelraVex.ObmeRix
{
	public enum CppAnalysisRunMode
	{
		AnalysisCanceled = 0,
		Default = 1,
		FirstRun = 2,
		MergeRun = 3,
		SecondRun = 4
	}
}
