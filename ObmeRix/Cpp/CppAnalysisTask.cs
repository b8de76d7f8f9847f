/*
 * Base for one C++ source file's analysis. It holds the paths of intermediate files, captures the
 * standard output and error of external processes, and turns that output into ErrorInfo entries. A
 * run follows this order: the ProcessStdOut and ProcessStdErr handlers append lines to builders
 * while a process runs. CompileStrOutput then moves the text into strings, and
 * PrepareErrorsForSaving parses them, filters the results and returns them. CleanUpAfterAnalysis
 * deletes intermediate files according to the run mode. A static, case-insensitive registry gives
 * each task in the process its own preprocessed file name.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Cpp
{
    public abstract class CppAnalysisTask : IAnalysisTask
    {
        #region abstracts and constructor

        /// <summary>
        /// Shared by all tasks in the process and compared case-insensitively. Entries are only
        /// added, through GetUniquePreprocessedFile.
        /// </summary>
        static ConcurrentDictionary<string, object> PreprocessedFileNames = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public int EVBENORExitCode;

        /// <summary>
        /// Set by either handler on any exception. From then on, both handlers drop all further
        /// output from this task.
        /// </summary>
        private volatile bool _abortStdPumping;

        public abstract string PreprocessedFile { get; set; }

        protected abstract string GetPreprocessorInstallDir();

        public CppAnalysisTask(string sourceFile, string compilerWorkingDirectory, ApplicationSettings settings)
        {
            CompilerWorkingDirectory = compilerWorkingDirectory;
            // A relative source path is resolved against the compiler working directory before it
            // is normalized, so SourceFilePath is rooted whenever that directory is.
            SourceFilePath = PathUtils.NormalizePath(Path.IsPathRooted(sourceFile) ? sourceFile : Path.Combine(CompilerWorkingDirectory, sourceFile));

            Errors = new List<ErrorInfo>();
            PathExcludes = new Hashtable();
            Settings = settings;
            PreprocessedFileDependencies = new List<string>();
        }

        #endregion

        public string SourceFilePath { get; }
        public string CfgFile { get; set; } = string.Empty;
        public string CompilerWorkingDirectory { get; }
        public string PreprocessorCmdFile { get; set; } = string.Empty;
        public string EvbenorStudioCmdFile { get; set; } = string.Empty;
        public string CompilerVersionCmdFile { get; set; } = string.Empty;
        public string RspFile
        {
            // PreprocessorCmdFile with ".rsp" appended, or empty when no command file is set.
            get
            {
                if (!string.IsNullOrWhiteSpace(PreprocessorCmdFile))
                {
                    return PreprocessorCmdFile + ".rsp";
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        public string TargetPlatform { get; set; }
        public string TargetConfiguration { get; set; }

        public bool SuccessfulPreprocessorRun { get; set; }

        /// <summary>
        /// The handlers lock on these builders because output events can arrive on different
        /// threads.
        /// </summary>
        private StringBuilder _standardError = new StringBuilder();
        public string StrStandardError { get; set; } = string.Empty;
        private StringBuilder _standardOutput = new StringBuilder(2500);
        private string StrStandardOutput { get; set; } = string.Empty;

        public string TargetPath { get; set; }

        
        /// <summary>
        /// Example: preprocessed "a.EVBENOR-Studio.i" for source "a.cpp" gives
        /// "&lt;workdir&gt;\a.cpp.EVBENOR-Studio.dfo".
        /// </summary>
        public string DfoFile => Path.Combine(CompilerWorkingDirectory, PathUtils.GetFilenameWithoutEVBENORStudioExtension(PreprocessedFile) + Path.GetExtension(SourceFilePath) + ".EVBENOR-Studio.dfo");
        /// <summary>
        /// TargetPath with ".dfo" appended, with no change of extension.
        /// </summary>
        public virtual string MergeDfoFile => TargetPath + ".dfo";

        /// <summary>
        /// Flag that should be set to true if analysis finishes successfully
        /// </summary>
        public bool AnalysisSucceeded { get; set; }

        public ApplicationSettings Settings { get; }

        public List<ErrorInfo> Errors { get; private set; }
        public Hashtable PathExcludes { get; }

        public bool ErrorsFound { get; set; }
        public bool ToBeAnalyzed { get; set; } = true;

        public IList<string> PreprocessedFileDependencies { get; private set; }

        public bool ParseOnly { get; set; }
        public IProjectBox Project { get; protected set; }
        public string ProjectName { get; set; } = string.Empty;
        public IDictionary<string, ISet<string>> Filters { get; } = new Dictionary<string, ISet<string>>(StringComparer.OrdinalIgnoreCase);

        #region analysis

        /// <summary>
        /// Blank lines are skipped. Errors inside the handler turn off capture instead of being
        /// rethrown on the process's event thread.
        /// </summary>
        internal void ProcessStdErr(object sendingProcess, DataReceivedEventArgs outLine)
        {
            try
            {
                if (_abortStdPumping || _standardError == null)
                    return;

                lock (_standardError)
                {
                    if (!string.IsNullOrEmpty(outLine.Data))
                    {
                        _standardError.AppendLine(outLine.Data);
                    }
                }
            }
            catch (Exception)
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

                lock (_standardOutput)
                {
                    if (!string.IsNullOrEmpty(outLine.Data))
                    {
                        _standardOutput.AppendLine(outLine.Data);
                    }
                }
            }
            catch (Exception)
            {
                _abortStdPumping = true;
            }
        }

        /// <summary>
        /// Conversion from StringBuilder to string
        /// </summary>
        public void CompileStrOutput()
        {
            // A string is overwritten only when its builder has text. Text from an earlier call
            // stays until PrepareErrorsForSaving or ClearConsoleOutput clears it. Fresh builders
            // are put in place for the next process run.
            if (_standardError.Length != 0)
            {
                StrStandardError = _standardError.ToString();
            }
            if (_standardOutput.Length != 0)
            {
                StrStandardOutput = _standardOutput.ToString();
            }
            _standardError = new StringBuilder();
            _standardOutput = new StringBuilder(2500);
        }

        /// <summary>
        /// Function rotates error messages brought from EVBENOR. For further saving.
        /// </summary>
        public List<ErrorInfo> PrepareErrorsForSaving(bool isMergeRun = false)
        {
            // Output is parsed using the directory of TargetPath, or an empty base when TargetPath
            // is blank. Dependencies come back through the out list.
            IEnumerable<ErrorInfo> foundErrors = ErrorInfoExtentions.ProcessAnalyzerOutput(SourceFilePath, ProjectName, StrStandardError, StrStandardOutput, false, null, Settings, out IList<string> dependenciesRelative,
                string.IsNullOrWhiteSpace(TargetPath) ? string.Empty : Path.GetDirectoryName(TargetPath));

            // With masks present, an error is kept if it has no file name or matches at least one
            // mask key. With no masks, everything is kept.
            if (Filters.Keys.Count > 0)
            {
                foundErrors = foundErrors.Where((ErrorInfo error) =>
                    {
                        return string.IsNullOrWhiteSpace(error.FileName) ||
                                Filters.Keys.Any((string filter) => PathUtils.FitsMask(error.FileName, filter));
                    });
            }
            Errors.AddRange(foundErrors);

            // System paths are removed from the dependencies except in a merge run, where the list
            // is stored unfiltered.
            if (!isMergeRun)
            {
                PathUtils.FilterOutSystemPaths(ref dependenciesRelative, GetPreprocessorInstallDir(), CompilerWorkingDirectory);
            }
            PreprocessedFileDependencies = dependenciesRelative;
            StrStandardError = string.Empty;
            StrStandardOutput = string.Empty;

            // The accumulated list, including anything added before this call, is handed to the
            // caller. A new empty list takes its place, so each error is returned once.
            List<ErrorInfo> errors = Errors;
            Errors = new List<ErrorInfo>();
            return errors;
        }

        public void ClearConsoleOutput()
        {
            StrStandardError = string.Empty;
            StrStandardOutput = string.Empty;
        }

        #endregion

        #region static

        /// <summary>
        /// Tries the given name first. If it is taken, tries names built from the source file with
        /// counters 1 upward in the working directory. For "a.cpp" these are "a1.EVBENOR-Studio.i",
        /// then "a2.EVBENOR-Studio.i". If candidates up to counter 9999 are all taken, the method
        /// returns the last one without registering it.
        /// </summary>
        public static string GetUniquePreprocessedFile(string preprocessedFile, string sourceFilePath, string compilerWorkingDirectory)
        {
            bool alreadyContainsKey = false;
            int counter = 1;
            while (!alreadyContainsKey)
            {
                if (PreprocessedFileNames.TryAdd(preprocessedFile, null))
                {
                    alreadyContainsKey = true;
                }
                else if (counter >= 10000)
                {
                    alreadyContainsKey = true;
                }
                else
                {
                    preprocessedFile = GetIFilePath(compilerWorkingDirectory, sourceFilePath, counter: counter);
                    counter++;
                }
            }
            return preprocessedFile;
        }

        /// <summary>
        /// A null counter adds nothing: "a.cpp" gives "a.EVBENOR-Studio.i", and counter 3 gives
        /// "a3.EVBENOR-Studio.i".
        /// </summary>
        protected static string GetIFilePath(string projectDirectory, string sourceFile, int? counter = null)
            => Path.Combine(projectDirectory, Path.GetFileNameWithoutExtension(sourceFile) + counter + ".EVBENOR-Studio.i");

        #endregion

        #region CleanUp

        /// <summary>
        /// Give an array of intermediate files that can be deleted depending on the passed parameters
        /// </summary>
        IEnumerable<string> GetIntermediateFiles(CppAnalysisRunMode mode, bool preservePreprocessedFile)
        {
            if (mode == CppAnalysisRunMode.FirstRun)
            {
                return Enumerable.Empty<string>();
            }
            else if (mode == CppAnalysisRunMode.MergeRun)
            {
                return new string[] { CfgFile, EvbenorStudioCmdFile };
            }
            else
            {
                List<string> files = new List<string>
                {
                    PreprocessorCmdFile,
                    RspFile,
                    CfgFile,
                    EvbenorStudioCmdFile,
                    CompilerVersionCmdFile,
                    PreprocessedFile,
                    DfoFile,
                };
                if (mode == CppAnalysisRunMode.SingleRun)
                {
                    return files;
                }
                else if (mode == CppAnalysisRunMode.Default ||
                         mode == CppAnalysisRunMode.SecondRun)
                {
                    if (preservePreprocessedFile)
                    {
                        files.Remove(PreprocessedFile);
                    }

                    if (mode != CppAnalysisRunMode.SecondRun)
                    {
                        files.Remove(DfoFile);
                    }
                    return files;
                }
                else
                {
                    throw new InvalidEnumArgumentException();
                }
            }
        }

        /// <summary>
        /// Does nothing when the settings keep intermediate files. Each file that fails to delete
        /// is reported through the handler, and the loop goes on to the next one.
        /// </summary>
        public void CleanUpAfterAnalysis(CppAnalysisRunMode mode, Action<string> deleteFileExceptionHandler, bool preservePreprocessedFile = false)
        {
            if (!Settings.RemoveIntermediateFiles)
            {
                return;
            }

            IEnumerable<string> intermediateFiles = GetIntermediateFiles(mode, preservePreprocessedFile);

            foreach (string file in intermediateFiles)
            {
                Exception ex = DeleteIntermediateFile(file);
                if (ex != null)
                {
                    deleteFileExceptionHandler.Invoke(string.Format(Resources.FailedDeleteIntermediateFile, file, ex.Message));
                }
            }
        }

        /// <summary>
        /// Blank paths are skipped. A failed delete is retried once after one second. The method
        /// returns the second failure's exception, or null on success.
        /// </summary>
        Exception DeleteIntermediateFile(string path)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception)
            {
                Thread.Sleep(1000);
                try
                {
                    File.Delete(path);
                }
                catch (Exception ex)
                {
                    return ex;
                }
            }

            return null;
        }
        #endregion
    }
}
