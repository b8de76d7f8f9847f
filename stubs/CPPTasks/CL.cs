// Stand-in for Microsoft.Build.CPPTasks.VCToolTask, Microsoft.Build.CPPTasks.CL and
// Microsoft.Build.CPPTasks.ClangCompile (Visual Studio's C++ MSBuild tasks): the tasks' switches
// rendered as cl.exe and clang command-line text.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Build.Framework;

namespace Microsoft.Build.CPPTasks
{
    /// <summary>
    /// Unlike the real VCToolTask, which derives from MSBuild's ToolTask and runs the tool, this
    /// class only builds command-line text. GenerateCommandLine ignores both format arguments.
    /// </summary>
    public abstract class VCToolTask
    {
        public enum CommandLineFormat
        {
            ForBuildLog,
            ForTracking
        }

        public enum EscapeFormat
        {
            Default
        }

        public ITaskItem[] Sources { get; set; } = new ITaskItem[0];
        public bool BuildingInIde { get; set; }
        public string AdditionalOptions { get; set; }

        /// <summary>
        /// The switches of the task, each followed by a space, then the additional options, then
        /// the sources.
        /// </summary>
        public virtual string GenerateCommandLine(CommandLineFormat format = CommandLineFormat.ForBuildLog, EscapeFormat escapeFormat = EscapeFormat.Default)
        {
            var builder = new StringBuilder();
            foreach (KeyValuePair<string, string> item in Switches())
                builder.Append(item.Key).Append(Quote(item.Value)).Append(' ');
            if (!string.IsNullOrWhiteSpace(AdditionalOptions))
                builder.Append(AdditionalOptions.Trim()).Append(' ');
            foreach (ITaskItem source in Sources.Where(s => !string.IsNullOrWhiteSpace(s.ItemSpec)))
                builder.Append(Quote(source.ItemSpec)).Append(' ');
            return builder.ToString();
        }

        protected static KeyValuePair<string, string> Switch(string name, string value = "")
        {
            return new KeyValuePair<string, string>(name, value);
        }

        protected abstract IEnumerable<KeyValuePair<string, string>> Switches();

        private static string Quote(string value)
        {
            if (value.Length == 0 || value.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
                return value;
            // A trailing backslash is doubled so that it does not escape the closing quote.
            return "\"" + value.Replace("\"", "\\\"") + (value.EndsWith("\\") ? "\\" : string.Empty) + "\"";
        }
    }

    public class CL : VCToolTask
    {
        private static readonly Dictionary<string, string> ManagedSwitches = new Dictionary<string, string>
        {
            ["true"] = "/clr", ["Pure"] = "/clr:pure", ["Safe"] = "/clr:safe", ["OldSyntax"] = "/clr:oldSyntax", ["NetCore"] = "/clr:netcore"
        };
        private static readonly Dictionary<string, string> OptimizationSwitches = new Dictionary<string, string>
        {
            ["Disabled"] = "/Od", ["MinSpace"] = "/O1", ["MaxSpeed"] = "/O2", ["Full"] = "/Ox"
        };
        private static readonly Dictionary<string, string> WarningSwitches = new Dictionary<string, string>
        {
            ["TurnOffAllWarnings"] = "/W0", ["Level1"] = "/W1", ["Level2"] = "/W2", ["Level3"] = "/W3", ["Level4"] = "/W4", ["EnableAllWarnings"] = "/Wall"
        };
        private static readonly Dictionary<string, string> CompileAsSwitches = new Dictionary<string, string>
        {
            ["CompileAsC"] = "/TC", ["CompileAsCpp"] = "/TP"
        };

        public string[] PreprocessorDefinitions { get; set; }
        public string[] UndefinePreprocessorDefinitions { get; set; }
        public string[] AdditionalIncludeDirectories { get; set; }
        public string[] ForcedIncludeFiles { get; set; }
        public string CompileAsManaged { get; set; }
        public string PrecompiledHeader { get; set; }
        public string PrecompiledHeaderFile { get; set; }
        public string PrecompiledHeaderOutputFile { get; set; }
        public bool SuppressStartupBanner { get; set; }
        public string Optimization { get; set; }
        public string WarningLevel { get; set; }
        public string CompileAs { get; set; }
        public bool PreprocessToFile { get; set; }
        public string PreprocessOutputPath { get; set; }

        protected override IEnumerable<KeyValuePair<string, string>> Switches()
        {
            if (SuppressStartupBanner)
                yield return Switch("/nologo");
            if (CompileAsManaged != null && ManagedSwitches.TryGetValue(CompileAsManaged, out string clr))
                yield return Switch(clr);
            if (PrecompiledHeader == "Create" || PrecompiledHeader == "Use")
                yield return Switch(PrecompiledHeader == "Create" ? "/Yc" : "/Yu", PrecompiledHeaderFile ?? string.Empty);
            if (!string.IsNullOrWhiteSpace(PrecompiledHeaderOutputFile))
                yield return Switch("/Fp", PrecompiledHeaderOutputFile);
            foreach (string file in (ForcedIncludeFiles ?? new string[0]).Where(f => !string.IsNullOrWhiteSpace(f)))
                yield return Switch("/FI", file);
            if (Optimization != null && OptimizationSwitches.TryGetValue(Optimization, out string optimization))
                yield return Switch(optimization);
            if (WarningLevel != null && WarningSwitches.TryGetValue(WarningLevel, out string warning))
                yield return Switch(warning);
            if (CompileAs != null && CompileAsSwitches.TryGetValue(CompileAs, out string compileAs))
                yield return Switch(compileAs);
            if (PreprocessToFile)
                yield return Switch("/P");
            if (!string.IsNullOrWhiteSpace(PreprocessOutputPath))
                yield return Switch("/Fi", PreprocessOutputPath);
            foreach (var item in Lists("/I", AdditionalIncludeDirectories).Concat(Lists("/D ", PreprocessorDefinitions)).Concat(Lists("/U ", UndefinePreprocessorDefinitions)))
                yield return item;
        }

        protected static IEnumerable<KeyValuePair<string, string>> Lists(string name, string[] values)
        {
            return (values ?? new string[0]).Where(v => !string.IsNullOrWhiteSpace(v)).Select(v => Switch(name, v));
        }
    }

    /// <summary>
    /// The Clang toolset's compile task: clang's own switches.
    /// </summary>
    public class ClangCompile : CL
    {
        public string ObjectFileName { get; set; }

        protected override IEnumerable<KeyValuePair<string, string>> Switches()
        {
            foreach (var item in Lists("-I", AdditionalIncludeDirectories).Concat(Lists("-D", PreprocessorDefinitions)).Concat(Lists("-U", UndefinePreprocessorDefinitions)).Concat(Lists("-include ", ForcedIncludeFiles)))
                yield return item;
            // Only Disabled and TurnOffAllWarnings are rendered here. The Clang task of Visual
            // Studio also maps the other optimization and warning levels to switches.
            if (Optimization == "Disabled")
                yield return Switch("-O0");
            if (WarningLevel == "TurnOffAllWarnings")
                yield return Switch("-w");
            if (CompileAs == "CompileAsC" || CompileAs == "CompileAsCpp")
                yield return Switch("-x ", CompileAs == "CompileAsC" ? "c" : "c++");
            if (!string.IsNullOrWhiteSpace(ObjectFileName))
                yield return Switch("-o ", ObjectFileName);
        }
    }
}
