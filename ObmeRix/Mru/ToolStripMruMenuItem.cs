/*
 * Recent-file menu entry that shows entryname as its text, keeps the file path in Tag and runs the
 * given handler on click.
 */
using System;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.Mru
{
    public class ToolStripMruMenuItem : ToolStripMenuItem, IMruMenuItem
    {
        public ToolStripMruMenuItem(string filename, string entryname, EventHandler eventHandler)
            : base(entryname)
        {
            Tag = filename;
            Click += eventHandler;
        }

        public string Filename
        {
            // Tag must hold a string or null; any other object makes this cast throw.
            get { return (string)Tag; }
            set { Tag = value; }
        }
    }
}
