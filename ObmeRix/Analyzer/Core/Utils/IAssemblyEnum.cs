/*
 * COM interop view of an assembly enumerator. Because of PreserveSig, each method returns its raw
 * HRESULT as an int instead of throwing, so callers must check that value themselves.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils {
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("21b8916c-f28e-11d2-a473-00c04f8ef448")]
	internal interface IAssemblyEnum {
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetNextAssembly(
				out IApplicationContext ppAppCtx,
				out IAssemblyName ppName,
				uint dwFlags);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Reset();

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Clone(out IAssemblyEnum ppEnum);
	}
}
