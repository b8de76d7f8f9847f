using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Reminder
{
    /// <summary>
    /// A tip shown once in a while: the tip's picture (messageText, one of the *Tip images of the
    /// resources), a line of reference text whose linkText part opens url, and a "Don't show
    /// again" box. The choice is kept per reference text (under the user's registry key of the
    /// product), so DontShowAgain is known as soon as the dialog is built, before it is shown.
    /// </summary>
    public class ReminderDialog : Form
    {
        private readonly string _valueName;
        private readonly CheckBox _dontShowAgainBox;

        public ReminderDialog(Image messageText, string referenceText, string linkText = null, string url = null, bool isForVsix = false)
        {
            _valueName = (referenceText ?? string.Empty).GetMD5();

            Text = EnvironmentUtils.GetAppName();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            // In the IDE the dialog belongs to the IDE's window, not to the task bar.
            ShowInTaskbar = !isForVsix;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(12);

            var panel = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MaximumSize = new Size(480, 0)
            };

            if (messageText != null)
            {
                panel.Controls.Add(new PictureBox { Image = messageText, SizeMode = PictureBoxSizeMode.AutoSize });
            }

            var reference = new LinkLabel { Text = referenceText ?? string.Empty, AutoSize = true, MaximumSize = new Size(460, 0) };
            int linkStart = string.IsNullOrEmpty(linkText) || string.IsNullOrEmpty(url) ? -1 : reference.Text.IndexOf(linkText, StringComparison.Ordinal);
            if (linkStart >= 0)
            {
                reference.LinkArea = new LinkArea(linkStart, linkText.Length);
                reference.LinkClicked += (sender, e) => Process.Start(url);
            }
            else
            {
                reference.LinkArea = new LinkArea(0, 0);
            }
            panel.Controls.Add(reference);

            _dontShowAgainBox = new CheckBox { Text = "Don't show this again", AutoSize = true };
            panel.Controls.Add(_dontShowAgainBox);

            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Anchor = AnchorStyles.Right };
            var cancel = new Button { Text = "Close", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            panel.Controls.Add(buttons);

            Controls.Add(panel);
            AcceptButton = ok;
            CancelButton = cancel;

            DontShowAgain = Registry.GetValue(RemindersKey, _valueName, null) != null;
        }

        private static string RemindersKey => EnvironmentUtils.GetUserLevelRegistryPath() + @"\Reminders";

        /// <summary>
        /// The user has asked not to see this tip again.
        /// </summary>
        public bool DontShowAgain { get; private set; }

        /// <summary>
        /// Keeps this tip from being shown again.
        /// </summary>
        public void DisableNotification()
        {
            Registry.SetValue(RemindersKey, _valueName, 1, RegistryValueKind.DWord);
            DontShowAgain = true;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (_dontShowAgainBox.Checked)
            {
                DisableNotification();
            }
            base.OnFormClosed(e);
        }
    }
}
