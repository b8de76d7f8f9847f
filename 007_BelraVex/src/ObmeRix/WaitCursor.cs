using System;
using System.Windows.Forms;

namespace BelraVex.ObmeRix
{
	/// <summary>
	/// Shows the wait cursor and restores the previous cursor on dispose
	/// </summary>
	public sealed class WaitCursor : IDisposable
	{
		private Cursor m_OldCursor;
		// Set the new wait cursor and save the old one
		public WaitCursor()
		{
			// Save the old cursor
			m_OldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
		}
		// Restore the old cursor
		public void Dispose()
		{
			// Restores the cursor that was current at construction, even if something changed it
			// in the meantime.
			Cursor.Current = m_OldCursor;
		}
	}
}
