/*
 * Holds a full analysis configuration as one backend log event, made of scalar switches, mode
 * strings and nested groups for warning categories, defines, dependency cache, MISRA editions,
 * paths, projects, rule files and build targets. Every top-level list and nested object is created
 * along with the event, so among the top-level fields only licFilePath starts null. Transform
 * hands the event to a backend transformer, Id names it "configuration" and Categories files it
 * under Backend.
 */
using System.Collections.Generic;
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class ConfigurationEvent : IBackendEvent, ILogEvent
	{
		/// <summary>
		/// Timeouts and the thread count start at 0; this class gives 0 no special meaning, so the
		/// reader of the event has to interpret it.
		/// </summary>
		public int analysisTimeout = 0;
		public List<string> annotations = new List<string>();
		public bool analyzeModifiedFiles;
		public bool autoSettingsImport;
		/// <summary>
		/// Starts with every warning category switched on; see WarningsCategories.
		/// </summary>
		public WarningsCategories categories = new WarningsCategories();
		public bool createBinaryLogs = false;
		public Defines defines = new Defines();
		public bool disableIncrementalPCHTracking;
		public bool disableTemplateInstantiationCpp = false;
		public List<string> disabledRules = new List<string>();
		public DependencyCache dependencyCache = new DependencyCache();
		/// <summary>
		/// Mode settings are free strings with the defaults "none", "disabled" and "off"; no enum
		/// limits what other values they may hold.
		/// </summary>
		public string filteredOutMessagesSavingMode = "none";
		public string hashOnlyMode = "disabled";
		public bool ignoreGlobalSettings;
		public int incrementalAnalysisTimeout = 0;
		public string incrementalAnalysisMode = "off";
		public bool intermodularAnalysisCpp = false;
		public string licFilePath;
		public Misra misra = new Misra();
		public List<string> msBuildProperties = new List<string>();
		public bool noNoise;
		public bool performPreBuildStep;
		public bool performTFVCCheckout;
		public PathSettings pathSettings = new PathSettings();
		public Projects projects = new Projects();
		public List<RuleConfig> ruleConfigs = new List<RuleConfig>();
		public bool securityRelatedIssues = false;
		public bool sonarQubeMode;
		public SolutionDir solutionDir = new SolutionDir();
		public bool suppressParsingError = false;
		public List<string> suppressFiles = new List<string>();
		public bool synchronizeSuppressFiles;
		public int threads = 0;
		public List<Target> targets = new List<Target>();
		public bool useOldCppParser = false;

		/// <summary>
		/// One flag per warning group, each true by default, so an event whose categories are never
		/// changed reports every group as enabled.
		/// </summary>
		public class WarningsCategories
		{
			public bool cpp_autosar = true;
			public bool cpp_cs = true;
			public bool cpp_ga = true;
			public bool cpp_misra = true;
			public bool cpp_op = true;
			public bool cpp_owasp = true;
			public bool cpp_x64 = true;
			public bool cs_ga = true;
			public bool cs_op = true;
			public bool cs_owasp = true;
		}

		public class Defines
		{
			public List<string> appended = new List<string>();
			public List<string> excluded = new List<string>();
		}

		/// <summary>
		/// path and sourcesRoot start null; only trackingMode has a default, "disabled".
		/// </summary>
		public class DependencyCache
		{
			public string path;
			public string sourcesRoot;
			public string trackingMode = "disabled";
		}

		/// <summary>
		/// MISRA editions are kept as strings, with "2008" as the default for C++ and "2012" for C.
		/// </summary>
		public class Misra
		{
			public string cppVersion = "2008";
			public string cVersion = "2012";
		}

		public class PathSettings
		{
			public List<string> excluded = new List<string>();
			public List<string> included = new List<string>();
			public List<string> isolatedDirs = new List<string>();
			public List<string> skipAnalysisFrom = new List<string>();
			public List<string> skipSettingsFrom = new List<string>();
		}

		public class Projects
		{
			public List<string> excluded = new List<string>();
			public List<string> included = new List<string>();
		}

		/// <summary>
		/// Pairs a rule file path with an integer priority; the class does not order entries by
		/// that priority.
		/// </summary>
		public class RuleConfig
		{
			public string filePath;
			public int priority;
		}

		/// <summary>
		/// Four independent flags, all false by default.
		/// </summary>
		public class SolutionDir
		{
			public bool useAsDepCacheSourceTreeRoot;
			public bool useAsInitial;
			public bool useAsSourceTreeRoot;
			public bool ignoreUseAsSourceTreeRoot;
		}

		public class Target
		{
			public string configuration;
			public string path;
			public string platform;
		}

		/// <summary>
		/// If t is a BackendTransformerBase, the event is passed to it as a ConfigurationEvent; if
		/// t is another transformer type or null, the `as` cast gives null and the call does
		/// nothing.
		/// </summary>
		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		/// <summary>
		/// Fixed id string, the same for every instance.
		/// </summary>
		public string Id()
		{
			return "configuration";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
