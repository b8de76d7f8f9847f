/*
 * Adapts a raw window handle or a WPF Window to the WinForms IWin32Window interface, so it can be
 * passed as an owner.
 */
using System;
using System.Windows.Forms;
using System.Windows.Interop;

namespace BelraVex.ObmeRix
{
    public class NativeWindowWrapper : System.Windows.Forms.IWin32Window
    {
        private IntPtr _hwnd;

        public NativeWindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public NativeWindowWrapper(System.Windows.Window window)
            : this((new WindowInteropHelper(window)).Handle) { }

        #region IWin32Window Members

        public IntPtr Handle
        {
            get { return _hwnd; }
        }

        #endregion
    }
}
