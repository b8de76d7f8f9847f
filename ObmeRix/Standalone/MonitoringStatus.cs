namespace BelraVex.ObmeRix.Standalone
{
    /// <summary>
    /// State of the monitoring client: only NotRunning lets a new trace, dump load or analysis start.
    /// </summary>
    public enum MonitoringStatus
    {
        NotRunning,
        Monitoring
    }
}
