namespace BelraVex.ObmeRix.Analyzer.Integration
{
    /// <summary>
    /// The last argument of the service's FileAnalyzed callback: the count of files the call
    /// completes, which the plug-in adds to its progress (a partial batch completes none).
    /// </summary>
    enum AnalysisStatus
    {
        InProgress = 0,
        Done = 1
    }
}
