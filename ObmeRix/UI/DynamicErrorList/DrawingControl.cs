/*
 * Wraps the Win32 SendMessage call with WM_SETREDRAW, so a caller can stop a control from painting
 * during bulk changes and then resume painting with one repaint.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    /// <summary>
    /// https://stackoverflow.com/a/487365
    /// </summary>
    internal class DrawingControl
    {
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, Int32 wMsg, bool wParam, Int32 lParam);

        private const int WM_SETREDRAW = 11;

        public static void SuspendDrawing(Control parent)
        {
            SendMessage(parent.Handle, WM_SETREDRAW, false, 0);
        }

        public static void ResumeDrawing(Control parent)
        {
            SendMessage(parent.Handle, WM_SETREDRAW, true, 0);
            // Turning redraw back on does not repaint by itself, so Refresh makes the changes made
            // while suspended show up.
            parent.Refresh();
        }
    }
}
