/*
 * Hosts a MessageLevelButton as a tool-strip item and passes its text, checked state and bar
 * colour through to the inner control. Clicks are raised from the button's BeforeButtonClick
 * event, and focus that enters the button is handed to the owning tool strip.
 */
using System;
using System.Drawing;

using System.Windows.Forms;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    public class ToolStripMessageLevelButton : ToolStripControlHost
    {
        private readonly MessageLevelButton _button;

        /// <summary>
        /// Chains to the private constructor so that one MessageLevelButton is both hosted by the
        /// base class and kept in _button.
        /// </summary>
        public ToolStripMessageLevelButton() : this(new MessageLevelButton()) 
        { 
        }

        private ToolStripMessageLevelButton(MessageLevelButton button)
            : base(button) 
        {
            _button = button;
            _button.BeforeButtonClick += _button_Click;
            _button.Enter += _button_GotFocus;
        }

        /// <summary>
        /// Hands focus to the owning strip; with no Owner, focus stays on the button.
        /// </summary>
        private void _button_GotFocus(object sender, EventArgs e)
        {
            if (Owner != null)
            {
                Owner.Focus();
            }
        }

        private void _button_Click(object sender, EventArgs e)
        {
            OnClick(e);
        }

        protected override void OnClick(EventArgs e)
        {
            // EVBENORToolStrip owners get HandleItemClick before the base click event is raised;
            // other owners get only the base event.
            if (Owner != null && Owner is EVBENORToolStrip)
                ((EVBENORToolStrip)Owner).HandleItemClick(new ToolStripItemClickedEventArgs(this));
            base.OnClick(e);
        }

        public void UpdateColorTheme()
        {
            _button.UpdateColorTheme();
        }

        /// <summary>
        /// This is the colour strip of the inner button; EVBENORImageModel reads it to paint the
        /// level bars of grid rows.
        /// </summary>
        public Color BarColor
        { 
            get { return _button.ColorFiller.BackColor; }
            set { _button.ColorFiller.BackColor = value; }
        }

        /// <summary>
        /// Reads and writes the inner ButtonFiller's text instead of the host item's own.
        /// </summary>
        public override string Text
        {
            get { return _button.ButtonFiller.Text; }
            set { _button.ButtonFiller.Text = value; }
        }

        public bool Checked
        {
            get { return _button.Checked; }
            set { _button.Checked = value; }
        }

        public Button UnderlyingButton
        {
            get { return _button.ButtonFiller; }
        }
    }
}
