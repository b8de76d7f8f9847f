using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using CommandLine;

using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
	/// <summary>
	/// Arguments of the main analysis mode; every option is optional, so checking which
	/// combinations make sense happens elsewhere.
	/// </summary>
	public sealed class AnalyzerArguments : CommandLineArguments<AnalysisRunState>
	{
		/// <summary>
		/// The numeric values are explicit; NoSuppression is 0, so it is also the default enum
		/// value and matches the option default.
		/// </summary>
		public enum SuppressAllSwitches
		{
			NoSuppression = 0,
			AnalyzeAndSuppress = 1,
			SuppressOnly = 2,
			FilterFromSuppress = 3,
		}

		[Option('t', "target", Required = false, HelpText = "Solution (.sln) or project (.csproj/.vcxproj) path to run analysis on.")]
		public string FilePath { get; set; }

		/// <summary>
		/// This list file is an alternative to a solution or project target; the -D and -R options
		/// only take effect together with it.
		/// </summary>
		[Option('f', "sourceFiles", Required = false, HelpText = "Path to a plaintext file with a list of source files that will be analyzed, each file path on a separate line. Relative and absolute paths are supported. This mode generates compile dependencies cache when analyzing C and C++ files, the location of the cache can be controlled with the '-D' flag.")]
		public string SourceFilesPath { get; set; }

		/// <summary>
		/// In the SuppressOnly and FilterFromSuppress modes this path names an existing input
		/// report rather than a file to write.
		/// </summary>
		[Option('o', "output", Required = false, HelpText = "Path to output file.")]
		public string PlogPath { get; set; }

		[Option('p', "platform", Required = false, HelpText = "Project's build platform to analyze.")]
		public string Platform { get; set; }

		[Option('c', "configuration", Required = false, HelpText = "Project's build configuration to analyze.")]
		public string Configuration { get; set; }

		/// <summary>
		/// Shares the short name 's' with CredentialsArguments.Settings; the two never clash
		/// because they belong to different argument classes.
		/// </summary>
		[Option('s', "settings", Required = false, HelpText = "Path to the EVBENOR-Studio settings file.")]
		public string SettingsPath { get; set; }

		[Option('r', "progress", Required = false, Default = false, HelpText = "Log progress to stdout.")]
		public bool Progress { get; set; }

		[Option('a', "suppressAll", Required = false, Default = SuppressAllSwitches.NoSuppression, HelpText = "Add all non-suppressed messages to suppress files of corresponding projects or a specified suppress file (through the '-u' flag). Possible parameters are: [AnalyzeAndSuppress] - run analysis and suppress all newly found messages afterwards. The output log file will contain only newly found (for current analysis run) issues. [SuppressOnly] - suppress messages in existing report file without starting analysis. Use '-o' parameter to specify the input report (.plog, .json or unparsed output). [FilterFromSuppress] - filter messages in existing report file without starting analysis. Use the '-o' option to specify the input report (.plog, .json or unparsed output).")]
		public SuppressAllSwitches SuppressAllMessages { get; set; }

		[Option('e', "sourceTreeRoot", Required = false, HelpText = "The root of a source tree. EVBENOR-Studio will use this value to generate relative paths in its messages. Setting this option will override the SourceTreeRoot value in EVBENOR-Studio settings.")]
		public string SourceTreeRoot { get; set; }

		[Option('i', "incremental", Required = false, Default = IncrementalAnalysisMode.NoIncrementalAnalysis, HelpText = "Use incremental analysis mode. Possible parameters are: [Scan] - scan dependencies to determine source files for incremental analysis (analysis will not be started, should be used before building the target). Information from previous scans will be discarded; [AppendScan] - scan and accumulate information about source files for the analysis with previous scans; [Analyze] - run the incremental analysis on the target (should be used after running the Analyzer with '-i Scan'); [ScanAndAnalyze] - scan dependencies to determine source files for incremental analysis and run the analysis (should be used before building the target)")]
		public IncrementalAnalysisMode IncrementalAnalysisMode { get; set; }

		/// <summary>
		/// Split on '|' rather than ';' because MSBuild property values may themselves contain
		/// semicolons; each item has the form Name=Value, e.g. "WarningLevel=2|OutDir=bin\\Debug"
		/// gives two items.
		/// </summary>
		public List<string> MSBuildProperties { get; set; }

		/// <summary>
		/// The parser fills sequence options through an interface type; this hands its values on as MSBuildProperties.
		/// </summary>
		[Option('m', "msBuildProperties", Required = false, Separator = '|', HelpText = "Set or override the specified MSBuild project-level properties. Use a vertical bar (|) to separate multiple properties: --msBuildProperties WarningLevel=2|OutDir=bin\\Debug")]
		public IEnumerable<string> MSBuildPropertiesOption { get => MSBuildProperties; set => MSBuildProperties = value?.ToList(); }

		/// <summary>
		/// Split on ';', so "DEF1;DEF2" becomes the two defines DEF1 and DEF2.
		/// </summary>
		[Option('x', "excludeDefines", Required = false, Separator = ';', HelpText = "A list of defines which will be excluded from analyzed projects (C# projects only). Use a semicolon to separate multiple defines: --excludeDefines \"DEF1;DEF2\"")]
		public IEnumerable<string> ExcludeDefines { get; set; }

		[Option('d', "appendDefines", Required = false, Separator = ';', HelpText = "A list of defines which will be appended to analyzed projects (C# projects only). Use a semicolon to separate multiple defines: --appendDefines \"DEF1;DEF2\"")]
		public IEnumerable<string> AppendDefines { get; set; }

		/// <summary>
		/// Select and exclude lists are both split on ';' and hold project names taken from the
		/// analysis target.
		/// </summary>
		[Option('S', "selectProjects", Required = false, Separator = ';', HelpText = "Allows to specify for analysis individual projects from analyzer's target.")]
		public IEnumerable<string> SelectedProjects { get; set; }

		[Option('E', "excludeProjects", Required = false, Separator = ';', HelpText = "Allows to exclude from analysis individual projects from analyzer's target.")]
		public IEnumerable<string> ExcludedProjects { get; set; }

		[Option('C', "rulesConfig", Required = false, HelpText = "Path to the diagnostic configuration file (.pvsconfig)")]
		public string EVBENORRulesConfigPath { get; set; }

		[Option('D', "dependencyRoot", Required = false, HelpText = "An optional path to directory that will be used to store all dependency caches. Use this option together with the --sourceFiles (-f) argument.")]
		public string DependencyCachesRoot { get; set; }

		[Option('R', "dependencyCacheSourcesRoot", Required = false, HelpText = "An optional path to directory that will be used as a root directory to generate relative paths in dependency caches. Use this option together with the --sourceFiles (-f) argument.")]
		public string DependencyCacheSourcesRoot { get; set; }
		/// <summary>
		/// The options below are documented as internal use only and have no public contract.
		/// </summary>
		[Option("pipe", Required = false, HelpText = "Internal use only.")]
		public string PipeName { get; set; }

		[Option('w', "writeToStdout", Required = false, HelpText = "Internal use only.")]
		public bool WriteToStdout { get; set; }

		[Option("version", Required = false, HelpText = "Internal use only.")]
		public bool GetVersion { get; set; }

		[Option("benchmark", Required = false, HelpText = "Internal use only.")]
		public bool Benchmark { get; set; }

		[Option('q', "sonarqubedata", Required = false, Default = false, HelpText = "Internal use only.")]
		public bool SonarQubeData { get; set; }

		[Option("logCompilerErrors", Required = false, HelpText = "Internal use only.")]
		public bool LogCompilerErrors { get; set; }

		[Option("parseSolutionMode", Required = false, HelpText = "Internal use only.")]
		public bool ParseSolutionMode { get; set; }

		[Option("parseProjectsMode", Required = false, HelpText = "Internal use only.")]
		public bool ParseProjectsMode { get; set; }

		[Option('g', "ignoreGlobalRulesConfig", Required = false, HelpText = "Disable loading global pvsconfig (located in %APPDATA%/EVBENOR-Studio).")]
		public bool IgnoreGlobalEvbenorConfig { get; set; }

		/// <summary>
		/// Shares 'u' with CredentialsArguments.Username; these are separate classes, so the two do
		/// not conflict.
		/// </summary>
		[Option('u', "useSuppressFile", Required = false, HelpText = "Path to suppress file to use.")]
		public IList<string> SuppressFilePath { get; set; }

		[Option('h', "disableLicenseExpirationCheck", Required = false, HelpText = "Resets return code and disables license expiration warning when the license is about to expire.")]
		public bool DisableLicenseExpirationCheck { get; set; }

		[Option('F', "analyzeModifiedFiles", Required = false, HelpText = "Analyze only the files that were modified since the dependency cache was saved; the cache is updated after the analysis.")]
		public bool AnalyzeModifiedFiles { get; set; }

		[Option('G', "regenerateDependencyCache", Required = false, HelpText = "Regenerate the dependency caches of the target's projects and run the analysis.")]
		public bool RegenerateDependencyCache { get; set; }

		[Option('W', "regenerateDependencyCacheWithoutAnalysis", Required = false, HelpText = "Regenerate the dependency caches of the target's projects without running the analysis.")]
		public bool RegenerateDependencyCacheWithoutAnalysis { get; set; }

		[Option("intermodular", Required = false, HelpText = "Run the intermodular analysis of C and C++ projects.")]
		public bool IntermodularAnalysisCpp { get; set; }

		[Option("misraCVersion", Required = false, HelpText = "The MISRA C edition the MISRA rules check against: 2012 or 2023.")]
		public MisraCVersion MisraCVersion { get; set; }

		[Option("misraCppVersion", Required = false, HelpText = "The MISRA C++ edition the MISRA rules check against: 2008 or 2023.")]
		public MisraCppVersion MisraCppVersion { get; set; }

		[Option("analyzeProjectReferences", Required = false, HelpText = "Analyze the projects the target (.csproj) references as well.")]
		public bool AnalyzeProjectReferences { get; set; }

		[Option(SuppressionModeArgumentsNames.FailLogsFilesDirectory, Required = false, HelpText = SuppressionModeArgumentsNames.FailLogsFilesDirectoryHelpText)]
		public string FailLogsFilesDirectory { get; set; }

		[Option("logAnalyzerPerformance", Required = false, HelpText = "Path to a CSV file to which the analysis time and memory usage of each source file are written.")]
		public string LogAnalyzerPerformance { get; set; }

		[Option("createBinaryLogs", Required = false, HelpText = "Write MSBuild binary logs of the project evaluations.")]
		public bool CreateBinaryLogs { get; set; }

		[Option("enableLogging", Required = false, HelpText = LoggingSystemNamesDescriptions.EnableLoggingDescription)]
		public string EnableLogging { get; set; }

		[Option("loggingCategories", Required = false, HelpText = LoggingSystemNamesDescriptions.LoggingCategoriesDescription)]
		public IEnumerable<string> LoggingCategories { get; set; }

		[Option("loggingOptions", Required = false, HelpText = LoggingSystemNamesDescriptions.LoggingOptionsDescription)]
		public IEnumerable<string> LoggingOptions { get; set; }

		[Option("redirectOutputToLog", Required = false, HelpText = InternalHelpText)]
		public bool RedirectOutputToLog { get; set; }

		[Option("disableDiag", Required = false, HelpText = InternalHelpText)]
		public bool DisableDiag { get; set; }

		/// <summary>
		/// Values given without an option name; the runner rejects them.
		/// </summary>
		[Value(0, Hidden = true)]
		public IList<string> UnboundedValues { get; set; } = new List<string>();

		/// <summary>
		/// The parser leaves a sequence option that is not given as an empty list; the runner reads
		/// an option that is not given as null.
		/// </summary>
		public void ResolveAliases()
		{
			SelectedProjects = SelectedProjects?.Any() == true ? SelectedProjects : null;
			ExcludedProjects = ExcludedProjects?.Any() == true ? ExcludedProjects : null;
			LoggingCategories = LoggingCategories?.Any() == true ? LoggingCategories : null;
			LoggingOptions = LoggingOptions?.Any() == true ? LoggingOptions : null;
		}

		protected override string GetUtilityReturnValuesDescription()
		{
			return Resources.CommandLineUtilityReturnValuesDescription;
		}

		protected override string GetAdditionalOptionsDescription()
		{
			// The main help is followed by the additional working modes section, so the
			// credentials verb appears in the same usage output.
			return Resources.AdditionalWorkingModesDescription + AdditionalWorkingModesParser.GetOptionsDescriprion();
		}
	}
}
