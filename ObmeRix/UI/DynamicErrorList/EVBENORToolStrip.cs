/*
 * Tool strip that exposes its protected item-click handler, letting same-assembly code raise
 * ItemClicked directly.
 */
using System.Windows.Forms;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
  public class EVBENORToolStrip : ToolStrip
  {
    internal void HandleItemClick(ToolStripItemClickedEventArgs e)
    {
      base.OnItemClicked(e);
    }
  }
}
