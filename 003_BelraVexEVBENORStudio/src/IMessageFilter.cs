/*
 * Declares the COM message filter interface as an IUnknown-based import. PreserveSig makes each
 * method return its raw integer result rather than turning failure codes into exceptions.
 */
using System;
using System.Runtime.InteropServices;

namespace BelraVex.ObmeRix
{
	/// <summary>
	/// http://msdn.microsoft.com/en-us/library/windows/desktop/ms693761(v=vs.85).aspx
	/// </summary>
	[ComImport(), Guid("00000016-0000-0000-C000-000000000046"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IMessageFilter
	{
		[PreserveSig]
		int HandleInComingCall(int dwCallType, IntPtr hTaskCaller,
		int dwTickCount, IntPtr lpInterfaceInfo);

		[PreserveSig]
		int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount,
		int dwRejectType);

		[PreserveSig]
		int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType);
	}
}
