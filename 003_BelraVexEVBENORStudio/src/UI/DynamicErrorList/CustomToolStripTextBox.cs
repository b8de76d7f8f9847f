/*
 * Shows a placeholder in a themed colour while the tool-strip text box is blank and unfocused, and
 * removes it when the user enters the box. OnLeave and OnTextChanged put the placeholder back and
 * OnEnter clears it. The shared _containsDefaultData flag, exposed as IsDefaultState, records
 * whether Text currently holds the placeholder rather than user input. When the item sits in a
 * ToolStripOverflow drop-down, got-focus and lost-focus are routed to OnEnter and OnLeave
 * directly.
 */
using System;

using System.Windows.Forms;
using System.Drawing;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    /// <summary>
    /// Поле поиска с поддержкой плейсхолдера
    /// </summary>
    class CustomToolStripTextBox : ToolStripTextBox
    {
        readonly string _defaultText;
        /// <summary>
        /// Starts true although the constructor does not write the placeholder into Text; the
        /// placeholder first appears when OnLeave or OnTextChanged find the box blank and
        /// unfocused.
        /// </summary>
        bool _containsDefaultData;

        public CustomToolStripTextBox(string defaultText)
        {
            _defaultText = defaultText;
            _containsDefaultData = true;
        }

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

            // Acts only once focus has really left; whitespace-only text counts as blank, so "  "
            // is replaced by the placeholder.
            if (!Focused)
            {
                if (String.IsNullOrWhiteSpace(Text))
                {
                    Color newColor = SystemColors.GrayText;
                    newColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.SearchFieldDefaultText).Value;
                    ForeColor = newColor;
                    Text = _defaultText;
                    _containsDefaultData = true;
                }
                else
                {
                    _containsDefaultData = false;
                }

            }
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);

            // If the box does not hold focus yet, as can happen when OnEnter is called from the
            // overflow path, it takes focus and puts the caret after the last character with
            // nothing selected.
            if (!Focused)
            {
                Focus();
                SelectionStart = Text.Length;
                DeselectAll();
            }

            // Only the placeholder is cleared; text the user typed earlier stays for further
            // editing.
            if (_containsDefaultData)
            {
                _containsDefaultData = false;
                Text = string.Empty;
            }

            Color newColor = SystemColors.ControlText;
            newColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.SearchFieldText).Value;
            ForeColor = newColor;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            // Code that sets blank text while the box is unfocused gets the placeholder back
            // instead.
            if (!Focused && (String.IsNullOrWhiteSpace(Text)))
            {
                Color newColor = SystemColors.GrayText;
                newColor = ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.SearchFieldDefaultText).Value;
                ForeColor = newColor;
                Text = _defaultText;
                _containsDefaultData = true;
            }
            base.OnTextChanged(e);
        }

        public bool IsDefaultState
        {
            get { return _containsDefaultData; }
        }

        /// <summary>
        /// Forwards only when Parent's exact type is ToolStripOverflow; a subclass or a regular
        /// ToolStrip parent gets nothing extra.
        /// </summary>
        private void PerformActionIfParentAToolStripOverflow(Action<EventArgs> action, EventArgs args)
        {
            ToolStrip parentToolStrip = Parent;
            if (parentToolStrip != null && parentToolStrip.GetType() == typeof(ToolStripOverflow))
            {
                action(args);
            }
        }
    }
}
