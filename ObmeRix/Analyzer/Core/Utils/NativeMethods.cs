/*
 * P/Invoke entry points in clr.dll. One builds an assembly name object from a string, and the
 * other creates an enumerator over assemblies. Both hand back the COM interfaces declared
 * alongside them and return the raw int status instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using NativeMethods =
	BelraVex.ObmeRix.Analyzer.Core.Utils.NativeMethods;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils {
	internal static class NativeMethods {
		/// <summary>
		/// Both imports below resolve against this library name, so changing it moves both entry
		/// points.
		/// </summary>
		internal const string MSCORWKS = "clr.dll";

		#region CreateAssemblyNameObject
		/// <summary>
		/// CharSet.Unicode marshals szAssemblyName as a UTF-16 string for the native call.
		/// </summary>
		[DllImport(NativeMethods.MSCORWKS, CharSet = CharSet.Unicode,
				EntryPoint = "CreateAssemblyNameObject")]
		internal static extern int CreateAssemblyNameObject(
				out IAssemblyName ppEnum,
				string szAssemblyName,
				uint dwFlags,
				IntPtr pvReserved);
		#endregion CreateAssemblyNameObject

		#region CreateAssemblyEnum
		[DllImport(NativeMethods.MSCORWKS, CharSet = CharSet.Auto,
				EntryPoint = "CreateAssemblyEnum")]
		internal static extern int CreateAssemblyEnum(
				out IAssemblyEnum ppEnum,
				IApplicationContext pAppCtx,
				IAssemblyName pName,
				uint dwFlags,
				IntPtr pvReserved);
		#endregion CreateAssemblyEnum
	}
}
