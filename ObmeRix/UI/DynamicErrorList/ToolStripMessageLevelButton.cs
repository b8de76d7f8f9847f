/*
 * Adapts two custom controls for tool strips. ToolStripMessageLevelButton hosts a
 * MessageLevelButton, passes its clicks into the item's click handling and exposes the inner
 * button and color bar through item properties. CustomToolStripTextBox shows placeholder text in a
 * theme color while it is blank and unfocused. A flag records whether Text currently holds that
 * placeholder.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    public class ToolStripMessageLevelButton : ToolStripControlHost
    {
        readonly MessageLevelButton _button;

        public ToolStripMessageLevelButton()
            : this(new MessageLevelButton())
        {
        }
        ToolStripMessageLevelButton(MessageLevelButton button)
            : base(button)
        {
            _button = button;
            // A click on the hosted control reaches the tool strip's handling through OnClick.
            _button.BeforeButtonClick += _button_Click;
            // Entering the hosted button gives focus back to the owning tool strip, if there is
            // one.
            _button.Enter += _button_GotFocus;
        }

        private void _button_GotFocus(object sender, EventArgs e)
        {
            Owner?.Focus();
        }
        private void _button_Click(object sender, EventArgs e)
        {
            OnClick(e);
        }

        protected override void OnClick(EventArgs e)
        {
            // Only a EVBENORToolStrip owner gets HandleItemClick; other owners get just the base
            // Click event.
            if ((Owner != null) && (Owner is EVBENORToolStrip))
                ((EVBENORToolStrip)Owner).HandleItemClick(new ToolStripItemClickedEventArgs(this));

            base.OnClick(e);
        }
        public void UpdateColorTheme()
        {
            _button.UpdateColorTheme();
        }

        /// <summary>
        /// Color of the hosted control's ColorFiller. It is separate from BackColor, which sets the
        /// inner button's color.
        /// </summary>
        public Color BarColor
        {
            get { return _button.ColorFiller.BackColor; }
            set { _button.ColorFiller.BackColor = value; }
        }
        /// <summary>
        /// Image, the colors and Text go to the inner ButtonFiller, so setting them on the item
        /// changes the visible button and not the host.
        /// </summary>
        public override Image Image
        {
            get { return _button.ButtonFiller.Image; }
            set { _button.ButtonFiller.Image = value; }
        }
        public override Color BackColor
        {
            get { return _button.ButtonFiller.BackColor; }
            set { _button.ButtonFiller.BackColor = value; }
        }
        public override Color ForeColor
        {
            get { return _button.ButtonFiller.ForeColor; }
            set { _button.ButtonFiller.ForeColor = value; }
        }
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

    class CustomToolStripTextBox : ToolStripTextBox
    {
        private readonly string _defaultText;
        /// <summary>
        /// True while Text holds the placeholder. It starts as true, so the first OnEnter clears
        /// the box.
        /// </summary>
        private bool _containsDefaultData;

        public CustomToolStripTextBox(string defaultText)
        {
            _defaultText = defaultText;
            _containsDefaultData = true;
        }

        /// <summary>
        /// Inside a ToolStripOverflow, focus changes are routed to the OnLeave and OnEnter logic.
        /// With any other parent these overrides only call the base.
        /// </summary>
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            PerformActionIfParentAToolStripOverflow(OnLeave, e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            PerformActionIfParentAToolStripOverflow(OnEnter, e);
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            // Acts only once focus has really left. A blank or whitespace-only entry is replaced
            // by the placeholder in the theme's default-text color; any other entry is kept as
            // user data.
            if (!Focused)
            {
                if (string.IsNullOrWhiteSpace(Text))
                {
                    Color color = SystemColors.GrayText;
                    color = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.SearchFieldDefaultText).Value;
                    ForeColor = color;
                    Text = _defaultText;
                    _containsDefaultData = true;
                }
                else
                    _containsDefaultData = false;
            }
        }
        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            if (!Focused)
            {
                // The box must be focused before it is cleared. OnTextChanged puts the placeholder
                // back whenever the box is unfocused and blank, so clearing first would restore it
                // at once.
                Focus();
                SelectionStart = Text.Length;
                DeselectAll();
            }
            if (_containsDefaultData)
            {
                _containsDefaultData = false;
                Text = string.Empty;
            }
            Color color = SystemColors.ControlText;
            color = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.SearchFieldText).Value;
            ForeColor = color;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            // Setting Text to the placeholder raises TextChanged again from inside this method. As
            // a result, subscribers see the placeholder rather than the blank value and should
            // check IsDefaultState.
            if (!Focused && string.IsNullOrWhiteSpace(Text))
            {
                Color color = SystemColors.GrayText;
                color = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.SearchFieldDefaultText).Value;
                ForeColor = color;
                Text = _defaultText;
                _containsDefaultData = true;
            }
            base.OnTextChanged(e);
        }

        public bool IsDefaultState => _containsDefaultData;

        private void PerformActionIfParentAToolStripOverflow(Action<EventArgs> action, EventArgs args)
        {
            if (Parent != null && Parent.GetType() == typeof(ToolStripOverflow))
                action(args);
        }
    }
}
