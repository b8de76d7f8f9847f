/*
 * COM interop view of an assembly name object, bound by GUID. Its methods set and read properties
 * by numeric id, render a display name, read the name and version, compare against another name,
 * clone, and bind. Every method carries PreserveSig, so failures come back as HRESULT ints rather
 * than as exceptions, and callers must test each result.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils {
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("CD193BC0-B4BC-11d2-9833-00C04FC31D2E")]
	internal interface IAssemblyName {
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SetProperty(
				uint PropertyId,
				IntPtr pvProperty,
				uint cbProperty);

		/// <summary>
		/// The value travels through a raw pointer. Because pcbProperty is ref, the caller passes
		/// the buffer size in and the callee can write a size back.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetProperty(
				uint PropertyId,
				IntPtr pvProperty,
				ref uint pcbProperty);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Finalize();

		/// <summary>
		/// pccDisplayName is ref, so the caller passes the buffer's capacity in and the callee can
		/// return an updated count. dwDisplayFlags selects which parts of the name appear.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetDisplayName(
				IntPtr szDisplayName,
				ref uint pccDisplayName,
				uint dwDisplayFlags);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int BindToObject(
				object refIID,
				object pAsmBindSink,
				IApplicationContext pApplicationContext,
				[MarshalAs(UnmanagedType.LPWStr)] string szCodeBase,
				long llFlags,
				int pvReserved,
				uint cbReserved,
				out int ppv);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetName(
				out uint lpcwBuffer,
				out int pwzName);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetVersion(
				out uint pdwVersionHi,
				out uint pdwVersionLow);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int IsEqual(
				IAssemblyName pName,
				uint dwCmpFlags);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Clone(out IAssemblyName pName);
	}
}
