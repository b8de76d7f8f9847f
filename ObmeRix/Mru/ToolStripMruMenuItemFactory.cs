/*
 * Builds ToolStripMruMenuItem instances but returns them only as IMruMenuItem, so callers depend
 * on the interface rather than the WinForms type.
 */
using System;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.Mru
{
    public class ToolStripMruMenuItemFactory : IMruMenuItemFactory
    {
        public IMruMenuItem Create(string filename, string entryname, EventHandler eventHandler)
        {
            return new ToolStripMruMenuItem(filename, entryname, eventHandler);
        }
    }
}
