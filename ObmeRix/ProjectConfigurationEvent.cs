/*
 * Holds the per-project subset of the configuration settings as a backend log event, linked to a
 * project by projectId. Its nested types repeat those of ConfigurationEvent field for field, but
 * they are separate classes, so values must be copied to move between the two. Lists and nested
 * objects are created with the event, while projectId starts null.
 */
using System.Collections.Generic;
using LoggingSystem;

namespace BelraVex.ObmeRix
{
	public class ProjectConfigurationEvent : IBackendEvent, ILogEvent
	{
		public string projectId;

		/// <summary>
		/// Has no initializer, but an int field still starts at 0, the same as in
		/// ConfigurationEvent.
		/// </summary>
		public int analysisTimeout;
		public List<string> annotations = new List<string>();
		public WarningsCategories categories = new WarningsCategories();
		public bool createBinaryLogs = false;
		public bool disableTemplateInstantiationCpp = false;
		public List<string> disabledRules = new List<string>();
		public string incrementalAnalysisMode = "off";
		public Misra misra = new Misra();
		public PathSettings pathSettings = new PathSettings();
		public bool securityRelatedIssues = false;
		public List<RuleConfig> ruleConfigs = new List<RuleConfig>();
		public bool suppressParsingError = false;
		public List<string> suppressFiles = new List<string>();
		public List<Target> targets = new List<Target>();
		public bool useOldCppParser = false;

		/// <summary>
		/// Every warning group defaults to enabled.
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

		/// <summary>
		/// Defaults to "2008" for C++ and "2012" for C.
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

		/// <summary>
		/// One rule file path with an integer priority.
		/// </summary>
		public class RuleConfig
		{
			public string filePath;
			public int priority;
		}

		public class Target
		{
			public string configuration;
			public string path;
			public string platform;
		}

		public void Transform(TransformerBase t)
		{
			(t as BackendTransformerBase)?.Transform(this);
		}

		public string Id()
		{
			return "project-configuration";
		}

		public LoggingSystemCategory Categories()
		{
			return LoggingSystemCategory.Backend;
		}
	}
}
