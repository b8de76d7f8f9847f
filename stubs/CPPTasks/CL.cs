// Stand-in for Microsoft.Build.CPPTasks.VCToolTask and Microsoft.Build.CPPTasks.CL (Visual Studio's
// C++ MSBuild tasks): the CL task's switches rendered as cl.exe command-line text.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Build.Framework;

namespace Microsoft.Build.CPPTasks
{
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

        /// <summary>
        /// The switches of the task, each followed by a space, then the sources.
        /// </summary>
        public virtual string GenerateCommandLine(CommandLineFormat format = CommandLineFormat.ForBuildLog, EscapeFormat escapeFormat = EscapeFormat.Default)
        {
            var builder = new StringBuilder();
            foreach (KeyValuePair<string, string> item in Switches())
                builder.Append(item.Key).Append(Quote(item.Value)).Append(' ');
            return builder.ToString();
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
        public ITaskItem[] Sources { get; set; } = new ITaskItem[0];
        public bool BuildingInIde { get; set; }
        public string[] PreprocessorDefinitions { get; set; } = new string[0];
        public string[] UndefinePreprocessorDefinitions { get; set; } = new string[0];
        public string[] AdditionalIncludeDirectories { get; set; } = new string[0];

        protected override IEnumerable<KeyValuePair<string, string>> Switches()
        {
            foreach (string dir in AdditionalIncludeDirectories.Where(d => !string.IsNullOrWhiteSpace(d)))
                yield return new KeyValuePair<string, string>("/I", dir);
            foreach (string define in PreprocessorDefinitions.Where(d => !string.IsNullOrWhiteSpace(d)))
                yield return new KeyValuePair<string, string>("/D ", define);
            foreach (string undefine in UndefinePreprocessorDefinitions.Where(d => !string.IsNullOrWhiteSpace(d)))
                yield return new KeyValuePair<string, string>("/U ", undefine);
            foreach (ITaskItem source in Sources.Where(s => !string.IsNullOrWhiteSpace(s.ItemSpec)))
                yield return new KeyValuePair<string, string>(string.Empty, source.ItemSpec);
        }
    }
}
