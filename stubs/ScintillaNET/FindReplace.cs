// Stands in for the find/replace part of ScintillaNET.FindReplaceDialog (not served): searching a Scintilla's
// text (a range, the next match from the caret, wrapping round), replacing, and the Find/Replace dialog.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ScintillaNET.FindReplaceDialog
{
    /// <summary>The Find/Replace dialog of one editor; CharacterRange is a range of its text.</summary>
    public class FindReplaceDialog : Form
    {
        public struct CharacterRange
        {
            public int cpMin;
            public int cpMax;

            public CharacterRange(int cpMin, int cpMax)
            {
                this.cpMin = cpMin;
                this.cpMax = cpMax;
            }
        }

        readonly FindReplace.FindReplace _findReplace;
        readonly TextBox _findText = new TextBox { Left = 100, Top = 12, Width = 220 };
        readonly TextBox _replaceText = new TextBox { Left = 100, Top = 40, Width = 220 };
        readonly Label _replaceLabel = new Label { Text = "Replace with:", Left = 8, Top = 43, AutoSize = true };
        readonly CheckBox _matchCase = new CheckBox { Text = "Match case", Left = 100, Top = 68, AutoSize = true };
        readonly Button _replace = new Button { Text = "Replace", Left = 330, Top = 38, Width = 90 };
        readonly Button _replaceAll = new Button { Text = "Replace All", Left = 330, Top = 66, Width = 90 };
        readonly Label _status = new Label { Left = 8, Top = 96, Width = 410 };

        public FindReplaceDialog(FindReplace.FindReplace findReplace)
        {
            _findReplace = findReplace;
            Text = "Find and Replace";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(430, 120);

            var findNext = new Button { Text = "Find Next", Left = 330, Top = 10, Width = 90 };
            findNext.Click += (sender, e) => FindNext();
            _replace.Click += (sender, e) =>
            {
                _findReplace.ReplaceNext(_findText.Text, _replaceText.Text, _matchCase.Checked);
                FindNext();
            };
            _replaceAll.Click += (sender, e) =>
                _status.Text = _findReplace.ReplaceAll(_findText.Text, _replaceText.Text, _matchCase.Checked) + " replaced.";
            AcceptButton = findNext;
            Controls.AddRange(new Control[] {
                new Label { Text = "Find what:", Left = 8, Top = 15, AutoSize = true }, _findText, findNext,
                _replaceLabel, _replaceText, _replace, _replaceAll, _matchCase, _status });
        }

        public string FindWhat { get { return _findText.Text; } set { _findText.Text = value; } }

        public string ReplaceWith { get { return _replaceText.Text; } set { _replaceText.Text = value; } }

        public bool MatchCase { get { return _matchCase.Checked; } set { _matchCase.Checked = value; } }

        public void FindNext()
        {
            var found = _findReplace.FindNext(_findText.Text, _matchCase.Checked);
            _status.Text = found.cpMin == found.cpMax ? "\"" + _findText.Text + "\" was not found." : string.Empty;
        }

        internal void ShowMode(bool replace)
        {
            Text = replace ? "Replace" : "Find";
            _replaceLabel.Visible = _replaceText.Visible = _replace.Visible = _replaceAll.Visible = replace;
            if (!Visible)
                Show(_findReplace.Scintilla.FindForm());
            Activate();
            _findText.Focus();
        }

        /// <summary>Closing only hides the dialog, so it keeps the text searched for.</summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}

namespace ScintillaNET.FindReplaceDialog.FindReplace
{
    using CharacterRange = ScintillaNET.FindReplaceDialog.FindReplaceDialog.CharacterRange;

    public class FindReplace
    {
        ScintillaNET.FindReplaceDialog.FindReplaceDialog _dialog;

        public FindReplace(Scintilla scintilla)
        {
            Scintilla = scintilla;
        }

        public Scintilla Scintilla { get; private set; }

        /// <summary>The first match of the text in the range, or an empty range.</summary>
        public CharacterRange Find(CharacterRange r, string searchString)
        {
            return Find(r, searchString, false);
        }

        public CharacterRange Find(CharacterRange r, string searchString, bool matchCase)
        {
            if (string.IsNullOrEmpty(searchString) || r.cpMax <= r.cpMin)
                return new CharacterRange();
            string text = Scintilla.Text;
            int index = text.IndexOf(searchString, r.cpMin, Math.Min(r.cpMax, text.Length) - r.cpMin,
                matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
            return index < 0 ? new CharacterRange() : new CharacterRange(index, index + searchString.Length);
        }

        /// <summary>Selects the next match after the selection, wrapping round to the start.</summary>
        public CharacterRange FindNext(string searchString, bool matchCase)
        {
            int from = Scintilla.SelectionEnd;
            var found = Find(new CharacterRange(from, Scintilla.TextLength), searchString, matchCase);
            if (found.cpMin == found.cpMax)
                found = Find(new CharacterRange(0, Scintilla.TextLength), searchString, matchCase);
            if (found.cpMin != found.cpMax)
            {
                Scintilla.SetSelection(found.cpMax, found.cpMin);
                Scintilla.ScrollToCaret();
            }
            return found;
        }

        /// <summary>Replaces the selection when it is a match.</summary>
        public void ReplaceNext(string searchString, string replaceString, bool matchCase)
        {
            if (string.Equals(Scintilla.SelectedText, searchString,
                    matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) && searchString.Length > 0)
                Scintilla.ReplaceSelection(replaceString);
        }

        /// <summary>Replaces every match; returns how many.</summary>
        public int ReplaceAll(string searchString, string replaceString, bool matchCase)
        {
            int count = 0, from = 0;
            while (true)
            {
                var found = Find(new CharacterRange(from, Scintilla.TextLength), searchString, matchCase);
                if (found.cpMin == found.cpMax)
                    return count;
                Scintilla.TargetStart = found.cpMin;
                Scintilla.TargetEnd = found.cpMax;
                Scintilla.ReplaceTarget(replaceString);
                from = found.cpMin + replaceString.Length;
                count++;
            }
        }

        public ScintillaNET.FindReplaceDialog.FindReplaceDialog Window
        {
            get
            {
                if (_dialog == null || _dialog.IsDisposed)
                    _dialog = new ScintillaNET.FindReplaceDialog.FindReplaceDialog(this);
                return _dialog;
            }
        }

        public void ShowFind()
        {
            if (Scintilla.SelectionLength > 0 && !Scintilla.SelectedText.Contains("\n"))
                Window.FindWhat = Scintilla.SelectedText;
            Window.ShowMode(false);
        }

        public void ShowReplace()
        {
            if (Scintilla.SelectionLength > 0 && !Scintilla.SelectedText.Contains("\n"))
                Window.FindWhat = Scintilla.SelectedText;
            Window.ShowMode(true);
        }
    }
}
