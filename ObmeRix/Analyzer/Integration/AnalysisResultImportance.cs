/*
 * Handler type for the AnalysisStageChanged events that analyzer sessions raise.
 */
namespace BelraVex.ObmeRix.Analyzer.Integration
{
	public delegate void AnalysisStageChangedHandler(object sender, AnalysisStageChangedEventArgs e);
}
