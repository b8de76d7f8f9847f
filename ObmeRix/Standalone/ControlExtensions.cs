/*
 * Tests whether the mouse cursor is over a control by mapping its screen position into client
 * coordinates and checking them against the control's size, edges included.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.Standalone
{
	public static class ControlExtensions
	{
		public static bool IsMouseOverControl(this Control control)
		{
			Point locationOnForm = control.PointToClient(Control.MousePosition);
			
			if (locationOnForm.X < 0 || locationOnForm.Y < 0 || locationOnForm.X > control.Width || locationOnForm.Y > control.Height)
				return false;
			return true;
		}
	}
}
