using System.Drawing;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.UI
{
    /// <summary>
    /// Base form of the plug-in's dialogs: it takes the system's default dialog font and scales by it.
    /// </summary>
    public class SystemDefaultStyleForm : Form
    {
        public SystemDefaultStyleForm()
        {
            Font = SystemFonts.MessageBoxFont;
            AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
