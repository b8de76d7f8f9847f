/*
 * Holds the state of analyzing one C or C++ source file: paths of the configuration, command,
 * preprocessed and intermodular files, plus the console output of the external process. Output
 * lines arrive through ProcessStdErr and ProcessStdOut, and CompileStrOutput turns the buffers
 * into strings. PrepareErrorsForSaving then parses those strings into errors and dependencies and
 * clears them, so output must be compiled before errors are prepared. GetUniquePreprocessedFile
 * uses one static name registry shared by every task in the process. CleanUpAfterAnalysis deletes
 * whichever intermediate files the run mode no longer needs.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Text;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.DependencyManagement;

namespace BelraVex.ObmeRix.Cpp
{
    public abstract class CppAnalysisTask : IAnalysisTask
    {
        public int PVSExitCode;
        /// <summary>
        /// Process-wide, case-insensitive registry of preprocessed file names already handed out.
        /// Only the keys matter, and nothing here removes an entry, so a name stays reserved for
        /// the life of the process.
        /// </summary>
        private static ConcurrentDictionary<string, object> PreprocessedFileNames = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public string ProjectName { get; set; } = string.Empty;

        public string CfgFile { get; set; } = string.Empty;
        public string PreprocessorCmdFile { get; set; } = string.Empty;
        public string ObmeRixCmdFile { get; set; } = string.Empty;
        public string CompilerVersionCmdFile { get; set; } = string.Empty;
        public abstract string PreprocessedFile { get; set; }

        public string SourceFilePath { get; }
        public string CompilerWorkingDirectory { get; }

        /// <summary>
        /// Derived by appending .rsp to PreprocessorCmdFile, so it is empty whenever no
        /// preprocessor command file is set; for example a.cmd gives a.cmd.rsp.
        /// </summary>
        public string RspFile
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(PreprocessorCmdFile))
                    return PreprocessorCmdFile + ".rsp";
                return string.Empty;
            }
        }

        private StringBuilder _standardError = new StringBuilder();
        private StringBuilder _standardOutput = new StringBuilder(2500);
        public string TargetPlatform { get; set; }
        public string TargetConfiguration { get; set; }

        public bool SuccessfulPreprocessorRun { get; set; }
        public string StrStandardError { get; set; } = string.Empty;
        private string StrStandardOutput { get; set; } = string.Empty;

        public string TargetPath { get; set; }
        /// <summary>
        /// Recomputed on every read from four parts: the working directory, the preprocessed file
        /// name without its tool extension, the source file's extension and a fixed suffix. It
        /// therefore follows later changes to PreprocessedFile.
        /// </summary>
        public string DfoFile => Path.Combine(CompilerWorkingDirectory, PathUtils.GetFilenameWithoutEVBENORStudioExtension(PreprocessedFile) + Path.GetExtension(SourceFilePath) + ".PVS-Studio.dfo");
        // ReSharper disable once VirtualMemberNeverOverridden.Global
        public virtual string MergeDfoFile => TargetPath + ".dfo";

        public bool AnalysisSucceeded { get; set; }
        public bool ToBeAnalyzed { get; set; } = true;
        public ApplicationSettings Settings { get; }
        public List<ErrorInfo> Errors { get; private set; }
        public Hashtable PathExcludes { get; }

        public bool ErrorsFound { get; set; }

        /// <summary>
        /// When PVS-Studio is run in filter mode, only warnings whose file name
        /// match at least one mask would be displayed.
        /// </summary>
        public IDictionary<string, ISet<string>> Filters { get; } = new Dictionary<string, ISet<string>>(StringComparer.OrdinalIgnoreCase);

        public IList<string> PreprocessedFileDependencies { get; private set; }

        public bool ParseOnly { get; set; }

        public IProjectBox Project { get; protected set; }

        public CppAnalysisTask(string sourceFile, string compilerWorkingDirectory, ApplicationSettings settings)
        {
            CompilerWorkingDirectory = compilerWorkingDirectory;
            // A relative source path is resolved against the compiler working directory before
            // normalizing, so SourceFilePath is rooted whenever that directory is.
            SourceFilePath = PathUtils.NormalizePath(Path.IsPathRooted(sourceFile) ? sourceFile : Path.Combine(CompilerWorkingDirectory, sourceFile));
            Errors = new List<ErrorInfo>();
            PathExcludes = new Hashtable();
            Settings = settings;
            PreprocessedFileDependencies = new List<string>();
        }

        /// <summary>
        /// Set once reading process output throws; nothing shown resets it, so every later line
        /// from either stream is dropped.
        /// </summary>
        private volatile bool _abortStdPumping;

        internal void ProcessStdErr(object sendingProcess, DataReceivedEventArgs outLine)
        {
            try
            {
                if (_abortStdPumping || _standardError == null)
                    return;

                lock (_standardError)
                {
                    if (!String.IsNullOrEmpty(outLine.Data))
                        _standardError.AppendLine(outLine.Data);
                }
            }
            catch (Exception) // The handle is invalid after the process exited...
            {
                _abortStdPumping = true;
            }
        }

        internal void ProcessStdOut(object sendingProcess, DataReceivedEventArgs outLine)
        {
            try
            {
                if (_abortStdPumping || _standardOutput == null)
                    return;

                if (!String.IsNullOrEmpty(outLine.Data))
                    lock (_standardOutput)
                    {
                        _standardOutput.AppendLine(outLine.Data);
                    }
            }
            catch (Exception) // The handle is invalid after the process has exited...
            {
                _abortStdPumping = true;
            }

        }

        /// <summary>
        /// Only a non-empty buffer overwrites its string property, so when nothing was captured the
        /// previous StrStandardError or StrStandardOutput value survives. The fresh builders start
        /// the next capture from empty.
        /// </summary>
        public void CompileStrOutput()
        {
            if (_standardError.Length > 0)
                StrStandardError = _standardError.ToString();
            if (_standardOutput.Length > 0)
                StrStandardOutput = _standardOutput.ToString();

            _standardError = new StringBuilder();
            _standardOutput = new StringBuilder(2500);
        }

        /// <summary>
        /// Parses the captured output into errors and records the dependency files. It then returns
        /// the accumulated list and leaves Errors as a new empty list, so the same errors are not
        /// returned twice.
        /// </summary>
        public List<ErrorInfo> PrepareErrorsForSaving(bool isMergeRun = false)
        {
            var sourceFilePath = SourceFilePath;
            var ignorePragmaNoanalyze = false;

            IList <string> dependencyNodes;
            var analyzerOutput = ErrorInfoExtentions.ProcessAnalyzerOutput(sourceFilePath, ProjectName, StrStandardError, StrStandardOutput, ignorePragmaNoanalyze, null, Settings, out dependencyNodes, String.IsNullOrWhiteSpace(TargetPath) ? String.Empty : Path.GetDirectoryName(TargetPath));
            // Only the filter masks, the dictionary keys, are consulted. An error without a file
            // name is always kept; any other error survives only if its file name fits at least
            // one mask.
            if (Filters.Keys.Count > 0)
                 analyzerOutput = analyzerOutput.Where(error => string.IsNullOrWhiteSpace(error.FileName) || Filters.Keys.Any(filter => PathUtils.FitsMask(error.FileName, filter)));
            Errors.AddRange(analyzerOutput);

            // The global dependency manager receives the list before system paths are filtered
            // out. PreprocessedFileDependencies gets the filtered list, except in merge runs where
            // it stays unfiltered.
            if(dependencyNodes.Count > 0)
                DependencyManager.Instance.AddDependencyList(dependencyNodes);

            if (!isMergeRun)
                PathUtils.FilterOutSystemPaths(ref dependencyNodes, GetPreprocessorInstallDir(), CompilerWorkingDirectory);

            PreprocessedFileDependencies = dependencyNodes;

            StrStandardError = string.Empty;
            StrStandardOutput = string.Empty;

            var returnValue = Errors;
            Errors = new List<ErrorInfo>();
            return returnValue;
        }
        protected abstract string GetPreprocessorInstallDir();

        public void ClearConsoleOutput()
        {
            StrStandardError = string.Empty;
            StrStandardOutput = string.Empty;
        }

        /// <summary>
        /// Reserves a preprocessed file name in the shared registry, trying the requested name
        /// first and then names built by GetIFilePath with counters 1, 2 and so on. For source
        /// foo.cpp whose requested name is taken, the next try is foo1 plus the fixed .i suffix in
        /// the working directory. The loop stops once the counter reaches lambdaNumber and returns
        /// the last candidate.
        /// </summary>
        public static string GetUniquePreprocessedFile(string preprocessedFile, string sourceFilePath, string compilerWorkingDirectory)
        {
            const int lambdaNumber = 10000;
            var canCreateFile = false;
            var i = 1;
            while (!canCreateFile)
            {
                if (PreprocessedFileNames.TryAdd(preprocessedFile, null))
                    canCreateFile = true;
                else if (i >= lambdaNumber)
                    canCreateFile = true;
                else
                {
                    preprocessedFile = GetIFilePath(compilerWorkingDirectory, sourceFilePath, i);
                    i++;
                }
            }

            return preprocessedFile;
        }

        /// <summary>
        /// A null counter adds nothing, so the unnumbered form is just the source file name without
        /// its extension plus the fixed suffix.
        /// </summary>
        protected static string GetIFilePath(string projectDirectory, string sourceFile, int? counter = null)
        {
            return Path.Combine(projectDirectory,
                Path.GetFileNameWithoutExtension(sourceFile) + counter + ".PVS-Studio.i");
        }

        /// <summary>
        /// Chooses which files a run mode deletes: none after a first run, and only the
        /// configuration and command files after a merge run. Preprocess-only mode deletes all
        /// seven. Default and second runs keep the preprocessed file when asked to, and the
        /// intermodular file is deleted in second runs but kept in default runs. Any other mode
        /// throws InvalidEnumArgumentException.
        /// </summary>
        private IEnumerable<string> GetIntermediateFiles(CppAnalysisRunMode mode, bool preservePreprocessedFile)
        {
            if (mode == CppAnalysisRunMode.FirstRun)
                return Enumerable.Empty<string>();

            if (mode == CppAnalysisRunMode.MergeRun)
                return new[] { CfgFile, ObmeRixCmdFile };

            var intermediateFiles = new List<string>
                {
                    PreprocessorCmdFile,
                    RspFile,
                    CfgFile,
                    ObmeRixCmdFile,
                    CompilerVersionCmdFile,
                    PreprocessedFile,
                    DfoFile,
                };

            switch (mode)
            {
                case CppAnalysisRunMode.Preprocess:
                    return intermediateFiles;

                case CppAnalysisRunMode.Default:
                case CppAnalysisRunMode.SecondRun:
                {
                    if (preservePreprocessedFile)
                        intermediateFiles.Remove(PreprocessedFile);

                    if (mode != CppAnalysisRunMode.SecondRun)
                        intermediateFiles.Remove(DfoFile);

                    return intermediateFiles;
                }

                default:
                    throw new InvalidEnumArgumentException();
            }
        }

        /// <summary>
        /// Does nothing unless intermediate files are to be removed. A failed deletion is reported
        /// through the handler with a formatted message, and the loop continues with the next file.
        /// </summary>
        public void CleanUpAfterAnalysis(CppAnalysisRunMode mode, Action<string> deleteFileExceptionHandler, bool preservePreprocessedFile = false)
        {
            if (!Settings.RemoveIntermediateFiles)
                return;

            foreach (var fileOrdirectory in GetIntermediateFiles(mode, preservePreprocessedFile))
            {
                var exception = DeleteIntermediateFile(fileOrdirectory);
                if (exception != null)
                    deleteFileExceptionHandler(string.Format(Resources.FailedDeleteIntermediateFile, fileOrdirectory, exception.Message));
            }
        }

        /// <summary>
        /// Returns null on success and the exception of the second attempt on failure; the first
        /// failure is retried once after waiting one second. File.Delete does not throw for a
        /// missing file, and a blank path is skipped on the first attempt.
        /// </summary>
        private Exception DeleteIntermediateFile(string path)
        {
            try
            {
                if (!String.IsNullOrWhiteSpace(path))
                    File.Delete(path);
            }
            catch (Exception)
            {
                System.Threading.Thread.Sleep(1000);
                try
                {
                    File.Delete(path);
                }
                catch (Exception exception)
                {
                    return exception;
                }
            }

            return null;
        }
    }
}
