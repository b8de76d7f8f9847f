using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Build.Evaluation;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Cpp;
using BelraVex.ObmeRix.Cpp.Helpers;

namespace PVSCMD
{
    /// <summary>
    /// What the command line's C++ analysis reads of a .vcxproj's settings for the preprocessor, and
    /// the files it writes for the preprocessor and the analyzer core.
    /// </summary>
    internal static class ConfigFileHelper
    {
        /// <summary>
        /// The include folders of a source file: its own AdditionalIncludeDirectories, then the
        /// project's VC++ IncludePath, each expanded, relative ones taken from the project folder.
        /// </summary>
        public static List<string> GetAllIncludes(MSBuildAnalysisTask task)
        {
            var project = task.ParentProject.EvalProject;
            var itemIncludes = task.ParentItem != null && task.ParentItem.HasMetadata("AdditionalIncludeDirectories")
                ? MSBuildUtils.ExpandValue(task.ParentItem, "AdditionalIncludeDirectories", project)
                : string.Empty;
            var projectIncludes = MSBuildUtils.ExpandValue(project.GetPropertyValue("IncludePath"), project);

            return (itemIncludes + ";" + projectIncludes)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(include => include.Trim())
                .Where(include => include.Length > 0 && !include.StartsWith("%("))
                .Select(include => Path.IsPathRooted(include) ? include : Path.Combine(project.DirectoryPath, include))
                .Distinct(EnvironmentUtils.OSDependentPathComparer)
                .ToList();
        }

        /// <summary>
        /// The folder of the compiler whose system headers the dependencies leave out (VCInstallDir).
        /// </summary>
        public static string GetPreprocessorInstallDir(ICollection<ProjectProperty> projectProperties)
        {
            var property = projectProperties?.FirstOrDefault(prop => string.Equals(prop.Name, "VCInstallDir", StringComparison.OrdinalIgnoreCase));
            return property == null ? string.Empty : MSBuildUtils.ExpandValue(property, property.Project);
        }

        private static readonly ConcurrentDictionary<string, Version> CompilerVersions = new ConcurrentDictionary<string, Version>();

        /// <summary>
        /// The clang beside the program: the 64-bit one only for an x64 target on a 64-bit system.
        /// </summary>
        public static string GetClangPath(string targetPlatform)
        {
            var clangFolder = Environment.Is64BitOperatingSystem && targetPlatform == "x64" ? "x64" : "x86";
            return Path.Combine(EnvironmentUtils.GetModuleDirectory(), clangFolder, "clang.exe");
        }

        /// <summary>
        /// Writes the preprocessor's arguments (.rsp) and the command file that sets the toolset's
        /// environment and calls the preprocessor with them; returns the command file, or empty on
        /// cancellation.
        /// </summary>
        public static string CreatePreprocessorCmdFile(MSBuildAnalysisTask task, PreprocessorEnum preprocessor, string preprocessorFileName, CancellationToken cancellationToken)
        {
            var commandLine = PreprocessorCommandLineHelper.GetPreprocessorCommandLine(task, preprocessor, cancellationToken);
            if (cancellationToken.IsCancellationRequested || string.IsNullOrWhiteSpace(commandLine))
                return string.Empty;

            task.PreprocessorCmdFile = GetIntermediateFile(task, "_" + preprocessor + ".EVBENOR-Studio.cmd");
            File.WriteAllText(task.RspFile, commandLine, EntryPoint.DefaultSystemConsoleEncoding);
            // The clang beside the program reads the cl-style arguments in cl's driver mode.
            var driverMode = preprocessor == PreprocessorEnum.Clang || preprocessor == PreprocessorEnum.VisualCPPAfterClang ? "--driver-mode=cl " : string.Empty;
            File.WriteAllText(task.PreprocessorCmdFile,
                VcVarsCache.GetEnvironmentVariables(task.ParentProject, preprocessor == PreprocessorEnum.MicrosoftClang)
                + "@call \"" + preprocessorFileName + "\" " + driverMode + "@\"" + task.RspFile + "\" 2>&1" + Environment.NewLine,
                EntryPoint.DefaultSystemConsoleEncoding);
            return task.PreprocessorCmdFile;
        }

        /// <summary>
        /// Writes the analyzer core's configuration for one preprocessed file and returns its path.
        /// </summary>
        public static string CreateCfgFile(MSBuildAnalysisTask task, ApplicationSettings settings, LicenseInfo licenseStatus,
            List<string> rulesConfigPaths, CancellationToken cancellationToken, bool obfuscateResults, string licFilePath,
            CppAnalysisRunMode analysisMode, bool dependencyCacheFiltersMode)
        {
            task.CfgFile = GetIntermediateFile(task, ".EVBENOR-Studio.cfg");
            var isC = ShouldCompileAsC(task, task.FinalPreprocessor);
            var lines = new List<string> { "source-file = " + task.SourceFilePath, "new-output-format=yes" };

            // Directory masks of the settings (a rooted one without a drive matches on any drive)
            // and the compiler's own folder are left out of the analysis.
            var excludes = settings.PathMasks.Where(mask => mask.IndexOfAny(new[] { '\\', '/', ':' }) >= 0)
                .Select(mask => Path.IsPathRooted(mask) && !mask.Contains(':') ? "*" + mask + "*" : mask)
                .Append(GetPreprocessorInstallDir(task.ProjectProperties));
            foreach (var exclude in excludes.Select(path => path.Trim().TrimEnd('\\', '/').Trim('"')).Where(path => path.Length > 0).Distinct())
                lines.Add("exclude-path = " + exclude);

            lines.Add("analysis-mode=" + SettingsUtils.GetAnalysisMode(settings));
            lines.Add("independent=no");
            lines.Add("skip-cl-exe = yes");
            lines.Add("i-file = " + task.PreprocessedFile);
            if (analysisMode == CppAnalysisRunMode.FirstRun)
            {
                File.Create(task.DfoFile).Close();
                lines.Add("intermodular=first-run");
                lines.Add("intermodular-file=" + task.DfoFile);
            }
            else if (analysisMode == CppAnalysisRunMode.SecondRun)
            {
                lines.Add("intermodular=second-run");
                lines.Add("intermodular-file=" + task.MergeDfoFile);
            }
            // The setting's 999999 stands for no timeout (0).
            lines.Add("timeout=" + ((int)settings.AnalysisTimeout == 999999 ? 0 : (int)settings.AnalysisTimeout));
            if (!string.IsNullOrEmpty(settings.TypesForNonLargeArrays))
                lines.Add("safe-types-filename=" + settings.TypesForNonLargeArrays);
            if (!string.IsNullOrEmpty(settings.SafeTypes))
                lines.Add("disabled-safe-types-groups=" + settings.SafeTypes);
            lines.Add(string.Empty);
            lines.Add("platform = " + task.TargetPlatform);
            lines.Add("language = " + (isC ? "C" : "C++"));
            // LanguageStandard(_C) values: stdcpp14, stdcpp17, stdcpp20, stdcpplatest; stdc11, stdc17,
            // stdclatest; none (Default) gives c++14 or c99.
            var standard = GetMetadataValue(task, isC ? "LanguageStandard_C" : "LanguageStandard");
            var prefix = isC ? "stdc" : "stdcpp";
            var version = standard.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? standard.Substring(prefix.Length) : string.Empty;
            if (version.Equals("latest", StringComparison.OrdinalIgnoreCase))
                version = "20";
            lines.Add("std = " + (isC ? "c" : "c++") + (version.Length > 0 ? version : isC ? "99" : "14"));
            if (task.ParseOnly)
                lines.Add("skip-analysis=yes");
            lines.Add("stage=inprogress");
            lines.Add("remove-intermediate-files=" + (settings.RemoveIntermediateFiles ? "yes" : "no"));
            lines.Add("display-dependencies=yes");
            lines.Add("preprocessor= " + (task.FinalPreprocessor == PreprocessorEnum.VisualCPP ? "visualcpp" : "clang"));
            // The licence path is written only for a valid registration.
            if (licenseStatus.RegistrationState == LicenseInfo.RegistrationStates.Valid)
                lines.Add("lic-file=" + licFilePath);
            lines.AddRange(rulesConfigPaths.Select(path => "rules-config=" + path));

            File.WriteAllLines(task.CfgFile, lines, Encoding.Default);
            return task.CfgFile;
        }

        /// <summary>
        /// Writes the merge run's configuration: the per-file intermodular results that exist, then
        /// the merge file, emptied here so that no earlier run is merged in.
        /// </summary>
        public static string CreateCfgMergeFile(MSBuildAnalysisTask task, CancellationToken cancellationToken, IEnumerable<string> intermodularFiles)
        {
            task.CfgFile = task.MergeDfoFile + ".cfg";
            var lines = new List<string> { "intermodular=merge-info" };
            lines.AddRange(intermodularFiles.Where(File.Exists).Select(file => "intermodular-file=" + file));
            lines.Add("intermodular-file=" + task.MergeDfoFile);
            File.Create(task.MergeDfoFile).Close();
            File.WriteAllLines(task.CfgFile, lines, Encoding.Default);
            return task.CfgFile;
        }

        /// <summary>
        /// The file is C when its CompileAs (or a /TC, /TP in its additional options, the last one
        /// winning) says so, else when its extension is .c.
        /// </summary>
        public static bool ShouldCompileAsC(MSBuildAnalysisTask task, PreprocessorEnum preprocessor)
        {
            var compileAs = GetMetadataValue(task, "CompileAs");
            var compileAsSwitch = compileAs == "CompileAsC" ? "/TC " : compileAs == "CompileAsCpp" ? "/TP " : string.Empty;
            return Common.ShouldCompileAsC(compileAsSwitch + GetMetadataValue(task, "AdditionalOptions") + " ",
                task.SourceFilePath, PreprocessorEnum.VisualCPP, task.TargetPlatform);
        }

        /// <summary>
        /// The version cl.exe prints in the toolset's environment, one run per toolset and platform.
        /// </summary>
        public static Version GetCompilerVersion(MSBuildAnalysisTask task)
        {
            return CompilerVersions.GetOrAdd(task.ParentProject.ToolSet + "|" + task.TargetPlatform, key =>
            {
                task.CompilerVersionCmdFile = GetIntermediateFile(task, ".EVBENOR-Studio.version.cmd");
                File.WriteAllText(task.CompilerVersionCmdFile,
                    VcVarsCache.GetEnvironmentVariables(task.ParentProject, false) + "@cl.exe" + Environment.NewLine,
                    EntryPoint.DefaultSystemConsoleEncoding);
                ProcessHelper.RunProcessWithArgs("cmd.exe", "/c \"" + task.CompilerVersionCmdFile + "\"", task, out string output);
                var match = Regex.Match(output ?? string.Empty, @"\d+(?:\.\d+)+");
                if (!match.Success)
                    throw new FailedToGetCompilerVersionException(string.Format(Resources.CannotGetCompilerVersion, output));
                return new Version(match.Value);
            });
        }

        /// <summary>
        /// The forced includes of the file; a file that uses a precompiled header gets the header
        /// it was made from first, so that it is read without the .pch.
        /// </summary>
        public static List<string> RestoreHeadersFromPch(MSBuildAnalysisTask task)
        {
            var headers = GetMetadataValue(task, "ForcedIncludeFiles").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(header => header.Trim()).Where(header => header.Length > 0).ToList();
            var pchHeader = GetMetadataValue(task, "PrecompiledHeaderFile");
            if (string.Equals(GetMetadataValue(task, "PrecompiledHeader"), "Use", StringComparison.OrdinalIgnoreCase)
                && pchHeader.Length > 0 && !headers.Contains(pchHeader, StringComparer.OrdinalIgnoreCase))
                headers.Insert(0, pchHeader);
            return headers;
        }

        private static string GetMetadataValue(MSBuildAnalysisTask task, string name)
        {
            var item = task.MetadataItems.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
            return item == null ? string.Empty : MSBuildUtils.ExpandValue(item.EvaluatedValue, task.ParentProject.EvalProject).Trim();
        }

        /// <summary>
        /// A file beside the preprocessed one (or in the temporary folder for a system folder),
        /// named after it with the source's extension kept, e.g. "a.cpp.EVBENOR-Studio.cfg".
        /// </summary>
        private static string GetIntermediateFile(MSBuildAnalysisTask task, string suffix)
        {
            return Path.Combine(PathUtils.RedirectToTempIfSystemPath(task.CompilerWorkingDirectory),
                PathUtils.GetFilenameWithoutEVBENORStudioExtension(task.PreprocessedFile) + Path.GetExtension(task.SourceFilePath) + suffix);
        }
    }

    internal static partial class EntryPoint
    {
        /// <summary>
        /// The system console's encoding, which the child processes (vcvars) write their output in.
        /// </summary>
        public static Encoding DefaultSystemConsoleEncoding { get; } = EnvironmentUtils.GetSystemConsoleEncoding();
    }
}
