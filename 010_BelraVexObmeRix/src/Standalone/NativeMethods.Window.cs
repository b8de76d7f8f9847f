using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
    internal partial class NativeMethods
    {
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativeSetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Brings the window to the front; on other systems the form of this program that owns the
        /// handle is activated.
        /// </summary>
        internal static bool SetForegroundWindow(IntPtr hWnd)
        {
            if (EnvironmentUtils.IsWindows)
                return NativeSetForegroundWindow(hWnd);

            var form = Control.FromHandle(hWnd) as Form;
            if (form == null)
                return false;
            form.Activate();
            return true;
        }
    }
}
