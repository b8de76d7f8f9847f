/*
 * COM interop declaration of an IUnknown-based interface, bound by its GUID, for an application
 * context that holds an assembly name object and named values. String names marshal as wide
 * LPWStr, and results come back through out and ref parameters. Unlike the sibling interfaces,
 * failures here surface as exceptions, because PreserveSig is not set.
 */
using System;
using System.Runtime.InteropServices;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils {
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("7c23ff90-33af-11d3-95da-00a024a85b51")]
	internal interface IApplicationContext {
		void SetContextNameObject(
				IAssemblyName pName);

		void GetContextNameObject(
				out IAssemblyName ppName);

		void Set(
				[MarshalAs(UnmanagedType.LPWStr)] string szName,
				int pvValue,
				uint cbValue,
				uint dwFlags);

		void Get(
				[MarshalAs(UnmanagedType.LPWStr)] string szName,
				out int pvValue,
				ref uint pcbValue,
				uint dwFlags);

		void GetDynamicDirectory(
				out int wzDynamicDir,
				ref uint pdwSize);
	}
}
