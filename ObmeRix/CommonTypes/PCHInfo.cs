/*
 * Layout for marshaling to native code: five string fields stay in declaration order, and each is
 * marshaled as a pointer to a null-terminated ANSI string.
 */
using System.Runtime.InteropServices;

namespace BelraVex.ObmeRix.CommonTypes
{
    [StructLayout(LayoutKind.Sequential)]
    public struct PCHInfo
    {
        [MarshalAs(UnmanagedType.LPStr)] public string projectPath;
        [MarshalAs(UnmanagedType.LPStr)] public string pchCpp;
        [MarshalAs(UnmanagedType.LPStr)] public string pchUsage;
        [MarshalAs(UnmanagedType.LPStr)] public string pchHeader;
        [MarshalAs(UnmanagedType.LPStr)] public string pchOutput;
    };
}
