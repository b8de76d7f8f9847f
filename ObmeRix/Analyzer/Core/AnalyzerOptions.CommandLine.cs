using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;
using EvbenorReportsLibrary.AnalyzerReport.Enums;

namespace BelraVex.ObmeRix.Analyzer.Core
{
	/// <summary>
	/// The saving of filtered-out messages the options factory is given (off unless asked for).
	/// </summary>
	public enum FilteredOutMessagesSavingMode
	{
		Disabled
	}

	/// <summary>
	/// The run's options as the command line's options factory builds them: the run's arguments and
	/// settings with the solution's rules configs (.evbenorconfig: global, the solution's items and
	/// the one passed with --rulesConfig), which a project's own configs extend.
	/// </summary>
	public partial class AnalyzerOptions
	{
		/// <summary>
		/// Both constructors replace this value, so the initializer only matters until one of them
		/// assigns it.
		/// </summary>
		private readonly PVSRulesConfig.PVSRulesConfigAggregator _rulesConfigs = PVSRulesConfig.PVSRulesConfigAggregator.CreateNew();
		private readonly PVSRulesConfig _rulesConfigFromCliArgs;
		private readonly ApplicationSettings _settings;

		public string FailLogsFilesDirectory { get; }
		public int AnalyzerThreadsCount { get; }
		public bool IntermodularAnalysisCpp { get; }
		public bool AnalyzeModifiedFiles { get; }
		public bool LogAnalyzerPerformance { get; }
		public bool CreateBinaryLogs { get; }
		public bool AnalyzeProjectReferences { get; }
		public FilteredOutMessagesSavingMode FilteredOutMessagesSavingMode { get; }
		public MisraCVersion MisraCVersion { get; }
		public MisraCppVersion MisraCppVersion { get; }

		/// <summary>
		/// --sourceTreeRoot was given, so the rules config's //V_SOLUTION_DIR_AS_SOURCE_TREE_ROOT is
		/// not taken.
		/// </summary>
		public bool IgnoreSolutionDirectoryAsSourceTreeRoot { get; }

		/// <summary>
		/// settings must not be null, since its timeouts are read in the chained call. A null
		/// analyzerArguments gives the defaults: no rules config from the command line, no
		/// SonarQube mode, no incremental analysis, and MISRA C 2012 with MISRA C++ 2008. A
		/// non-null msBuildProperties takes the place of the arguments' own.
		/// </summary>
		public AnalyzerOptions(
			string targetConfiguration,
			string targetPlatform,
			string targetPath,
			bool displayBenchmarks,
			bool logCompilerErrors,
			ApplicationSettings settings,
			string licFilePath,
			string failLogsFilesDirectory,
			bool displayProgress,
			bool intermodularAnalysisCpp,
			bool analyzeModifiedFiles,
			bool evaluationOnly,
			bool initializedFromIPC,
			bool logAnalyzerPerformance,
			bool createBinaryLogs,
			bool analyzeProjectReferences,
			AnalyzerArguments analyzerArguments,
			List<string> msBuildProperties,
			FilteredOutMessagesSavingMode filteredOutMessagesSavingMode = FilteredOutMessagesSavingMode.Disabled)
			: this(targetConfiguration, targetPlatform, targetPath, displayBenchmarks, logCompilerErrors,
				ConvertApplicationSettingsinAnalyzerOptions.GetTimeout(settings.AnalysisTimeout), logAnalyzerPerformance,
				string.IsNullOrWhiteSpace(analyzerArguments?.EVBENORRulesConfigPath) ? null : EVBENORRulesConfig.GetRulesConfig(analyzerArguments.EVBENORRulesConfigPath),
				displayProgress, analyzerArguments?.SonarQubeData ?? false, msBuildProperties ?? analyzerArguments?.MSBuildProperties,
				analyzerArguments?.IncrementalAnalysisMode ?? IncrementalAnalysisMode.NoIncrementalAnalysis,
				ConvertApplicationSettingsinAnalyzerOptions.GetTimeout(settings.IncrementalAnalysisTimeout), evaluationOnly, licFilePath,
				initializedFromIPC, analyzerArguments?.AppendDefines, analyzerArguments?.ExcludeDefines,
				analyzerArguments?.SelectedProjects, analyzerArguments?.ExcludedProjects,
				analyzerArguments?.DependencyCachesRoot, analyzerArguments?.DependencyCacheSourcesRoot,
				analyzerArguments?.IgnoreGlobalEvbenorConfig ?? false)
		{
			_settings = settings;
			// IgnoreGlobalSettings is already set here, because the chained constructor runs
			// before this body.
			_rulesConfigs = IgnoreGlobalSettings ? PVSRulesConfig.PVSRulesConfigAggregator.CreateNew() : PVSRulesConfig.PVSRulesConfigAggregator.CreateNewWithGlobalConfig();
			// Only a solution target brings the solution's config items; a project or file target
			// gets none.
			if (EnvironmentUtils.IsTargetPathSolution(targetPath))
				_rulesConfigs = _rulesConfigs.AddSolutionPVSRulesConfigs(targetPath);
			// The command line's config stays apart from the aggregator, so that
			// GetAllMergedRulesConfigs can merge it after all the others.
			if (!string.IsNullOrWhiteSpace(analyzerArguments?.EVBENORRulesConfigPath))
				_rulesConfigFromCliArgs = PVSRulesConfig.GetRulesConfig(analyzerArguments.EVBENORRulesConfigPath, PVSRulesConfig.PVSConfigType.PassedViaCommandLine);

			// This must run after _rulesConfigs and _rulesConfigFromCliArgs are set, or the values
			// below would miss those configs.
			var rulesConfig = GetAllMergedRulesConfigs();
			// The explicit argument wins. Otherwise the last config entry decides, and the result
			// is null when no config names a directory.
			FailLogsFilesDirectory = !string.IsNullOrWhiteSpace(failLogsFilesDirectory)
				? failLogsFilesDirectory
				: rulesConfig.GetFailLogsFilesDirectory().LastOrDefault()?.FailLogsFilesDirectory;
			// Entries with an error message are skipped here and reported by Verify. The last
			// valid entry wins, and 0 means no config set a count.
			var threadsFromConfig = rulesConfig.GetAnalysisThreads().Where(item => string.IsNullOrEmpty(item.ErrorMessage)).LastOrDefault()?.GetThreadCount(Environment.ProcessorCount) ?? 0;
			// A config count of 0 or less falls back to the settings, which are raised to at least
			// 1: a ThreadCount of 0 gives 1 thread.
			AnalyzerThreadsCount = threadsFromConfig > 0 ? threadsFromConfig : Math.Max(1, settings.ThreadCount);
			IntermodularAnalysisCpp = intermodularAnalysisCpp;
			AnalyzeModifiedFiles = analyzeModifiedFiles;
			LogAnalyzerPerformance = logAnalyzerPerformance;
			CreateBinaryLogs = createBinaryLogs;
			AnalyzeProjectReferences = analyzeProjectReferences;
			FilteredOutMessagesSavingMode = filteredOutMessagesSavingMode;
			// A version of 0 or below counts as unset and gives the default.
			MisraCVersion = analyzerArguments != null && analyzerArguments.MisraCVersion > 0 ? analyzerArguments.MisraCVersion : MisraCVersion.MisraC2012;
			MisraCppVersion = analyzerArguments != null && analyzerArguments.MisraCppVersion > 0 ? analyzerArguments.MisraCppVersion : MisraCppVersion.MisraCpp2008;
			IgnoreSolutionDirectoryAsSourceTreeRoot = !string.IsNullOrWhiteSpace(analyzerArguments?.SourceTreeRoot);
		}

		/// <summary>
		/// This copies everything but the aggregator, and RulesConfig when rulesConfig is given.
		/// FailLogsFilesDirectory and AnalyzerThreadsCount are copied, not computed again, so a
		/// project's configs never change them.
		/// </summary>
		private AnalyzerOptions(AnalyzerOptions options, PVSRulesConfig.PVSRulesConfigAggregator rulesConfigs, EVBENORRulesConfig rulesConfig = null)
			: this(options.TargetConfiguration, options.TargetPlatform, options.TargetPath, options.DisplayBenchmarks, options.LogCompilerErrors,
				options.Timeout, options.FileBenchmarking, rulesConfig ?? options.RulesConfig, options.DisplayProgress, options.SonarQubeMode,
				options.MSBuildProperties, options.IncrementalAnalysis, options.IncrementalAnalysisTimeout, options.EvaluationOnly,
				options.LicFilePath, options.InitializedFromIPC, options.DefinesToAppend, options.DefinesToExclude,
				options.SelectedProjects, options.ExcludedProjects, options.DependencyCachesRoot, options.DependencyCacheSourcesRoot,
				options.IgnoreGlobalSettings)
		{
			_settings = options._settings;
			_rulesConfigs = rulesConfigs;
			_rulesConfigFromCliArgs = options._rulesConfigFromCliArgs;
			FailLogsFilesDirectory = options.FailLogsFilesDirectory;
			AnalyzerThreadsCount = options.AnalyzerThreadsCount;
			IntermodularAnalysisCpp = options.IntermodularAnalysisCpp;
			AnalyzeModifiedFiles = options.AnalyzeModifiedFiles;
			LogAnalyzerPerformance = options.LogAnalyzerPerformance;
			CreateBinaryLogs = options.CreateBinaryLogs;
			AnalyzeProjectReferences = options.AnalyzeProjectReferences;
			FilteredOutMessagesSavingMode = options.FilteredOutMessagesSavingMode;
			MisraCVersion = options.MisraCVersion;
			MisraCppVersion = options.MisraCppVersion;
			IgnoreSolutionDirectoryAsSourceTreeRoot = options.IgnoreSolutionDirectoryAsSourceTreeRoot;
		}

		/// <summary>
		/// The rules configs merged: global, the solution's, a project's (see
		/// WithProjectPVSRulesConfigs), the command line's last.
		/// </summary>
		public PVSRulesConfig GetAllMergedRulesConfigs()
		{
			return _rulesConfigs.GetAllMergedRulesConfigs(_rulesConfigFromCliArgs);
		}

		/// <summary>
		/// The options for one project: its own .evbenorconfig items join the configs.
		/// </summary>
		public AnalyzerOptions WithProjectPVSRulesConfigs(IProjectBoxWithTasks project)
		{
			// A project without an evaluated project gives an empty list. Items with invalid path
			// characters are dropped before Path.GetExtension and Path.Combine see them. The
			// extension is compared case-sensitively, and relative includes are resolved against
			// the project's directory.
			var projectConfigPaths = project.EvalProject?.Items
				.Select(item => item.EvaluatedInclude)
				.Where(include => include.IndexOfAny(Path.GetInvalidPathChars()) < 0
					&& Path.GetExtension(include) == AnalyzerResources.ExtensionObmeRixСonfig)
				.Select(include => Path.Combine(project.EvalProject.DirectoryPath, include))
				.ToList() ?? new List<string>();
			return new AnalyzerOptions(this, _rulesConfigs.AddNewRulesConfig(
				PVSRulesConfig.GetRulesConfig(projectConfigPaths, PVSRulesConfig.PVSConfigType.ProjectLevel, project.Properties)));
		}

		/// <summary>
		/// Each read merges all the configs again.
		/// </summary>
		public DependencyCacheTrackingMode AnalyzeModifiedFilesMode => GetAllMergedRulesConfigs().GetCacheStateKeepMode();

		/// <summary>
		/// The dependency cache keeps the files' hashes when the tracking mode follows modified
		/// files.
		/// </summary>
		public bool AppendHashToCache => AnalyzeModifiedFilesMode == DependencyCacheTrackingMode.ModifiedFilesOnly
			|| AnalyzeModifiedFilesMode == DependencyCacheTrackingMode.ModifiedAndWarningsContainingFiles
			|| AnalyzeModifiedFilesMode == DependencyCacheTrackingMode.PropertyHashes;

		public bool UseSolutionDirAsSourceTreeRoot => GetAllMergedRulesConfigs().IsSolutionDirAsSourceTreeRoot();

		public bool UseSolutionDirAsDepCacheSourceTreeRoot => GetAllMergedRulesConfigs().IsSolutionDirAsDepCacheSourceTreeRoot();

		/// <summary>
		/// Of the rules configs, only the command line's is passed here, not the merged set.
		/// </summary>
		public bool DisableSynchronizeSuppressFiles => PVSRulesConfigUtils.GetDisableSynchronizeSuppressFiles(TargetPath, _settings, _rulesConfigFromCliArgs);

		/// <summary>
		/// The security-related issues: as the settings set them, and as the rules config does.
		/// </summary>
		public Tuple<bool, bool> SecurityRelatedIssues => Tuple.Create(_settings?.SecurityRelatedIssues ?? false,
			GetAllMergedRulesConfigs().GetSecurityRelatedIssues().LastOrDefault()?.IsActive ?? false);

		public TimeSpan GetIncrementalAnalysisTimeout() => IncrementalAnalysisTimeout;

		/// <summary>
		/// The root of the dependency caches: --dependencyCachesRoot, else the rules config's (a
		/// project's own when one is given).
		/// </summary>
		public string GetDependencyCachesRoot(IProjectBoxWithTasks project)
		{
			// A null project gives the solution-wide merged config.
			return !string.IsNullOrWhiteSpace(DependencyCachesRoot) ? DependencyCachesRoot : RulesConfigOf(project).GetDependencyCachesRoot();
		}

		public string GetDependencyCachesSourcesRoot(IProjectBoxWithTasks project)
		{
			return !string.IsNullOrWhiteSpace(DependencyCacheSourcesRoot) ? DependencyCacheSourcesRoot : RulesConfigOf(project).GetDependencyCachesSourceRoot();
		}

		private PVSRulesConfig RulesConfigOf(IProjectBoxWithTasks project)
		{
			// For a project, a whole options copy is built on each call just to read one value.
			return project == null ? GetAllMergedRulesConfigs() : WithProjectPVSRulesConfigs(project).GetAllMergedRulesConfigs();
		}

		/// <summary>
		/// The install folder of the analyzer to run: the rules config may name the version
		/// (//V_PVS_VERSION); the message tells where it was asked for.
		/// </summary>
		public string GetPVSInstallPath(out Version shortVersionFromPvsRuleConfig, out string exceptionMessage)
		{
			// The path of the config file that asked for the version is given out only when a
			// version was found.
			shortVersionFromPvsRuleConfig = GetAllMergedRulesConfigs().GetUsePvsStudioInstalledVersion(out string pvsConfigFilePath);
			exceptionMessage = shortVersionFromPvsRuleConfig == null ? string.Empty : pvsConfigFilePath;
			// The directory comes from the settings whether or not the config names a version.
			return EnvironmentUtilsSpecific.GetModuleDirectory(_settings);
		}

		/// <summary>
		/// AUTOSAR and MISRA C++ 2023 are not checked together.
		/// </summary>
		public bool IsAutosarUseWithMisraCpp2023()
		{
			// A group's state comes from its last config entry. Without one, the settings decide,
			// and null settings count as disabled. With no entries and DisableMISRAAnalysis false,
			// MISRA counts as on.
			var groups = GetAllMergedRulesConfigs().GetGroupActivationStates().ToList();
			bool Enabled(bool disabledInSettings, AnalyzerType group) =>
				groups.Where(state => state.AnalyzerGroup == group).Select(state => (bool?)state.IsActive).LastOrDefault() ?? !disabledInSettings;
			return MisraCppVersion == MisraCppVersion.MisraCpp2023
				&& Enabled(_settings?.DisableAUTOSARAnalysis ?? true, AnalyzerType.AUTOSAR)
				&& Enabled(_settings?.DisableMISRAAnalysis ?? true, AnalyzerType.Misra);
		}

		/// <summary>
		/// Reports the rules config's settings that were refused (an incorrect thread count).
		/// </summary>
		public void Verify(Action<string> verificationCallback)
		{
			// These are the entries skipped when AnalyzerThreadsCount was computed.
			foreach (var item in GetAllMergedRulesConfigs().GetAnalysisThreads().Where(item => !string.IsNullOrEmpty(item.ErrorMessage)))
				verificationCallback(item.ErrorMessage);
		}
	}
}
