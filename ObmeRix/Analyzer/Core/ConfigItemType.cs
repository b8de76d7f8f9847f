/*
 * Numeric tags for kinds of rules configuration items; each item class reports its tag by
 * overriding TypeItem.
 */
namespace BelraVex.ObmeRix.Analyzer.Core
{
	using System;

	/// <summary>
	/// Type of item in the rules configuration.
	/// Returned by <see cref="ConfigItemBase.TypeItem"/>.
	/// </summary>
	public enum ConfigItemType
	{
		#region members

		/// <summary>
		/// The values are explicit and start at 1, so default(ConfigItemType) is 0 and matches no
		/// member. Because the numbers are explicit, inserting or reordering members never shifts
		/// the existing values.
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

		IgnoreGlobalPvsConfig = 12,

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
		/// This is the highest tag, 37, and it is the one FailLogsFilesDirectoryItem reports.
		/// </summary>
		FailLogsFilesDirectory = 37
		#endregion
	}
}
