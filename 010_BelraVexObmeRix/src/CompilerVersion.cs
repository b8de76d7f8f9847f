/*
 * Holds fixed System.Version values named after compiler releases as read-only statics; Unknown is
 * the default version 0.0, and the CL value is parsed from the string "19.23".
 */
using System;

namespace BelraVex.ObmeRix
{
    static class CompilerVersion
    {
        public static readonly System.Version Unknown = new System.Version();
        public static readonly System.Version CLVerWithCPP20Support = new System.Version("19.23");
        public static readonly System.Version GCC5 = new System.Version(5, 0);
        public static readonly System.Version GCC6 = new System.Version(6, 0);
        public static readonly System.Version GCC8 = new System.Version(8, 0);
        public static readonly System.Version Clang3_5 = new System.Version(3, 5);
    }
}
