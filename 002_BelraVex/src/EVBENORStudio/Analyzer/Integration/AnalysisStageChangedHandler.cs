using BelraVex.EVBENORStudio.CommonTypes;

namespace BelraVex.EVBENORStudio.Analyzer.Integration
{
    public delegate void AnalysisStageChangedHandler(object sender, AnalysisStageChangedEventArgs e);
}
