using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace BelraVex.ObmeRix.CLMonitoringHelper
{
    /// <summary>
    /// Reads what ClMonitoring needs to know about the other processes of this machine: their ids,
    /// parents, command lines, working folders, environments, images and owners. On this platform
    /// all of it comes from /proc; the "process information" handle is the process id itself.
    /// </summary>
    public static class QueryInformationProcess
    {
        private const string ProcRoot = "/proc";

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr readlink(string path, byte[] buffer, IntPtr bufferSize);

        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);

        [DllImport("libc")]
        private static extern int close(int fd);

        /// <summary>
        /// True for a 32-bit process on a 64-bit system.
        /// </summary>
        public static bool IsCurrentProcessWow64()
        {
            return Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess;
        }

        public static uint[] GetProcessIds()
        {
            var ids = new List<uint>();
            foreach (string dir in Directory.GetDirectories(ProcRoot))
            {
                uint pid;
                if (uint.TryParse(Path.GetFileName(dir), out pid))
                    ids.Add(pid);
            }
            return ids.ToArray();
        }

        /// <summary>
        /// True when expectedParentID is the parent of the process or one of the parent's
        /// ancestors (a compiler is started by the build tool's children, not by the tool itself).
        /// </summary>
        public static bool CheckProcessParent(uint processID, uint expectedParentID, TraceSourceWrapper logger)
        {
            uint pid = processID;
            while (pid > 1)
            {
                uint parent = GetParentProcessId(pid);
                if (parent == expectedParentID)
                    return true;
                if (parent == 0 || parent == pid)
                    break;
                pid = parent;
            }
            return false;
        }

        /// <summary>
        /// False when the process has gone away or may not be read. is64bit comes from the ELF
        /// class of its image.
        /// </summary>
        public static bool GetProcessInformation(uint processID, TraceSourceWrapper logger, out bool is64bit, out IntPtr ptrProcessInformation)
        {
            is64bit = false;
            ptrProcessInformation = IntPtr.Zero;
            // The files of /proc are read through libc: the runtime's file streams report a
            // process that has just ended (ESRCH) as an unknown error on the console.
            byte[] header = ReadProcFile(ProcPath(processID, "exe"), 5);
            if (header == null || header.Length < 5)
                return false;
            // ELF class: 1 is 32-bit, 2 is 64-bit.
            is64bit = header[4] == 2;
            ptrProcessInformation = new IntPtr(processID);
            return true;
        }

        /// <summary>
        /// Whatever cannot be read (the process has ended, or belongs to another user) stays empty.
        /// The command line is joined from the process's arguments, each quoted when it holds a
        /// space or a quote, so that it splits back into the same arguments.
        /// </summary>
        public static void GetProcessEnvironmentInformation(IntPtr ptrProcessInformation, bool is64bit,
            out string currentDirectory, out string commandLine, out string imageName, out string userName,
            ref IDictionary<string, string> environmentBlock, TraceSourceWrapper logger)
        {
            uint pid = (uint)ptrProcessInformation.ToInt64();
            string[] args, environment;
            // A process that another has just forked runs its parent's image until it execs the
            // program it starts (which takes longer on a busy machine): up to a second is waited
            // for that.
            string parentImage = ReadLink(ProcPath(GetParentProcessId(pid), "exe"));
            for (int wait = 0; wait < 500 && parentImage.Length > 0 && ReadLink(ProcPath(pid, "exe")) == parentImage; wait++)
                Thread.Sleep(2);
            // A child that a compiler has forked may exec another program (cc1, as) while it is
            // read: the image is read before and after, and all is read again when they differ.
            // Just after an exec the new program's arguments may not be readable yet (an empty
            // command line): they are read again for up to 100 ms.
            for (int attempt = 0; ; attempt++)
            {
                imageName = ReadLink(ProcPath(pid, "exe"));
                currentDirectory = ReadLink(ProcPath(pid, "cwd"));
                args = ReadNullSeparated(ProcPath(pid, "cmdline"));
                environment = ReadNullSeparated(ProcPath(pid, "environ"));
                if (imageName == ReadLink(ProcPath(pid, "exe")) && (args.Length > 0 || imageName.Length == 0 || attempt >= 50))
                    break;
                Thread.Sleep(2);
            }
            userName = GetUserName(pid);
            commandLine = String.Join(" ", args.Select(QuoteArgument));

            foreach (string variable in environment)
            {
                int separator = variable.IndexOf('=');
                if (separator > 0)
                    environmentBlock[variable.Substring(0, separator)] = variable.Substring(separator + 1);
            }
        }

        private static string ProcPath(uint pid, string entry)
        {
            return ProcRoot + "/" + pid + "/" + entry;
        }

        private static uint GetParentProcessId(uint pid)
        {
            // /proc/<pid>/stat: "pid (name) state ppid ..."; the name may hold spaces and ')'.
            string stat = ReadProcText(ProcPath(pid, "stat"));
            int nameEnd = stat.LastIndexOf(')');
            uint parent;
            if (nameEnd < 0 || !uint.TryParse(stat.Substring(nameEnd + 2).Split(' ')[1], out parent))
                return 0;
            return parent;
        }

        private static string ReadLink(string path)
        {
            var buffer = new byte[4096];
            long length = readlink(path, buffer, new IntPtr(buffer.Length)).ToInt64();
            return length > 0 ? Encoding.UTF8.GetString(buffer, 0, (int)length) : String.Empty;
        }

        /// <summary>
        /// The file's bytes (at most maxLength), or null when it cannot be opened.
        /// </summary>
        private static byte[] ReadProcFile(string path, int maxLength = int.MaxValue)
        {
            int fd = open(path, 0);
            if (fd < 0)
                return null;
            try
            {
                var content = new MemoryStream();
                var buffer = new byte[65536];
                long count;
                while (content.Length < maxLength
                    && (count = read(fd, buffer, new IntPtr(Math.Min(buffer.Length, maxLength - content.Length))).ToInt64()) > 0)
                    content.Write(buffer, 0, (int)count);
                return content.ToArray();
            }
            finally
            {
                close(fd);
            }
        }

        private static string ReadProcText(string path)
        {
            byte[] content = ReadProcFile(path);
            return content == null ? String.Empty : Encoding.UTF8.GetString(content);
        }

        private static string[] ReadNullSeparated(string path)
        {
            return ReadProcText(path).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string GetUserName(uint pid)
        {
            string uidLine = ReadProcText(ProcPath(pid, "status")).Split('\n').FirstOrDefault(line => line.StartsWith("Uid:"));
            if (uidLine == null)
                return String.Empty;
            string uid = uidLine.Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries)[1];
            foreach (string entry in File.ReadLines("/etc/passwd"))
            {
                string[] fields = entry.Split(':');
                if (fields.Length > 2 && fields[2] == uid)
                    return fields[0];
            }
            return String.Empty;
        }

        public static string QuoteArgument(string argument)
        {
            if (argument.Length > 0 && argument.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
                return argument;
            var quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in argument)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Backslashes before a quote are doubled, and the quote itself escaped.
                quoted.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                quoted.Append(c);
            }
            quoted.Append('\\', backslashes * 2);
            return quoted.Append('"').ToString();
        }

        /// <summary>
        /// Quoted for the POSIX rules that Mono's Process.Start and gcc's and clang's response files split
        /// arguments with: in double quotes, a backslash escapes a backslash or a quote.
        /// </summary>
        public static string QuotePosixArgument(string argument)
        {
            if (argument.Length > 0 && argument.IndexOfAny(new[] { ' ', '\t', '"', '\'', '\\' }) < 0)
                return argument;
            return "\"" + argument.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
