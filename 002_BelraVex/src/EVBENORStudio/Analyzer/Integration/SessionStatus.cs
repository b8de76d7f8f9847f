namespace BelraVex.ObmeRix.Analyzer.Integration
{
    /// <summary>
    /// Moves only forward: NotStarted, Starting, Running, Finished.
    /// </summary>
    public enum SessionStatus
    {
        NotStarted,
        Starting,
        Running,
        Finished
    }
}
