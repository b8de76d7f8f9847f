/*
 * Timeout choices whose values equal the named durations counted in seconds.
 */
namespace BelraVex.ObmeRix
{
    public enum IncrementalAnalysisTimeout
    {
        After_1_minute = 60,
        After_2_minutes = 120,
        After_5_minutes = 300,
        After_10_minutes = 600,
        No_timeout = 999999
    }
}
