/*
 * Exposes a raw window handle, or a WPF Window's handle taken through WindowInteropHelper, as a
 * Windows Forms IWin32Window.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace BelraVex.ObmeRix
{
	public class NativeWindowWrapper : System.Windows.Forms.IWin32Window
	{
		private IntPtr _hwnd;

		public NativeWindowWrapper( IntPtr handle )
		{
			_hwnd = handle;
		}

		public NativeWindowWrapper( Window window )
		{
			_hwnd = new WindowInteropHelper( window ).Handle;
		}

		public IntPtr Handle
		{
			get
			{
				return _hwnd;
			}
		}
	}

}
