/*
 * Handler type for analysis stage change events, taking sender plus event arguments.
 */
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Integration
{
    public delegate void AnalysisStageChangedHandler(object sender, AnalysisStageChangedEventArgs e);
}
