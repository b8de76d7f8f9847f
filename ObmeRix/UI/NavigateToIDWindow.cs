/*
 * Dialog that asks for a whole-number message ID. Typing is filtered, and OK is enabled only while
 * the text parses as an int. OK stores the value in IDToSearchFor and returns DialogResult.OK;
 * every other way out returns Cancel.
 */
using System;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.UI
{
    public partial class NavigateToIDWindow : SystemDefaultStyleForm
    {
        public int IDToSearchFor;

        public NavigateToIDWindow() 
        {
            InitializeComponent();
            // Set up front so that closing the window by any other route reports Cancel.
            DialogResult = DialogResult.Cancel;
        }

        private void button_cancel_Click(object sender, EventArgs e) 
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void button_ok_Click(object sender, EventArgs e) 
        {
            DialogResult = DialogResult.OK;
            // OK is enabled only after a successful parse, so this parse matches the one done on
            // text change.
            int.TryParse(textBox_ID.Text, out IDToSearchFor);
            Close();
        }

        private void textBox_ID_KeyPress(object sender, KeyPressEventArgs e) 
        {
            // Digits and control keys such as Backspace pass. A minus sign counts as punctuation,
            // so negative values cannot be typed.
            if (char.IsLetter(e.KeyChar) ||
                char.IsSymbol(e.KeyChar) ||
                char.IsWhiteSpace(e.KeyChar) ||
                char.IsPunctuation(e.KeyChar))
            {
                toolTip_ID.Show("Value must be an integer.", textBox_ID, 2000);
                e.Handled = true;
            }
            else 
            {
                toolTip_ID.Hide(textBox_ID);
            }
        }

        private void textBox_ID_TextChanged(object sender, EventArgs e) 
        {
            if (string.IsNullOrEmpty(textBox_ID.Text))
            {
                button_ok.Enabled = false;
                return;
            }
            int id = 0;
            button_ok.Enabled = int.TryParse(textBox_ID.Text, out id);
        }

        /// <summary>
        /// Hides the error tip so it does not stay behind when the window moves.
        /// </summary>
        private void NavigateToIDWindow_Move(object sender, EventArgs e) 
            => toolTip_ID.Hide(textBox_ID);

        private void NavigateToIDWindow_Shown(object sender, EventArgs e) 
            => textBox_ID.Focus();
    }
}
