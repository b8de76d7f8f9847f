using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer
{
    /// <summary>
    /// Finds the program a process start would run (the runner records which "dotnet" gives its "--info";
    /// CLMonitor's wrap verb finds the wrapped compiler).
    /// </summary>
    internal static class ProcessUtils
    {
        /// <summary>
        /// The full path of the program <paramref name="exeName"/> as a start from <paramref name="workingDirectory"/>
        /// finds it: in that directory, else along the PATH of <paramref name="environment"/> (the process's own PATH
        /// when it holds none), with ".exe" tried on Windows. Null when it is found nowhere.
        /// </summary>
        public static string GetFullExePath(string exeName, IDictionary<string, string> environment, string workingDirectory)
        {
            var names = new List<string> { exeName };
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && !exeName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                names.Add(exeName + ".exe");
            }

            var pathVariable = environment?.FirstOrDefault(kv => string.Equals(kv.Key, "PATH", StringComparison.OrdinalIgnoreCase)).Value
                               ?? Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            var directories = new List<string>();
            if (!string.IsNullOrEmpty(workingDirectory))
            {
                directories.Add(workingDirectory);
            }
            directories.AddRange(pathVariable.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries));

            foreach (var directory in directories)
            {
                foreach (var name in names)
                {
                    try
                    {
                        var candidate = Path.GetFullPath(Path.Combine(directory.Trim('"'), name));
                        if (File.Exists(candidate))
                        {
                            return candidate;
                        }
                    }
                    catch (Exception e) when (e is ArgumentException || e is NotSupportedException || e is PathTooLongException)
                    {
                        // a malformed PATH entry is skipped
                    }
                }
            }

            return null;
        }
    }
}
