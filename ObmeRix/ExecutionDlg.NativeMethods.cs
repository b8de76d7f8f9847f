using System;
using System.Runtime.InteropServices;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// The two window calls ExecutionDlg makes to let its borderless window be dragged.
    /// </summary>
    internal partial class NativeMethods
    {
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
