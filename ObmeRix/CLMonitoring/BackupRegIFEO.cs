using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace BelraVex.ObmeRix.CLMonitoring
{
    /// <summary>
    /// Routes the start of each wrapped compiler through the CLMonitor program ("wrap" verb, which
    /// reports the call to the pipe server and then runs the compiler) by setting the Debugger value
    /// of the compiler's Image File Execution Options key. The values found there before are kept
    /// and put back by Restore.
    /// </summary>
    public static class BackupRegIFEO
    {
        private const string IFEOKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Image File Execution Options";
        private const string DebuggerValue = "Debugger";

        private static readonly Dictionary<string, object> _backup = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Compiler names are file names such as "cl.exe"; a name with a folder in it is refused
        /// with ArgumentException. Returns false when the keys may not be written.
        /// </summary>
        public static bool RegisterWrappers(string serverId, HashSet<string> compilers)
        {
            string monitor = Process.GetCurrentProcess().MainModule.FileName;
            if (!Path.GetFileName(monitor).Equals("CLMonitor.exe", StringComparison.OrdinalIgnoreCase))
                monitor = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CLMonitor.exe");
            try
            {
                foreach (string compiler in compilers)
                {
                    if (compiler != Path.GetFileName(compiler))
                        throw new ArgumentException("A wrapped compiler is given by its file name: " + compiler);
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(IFEOKey + "\\" + compiler))
                    {
                        _backup[compiler] = key.GetValue(DebuggerValue);
                        key.SetValue(DebuggerValue, "\"" + monitor + "\" wrap " + serverId);
                    }
                }
                return true;
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is System.Security.SecurityException || e is IOException)
            {
                Restore();
                return false;
            }
        }

        public static void Restore()
        {
            foreach (KeyValuePair<string, object> item in _backup)
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(IFEOKey + "\\" + item.Key))
                {
                    if (item.Value == null)
                        key.DeleteValue(DebuggerValue, false);
                    else
                        key.SetValue(DebuggerValue, item.Value);
                }
            }
            _backup.Clear();
        }
    }
}
