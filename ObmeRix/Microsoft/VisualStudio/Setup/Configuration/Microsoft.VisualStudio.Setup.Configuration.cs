/*
 * Declares COM interop types for the Visual Studio setup configuration API. There is a flag set
 * for instance state, plus interfaces to enumerate setup instances and to read each instance's
 * installation path, version, state and package references. TypeIdentifier marks these types for
 * type equivalence with the same-named types. IUnknown-based interfaces are called through their
 * vtable, so member order must match the native interface.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Setup.Configuration
{
    [Flags]
    [TypeIdentifier("310100ba-5f84-4103-abe0-e8132ae862d9", "Microsoft.VisualStudio.Setup.Configuration.InstanceState")]
    public enum InstanceState : uint
    {
        None       = 0x0,
        Local      = 0x1,
        Registered = 0x2,
        NoRebootRequired = 0x4,
        NoErrors   = 0x8,
        /// <summary>
        /// Complete sets all 32 bits, so (state &amp; Complete) == Complete holds only when every
        /// bit is set.
        /// </summary>
        Complete   = 0xFFFFFFFF
    }

    [ComImport]
    [Guid("6380BCFF-41D3-4B2E-8B2E-BF8A6810C848")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IEnumSetupInstances
    {
        /// <summary>
        /// Writes up to celt instances into rgelt and reports in pceltFetched how many were
        /// written.
        /// </summary>
        void Next(
            [In, MarshalAs(UnmanagedType.U4)] int celt,
            [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface)] ISetupInstance[] rgelt,
            [MarshalAs(UnmanagedType.U4)] out int pceltFetched);
    }
    
    [ComImport]
    [Guid("26AAB78C-4A60-49D6-AF3B-3C35BC93365D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface ISetupConfiguration2 : ISetupConfiguration
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        IEnumSetupInstances EnumAllInstances();
    }
    
    [ComImport]
    [Guid("89143C9A-05AF-49B0-B717-72E218A2185C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface ISetupInstance2 : ISetupInstance
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetInstallationPath();

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetInstallationVersion();

        [return: MarshalAs(UnmanagedType.U4)]
        InstanceState GetState();

        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN)]
        ISetupPackageReference[] GetPackages();
    }
    
    [ComImport]
    [Guid("DA8D8A16-B2B6-4487-A2F1-594CCCCD6BF5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface ISetupPackageReference
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetId();

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetType();
    }
}
