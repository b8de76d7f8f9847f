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
        internal const int SW_RESTORE = 9;

        internal enum ShowWindowCommands
        {
            Hide = 0,
            Normal = 1,
            Minimized = 2,
            Maximized = 3
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public ShowWindowCommands showCmd;
            public System.Drawing.Point ptMinPosition;
            public System.Drawing.Point ptMaxPosition;
            public System.Drawing.Rectangle rcNormalPosition;
        }

        [DllImport("user32.dll", EntryPoint = "GetWindowPlacement")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativeGetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll", EntryPoint = "ShowWindowAsync")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativeShowWindowAsync(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// The window's show state; on other systems read from the form of this program that owns
        /// the handle.
        /// </summary>
        internal static bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT placement)
        {
            if (EnvironmentUtils.IsWindows)
                return NativeGetWindowPlacement(hWnd, ref placement);

            var form = Control.FromHandle(hWnd) as Form;
            if (form == null)
                return false;
            placement.showCmd = form.WindowState == FormWindowState.Minimized ? ShowWindowCommands.Minimized
                : form.WindowState == FormWindowState.Maximized ? ShowWindowCommands.Maximized : ShowWindowCommands.Normal;
            return true;
        }

        /// <summary>
        /// Shows the window in the given state (SW_RESTORE, 2 minimized); on other systems the form
        /// of this program that owns the handle.
        /// </summary>
        internal static bool ShowWindowAsync(IntPtr hWnd, int nCmdShow)
        {
            if (EnvironmentUtils.IsWindows)
                return NativeShowWindowAsync(hWnd, nCmdShow);

            var form = Control.FromHandle(hWnd) as Form;
            if (form == null)
                return false;
            form.BeginInvoke(new Action(() => form.WindowState = nCmdShow == (int)ShowWindowCommands.Minimized
                ? FormWindowState.Minimized : FormWindowState.Normal));
            return true;
        }
    }
}
