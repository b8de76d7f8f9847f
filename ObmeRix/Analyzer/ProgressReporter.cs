using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Analyzer.Integration;

namespace BelraVex.ObmeRix.Analyzer
{
    /// <summary>
    /// A source file (unit) has been analyzed: its messages and where it belongs.
    /// </summary>
    public class AnalysisExecutedEventArgs : EventArgs
    {
        public AnalysisExecutedEventArgs(string filePath, string projectPath, string projectName, List<ErrorInfo> errors,
            IDictionary<string, string> globalMSBuildProjectProperties)
        {
            FilePath = filePath;
            ProjectPath = projectPath;
            ProjectName = projectName;
            Errors = errors;
            GlobalMSBuildProjectProperties = globalMSBuildProjectProperties;
        }

        public string FilePath { get; }
        public string ProjectPath { get; }
        public string ProjectName { get; }
        public List<ErrorInfo> Errors { get; }
        public IDictionary<string, string> GlobalMSBuildProjectProperties { get; }
    }

    /// <summary>
    /// The analysis (or one of its stages) starts with this many source files.
    /// </summary>
    public class AnalysisStartedEventArgs : EventArgs
    {
        public AnalysisStartedEventArgs(AnalysisStage analysisStage, int sourceFileCount)
        {
            AnalysisStage = analysisStage;
            SourceFileCount = sourceFileCount;
        }

        public AnalysisStage AnalysisStage { get; }
        public int SourceFileCount { get; }
    }

    /// <summary>
    /// Counts the analyzed units of a run, passes each unit's messages on (UnitExecuted), reports
    /// the opened projects, the start and the stages, and prints the progress when asked to.
    /// </summary>
    public class ProgressReporter
    {
        private readonly bool _displayProgress;
        private readonly bool _writeToStdout;
        private readonly object _stdoutLock = new object();
        private int _completeTasks;
        private int _openedProjects;

        /// <param name="notUseDependencyCache">No dependency cache is in use, so every task of the
        /// projects is analyzed and counted.</param>
        public ProgressReporter(bool displayProgress, bool notUseDependencyCache = true, bool writeToStdout = false, bool webAnalyzer = false)
        {
            _displayProgress = displayProgress && !writeToStdout && !webAnalyzer;
            _writeToStdout = writeToStdout;
        }

        public event EventHandler<AnalysisExecutedEventArgs> UnitExecuted;
        public event EventHandler<AnalysisStageChangedEventArgs> StageChanged;
        public event EventHandler<AnalysisStartedEventArgs> Starting;
        public event EventHandler ProjectOpened;

        public int TotalTasks { get; private set; }

        public int CompleteTasks => _completeTasks;

        public bool AnalysisStartedEventAlreadyCalled { get; private set; }

        public void OnProjectOpened()
        {
            var opened = Interlocked.Increment(ref _openedProjects);
            if (_displayProgress)
                EVBENORLogger.LogInfo("Project opened ({0}).", opened);
            ProjectOpened?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The analysis starts: the total is the projects' tasks plus those counted elsewhere
        /// (e.g. by a subprocess).
        /// </summary>
        public void OnAnalysisStarted(IEnumerable<IProjectBox> projects, AnalysisStage analysisStage, int additionalSourceFilesCount = 0)
        {
            AnalysisStartedEventAlreadyCalled = true;
            SetTotalTasksCount(projects, analysisStage);
            TotalTasks += additionalSourceFilesCount;
            if (_displayProgress)
                EVBENORLogger.LogInfo("Analysis started: {0} source files.", TotalTasks);
            var startedEventArgs = new AnalysisStartedEventArgs(analysisStage, TotalTasks);
            if (_writeToStdout)
                WriteToStdout(startedEventArgs);
            Starting?.Invoke(this, startedEventArgs);
        }

        public void OnStageChanged(AnalysisStage analysisStage)
        {
            StageChanged?.Invoke(this, new AnalysisStageChangedEventArgs(analysisStage, TotalTasks));
        }

        /// <summary>
        /// A new stage counts its tasks anew.
        /// </summary>
        public void SetTotalTasksCount(IEnumerable<IProjectBox> projects, AnalysisStage analysisStage)
        {
            Interlocked.Exchange(ref _completeTasks, 0);
            TotalTasks = projects?.Sum(project => project.TasksForAnalysisCount) ?? 0;
        }

        public void OnUnitExecuted(string filePath, string projectPath, string projectName, List<ErrorInfo> errors,
            IDictionary<string, string> globalMSBuildProjectProperties, bool parseOnly = false, CppAnalysisRunMode analysisRunMode = default)
        {
            var complete = Interlocked.Increment(ref _completeTasks);
            if (_displayProgress && !parseOnly)
            {
                EVBENORLogger.LogInfo("Analyzing: {0}/{1} ({2}%) {3}", complete, TotalTasks,
                    TotalTasks > 0 ? complete * 100 / TotalTasks : 100, filePath);
            }
            UnitExecuted?.Invoke(this, new AnalysisExecutedEventArgs(filePath, projectPath, projectName, errors, globalMSBuildProjectProperties));
        }

        /// <summary>
        /// In stdout mode each message is written as one JSON line as soon as it is found (the start,
        /// with its stage and source-file count, likewise).
        /// </summary>
        public void WriteErrorInfoToStdout(ErrorInfo errorInfo)
        {
            WriteToStdout(errorInfo);
        }

        private void WriteToStdout(object message)
        {
            var line = JsonConvert.SerializeObject(message, Formatting.None);
            lock (_stdoutLock)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }
    }
}
