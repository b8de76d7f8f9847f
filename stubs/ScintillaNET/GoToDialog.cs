// Stands in for the go-to-line dialog of ScintillaNET.FindReplaceDialog (not served): shows the current line
// and the line count, and puts the caret at the start of the line asked for.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ScintillaNET.FindReplaceDialog.GoTo
{
    public class GoToDialog : Form
    {
        readonly Scintilla _scintilla;
        readonly Label _current = new Label { Left = 8, Top = 10, AutoSize = true };
        readonly Label _maximum = new Label { Left = 8, Top = 30, AutoSize = true };
        readonly TextBox _line = new TextBox { Left = 100, Top = 54, Width = 120 };

        public GoToDialog(Scintilla scintilla)
        {
            _scintilla = scintilla;
            Text = "Go To Line";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(240, 120);
            var ok = new Button { Text = "OK", Left = 64, Top = 86, Width = 80, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", Left = 150, Top = 86, Width = 80, DialogResult = DialogResult.Cancel };
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] {
                _current, _maximum, new Label { Text = "Line number:", Left = 8, Top = 57, AutoSize = true }, _line, ok, cancel });
        }

        /// <summary>The line asked for, counted from 1 as the dialog shows it.</summary>
        public int LineNumber
        {
            get
            {
                int line;
                return int.TryParse(_line.Text.Trim(), out line) ? line : 0;
            }
            set { _line.Text = value.ToString(); }
        }

        /// <summary>Shows the dialog over the editor; with OK the caret goes to the line asked for.</summary>
        public void ShowGoToDialog()
        {
            _current.Text = "Current line: " + (_scintilla.CurrentLine + 1);
            _maximum.Text = "Last line: " + _scintilla.Lines.Count;
            LineNumber = _scintilla.CurrentLine + 1;
            _line.SelectAll();
            if (ShowDialog(_scintilla.FindForm()) == DialogResult.OK)
                GoTo(LineNumber);
        }

        /// <summary>Lines past either end go to the first or last line.</summary>
        public void GoTo(int lineNumber)
        {
            var line = _scintilla.Lines[Math.Max(1, Math.Min(lineNumber, _scintilla.Lines.Count)) - 1];
            line.Goto();
            _scintilla.Focus();
        }
    }
}
