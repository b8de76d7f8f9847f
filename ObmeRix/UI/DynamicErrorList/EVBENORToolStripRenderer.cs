/*
 * Paints the toolstrip flat: the strip itself gets a single blue-grey fill. Buttons that are
 * checked, hovered or pressed, and drop-down buttons that are hovered or pressed, get a pale
 * yellow fill. Only checked buttons also get a golden border, and every other item or state is
 * left to ToolStripProfessionalRenderer.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    [ComVisible(false)]
    public class EVBENORToolStripRenderer : ToolStripProfessionalRenderer
	{
		protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
		{
            var toolStripButton = e.Item as ToolStripButton;

            // Better check for a semantic condition (button should have background) rather than an image which can be NULL or INVALID
            if(toolStripButton != null)
            {
                // Unchecked idle buttons, and items that are not a ToolStripButton, go to the base
                // renderer.
                if (toolStripButton.Checked || toolStripButton.Selected || toolStripButton.Pressed)
                {
                    RenderToolStripButtonItemBackground(toolStripButton, e.Graphics, toolStripButton.Checked,
                        toolStripButton.Pressed, toolStripButton.Selected);
                    return;
                }
            }

            base.OnRenderButtonBackground(e);
		}

        protected override void OnRenderDropDownButtonBackground(ToolStripItemRenderEventArgs e)
        {
            var toolStripDropDownButton = e.Item as ToolStripDropDownButton;

            if (toolStripDropDownButton != null)
            {
                if (toolStripDropDownButton.Selected || toolStripDropDownButton.Pressed)
                {
                    // Drop-down buttons pass false for the checked flag, so they never get the
                    // border.
                    RenderToolStripButtonItemBackground(e.Item, e.Graphics, false, toolStripDropDownButton.Pressed,
                    toolStripDropDownButton.Selected);

                    return;
                }
            }
            base.OnRenderDropDownButtonBackground(e);
        }

        private void RenderToolStripButtonItemBackground(ToolStripItem item, Graphics gfx, bool isChecked, bool isPressed, bool isHovered)
		{
			Point origin = new Point(0, 0);
			// One pixel is taken off each dimension because DrawRectangle covers width + 1 by
			// height + 1 pixels; a 23 x 22 item gets a 22 x 21 rectangle whose outline ends on the
			// item's last pixel column and row.
			Size sz = new Size(item.Size.Width - 1, item.Size.Height - 1);

			Rectangle rc = new Rectangle(origin, sz);
			SolidBrush brushBackgoundStart = new SolidBrush(Color.FromArgb(255, 239, 187));
			Pen borderColor = new Pen(Color.FromArgb(229, 195, 101));
			gfx.FillRectangle(brushBackgoundStart, rc);

			if (isChecked)
			{
				gfx.DrawRectangle(borderColor, rc);
			}
		}

		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
		{
			var toolStrip = e.ToolStrip;
			// The same minus-one sizing is applied, so FillRectangle leaves the strip's last pixel
			// column and row unpainted.
			if (toolStrip != null)
			{
				var origin = new Point(0, 0);
				var sz = new Size(toolStrip.Size.Width - 1, toolStrip.Size.Height - 1);

				var rc = new Rectangle(origin, sz);
				var brushBackgoundStart = new SolidBrush(Color.FromArgb(188, 199, 216));
				e.Graphics.FillRectangle(brushBackgoundStart, rc);
			}
			else
				base.OnRenderToolStripBackground(e);
		}
	}
}
