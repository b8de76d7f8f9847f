/*
 * Two analysis stages. Intermodular is first, so it is the zero default.
 */
namespace BelraVex.ObmeRix
{
    public enum AnalysisStage
    {
        Intermodular,
        Analysis,
    }
}
