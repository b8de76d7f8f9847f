using System.Drawing;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.UI
{
    /// <summary>
    /// Content of the standalone viewer's start page: the product name and how to open a report.
    /// </summary>
    public class StartPage : UserControl
    {
        public StartPage()
        {
            BackColor = SystemColors.Window;
            var hint = new Label
            {
                Text = "Open an analyzer report (.plog, .json) with File \u2192 Open or from File \u2192 Recent Files.",
                Dock = DockStyle.Top, AutoSize = false, Height = 40, Padding = new Padding(24, 8, 0, 0)
            };
            var title = new Label
            {
                Text = "EVBENOR-Studio", Dock = DockStyle.Top, AutoSize = false, Height = 64,
                Padding = new Padding(20, 20, 0, 0), Font = new Font(FontFamily.GenericSansSerif, 18f, FontStyle.Bold)
            };
            Controls.Add(hint);
            Controls.Add(title);
        }
    }
}
