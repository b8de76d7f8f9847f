namespace BelraVex.ObmeRix.Analyzer.Integration
{
    /// <summary>
    /// Moves only forward: NotStarted, Starting, Running, Finished.
    /// </summary>
    public enum SessionStatus
    {
        NotStarted,
        // The name the plug-in's session reads for a session not yet executed.
        Created = NotStarted,
        Starting,
        Running,
        Finished
    }
}
