/*
 * Holds the settings for one analyzer run as get-only properties, all set by a constructor whose
 * parameters are all optional. Missing timeouts become infinite, a missing rules config becomes an
 * empty one, and missing define lists become empty sequences. Project filters, MSBuild properties
 * and path strings stay null when omitted. To add rules, call WithEVBENORRulesConfig, which
 * returns a new instance built from this one.
 */
using System;
using BelraVex.ObmeRix.CommonTypes;
using System.Linq;
using System.Threading;
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Analyzer.Core
{
	/// <summary>
	/// Immutable set of run options; changing rules goes through WithEVBENORRulesConfig, which
	/// builds a new instance rather than mutating this one.
	/// </summary>
	public partial class AnalyzerOptions
	{
		public string TargetConfiguration { get; }
		public string TargetPlatform { get; }
		public string TargetPath { get; }
		public bool DisplayBenchmarks { get; }
		public bool LogCompilerErrors { get; }
		public TimeSpan Timeout { get; }
		public TimeSpan IncrementalAnalysisTimeout { get; }
		public bool FileBenchmarking { get; }
		public EVBENORRulesConfig RulesConfig { get; }
		public bool DisplayProgress { get; }
		public bool SonarQubeMode { get; }
		public IncrementalAnalysisMode IncrementalAnalysis { get; }
		public List<string> MSBuildProperties { get; }
		public bool EvaluationOnly { get; }
		public string LicFilePath { get; }
		public bool InitializedFromIPC { get; }
		public IEnumerable<string> DefinesToExclude { get; }
		public IEnumerable<string> DefinesToAppend { get; }
		public IEnumerable<string> SelectedProjects { get; }
		public IEnumerable<string> ExcludedProjects { get; }
		public string DependencyCachesRoot { get; }
		public string DependencyCacheSourcesRoot { get; }
		public bool IgnoreGlobalSettings { get; }

		public AnalyzerOptions(
			string targetConfiguration = null,
			string targetPlatform = null,
			string targetPath = null,
			bool displayBenchmarks = false,
			bool logCompilerErrors = false,
			TimeSpan? timeoutSpan = null,
			bool fileBenchmarking = false,
			EVBENORRulesConfig rulesConfig = null,
			bool displayProgress = false,
			bool sonarQubeMode = false,
			List<string> msBuildProperties = null,
			IncrementalAnalysisMode incrementalAnalysis = IncrementalAnalysisMode.NoIncrementalAnalysis,
			TimeSpan? incrementalAnalysisTimeout = null,
			bool evaluationOnly = false,
			string licFilePath = null,
			bool initializedFromIPC = false,
			IEnumerable<string> definesToAppend = null,
			IEnumerable<string> definesToExclude = null,
			IEnumerable<string> selectedProjects = null,
			IEnumerable<string> excludedProjects = null,
			string dependencyCachesRoot = null,
			string dependencyCacheSourcesRoot = null,
			bool ignoreGlobalSettings = false
		)
		{
			this.TargetConfiguration = targetConfiguration;
			this.TargetPlatform = targetPlatform;
			// The two names are lower-cased only on Windows, so "Release" stays "Release" on Linux
			// but becomes "release" on Windows. The ?. keeps a null name null.
			if (EnvironmentUtils.IsWindows)
			{
				this.TargetConfiguration = this.TargetConfiguration?.ToLower();
				this.TargetPlatform = this.TargetPlatform?.ToLower();
			}
			this.TargetPath = targetPath;
			this.DisplayBenchmarks = displayBenchmarks;
			this.LogCompilerErrors = logCompilerErrors;
			// A null span means no limit, because InfiniteTimeSpan is the -1 ms value that the
			// threading APIs treat as waiting forever.
			this.Timeout = (timeoutSpan ?? System.Threading.Timeout.InfiniteTimeSpan);
			this.IncrementalAnalysisTimeout = (incrementalAnalysisTimeout ?? System.Threading.Timeout.InfiniteTimeSpan);
			this.FileBenchmarking = fileBenchmarking;
			// This constructor never leaves RulesConfig null, so WithEVBENORRulesConfig always has
			// a config to merge into.
			this.RulesConfig = rulesConfig ?? new EVBENORRulesConfig();
			this.DisplayProgress = displayProgress;
			this.SonarQubeMode = sonarQubeMode;
			this.IncrementalAnalysis = incrementalAnalysis;
			// The list is stored as given, with no copy made, so a null list stays null.
			this.MSBuildProperties = msBuildProperties;
			this.EvaluationOnly = evaluationOnly;
			this.LicFilePath = licFilePath;
			this.InitializedFromIPC = initializedFromIPC;
			// Unlike the project filters below, the define lists fall back to empty sequences, so
			// readers can enumerate them without a null check.
			this.DefinesToAppend = definesToAppend ?? Enumerable.Empty<string>();
			this.DefinesToExclude = definesToExclude ?? Enumerable.Empty<string>();
			this.SelectedProjects = selectedProjects;
			this.ExcludedProjects = excludedProjects;
			this.DependencyCachesRoot = dependencyCachesRoot;
			this.DependencyCacheSourcesRoot = dependencyCacheSourcesRoot;
			this.IgnoreGlobalSettings = ignoreGlobalSettings;
		}

		/// <summary>
		/// Returns a copy whose rules are the current rules merged with the given ones; a null
		/// argument merges an empty config. The copy keeps the rest of the options, the command
		/// line's rules configs among them.
		/// </summary>
		public AnalyzerOptions WithEVBENORRulesConfig(EVBENORRulesConfig rulesConfig)
		{
			// MergeConfig gets this instance's rules first and the new ones second. The result
			// goes to a new instance, and this object's RulesConfig property is not reassigned.
			return new AnalyzerOptions(this, _rulesConfigs, EVBENORRulesConfig.MergeConfig(this.RulesConfig, rulesConfig ?? new EVBENORRulesConfig()));
		}
	}
}
