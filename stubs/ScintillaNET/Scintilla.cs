// Stands in for ScintillaNET's Scintilla control (ScintillaNET is not served): a multi-line Windows Forms text
// box that holds the text, the caret and selection, the lines and their markers, an undo/redo history with a
// save point, the search target and the zoom. Styles, lexer and margins are kept as set; the text box shows
// plain text in one font, without margins.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ScintillaNET
{
    public class Scintilla : TextBox
    {
        /// <summary>SCI_FINDCOLUMN: the position of a column of a line, tabs expanded.</summary>
        const int SCI_FINDCOLUMN = 2456;
        const int TabWidth = 8;

        class Edit
        {
            public int Position;
            public string Removed;
            public string Inserted;
        }

        string _text = string.Empty;
        List<int> _lineStarts = new List<int> { 0 };
        readonly List<uint> _markers = new List<uint> { 0 };
        readonly Stack<Edit> _undo = new Stack<Edit>();
        readonly Stack<Edit> _redo = new Stack<Edit>();
        int _savePoint;
        bool _applyingHistory;
        int _caret = -1, _anchor = -1;
        Font _baseFont;
        int _zoom;
        readonly Dictionary<int, string> _keywords = new Dictionary<int, string>();
        readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        public Scintilla()
        {
            Multiline = true;
            WordWrap = false;
            AcceptsTab = true;
            AcceptsReturn = true;
            HideSelection = false;
            ScrollBars = ScrollBars.Both;
            Lines = new LineCollection(this);
            Styles = new StyleCollection();
            Margins = new MarginCollection();
            Markers = new MarkerCollection();
            _baseFont = base.Font;
        }

        /// <summary>
        /// As in ScintillaNET, a context menu strip the program sets is the one a right click shows (the
        /// text box's own menu would come first).
        /// </summary>
        protected override void OnContextMenuStripChanged(EventArgs e)
        {
            base.OnContextMenuStripChanged(e);
            if (ContextMenuStrip != null)
                ContextMenu = null;
        }

        public event EventHandler<UpdateUIEventArgs> UpdateUI;
        /// <summary>The text box draws no margins, so no margin is clicked.</summary>
        public event EventHandler<MarginClickEventArgs> MarginClick;
        public event EventHandler<EventArgs> SavePointLeft;
        public event EventHandler<EventArgs> SavePointReached;
        public event EventHandler<EventArgs> ZoomChanged;

        public new LineCollection Lines { get; private set; }
        public StyleCollection Styles { get; private set; }
        public MarginCollection Margins { get; private set; }
        public MarkerCollection Markers { get; private set; }

        public Lexer Lexer { get; set; }
        public string LexerLanguage { get; set; }
        public AutomaticFold AutomaticFold { get; set; }
        public bool CaretLineVisible { get; set; }
        public int CaretLineBackColorAlpha { get; set; }
        public Color CaretLineBackColor { get; set; }

        public int TargetStart { get; set; }
        public int TargetEnd { get; set; }

        #region Text and lines

        internal int LineCount { get { return _lineStarts.Count; } }

        /// <summary>The start of a line; one past the last line gives the text's end.</summary>
        internal int LineStart(int line)
        {
            return line >= _lineStarts.Count ? _text.Length : _lineStarts[line];
        }

        internal string GetTextRange(int position, int length) { return _text.Substring(position, length); }

        internal uint GetMarkers(int line) { return _markers[line]; }

        internal void SetMarkers(int line, uint mask) { _markers[line] = mask; }

        public int LineFromPosition(int position)
        {
            int index = _lineStarts.BinarySearch(position);
            return index >= 0 ? index : ~index - 1;
        }

        static List<int> FindLineStarts(string text)
        {
            var starts = new List<int> { 0 };
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    i++;
                if (text[i] == '\n' || text[i] == '\r')
                    starts.Add(i + 1);
            }
            return starts;
        }

        /// <summary>
        /// Every change of the text (typing, paste, the calls below) lands here: it is recorded as one
        /// edit (the part replaced and its replacement), the lines are counted again and the markers move
        /// with their lines.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            string newText = base.Text;
            int prefix = 0;
            int max = Math.Min(_text.Length, newText.Length);
            while (prefix < max && _text[prefix] == newText[prefix])
                prefix++;
            int suffix = 0;
            while (suffix < max - prefix && _text[_text.Length - 1 - suffix] == newText[newText.Length - 1 - suffix])
                suffix++;
            var edit = new Edit
            {
                Position = prefix,
                Removed = _text.Substring(prefix, _text.Length - prefix - suffix),
                Inserted = newText.Substring(prefix, newText.Length - prefix - suffix)
            };

            MoveMarkers(edit, FindLineStarts(edit.Removed).Count - 1, FindLineStarts(edit.Inserted).Count - 1);
            _text = newText;
            _lineStarts = FindLineStarts(newText);

            if (!_applyingHistory && (edit.Removed.Length > 0 || edit.Inserted.Length > 0))
            {
                bool wasModified = Modified;
                // A save point left in the redo history can't be reached again.
                if (_savePoint > _undo.Count)
                    _savePoint = -1;
                _undo.Push(edit);
                _redo.Clear();
                RaiseSavePointEvents(wasModified);
            }

            base.OnTextChanged(e);
            RaiseUpdateUI(UpdateChange.Content | UpdateChange.Selection);
        }

        /// <summary>
        /// The lines removed give their markers to the line of the change; new lines come in without
        /// markers, before that line when the change starts at its beginning (the line moves down).
        /// </summary>
        void MoveMarkers(Edit edit, int removedLines, int insertedLines)
        {
            int line = LineFromPosition(edit.Position);
            for (int i = 0; i < removedLines && line + 1 < _markers.Count; i++)
            {
                _markers[line] |= _markers[line + 1];
                _markers.RemoveAt(line + 1);
            }
            int insertAt = edit.Position == LineStart(line) && removedLines == 0 ? line : line + 1;
            for (int i = 0; i < insertedLines; i++)
                _markers.Insert(insertAt, 0);
        }

        void Replace(int position, int length, string text)
        {
            Select(position, length);
            SelectedText = text;
        }

        public void InsertText(int position, string text)
        {
            int caret = CurrentPosition;
            if (position < 0)
                position = caret;
            int start = SelectionStart, length = SelectionLength;
            Replace(position, 0, text);
            // Text inserted before the selection moves it along.
            if (start > position || (start == position && length > 0 && caret > position))
                start += text.Length;
            Select(start, length);
        }

        public int ReplaceTarget(string text)
        {
            Replace(TargetStart, TargetEnd - TargetStart, text);
            TargetEnd = TargetStart + text.Length;
            return text.Length;
        }

        public void ReplaceSelection(string text)
        {
            SelectedText = text;
        }

        /// <summary>Deletes the selection.</summary>
        public new void Clear()
        {
            if (SelectionLength > 0)
                SelectedText = string.Empty;
        }

        public string GetWordFromPosition(int position)
        {
            Func<char, bool> isWord = c => char.IsLetterOrDigit(c) || c == '_';
            int start = Math.Min(Math.Max(position, 0), _text.Length), end = start;
            while (start > 0 && isWord(_text[start - 1]))
                start--;
            while (end < _text.Length && isWord(_text[end]))
                end++;
            return _text.Substring(start, end - start);
        }

        /// <summary>The text box shows no lexer colours, so there is nothing to style.</summary>
        public void Colorize(int startPosition, int endPosition) { }

        public void SetKeywords(int set, string keywords) { _keywords[set] = keywords; }

        public void SetProperty(string name, string value) { _properties[name] = value; }

        public void StyleResetDefault() { Styles[Style.Default].Reset(); }

        public void StyleClearAll()
        {
            foreach (var style in Styles.All)
                if (style.Index != Style.Default)
                    style.CopyFrom(Styles[Style.Default]);
        }

        /// <summary>Only SCI_FINDCOLUMN is answered: the position of a column (tabs expanded) of a line.</summary>
        public IntPtr DirectMessage(int msg, IntPtr wParam, IntPtr lParam)
        {
            if (msg != SCI_FINDCOLUMN)
                throw new NotSupportedException("Scintilla message " + msg);

            var line = Lines[wParam.ToInt32()];
            int column = 0, position = line.Position, end = line.Position + line.Text.TrimEnd('\r', '\n').Length;
            while (position < end && column < lParam.ToInt32())
            {
                column = _text[position] == '\t' ? (column / TabWidth + 1) * TabWidth : column + 1;
                if (column > lParam.ToInt32())
                    break;
                position++;
            }
            return new IntPtr(position);
        }

        public int TextWidth(int style, string text)
        {
            return TextRenderer.MeasureText(text, Font).Width;
        }

        #endregion

        #region Caret, selection and scrolling

        /// <summary>The caret: where the last SetSelection put it, else the selection's start.</summary>
        public int CurrentPosition
        {
            get
            {
                if (_caret >= 0 && Math.Min(_caret, _anchor) == SelectionStart &&
                    Math.Abs(_caret - _anchor) == SelectionLength)
                    return _caret;
                return SelectionStart;
            }
            set { GotoPosition(value); }
        }

        public int CurrentLine { get { return LineFromPosition(CurrentPosition); } }

        public int SelectionEnd
        {
            get { return SelectionStart + SelectionLength; }
            set { SetSelection(value, SelectionStart); }
        }

        public void SetSelection(int caret, int anchor)
        {
            Select(Math.Min(caret, anchor), Math.Abs(caret - anchor));
            _caret = caret;
            _anchor = anchor;
            RaiseUpdateUI(UpdateChange.Selection);
        }

        public void GotoPosition(int position)
        {
            SetSelection(position, position);
            ScrollToCaret();
        }

        public int FirstVisibleLine
        {
            get { return LineFromPosition(GetCharIndexFromPosition(new Point(1, 1))); }
        }

        public int LinesOnScreen
        {
            get { return Math.Max(1, ClientSize.Height / Math.Max(1, Font.Height)); }
        }

        /// <summary>
        /// Scrolls by lines: the caret is taken past the last line to show, then to the new first line,
        /// and put back.
        /// </summary>
        public void LineScroll(int lines, int columns)
        {
            int target = Math.Max(0, Math.Min(FirstVisibleLine + lines, LineCount - 1));
            int start = SelectionStart, length = SelectionLength;
            Select(LineStart(Math.Min(target + LinesOnScreen - 1, LineCount - 1)), 0);
            ScrollToCaret();
            Select(LineStart(target), 0);
            ScrollToCaret();
            Select(start, length);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            RaiseUpdateUI(UpdateChange.Selection);
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            base.OnMouseUp(mevent);
            RaiseUpdateUI(UpdateChange.Selection);
        }

        void RaiseUpdateUI(UpdateChange change)
        {
            var handler = UpdateUI;
            if (handler != null)
                handler(this, new UpdateUIEventArgs(change));
        }

        #endregion

        #region Undo, redo and the save point

        public new bool CanUndo { get { return _undo.Count > 0; } }
        public bool CanRedo { get { return _redo.Count > 0; } }

        public bool CanPaste
        {
            get
            {
                try { return !ReadOnly && Clipboard.ContainsText(); }
                catch (Exception) { return false; }
            }
        }

        /// <summary>The text differs from the save point (the last EmptyUndoBuffer or SetSavePoint).</summary>
        public new bool Modified { get { return _undo.Count != _savePoint; } }

        public new void Undo()
        {
            if (_undo.Count == 0)
                return;
            bool wasModified = Modified;
            var edit = _undo.Pop();
            ApplyHistory(edit.Position, edit.Inserted.Length, edit.Removed);
            _redo.Push(edit);
            RaiseSavePointEvents(wasModified);
        }

        public void Redo()
        {
            if (_redo.Count == 0)
                return;
            bool wasModified = Modified;
            var edit = _redo.Pop();
            ApplyHistory(edit.Position, edit.Removed.Length, edit.Inserted);
            _undo.Push(edit);
            RaiseSavePointEvents(wasModified);
        }

        void ApplyHistory(int position, int length, string text)
        {
            _applyingHistory = true;
            try
            {
                Replace(position, length, text);
                Select(position + text.Length, 0);
            }
            finally
            {
                _applyingHistory = false;
            }
        }

        public void EmptyUndoBuffer()
        {
            bool wasModified = Modified;
            _undo.Clear();
            _redo.Clear();
            _savePoint = 0;
            base.ClearUndo();
            RaiseSavePointEvents(wasModified);
        }

        /// <summary>The current text becomes the save point; the undo history stays.</summary>
        public void SetSavePoint()
        {
            bool wasModified = Modified;
            _savePoint = _undo.Count;
            RaiseSavePointEvents(wasModified);
        }

        void RaiseSavePointEvents(bool wasModified)
        {
            if (wasModified == Modified)
                return;
            var handler = Modified ? SavePointLeft : SavePointReached;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // The text box's own one-step undo is replaced by the history above.
            if (keyData == (Keys.Control | Keys.Z))
            {
                Undo();
                return true;
            }
            if (keyData == (Keys.Control | Keys.Y) || keyData == (Keys.Control | Keys.Shift | Keys.Z))
            {
                Redo();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        #endregion

        #region Zoom

        /// <summary>Points added to the font size, from -10 to 20.</summary>
        public int Zoom
        {
            get { return _zoom; }
            set
            {
                value = Math.Max(-10, Math.Min(20, value));
                if (value == _zoom)
                    return;
                _zoom = value;
                ApplyZoom();
                OnZoomChanged(EventArgs.Empty);
            }
        }

        public void ZoomIn() { Zoom = _zoom + 1; }

        public void ZoomOut() { Zoom = _zoom - 1; }

        protected virtual void OnZoomChanged(EventArgs e)
        {
            var handler = ZoomChanged;
            if (handler != null)
                handler(this, e);
        }

        public override Font Font
        {
            get { return base.Font; }
            set
            {
                _baseFont = value;
                ApplyZoom();
            }
        }

        void ApplyZoom()
        {
            // Mono's text box takes a one-line height when its font changes; a multi-line box keeps its size.
            var size = Size;
            base.Font = new Font(_baseFont.FontFamily, Math.Max(2f, _baseFont.Size + _zoom), _baseFont.Style, _baseFont.Unit);
            Size = size;
        }

        #endregion
    }
}
