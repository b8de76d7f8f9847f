/*
 * Runs one command-line invocation of the analyzer. Run wraps DoRun and turns any exception that
 * escapes into an integer exit code. DoRun(string[]) parses the arguments, sets up structured
 * logging and records run events. The inner DoRun(string[], string) checks argument combinations,
 * loads settings and the license, parses the solution or project, runs the C++ and .NET analyzers
 * and writes the report. A first argument of "credentials" or "suppression" instead hands the
 * whole run to LaunchCredentialsMode or LaunchSuppressionMode. Results build up as
 * AnalysisRunState flags combined with bitwise OR, and the static fields carry arguments,
 * settings, license, report and cancellation between steps and event handlers, so InitRun and
 * settings loading must come before their users.
 */
using System.Collections;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Exceptions;
using BelraVex.ObmeRix.Cpp.Helpers;
using Newtonsoft.Json;
using CommandLine;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Integration;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Suppression;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;
using System.Diagnostics;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;
using BelraVex.ObmeRix.Cpp;
using LoggingSystem;
using static BelraVex.ObmeRix.Analyzer.EVBENORLogger;
using PvsTimer = BelraVex.ObmeRix.CommonTypes.Timer;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer
{
    /// <summary>
    /// All members are static, so the fields below act as process-wide state. The entry point, the
    /// verb handlers and the event handlers they register all share it.
    /// </summary>
    class AnalyzerRunner
    {
        /// <summary>
        /// Set to a fresh LicenseInfo in the main analysis path and in suppression mode. It is
        /// reloaded from settings only outside the parse modes. The same object is handed to the
        /// solution parser and to the C++ and .NET analyzers.
        /// </summary>
        internal static LicenseInfo LicenseStatus { get; set; }

        /// <summary>
        /// Created in InitRun before any other step. Its token is passed to the report, the
        /// solution parser and the analyzers. In stdout mode StdoutCommunication receives the
        /// source itself, so a cancel marker read from standard input can cancel the whole run.
        /// </summary>
        public static CancellationTokenSource CancellationTokenSource { get; set; }

        /// <summary>
        /// Assigned in DoRun once parsing succeeds. It stays null when a verb mode runs or parsing
        /// throws, which is why Run's finally block reads it with a null-conditional.
        /// AppendAnalyzerWarningsAfterAllSourceFilesAnalyzed also reads it, so it must be set
        /// before any warning is appended.
        /// </summary>
        public static AnalyzerArguments analyzerArguments { get; set; }

        /// <summary>
        /// The report under construction. It is created in the main path just before solution
        /// parsing, and in the filter-from-suppress mode. It stays null when the run ends earlier,
        /// hence the null-conditional StopWatcher call in Run's finally block.
        /// </summary>
        static private Plog _plog = null;

        /// <summary>
        /// ProcessSettings replaces this instance by reference when the settings file is loaded.
        /// The initial object only matters to code that runs before that load, such as the
        /// pipe-mode handoff if settings failed to change it.
        /// </summary>
        private static ApplicationSettings _settings = new ApplicationSettings();
        /// <summary>
        /// Passed by reference, together with _settings, to PVSRulesConfigUtils.ChangeSettings,
        /// which can read and replace it. Nothing else in this class touches it.
        /// </summary>
        private static SettingsSwitcher _settinsSwithcer;
        /// <summary>
        /// Set to true as the last step of Run. The delegate handed to StdoutCommunication reads it
        /// to learn whether the analysis is over. The volatile modifier makes a read on another
        /// thread see that write.
        /// </summary>
        private static volatile bool _analysisIsFinished = false;

        /// <summary>
        /// Main function of analysis.
        /// </summary>
        /// <param name="args">Arguments of commandline.</param>
        /// <returns>Exit Code.</returns>
        public static int Run(string[] args)
        {
            // Used only when DoRun returns normally. Each catch block below returns its own code
            // or rethrows, so this value reaches the final return only on the success path.
            var runState = AnalysisRunState.Success;
            try
            {
                // DoRun returns either AnalysisRunState flags or a verb mode's exit code as an
                // int. The round trip through the enum keeps the numeric value unchanged.
                runState = (AnalysisRunState)DoRun(args);
            }
            catch (CommandlineArgumentException<AnalysisRunState> ex)
            {
                // ParseArguments throws with an empty message when the user only asked for help.
                // In that case nothing is logged here and only the exception's exit code is
                // returned.
                if (!string.IsNullOrWhiteSpace(ex.Message))
                {
                    EVBENORLogger.LogError(ex.Message);
                }
                return (int)ex.ExitCode;
            }
            catch (TargetInvocationException tie)
            {
                // Only an InvalidOperationException wrapped in a reflection invocation whose
                // message contains "FIPS" gets the dedicated message. Any other
                // TargetInvocationException is rethrown unchanged, and the finally block still
                // runs first.
                var ex = tie.InnerException as InvalidOperationException;
                if (ex != null && ex.Message.Contains("FIPS"))
                {
                    EVBENORLogger.LogError(String.Format(Resources.EnabledFIPSSecurityPolicy, ex.Message));
                }
                else
                {
                    throw;
                }
                return (int)AnalysisRunState.GeneralException;
            }
            catch (Exception ex)
            {
                var exceptionType = ex.GetType();
                // These are the exception types treated as expected failures. The test compares
                // the exact runtime type, so a subclass of one of them does not count. An
                // InvalidOperationException whose inner exception is an XmlException also counts.
                Type[] defaultExceptionTypes = new[] {typeof(SettingsLoadException), typeof(IOException),
                                                      typeof(UnauthorizedAccessException), typeof(InvalidProjectFileException),
                                                      typeof(IncrementalAnalysisManagerException), typeof(DirectoryNotFoundException),
                                                      typeof(InvalidVCTargetsPathException), typeof(ObmeRixCppNotFoundException),
                                                      typeof(ObmeRixCsNotFoundException), typeof(ObmeRixInstallDirectoryNotFoundException),
                                                      typeof(PVS_VERSIONIsLessThanMinimumSupportedVersionException)};
                bool isDefaultException = defaultExceptionTypes.Contains(exceptionType) ||
                                          ex is InvalidOperationException && ex.InnerException is XmlException;

                var message = string.Empty;
                // When MSBuildUtils.TryGetVCPathExceptionMessage yields a message, that message is
                // logged instead of the exception. The unsupported-SDK check comes next. The
                // exception itself is logged only when neither applies.
                if (MSBuildUtils.TryGetVCPathExceptionMessage(out message))
                {
                    EVBENORLogger.LogError(message);
                }
                else if (NETCoreEvaluationEnvironment.IsUnsupportedSDKEvaluationException(ex, out var sdkVersion))
                {
                    // The SDK version found by IsUnsupportedSDKEvaluationException fills the
                    // message template.
                    EVBENORLogger.LogError(string.Format(AnalyzerResources.DontSupportNETSDK,
                        sdkVersion, 10u));
                }
                else
                {
                    // The second argument is true only for exception types outside the expected
                    // list above.
                    EVBENORLogger.LogError(ex, !isDefaultException);
                }
                // MSBuild project-file errors and VCTargets path errors map to
                // InvalidSolutionOrProject. Every other exception that reaches this block maps to
                // GeneralException.
                return (ex is Microsoft.Build.Exceptions.InvalidProjectFileException || ex is InvalidVCTargetsPathException) ? (int)AnalysisRunState.InvalidSolutionOrProject : (int)AnalysisRunState.GeneralException;
            }
            finally
            {
                // Runs on every exit, including rethrows. It stops the report's watcher if a
                // report was created and clears the static cache of primary suppress files.
                _plog?.StopWatcher();
                SuppressionUtils.ClearPrimarySuppressFileCache();

                // Comparing with true covers a null arguments object when parsing never completed.
                if (analyzerArguments?.CreateBinaryLogs == true)
                {
                    PrintMassageAboutBinaryLogs();
                }
                // Done last, so the stdin watcher's delegate sees the run as finished only after
                // the cleanup above.
                _analysisIsFinished = true;
            }

            return (int)runState;
        }

        private static int DoRun(string[] args)
        {
            // ret holds the inner run's result and is read by the finally block's output event, so
            // it is declared outside the try. It stays 0 if the inner run throws.
            int ret = 0;
            double elapsed = 0.0;
            string licFilePath;

            // Must run first. It creates the cancellation source and sets the recommended thread
            // count that the later steps and the verb modes read.
            InitRun();

            // A recognised verb as the first argument is handled entirely by its own mode. Its
            // exit code is returned and the analyzer arguments below are never parsed.
            if (ProcessVerboseParserMode(args, out int exitCode))
            {
                return exitCode;
            }

            // Throws CommandlineArgumentException on bad or conflicting arguments. Run turns that
            // exception into the exit code it carries.
            analyzerArguments = ParseAnalyzerArguments(args);

            // Logging categories or options given without a logging path fail with
            // IncorrectArguments, before any logging is initialised.
            if (analyzerArguments.EnableLogging == null &&
                analyzerArguments.LoggingCategories != null)
            {
                EVBENORLogger.LogError("Logging categories are set while logging path is not. Either delete categories flag or enable logging.");
                return (int)AnalysisRunState.IncorrectArguments;
            }

            if (analyzerArguments.EnableLogging == null &&
                analyzerArguments.LoggingOptions != null)
            {
                EVBENORLogger.LogError("Logging options are set while logging path is not. Either delete options flag or enable logging.");
                return (int)AnalysisRunState.IncorrectArguments;
            }

            // The requested destination is checked for writability first. Any failure here,
            // including one from Init, is reported as IncorrectArguments. The source log path is
            // derived from the target file, while EnableLogging names the diagnostic file that the
            // collector produces in the finally block.
            if (analyzerArguments.EnableLogging != null)
            {
                try
                {
                    LoggingSystemUtils.VerifyFileWritable(analyzerArguments.EnableLogging);
                    LoggingSystemManager.Init(LogginigSystemHelpers
                        .GetLoggerPathFrom(Path.GetFullPath(analyzerArguments.FilePath)),
                        analyzerArguments.LoggingCategories, analyzerArguments.LoggingOptions);
                }
                catch (Exception e)
                {
                    EVBENORLogger.LogError(e.Message);
                    return (int)AnalysisRunState.IncorrectArguments;
                }
            }

            // The scoped logger is disposed when the method returns, after the finally block below
            // has logged its events.
            using var pvsLogger = LoggingSystemManager.GetScoped();
            // When the SkipSensitive option is set, a SensitiveInfoTransformer is attached before
            // the first event is logged.
            if (pvsLogger.Options.SkipSensitive)
            {
                pvsLogger.AddTransformer(new SensitiveInfoTransformer());
            }

            // Records the running executable: the process main module path, or the assembly
            // location when the main module path is null, together with its lower-cased file hash.
            pvsLogger.Log(new LogEventBuilder<UtilityEvent>(() =>
            {
                var executablePath = Process.GetCurrentProcess().MainModule?.FileName ?? typeof(AnalyzerRunner).Assembly.Location;

                return new UtilityEvent() {
                    path = executablePath,
                    version = "8.01.113020.77",
                    hash = FileUtils.FileHash(executablePath).ToLower(),
                    logVersion = LoggingSystemManager.version,
                    isStable = EnvironmentUtils.isStable()};
            }));

            // Both OS fields take RuntimeInformation.OSDescription. The platform is the process
            // architecture, not the OS architecture.
            pvsLogger.Log(new LogEventBuilder<MachineEvent>(() => {
                return new MachineEvent() {
                    os = RuntimeInformation.OSDescription,
                    osVersion = RuntimeInformation.OSDescription,
                    platform = RuntimeInformation.ProcessArchitecture.ToString(),
                    totalRamInBytes = MemoryInfo.GetTotalRAM(),
                    physicalRamInBytes = MemoryInfo.GetPhysicalRAM(),
                    availableRamInBytes = MemoryInfo.GetAvailableRAM()};
            }));

            // Records the raw arguments, the full target path, the working directory and a UTC
            // timestamp in ISO 8601 form with milliseconds and a trailing Z. It also records the
            // logger's effective categories, options and source log path.
            pvsLogger.Log(new LogEventBuilder<InputEvent>(() => { return new InputEvent() {
                arguments = args.ToList(),
                projectFile = Path.GetFullPath(analyzerArguments.FilePath),
                cwd = Directory.GetCurrentDirectory(),
                timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                logging = new InputEvent.LoggingSettings() {
                    categories = LoggingSystemUtils.FlagsToStrings(pvsLogger.Categories),
                    options = pvsLogger.Options.ToStringList(),
                    sourceLog = pvsLogger.LogFilePath}}; }));

            // This is a fresh path in the temp directory. ProcessSettings writes the license file
            // there on Windows, and the finally block below deletes it on every path.
            licFilePath = GetTempLicensePath();

            try
            {
                // Times the inner run in nanoseconds. If the inner run throws, elapsed stays 0.0,
                // so the performance event then reports zero time.
                elapsed = PvsTimer.Time(() => { ret = (int)DoRun(args, licFilePath); }, PvsTimer.TimeUnit.Nanoseconds);
                return ret;
            }
            catch (Exception e)
            {
                // Crash details are written only when the logging system was initialised, because
                // the stack-trace file is placed next to the source log file.
                if (LoggingSystemManager.Inited())
                {
                    // For example, a source log at /tmp/logs/run.log gives
                    // /tmp/logs/pvs-studio-stacktrace.txt.
                    var stacktraceFilePath = Path.Combine (Path.GetDirectoryName (pvsLogger.LogFilePath), "pvs-studio-stacktrace.txt");
                    var stacktrace = e.Message + Environment.NewLine + e.StackTrace;
                    try
                    {
                        File.WriteAllText(stacktraceFilePath, stacktrace);
                    }
                    catch
                    {
                        // A failed write clears the path. The existence check below then fails,
                        // nothing is registered for cleanup, and the crash event records an empty
                        // file path.
                        pvsLogger.Log($"Could not write to stacktrace file {stacktraceFilePath}.");
                        stacktraceFilePath = string.Empty;
                    }

                    if (File.Exists(stacktraceFilePath))
                    {
                        IntermediateFilesManager.RegisterIntermediateFile(stacktraceFilePath);
                    }

                    pvsLogger.Log(new LogEventBuilder<CrashInfoEvent>(() => { var crashInfo = new CrashInfoEvent();
                        crashInfo.stacktraceFile = stacktraceFilePath;
                        // Each line of the message and stack trace becomes one list entry. Empty
                        // lines are kept because the split uses StringSplitOptions.None.
                        crashInfo.stacktrace = stacktrace.Split(new[] {Environment.NewLine}, StringSplitOptions.None).ToList();
                        return crashInfo; }));
                }
                // Rethrows so Run's handlers choose the exit code. The finally block below still
                // logs the output and performance events first.
                throw;
            }
            finally
            {
                // Logged on every exit. The conditional operator binds more loosely than ||, so
                // the whole OR chain is its condition: isFailed is 0 when ret is 0,
                // FilteredSuccess or SuppressOnly, and 1 for any other code.
                pvsLogger.Log(new LogEventBuilder<OutputEvent>(() =>
                {
                    return new OutputEvent()
                    {
                        returnCode = ret,
                        artifacts = new OutputEvent.Artifacts() { outputFilePath = analyzerArguments.PlogPath},
                        isFailed = ret == 0 || ret == (int)AnalysisRunState.FilteredSuccess || ret == (int)AnalysisRunState.SuppressOnly ? 0 : 1
                    };
                }));

                // The elapsed nanoseconds are held as a double and truncated to ulong for the
                // event.
                pvsLogger.Log(new LogEventBuilder<BasicPerformanceEvent>(() =>
                {
                    return new BasicPerformanceEvent()
                    {
                        elapsedTimeInNanoseconds = (ulong)elapsed,
                        peakMemoryConsumptionInBytes = MemoryInfo.GetPeakRAMConsumption()
                    };
                }));

                // Converts the source log into the user's diagnostic file by running the collector
                // with "convert -i <source log> -o <full EnableLogging path>", plus "--embed-runs"
                // when that option is set. A null result means the process could not be started. A
                // nonzero exit code logs the collector's output.
                if (LoggingSystemManager.Inited())
                {
                    var diagLogPath = Path.GetFullPath(analyzerArguments.EnableLogging);
                    var diagCollectorPath = EnvironmentUtilsSpecific.GetDiagCollectorPath();
                    var diagCollectorArguments = new StringBuilder($"convert -i \"{pvsLogger.LogFilePath}\" -o \"{diagLogPath}\"");
                    if (pvsLogger.Options.EmbedRuns)
                    {
                        diagCollectorArguments.Append(" --embed-runs");
                    }
                    var diagResult = ProcessRunner.Run (diagCollectorPath, diagCollectorArguments.ToString (), Directory.GetCurrentDirectory());
                    if (diagResult == null)
                    {
                        EVBENORLogger.LogError($"Could not start'{diagCollectorPath}' with {Environment.NewLine}arguments: '{diagCollectorArguments.ToString ()}' and {Environment.NewLine}working directory: '{Directory.GetCurrentDirectory()}'");
                    }
                    else if (diagResult.ExitCode != 0)
                    {
                        EVBENORLogger.LogError($"Cannot save a diagnostic log file to {diagLogPath}.{Environment.NewLine}" +
                            $"pvs-diag-collector failed with error code {diagResult.ExitCode} and following output: {Environment.NewLine}{diagResult.Output}.");
                    }
                    else
                    {
                        EVBENORLogger.LogInfo($"Diagnostic log file is saved to: {diagLogPath}");
                    }
                }

                // Removes the temporary license file whether the run succeeded, failed or threw,
                // and whether or not the file was ever created.
                if (File.Exists(licFilePath))
                {
                    File.Delete(licFilePath);
                }
            }
        }

        private static void InitRun()
        {
            // Thread-count defaults must exist before the options factory computes
            // AnalyzerThreadsCount.
            ApplicationSettings.InitRecommendedThreadCount(EnvironmentUtilsSpecific.RecommendedThreadCount);
            CancellationTokenSource = new CancellationTokenSource();

            // Routes errors raised by VSSearchUtils through its static event into the console log.
            VSSearchUtils.ExceptionOccured += (sender, e) => { EVBENORLogger.LogError(e.EventData.Message); };
        }

        /// <summary>
        /// Many checks here throw CommandlineArgumentException instead of returning, and Run
        /// converts those to exit codes. The order matters: arguments are checked before settings
        /// load, settings before MSBuild setup and the license check, the license before parsing,
        /// and parsing before analysis and report writing.
        /// </summary>
        private static AnalysisRunState DoRun(string[] args, string licFilePath)
        {
            AnalysisRunState runState = AnalysisRunState.Success;

            // ParseAnalyzerArguments accepts GetVersion only as the sole argument, so nothing else
            // is processed.
            if (analyzerArguments.GetVersion)
            {
                EVBENORLogger.LogInfo("{0}", "8.01.113020.77");
                return AnalysisRunState.Success;
            }

            // Stays null when performance logging is off. The .NET analyzer receives it in either
            // case.
            LoggerToFile logPerformance = null;
            if (analyzerArguments.LogAnalyzerPerformance != null)
            {
                // The constructor reports through an out flag whether the argument value was
                // usable. The CSV header is written next, so a file that cannot be written also
                // ends the run with IncorrectArguments before any analysis.
                logPerformance = new LoggerToFile(analyzerArguments.LogAnalyzerPerformance, out bool isParametrCorrect);
                if (!isParametrCorrect)
                {
                    return AnalysisRunState.IncorrectArguments;
                }

                var logPath = logPerformance.GetLogFilePath();
                EVBENORLogger.LogInfo(String.Format(AnalyzerResources.PathInformationToLogsWithMemoryAndTime, logPath));
                if(!logPerformance.TryLogMessageToFile("File path,Analysis time (h:mm:ss),Memory usage (MB)", out string logPerformanceError))
                {
                    EVBENORLogger.LogError(AnalyzerResources.ErrorWritingPerformanceInformation, logPath, logPerformanceError);
                    return AnalysisRunState.IncorrectArguments;
                }
            }

            var writeToStdout = analyzerArguments.WriteToStdout;
            if (writeToStdout)
            {
                // In stdout mode, standard input is watched for a cancel marker. The watcher
                // cancels the shared source and polls _analysisIsFinished through the delegate.
                StdoutCommunication.ProcessCancelAnalysisMarkerInStdIn(CancellationTokenSource, () => _analysisIsFinished, (e) => EVBENORLogger.LogError(e));
            }

            if (analyzerArguments.ParseSolutionMode)
            {
                // Parse-solution mode returns here, before settings, license or analysis are
                // touched.
                return StandaloneSolutionParser.ParseSolution(analyzerArguments.FilePath, analyzerArguments.Platform, analyzerArguments.Configuration);
            }

            // Filled by the Windows-only handler below when the specified settings contain
            // unusable license data. If it is non-empty once the report exists, it is also added
            // to the report as an error entry.
            var settingsContainsNonValidLicenseMessage = string.Empty;
            if (EnvironmentUtils.IsWindows)
            {
                SettingsSpecific.OnSettingsContainsNonValidLicense += (object sender, SettingsUtils.SettingsContainsNonValidLicenseEventArgs e) =>
                {
                    settingsContainsNonValidLicenseMessage = String.Format(AnalyzerResources.InfoSpecifiedSettingsContainsNonValidLicenseData, e.SpecifiedSettingsPath, e.DefaultSettingsPath);
                    EVBENORLogger.LogInfo(settingsContainsNonValidLicenseMessage);
                };
            }

            // Checks the numeric MISRA versions against their enums. Zero and negative values pass
            // unchecked.
            ValidateMisraVersion<MisraCVersion>((int)analyzerArguments.MisraCVersion, "C");
            ValidateMisraVersion<MisraCppVersion>((int)analyzerArguments.MisraCppVersion, "Cpp");

            // An empty FilePath is allowed at this point because pipe mode can run without a
            // target. A non-empty path must exist, or the run fails with FileNotFound.
            if (!string.IsNullOrWhiteSpace(analyzerArguments.FilePath) && !File.Exists(analyzerArguments.FilePath))
                throw new CommandlineArgumentException<AnalysisRunState>(String.Format(AnalyzerResources.ErrorMessageCouldNotFindFileSolutionOrProject,
                    analyzerArguments.FilePath), AnalysisRunState.FileNotFound);

            var targetPath = string.Empty;
            if (!string.IsNullOrWhiteSpace(analyzerArguments.FilePath))
            {
                // A relative target is resolved against the current directory. For example,
                // "app.sln" in /work becomes /work/app.sln.
                targetPath = GetFullTargetPath(analyzerArguments.FilePath);
            }

            // Loads the settings into _settings and writes the temp license file. The path
            // actually used, possibly the default one, replaces the argument. The path of the
            // settings that hold the license comes back separately for the configuration event and
            // the SonarQube data.
            analyzerArguments.SettingsPath = ProcessSettings(analyzerArguments.SettingsPath, analyzerArguments.SourceTreeRoot, licFilePath, out string settingsWithLicensePath, targetPath);

            // A project of the kind Utils.IsUnrealEngineProject detects, outside a matching
            // solution, is rejected outright. A matching solution is rejected below only in the
            // modes that analyze, so SuppressOnly can still process it.
            var isUnrealEngineSolution = Utils.IsUnrealEngineSolution(targetPath);
            if (!isUnrealEngineSolution && Utils.IsUnrealEngineProject(targetPath))
            {
                EVBENORLogger.LogInfo(Utils.GetObmeRixNotSuppportAnalysisUEProjectsCmdMessage());
                return AnalysisRunState.InvalidSolutionOrProject;
            }

            switch (analyzerArguments.SuppressAllMessages)
            {
                case AnalyzerArguments.SuppressAllSwitches.NoSuppression:
                case AnalyzerArguments.SuppressAllSwitches.AnalyzeAndSuppress:
                    if (isUnrealEngineSolution)
                    {
                        EVBENORLogger.LogInfo(Utils.GetObmeRixNotSuppportAnalysisUEProjectsCmdMessage());
                        return AnalysisRunState.InvalidSolutionOrProject;
                    }
                    break;

                // SuppressOnly needs an existing report given with -o, because it only suppresses
                // messages read from that report.
                case AnalyzerArguments.SuppressAllSwitches.SuppressOnly:
                    var reportPath = analyzerArguments.PlogPath;

                    if (string.IsNullOrWhiteSpace(reportPath))
                    {
                        throw new CommandlineArgumentException<AnalysisRunState>(String.Format(AnalyzerResources.NeedOutputPath, 'o'),
                            AnalysisRunState.IncorrectArguments);
                    }

                    if (!File.Exists(reportPath))
                    {
                        throw new CommandlineArgumentException<AnalysisRunState>(String.Format(AnalyzerResources.SpecifiedLogFileDoesntExist,
                            reportPath), AnalysisRunState.FileNotFound);
                    }
                    break;
            }

            // Blank entries are dropped and a null list becomes empty, so the Any call below never
            // sees null.
            analyzerArguments.SuppressFilePath = RemoveEmptyEntriesFromStringLists(analyzerArguments.SuppressFilePath);

            if (analyzerArguments.SuppressFilePath.Any())
            {
                // Both suppress-writing modes use a single suppress file. When several are given,
                // only the first is kept and an info message names it; for example, two files with
                // AnalyzeAndSuppress leave just the first.
                if ((analyzerArguments.SuppressAllMessages == AnalyzerArguments.SuppressAllSwitches.SuppressOnly
                    || analyzerArguments.SuppressAllMessages == AnalyzerArguments.SuppressAllSwitches.AnalyzeAndSuppress)
                    && analyzerArguments.SuppressFilePath.Count > 1)
                {
                    var anyFirstInMultiFilesLogMode = analyzerArguments.SuppressFilePath.First();

                    analyzerArguments.SuppressFilePath = new List<string> { anyFirstInMultiFilesLogMode };

                    EVBENORLogger.LogInfo(Resources.SuppressionModeNotSupportMoreOneFiles, anyFirstInMultiFilesLogMode);
                }
                // Existence is required in every mode except SuppressOnly. Extensions are checked
                // in all modes.
                CheckSuppressFiles(analyzerArguments.SuppressAllMessages != AnalyzerArguments.SuppressAllSwitches.SuppressOnly, analyzerArguments.SuppressFilePath.ToArray());
            }

            var analyzeModifiedFiles = analyzerArguments.AnalyzeModifiedFiles;

            var intermodularAnalysisCpp = analyzerArguments.IntermodularAnalysisCpp;
            var modificationListFile = analyzerArguments.SourceFilesPath;

            // Intermodular C++ analysis is never allowed with incremental analysis. It is allowed
            // with modified-files analysis or a source-files list only when output goes to stdout.
            if (intermodularAnalysisCpp)
            {
                if (analyzeModifiedFiles && !writeToStdout)
                    throw new CommandlineArgumentException<AnalysisRunState>(Resources.ErrorIntermodularModWithCheckModifiedFiles,
                        AnalysisRunState.IncorrectArguments);

                if (!string.IsNullOrWhiteSpace(modificationListFile) && !writeToStdout)
                    throw new CommandlineArgumentException<AnalysisRunState>(Resources.ErrorIntermodularModWithCheckListFiles,
                        AnalysisRunState.IncorrectArguments);

                if (analyzerArguments.IncrementalAnalysisMode != IncrementalAnalysisMode.NoIncrementalAnalysis)
                    throw new CommandlineArgumentException<AnalysisRunState>(Resources.ErrorIntermodularModWithIncrementalAnalysis,
                        AnalysisRunState.IncorrectArguments);
            }

            SourceFilesFilters sourceFilesFilters = null;
            // A source-files list must exist and cannot be combined with -W or -F. It is
            // deserialized once here and later copied before filtering, so this instance stays
            // unfiltered.
            if (!string.IsNullOrWhiteSpace(modificationListFile))
            {
                if (!File.Exists(modificationListFile))
                {
                    throw new CommandlineArgumentException<AnalysisRunState>(String.Format(AnalyzerResources.ErrorMessageSourceFilesFiltersNotFound,
                        modificationListFile), AnalysisRunState.FileNotFound);
                }

                if (analyzerArguments.RegenerateDependencyCacheWithoutAnalysis)
                {
                    throw new CommandlineArgumentException<AnalysisRunState>(String.Format(Resources.IncorrectArgumentsCombination,
                        "sourceFiles", 'f', "regenerateDependencyCacheWithoutAnalysis", 'W'),
                        AnalysisRunState.IncorrectArguments);
                }

                if (analyzeModifiedFiles)
                {
                    throw new CommandlineArgumentException<AnalysisRunState>(String.Format(Resources.IncorrectArgumentsCombination,
                        "sourceFiles", 'f', "analyzeModifiedFiles", 'F'),
                        AnalysisRunState.IncorrectArguments);
                }

                sourceFilesFilters = SourceFilesFilters.DeserializeSourceFileFilters(modificationListFile);
            }

            DependencyCacheMode dependencyCacheMode = DependencyCacheMode.NotUseCache;

            // These three checks reject any pair among -F, -G and -W. The non-short-circuit &
            // evaluates both flags but gives the same result as && here.
            if (analyzerArguments.RegenerateDependencyCache & analyzeModifiedFiles)
            {
                throw new CommandlineArgumentException<AnalysisRunState>(String.Format(Resources.IncorrectArgumentsCombination,
                    "analyzeModifiedFiles", 'F', "regenerateDependencyCache", 'G'),
                    AnalysisRunState.IncorrectArguments);
            }

            if (analyzerArguments.RegenerateDependencyCacheWithoutAnalysis & analyzeModifiedFiles)
            {
                throw new CommandlineArgumentException<AnalysisRunState>(String.Format(Resources.IncorrectArgumentsCombination,
                    "analyzeModifiedFiles", 'F', "regenerateDependencyCacheWithoutAnalysis", 'W'),
                    AnalysisRunState.IncorrectArguments);
            }

            if (analyzerArguments.RegenerateDependencyCache && analyzerArguments.RegenerateDependencyCacheWithoutAnalysis)
            {
                throw new CommandlineArgumentException<AnalysisRunState>(String.Format(Resources.IncorrectArgumentsCombination,
                    "regenerateDependencyCache", 'G', "regenerateDependencyCacheWithoutAnalysis", 'W'),
                    AnalysisRunState.IncorrectArguments);
            }

            // True only when a source-files list was given and it is not XML-formatted. With no
            // list, the null-conditional yields null, and null == false is false.
            var analyzeSourceFiles = sourceFilesFilters?.XmlFormatted == false;
            // Traced: a plain list with -G gives RegenerateDependencyCacheAndAnalyzeSourceFiles,
            // and a plain list alone gives AnalyzeSourceFiles. -G alone gives
            // RegenerateDependencyCacheAndRunAnalysis, and -W alone gives
            // RegenerateDependencyCacheAndSkipAnalysis. Anything else, including an XML-formatted
            // list, stays NotUseCache.
            if (analyzeSourceFiles && analyzerArguments.RegenerateDependencyCache)
                dependencyCacheMode = DependencyCacheMode.RegenerateDependencyCacheAndAnalyzeSourceFiles;
            else if (analyzeSourceFiles && !analyzerArguments.RegenerateDependencyCache)
                dependencyCacheMode = DependencyCacheMode.AnalyzeSourceFiles;
            else if (!analyzeSourceFiles && analyzerArguments.RegenerateDependencyCache)
                dependencyCacheMode = DependencyCacheMode.RegenerateDependencyCacheAndRunAnalysis;
            else if (analyzerArguments.RegenerateDependencyCacheWithoutAnalysis)
                dependencyCacheMode = DependencyCacheMode.RegenerateDependencyCacheAndSkipAnalysis;

            // -F overrides the chain above. Since -F is already rejected with -G, -W or a
            // source-files list, this only replaces NotUseCache.
            if (analyzeModifiedFiles)
                dependencyCacheMode = DependencyCacheMode.AnanlyzeChangedFiles;

            if (!string.IsNullOrWhiteSpace(analyzerArguments.EVBENORRulesConfigPath))
            {
                // The rules config path must normalise to a non-null path that names an existing
                // file or directory. Otherwise the run fails with FileNotFound and reports the
                // path as given.
                var pvsConfigFilePath = PathUtils.NormalizePath(analyzerArguments.EVBENORRulesConfigPath);
                if (pvsConfigFilePath == null || (!File.Exists(pvsConfigFilePath)
                    && !File.GetAttributes(pvsConfigFilePath).HasFlag(FileAttributes.Directory)))
                {
                    throw new CommandlineArgumentException<AnalysisRunState>(String.Format(AnalyzerResources.SpecifiedRuleConfigFileDoesntExist,
                        analyzerArguments.EVBENORRulesConfigPath), AnalysisRunState.FileNotFound);
                }
            }

            // The MSBuild and build-tools environments must be set up before any project is
            // evaluated, including by the pipe-mode service below.
            InitializeMSBuildEnvironment();
            BuildToolsUtils.InitializeBuildToolsEnvironment(analyzerArguments.LogCompilerErrors);

            // Every process environment variable is recorded as a string key and value.
            var logger = LoggingSystemManager.Get();
            var environmentEventBuilder = new LogEventBuilder<EnvironmentEvent>(() => {
                return new EnvironmentEvent() {
                    variables = Environment.GetEnvironmentVariables().Cast<DictionaryEntry>().ToDictionary(entry => (string)entry.Key, entry => (string)entry.Value)
                }; });
            logger.Log(ref environmentEventBuilder);

            // Pipe mode hands the rest of the run to the analyzer service host and returns its
            // state, skipping the license check and project parsing here.
            if (!string.IsNullOrWhiteSpace(analyzerArguments.PipeName))
            {
                return AnalyzerServiceHostManager.RunAnalyzerService(analyzerArguments.PipeName, _settings, targetPath, analyzerArguments.Configuration, analyzerArguments.Platform, analyzerArguments.Benchmark,
                    analyzerArguments.LogCompilerErrors, analyzerArguments.MSBuildProperties, licFilePath, analyzerArguments.Progress, intermodularAnalysisCpp, analyzerArguments.LogAnalyzerPerformance != null,
                    analyzeModifiedFiles, analyzerArguments.FailLogsFilesDirectory, args);
            }

            // Errors from processing projects for incremental analysis are logged and add
            // InvalidSolutionOrProject without stopping the run. The lambda captures the local
            // runState, so the flag survives later |= steps.
            IncrementalAnalysisManager.ErrorOnProjectProcessing += (s, e) =>
            {
                EVBENORLogger.LogError(e.ErrorMessage);
                runState |= AnalysisRunState.InvalidSolutionOrProject;
            };

            LicenseStatus = new LicenseInfo();
            // The license is loaded and checked only outside the parse modes. An invalid license
            // ends the run with IncorrectLicense added. A license in its gray zone adds
            // LicenseRenewal and the run continues.
            if (!analyzerArguments.ParseProjectsMode && !analyzerArguments.ParseSolutionMode)
            {
                LicenseStatus.Reload(_settings, null, null, !analyzerArguments.DisableDiag);
                if (!LicenseUtils.CheckLicense(LicenseStatus, analyzerArguments.DisableLicenseExpirationCheck, out bool isGrayZone, false))
                {
                    return runState | AnalysisRunState.IncorrectLicense;
                }

                if (isGrayZone)
                {
                    runState |= AnalysisRunState.LicenseRenewal;
                }
            }

            // Without an enterprise license, the first matching branch decides. A source-files
            // list without stdout, incremental analysis or modified-files analysis ends the run
            // with IncorrectLicense. The SonarQube branch only logs an error, clears the flag and
            // lets the run continue.
            if (LicenseStatus.LicenseType != LicenseInfoExtensions.LicenseTypes.EnterpriseLicense)
            {
                string restrictionMessage = null;

                if (!writeToStdout && !string.IsNullOrWhiteSpace(modificationListFile))
                {
                    restrictionMessage = String.Format(AnalyzerResources.SourceFilterAvailableForEnterpriseLicenseOnly, "sourceFiles");
                }
                else if (analyzerArguments.IncrementalAnalysisMode != IncrementalAnalysisMode.NoIncrementalAnalysis)
                {
                    restrictionMessage = String.Format(AnalyzerResources.IncrementalAnalysisModeLicenseRestriction, "incremental");
                }
                else if (analyzerArguments.SonarQubeData)
                {
                    EVBENORLogger.LogError(CppAnalyzerResources.SonarQubeModeAvailableForEnterpriseLicenseOnly);
                    analyzerArguments.SonarQubeData = false;
                }
                else if (analyzeModifiedFiles)
                {
                    restrictionMessage = String.Format(AnalyzerResources.ModifiedFilesAnalysisEnterpriseLicenseOnly, "analyzeModifiedFiles");
                }

                if (restrictionMessage != null)
                {
                    EVBENORLogger.LogError(restrictionMessage);
                    return runState | AnalysisRunState.IncorrectLicense;
                }
            }

            // Read from the target's rules config before any suppression work, so suppress files
            // are then written sorted or unsorted as that config says.
            SuppressionBaseHelper.IsDisableSuppressFileSorting = PVSRulesConfigUtils.GetDisableSuppressFileSorting(targetPath, null);

            // SuppressOnly and parse-projects runs pass disableDiag to the options factory.
            bool disableDiag = analyzerArguments.SuppressAllMessages == AnalyzerArguments.SuppressAllSwitches.SuppressOnly
                || analyzerArguments.ParseProjectsMode;

            // Option errors become solution-level errors. RetrieveSolutionErrors later drains them
            // into stdout output or the report.
            var analyzerOptionsFactory = new AnalyzerOptionsFactory(message => AnalysisResults.AppendSolutionError(0, string.Empty, message, string.Empty, string.Empty));

            var options = analyzerOptionsFactory.Get(analyzerArguments.Configuration, analyzerArguments.Platform, targetPath, analyzerArguments.Benchmark, analyzerArguments.LogCompilerErrors, _settings,
                licFilePath, analyzerArguments.FailLogsFilesDirectory, analyzerArguments.Progress, intermodularAnalysisCpp, analyzeModifiedFiles, disableDiag, false, analyzerArguments.LogAnalyzerPerformance != null,
                analyzerArguments.CreateBinaryLogs || LoggingSystemManager.Get().Options.CreateBinaryLogs,
                analyzerArguments.AnalyzeProjectReferences, analyzerArguments, null);

            var targetDirPath = string.Empty;
            var targetSubDirPath = string.Empty;
            var targetName = string.Empty;

            var isTargetPathSolution = EnvironmentUtils.IsTargetPathSolution(targetPath);
            // Whether intermediate files are deleted at process exit follows the
            // RemoveIntermediateFiles setting.
            IntermediateFilesManager.ShouldCleanupOnProcessExit = _settings.RemoveIntermediateFiles;

            // For a solution target, these feed the MSBuild global properties below; for a project
            // target they stay empty. For example, /work/app.sln gives "/work/" plus the separator
            // and "app".
            if (isTargetPathSolution)
            {
                targetDirPath = $"{Path.GetDirectoryName(targetPath)}{Path.DirectorySeparatorChar}";
                targetName = Path.GetFileNameWithoutExtension(targetPath);
            }

            EVBENORLogger.LogInfo($"Using {options.AnalyzerThreadsCount} {(options.AnalyzerThreadsCount > 1 ? "threads" : "thread")} for analysis.");

            var targetFileExtension = Path.GetExtension(targetPath);
            // Project-reference analysis needs a .csproj target. The extension is lower-cased
            // first, so ".CSPROJ" passes too.
            if (options.AnalyzeProjectReferences && targetFileExtension.ToLower() != ".csproj")
            {
                EVBENORLogger.LogError(AnalyzerResources.UseSlnAndAnalyzeProjectReferencesFlag, targetPath);
                return AnalysisRunState.IncorrectArguments;
            }

            Func<string> GetActualLicensePath = () => settingsWithLicensePath;
            // Records the effective configuration. A C++ category counts as enabled when the
            // settings do not disable it or any merged rules config activates that analyzer group.
            // An empty configuration or platform is reported as "Debug" or "AnyCPU".
            var configurationEventBuilder = new LogEventBuilder<ConfigurationEvent> (() => {
            return new ConfigurationEvent() {
                analysisTimeout = (int)SettingsUtils.GetLastLoadedSettings().AnalysisTimeout,
                analyzeModifiedFiles = options.AnalyzeModifiedFiles,
                annotations = options.GetAllMergedRulesConfigs().GetUserAnnotationsPathsWithConfigType().Select(e => e.PathToUserAnnotations).ToList(),
                autoSettingsImport = SettingsUtils.GetLastLoadedSettings().AutoSettingsImport,
                categories = new ConfigurationEvent.WarningsCategories() {
                    cpp_autosar = !SettingsUtils.GetLastLoadedSettings().DisableAUTOSARAnalysis || options.GetAllMergedRulesConfigs().GetGroupActivationStates().Any(e => e.AnalyzerGroup == AnalyzerType.AUTOSAR),
                    cpp_cs = !SettingsUtils.GetLastLoadedSettings().DisableCSAnalysis || options.GetAllMergedRulesConfigs().GetGroupActivationStates().Any(e => e.AnalyzerGroup == AnalyzerType.Cs),
                    cpp_ga = !SettingsUtils.GetLastLoadedSettings().DisableGAAnalysis || options.GetAllMergedRulesConfigs().GetGroupActivationStates().Any(e => e.AnalyzerGroup == AnalyzerType.Ga),
                    cpp_misra = !SettingsUtils.GetLastLoadedSettings().DisableMISRAAnalysis ||options.GetAllMergedRulesConfigs().GetGroupActivationStates().Any(e => e.AnalyzerGroup == AnalyzerType.Misra),
                    cpp_op = !SettingsUtils.GetLastLoadedSettings().DisableOPAnalysis ||options.GetAllMergedRulesConfigs().GetGroupActivationStates().Any(e => e.AnalyzerGroup == AnalyzerType.OP),
                    cpp_owasp = !SettingsUtils.GetLastLoadedSettings().DisableOWASPAnalysis || options.GetAllMergedRulesConfigs().GetGroupActivationStates().Any(e => e.AnalyzerGroup == AnalyzerType.OWASP),
                    cpp_x64 = !SettingsUtils.GetLastLoadedSettings().Disable64BitAnalysis || options.GetAllMergedRulesConfigs().GetGroupActivationStates().Any(e => e.AnalyzerGroup == AnalyzerType.X64),
                    cs_ga = !SettingsUtils.GetLastLoadedSettings().DisableGAAnalysisCs,
                    cs_op = !SettingsUtils.GetLastLoadedSettings().DisableOPAnalysisCs,
                    cs_owasp = !SettingsUtils.GetLastLoadedSettings().DisableOWASPAnalysisCs},
                createBinaryLogs = options.CreateBinaryLogs,
                defines = new ConfigurationEvent.Defines()
                {appended = options.DefinesToAppend.ToList(), excluded = options.DefinesToExclude.ToList()},
                dependencyCache = new ConfigurationEvent.DependencyCache() {
                    path = string.IsNullOrEmpty(options.GetDependencyCachesRoot(null)) ? string.Empty : options.GetDependencyCachesRoot(null),
                    sourcesRoot = !string.IsNullOrEmpty(options.GetDependencyCachesSourcesRoot(null)) ? options.GetDependencyCachesSourcesRoot(null) : string.Empty,
                    trackingMode = LoggingSystemTranslations.DependencyCacheTrackingMode(options.AnalyzeModifiedFilesMode)},
                disabledRules = options.GetAllMergedRulesConfigs().GetRulesActivationStates().Where(e => !e.IsActive).Select(e => e.RuleCode).ToList(),
                disableIncrementalPCHTracking = SettingsUtils.GetLastLoadedSettings().DisableIncrementalPCHTracking,
                disableTemplateInstantiationCpp = SettingsUtils.GetLastLoadedSettings().DisableTemplateInstantiationCpp,
                filteredOutMessagesSavingMode = LoggingSystemTranslations.FilteredOutMessagesSavingMode(options.FilteredOutMessagesSavingMode),
                hashOnlyMode = options.GetAllMergedRulesConfigs().IsHashOnly() ? "enabled" : "disabled",
                ignoreGlobalSettings = options.IgnoreGlobalSettings,
                incrementalAnalysisMode = LoggingSystemTranslations.IncrementalAnalysisMode(options.IncrementalAnalysis),
                incrementalAnalysisTimeout = options.GetIncrementalAnalysisTimeout().Seconds,
                intermodularAnalysisCpp = options.IntermodularAnalysisCpp,
                licFilePath = GetActualLicensePath.Invoke(),
                misra = new ConfigurationEvent.Misra() {
                    cppVersion = LoggingSystemTranslations.MisraCppVersion(options.MisraCppVersion),
                    cVersion = LoggingSystemTranslations.MisraCVersion(options.MisraCVersion)},
                msBuildProperties = options.MSBuildProperties != null ? options.MSBuildProperties : new List<string>(),
                noNoise = SettingsUtils.GetLastLoadedSettings().NoNoise,
                pathSettings = new ConfigurationEvent.PathSettings()
                {excluded = SettingsUtils.GetLastLoadedSettings().PathMasks.Concat(SettingsUtils.GetLastLoadedSettings().FileMasks).Concat(options.GetAllMergedRulesConfigs().GetExcludePaths().Select(e => e.ExcludePath)).ToList(),
                    included = new List<string>(),
                    isolatedDirs = new List<string>(),
                    skipAnalysisFrom = new List<string>(),
                    skipSettingsFrom = new List<string>()},
                performPreBuildStep = SettingsUtils.GetLastLoadedSettings().PerformPreBuildStep,
                performTFVCCheckout = SettingsUtils.GetLastLoadedSettings().PerformTFVCCheckout,
                projects = new ConfigurationEvent.Projects()
                {excluded = options.ExcludedProjects.ToList(), included = options.SelectedProjects.ToList()},
                ruleConfigs = options.GetAllMergedRulesConfigs().PVSRulesConfigPaths.Select(e => new ConfigurationEvent.RuleConfig() {filePath = e, priority = -1}).ToList(),
                securityRelatedIssues = options.SecurityRelatedIssues.Item1 || options.SecurityRelatedIssues.Item2,
                solutionDir = new ConfigurationEvent.SolutionDir() {
                    useAsDepCacheSourceTreeRoot = options.UseSolutionDirAsDepCacheSourceTreeRoot,
                    useAsInitial = string.IsNullOrEmpty(analyzerArguments.PlogPath),
                    useAsSourceTreeRoot = options.UseSolutionDirAsSourceTreeRoot,
                    ignoreUseAsSourceTreeRoot = options.IgnoreSolutionDirectoryAsSourceTreeRoot},
                sonarQubeMode = options.SonarQubeMode,
                suppressFiles = analyzerArguments.SuppressFilePath.Concat(SuppressionBaseHelper.GetSuppressFilesFromSolution(targetPath)).ToList(),
                suppressParsingError = options.GetAllMergedRulesConfigs().GetSuppressedCompilationErrorsItems().Any(),
                synchronizeSuppressFiles = !options.DisableSynchronizeSuppressFiles,
                targets = { new ConfigurationEvent.Target() {configuration = string.IsNullOrEmpty(options.TargetConfiguration) ? "Debug" : options.TargetConfiguration,
                    path = options.TargetPath,
                    platform = string.IsNullOrEmpty(options.TargetPlatform) ? "AnyCPU" : options.TargetPlatform} },
                threads = options.AnalyzerThreadsCount,
                useOldCppParser = SettingsUtils.GetLastLoadedSettings().UseOldCppParser
            }; });
            logger.Log(ref configurationEventBuilder);

            // Captures the platform's "dotnet --info" output twice, once from the user profile
            // directory and once from the target's directory, each tagged with its own fixed id.
            if (LoggingSystemManager.Inited())
            {
                LogDotnetInfo(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "00000000-0000-4000-8000-000000000000");
                LogDotnetInfo(Path.GetDirectoryName(Path.GetFullPath(analyzerArguments.FilePath)), "11111111-1111-4111-8111-111111111111");
            }

            // The global properties are built while targetSubDirPath is still empty.
            // parserExitCode carries the incremental scan's result as an AnalysisRunState value.
            var modifiedFiles = IncrementalAnalysisManager.GetModifiedFiles(targetPath, options.TargetPlatform,
                options.TargetConfiguration, Utils.GetGlobalProperties(targetSubDirPath, string.Empty, targetDirPath, targetName, string.Empty,
                analyzerArguments.MSBuildProperties), options.IncrementalAnalysis, out int parserExitCode);
            // A nonzero code is explained with its Description attribute, with any trailing ';'
            // replaced by '.'. For example, "Scan failed;" becomes "Scan failed.".
            var exitCode = (AnalysisRunState)parserExitCode;
            if (exitCode != AnalysisRunState.Success)
            {
                EVBENORLogger.LogError(AnalyzerResources.ErrorMessageParserIncremental,
                    ReflectionUtils.GetAttributes<DescriptionAttribute, AnalysisRunState>(exitCode).First().Description.TrimEnd(';') + ".");
                runState |= exitCode;
                // After a parser error the run continues only if some modified files were still
                // found. The error flag stays in runState either way.
                if (!modifiedFiles.Any())
                    return runState;
            }
            else if (options.IncrementalAnalysis == IncrementalAnalysisMode.ScanAndAnalyze || options.IncrementalAnalysis == IncrementalAnalysisMode.Analyze)
            {
                // In the analyzing incremental modes, an empty modified set means every file is up
                // to date, so the run ends successfully.
                if (!modifiedFiles.Any())
                {
                    EVBENORLogger.LogInfo(AnalyzerResources.InfoAllFilesUpToDate);
                    return runState;
                }
            }

            // Scan and AppendScan only record modifications. They stop before a report is created.
            if (options.IncrementalAnalysis == IncrementalAnalysisMode.Scan || options.IncrementalAnalysis == IncrementalAnalysisMode.AppendScan)
            {
                return runState;
            }

            var plogPath = analyzerArguments.PlogPath;
            // Created only now, so every early return above leaves _plog null. Its watcher is tied
            // to the shared cancellation token.
            _plog = Plog.Create(plogPath, _settings, CancellationTokenSource.Token);

            // Suppression state is sized by the analyzer thread count before any unit can finish.
            SuppressionBaseHelper.Init(options.AnalyzerThreadsCount);

            if (!string.IsNullOrEmpty(settingsContainsNonValidLicenseMessage))
            {
                var errorInfos = new List<ErrorInfo>()
                {
                        new ErrorInfo(settingsContainsNonValidLicenseMessage, string.Empty, string.Empty)
                };
                _plog.EnqueueErrors(string.Empty, string.Empty, errorInfos);
            }

            // The second argument is true only when no dependency-cache mode is active.
            var progressReporter = new ProgressReporter(options.DisplayProgress, dependencyCacheMode == DependencyCacheMode.NotUseCache, writeToStdout);
            // Runs for each analyzed unit. It adds any pending solution errors, marks the unit's
            // suppressed messages for its project, then sends the result to stdout or queues it in
            // the report. A null error list becomes an empty one.
            progressReporter.UnitExecuted += (sender, eventArgs) =>
            {
                var errors = eventArgs.Errors ?? new List<ErrorInfo>();
                errors.AddRange(AnalysisResults.RetrieveSolutionErrors());
                SuppressionBaseHelper.MarkSuppressedMessages(eventArgs.ProjectPath, errors, eventArgs.ProjectName, targetPath, eventArgs.GlobalMSBuildProjectProperties, options.DisableSynchronizeSuppressFiles);
                AppendAnalyzerWarnings(writeToStdout, analyzerArguments.RedirectOutputToLog, _plog, sender as ProgressReporter, errors, eventArgs);
            };

            // The out version is the version requested by the rules config. When it is set, the
            // returned path and message serve the subprocess analyzer below.
            var pvsInstallPath = options.GetPVSInstallPath(out Version shortVersionFromPvsRuleConfig, out string exceptionMessage);
            // True only when the rules config requests a version other than the current one. C#
            // projects are then analyzed by a subprocess of that version.
            var isSpecifiedPVSstVersion = shortVersionFromPvsRuleConfig != null && shortVersionFromPvsRuleConfig != EnvironmentUtils.GetShortCurrentVersion();

            if (isSpecifiedPVSstVersion)
            {
                EVBENORLogger.LogInfo(String.Format(Resources.NumberOfFilesMayIncreaseDuringAnalysisWhenUsePVS_VERSION, "PVS_VERSION", shortVersionFromPvsRuleConfig, exceptionMessage));
            }

            // The parser is disposed at the end of this block, so everything that needs it,
            // including analysis, runs inside.
            using (var solutionParser = new SolutionParser(_settings, options, CancellationTokenSource.Token, progressReporter, LicenseStatus,
                       MSBuildUtils.CreateProjectCollection(), isSpecifiedPVSstVersion))
            {
                IReadOnlyCollection<IProjectBox> projects = new List<IProjectBox>();
                List<string> pathsToProjectsOfSolution = new List<string>();

                EVBENORLogger.LogInfo(Resources.StaringParsing);

                if (!isUnrealEngineSolution)
                {
                    // In the analyzing incremental modes without EvaluationOnly, only modified
                    // files are parsed. When none exist, a solution target still gets its toolset
                    // version in targetSubDirPath for the report.
                    if ((options.IncrementalAnalysis == IncrementalAnalysisMode.ScanAndAnalyze || options.IncrementalAnalysis == IncrementalAnalysisMode.Analyze)
                        && !options.EvaluationOnly)
                    {
                        if (modifiedFiles.Any())
                        {
                            runState |= solutionParser.ParseSolution(targetPath, out var parsedProjects, out targetSubDirPath, modifiedFiles);
                            projects = parsedProjects;
                        }
                        else if (isTargetPathSolution)
                        {
                            targetSubDirPath = MSBuildUtils.GetToolsVersionFromSolution(targetPath);
                        }
                    }
                    else
                    {
                        // Full parsing. targetSubDirPath comes out of parsing and is later passed
                        // to WritePlog.
                        runState |= solutionParser.ParseSolution(targetPath, out var parsedProjects, out targetSubDirPath, null);
                        projects = parsedProjects;
                    }
                    // Skipped for a solution of the Utils.IsUnrealEngineSolution kind, leaving
                    // both collections empty.
                    pathsToProjectsOfSolution = solutionParser.PathsToProjectsOfSolution.ToList();
                }

                if (intermodularAnalysisCpp)
                {
                    EVBENORLogger.LogInfo(Resources.IntermodularAnalysisEnable);
                }

                var projectBoxesWithTasks = projects.OfType<IProjectBoxWithTasks>();
                // Recomputes the total task count on each stage change, for example from
                // Intermodular to Analysis.
                progressReporter.StageChanged += (sender, stageArgs) =>
                    progressReporter.SetTotalTasksCount(projectBoxesWithTasks, stageArgs.AnalysisStage);

                var cppProjects = projects.OfType<CppProjectBox>().ToList();
                bool isCppProjects = cppProjects.Count != 0;

                // Counts C# projects meant for a subprocess of the requested version. The flag
                // after it counts projects analyzed in this process.
                bool isCsharpProjects = solutionParser.GetCSharpProjectsPathsForAnalysisForSubprocessFromPVS_VERSION().Count != 0;

                var csharpProjects = projects.OfType<DotNetProjectBox>().ToList();
                bool isCsharpProjectsCurrentPvs = csharpProjects.Count != 0;

                // Both calls filter the same copy. C++ tasks are filtered here only without a
                // dependency cache; with a cache, CppAnalyzer receives the filters instead.
                if (sourceFilesFilters != null)
                {
                    var localSourceFilesFilters = sourceFilesFilters.Copy();

                    if (dependencyCacheMode == DependencyCacheMode.NotUseCache)
                    {
                        ApplySourceFileFilters(localSourceFilesFilters, cppProjects);
                    }

                    ApplySourceFileFilters(localSourceFilesFilters, csharpProjects);
                }

                var evaluationProjects = projects.OfType<EvaluationProjectBox>().ToList();

                // Suppression helpers use the parser's project collection and the suppress files
                // given on the command line.
                SuppressionBaseHelper.ProjectCollection = solutionParser.ProjectCollection;
                SuppressionBaseHelper.SuppressFileFromFlagPath = analyzerArguments.SuppressFilePath;

                // SuppressOnly ends here after suppressing messages from the existing report. No
                // analysis runs and no new report is written.
                if (analyzerArguments.SuppressAllMessages == AnalyzerArguments.SuppressAllSwitches.SuppressOnly)
                {
                    _plog.StopWatcher();
                    runState |= SuppressionBaseHelper.SuppressMessagesFromLog(plogPath, analyzerArguments.Progress,
                        isUnrealEngineSolution, evaluationProjects, targetPath, solutionParser.AnalyzerOptions.FailLogsFilesDirectory, _settings);
                    return runState;
                }

                // Parse-projects mode writes the parsed project data and returns without analysis.
                if (analyzerArguments.ParseProjectsMode)
                {
                    _plog.StopWatcher();
                    var solutionPathForParseProjects = isTargetPathSolution ? targetPath : null;
                    runState |= StandaloneSolutionParser.ParseProjects(evaluationProjects, solutionPathForParseProjects, options.TargetConfiguration,
                        options.TargetPlatform);
                    return runState;
                }

                // Which C# count applies depends on whether a different version runs the C#
                // analysis.
                bool hasCsharpProjects = isSpecifiedPVSstVersion ? isCsharpProjects : isCsharpProjectsCurrentPvs;
                if (!isCppProjects && !hasCsharpProjects)
                {
                    if (!CancellationTokenSource.Token.IsCancellationRequested)
                    {
                        EVBENORLogger.LogError(AnalyzerResources.ErrorMessageNoProjectsInConfiguration);
                        // IncorrectConfiguration is added only when no other flag is set yet. A
                        // cancelled run adds nothing here.
                        if (runState == AnalysisRunState.Success)
                        {
                            runState |= AnalysisRunState.IncorrectConfiguration;
                        }
                    }
                }

                if (MSBuildUtils.TryGetVCPathExceptionMessage(out var errorMessage))
                {
                    EVBENORLogger.LogError(errorMessage);
                }

                // Passes each project path with its properties so suppression can refresh its
                // cross-project cache.
                if (solutionParser.HasTarget)
                {
                    SuppressionBaseHelper.RefreshInterProjectCache(solutionParser.AllProjectsToNeedAnalyzeAndProperties.Select(
                        (KeyValuePair<string, (bool, IDictionary<string, string>)> dictEntry) => (dictEntry.Key, dictEntry.Value.Item2)), targetPath);
                }

                if (LoggingSystemManager.Inited())
                {
                    // For each project, records its Reference, ProjectReference and
                    // PackageReference includes. Projects with tasks also get their per-project
                    // configuration and dotnet info.
                    foreach (var projectBox in projects)
                    {
                        var projectReferencesLogger = LoggingSystemManager.Get();
                        var projectReferencesEventBuilder = new LogEventBuilder<ProjectReferencesEvent>(() =>
                        {
                            return new ProjectReferencesEvent()
                            {
                                projectId = LoggingSystemUuidManager.GetUuidFor(projectBox.EvalProject),
                                references = projectBox.EvalProject.Items
                                    .Where(i => i.ItemType == "Reference" || i.ItemType == "ProjectReference" || i.ItemType == "PackageReference")
                                    .Select(i => i.EvaluatedInclude).ToList()
                            };
                        });
                        projectReferencesLogger.Log(ref projectReferencesEventBuilder);

                        if (projectBox is IProjectBoxWithTasks projectBoxWithTasks)
                        {
                            var projectOptions = options.WithProjectPVSRulesConfigs(projectBoxWithTasks);
                            var projectId = LoggingSystemUuidManager.GetUuidFor(projectBox.EvalProject);
                            var projectRulesConfig = projectOptions.GetAllMergedRulesConfigs();
                            var settings = SettingsUtils.GetLastLoadedSettings();
                            var analysisGroups = projectRulesConfig.GetGroupActivationStates();

                            var projectConfigurationLogger = LoggingSystemManager.Get();
                            var projectConfigurationEventBuilder = new LogEventBuilder<ProjectConfigurationEvent>(() =>
                            {
                                var configurationEvent = new ProjectConfigurationEvent() { projectId = projectId };
                                // The last configured timeout wins, and none gives 0. For example,
                                // timeouts of 30000 and 60000 yield 60000.
                                uint? analysisTimeout = projectRulesConfig.GetAnalysisTimeouts().Any()
                                    ? projectRulesConfig.GetAnalysisTimeouts().Last().TimeoutInMiliseconds
                                    : 0u;
                                configurationEvent.analysisTimeout = (int)analysisTimeout.Value;
                                configurationEvent.annotations = projectRulesConfig.GetUserAnnotationsPathsWithConfigType().Select(e => e.PathToUserAnnotations).ToList();
                                configurationEvent.categories = new ProjectConfigurationEvent.WarningsCategories()
                                {
                                    cpp_autosar = !settings.DisableAUTOSARAnalysis || analysisGroups.Any(e => e.AnalyzerGroup == AnalyzerType.AUTOSAR),
                                    cpp_cs = !settings.DisableCSAnalysis || analysisGroups.Any(e => e.AnalyzerGroup == AnalyzerType.Cs),
                                    cpp_ga = !settings.DisableGAAnalysis || analysisGroups.Any(e => e.AnalyzerGroup == AnalyzerType.Ga),
                                    cpp_misra = !settings.DisableMISRAAnalysis || analysisGroups.Any(e => e.AnalyzerGroup == AnalyzerType.Misra),
                                    cpp_op = !settings.DisableOPAnalysis || analysisGroups.Any(e => e.AnalyzerGroup == AnalyzerType.OP),
                                    cpp_owasp = !settings.DisableOWASPAnalysis || analysisGroups.Any(e => e.AnalyzerGroup == AnalyzerType.OWASP),
                                    cpp_x64 = !settings.Disable64BitAnalysis || analysisGroups.Any(e => e.AnalyzerGroup == AnalyzerType.X64),
                                    cs_ga = !settings.DisableGAAnalysisCs,
                                    cs_op = !settings.DisableOPAnalysisCs,
                                    cs_owasp = !settings.DisableOWASPAnalysisCs
                                };
                                configurationEvent.createBinaryLogs = projectOptions.CreateBinaryLogs;
                                configurationEvent.disabledRules = projectRulesConfig.GetRulesActivationStates().Where(e => !e.IsActive).Select(e => e.RuleCode).ToList();
                                configurationEvent.disableTemplateInstantiationCpp = settings.DisableTemplateInstantiationCpp;
                                configurationEvent.incrementalAnalysisMode = LoggingSystemTranslations.IncrementalAnalysisMode(projectOptions.IncrementalAnalysis);
                                configurationEvent.misra = new ProjectConfigurationEvent.Misra()
                                {
                                    cppVersion = LoggingSystemTranslations.MisraCppVersion(projectOptions.MisraCppVersion),
                                    cVersion = LoggingSystemTranslations.MisraCVersion(projectOptions.MisraCVersion)
                                };
                                configurationEvent.pathSettings = new ProjectConfigurationEvent.PathSettings()
                                {
                                    excluded = settings.PathMasks.Concat(settings.FileMasks).Concat(projectRulesConfig.GetExcludePaths().Select(e => e.ExcludePath)).ToList(),
                                    included = new List<string>(),
                                    isolatedDirs = new List<string>(),
                                    skipAnalysisFrom = new List<string>(),
                                    skipSettingsFrom = new List<string>()
                                };
                                configurationEvent.ruleConfigs = projectOptions.GetAllMergedRulesConfigs().PVSRulesConfigPaths
                                    .Select(e => new ProjectConfigurationEvent.RuleConfig() { filePath = e, priority = -1 }).ToList();
                                configurationEvent.securityRelatedIssues = projectOptions.SecurityRelatedIssues.Item1 || projectOptions.SecurityRelatedIssues.Item2;
                                configurationEvent.suppressFiles = SuppressionUtils.GetSuppressPaths(projectBox.EvalProject.FullPath,
                                    projectBox.EvalProject.GlobalProperties.ToDictionary(entry => entry.Key, entry => entry.Value), null, out bool _, null, null);
                                configurationEvent.suppressParsingError = projectRulesConfig.GetSuppressedCompilationErrorsItems().Any();
                                configurationEvent.targets.Add(new ProjectConfigurationEvent.Target()
                                {
                                    configuration = projectBox.EvalProject.GetPropertyValue("Configuration"),
                                    path = projectOptions.TargetPath,
                                    platform = projectBox.EvalProject.GetPropertyValue("Platform")
                                });
                                configurationEvent.useOldCppParser = settings.UseOldCppParser;
                                return configurationEvent;
                            });
                            projectConfigurationLogger.Log(ref projectConfigurationEventBuilder);

                            LogDotnetInfo(Path.GetDirectoryName(projectBox.EvalProject.FullPath), projectId);
                        }
                    }
                }

                // C++ intermodular analysis starts with its preanalysis stage (Intermodular). Everything else
                // starts directly at Analysis.
                var analysisStage = intermodularAnalysisCpp && isCppProjects ? AnalysisStage.Intermodular : AnalysisStage.Analysis;

                // Only warns about conflicting source-tree-root settings. The run continues.
                if (solutionParser.AnalyzerOptions.IgnoreSolutionDirectoryAsSourceTreeRoot)
                {
                    if (solutionParser.AnalyzerOptions.UseSolutionDirAsSourceTreeRoot || _settings.UseSolutionDirAsSourceTreeRoot)
                    {
                        EVBENORLogger.LogUniqueError(AnalyzerResources.OverlappingUseSolutionDirAsSourceTreeRootWithCMDArgument);
                    }
                }

                // Warns when a command-line sources root and the solution-dir rules-config flag
                // are both set. The run continues.
                if (!string.IsNullOrEmpty(analyzerArguments.DependencyCacheSourcesRoot) && solutionParser.AnalyzerOptions.UseSolutionDirAsDepCacheSourceTreeRoot)
                {
                    EVBENORLogger.LogUniqueError(String.Format(AnalyzerResources.OverlappingUseSolutionDirAsDepCacheSourceTreeRootWithCMDArgument,
                        "//V_SOLUTION_DIR_AS_SOURCE_TREE_ROOT", "dependencyCacheSourcesRoot", 'R'));
                }

                // AUTOSAR together with MISRA C++ 2023 ends the run with IncorrectArguments. In
                // stdout mode the message goes out as error code V020 so stdout consumers receive
                // it.
                if (solutionParser.AnalyzerOptions.IsAutosarUseWithMisraCpp2023())
                {
                    if (analyzerArguments.WriteToStdout)
                    {
                        var errorInfoWithMessageAboutAutosarAndMISRACpp2023Incompatibility = new ErrorInfo();
                        errorInfoWithMessageAboutAutosarAndMISRACpp2023Incompatibility.Message = Resources.AutosarAndMISRACpp2023;
                        errorInfoWithMessageAboutAutosarAndMISRACpp2023Incompatibility.ErrorCode = "V020";
                        progressReporter.WriteErrorInfoToStdout(errorInfoWithMessageAboutAutosarAndMISRACpp2023Incompatibility);
                    }
                    else
                    {
                        EVBENORLogger.LogUniqueError(Resources.AutosarAndMISRACpp2023);
                    }
                    var result = runState | AnalysisRunState.IncorrectArguments;
                    runState = result;
                    return result;
                }

				// Each static DependencyCache event turns a cache problem into a logged error
				// naming the project file. None of them changes runState.
				DependencyCache.RootPathUnresolved += (object sender, DependencyCache.RootPathUnresolvedEventArgs e) =>
				{
					EVBENORLogger.LogError(string.Format(AnalyzerResources.WarningMessageCacheWithoutRootPath, ((DependencyCache)sender).ProjectFileName, "dependencyCacheSourcesRoot"));
				};
				DependencyCache.LoadError += (object sender, DependencyCache.LoadErrorEventArgs e) =>
				{
					EVBENORLogger.LogError(string.Format(AnalyzerResources.ErrorMessageDepGraphLoadError, ((DependencyCache)sender).ProjectFileName, Environment.NewLine + e.Message));
				};
				DependencyCache.SaveError += (object sender, DependencyCache.SaveErrorEventArgs e) =>
				{
					EVBENORLogger.LogError(string.Format(AnalyzerResources.ErrorMessageDepGraphSaveError, ((DependencyCache)sender).ProjectFileName, Environment.NewLine + e.Message));
				};
				DependencyCache.MakeHashError += (object sender, DependencyCache.MakeHashErrorEventArgs e) =>
				{
					EVBENORLogger.LogError(string.Format(AnalyzerResources.WarningMessageCouldNotMakeHash, ((DependencyCache)sender).ProjectFileName, Environment.NewLine + e.Message));
				};

                // For the changed-files and source-files modes, each project's cache location is
                // validated. The first failing project ends the run with IncorrectArguments, and
                // only the two source-root results get a specific message.
                if (dependencyCacheMode == DependencyCacheMode.AnanlyzeChangedFiles || dependencyCacheMode == DependencyCacheMode.AnalyzeSourceFiles)
                {
                    foreach (var project in projectBoxesWithTasks)
                    {
						// Hashes are appended to the cache when modified-files analysis is on or
						// the options ask for it.
						bool appendHashToCache = options.AnalyzeModifiedFiles || options.AppendHashToCache;
						DependencyCache dependencyCache = new DependencyCache(project.Path, project.Tasks.Select(x => x.SourceFilePath).ToList(),
                            options.GetDependencyCachesRoot(project), options.GetDependencyCachesSourcesRoot(project), appendHashToCache,
                            options.AnalyzeModifiedFilesMode == DependencyCacheTrackingMode.PropertyHashes, false);
                        DependencyCache.ValidationResult validationResult = dependencyCache.ValidateFilePath();

                        switch (validationResult)
                        {
                            case DependencyCache.ValidationResult.DepCacheSourceRootNotSpecified:
                                EVBENORLogger.LogUniqueError(String.Format(AnalyzerResources.ErrorDepCacheSourceRootNotSpecified,
                                    "dependencyCacheSourcesRoot", 'R'));
                                break;

                            case DependencyCache.ValidationResult.DepCacheSourceRootNotCorrect:
                                EVBENORLogger.LogUniqueError(String.Format(AnalyzerResources.ErrorDepCacheSourceRootNotCorrect,
                                    "dependencyCacheSourcesRoot", 'R'));
                                break;
                        }

                        if (validationResult != DependencyCache.ValidationResult.Success)
                        {
                            runState |= AnalysisRunState.IncorrectArguments;
                            return runState;
                        }
                    }
                }

                EVBENORLogger.LogInfo("Starting analysis.");
                var intermodularAnalysisSourceFilesCount = 0;

                // The started event fires before the first analyzer runs.
                // TriggerOnAnalysisStartedIfNotCalled turns later calls into no-ops.
                if (isCppProjects)
                {
                    TriggerOnAnalysisStartedIfNotCalled(progressReporter, projectBoxesWithTasks, analysisStage);
                    // The last argument is true when filters are handed over together with a
                    // dependency cache. This matches the earlier choice not to pre-filter C++
                    // tasks in that case.
                    using (var analyzer = new BelraVex.ObmeRix.Cpp.CppAnalyzer(_settings, solutionParser.AnalyzerOptions,
                               CancellationTokenSource.Token, LicenseStatus, progressReporter, true,
                               sourceFilesFilters != null && dependencyCacheMode != DependencyCacheMode.NotUseCache))
                    {
                        // The current runState goes in so the analyzer sees earlier flags, and its
                        // result is ORed back.
                        runState |= analyzer.AnalyzeProjects(cppProjects, runState, sourceFilesFilters);

                        if (options.SonarQubeMode)
                        {
                            SonarQubeHelper.WriteSounarQubeData(cppProjects, analyzer.ProjectToPreprocessedFileDependencies, _settings.SourceTreeRoot, settingsWithLicensePath);
                        }
                    }
                }

                // C# runs in this process when the current version handles it. Otherwise a
                // subprocess of the requested version does, reporting its own stage and file count
                // through the event that feeds OnAnalysisStarted.
                if (isCsharpProjectsCurrentPvs)
                {
                    TriggerOnAnalysisStartedIfNotCalled(progressReporter, projectBoxesWithTasks, analysisStage);
                    var csAnalyzer = new DotNetAnalyzer(_settings, solutionParser.AnalyzerOptions, CancellationTokenSource.Token, LicenseStatus, progressReporter, true);
                    using (csAnalyzer)
                    {
                        runState |= csAnalyzer.AnalyzeProjects(csharpProjects, runState, logPerformance);

                        if (options.SonarQubeMode)
                        {
                            SonarQubeHelper.WriteSonarQubeData(csharpProjects, _settings.SourceTreeRoot, settingsWithLicensePath);
                        }
                    }
                }
                else if (isSpecifiedPVSstVersion && isCsharpProjects)
                {
                    using (var analyzer = new SubprocessAnalyzer(shortVersionFromPvsRuleConfig, pvsInstallPath, _settings, solutionParser.AnalyzerOptions,
                                                                 CancellationTokenSource.Token, progressReporter, args, exceptionMessage))
                    {
                        analyzer.FirstAnalysisProgressMessageRecievedFromSubprocess += (object sender, SubprocessAnalyzer.AnalysisStartedFromSubprocessEventArgs startedArgs) =>
                        {
                            OnAnalysisStarted(progressReporter,
                                projectBoxesWithTasks, startedArgs.AnalysisStage, startedArgs.SourceFileCount);
                        };
                        // Warnings returned by the subprocess go to stdout or the report through
                        // the same path as end-of-run warnings.
                        runState |= analyzer.AnalyzeProjects(solutionParser, runState, errorInfos =>
                            AppendAnalyzerWarningsAfterAllSourceFilesAnalyzed(errorInfos, progressReporter));
                        intermodularAnalysisSourceFilesCount += analyzer.CsharpTotalTasksFromObmeRixCmdExeSubprocess;
                    }
                }

                // Makes sure the started event fires even when no analyzer ran.
                TriggerOnAnalysisStartedIfNotCalled(progressReporter, projectBoxesWithTasks, analysisStage);
                // With a source-files list, counts what is left after filtering: the subprocess
                // total, C# tasks for analysis, and C++ tasks to be analyzed that are not
                // parse-only. A total of 0 means everything was filtered out, so the run ends
                // without writing a report.
                if(sourceFilesFilters != null)
                {
                    intermodularAnalysisSourceFilesCount += csharpProjects.Sum(p => p.TasksForAnalysisCount);
                    intermodularAnalysisSourceFilesCount += cppProjects.Sum(p => p.Tasks.Count(t => t.ToBeAnalyzed && !t.ParseOnly));

                    if (intermodularAnalysisSourceFilesCount == 0)
                    {
                        EVBENORLogger.LogInfo(AnalyzerResources.ErrorMessageAllFilesFilteredOut);
                        return runState;
                    }
                }
            }

            // Drains solution-level errors that no unit handler has picked up yet.
            AppendAnalyzerWarningsAfterAllSourceFilesAnalyzed(AnalysisResults.RetrieveSolutionErrors(), progressReporter);

            if (!writeToStdout)
            {
                // The report file is written only when output is not streamed to stdout.
                // AnalyzeAndSuppress passes true as the last argument.
                runState |= _plog.WritePlog(plogPath,
                    targetPath,
                    targetSubDirPath,
                    analyzerArguments.SuppressAllMessages == AnalyzerArguments.SuppressAllSwitches.AnalyzeAndSuppress);

                EVBENORLogger.LogInfo(Resources.AnalyzerReportSavedToFile, PathUtils.NormalizePath(plogPath));
            }

            // Suppress-file changes gathered during the run are saved after the report.
            SuppressionBaseHelper.SaveAllChanges();

            // Temporary incremental files are deleted only in Analyze mode and only when
            // intermediate files are to be removed.
            if (options.IncrementalAnalysis == IncrementalAnalysisMode.Analyze && _settings.RemoveIntermediateFiles)
            {
                IncrementalAnalysisManager.DeleteTemporaryFiles();
            }

            SuppressionBaseHelper.ClearProjectNamesToSuppressPaths();

            // Any suppression error during the run adds SuppressionError to the returned flags.
            if (SuppressionBaseHelper.ErrorWasEncountered)
            {
                runState |= AnalysisRunState.SuppressionError;
            }

            return runState;
		}

        private static string GetFullTargetPath(string path)
        {
            // A relative path is joined to the current directory, and a rooted path is returned
            // unchanged.
            return !Path.IsPathRooted(path) ? Path.Combine(Environment.CurrentDirectory, path) : path;
        }

        private static void PrintMassageAboutBinaryLogs()
        {
            EVBENORLogger.LogInfo(AnalyzerResources.MSBuildBinaryLogsGenerated + ": '" + MSBuildUtils.DirectoryForBinaryLogs + "'");
        }

        private static string GetTempLicensePath()
        {
            // Only the name is random. No file is created here.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Returns true when the first argument selected a verb mode that ran, with that mode's
        /// result in exitCode. Otherwise it returns false and the normal analyzer parsing follows.
        /// </summary>
        private static bool ProcessVerboseParserMode(string[] args, out int exitCode)
        {
            var parser = new CommandLine.Parser((parsingSettings) =>
            {
                // The verbs' help (GetUsage(verb)) is empty, so nothing is written.
                parsingSettings.HelpWriter = null;
                // This parser is strict: case-sensitive and rejecting unknown arguments. It
                // differs from ParseArguments below.
                parsingSettings.CaseSensitive = true;
                parsingSettings.IgnoreUnknownArguments = false;
            });

            var specialModeExitCode = 0;
            var isVerboseModeExecuted = true;
            using (parser)
            {
                // verbResult is a Parsed<object> only when verb parsing succeeded. Otherwise the
                // instance passed below is null.
                var verbResult = parser.ParseArguments(args, AdditionalWorkingModesParser.Verbs);
                ((Action<string, object>)((argName, argInstance) =>
                    {
                        // The switch uses the raw first argument, not the parse result. A
                        // recognised verb whose options failed to parse still runs with a null
                        // instance, and the launch method re-parses to report the error. With no
                        // arguments the key is null and the default branch applies.
                        switch (argName)
                        {
                            case "credentials":
                                specialModeExitCode = (int)LaunchCredentialsMode(argInstance as CredentialsArguments, args);
                                break;
                            case "suppression":
                                specialModeExitCode = (int)LaunchSuppressionMode(argInstance as SuppressionArguments, args);
                                break;
                            default:
                                isVerboseModeExecuted = false;
                                break;
                        }
                    }))(args.FirstOrDefault(), (verbResult as CommandLine.Parsed<object>)?.Value);
            }

            exitCode = specialModeExitCode;
            return isVerboseModeExecuted;
        }

        /// <summary>
        /// A null instance means verb parsing failed, so the arguments are parsed again to throw
        /// with the usage text. Credential aliases are merged: Username falls back to UserName, and
        /// SerialNumber falls back to LicenseKey.
        /// </summary>
        private static CredentialsRunState LaunchCredentialsMode(CredentialsArguments argsInstance, string[] args)
        {
            CredentialsRunState runState = CredentialsRunState.Success;

            try
            {
                if (EnvironmentUtils.IsWindows)
                {
                    SettingsSpecific.OnSettingsContainsNonValidLicense += (object sender, SettingsUtils.SettingsContainsNonValidLicenseEventArgs e) =>
                    {
                        EVBENORLogger.LogInfo(String.Format(AnalyzerResources.InfoSpecifiedSettingsContainsNonValidLicenseData, e.SpecifiedSettingsPath, e.DefaultSettingsPath));
                    };
                }

                var options = argsInstance ?? ParseArguments<CredentialsArguments, CredentialsRunState>(args,
                    CredentialsRunState.IncorrectArguments);

                ValidatePathArgument(options.Settings, "settings", CredentialsRunState.IncorrectArguments);

                options.Username = string.IsNullOrWhiteSpace(options.Username) ? options.UserName : options.Username;
                options.SerialNumber = string.IsNullOrWhiteSpace(options.SerialNumber) ? options.LicenseKey : options.SerialNumber;

                // Both a name and a key are required unless only license information is requested.
                if (string.IsNullOrWhiteSpace(options.Username) || string.IsNullOrWhiteSpace(options.SerialNumber))
                {
                    if (!options.LicenseInfo)
                    {
                        throw new CommandlineArgumentException<CredentialsRunState>(AnalyzerResources.ErrorMessageIncorrectArguments + Environment.NewLine
                            + Environment.NewLine + options.GetUsage(), CredentialsRunState.IncorrectArguments);
                    }
                }

                ApplicationSettings settings = null;
                // Settings come from the given path or the default path. A missing file produces
                // fresh settings for the current version rather than an error.
                string settingsPath = options.Settings ?? EnvironmentUtilsSpecific.GetDefaultSettingsPath();
                if (File.Exists(settingsPath))
                {
                    SettingsSpecific.LoadSettings(settingsPath, ref settings);
                }
                else
                {
                    settings = new ApplicationSettings(EnvironmentUtils.GetShortCurrentVersion());
                }

                // License-info mode only reports the license and returns, leaving the settings
                // unchanged.
                if (options.LicenseInfo)
                {
                    return LicenseUtils.LicenseInfoMode(settings, settingsPath);
                }

                settings.UserName = options.Username;
                settings.SerialNumber = options.SerialNumber;

                // The license type is derived from the new credentials. UnknownLicenseType means
                // they were rejected, and nothing is saved.
                LicenseInfoExtensions.GetLicenseInfo(out var licenseExpirationDate, out string issuingAuthorityName, out LicenseInfoExtensions.LicenseTypes licenseType, out string validactivatedAt, settings);

                if (licenseType == LicenseInfoExtensions.LicenseTypes.UnknownLicenseType)
                {
                    runState = CredentialsRunState.IncorrectLicenseInfo;

                    List<string> incorrectArguments;
                    // Extra tokens after the user-name value are reported as invalid arguments;
                    // otherwise a general not-saved message is logged.
                    if (TryGetExtraUserNameArguments(out incorrectArguments, args))
                    {
                        EVBENORLogger.LogError(string.Format(incorrectArguments.Count > 1 ? AnalyzerResources.InvalidCommandLineArguments
                                                         : AnalyzerResources.InvalidCommandLineArgument,
                                                         string.Join(", ", incorrectArguments)));
                    }
                    else
                    {
                        EVBENORLogger.LogError(AnalyzerResources.CredentialsWerentSave);
                    }
                }
                else
                {
                    SettingsUtils.SaveSettings(settingsPath, settings);
                    EVBENORLogger.LogInfo(string.Format(AnalyzerResources.LicenseInformationSuccessfullyWrittenToFile, settingsPath));
                }
            }
            catch (CommandlineArgumentException<CredentialsRunState> ex)
            {
                runState = ex.ExitCode;
                EVBENORLogger.LogError(ex.Message);
                return runState;
            }
            catch (TargetInvocationException tie)
            {
                var ex = tie.InnerException as InvalidOperationException;
                if (ex != null && ex.Message.Contains("FIPS"))
                {
                    EVBENORLogger.LogError(Resources.EnabledFIPSSecurityPolicy, ex.Message);
                }
                else
                {
                    throw;
                }
                return CredentialsRunState.GeneralException;
            }
            catch (Exception ex)
            {
                runState = CredentialsRunState.GeneralException;
                // Uses the same exact-type rule as Run, with ArgumentException also treated as
                // expected.
                Type[] defaultExceptionTypes = new[] {typeof(SettingsLoadException), typeof(IOException), typeof(UnauthorizedAccessException), typeof(ArgumentException)};
                var isDefaultException = defaultExceptionTypes.Any(expectedExType => expectedExType == ex.GetType());
                EVBENORLogger.LogError(ex, !isDefaultException);
            }

            return runState;
        }
		/// <summary>
		/// Logs "dotnet --info" output from cwd, tagged with id and the resolved dotnet path. Any
		/// failure running the command leaves the output empty. Output lines are split on the
		/// platform newline with empty lines dropped.
		/// </summary>
		public static void LogDotnetInfo ( string cwd, string id ) {
			var dotnetPath = ProcessUtils.GetFullExePath("dotnet", new Dictionary<string, string>(), cwd);
			string dotnetOutput = String.Empty;
			try {
				dotnetOutput = ProcessRunner.Run("dotnet","--info", cwd).Output;
			} catch {
				dotnetOutput = String.Empty;
			}

			var logger = LoggingSystemManager.Get();
			var dotnetInfoBuilder = new LogEventBuilder<CsDotnetInfo>(() => {
				var dotnet = new CsDotnetInfo();
				dotnet.target = id;
				dotnet.cwd = cwd;
				dotnet.filePath = dotnetPath;
				dotnet.info = dotnetOutput.Split(new[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries).ToList();
				return dotnet; });
			logger.Log(ref dotnetInfoBuilder);
		}

        /// <summary>
        /// Warns once for each supplied argument that the chosen suppression mode ignores,
        /// optionally framed by blank lines. markAsPrimary is ignored in UnSuppress,
        /// FilterFromSuppress, CountSuppressedMessages, UpdateSuppressFiles and
        /// SortSuppressedMessages. suppressFilePattern is ignored in the last four. groups,
        /// errorCodes and files are ignored in those four and CreateEmptySuppressFiles.
        /// analyzerReport is ignored only in CreateEmptySuppressFiles. Suppress mode triggers none.
        /// </summary>
        private static void LogWarningMessageArgumentsNoUsingInMode(SuppressionArguments suppressionArguments, bool separateLoggedInfoWithNewLine = true)
        {
            switch (suppressionArguments.Mode)
            {
                case SuppressionArguments.SuppresionMode.UnSuppress:
                case SuppressionArguments.SuppresionMode.FilterFromSuppress:
                case SuppressionArguments.SuppresionMode.CountSuppressedMessages:
                case SuppressionArguments.SuppresionMode.UpdateSuppressFiles:
                case SuppressionArguments.SuppresionMode.SortSuppressedMessages:

					if (suppressionArguments.MarkAsPrimary)
					{
						if (separateLoggedInfoWithNewLine)
						{
							EVBENORLogger.LogInfoNewLine();
						}
						EVBENORLogger.LogInfo(Resources.SuppressionFilterArgumentWillBeIgnored, "markAsPrimary", 'M',
						suppressionArguments.Mode);
						if (separateLoggedInfoWithNewLine)
						{
							EVBENORLogger.LogInfoNewLine();
						}
					}
                    break;
            }

            // A mode can fall into several of these switches, so one run may log several warnings.
            switch (suppressionArguments.Mode)
            {
                case SuppressionArguments.SuppresionMode.FilterFromSuppress:
                case SuppressionArguments.SuppresionMode.CountSuppressedMessages:
                case SuppressionArguments.SuppresionMode.UpdateSuppressFiles:
                case SuppressionArguments.SuppresionMode.SortSuppressedMessages:

					if (!string.IsNullOrWhiteSpace(suppressionArguments.SuppressFilePattern))
					{
						if (separateLoggedInfoWithNewLine)
						{
							EVBENORLogger.LogInfoNewLine();
						}
						EVBENORLogger.LogInfo(Resources.SuppressionFilterArgumentWillBeIgnored, "suppressFilePattern", 'P',
                        suppressionArguments.Mode);
						if (separateLoggedInfoWithNewLine)
						{
							EVBENORLogger.LogInfoNewLine();
						}
					}
                    break;
            }

            switch (suppressionArguments.Mode)
            {
                case SuppressionArguments.SuppresionMode.CreateEmptySuppressFiles:
                case SuppressionArguments.SuppresionMode.FilterFromSuppress:
                case SuppressionArguments.SuppresionMode.CountSuppressedMessages:
                case SuppressionArguments.SuppresionMode.UpdateSuppressFiles:
                case SuppressionArguments.SuppresionMode.SortSuppressedMessages:

					// The null-conditional with == true treats a null list like an empty one, so
					// nothing is logged.
					if (suppressionArguments.Groups?.Any() == true)
					{
						if (separateLoggedInfoWithNewLine)
						{
							EVBENORLogger.LogInfoNewLine();
						}
						EVBENORLogger.LogInfo(Resources.SuppressionFilterArgumentWillBeIgnored, "groups", 'g',
                        suppressionArguments.Mode);
						if (separateLoggedInfoWithNewLine)
						{
							EVBENORLogger.LogInfoNewLine();
						}
					}
						
					if (suppressionArguments.ErrorCodes?.Any() == true)
					{
						if (separateLoggedInfoWithNewLine)
						{
							EVBENORLogger.LogInfoNewLine();
						}
						EVBENORLogger.LogInfo(Resources.SuppressionFilterArgumentWillBeIgnored, "errorCodes", 'E',
                        suppressionArguments.Mode);
						if (separateLoggedInfoWithNewLine)
						{
							EVBENORLogger.LogInfoNewLine();
						}
					}

					if (suppressionArguments.Files?.Any() == true)
					{
						if (separateLoggedInfoWithNewLine)
						{
							EVBENORLogger.LogInfoNewLine();
						}
						EVBENORLogger.LogInfo(Resources.SuppressionFilterArgumentWillBeIgnored, "files", 'f',
                        suppressionArguments.Mode);
						if (separateLoggedInfoWithNewLine)
						{
							EVBENORLogger.LogInfoNewLine();
						}
					}
                    break;
            }

            switch (suppressionArguments.Mode)
            {
                case SuppressionArguments.SuppresionMode.CreateEmptySuppressFiles:

					if (!string.IsNullOrWhiteSpace(suppressionArguments.AnalyzerReport))
					{
						if (separateLoggedInfoWithNewLine)
						{
							EVBENORLogger.LogInfoNewLine();
						}
						EVBENORLogger.LogInfo(Resources.SuppressionFilterArgumentWillBeIgnored, "analyzerReport", 'R',
                        suppressionArguments.Mode);
						if (separateLoggedInfoWithNewLine)
						{
							EVBENORLogger.LogInfoNewLine();
						}
					}
							
                    break;
            }
        }

        /// <summary>
        /// Steps in order: validate arguments, reject a project of the Utils.IsUnrealEngineProject
        /// kind, load settings, check the report for report-based modes, check suppress files, warn
        /// about ignored arguments, set up MSBuild, require an enterprise license, parse, dispatch
        /// on the mode, then rewrite modified project files and list what changed.
        /// </summary>
        private static AnalysisRunState LaunchSuppressionMode(SuppressionArguments argsInstance, string[] args)
        {
            AnalysisRunState runState = AnalysisRunState.Success;
            var suppressionParameters = argsInstance ?? ParseArguments<SuppressionArguments, AnalysisRunState>(args, AnalysisRunState.IncorrectArguments);

            ValidateSuppressionArguments(suppressionParameters);

            if (Utils.IsUnrealEngineProject(suppressionParameters.Target))
            {
                EVBENORLogger.LogInfo(Utils.GetObmeRixNotSuppportAnalysisUEProjectsCmdMessage());
                return AnalysisRunState.InvalidSolutionOrProject;
            }

            if (EnvironmentUtils.IsWindows)
            {
                SettingsSpecific.OnSettingsContainsNonValidLicense += (object sender, SettingsUtils.SettingsContainsNonValidLicenseEventArgs e) =>
                {
                    EVBENORLogger.LogInfo(String.Format(AnalyzerResources.InfoSpecifiedSettingsContainsNonValidLicenseData, e.SpecifiedSettingsPath, e.DefaultSettingsPath));
                };
            }

            var licFilePath = GetTempLicensePath();
            // Writes a temp license file the same way as the main path. The path of the settings
            // holding the license is discarded.
            suppressionParameters.SettingsPath = ProcessSettings(suppressionParameters.SettingsPath, suppressionParameters.SourceTreeRoot, licFilePath, out string _);

            switch (suppressionParameters.Mode)
            {
                case SuppressionArguments.SuppresionMode.Suppress:
                case SuppressionArguments.SuppresionMode.UnSuppress:
                case SuppressionArguments.SuppresionMode.FilterFromSuppress:
                case SuppressionArguments.SuppresionMode.UpdateSuppressFiles:

					// Suppress, UnSuppress, FilterFromSuppress and UpdateSuppressFiles need an
					// existing report given with -R.
					CheckAnalyzerReportArgument(suppressionParameters.AnalyzerReport);
                    break;
            }

            // Suppress files must already exist in every mode except Suppress.
            CheckSuppressFiles(suppressionParameters.Mode != SuppressionArguments.SuppresionMode.Suppress,
                suppressionParameters.SuppressFilePath.ToArray());

            LogWarningMessageArgumentsNoUsingInMode(suppressionParameters, true);

            InitializeMSBuildEnvironment();
            BuildToolsUtils.InitializeBuildToolsEnvironment(suppressionParameters.LogCompilerErrors);

            LicenseStatus = new LicenseInfo();
            // Loaded without the diagnostic flag. Any valid license passes this check, but only an
            // enterprise license passes the next one.
            LicenseStatus.Reload(_settings, null, null,false);

            if (!LicenseUtils.CheckLicense(LicenseStatus, false, out _, false))
            {
                return AnalysisRunState.IncorrectLicense;
            }

            if (LicenseStatus.LicenseType != LicenseInfoExtensions.LicenseTypes.EnterpriseLicense)
            {
                EVBENORLogger.LogError(Resources.SuppressionModeNonEnterpriseLicenseRestrictionMessage, "suppression");
                return runState | AnalysisRunState.IncorrectLicense;
            }

            var target = suppressionParameters.Target;

			var analyzerOptionsFactory = new AnalyzerOptionsFactory(message => AnalysisResults.AppendSolutionError(0, string.Empty, message,
			                                                                                						string.Empty, string.Empty));

			// Suppression runs pass disableDiag as true and leave intermodular analysis,
			// modified-files analysis, benchmarking, performance logging, binary logs and project
			// references off.
			var options = analyzerOptionsFactory.Get(suppressionParameters.Configuration, suppressionParameters.Platform, target, false,
                suppressionParameters.LogCompilerErrors, _settings, licFilePath, suppressionParameters.FailLogsFilesDirectory,
                suppressionParameters.Progress, false, false, true,
                false, false, false, false, null, suppressionParameters.MSBuildProperties);

            SuppressionBaseHelper.Init(options.AnalyzerThreadsCount);

            var targetDirPath = string.Empty;
            Dictionary<string, (string, Encoding)> projectPathsToRawXmlWithEncoding = null;
            IEnumerable<string> modifiedSuppressFiles = Enumerable.Empty<string>();
            IReadOnlyCollection<IProjectBox> projects = new List<IProjectBox>();
            var solutionParser = new SolutionParser(_settings, options, CancellationTokenSource.Token, new ProgressReporter(options.DisplayProgress, false, false), LicenseStatus, MSBuildUtils.CreateProjectCollection(), false);
            using (solutionParser)
            {
                var isUnrealEngineSolution = Utils.IsUnrealEngineSolution(target);
                // The parser's out value fills targetDirPath, which the filter mode later passes
                // to WritePlog like targetSubDirPath in the main path.
                if (!isUnrealEngineSolution)
                {
                    runState |= solutionParser.ParseSolution(target, out var parsedProjects, out targetDirPath, null);
                    projects = parsedProjects;
                }

                var evaluationProjects = projects.OfType<EvaluationProjectBox>().ToList();

                SuppressionBaseHelper.ProjectCollection = solutionParser.ProjectCollection;
                SuppressionBaseHelper.SuppressFileFromFlagPath = suppressionParameters.SuppressFilePath;

                var plogPath = suppressionParameters.AnalyzerReport;
                // Each mode ORs its result into runState. CreateEmptySuppressFiles, Suppress and
                // UnSuppress report modified project XML and suppress files through out
                // parameters, while UpdateSuppressFiles reports only suppress files.
                switch (suppressionParameters.Mode)
                {
                    case SuppressionArguments.SuppresionMode.CreateEmptySuppressFiles:
                        runState |= SuppressionBaseHelper.AddEmptySuppressFilesItemsToProjectsFiles(target, suppressionParameters.Progress, isUnrealEngineSolution, suppressionParameters.MarkAsPrimary,
                            evaluationProjects, suppressionParameters.SuppressFilePattern, out projectPathsToRawXmlWithEncoding, out modifiedSuppressFiles);
                        break;

                    case SuppressionArguments.SuppresionMode.Suppress:
                    case SuppressionArguments.SuppresionMode.UnSuppress:
                        runState |= SuppressionBaseHelper.AddToOrRemoveFromMessagesFromSuppressFiles(plogPath, suppressionParameters.Progress, isUnrealEngineSolution, suppressionParameters.MarkAsPrimary, evaluationProjects, target,
                            _settings, solutionParser.AnalyzerOptions.FailLogsFilesDirectory, suppressionParameters.Mode == SuppressionArguments.SuppresionMode.Suppress, suppressionParameters.Groups,
                            suppressionParameters.ErrorCodes, suppressionParameters.Files, suppressionParameters.SuppressFilePattern, out projectPathsToRawXmlWithEncoding, out modifiedSuppressFiles, options.UseSolutionDirAsSourceTreeRoot);
                        break;

                    case SuppressionArguments.SuppresionMode.FilterFromSuppress:
                        runState |= SuppressionBaseHelper.FilterMessagesFromSuppress(plogPath, suppressionParameters.Progress, evaluationProjects, out var errorInfosFromSuppressFilterMode,
                            isUnrealEngineSolution, target, solutionParser.AnalyzerOptions.FailLogsFilesDirectory, _settings);

                        // The filtered report is written only if every step so far succeeded. The
                        // messages that passed the filter are added to a new report, which is
                        // saved to the path from GetFilteredReportPath.
                        if (runState == AnalysisRunState.Success)
                        {
                            _plog = Plog.Create(plogPath, _settings, CancellationTokenSource.Token);
                            _plog.StopWatcher();
                            _plog.AddErrors(errorInfosFromSuppressFilterMode);

                            var filteredReportPath = SuppressionBaseHelper.GetFilteredReportPath(plogPath);

							_plog.WritePlog(filteredReportPath, target, targetDirPath, false);

                            EVBENORLogger.LogInfo(AnalyzerResources.FilteringResultIsWrittenToFile, filteredReportPath);
                        }

                        break;

                    case SuppressionArguments.SuppresionMode.UpdateSuppressFiles:
                        runState |= SuppressionBaseHelper.UpdateSuppressMessages(plogPath, suppressionParameters.Progress, isUnrealEngineSolution, evaluationProjects, target,
                            _settings, solutionParser.AnalyzerOptions.FailLogsFilesDirectory, out modifiedSuppressFiles);

                        EVBENORLogger.LogInfo(runState == AnalysisRunState.Success ? Resources.AllSuppressFilesUpdated : Resources.ErrorUpdateSuppressFiles);

                            break;

                    case SuppressionArguments.SuppresionMode.CountSuppressedMessages:
                        runState |= SuppressionBaseHelper.GetCountSuppressedMessages(plogPath, suppressionParameters.Progress, isUnrealEngineSolution, evaluationProjects, target,
                            _settings, solutionParser.AnalyzerOptions.FailLogsFilesDirectory, out var suppressedDiagsCount, out var suppressionDiagsFromReportCount);

                        EVBENORLogger.LogInfo(Resources.TotalNumberSuppressedMessages, suppressedDiagsCount);

                        // The count found in the report is shown only when a report was given.
                        if (!string.IsNullOrWhiteSpace(plogPath))
                        {
                            EVBENORLogger.LogInfo(Resources.TotalNumberSuppressedMessagesInLog, suppressionDiagsFromReportCount);
                        }
                        break;

					case SuppressionArguments.SuppresionMode.SortSuppressedMessages:
						runState |= SuppressionBaseHelper.SortSuppressedMessages(isUnrealEngineSolution, suppressionParameters.Progress, evaluationProjects, target);

						EVBENORLogger.LogInfo(runState == AnalysisRunState.Success ? Resources.AllSuppressFilesSort : Resources.ErrorUpdateSuppressFiles);
						break;

				}
            }

            // Runs after the parser's using block, so the project XML is rewritten only after the
            // parser is disposed.
            UnloadAndSaveModifiedMsBuildProjects(ref solutionParser, ref projects, projectPathsToRawXmlWithEncoding);

            // A null dictionary, as in modes that change no project, becomes an empty sequence.
            var modifiedProjectsPaths = projectPathsToRawXmlWithEncoding?.Keys ?? Enumerable.Empty<string>();

            if (modifiedSuppressFiles == null)
            {
                modifiedSuppressFiles = Enumerable.Empty<string>();
            }

            if (suppressionParameters.Progress)
            {
                SuppressionBaseHelper.LogModifiedProjectFiles(modifiedProjectsPaths);
                SuppressionBaseHelper.LogModifiedSuppressFiles(modifiedSuppressFiles);
            }

            var pathForLogModifiedFiles = suppressionParameters.LogForModifiedFiles;

            // Writes the modified project and suppress file paths one per line, with duplicates
            // removed by the OS-dependent path comparison. No file is created when nothing
            // changed.
            if (!string.IsNullOrWhiteSpace(pathForLogModifiedFiles))
            {
                var modifiedResultFiles = modifiedProjectsPaths.Concat(modifiedSuppressFiles)
                                                               .Distinct(EnvironmentUtils.OSDependentPathComparer);

                if (modifiedResultFiles.Any())
                {
                    File.WriteAllLines(pathForLogModifiedFiles, modifiedResultFiles);
                }
            }

            return runState;
        }

        /// <summary>
        /// Drops the caller's parser and project references, clears MSBuild's lock map and forces a
        /// blocking collection of all generations before any file is written. Each modified
        /// project's raw XML is then written with its original encoding, and a failed write is
        /// logged without stopping the others.
        /// </summary>
        private static void UnloadAndSaveModifiedMsBuildProjects(ref SolutionParser solutionParser, ref IReadOnlyCollection<IProjectBox> projects,
                                                                 Dictionary<string, (string, Encoding)> projectPathsToRawXmlWithEncoding)
        {
            solutionParser = null;

            projects = null;

            MSBuildUtils.ClearProjectCollectionLockMap();
            GC.Collect(2, GCCollectionMode.Forced, true);

            var modifiedMsBuildProjects = projectPathsToRawXmlWithEncoding?.Keys ?? Enumerable.Empty<string>();

			foreach (var projectPath in modifiedMsBuildProjects)
			{
				try
				{
					var (rawXml, encoding) = projectPathsToRawXmlWithEncoding[projectPath];
					File.WriteAllText(projectPath, rawXml, encoding);
				}
				catch (Exception ex)
				{
					EVBENORLogger.LogError(ex, false);
				}
			}
		}

        private static void ApplySourceFileFilters(SourceFilesFilters sourceFilesFilters, IEnumerable<IProjectBoxWithTasks> projects)
        {
            // The second argument is false in every call made from this class.
            sourceFilesFilters.Filter(projects, false);
        }

        /// <summary>
        /// When the sender is an AppDomain, its friendly name goes into the message prefix. An
        /// exception object that is not an Exception is not logged.
        /// </summary>
        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            var sourceDomain = sender as AppDomain;
            var messagePrefix = string.Empty;

            if (sourceDomain != null)
            {
                messagePrefix = String.Format(Resources.UnhandledExceptionInAnotherAppDomain, sourceDomain.FriendlyName);
            }

            var ex = e.ExceptionObject as Exception;

            if (ex != null)
            {
                EVBENORLogger.LogError(ex, messagePrefix);
            }
        }

        /// <summary>
        /// Processes settings from file, if it was specified.
        /// </summary>
        /// <param name="settingsPath">Path to settings xml.</param>
        /// <returns>Specified or Default path to settings.xml file.</returns>
        private static string ProcessSettings(string settingsPath, string sourceTreeRoot, string licFilePath, out string settingWithLicensePath, string targetPath = null)
        {
            // Checking settings and loading from file.
            if (!string.IsNullOrWhiteSpace(settingsPath))
            {
                // An explicit settings path must exist. A missing default file is instead created
                // with defaults for the current version and then used.
                if (!File.Exists(settingsPath))
                {
                    throw new CommandlineArgumentException<AnalysisRunState>(String.Format(AnalyzerResources.ErrorMessageCouldNotFindSettingsFile,
                        settingsPath), AnalysisRunState.FileNotFound);
                }
            }
            else
            {
                settingsPath = EnvironmentUtilsSpecific.GetDefaultSettingsPath();

                if (!File.Exists(settingsPath))
                {
                    SettingsUtils.SaveSettings(settingsPath, new ApplicationSettings(EnvironmentUtils.GetShortCurrentVersion()));
                }

                EVBENORLogger.LogInfo(Resources.SettingsUsingDefaultFile, settingsPath);
            }

            // Loading settings to object.
            SettingsSpecific.LoadSettings(settingsPath, ref _settings, out settingWithLicensePath);
            EnvironmentUtilsSpecific.GetEVBENORStudioExePath(_settings);

            if (!string.IsNullOrWhiteSpace(sourceTreeRoot))
            {
                // A source tree root from the command line overrides the loaded setting.
                _settings.SourceTreeRoot = sourceTreeRoot;
            }

            if (EnvironmentUtils.IsWindows)
            {
                // The license file at the temp path is written only on Windows.
                _settings.GenerateLicFile(licFilePath);
            }

			// The target's rules config gets the last chance to change the settings, after the
			// command-line override above.
			PVSRulesConfigUtils.ChangeSettings(targetPath, ref _settings, ref _settinsSwithcer);

            return settingsPath;
        }

        /// <summary>
        /// Passing null removes the variable from this process's environment only; the machine and
        /// user environments are untouched.
        /// </summary>
        private static void InitializeMSBuildEnvironment()
        {
            // This is need to prevent MSBuild of using most recent version.
            Environment.SetEnvironmentVariable("MSBUILDTREATALLTOOLSVERSIONSASCURRENT", null, EnvironmentVariableTarget.Process);
        }

        /// <summary>
        /// Blank input passes. Otherwise the first invalid character is reported with a 1-based
        /// ordinal; for example, a NUL at index 2 passes 3 to GetOrdinal. isFileName switches to
        /// the stricter set of invalid file-name characters.
        /// </summary>
        private static void ValidatePathArgument<TRunState>(string stringToValidate, string argName, TRunState onFailureRunState, bool isFileName = false)
            where TRunState : struct, Enum, IConvertible
        {
            if (!string.IsNullOrWhiteSpace(stringToValidate))
            {
                var invalidChars = isFileName ? Path.GetInvalidFileNameChars() : Path.GetInvalidPathChars();
                int idx = stringToValidate.IndexOfAny(invalidChars);

                if (idx >= 0)
                {
                    throw new CommandlineArgumentException<TRunState>(String.Format(Resources.InvalidCharsInPath
                        + " Check the {1} character of the '{2}' parameter.", stringToValidate,
                        EnvironmentUtils.GetOrdinal((ulong)idx + 1), argName), onFailureRunState);
                }
            }
        }

        /// <summary>
        /// Each path is checked on its own, so the reported position is relative to that entry. A
        /// null list passes.
        /// </summary>
        private static void ValidatePathArgument<TRunState>(IEnumerable<string> pathList, string argsName, TRunState onFailureRunState)
            where TRunState : struct, Enum, IConvertible
        {
            if (pathList != null)
            {
                pathList.ToList().ForEach(path => ValidatePathArgument(path, argsName, onFailureRunState));
            }
        }

        private static void ValidateArguments<TRunState>(AnalyzerArguments analyzerArguments, TRunState onFailureRunState)
            where TRunState : struct, Enum, IConvertible
        {
            ValidatePathArgument(analyzerArguments.FilePath, "target", onFailureRunState);
            ValidatePathArgument(analyzerArguments.SettingsPath, "settings", onFailureRunState);
            ValidatePathArgument(analyzerArguments.PlogPath, "output", onFailureRunState);
            ValidatePathArgument(analyzerArguments.SourceTreeRoot, "sourceTreeRoot", onFailureRunState);
            ValidatePathArgument(analyzerArguments.EVBENORRulesConfigPath, "rulesConfig", onFailureRunState);
            ValidatePathArgument(analyzerArguments.SourceFilesPath, "sourceFiles", onFailureRunState);
            ValidatePathArgument(analyzerArguments.SuppressFilePath, "useSuppressFile", onFailureRunState);
            ValidatePathArgument(analyzerArguments.FailLogsFilesDirectory, "failLogsFilesDirectory", onFailureRunState);
            ValidatePathArgument(analyzerArguments.DependencyCachesRoot, "dependencyRoot", onFailureRunState);
            ValidatePathArgument(analyzerArguments.DependencyCacheSourcesRoot, "dependencyCacheSourcesRoot", onFailureRunState);

            // Produces the four option names as a quoted, comma-separated list of '--name' entries
            // for the two messages below.
            var additionalOptionsString = "'--" + string.Join("', '--", new[] { "sourceFiles",
                "regenerateDependencyCache", "regenerateDependencyCacheWithoutAnalysis",
                "analyzeModifiedFiles" }) + "'";
            // A dependency caches root is only accepted together with one of those four options.
            // The sources root check below follows the same rule.
            if (!string.IsNullOrWhiteSpace(analyzerArguments.DependencyCachesRoot) && string.IsNullOrWhiteSpace(analyzerArguments.SourceFilesPath)
                && !analyzerArguments.RegenerateDependencyCache && !analyzerArguments.RegenerateDependencyCacheWithoutAnalysis
                && !analyzerArguments.AnalyzeModifiedFiles)
            {
                throw new CommandlineArgumentException<TRunState>(
                    String.Format(Resources.ErrorMessageOneCmdArgumentShouldBeUsedWithOneOfAnother,
                        "dependencyRoot",
                        additionalOptionsString), onFailureRunState);
            }
            if (!string.IsNullOrWhiteSpace(analyzerArguments.DependencyCacheSourcesRoot) && string.IsNullOrWhiteSpace(analyzerArguments.SourceFilesPath)
                && !analyzerArguments.RegenerateDependencyCache && !analyzerArguments.RegenerateDependencyCacheWithoutAnalysis
                && !analyzerArguments.AnalyzeModifiedFiles)
            {
                throw new CommandlineArgumentException<TRunState>(
                    String.Format(Resources.ErrorMessageOneCmdArgumentShouldBeUsedWithOneOfAnother,
                        "dependencyCacheSourcesRoot",
                        additionalOptionsString), onFailureRunState);
            }

            // A list of only blank entries fails. Otherwise the entries are joined and checked
            // once, so the reported position counts through the joined text; for example, "ab" and
            // "c" plus an invalid character report the 4th character.
            if (analyzerArguments.SelectedProjects != null)
            {
                if (analyzerArguments.SelectedProjects.All(p => string.IsNullOrWhiteSpace(p)))
                {
                    throw new CommandlineArgumentException<TRunState>(String.Format(AnalyzerResources.ErrorMessageCmdOptionPassedWithoutArguments,
                        "selectProjects"),
                        onFailureRunState);
                }

                ValidatePathArgument(string.Join(string.Empty, analyzerArguments.SelectedProjects), "selectProjects",
                                     onFailureRunState);
            }

            if (analyzerArguments.ExcludedProjects != null)
            {
                if (analyzerArguments.ExcludedProjects.All(p => string.IsNullOrWhiteSpace(p)))
                {
                    throw new CommandlineArgumentException<TRunState>(String.Format(AnalyzerResources.ErrorMessageCmdOptionPassedWithoutArguments,
                        "excludeProjects"), onFailureRunState);
                }

                ValidatePathArgument(string.Join(string.Empty, analyzerArguments.ExcludedProjects), "excludeProjects",
                                     onFailureRunState);
            }
        }

        private static void ValidateArguments<TRunState>(SuppressionArguments suppressionArguments, TRunState onFailureRunState)
            where TRunState : struct, Enum, IConvertible
        {
            ValidatePathArgument(suppressionArguments.Target, "target", onFailureRunState);
            ValidatePathArgument(suppressionArguments.SettingsPath, "settings", onFailureRunState);
            ValidatePathArgument(suppressionArguments.AnalyzerReport, "analyzerReport", onFailureRunState);
            ValidatePathArgument(suppressionArguments.SourceTreeRoot, "sourceTreeRoot", onFailureRunState);
            ValidatePathArgument(suppressionArguments.SuppressFilePath, "useSuppressFile", onFailureRunState);
            ValidatePathArgument(suppressionArguments.LogForModifiedFiles, "logModifiedFiles", onFailureRunState);
            ValidatePathArgument(suppressionArguments.SuppressFilePattern, "suppressFilePattern", onFailureRunState, true);

            // An option given only with blank values fails. Groups and error codes are not checked
            // as paths.
            if (suppressionArguments.Groups?.Any() == true && suppressionArguments.Groups.All(string.IsNullOrWhiteSpace))
            {
                throw new CommandlineArgumentException<TRunState>(String.Format(AnalyzerResources.ErrorMessageCmdOptionPassedWithoutArguments,
                    "groups"), onFailureRunState);
            }

            if (suppressionArguments.ErrorCodes?.Any() == true && suppressionArguments.ErrorCodes.All(string.IsNullOrWhiteSpace))
            {
                throw new CommandlineArgumentException<TRunState>(String.Format(AnalyzerResources.ErrorMessageCmdOptionPassedWithoutArguments,
                    "errorCodes"), onFailureRunState);
            }

            if (suppressionArguments.Files?.Any() == true)
            {
                if (suppressionArguments.Files.All(string.IsNullOrWhiteSpace))
                {
                    throw new CommandlineArgumentException<TRunState>(String.Format(AnalyzerResources.ErrorMessageCmdOptionPassedWithoutArguments,
                        "files"), onFailureRunState);
                }

                // Each file entry has any line-number suffix stripped by the matcher before its
                // path is checked.
                ValidatePathArgument(suppressionArguments.Files.Select(e => SuppressionBaseHelper.FileNameExtentionWithLineNumberMatcher.GetFilePathFromString(e, out _)),
                    "files", onFailureRunState);
            }
        }

        /// <summary>
        /// Returns the same object after changing it. A relative target, report or modified-files
        /// log is rooted at the current directory, and the target must exist.
        /// </summary>
        private static SuppressionArguments ValidateSuppressionArguments(SuppressionArguments suppressionArguments)
        {
            ValidateArguments(suppressionArguments, AnalysisRunState.IncorrectArguments);

            if (string.IsNullOrWhiteSpace(suppressionArguments.Target))
            {
                throw new CommandlineArgumentException<AnalysisRunState>(AnalyzerResources.ErrorMessageTargetNotSpecified + Environment.NewLine +
                                                                         Environment.NewLine + suppressionArguments.GetUsage(), AnalysisRunState.IncorrectArguments);
            }

            if (!Path.IsPathRooted(suppressionArguments.Target))
            {
                suppressionArguments.Target = Path.Combine(Environment.CurrentDirectory, suppressionArguments.Target);
            }

            if (!File.Exists(suppressionArguments.Target))
            {
                throw new CommandlineArgumentException<AnalysisRunState>(String.Format(AnalyzerResources.ErrorMessageCouldNotFindFileSolutionOrProject,
                    suppressionArguments.Target), AnalysisRunState.FileNotFound);
            }

            // The pattern's extension is checked like a suppress file path.
            CheckIncorrectSuppressFilesExtentionsFromArguments(suppressionArguments.SuppressFilePattern);

            var analyzerReport = suppressionArguments.AnalyzerReport;
            if (!string.IsNullOrWhiteSpace(analyzerReport) && !Path.IsPathRooted(analyzerReport))
            {
                suppressionArguments.AnalyzerReport = Path.Combine(Environment.CurrentDirectory, analyzerReport);
            }

            var logForModifiedFiles = suppressionArguments.LogForModifiedFiles;
            if (!string.IsNullOrWhiteSpace(logForModifiedFiles) && !Path.IsPathRooted(logForModifiedFiles))
            {
                suppressionArguments.LogForModifiedFiles = Path.Combine(Environment.CurrentDirectory, logForModifiedFiles);
            }

            // Blank entries are removed and null lists become empty, so later Any calls and loops
            // need no null checks.
            suppressionArguments.SuppressFilePath = RemoveEmptyEntriesFromStringLists(suppressionArguments.SuppressFilePath);
            suppressionArguments.Groups = RemoveEmptyEntriesFromStringLists(suppressionArguments.Groups);
            suppressionArguments.ErrorCodes = RemoveEmptyEntriesFromStringLists(suppressionArguments.ErrorCodes);
            suppressionArguments.Files = RemoveEmptyEntriesFromStringLists(suppressionArguments.Files);

            return suppressionArguments;
        }

        /// <summary>
        /// Does nothing when no real path is given. Otherwise extensions are always checked, and
        /// existence only when the flag is true.
        /// </summary>
        private static void CheckSuppressFiles(bool throwExceptionSuppressFileNotExistsCondition, params string[] suppressFilesPaths)
        {
            if (suppressFilesPaths == null || suppressFilesPaths.Length == 0 || suppressFilesPaths.All(string.IsNullOrWhiteSpace))
                return;

            CheckIncorrectSuppressFilesExtentionsFromArguments(suppressFilesPaths);
            CheckSuppressFilesExistsFromArguments(throwExceptionSuppressFileNotExistsCondition, suppressFilesPaths);
        }

        private static void CheckAnalyzerReportArgument(string plogPath)
        {
            if (string.IsNullOrWhiteSpace(plogPath))
            {
                // 'R' is the option letter inserted into the message about the missing report
                // path.
                throw new CommandlineArgumentException<AnalysisRunState>(String.Format(AnalyzerResources.NeedOutputPath, 'R'),
                    AnalysisRunState.IncorrectArguments);
            }

            if (!File.Exists(plogPath))
            {
                throw new CommandlineArgumentException<AnalysisRunState>(String.Format(AnalyzerResources.SpecifiedLogFileDoesntExist,
                    plogPath), AnalysisRunState.FileNotFound);
            }
        }

        /// <summary>
        /// Every path with an unsupported extension is reported in one message, one per line,
        /// naming the resource extension and ".suppress.json" as the accepted forms.
        /// </summary>
        private static void CheckIncorrectSuppressFilesExtentionsFromArguments(params string[] suppressFilesPaths)
        {
            if (suppressFilesPaths == null || suppressFilesPaths.Length == 0 || suppressFilesPaths.All(string.IsNullOrWhiteSpace))
                return;

            var incorrectExtensionSuppressFiles = suppressFilesPaths.Where(path => !SuppressionUtils.ValidSuppressFileExtension(path));

            if (incorrectExtensionSuppressFiles.Any())
            {
                throw new CommandlineArgumentException<AnalysisRunState>(
                    String.Format(AnalyzerResources.ErrorMessageSuppressFileExtension,
                        '\'' + AnalyzerResources.ExtensionSuppressFile + "' or '.suppress.json'",
                        string.Join("\n", incorrectExtensionSuppressFiles)),
                    AnalysisRunState.IncorrectArguments);
            }
        }

        private static void CheckSuppressFilesExistsFromArguments(bool throwExceptionSuppressFileNotExistsCondition, params string[] suppressFilesPaths)
        {
            if (suppressFilesPaths == null || suppressFilesPaths.Length == 0 || suppressFilesPaths.All(string.IsNullOrWhiteSpace))
                return;

            if (throwExceptionSuppressFileNotExistsCondition)
            {
                // All missing files are reported together in one message, one per line.
                var notExistsSuppressFiles = suppressFilesPaths.Where(path => !File.Exists(path));
                if (notExistsSuppressFiles.Any())
                {
                    throw new CommandlineArgumentException<AnalysisRunState>(
                        String.Format(Resources.ErrorMessageSuppressFile, string.Join("\n", notExistsSuppressFiles)),
                        AnalysisRunState.FileNotFound);
                }
            }
        }

        private static AnalyzerArguments ParseAnalyzerArguments(string[] args)
        {
            // Any parse error throws from ParseArguments, so the remaining checks only see parsed
            // arguments.
            AnalyzerArguments analyzerArguments = ParseArguments<AnalyzerArguments, AnalysisRunState>(args, AnalysisRunState.IncorrectArguments);

            analyzerArguments.ResolveAliases();

            // Leftover positional values are rejected and listed in the message.
            if (analyzerArguments.UnboundedValues.Count > 0)
            {
                throw new CommandlineArgumentException<AnalysisRunState>(String.Format(AnalyzerResources.ErrorMessageUnexpectedArguments,
                    String.Join(", ", analyzerArguments.UnboundedValues)), AnalysisRunState.IncorrectArguments);
            }

            if (analyzerArguments.GetVersion)
            {
                // The version flag must be the only argument. Then the remaining validation is
                // skipped.
                if (args.Length > 1)
                {
                    throw new CommandlineArgumentException<AnalysisRunState>(AnalyzerResources.ErrorMessageIncorrectArguments,
                        AnalysisRunState.IncorrectArguments);
                }

                return analyzerArguments;
            }

            ValidateArguments(analyzerArguments, AnalysisRunState.IncorrectArguments);

            // Parse modes switch the console logger to silent mode, presumably so only the parse
            // results are printed.
            if (analyzerArguments.ParseProjectsMode || analyzerArguments.ParseSolutionMode)
            {
                EVBENORLogger.SilentMode = true;
            }

            // Either a pipe name or a target is required.
            if (string.IsNullOrWhiteSpace(analyzerArguments.PipeName) && string.IsNullOrWhiteSpace(analyzerArguments.FilePath))
            {
                throw new CommandlineArgumentException<AnalysisRunState>(AnalyzerResources.ErrorMessageTargetNotSpecified + Environment.NewLine +
                                                                         Environment.NewLine + analyzerArguments.GetUsage(), AnalysisRunState.IncorrectArguments);
            }

            // The banner is printed only in console runs that are neither piped nor streamed. In
            // those runs SuppressOnly also needs an output path.
            if (string.IsNullOrWhiteSpace(analyzerArguments.PipeName) && !analyzerArguments.WriteToStdout)
            {
                EVBENORLogger.LogInfo(CommandLine.Text.HeadingInfo.Default.ToString() + Environment.NewLine + CommandLine.Text.CopyrightInfo.Default.ToString());

                if (analyzerArguments.SuppressAllMessages == AnalyzerArguments.SuppressAllSwitches.SuppressOnly &&
                    string.IsNullOrWhiteSpace(analyzerArguments.PlogPath))
                {
                    throw new CommandlineArgumentException<AnalysisRunState>(AnalyzerResources.ErrorMessageNoOutputForSuppression,
                        AnalysisRunState.IncorrectArguments);
                }
            }

            // Only .plog, .json or no extension are accepted, compared case-insensitively. When no
            // output is given, the default is the target's directory plus its name without
            // extension plus the Description of LogRenderType.JSON; for example, src/App.sln gives
            // src/App followed by that description.
            if (analyzerArguments.SuppressAllMessages == AnalyzerArguments.SuppressAllSwitches.AnalyzeAndSuppress
                || analyzerArguments.SuppressAllMessages == AnalyzerArguments.SuppressAllSwitches.NoSuppression)
            {
                if (!string.IsNullOrWhiteSpace(analyzerArguments.PlogPath))
                {
                    var extension = Path.GetExtension(analyzerArguments.PlogPath);
                    if (!string.IsNullOrWhiteSpace(extension) && !extension.Equals(".plog", StringComparison.InvariantCultureIgnoreCase)
                        && !extension.Equals(".json", StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new CommandlineArgumentException<AnalysisRunState>(AnalyzerResources.ErrorMessageIncorrectPlogReportExtension,
                            AnalysisRunState.IncorrectArguments);
                    }
                }
                else
                {
                    var format = LogRenderType.JSON;
                    analyzerArguments.PlogPath = Path.Combine(Path.GetDirectoryName(analyzerArguments.FilePath) ?? string.Empty,
                        Path.GetFileNameWithoutExtension(analyzerArguments.FilePath)
                        + ReflectionUtils.GetAttributes<DescriptionAttribute, LogRenderType>(format).First().Description);
                }
            }

            // A relative report path is rooted at the current directory.
            if (!string.IsNullOrWhiteSpace(analyzerArguments.PlogPath) && !Path.IsPathRooted(analyzerArguments.PlogPath))
            {
                analyzerArguments.PlogPath = Path.Combine(Environment.CurrentDirectory, analyzerArguments.PlogPath);
            }

            // Progress output and stdout streaming cannot be combined.
            if (analyzerArguments.Progress && analyzerArguments.WriteToStdout)
            {
                throw new CommandlineArgumentException<AnalysisRunState>($"Incorrect arguments combination {nameof(analyzerArguments.Progress)} used with argument {nameof(analyzerArguments.WriteToStdout)}",
                                                                         AnalysisRunState.IncorrectArguments);
            }

            return analyzerArguments;
        }

        private static IList<string> RemoveEmptyEntriesFromStringLists(IList<string> stringList)
        {
            // Works on a copy so the caller's list is not changed. A null input yields an empty
            // list.
            var stringListToEdit = stringList?.ToList();

            if (stringListToEdit == null)
            {
                stringListToEdit = new List<string>();
            }

            stringListToEdit.RemoveAll(string.IsNullOrWhiteSpace);

            return stringListToEdit;
        }

		/// <summary>
		/// Throws only for a positive value that the enum T does not define. The message lists
		/// every defined value separated by single spaces.
		/// </summary>
		private static void ValidateMisraVersion<T>(int misraVersiom, string misraLanguage)
		{
			if (!Enum.IsDefined(typeof(T), misraVersiom) && misraVersiom > 0)
			{
				var misraVersions = "";
				foreach (int versionNumber in Enum.GetValues(typeof(T)))
				{
					misraVersions += versionNumber + " ";
				}
				throw new CommandlineArgumentException<AnalysisRunState>(String.Format(AnalyzerResources.ErrorMessageMisraVersionNotSupported,
					misraLanguage, misraVersions.TrimEnd()), AnalysisRunState.IncorrectArguments);
			}
		}

		/// <summary>
		/// Parses into a new TArguments. On failure it prints each non-empty formatted parser error
		/// and the usage text to standard error, then throws with incorrectArgsCode.
		/// </summary>
		private static TArguments ParseArguments<TArguments, TRunState>(string[] args, TRunState incorrectArgsCode)
            where TArguments : CommandLineArguments<TRunState>, new()
            where TRunState : struct, Enum, IConvertible
        {
            TArguments arguments = new TArguments();

            var parser = new CommandLine.Parser((parsingSettings) =>
            {
                parsingSettings.HelpWriter = null;
                parsingSettings.IgnoreUnknownArguments = false;
                parsingSettings.AutoVersion = false;
            });

            using (parser)
            {
                parser.ParseArguments(() => arguments, args).WithNotParsed(errors =>
                {
                    // The parser's errors, then the usage without the internal options, not the parser's raw help.
                    foreach (var error in errors.Select(CommandLine.Text.SentenceBuilder.Create().FormatError).Where(text => text.Length > 0))
                        Console.Error.WriteLine(error);
                    Console.Error.Write(arguments.GetUsage());
                    // "--help" alone, or a known verb followed by "--help", produces an empty
                    // message, so Run logs nothing and only the exit code is returned.
                    throw new CommandlineArgumentException<TRunState>(
                        args.Length == 1 && args[0] == "--help" ||
                        args.Length == 2 && args[1] == "--help" && AdditionalWorkingModesArgumentNames.All.Contains(args[0])
                        ? string.Empty
                        : AnalyzerResources.ErrorMessageIncorrectArguments,
                        incorrectArgsCode);
                });

                return arguments;
            }
        }

        /// <summary>
        /// Appends warnings that belong to no single project, using the parsed stdout and redirect
        /// flags.
        /// </summary>
        private static void AppendAnalyzerWarningsAfterAllSourceFilesAnalyzed(IEnumerable<ErrorInfo> errorInfos, ProgressReporter progressReporter)
        {
            AppendAnalyzerWarnings(
                analyzerArguments.WriteToStdout,
                analyzerArguments.RedirectOutputToLog,
                _plog,
                progressReporter,
                errorInfos);
        }

        private static void TriggerOnAnalysisStartedIfNotCalled(ProgressReporter progressReporter,
                                                                IEnumerable<IProjectBoxWithTasks> projectsBoxesFromSolutionParser,
                                                                AnalysisStage analysisStageArg)
        {
            // The first caller fires the started event. Later calls do nothing, which is why each
            // analyzer path may call this.
            if (!progressReporter.AnalysisStartedEventAlreadyCalled)
            {
                OnAnalysisStarted(progressReporter, projectsBoxesFromSolutionParser, analysisStageArg, 0);
            }
        }

        private static void OnAnalysisStarted(ProgressReporter progressReporter,
                                              IEnumerable<IProjectBoxWithTasks> projectsBoxesFromSolutionParser,
                                              AnalysisStage analysisStageArg, int additionalSourceFilesCount)
        {
            OnAnalysisStarted(CancellationTokenSource.Token, progressReporter, projectsBoxesFromSolutionParser, analysisStageArg, additionalSourceFilesCount);
        }

        /// <summary>
        /// A cancelled run never reports that analysis started.
        /// </summary>
        internal static void OnAnalysisStarted(CancellationToken cancellationToken, ProgressReporter progressReporter,
                                               IEnumerable<IProjectBoxWithTasks> projectsBoxesFromSolutionParser,
                                               AnalysisStage analysisStage, int additionalSourceFilesCount)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            progressReporter.OnAnalysisStarted(projectsBoxesFromSolutionParser, analysisStage, additionalSourceFilesCount);
        }

        /// <summary>
        /// Works on a copy of the warnings. In stdout mode only non-retired warnings are written.
        /// Otherwise redirected console messages are added when requested, and everything is queued
        /// in the report with the project path, name and properties, or empty strings without event
        /// data.
        /// </summary>
        private static void AppendAnalyzerWarnings(bool writeToStdout, bool redirectOutputToLog, Plog plog, ProgressReporter progressReporter,
                                                   IEnumerable<ErrorInfo> errorInfos, AnalysisExecutedEventArgs eventArgs = null)
        {
            var copyOfErrorInfos = errorInfos.ToList();
            if (writeToStdout)
            {
                foreach (var errorInfo in copyOfErrorInfos.Where(e => !e.IsRetired))
                {
                    progressReporter.WriteErrorInfoToStdout(errorInfo);
                }
            }
            else
            {
                if (redirectOutputToLog)
                {
                    copyOfErrorInfos.AddRange(EVBENORLogger.RedirectedMessages);
                }

                plog.EnqueueErrors(eventArgs?.ProjectPath ?? string.Empty, eventArgs?.ProjectName ?? string.Empty, copyOfErrorInfos, eventArgs?.GlobalMSBuildProjectProperties);
            }
        }

		/// <summary>
		/// A null requested version passes. A requested version below the minimum throws
		/// PVS_VERSIONIsLessThanMinimumSupportedVersionException, which Run treats as an expected
		/// failure.
		/// </summary>
		internal static void CheckMinimalSupportedVersionForPVS_VERSIONFromPvsConfigFiles(string exceptionMessage, Version minimumSupportedShortPVS_VERSIONForCppProject, Version shortVersionFromPvsRuleConfig)
		{
			if (shortVersionFromPvsRuleConfig != null && shortVersionFromPvsRuleConfig < minimumSupportedShortPVS_VERSIONForCppProject)
			{
				throw new PVS_VERSIONIsLessThanMinimumSupportedVersionException(String.Format(exceptionMessage, "PVS_VERSION", minimumSupportedShortPVS_VERSIONForCppProject, shortVersionFromPvsRuleConfig));
			}
		}

		/// <summary>
		/// Finds "-u", or "--userName" if "-u" is absent, skips the value right after it and
		/// collects the following tokens up to the next one starting with "-". For example, "-u a b
		/// c -n k" yields ["b", "c"] and true.
		/// </summary>
		private static bool TryGetExtraUserNameArguments(out List<string> incorrectArguments, string[] args)
        {
            incorrectArguments = new List<string>();
            bool res = false;

            int firstIndex = Array.IndexOf(args, "-u");
            if (firstIndex == -1)
            {
                firstIndex = Array.IndexOf(args, "--userName");
            }
            if (firstIndex == -1)
            {
                return false;
            }

            for (int index = firstIndex + 2; index < args.Length; index++)
            {
                if (args[index].StartsWith("-"))
                {
                    break;
                }
                incorrectArguments.Add(args[index]);
                res = true;
            }
            return res;
        }
    }
}
