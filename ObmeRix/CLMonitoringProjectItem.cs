/*
 * Turns one monitored compiler invocation into an analysis item and reproduces its preprocessing
 * step. The constructor copies file names and the compiler version from the captured
 * PreprocessedFileInfo and derives system include roots, language and platform. It also reads char
 * signedness, short float and double, Microsoft-extension and await switches from the command-line
 * tokens. GeneratePreprocessedFile adds precompiled-header include directories, tries clang-cl
 * first for CL of major version 17 or lower, and otherwise, or on failure, reruns the original
 * compiler. Each run goes through WritePreprocessorBatFile, which writes a .bat restoring the
 * captured environment plus a .rsp holding the arguments, and then RunPreprocessor, which executes
 * it and returns the exit code and output.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Build.CPPTasks;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Cpp.Helpers;
using BelraVex.ObmeRix.Cpp;
using System.Security.AccessControl;
using System.Security.Permissions;

namespace BelraVex.ObmeRix
{
    public class CLMonitoringProjectItem : StandaloneProjectItem
    {
        /// <summary>
        /// The captured invocation that GeneratePreprocessedFile reproduces.
        /// </summary>
        public PreprocessedFileInfo PreprocessedInfo;
        /// <summary>
        /// Maps a precompiled-header key to the include directories that are added to invocations
        /// using that header.
        /// </summary>
        public Dictionary<string, List<string>> PrecompiledIncludeDirs;
        readonly Version _compilerVersion;
        public Version CompilerVersion { get { return _compilerVersion; } }
        readonly bool _removeIntermediateFiles;
        /// <summary>
        /// Console output encoding read once in the constructor; both generated files are written
        /// in it, except in the Keil case, and its code page is passed to preprocessing.cmd.
        /// </summary>
        Encoding _currentSystemConsoleEncoding;

        public CLMonitoringProjectItem(PreprocessedFileInfo info, Dictionary<string, List<string>> precompiledIncludeDirs, bool removeIntermediateFiles)
        {
            PreprocessedInfo = info;
            SourcefileName = info.SourceFileName;
            PreprocessedFilename = info.PreprocessedFileName;
            Preprocessor = Common.ConvertMonitoringPreprocessorToEnginePreprocessor(info.preprocessor);
            _compilerVersion = info.CompilerVersion;
            PrecompiledIncludeDirs = precompiledIncludeDirs;
            _removeIntermediateFiles = removeIntermediateFiles;

            _currentSystemConsoleEncoding = Console.OutputEncoding;

            
            // System include roots start as all include directories, and PathUtils then filters
            // them against the compiler's folder and the working directory.
            SystemInclRoot = info.IncludeDirs.ToList();
            PathUtils.FilterOutNonSystemPaths(ref SystemInclRoot, Path.GetDirectoryName(info.PreprocessorImageLine), info.WorkingDir);

            // Walks up from the compiler's folder to the first folder whose name ends in "bin" and
            // that has a grandparent, then adds that folder's parent as a system root. Example:
            // for C:\VS\VC\bin\amd64\cl.exe the walk passes amd64, stops at C:\VS\VC\bin and adds
            // C:\VS\VC; a bin folder directly under a drive root is never used.
            DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(info.PreprocessorImageLine));
            while (dir.Parent != null)
            {
                if (dir.Parent.Parent != null && dir.FullName.EndsWith("bin", StringComparison.InvariantCultureIgnoreCase)) {
                    SystemInclRoot.Add(dir.Parent.FullName);
                    break;
                }
                dir = dir.Parent;
            }

            
            // Also fills Platfrom through its out parameter, and later steps pass Platfrom on to
            // the clang helpers.
            Language = Common.GetLanguageVersionByCompilerCommandLine(info, out Platfrom, _compilerVersion);

            var defCharIsUnsigned = false;

            // Tokens come from splitting on spaces and tabs, and the checks below compare whole
            // tokens exactly; only the await check uses StartsWith.
            var compilerArguments = info.PreprocessorCommandLine.Split(new[] { ' ', '\t' }).Select(arg => arg.Trim());

            // Char signedness depends on the compiler: /J or -J for cl and clang-cl, and
            // -funsigned-char for gcc and clang. XC8 makes char unsigned unless -fsigned-char is
            // given, and any other preprocessor keeps signed char.
            if (info.preprocessor == CLMonitoringPreprocessor.CL || info.preprocessor == CLMonitoringPreprocessor.CLANG_CL)
            {
                defCharIsUnsigned = compilerArguments.Any(
                    arg => arg.Equals(@"/J") || arg.Equals(@"-J"));
            }
            else if (info.preprocessor == CLMonitoringPreprocessor.GCC || info.preprocessor == CLMonitoringPreprocessor.CLANG)
            {
                defCharIsUnsigned = compilerArguments.Any(
                    arg => arg.Equals(@"-funsigned-char"));
            }
            else if (info.preprocessor == CLMonitoringPreprocessor.XC8)
            {
                defCharIsUnsigned = !compilerArguments.Any(
                    arg => arg.Equals(@"-fsigned-char"));
                // For XC8 only, short float and short double are on unless switched off; other
                // preprocessors leave DefShortFloat and DefShortDouble untouched.
                DefShortFloat = !compilerArguments.Any(
                    arg => arg.Equals(@"-fno-short-float"));
                DefShortDouble = !compilerArguments.Any(
                    arg => arg.Equals(@"-fno-short-double"));
            }
            DefCharIsUnsigned = defCharIsUnsigned;

            if (info.preprocessor == CLMonitoringPreprocessor.CL || info.preprocessor == CLMonitoringPreprocessor.CLANG_CL)
            {
                // /Za, -Za or /permissive- each count as turning the Microsoft extensions off.
                this.MSExtensionsDisabled = compilerArguments.Any(
                    arg => arg.Equals(@"/Za") || arg.Equals(@"-Za") || arg.Equals("/permissive-"));
            }

            if (info.preprocessor == CLMonitoringPreprocessor.CL)
            {
                // Only plain cl is checked here, not clang-cl, and StartsWith also matches
                // variants of /await that carry a suffix.
                this.MsvcAwait = compilerArguments.Any(
                    arg => arg.StartsWith(@"/await"));
            }
        }

        /// <summary>
        /// Reproduces the preprocessing of the source file and returns true when a run exits with
        /// code 0 and the preprocessed file exists; otherwise preprocessorOutput holds the error
        /// text of the last run. finalPreprocessor becomes CLANG when the clang-cl attempt
        /// succeeded and otherwise stays the captured preprocessor. task.PreprocessorCmdFile ends
        /// up naming the last .bat written.
        /// </summary>
        public bool GeneratePreprocessedFile(CppAnalysisTask task, out string preprocessorOutput,
            out CLMonitoringPreprocessor finalPreprocessor)
        {
            // An environment captured with a single variable is treated as unusable, so nothing
            // runs and the CannotPreprocess message names the source file.
            if (PreprocessedInfo.Environment.Keys.Count == 1)
            {
                preprocessorOutput = string.Format(Resources.CannotPreprocess, Path.GetFileName(PreprocessedInfo.SourceFileName));
                finalPreprocessor = PreprocessedInfo.preprocessor;
                return false;
            }

            int retCode = -1;
            string batfilenname = string.Empty;
            string preprocessorErrorOutput = string.Empty;
            var currentPreprocessedInfo = PreprocessedInfo;
            finalPreprocessor = currentPreprocessedInfo.preprocessor;


            // Include switch of the final preprocessor; it stays empty for unlisted preprocessors,
            // so their precompiled-header directories are added as bare quoted paths.
            var includeDirPrefix = string.Empty;
            if (finalPreprocessor == CLMonitoringPreprocessor.CL || finalPreprocessor == CLMonitoringPreprocessor.CLANG_CL)
            {
                includeDirPrefix = "/I";
            }
            else if (finalPreprocessor == CLMonitoringPreprocessor.CLANG ||
                finalPreprocessor == CLMonitoringPreprocessor.GCC ||
                finalPreprocessor == CLMonitoringPreprocessor.XC8 ||
                finalPreprocessor == CLMonitoringPreprocessor.KEIL5Arm ||
                finalPreprocessor == CLMonitoringPreprocessor.IARArm ||
                finalPreprocessor == CLMonitoringPreprocessor.TiArmCGT ||
                finalPreprocessor == CLMonitoringPreprocessor.C6000)
            {
                includeDirPrefix = "-I";
            }

            // When the invocation uses a known precompiled-header key, each non-blank directory of
            // that key that is not already an include directory (ignoring case) is prepended as a
            // quoted include switch. Trailing backslashes are cut so that none comes right before
            // the closing quote, where Windows argument parsing would read it as escaping the
            // quote. Example: C:\pch\ with cl gives /I "C:\pch" followed by a space.
            if (!string.IsNullOrEmpty(currentPreprocessedInfo.UsePrecompiledHeaderKey) && PrecompiledIncludeDirs.ContainsKey(currentPreprocessedInfo.UsePrecompiledHeaderKey))
            {
                var includeDirString = string.Empty;
                foreach (var precompiledIncludeDir in PrecompiledIncludeDirs[currentPreprocessedInfo.UsePrecompiledHeaderKey])
                {
                    if (!string.IsNullOrEmpty(precompiledIncludeDir) && !string.IsNullOrEmpty(precompiledIncludeDir.Trim())
                        && !currentPreprocessedInfo.IncludeDirs.Any(i => i.Equals(precompiledIncludeDir, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        includeDirString = includeDirString + includeDirPrefix + " \"" + precompiledIncludeDir.TrimEnd(new[] { '\\' }) + "\" ";
                    }
                }
                currentPreprocessedInfo.PreprocessorCommandLine = includeDirString + currentPreprocessedInfo.PreprocessorCommandLine;
            }

            // Set when the original compiler must run: for any preprocessor other than CL of major
            // version 17 or lower, and also when the clang-cl attempt fails.
            bool shouldExecuteAdditionalCommands = false;
            bool isPath = Common.ShouldCompileAsC(currentPreprocessedInfo.PreprocessorCommandLine, SourcefileName, Preprocessor, Platfrom);
            // Try clang-cl and if failed, run the original compiler
            if ((finalPreprocessor == CLMonitoringPreprocessor.CL) &&
                (_compilerVersion.Major <= 17))
            {
                // clang-cl does not support some of the options, so we prepare the list of supported options here
                var preprocessorDefinitions = new List<string>();
                var undefinePreprocessingDefinitions = new List<string>();
                var additionalIncludeDirectories = new List<string>();
                var specialMsvcOptions = string.Empty;

                // Converts the cl arguments into defines, undefines, include directories and a
                // string of extra options, all of which clang-cl accepts.
                ClangHelper.GetClangSpecificOptions(
                    ClangHelper.ConvertClArgsToMetadataItems(currentPreprocessedInfo.PreprocessorCommandLine),
                    isPath,
                    Platfrom,
                    _compilerVersion,
                    SourcefileName,
                    currentPreprocessedInfo.PreprocessorImageLine.ToLower(),
                    ref preprocessorDefinitions,
                    ref undefinePreprocessingDefinitions,
                    ref additionalIncludeDirectories,
                    ref specialMsvcOptions);

                // The MSBuild CL task is used only for GenerateCommandLine to format those lists
                // as a cl-style command line. The extra options go in front, and the full original
                // command line is appended after them.
                var commandLineTask = new CL()
                {
                    Sources = new Microsoft.Build.Framework.ITaskItem[] { new Microsoft.Build.Utilities.TaskItem("") },
                    BuildingInIde = false,
                    PreprocessorDefinitions = preprocessorDefinitions.ToArray(),
                    UndefinePreprocessorDefinitions = undefinePreprocessingDefinitions.ToArray(),
                    AdditionalIncludeDirectories = additionalIncludeDirectories.ToArray(),
                };
                var compilerArgs = commandLineTask.GenerateCommandLine(
                    VCToolTask.CommandLineFormat.ForBuildLog,
                    VCToolTask.EscapeFormat.Default);
                compilerArgs = compilerArgs.Insert(0, specialMsvcOptions);
                compilerArgs += currentPreprocessedInfo.PreprocessorCommandLine;

                // clangInfo, obtained from ShallowCopy, gets the platform's clang path and the
                // rebuilt arguments, while the fallback below runs currentPreprocessedInfo. Its
                // output file name is the one the check after the run looks for.
                var clangInfo = currentPreprocessedInfo.ShallowCopy();
                clangInfo.PreprocessorCommandLine = compilerArgs;
                clangInfo.PreprocessorImageLine = PVSCMD.ConfigFileHelper.GetClangPath(Platfrom);
                // Clang-cl mode makes the call pass --driver-mode=cl before the response file.
                batfilenname = WritePreprocessorBatFile(clangInfo, out string callArguments, true);
                task.PreprocessorCmdFile = batfilenname;
                retCode = RunPreprocessor(clangInfo, out preprocessorErrorOutput, batfilenname, callArguments, task);

                // A non-zero exit or a missing output file sends control to the original compiler,
                // whose run then replaces the clang-cl error output.
                if (retCode != 0 || !File.Exists(currentPreprocessedInfo.PreprocessedFileName))
                {
                    shouldExecuteAdditionalCommands = true;
                }
                else
                {
                    finalPreprocessor = CLMonitoringPreprocessor.CLANG;
                }
            }
            else
            {
                shouldExecuteAdditionalCommands = true;
            }
            if (shouldExecuteAdditionalCommands)
            {
                batfilenname = WritePreprocessorBatFile(currentPreprocessedInfo, out string callArguments);
                task.PreprocessorCmdFile = batfilenname;
                retCode = RunPreprocessor(currentPreprocessedInfo, out preprocessorErrorOutput, batfilenname, callArguments, task);
            }

            if (retCode == 0 && File.Exists(currentPreprocessedInfo.PreprocessedFileName))
            {
                preprocessorOutput = string.Empty;
                return true;
            }

            preprocessorOutput = preprocessorErrorOutput;
            return false;
        }

        /// <summary>
        /// Writes a .bat file that restores the captured environment and calls the compiler with
        /// its arguments read from a .rsp response file; returns the .bat path and the arguments
        /// its call gives the compiler.
        /// </summary>
        private string WritePreprocessorBatFile(PreprocessedFileInfo target, out string callArguments, bool isClangCl = false)
        {
            // Clang-cl mode is accepted only for a cl target.
            if (isClangCl && target.preprocessor != CLMonitoringPreprocessor.CL)
                throw new ArgumentException("clang-cl mode should only be used with CL preprocessor target.");
            // Files go to the working directory unless PathUtils redirects a system path to the
            // temp folder.
            var outputDir = PathUtils.RedirectToTempIfSystemPath(target.WorkingDir);
            const string targetBatFileNameTemplate = "{0}.CLMonitoring.bat";
            // The name is built from the base name of the preprocessed file, the source extension,
            // the preprocessor and the owner PID. Example: base main, source main.cpp,
            // preprocessor CL and PID 42 give main.cpp_CL_42.CLMonitoring.bat and
            // main.cpp_CL_42.CLMonitoring.bat.rsp.
            string targetFileName = PathUtils.GetFilenameWithoutEVBENORStudioExtension(target.PreprocessedFileName) +
                                    Path.GetExtension(target.SourceFileName) + "_" + target.preprocessor.ToString() + "_" + target.OwnerPID;
            // The working directory read on Windows ends with a separator, elsewhere it may not.
            var targetBatFile = Path.Combine(outputDir, string.Format(targetBatFileNameTemplate, targetFileName));
            var targetCmdLineFile = targetBatFile + ".rsp";

            var fileLines = new List<string>();
            fileLines.Add("@ECHO OFF");
            // Each captured variable becomes a set line, except VS_UNICODE_OUTPUT, MPCL_ keys and
            // values with line breaks, which a one-line set can't hold. The cmd metacharacters & |
            // ( ) < > are escaped with ^, so a&b is written as a^&b.
            foreach (var kvp in target.Environment)
            {
                var key = kvp.Key;
                var val = kvp.Value;
                if (!key.Equals("VS_UNICODE_OUTPUT", StringComparison.InvariantCultureIgnoreCase)
                    && !key.StartsWith("MPCL_", StringComparison.InvariantCultureIgnoreCase)
                    && !val.Contains("\n") && !val.Contains("\r"))
                {
                    val = val.Replace("&", "^&").Replace("|", "^|").Replace("(", "^(").Replace(")", "^)").Replace("<", "^<").Replace(">", "^>");
                    fileLines.Add("set " + key + "=" + val);
                }
            }

            var preprocessorImage = target.PreprocessorImageLine;

            // The response-file switch depends on the compiler: --via for Keil 5, -f for IAR, -@
            // for TI tools and @ for the rest. Example: gcc gets @"name.rsp" and Keil gets --via
            // "name.rsp".
            var additionalCommandArg = string.Empty;
            if (target.preprocessor == CLMonitoringPreprocessor.KEIL5Arm)
            {
                additionalCommandArg = "--via ";
            }
            else if (target.preprocessor == CLMonitoringPreprocessor.IARArm)
            {
                additionalCommandArg = "-f";
            }
            else if (target.preprocessor == CLMonitoringPreprocessor.TiArmCGT || target.preprocessor == CLMonitoringPreprocessor.C6000)
            {
                additionalCommandArg = "-@";
            }
            else
            {
                additionalCommandArg = "@";
            }
            // When output was redirected, the .rsp lies outside the working directory and needs
            // its full path; otherwise the bare name resolves there, because RunPreprocessor runs
            // in the working directory.
            var shouldRedirectOutput = !string.Equals(outputDir, target.WorkingDir, StringComparison.OrdinalIgnoreCase);
            callArguments = (isClangCl ? "--driver-mode=cl " : string.Empty) + additionalCommandArg + @""""
                + (shouldRedirectOutput ? targetCmdLineFile : Path.GetFileName(targetCmdLineFile)) + @"""";
            // 2>&1 merges the compiler's error stream into standard output, which is the one
            // stream RunPreprocessor reads on Windows.
            fileLines.Add(@"@call """ + preprocessorImage + @""" " + callArguments + " 2>&1");

            File.WriteAllLines(targetBatFile, fileLines.ToArray(), _currentSystemConsoleEncoding);

            // With a UTF-8 console encoding that has a preamble, Keil's response file is written
            // as UTF-8 without one; every other case uses the console encoding.
            var encodingForRSP =
                (target.preprocessor == CLMonitoringPreprocessor.KEIL5Arm  // possible UTF8-BOM in cmd-file is an error in Keil 5.
                     && Encoding.UTF8 == _currentSystemConsoleEncoding
                     && _currentSystemConsoleEncoding.GetPreamble() != null && _currentSystemConsoleEncoding.GetPreamble().Length > 0) ? new UTF8Encoding(false) : _currentSystemConsoleEncoding;
            File.WriteAllText(targetCmdLineFile, target.PreprocessorCommandLine, encodingForRSP);
            return targetBatFile;
        }

        /// <summary>
        /// Runs the generated command and returns its exit code, with output holding what the
        /// command printed.
        /// </summary>
        private int RunPreprocessor(PreprocessedFileInfo info, out string output, string batfilename, string callArguments, CppAnalysisTask task)
        {
            // preprocessing.cmd runs under cmd, which only Windows has: elsewhere the .bat's call
            // runs directly, in the environment the .bat sets, with both of its streams (2>&1).
            if (!EnvironmentUtils.IsWindows)
            {
                // On this branch the compiler runs directly with callArguments, which name the
                // .rsp, in WorkingDir and with the captured environment; the helper's second
                // output is discarded.
                return ProcessHelper.RunProcessWithArgs(info.PreprocessorImageLine, callArguments, info.WorkingDir,
                    info.Environment, task, out output, out _).Value;
            }

            Process proc = new Process();

            // preprocessing.cmd is looked up beside the module and receives the .bat path and the
            // console code page as arguments.
            string fileName = EnvironmentUtils.GetModuleDirectory() + Path.DirectorySeparatorChar + @"preprocessing.cmd";
            // The whole quoted line goes into FileName, and Arguments stays empty.
            proc.StartInfo.FileName = string.Format(@"""{0}"" ""{1}"" ""{2}""", fileName, batfilename, _currentSystemConsoleEncoding.CodePage);

            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;

            // Only standard output is redirected, because the .bat already folds the compiler's
            // errors into it.
            proc.StartInfo.RedirectStandardOutput = true;

            proc.StartInfo.WorkingDirectory = info.WorkingDir;
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

            // A failing start is retried once after one second, and a second failure propagates to
            // the caller.
            try
            {
                proc.Start();
            }
            catch (Exception)
            {
                System.Threading.Thread.Sleep(1000);
                proc.Start();
            }
            // Reading the stream to the end before WaitForExit keeps a full pipe buffer from
            // blocking the child while this thread waits.
            output = proc.StandardOutput.ReadToEnd();

            proc.WaitForExit();
            return proc.ExitCode;
        }
    };
}
