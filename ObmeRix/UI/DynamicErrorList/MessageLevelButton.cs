/*
 * User control that draws a flat button beside a 3-pixel colour strip, with colours and a border
 * that reflect the Checked flag. Load and UpdateColorTheme apply the colours. A click first raises
 * BeforeButtonClick and then recolours the button, so a new Checked value set by a subscriber
 * shows at once. Painting draws a solid border around a checked button.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
  public partial class MessageLevelButton : UserControl
  {
    /// <summary>
    /// Raised at the start of each click, with the inner button as sender, before the colours are
    /// reapplied.
    /// </summary>
    public event EventHandler BeforeButtonClick;

    public MessageLevelButton()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Nothing in this control changes Checked; other code sets it, and the new value shows on the
    /// next recolour or repaint.
    /// </summary>
    public bool Checked { get; set; }

    public void UpdateColorTheme()
    {
      SetButtonColors(ButtonFiller);
    }

    private void SetButtonColors(Button button)
    {
      var colorOnMouseEnter = Color.FromArgb(0xFF, 0xEF, 0xBB);
      // Checked buttons use the hover colour, so a checked button looks the same under the mouse.
      var colorBack = this.Checked
        ? Color.FromArgb(0xFF, 0xEF, 0xBB)
        : Color.FromArgb(0xBC, 0xC7, 0xD8);
      Color colorText = SystemColors.ControlText;

      button.BackColor = colorBack;
      button.ForeColor = colorText;
      button.FlatAppearance.MouseOverBackColor = colorOnMouseEnter;
    }

    private void buttonFiller_Click(object sender, EventArgs e)
    {
      BeforeButtonClick?.Invoke(sender, e);

      var button = sender as Button;
      if (button == null)
        return;
      SetButtonColors(button);
    }

    private void ButtonFiller_Paint(object sender, PaintEventArgs e)
    {
      var button = sender as Button;
      if (button == null) return;

      Color borderColor =  Color.FromArgb(0xE5, 0xC3, 0x65);

      var clientRect = button.ClientRectangle;
      if (this.Checked || clientRect.Contains(button.PointToClient(Control.MousePosition)))
      {
        int borderWidth = 1;
        if (this.Checked)
        {
          // One-pixel border on all four sides of the inner button.
          ControlPaint.DrawBorder(e.Graphics, this.ButtonFiller.ClientRectangle, borderColor, borderWidth,
                                  ButtonBorderStyle.Solid,
                                  borderColor, borderWidth, ButtonBorderStyle.Solid,
                                  borderColor, borderWidth, ButtonBorderStyle.Solid, borderColor, borderWidth, ButtonBorderStyle.Solid);
        }
      }
    }

    private void MessageLevelButton_Load(object sender, EventArgs e)
    {
      SetButtonColors(ButtonFiller);
    }

    private void ButtonFiller_MouseDown(object sender, MouseEventArgs e)
    {
    }
  }
}
