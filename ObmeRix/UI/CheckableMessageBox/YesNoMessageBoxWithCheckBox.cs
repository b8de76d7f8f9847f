/*
 * Asks a yes/no question next to an information icon, with a check box whose state is read
 * afterwards from CheckBoxIsChecked. The Yes and No buttons set DialogResult and close the form.
 * ShowDialog shows the form, preferably owned by the plugin's parent window, and then returns that
 * result.
 */
using System;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.UI.CheckableMessageBox
{
    public partial class YesNoMessageBoxWithCheckBox : SystemDefaultStyleForm
    {
        private readonly String _message = String.Empty;

        /// <summary>
        /// The CheckedChanged handler keeps this in step with the check box, so the value can still
        /// be read after the form has closed.
        /// </summary>
        public bool CheckBoxIsChecked { get; private set; }

        public YesNoMessageBoxWithCheckBox(string message)
        {
            InitializeComponent();
            checkBoxMarkCreatedSuppressFilesAsPrimary.CheckedChanged += checkBoxDontShow_CheckedChanged;

            _message = message;
            // Sized the same way as the OK-button form: height is capped at 80% of the screen's
            // working area, and the label's width is limited so its text wraps inside the panel.
            MaximumSize = new System.Drawing.Size(Size.Width, (int)(Screen.PrimaryScreen.WorkingArea.Height * 0.8f));
            labelNotificationMessage.MaximumSize = new System.Drawing.Size(panelMessage.Width - labelNotificationMessage.Location.X - labelNotificationMessage.Margin.Right, labelNotificationMessage.MaximumSize.Height);
            panelMessage.MaximumSize = new System.Drawing.Size(panelMessage.Width, Screen.PrimaryScreen.WorkingArea.Height);
            labelNotificationMessage.Text = _message;
            StartPosition = FormStartPosition.CenterScreen;
            pictureBoxIcon.Image = System.Drawing.Bitmap.FromHicon(Resources.Information.Handle);
            pictureBoxIcon.Location = new System.Drawing.Point(pictureBoxIcon.Location.X, labelNotificationMessage.Location.Y);
        }

        /// <summary>
        /// Hides Form.ShowDialog rather than overriding it, so it runs only when called through
        /// this type. If the owned show throws, an unowned modal dialog is shown instead. Closing
        /// with the title-bar button leaves DialogResult as Cancel.
        /// </summary>
        new public DialogResult ShowDialog()
        {
            try
            {
                Utility.CommonUIInvoke(DynamicErrorList.DynamicErrorListControl.Instance, new Action(() =>
                {
                    base.ShowDialog(ProcessingEngine.PluginInstance.GetParent());
                }));
            }
            catch
            {
                base.ShowDialog();
            }
            return DialogResult;
        }

        private void checkBoxDontShow_CheckedChanged(object sender, EventArgs e)
        {
            if (sender is CheckBox checkBox)
            {
                CheckBoxIsChecked = checkBox.Checked;
            }
        }

        private void checkBoxDontShow_MouseEnter(object sender, EventArgs e)
        {
            toolTipCheckBox.Show(Resources.MarkCreatedSuppressFilesAsPrimaryCheckBoxToolTipTExt, checkBoxMarkCreatedSuppressFilesAsPrimary);
        }

        private void checkBoxDontShow_MouseLeave(object sender, EventArgs e)
        {
            toolTipCheckBox.Hide(checkBoxMarkCreatedSuppressFilesAsPrimary);
        }

        private void buttonYes_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Yes;
            Close();
        }

        private void buttonNo_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.No;
            Close();
        }
    }
}
