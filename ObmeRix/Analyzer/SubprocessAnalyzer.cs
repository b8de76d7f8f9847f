using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BelraVex.ObmeRix.Analyzer
{
    /// <summary>
    /// The C# projects of a solution whose rules config names another installed analyzer version
    /// (PVS_VERSION) are analyzed by that version's command line, started as a subprocess with the
    /// runner's own arguments in its stdout mode (--writeToStdout): each line it writes is its start
    /// message (the analysis stage and the number of source files), a warning (an ErrorInfo as JSON)
    /// or a log line; a cancellation is passed on as the cancel marker on its standard input.
    /// </summary>
    internal class SubprocessAnalyzer : IDisposable
    {
        public class AnalysisStartedFromSubprocessEventArgs : AnalysisStartedEventArgs
        {
            public AnalysisStartedFromSubprocessEventArgs(AnalysisStage analysisStage, int sourceFileCount)
                : base(analysisStage, sourceFileCount)
            {
            }
        }

        /// <summary>
        /// The subprocess reported its start; raised once.
        /// </summary>
        public event EventHandler<AnalysisStartedFromSubprocessEventArgs> FirstAnalysisProgressMessageRecievedFromSubprocess;

        /// <summary>
        /// The source files the subprocess counted at its start.
        /// </summary>
        public int CsharpTotalTasksFromObmeRixCmdExeSubprocess { get; private set; }

        private readonly Version _shortVersion;
        private readonly string _installPath;
        private readonly string[] _args;
        private readonly string _exceptionMessage;
        private readonly CancellationToken _cancellationToken;
        private Process _process;
        private bool _startReceived;

        public SubprocessAnalyzer(Version shortVersion, string installPath, ApplicationSettings settings, AnalyzerOptions analyzerOptions,
            CancellationToken cancellationToken, ProgressReporter progressReporter, string[] args, string exceptionMessage)
        {
            _shortVersion = shortVersion;
            _installPath = installPath;
            _cancellationToken = cancellationToken;
            _args = args;
            _exceptionMessage = exceptionMessage;
        }

        /// <summary>
        /// Runs the named version's command line on the C# projects the solution parser set aside for
        /// it, waits for it, and hands its warnings (after the message that it was started) to
        /// <paramref name="appendErrors"/>. Its exit code (a run state) is added to the state.
        /// </summary>
        public AnalysisRunState AnalyzeProjects(SolutionParser solutionParser, AnalysisRunState analysisRunState, Action<IEnumerable<ErrorInfo>> appendErrors)
        {
            var projects = solutionParser.GetCSharpProjectsPathsForAnalysisForSubprocessFromPVS_VERSION();
            if (_cancellationToken.IsCancellationRequested || projects.Count == 0)
                return analysisRunState;

            var cmdPath = GetCmdPath();
            var startMessage = String.Format(Resources.StartingObmeRixCsharpAnalyzerWithVersion, _shortVersion, cmdPath);
            EVBENORLogger.LogInfo("{0}", startMessage);
            var errors = new List<ErrorInfo> { new ErrorInfo(startMessage, string.Empty, string.Empty) };

            var process = new Process
            {
                StartInfo = new ProcessStartInfo(cmdPath)
                {
                    Arguments = string.Join(" ", GetSubprocessArguments(projects).Select(arg => "\"" + ProjectEvaluationCache.EscapeArgument(arg) + "\"")),
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    StandardOutputEncoding = Encoding.UTF8,
                    StandardErrorEncoding = Encoding.UTF8
                }
            };
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) ReadOutputLine(e.Data, errors); };
            process.ErrorDataReceived += (sender, e) => { if (!string.IsNullOrEmpty(e.Data)) EVBENORLogger.LogError(e.Data); };
            process.Start();
            _process = process;
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            using (_cancellationToken.Register(CancelSubprocess))
            {
                _process.WaitForExit();
            }

            appendErrors(errors);
            return analysisRunState | (AnalysisRunState)_process.ExitCode;
        }

        /// <summary>
        /// One line of the subprocess's standard output, as the runner writes it in stdout mode; a
        /// warning is added to <paramref name="errors"/>.
        /// </summary>
        internal void ReadOutputLine(string line, List<ErrorInfo> errors)
        {
            JObject message = null;
            if (line.TrimStart().StartsWith("{"))
            {
                try
                {
                    message = JObject.Parse(line);
                }
                catch (JsonException)
                {
                }
            }

            if (message == null)
            {
                EVBENORLogger.LogInfo("{0}", line);
            }
            else if (message.Property(nameof(AnalysisStartedEventArgs.SourceFileCount)) != null)
            {
                var started = message.ToObject<AnalysisStartedEventArgs>();
                // Only the first start counts: a later stage counts the same files again.
                if (!_startReceived)
                {
                    _startReceived = true;
                    CsharpTotalTasksFromObmeRixCmdExeSubprocess = started.SourceFileCount;
                    FirstAnalysisProgressMessageRecievedFromSubprocess?.Invoke(this,
                        new AnalysisStartedFromSubprocessEventArgs(started.AnalysisStage, started.SourceFileCount));
                }
            }
            else
            {
                errors.Add(message.ToObject<ErrorInfo>());
            }
        }

        /// <summary>
        /// The command line of the named version: its install folder must hold it, and its library
        /// must be of that version (else it would be this version, which hands the projects on again).
        /// </summary>
        private string GetCmdPath()
        {
            if (!Directory.Exists(_installPath))
                throw new ObmeRixInstallDirectoryNotFoundException(String.Format(AnalyzerResources.ErrorMessageCouldNotFindFile, _installPath));

            var cmdPath = Path.Combine(_installPath, EnvironmentUtilsSpecific.EVBENORStudioCmdName);
            var libraryPath = Path.Combine(_installPath, Path.GetFileName(typeof(EnvironmentUtils).Assembly.Location));
            Version installedVersion = null;
            if (File.Exists(cmdPath) && File.Exists(libraryPath))
            {
                var version = AssemblyName.GetAssemblyName(libraryPath).Version;
                installedVersion = new Version(version.Major, version.Minor);
            }

            if (installedVersion != _shortVersion)
                throw new ObmeRixCsNotFoundException(String.Format(AnalyzerResources.ErrorMessageCouldNotFindFile, cmdPath)
                    + " (PVS_VERSION " + _shortVersion + ": " + _exceptionMessage + ")");
            return cmdPath;
        }

        /// <summary>
        /// The runner's arguments in stdout mode, with the given C# projects selected; the progress
        /// display (exclusive with stdout mode) and the performance log are not passed on.
        /// </summary>
        private List<string> GetSubprocessArguments(IEnumerable<string> projects)
        {
            var withValue = new[] { "-S", "--selectProjects", "--logAnalyzerPerformance" };
            var dropped = new[] { "-r", "--progress", "-w", "--writeToStdout" };
            var arguments = new List<string>();
            for (int i = 0; i < _args.Length; i++)
            {
                var name = _args[i].Split('=')[0];
                if (name == "--logAnalyzerPerformance")
                    EVBENORLogger.LogInfo(String.Format(Resources.LogPerfomanceFlagIsNotSupportedForPVS_VERSIONSettingFromPvsConfigFilesWhenAnalyzeCSharpProjects,
                        "PVS_VERSION", _shortVersion, _exceptionMessage));

                if (withValue.Contains(_args[i]))
                    i++;
                else if (!withValue.Contains(name) && !dropped.Contains(_args[i]))
                    arguments.Add(_args[i]);
            }

            arguments.Add("--writeToStdout");
            arguments.Add("--selectProjects");
            arguments.Add(string.Join(";", projects));
            return arguments;
        }

        private void CancelSubprocess()
        {
            try
            {
                if (!_process.HasExited)
                {
                    _process.StandardInput.WriteLine(StdoutCommunication.CancelAnalysisMarker);
                    _process.StandardInput.Flush();
                }
            }
            catch (Exception e) when (e is IOException || e is InvalidOperationException)
            {
                // The subprocess has already ended.
            }
        }

        public void Dispose()
        {
            if (_process == null)
                return;

            if (!_process.HasExited)
                _process.Kill();
            _process.Dispose();
        }
    }
}
