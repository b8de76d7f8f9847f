/*
 * Shared version thresholds for compiler checks. Unknown is 0.0: GetCompilerVersion caches it for
 * a failed lookup, and 0.0 is also what it returns when no version is found.
 */
using System;

namespace BelraVex.ObmeRix
{
    internal static class CompilerVersion
    {
        public static readonly Version Unknown          = new Version();
        public static readonly Version CLVerWithCPP20Support   = new Version("19.23");
        public static readonly Version GCC5             = new Version(5, 0);
        public static readonly Version GCC6             = new Version(6, 0);
        public static readonly Version GCC8             = new Version(8, 0);
        public static readonly Version Clang3_5         = new Version(3, 5);
    }
}
