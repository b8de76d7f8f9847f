namespace BelraVex.ObmeRix
{
    /// <summary>
    /// How the dependency cache tracks source files: the mode the settings, the option page and the rules
    /// config (//V_DEPENDENCY_CACHE_TRACKING_MODE) set, and the analyzer's incremental modes read.
    /// </summary>
    public enum DependencyCacheTrackingMode
    {
        /// <summary>Only modifications of source files are tracked in the hash.</summary>
        ModifiedFilesOnly,
        /// <summary>Also tracks the files with warnings found in previous analysis runs.</summary>
        ModifiedAndWarningsContainingFiles,
        /// <summary>File tracking and dependency cache updating are disabled.</summary>
        Disabled,
        AnalyzeModifiedAndWarningsContinsFiles = ModifiedAndWarningsContainingFiles,
        DoNotAnalyzeModified = Disabled,
        /// <summary>The mode when no rules config sets one.</summary>
        KillIfSolutionIsPresent,
        /// <summary>The mode when the target is not a solution (no solution rules config).</summary>
        DependencyCacheStateFull,
        PropertyHashes
    }
}
