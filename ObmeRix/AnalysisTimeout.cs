/*
 * Timeout choices whose values equal the named durations counted in seconds.
 */
namespace BelraVex.ObmeRix
{
    public enum AnalysisTimeout
    {
        After_10_minutes = 600,
        After_30_minutes = 1800,
        After_60_minutes = 3600,
        No_timeout = 999999
    }
}
