/*
 * Shows the wait cursor inside a using block. The constructor saves the current cursor and Dispose
 * restores it.
 */
using System;
using System.Windows.Forms;

namespace BelraVex.ObmeRix
{
    public sealed class WaitCursor : IDisposable
    {
        private Cursor m_OldCursor;

        public WaitCursor()
        {
            m_OldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            Cursor.Current = m_OldCursor;
        }
    }
}
