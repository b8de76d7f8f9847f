/*
 * Gives a tool strip text box a grey placeholder text that appears whenever the box is empty and
 * unfocused and is cleared when the user enters it. OnEnter, OnLeave and OnTextChanged keep the
 * placeholder and the _containsDefaultData flag in step. Focus changes while the box sits in a
 * ToolStripOverflow are routed into those same handlers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    internal class CustomToolStripTextBox : ToolStripTextBox
    {
        private readonly string _defaultText;
        /// <summary>
        /// True while Text holds the placeholder rather than user input; IsDefaultState exposes it.
        /// </summary>
        private bool _containsDefaultData;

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

            // Leave can fire while the box still has focus; the placeholder is only restored once
            // focus is really gone.
            if (Focused)
            {
                return;
            }

            if (String.IsNullOrWhiteSpace(Text))
            {
                var defaultTextColor = SystemColors.GrayText;
                ForeColor = defaultTextColor;
                Text = _defaultText;
                _containsDefaultData = true;
            }
            else
            {
                _containsDefaultData = false;
            }
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);

            if (!Focused)
            {
                Focus();
                SelectionStart = Text.Length;
                DeselectAll();
            }

            // Cleared after Focus() so that OnTextChanged, which refills only an unfocused box,
            // leaves the empty text in place.
            if (_containsDefaultData)
            {
                _containsDefaultData = false;
                Text = String.Empty;
            }

            var defaultTextColor = SystemColors.ControlText;
            ForeColor = defaultTextColor;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            // Text emptied by code while the box is unfocused gets the placeholder back without
            // waiting for a Leave.
            if (!Focused)
            {
                if (String.IsNullOrWhiteSpace(Text))
                {
                    var defaultTextColor = SystemColors.GrayText;
                    ForeColor = defaultTextColor;
                    Text = _defaultText;
                    _containsDefaultData = true;
                }
            }

            base.OnTextChanged(e);
        }

        public bool IsDefaultState { get { return _containsDefaultData; } }

        private void PerformActionIfParentAToolStripOverflow(Action<EventArgs> action, EventArgs args)
        {
            var parent = Parent;
            if (parent != null &&
                parent.GetType() == typeof(ToolStripOverflow))
            {
                action(args);
            }
        }
    }
}
