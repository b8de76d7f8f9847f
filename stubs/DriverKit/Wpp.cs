// Stand-in for Microsoft.DriverKit.Build.Tasks.Wpp (the Windows Driver Kit's TraceWPP MSBuild task):
// the task's settings, rendered as the tracewpp command line that the task would run.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Build.Framework;

namespace Microsoft.DriverKit.Build.Tasks
{
    public class Wpp
    {
        public ITaskItem[] Sources { get; set; } = new ITaskItem[0];
        public bool EnableOutputDirectory { get; set; }
        public string ToolExe { get; set; } = "tracewpp.exe";
        public string ToolPath { get; set; } = string.Empty;
        public string ToolArchitecture { get; set; }
        /// <summary>
        /// The tracking settings are kept but never read in this stub, unlike the real task, which
        /// runs tracewpp under file-access tracking when they are set.
        /// </summary>
        public bool TrackFileAccess { get; set; }
        public string TrackerFrameworkPath { get; set; }
        public string TrackerSdkPath { get; set; }
        public string TrackerLogDirectory { get; set; }
        public bool MinimalRebuildFromTracking { get; set; }

        public string AddAlternateNameToMessageGUID { get; set; }
        public string AddControlGUID { get; set; }
        public string AdditionalConfigurationFile { get; set; }
        public string[] AdditionalIncludeDirectories { get; set; } = new string[0];
        public string AdditionalOptions { get; set; }
        public string AlternateConfigurationFile { get; set; }
        public string ConfigurationDirectories { get; set; }
        public bool DllMacro { get; set; }
        public string FileExtensions { get; set; }
        public string GenerateUsingTemplateFile { get; set; }
        public bool IgnoreExclamationmarks { get; set; }
        public bool KernelMode { get; set; }
        public string NumericBaseForFormatStrings { get; set; }
        public string OutputDirectory { get; set; } = string.Empty;
        public string[] PreprocessorDefinitions { get; set; } = new string[0];
        public string PreserveExtensions { get; set; }
        public string ScanConfigurationData { get; set; }
        public string SearchString { get; set; }
        public string TraceFunction { get; set; }

        /// <summary>
        /// The tracewpp switches of the set values, then the additional options, then the sources.
        /// </summary>
        protected string GenerateCommandLine()
        {
            var switches = new List<string>();
            void Add(string name, string value)
            {
                if (!string.IsNullOrWhiteSpace(value))
                    switches.Add(name + Quote(value));
            }
            if (EnableOutputDirectory)
                Add("-odir:", OutputDirectory);
            Add("-cfgdir:", ConfigurationDirectories);
            Add("-ini:", AdditionalConfigurationFile);
            Add("-defwpp:", AlternateConfigurationFile);
            Add("-scan:", ScanConfigurationData);
            Add("-func:", TraceFunction);
            Add("-lookfor:", SearchString);
            Add("-ext:", FileExtensions);
            Add("-preserveext:", PreserveExtensions);
            Add("-gen:", GenerateUsingTemplateFile);
            Add("-argbase:", NumericBaseForFormatStrings);
            Add("-ctl:", AddControlGUID);
            Add("-p:", AddAlternateNameToMessageGUID);
            if (KernelMode)
                switches.Add("-km");
            if (DllMacro)
                switches.Add("-dll");
            if (IgnoreExclamationmarks)
                switches.Add("-noshrieks");
            foreach (string dir in AdditionalIncludeDirectories ?? new string[0])
                Add("-I", dir);
            foreach (string define in PreprocessorDefinitions ?? new string[0])
                Add("-D", define);
            if (!string.IsNullOrWhiteSpace(AdditionalOptions))
                switches.Add(AdditionalOptions.Trim());
            switches.AddRange(Sources.Where(s => !string.IsNullOrWhiteSpace(s.ItemSpec)).Select(s => Quote(s.ItemSpec)));
            return string.Join(" ", switches);
        }

        private static string Quote(string value)
        {
            if (value.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
                return value;
            return "\"" + value.Replace("\"", "\\\"") + (value.EndsWith("\\") ? "\\" : string.Empty) + "\"";
        }
    }
}
