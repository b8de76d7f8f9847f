using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;

namespace BelraVex.ObmeRix.CommonTypes
{
    /// <summary>
    /// What the programs ask about the system they run on: the platform, path comparison,
    /// registry locations, versions, the user's token. The install-dependent part (module
    /// directory, data folders, settings path) comes from EnvironmentUtilsSpecific.
    /// </summary>
    public class EnvironmentUtils : EnvironmentUtilsSpecific
    {
        private const string AppName = "EVBENOR-Studio";

        /// <summary>
        /// The folder, next to the programs, that holds the stand-in MSBuild the analyzer runs.
        /// </summary>
        public const string BuildToolsFolder = "BuildTools";

        /// <summary>
        /// The project files a solution may list that the analyzer checks.
        /// </summary>
        public static readonly IReadOnlyCollection<string> CheckableProjectExtensions =
            new HashSet<string>(new[] { ".vcxproj", ".vcproj", ".csproj" }, StringComparer.OrdinalIgnoreCase);

        public static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT
                                        || Environment.OSVersion.Platform == PlatformID.Win32Windows;

        public static bool IsUnix => !IsWindows;

        public static bool IsOSX => IsUnix && Directory.Exists("/System/Library/CoreServices") && File.Exists("/usr/bin/sw_vers");

        public static bool IsLinux => IsUnix && !IsOSX;

        /// <summary>
        /// Paths differ in case only on case-sensitive (Unix) file systems.
        /// </summary>
        public static StringComparison OSDependentPathComparisonOption =>
            IsWindows ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

        public static StringComparer OSDependentPathComparer =>
            IsWindows ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;

        public static string GetAppName() => AppName;

        /// <summary>
        /// The heading of a command-line tool's help: the product, the tool and its version.
        /// </summary>
        public static string GetEVBENORToolHeading(Assembly assembly)
        {
            var name = assembly?.GetName();
            return name == null ? AppName : $"{AppName} {name.Name} {name.Version}";
        }

        /// <summary>
        /// The product version (major.minor) of the programs.
        /// </summary>
        public static Version GetShortCurrentVersion()
        {
            var version = typeof(EnvironmentUtils).Assembly.GetName().Version;
            return new Version(version.Major, version.Minor);
        }

        /// <summary>
        /// A released build; a build whose version has a revision number is a test build.
        /// </summary>
        public static bool isStable()
        {
            return typeof(EnvironmentUtils).Assembly.GetName().Version.Revision <= 0;
        }

        /// <summary>
        /// Whether the system forbids the hash algorithms that are not FIPS-validated (MD5), in
        /// which case creating one throws.
        /// </summary>
        public static bool HasFIPSException
        {
            get
            {
                try
                {
                    using (MD5.Create())
                        return false;
                }
                catch (InvalidOperationException)
                {
                    return true;
                }
                catch (TargetInvocationException)
                {
                    return true;
                }
            }
        }

        public static string GetMachineLevelRegistryPath() => @"HKEY_LOCAL_MACHINE\Software\" + AppName;

        public static string GetUserLevelRegistryPath() => @"HKEY_CURRENT_USER\Software\" + AppName;

        public static bool IsTargetPathSolution(string targetPath)
        {
            return !string.IsNullOrEmpty(targetPath)
                && string.Equals(Path.GetExtension(targetPath), ".sln", StringComparison.OrdinalIgnoreCase);
        }

        public static string GetOSDependentExecutableName(string name)
        {
            return IsWindows ? name + ".exe" : name;
        }

        /// <summary>
        /// The encoding of the console programs this one starts (the OEM code page on Windows).
        /// </summary>
        public static Encoding GetSystemConsoleEncoding()
        {
            if (!IsWindows)
                return new UTF8Encoding(false);
            try
            {
                return Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage);
            }
            catch (ArgumentException)
            {
                return Console.OutputEncoding;
            }
        }

        /// <summary>
        /// "1st", "2nd", "3rd", "4th", ..., "11th", "12th", "13th", "21st", ...
        /// </summary>
        public static string GetOrdinal(ulong number)
        {
            ulong lastTwo = number % 100;
            string suffix = lastTwo >= 11 && lastTwo <= 13 ? "th"
                : (number % 10) == 1 ? "st"
                : (number % 10) == 2 ? "nd"
                : (number % 10) == 3 ? "rd"
                : "th";
            return number.ToString(CultureInfo.InvariantCulture) + suffix;
        }

        public static string GetOrdinal(long number)
        {
            return number < 0 ? number.ToString(CultureInfo.InvariantCulture) : GetOrdinal((ulong)number);
        }

        /// <summary>
        /// Whether the current user may create and delete files in the directory.
        /// </summary>
        public static bool CheckDirectoryAccess(string directory)
        {
            try
            {
                string probe = Path.Combine(directory, Path.GetRandomFileName());
                using (File.Create(probe, 1, FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the operation while holding the named mutex, so that processes sharing a file
        /// (settings, recent reports) don't read and write it at the same time. A global mutex is
        /// shared by the sessions of all users on Windows.
        /// </summary>
        public static void ExecuteSynchronousOperationThroughMutex(Action operation, string mutexName, bool global = false)
        {
            string name = (global && IsWindows ? @"Global\" : string.Empty) + AppName + "_" + mutexName;
            using (var mutex = new Mutex(false, name))
            {
                bool owned = false;
                try
                {
                    try
                    {
                        owned = mutex.WaitOne();
                    }
                    catch (AbandonedMutexException)
                    {
                        owned = true;
                    }
                    operation();
                }
                finally
                {
                    if (owned)
                        mutex.ReleaseMutex();
                }
            }
        }

        #region The user's token (Windows)

        public const uint TOKEN_QUERY = 0x0008;
        public const uint STANDARD_RIGHTS_READ = 0x00020000;
        public const uint TOKEN_READ = STANDARD_RIGHTS_READ | TOKEN_QUERY;

        public enum TOKEN_INFORMATION_CLASS
        {
            TokenUser = 1,
            TokenGroups,
            TokenPrivileges,
            TokenOwner,
            TokenPrimaryGroup,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SID_AND_ATTRIBUTES
        {
            public IntPtr Sid;
            public uint Attributes;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct TOKEN_USER
        {
            public SID_AND_ATTRIBUTES User;
        }

        [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "OpenProcessToken")]
        private static extern bool NativeOpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "GetTokenInformation")]
        private static extern bool NativeGetTokenInformation(IntPtr tokenHandle, TOKEN_INFORMATION_CLASS tokenInformationClass,
            IntPtr tokenInformation, uint tokenInformationLength, ref uint returnLength);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "ConvertSidToStringSid")]
        private static extern bool NativeConvertSidToStringSid(IntPtr sid, out string stringSid);

        /// <summary>
        /// Opens the token of a process; there are no such tokens off Windows, so there it fails.
        /// </summary>
        public static bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle)
        {
            tokenHandle = IntPtr.Zero;
            return IsWindows && NativeOpenProcessToken(processHandle, desiredAccess, out tokenHandle);
        }

        public static bool GetTokenInformation(IntPtr tokenHandle, TOKEN_INFORMATION_CLASS tokenInformationClass,
            IntPtr tokenInformation, uint tokenInformationLength, ref uint returnLength)
        {
            return IsWindows && NativeGetTokenInformation(tokenHandle, tokenInformationClass, tokenInformation, tokenInformationLength, ref returnLength);
        }

        public static bool ConvertSidToStringSid(IntPtr sid, out string stringSid)
        {
            stringSid = null;
            return IsWindows && NativeConvertSidToStringSid(sid, out stringSid);
        }

        #endregion
    }
}
