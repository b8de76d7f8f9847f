/*
 * Starts external processes: the analyzer executable, the preprocessing cmd script, and any image
 * with arguments. Each one's output is read asynchronously, line by line. Every started process is
 * entered in the shared EvbenorProcessPiDs dictionary before its output is read and removed after
 * it exits, so KillAllEvbenorProcesses can kill the process trees still running and delete their
 * tasks' intermediate files. Before a child starts, the system directory is put at the front of
 * its PATH when the current process's PATH lacks it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Cpp.Helpers {
    /// <summary>
    /// Functions for working with external processes.
    /// </summary>
    public static class ProcessHelper {
        /// <summary>
        /// Runs the analyzer with cmdLine, sends its stdout and stderr lines to the task's
        /// handlers, stores the exit code on the task and then calls task.CompileStrOutput. If
        /// cancellation was already requested, nothing runs and no exit code is set.
        /// </summary>
        public static void RunEvbenorStudioExe(string cmdLine, CppAnalysisTask task,
                                           CancellationToken cancellationToken) {
            if (cancellationToken.IsCancellationRequested) {
                return;
            }

            var procEvbenorStudio = new Process {
                                                StartInfo = {
                                                                UseShellExecute = false,
                                                                RedirectStandardError = true,
                                                                RedirectStandardOutput = true,
                                                                CreateNoWindow = true,
                                                                WorkingDirectory = task.CompilerWorkingDirectory,
                                                                FileName = EnvironmentUtils.GetEVBENORStudioExePath(task.Settings),
                                                                Arguments = cmdLine,
                                                                StandardErrorEncoding = Encoding.UTF8,
                                                                StandardOutputEncoding = Encoding.UTF8
                                                            },
                                                EnableRaisingEvents = true
                                            };

            // The check reads the PATH of this process, while the prepend changes only the child's
            // copy of the environment.
            if (!IsSystem32PathPresent()) {
                procEvbenorStudio.StartInfo.EnvironmentVariables["path"] = Environment.SystemDirectory + ";" +
                                                                       (procEvbenorStudio.StartInfo.
                                                                                      EnvironmentVariables["path"] ??
                                                                        string.Empty);
            }

            // A failed start is tried once more after one second; if that second Start also
            // throws, the exception goes to the caller.
            try {
                procEvbenorStudio.Start();
            } catch (Exception) {
                Thread.Sleep(1000);
                procEvbenorStudio.Start();
            }

            try {
                // Lowering the priority is optional; an exception here, for example because the
                // process has already exited, is ignored.
                procEvbenorStudio.PriorityClass = ProcessPriorityClass.BelowNormal;
            } catch (Exception) {
            }

            // The process is registered before reading starts, so KillAllEvbenorProcesses can
            // find it while it runs.
            ChangeCurrentProcessesList(true, procEvbenorStudio.Id, task);
            // Asynchronously read the standard output of the spawned process. 
            // This raises OutputDataReceived events for each line of output.
            procEvbenorStudio.ErrorDataReceived += task.ProcessStdErr;
            // Both handlers are attached before the Begin...ReadLine calls, so no line is raised
            // before a handler is in place.
            procEvbenorStudio.OutputDataReceived += task.ProcessStdOut;
            procEvbenorStudio.BeginErrorReadLine();
            procEvbenorStudio.BeginOutputReadLine();
            // The wait has no timeout, and it also waits for the redirected streams to finish, so
            // the task has every output line before CompileStrOutput runs.
            procEvbenorStudio.WaitForExit();
            ChangeCurrentProcessesList(false, procEvbenorStudio.Id, task);
            // ExitCode must be read before Close, which releases the process handle.
            task.EVBENORExitCode = procEvbenorStudio.ExitCode;
            procEvbenorStudio.Close();

            task.CompileStrOutput();
        }

        /// <summary>
        /// Runs preprocessing.cmd from the module directory through cmd.exe, passing cmdPath as its
        /// one argument; the outer quote pair keeps cmd's /c handling from removing the inner
        /// quotes. It makes at most two attempts, stopping at the first exit code 0 or once
        /// cancellation is requested.
        /// </summary>
        public static int RunPreprocessing(string cmdPath, CppAnalysisTask task, CancellationToken cancellationToken) {
            string cmdLine = "/c \"\"" + EnvironmentUtils.GetModuleDirectory() + Path.DirectorySeparatorChar +
                             "preprocessing.cmd\" \"" +
                             cmdPath + "\"\"";
            string processOutput = string.Empty;
            int exitCode = 0;
            for (int i = 0; i < 2; i++) {
                exitCode = RunProcessWithArgs("cmd.exe", cmdLine, task, out processOutput);
                if (exitCode == 0 || cancellationToken.IsCancellationRequested) {
                    break;
                }
            }
            // On failure, only the output of the last attempt is added to the task's standard
            // error text.
            if (exitCode != 0) {
                task.StrStandardError += processOutput;
            }
            return exitCode;
        }

        /// <summary>
        /// Uses the compiler working directory, no added environment and the default timeout of -1,
        /// which waits without limit, so the nullable result is never null and .Value holds the
        /// exit code.
        /// </summary>
        public static int RunProcessWithArgs(string image, string arguments, CppAnalysisTask task, out string processOutput) {
            bool hasExited;
            return RunProcessWithArgs(image, arguments, task.CompilerWorkingDirectory,
                                      new Dictionary<string, string>(), task, out processOutput, out hasExited).Value;
        }

        /// <summary>
        /// Run external process with the specified arguments.
        /// </summary>
        /// <param name="image">Process file name.</param>
        /// <param name="arguments">Process arguments to start with.</param>
        /// <param name="workingDirectory">Working directory for the process.</param>
        /// <param name="processEnvironment">Environment options (<see cref="https://msdn.microsoft.com/library/system.diagnostics.processstartinfo.environmentvariables.aspx"/>)</param>
        /// <param name="task">Current EVBENOR-Studio analysis task.</param>
        /// <param name="processOutput">Process output result.</param>
        /// <param name="hasExited">Process exit status.</param>
        /// <param name="timeout">Process running timeout.</param>
        /// <param name="outputEncoding">Encoding for standard/error output stream.</param>
        public static int? RunProcessWithArgs(string image, string arguments,
                                              string workingDirectory, Dictionary<string, string> processEnvironment,
                                              CppAnalysisTask task, out string processOutput, out bool hasExited,
                                              int timeout = -1, Encoding outputEncoding = null) {
            // Returns the exit code, or null when the process did not exit within timeout
            // milliseconds. In that case processOutput is null and the whole process tree is
            // killed.
            Process procPreproc = PrepareProcess(image, processEnvironment);
            procPreproc.StartInfo.Arguments = arguments;
            procPreproc.StartInfo.WorkingDirectory = workingDirectory;
            if (outputEncoding != null) {
                procPreproc.StartInfo.StandardErrorEncoding = outputEncoding;
                procPreproc.StartInfo.StandardOutputEncoding = outputEncoding;
            }
            string output = string.Empty;
            var outputLocker = new object();

            // Stdout and stderr lines are joined into one string in the order they arrive. The
            // lock is needed because the two streams raise events on different threads. A null
            // e.Data at the end of a stream adds an empty line.
            DataReceivedEventHandler outputReadLine = (sender, e) => {
                                                          lock (outputLocker) {
                                                              output += e.Data + Environment.NewLine;
                                                          }
                                                      };
            procPreproc.OutputDataReceived += outputReadLine;
            procPreproc.ErrorDataReceived += outputReadLine;

            procPreproc.Start();
            int pid = procPreproc.Id;

            // The process is registered only after Start succeeds, so a Start exception leaves no
            // entry in the shared dictionary.
            ChangeCurrentProcessesList(true, pid, task);
            // Asynchronously read the standard output of the spawned process.
            // This raises OutputDataReceived events for each line of output.
            procPreproc.BeginOutputReadLine();
            procPreproc.BeginErrorReadLine();

            // With the default of -1, WaitForExit(timeout) waits without limit and returns true
            // once the process ends.
            hasExited = procPreproc.WaitForExit(timeout);
            if (hasExited) {
                // The second, parameterless wait lets the async readers deliver their last lines
                // before output is copied.
                procPreproc.WaitForExit();
                processOutput = output;
            } else {
                processOutput = null;
                // Reading stops before the tree is killed, so no more lines reach output after the
                // timeout.
                procPreproc.CancelErrorRead();
                procPreproc.CancelOutputRead();
                KillProcessTree(pid);
            }
            ChangeCurrentProcessesList(false, pid, task);
            // ExitCode is read only when the process exited; in the timeout case it is not read.
            return hasExited ? (int?)procPreproc.ExitCode : null;
        }

        /// <summary>
        /// Kills the tree of each registered process and, if asked, deletes the five intermediate
        /// files of that process's task. An exception while deleting skips the rest of that entry's
        /// files but not the other entries. Entries are not removed here; each running method
        /// removes its own entry once its wait returns.
        /// </summary>
        public static void KillAllEvbenorProcesses(bool removeIntermediateFiles) {
            foreach (KeyValuePair<int, CppAnalysisTask> processPiDesc in EvbenorProcessPiDs) {
                KillProcessTree(processPiDesc.Key);
                try {
                    if (removeIntermediateFiles && processPiDesc.Value != null) {
                        File.Delete(processPiDesc.Value.SourceFilePath + ".clang.cmd");
                        File.Delete(processPiDesc.Value.SourceFilePath + ".cl.cmd");
                        File.Delete(processPiDesc.Value.PreprocessedFile);
                        File.Delete(processPiDesc.Value.CfgFile);
                        File.Delete(processPiDesc.Value.DfoFile);
                    }
                } catch { }
            }
        }

        /// <summary>
        /// Enumerates all EVBENOR-Studio's runnung processes.
        /// </summary>
        public static ConcurrentDictionary<int, CppAnalysisTask> EvbenorProcessPiDs { get; } =
            new ConcurrentDictionary<int, CppAnalysisTask>();

        /// <summary>
        /// Terminates process tree for the process PID.
        /// </summary>
        /// <param name="pid">Parent process ID.</param>
        public static void KillProcessTree(int pid) {
            // Runs "Taskkill.exe /PID n /T /F", e.g. " /PID 1234 /T /F", which force-ends the
            // process and all its children. The call blocks until taskkill finishes.
            var stkillproc = new ProcessStartInfo("Taskkill.exe") {
                                                                      Arguments = string.Format(" /PID {0} /T /F",
                                                                              pid),
                                                                      UseShellExecute = false,
                                                                      WorkingDirectory =
                                                                          Environment.GetFolderPath(
                                                                              Environment.SpecialFolder.System),
                                                                      CreateNoWindow = true
                                                                  };
            Process killproc = Process.Start(stkillproc);
            killproc.WaitForExit();
        }

        /// <summary>
        /// Initializes <see cref="Process" /> object.
        /// </summary>
        private static Process PrepareProcess(string image,
                                              Dictionary<string, string> processEnvironment) {
            // The start info begins with a copy of this process's environment. The given entries
            // are applied on top of it, with VS_UNICODE_OUTPUT and any MPCL_ variable skipped, and
            // an existing key is overwritten.
            var procPreproc = new Process();
            var startInfo = new ProcessStartInfo(image) {
                                                            UseShellExecute = false,
                                                            CreateNoWindow = true
                                                        };
            foreach (var env in processEnvironment) {
                if (env.Key.Equals("VS_UNICODE_OUTPUT", StringComparison.InvariantCultureIgnoreCase) ||
                    env.Key.StartsWith("MPCL_", StringComparison.InvariantCultureIgnoreCase)) {
                    continue;
                }
                if (!startInfo.EnvironmentVariables.ContainsKey(env.Key)) {
                    startInfo.EnvironmentVariables.Add(env.Key, env.Value);
                } else {
                    startInfo.EnvironmentVariables[env.Key] = env.Value;
                }
            }
            // In case if user manualy setting envirionment variables in his Bache session
            // On compile stage 'path' variable from envirionment variables needs to be appended with: ";SYSTEM_ROOT\system32;" 
            // Otherwise will be an error: "Compiler was not found"
            if (!IsSystem32PathPresent()) {
                startInfo.EnvironmentVariables["path"] = Environment.SystemDirectory + ";" +
                                                         (startInfo.EnvironmentVariables["path"] ?? string.Empty);
            }
            // Both streams are redirected so that the caller can read them with Begin...ReadLine;
            // UseShellExecute is false, which redirection requires.
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            procPreproc.StartInfo = startInfo;
            return procPreproc;
        }

        /// <summary>
        /// Checks is system-protected windows system32 folder presents in the path.
        /// </summary>
        private static bool IsSystem32PathPresent() {
            // Returns false for an empty PATH. Otherwise it lowercases PATH and the system
            // directory and looks for that directory as an entry, with or without a trailing
            // separator, at the end or followed by ';'. For example,
            // "c:\windows\system32;c:\tools" matches.
            string path = Environment.GetEnvironmentVariable("path");
            if (string.IsNullOrEmpty(path)) {
                return false;
            }
            path = path.ToLower();
            string systemProtected = Environment.SystemDirectory.ToLower();
            if ((!path.EndsWith(systemProtected)) && (!path.EndsWith(systemProtected + Path.DirectorySeparatorChar)) &&
                (!path.Contains(systemProtected + ";")) &&
                (!path.Contains(systemProtected + Path.DirectorySeparatorChar + ";"))) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds or removes the PID in the shared dictionary. A failed TryAdd or TryRemove is
        /// retried once after one second, and the result of that retry is ignored. On removal the
        /// out value overwrites the local task parameter and is not used.
        /// </summary>
        private static void ChangeCurrentProcessesList(bool addToList, int processId, CppAnalysisTask task = null) {
            if (addToList) {
                if (!EvbenorProcessPiDs.TryAdd(processId, task)) {
                    Thread.Sleep(1000);
                    EvbenorProcessPiDs.TryAdd(processId, task);
                }
            } else if (!EvbenorProcessPiDs.TryRemove(processId, out task)) {
                Thread.Sleep(1000);
                EvbenorProcessPiDs.TryRemove(processId, out task);
            }
        }
    }
}
