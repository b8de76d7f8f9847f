/*
 * Shows a message with an information icon, an OK button that closes the form and a check box
 * passed to the base form through AssignCheckBox. The constructor sizes the form so that long
 * messages wrap and scroll.
 */
using System;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.UI.CheckableMessageBox
{
    public partial class CheckableMessageBox : RegistrySaveForm
    {
        private readonly String _message = String.Empty;
        
        public CheckableMessageBox(string message, string msgID = "")
            : base(message, msgID)
        {
            InitializeComponent();
            AssignCheckBox(checkBoxDontShow);
            _message = message;
            // Caps the form's height at 80% of the primary screen's working area and keeps the
            // designed width.
            MaximumSize = new System.Drawing.Size(Size.Width, (int)(Screen.PrimaryScreen.WorkingArea.Height * 0.8f));
            // The width limit makes the label wrap inside the panel; at designer sizes that is 370
            // - 58 - 13 = 299 pixels. A height of 0 leaves the height unlimited.
            labelNotificationMessage.MaximumSize = new System.Drawing.Size(panelMessage.Width - labelNotificationMessage.Location.X - labelNotificationMessage.Margin.Right, labelNotificationMessage.MaximumSize.Height);
            panelMessage.MaximumSize = new System.Drawing.Size(panelMessage.Width, Screen.PrimaryScreen.WorkingArea.Height);
            labelNotificationMessage.Text = _message;
            buttonClose.Click += BtnClose_Click;
            StartPosition = FormStartPosition.CenterScreen;
            pictureBoxIcon.Image = System.Drawing.Bitmap.FromHicon(Resources.Information.Handle);
            pictureBoxIcon.Location = new System.Drawing.Point(pictureBoxIcon.Location.X, labelNotificationMessage.Location.Y);
        }

        public void BtnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
