namespace BelraVex.ObmeRix
{
    /// <summary>
    /// The mode to write cache of source files
    /// </summary>
    public enum DependencyCacheMode
    {
        NotUseCache,
        RegenerateDependencyCacheAndRunAnalysis,
        RegenerateDependencyCacheAndSkipAnalysis,
        AnalyzeSourceFiles,
        RegenerateDependencyCacheAndAnalyzeSourceFiles,
        AnanlyzeChangedFiles
    }
}
