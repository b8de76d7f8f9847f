/*
 * Numbers each kind of setting that an analyzer config item can carry; each ConfigItemBase
 * subclass reports its kind through TypeItem, so FailLogsFilesDirectoryItem, for example, returns
 * FailLogsFilesDirectory.
 */
using BelraVex.ObmeRix.Analyzer.Core.ConfigFile;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    public enum ConfigItemType
    {
        /// <summary>
        /// Numbering starts at 1, so default(ConfigItemType), which is 0, matches no member.
        /// </summary>
        RuleActivationState = 1,
        FilterLine = 2,
        Rename = 3,
        AddText = 4,
        Config = 5,
        LanguageActivationState = 6,
        ExcludePath = 7,
        ExcludeProject = 8,
        RedefineLevel = 9,
        GroupActivationState = 10,
        RuleActivationStateByParameters = 11,
        IgnoreGlobalEvbenorConfig = 12,
        AnalysisTimeout = 13,
        DisableSuppressFileSync = 14,
        EnforceSuppressFileSync = 15,
        UseVersion = 16,
        Prirority = 17,
        ExecuteCustomBuildCommands = 18,
        IgnoreApplicationSettings = 19,
        SolutionDirAsSourceTreeRoot = 20,
        SolutionDirAsDepCacheSourceTreeRoot = 21,
        DisableSuppressFileSorting = 22,
        GroupActivationStateByLevel = 23,
        SuppressedParsingError = 24,
        EnableFalseAlarmsWithHash = 25,
        HashOnly = 26,
        DiagnosticSuppressionByMemberName = 27,
        UserAnnotationsCS = 28,
        CacheStateKeepMode = 29,
        DependencyCachesRoot = 30,
        DependencyCachesSourceRoot = 31,
        SecurityRelatedIssues = 32,
        DisableAnalysisAfterBuild = 33,
        IncludeAlias = 34,
        ResolveRelativePaths = 35,
        AnalysisThreads = 36,
        /// <summary>
        /// Each value is set explicitly, so moving a line does not change its number, and a new
        /// kind would take the next unused value, 38.
        /// </summary>
        FailLogsFilesDirectory = 37,
    }
}
