/*
 * Enumerates the kinds of configuration entries, numbered from 1 so that the default value 0
 * matches no named kind.
 */
namespace BelraVex.ObmeRix.Analyzer.Core
{
    public enum ConfigItemType
    {
        /// <summary>
        /// The explicit 1 shifts every later member up by one: FilterLine is 2, AnalysisTimeout 13
        /// and FailLogsFilesDirectory 37. Inserting a member in the middle changes the numeric
        /// value of every member after it.
        /// </summary>
        RuleActivationState = 1,
        FilterLine,
        Rename,
        AddText,
        Config,
        LanguageActivationState,
        ExcludePath,
        ExcludeProject,
        RedefineLevel,
        GroupActivationState,
        RuleActivationStateByParameters,
        IgnoreGlobalEvbenorConfig,
        AnalysisTimeout,
        DisableSuppressFileSync,
        EnforceSuppressFileSync,
        UseVersion,
        Prirority,
        ExecuteCustomBuildCommands,
        IgnoreApplicationSettings,
        SolutionDirAsSourceTreeRoot,
        SolutionDirAsDepCacheSourceTreeRoot,
        DisableSuppressFileSorting,
        GroupActivationStateByLevel,
        SuppressedParsingError,
        EnableFalseAlarmsWithHash,
        HashOnly,
        DiagnosticSuppressionByMemberName,
        UserAnnotationsCS,
        CacheStateKeepMode,
        DependencyCachesRoot,
        DependencyCachesSourceRoot,
        SecurityRelatedIssues,
        DisableAnalysisAfterBuild,
        IncludeAlias,
        ResolveRelativePaths,
        AnalysisThreads,
        FailLogsFilesDirectory
    }
}
