/*
 * Holds the command-line option names as constants. Most options pair a one-character short form
 * with a long form, and a few have only a long form. Changing a value changes what users must
 * type.
 */
using System;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// Long and short command-line option names. Short names are case-sensitive ('s' and 'S', 'e'
    /// and 'E', 'c' and 'C' are distinct options), so each character must stay unique within this
    /// class.
    /// </summary>
    internal static class ArgumentNames
    {
        /// <summary>
        /// Short letters taken: t o p c s r a e i m q f x d w g u h, plus upper-case S E C D R. A
        /// new short name must avoid all of them, compared case-sensitively.
        /// </summary>
        public const char TargetShortName = 't';
        public const string Target = "target";

        public const char OutputShortName = 'o';
        public const string Output = "output";

        public const char PlatformShortName= 'p';
        public const string Platform = "platform";

        public const char ConfigurationShortName = 'c';
        public const string Configuration = "configuration";

        public const char SettingsShortName = 's';
        public const string Settings = "settings";

        /// <summary>
        /// Progress uses 'r' because 'p' already belongs to Platform.
        /// </summary>
        public const char ProgressShortName = 'r';
        public const string Progress = "progress";

        public const char SuppressAllShortName = 'a';
        public const string SuppressAll = "suppressAll";

        /// <summary>
        /// SourceTreeRoot takes 'e', so ExcludeProjects has to use 'E'.
        /// </summary>
        public const char SourceTreeRootShortName = 'e';
        public const string SourceTreeRoot = "sourceTreeRoot";

        public const char IncrementalShortName = 'i';
        public const string Incremental = "incremental";

        public const char MsBuildPropertiesShortName = 'm';
        public const string MsBuildProperties = "msBuildProperties";

        public const char SonarQubeDataShortName = 'q';
        public const string SonarQubeData = "sonarqubedata";

        public const char SourceFilesShortName = 'f';
        public const string SourceFiles = "sourceFiles";

        public const char ExcludeDefineConstantsShortName = 'x';
        public const string ExcludeDefineConstants = "excludeDefines";

        public const char AppendDefineConstantsShortName = 'd';
        public const string AppendDefineConstants = "appendDefines";

        public const char WriteToStdoutShortName = 'w';
        public const string WriteToStdout = "writeToStdout";

        /// <summary>
        /// Upper-case short names are used here because 's' and 'e' are already taken.
        /// </summary>
        public const char SelectProjectsShortName = 'S';
        public const string SelectProjects = "selectProjects";

        public const char ExcludeProjectsShortName = 'E';
        public const string ExcludeProjects = "excludeProjects";

        public const char EVBENORRulesConfigShortName = 'C';
        public const string EVBENORRulesConfig = "rulesConfig";

        /// <summary>
        /// 'D' differs from AppendDefineConstants' 'd' only by case.
        /// </summary>
        public const char DependencyCachesRootShortName = 'D';
        public const string DependencyCachesRoot = "dependencyRoot";

        /// <summary>
        /// 'R' differs from Progress's 'r' only by case.
        /// </summary>
        public const char DependencyCacheSourcesRootShortName = 'R';
        public const string DependencyCacheSourcesRoot = "dependencyCacheSourcesRoot";

        public const char IgnoreGlobalEvbenorConfigShortName = 'g';
        public const string IgnoreGlobalEvbenorConfig = "ignoreGlobalRulesConfig";

        public const char SuppressFilePathShortName = 'u';
        public const string SuppressFilePath = "useSuppressFile";

        /// <summary>
        /// 'h' is the last lower-case letter used. Every option after this has only a long name.
        /// </summary>
        public const char DisableLicenseExpirationCheckShortName = 'h';
        public const string DisableLicenseExpirationCheck = "disableLicenseExpirationCheck";

        /// <summary>
        /// These options have no short form.
        /// </summary>
        public const string GetVersion = "version";

        public const string Pipe = "pipe";

        public const string Benchmark = "benchmark";

        public const string LogCompilerErrors = "logCompilerErrors";

        public const string ParseSolutionMode = "parseSolutionMode";

        public const string ParseProjectsMode = "parseProjectsMode";
    }
}
