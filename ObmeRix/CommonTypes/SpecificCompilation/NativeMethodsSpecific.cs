/*
 * Declares the Windows TrackMouseEvent call and its argument structure, whose constructor fills in
 * a request to notify the given window once the mouse hovers there for the system's hover time.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.CommonTypes.SpecificCompilation
{
	public class NativeMethodsSpecific
	{
		private const int TME_HOVER = 1;

		[DllImport("user32", EntryPoint = "TrackMouseEvent")]
		internal static extern bool TrackMouseEvent(ref TRACKMOUSEEVENT lpEventTrack);

		internal struct TRACKMOUSEEVENT
		{
			public int cbSize;
			public int dwFlags;
			public IntPtr hwndTrack;
			public int dwHoverTime;

			public TRACKMOUSEEVENT(IntPtr hWnd)
			{
				cbSize = Marshal.SizeOf(typeof(TRACKMOUSEEVENT));
				hwndTrack = hWnd;
				dwHoverTime = SystemInformation.MouseHoverTime;
				dwFlags = TME_HOVER;
			}
		}
	}
}
