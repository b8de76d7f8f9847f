/*
 * Holds constant texts for command-line parsing with the CommandLine library. A struct holds the
 * logging option descriptions. A static class holds option long names, most with a one-character
 * short name and some with help text.
 */
using CommandLine;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// A struct with only const members. Consts are copied into each use site in other assemblies,
    /// so changing a text needs those assemblies rebuilt.
    /// </summary>
    public readonly struct LoggingSystemNamesDescriptions
    {
        public const string EnableLoggingDescription = "[FILE] Enables logging system and specifies path to the output JSON log file.";
        public const string LoggingCategoriesDescription = "";
        /// <summary>
        /// The constant concatenation is folded at compile time, so the result is still a const.
        /// The option words it lists are skip-sensitive, dump-intermediate-files and embed-runs.
        /// </summary>
        public const string LoggingOptionsDescription = "[OPTIONS] Specifies logging options. "
                                                        + "Available options: "
                                                        + "skip-sensitive - Skips sensitive information when writing logs. "
                                                        + "Sensitive data, such as environment variables, will be masked. "
                                                        + "dump-intermediate-files - Saves intermediate analyzer files. "
                                                        + "The utility won't delete intermediate files such as preprocessed source files, cfg-files, evbenor-studio core execution logs, etc. "
                                                        + "embed-runs - Embeds logs from individual evbenor-studio analyzer cores into the output log.";
    }

    /// <summary>
    /// Short names are chars that differ only in case in several pairs: 'p'/'P', 'm'/'M', 'e'/'E'
    /// and 'r'/'R'. A new short name must not reuse any letter already taken here.
    /// </summary>
    static class SuppressionModeArgumentsNames
    {
        internal const char ConfigurationShortName = 'c';
        internal const string Configuration = "configuration";
        internal const string ConfigurationHelpText = "Project's build configuration to analyze.";

        internal const char PlatformShortName = 'p';
        internal const string Platform = "platform";
        internal const string PlatformHelpText = "Project's build platform to analyze.";

        internal const char TargetShortName = 't';
        internal const string Target = "target";
        internal const string TargetHelpText = "Solution (.sln) or project (.csproj/.vcxproj) path to run analysis on.";

        internal const char AnalyzerReportShortName = 'R';
        internal const string AnalyzerReport = "analyzerReport";
        internal const string AnalyzerReportHelpText = "Path to analyzer report file.";

        internal const char SettingsShortName = 's';
        internal const string Settings = "settings";
        internal const string SettingsHelpText = "Path to the EVBENOR-Studio settings file.";

        internal const char ModeShortName = 'm';
        internal const string Mode = "mode";

        internal const char MsBuildPropertiesShortName = 'b';
        internal const string MsBuildProperties = "msBuildProperties";
        /// <summary>
        /// The value format is property assignments joined by '|'; WarningLevel=2|OutDir=bin\Debug
        /// sets two properties.
        /// </summary>
        internal const string MsBuildPropertiesHelpText = "Set or override the specified MSBuild project-level properties. Use a vertical bar (|) to separate multiple properties: --msBuildProperties WarningLevel=2|OutDir=bin\\Debug";

        internal const char SuppressFilePatternShortName = 'P';
        internal const string SuppressFilePattern = "suppressFilePattern";

        internal const char MarkAsPrimaryShortName = 'M';
        internal const string MarkAsPrimary = "markAsPrimary";

        internal const char SuppressFilePathShortName = 'u';
        internal const string SuppressFilePath = "useSuppressFile";
        internal const string SuppressFilePathHelpText = "Path to suppress file to use.";

        internal const char SourceTreeRootShortName = 'e';
        internal const string SourceTreeRoot = "sourceTreeRoot";
        internal const string SourceTreeRootHelpText = "The root of a source tree. EVBENOR-Studio will use this value to generate relative paths in its messages. Setting this option will override the SourceTreeRoot value in EVBENOR-Studio settings.";

        /// <summary>
        /// Declared public while its neighbours are internal, and it has no short-name constant.
        /// </summary>
        public const string FailLogsFilesDirectory = "failLogsFilesDirectory";
        public const string FailLogsFilesDirectoryHelpText = "An optional path to a directory that will be used to store all log files for the issues encountered during analysis. By default, the system Temp directory is used. This option does not control the location used to store the analyzer results.";

        internal const char ErrorCodesShortName = 'E';
        internal const string ErrorCodes = "errorCodes";

        internal const char FilesShortName = 'f';
        internal const string Files = "files";
        /// <summary>
        /// Separator character for the files option value, the same '|' that the MSBuild properties
        /// help text uses.
        /// </summary>
        internal const char FilesSeparator = '|';

        internal const char GroupsShortName = 'g';
        internal const string Groups = "groups";

        internal const char ProgressShortName = 'r';
        internal const string Progress = "progress";
        internal const string ProgressHelpText = "Log progress to stdout.";

        internal const char LogForModifiedFilesShortName = 'l';
        internal const string LogForModifiedFiles = "logModifiedFiles";
        internal const string LogForModifiedFilesHelpText = "The paths to all modified project files and suppression files are written to the file passed with this flag. The same information is displayed in the console if the --progress (-r) flag is specified.";

        /// <summary>
        /// Has neither a short-name nor a help-text constant.
        /// </summary>
        internal const string LogCompilerErrors = "logCompilerErrors";
    }
}
