using System.Collections.Generic;
using System.Linq;

using CommandLine;

using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
	/// <summary>
	/// Arguments of the suppression mode, which works on the suppress files of a target's projects
	/// instead of running analysis; the option names are those of SuppressionModeArgumentsNames.
	/// </summary>
	[Verb(AdditionalWorkingModesArgumentNames.Suppression, HelpText = "Works with the suppress files of the target's projects.")]
	sealed class SuppressionArguments : CommandLineArguments<AnalysisRunState>
	{
		public enum SuppresionMode
		{
			Suppress,
			UnSuppress,
			FilterFromSuppress,
			CountSuppressedMessages,
			UpdateSuppressFiles,
			CreateEmptySuppressFiles,
			SortSuppressedMessages
		}

		/// <summary>
		/// Required is false and Default is Suppress, so a run that leaves out the mode option
		/// suppresses messages. The help text lists the members by hand, so it must be kept in step
		/// with SuppresionMode.
		/// </summary>
		[Option(SuppressionModeArgumentsNames.ModeShortName, SuppressionModeArgumentsNames.Mode, Required = false, Default = SuppresionMode.Suppress, HelpText = "Suppression mode: Suppress, UnSuppress, FilterFromSuppress, CountSuppressedMessages, UpdateSuppressFiles, CreateEmptySuppressFiles or SortSuppressedMessages.")]
		public SuppresionMode Mode { get; set; }

		[Option(SuppressionModeArgumentsNames.TargetShortName, SuppressionModeArgumentsNames.Target, Required = false, HelpText = SuppressionModeArgumentsNames.TargetHelpText)]
		public string Target { get; set; }

		[Option(SuppressionModeArgumentsNames.AnalyzerReportShortName, SuppressionModeArgumentsNames.AnalyzerReport, Required = false, HelpText = SuppressionModeArgumentsNames.AnalyzerReportHelpText)]
		public string AnalyzerReport { get; set; }

		[Option(SuppressionModeArgumentsNames.SettingsShortName, SuppressionModeArgumentsNames.Settings, Required = false, HelpText = SuppressionModeArgumentsNames.SettingsHelpText)]
		public string SettingsPath { get; set; }

		[Option(SuppressionModeArgumentsNames.ConfigurationShortName, SuppressionModeArgumentsNames.Configuration, Required = false, HelpText = SuppressionModeArgumentsNames.ConfigurationHelpText)]
		public string Configuration { get; set; }

		[Option(SuppressionModeArgumentsNames.PlatformShortName, SuppressionModeArgumentsNames.Platform, Required = false, HelpText = SuppressionModeArgumentsNames.PlatformHelpText)]
		public string Platform { get; set; }

		/// <summary>
		/// Carries no Option attribute, so the parser never fills it directly. It takes a copy of
		/// what MSBuildPropertiesOption receives, and it is null when that option is handed null.
		/// </summary>
		public List<string> MSBuildProperties { get; set; }

		/// <summary>
		/// The parser fills sequence options through an interface type; this hands its values on as MSBuildProperties.
		/// </summary>
		[Option(SuppressionModeArgumentsNames.MsBuildPropertiesShortName, SuppressionModeArgumentsNames.MsBuildProperties, Required = false, Separator = '|', HelpText = SuppressionModeArgumentsNames.MsBuildPropertiesHelpText)]
		public IEnumerable<string> MSBuildPropertiesOption { get => MSBuildProperties; set => MSBuildProperties = value?.ToList(); }

		[Option(SuppressionModeArgumentsNames.SuppressFilePatternShortName, SuppressionModeArgumentsNames.SuppressFilePattern, Required = false, HelpText = "Name pattern of the suppress files to create or to work with.")]
		public string SuppressFilePattern { get; set; }

		[Option(SuppressionModeArgumentsNames.MarkAsPrimaryShortName, SuppressionModeArgumentsNames.MarkAsPrimary, Required = false, HelpText = "Mark the suppress files as primary.")]
		public bool MarkAsPrimary { get; set; }

		[Option(SuppressionModeArgumentsNames.SuppressFilePathShortName, SuppressionModeArgumentsNames.SuppressFilePath, Required = false, HelpText = SuppressionModeArgumentsNames.SuppressFilePathHelpText)]
		public IList<string> SuppressFilePath { get; set; }

		[Option(SuppressionModeArgumentsNames.SourceTreeRootShortName, SuppressionModeArgumentsNames.SourceTreeRoot, Required = false, HelpText = SuppressionModeArgumentsNames.SourceTreeRootHelpText)]
		public string SourceTreeRoot { get; set; }

		/// <summary>
		/// Has only a long name and no short one, unlike most options here; LogCompilerErrors at
		/// the end is the same.
		/// </summary>
		[Option(SuppressionModeArgumentsNames.FailLogsFilesDirectory, Required = false, HelpText = SuppressionModeArgumentsNames.FailLogsFilesDirectoryHelpText)]
		public string FailLogsFilesDirectory { get; set; }

		[Option(SuppressionModeArgumentsNames.GroupsShortName, SuppressionModeArgumentsNames.Groups, Required = false, HelpText = "Analyzer groups of the messages to work with.")]
		public IList<string> Groups { get; set; }

		[Option(SuppressionModeArgumentsNames.ErrorCodesShortName, SuppressionModeArgumentsNames.ErrorCodes, Required = false, HelpText = "Diagnostic codes of the messages to work with.")]
		public IList<string> ErrorCodes { get; set; }

		/// <summary>
		/// Entries may end in ':line', so FilesSeparator must not be ':' or a line number would be
		/// split off as a separate entry.
		/// </summary>
		[Option(SuppressionModeArgumentsNames.FilesShortName, SuppressionModeArgumentsNames.Files, Required = false, Separator = SuppressionModeArgumentsNames.FilesSeparator, HelpText = "Source files (optionally with ':line') of the messages to work with.")]
		public IList<string> Files { get; set; }

		[Option(SuppressionModeArgumentsNames.ProgressShortName, SuppressionModeArgumentsNames.Progress, Required = false, HelpText = SuppressionModeArgumentsNames.ProgressHelpText)]
		public bool Progress { get; set; }

		[Option(SuppressionModeArgumentsNames.LogForModifiedFilesShortName, SuppressionModeArgumentsNames.LogForModifiedFiles, Required = false, HelpText = SuppressionModeArgumentsNames.LogForModifiedFilesHelpText)]
		public string LogForModifiedFiles { get; set; }

		[Option(SuppressionModeArgumentsNames.LogCompilerErrors, Required = false, HelpText = InternalHelpText)]
		public bool LogCompilerErrors { get; set; }

		protected override string GetUtilityReturnValuesDescription()
		{
			return Resources.CommandLineUtilityReturnValuesDescription;
		}
	}
}
