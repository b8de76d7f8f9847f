/*
 * A managed declaration of the COM IMessageFilter interface, bound to its fixed interface ID and
 * exposed as IUnknown-based.
 */
using System;
using System.Runtime.InteropServices;

namespace BelraVex.ObmeRix
{
	/// <summary>
	/// COM message filter.
	/// </summary>
	[ComImport]
	[Guid("00000016-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IMessageFilter
	{
		/// <summary>
		/// PreserveSig returns the raw int result instead of turning failure codes into exceptions,
		/// and all three methods use it.
		/// </summary>
		[PreserveSig]
		int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo);

		[PreserveSig]
		int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType);

		[PreserveSig]
		int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType);
	}
}
