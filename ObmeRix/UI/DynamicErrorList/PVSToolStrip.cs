/*
 * Tool strip that exposes its protected OnItemClicked so code can raise an item click.
 */
using System.Windows.Forms;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    public class PVSToolStrip : ToolStrip
    {
        internal void HandleItemClick(ToolStripItemClickedEventArgs e)
        {
            OnItemClicked(e);
        }
    }
}
