using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;

namespace BelraVex.ObmeRix
{
    public static class NativeMethodsConstants
    {
        public const int MAX_PATH = 260;
    }

    /// <summary>
    /// The system functions the programs call; the platform-dependent ones come from
    /// NativeMethodsSpecific. The path functions of the Windows shell are done in managed code on
    /// the other systems.
    /// </summary>
    internal partial class NativeMethods : NativeMethodsSpecific
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, EntryPoint = "PathMatchSpecW")]
        private static extern int NativePathMatchSpec(string file, string spec);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetLongPathNameW")]
        private static extern int NativeGetLongPathName(string shortPath, StringBuilder longPath, int bufferSize);

        /// <summary>
        /// Non-zero when the file name matches the mask ('*' any characters, '?' one character,
        /// letters in any case).
        /// </summary>
        internal static int PathMatchSpec(string file, string spec)
        {
            if (EnvironmentUtils.IsWindows)
                return NativePathMatchSpec(file, spec);

            string pattern = "^" + Regex.Escape(spec).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return Regex.IsMatch(file ?? string.Empty, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline) ? 1 : 0;
        }

        /// <summary>
        /// The long form of a short (8.3) path; there are no short paths off Windows, so there the
        /// path itself is the answer.
        /// </summary>
        internal static int GetLongPathName(string shortPath, StringBuilder longPath, int bufferSize)
        {
            if (EnvironmentUtils.IsWindows)
                return NativeGetLongPathName(shortPath, longPath, bufferSize);

            if (shortPath.Length >= bufferSize)
                return shortPath.Length + 1;
            longPath.Clear().Append(shortPath);
            return shortPath.Length;
        }
    }
}
