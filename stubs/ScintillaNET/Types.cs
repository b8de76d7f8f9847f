// Stands in for ScintillaNET's styles, margins, markers, their enums and the event arguments (ScintillaNET is
// not served). They hold what the editor sets; the text control shows plain text, so styles, lexer colours and
// margin symbols are kept, not drawn.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ScintillaNET
{
    [Flags]
    public enum UpdateChange { Content = 1, Selection = 2, VScroll = 4, HScroll = 8 }

    [Flags]
    public enum FoldLevelFlags { None = 0, White = 0x1000, Header = 0x2000 }

    [Flags]
    public enum AutomaticFold { None = 0, Show = 1, Click = 2, Change = 4 }

    public enum Lexer { Container = 0, Null = 1, Cpp = 3 }

    public enum MarginType { Symbol = 0, Number = 1 }

    public enum MarginCursor { ReverseArrow = 0, Arrow = 2 }

    public enum MarkerSymbol
    {
        Circle = 0, RoundRect = 1, Arrow = 2, SmallRect = 3, ShortArrow = 4, Empty = 5, ArrowDown = 6, Minus = 7,
        Plus = 8, VLine = 9, LCorner = 10, TCorner = 11, BoxPlus = 12, BoxPlusConnected = 13, BoxMinus = 14,
        BoxMinusConnected = 15, Bookmark = 31
    }

    public class UpdateUIEventArgs : EventArgs
    {
        public UpdateUIEventArgs(UpdateChange change) { Change = change; }
        public UpdateChange Change { get; private set; }
    }

    public class MarginClickEventArgs : EventArgs
    {
        public MarginClickEventArgs(int margin, int position) { Margin = margin; Position = position; }
        public int Margin { get; private set; }
        public int Position { get; private set; }
    }

    public class Style
    {
        public const int Default = 32;
        public const int LineNumber = 33;

        public static class Cpp
        {
            public const int Default = 0, Comment = 1, CommentLine = 2, CommentDoc = 3, Number = 4, Word = 5,
                String = 6, Character = 7, Uuid = 8, Preprocessor = 9, Operator = 10, Identifier = 11,
                StringEol = 12, Verbatim = 13, Regex = 14, CommentLineDoc = 15, Word2 = 16;
        }

        public Style(int index) { Index = index; Reset(); }

        public int Index { get; private set; }
        public string Font { get; set; }
        public float Size { get; set; }
        public Color ForeColor { get; set; }
        public Color BackColor { get; set; }

        internal void Reset()
        {
            Font = "Courier New";
            Size = 10;
            ForeColor = Color.Black;
            BackColor = Color.White;
        }

        internal void CopyFrom(Style other)
        {
            Font = other.Font;
            Size = other.Size;
            ForeColor = other.ForeColor;
            BackColor = other.BackColor;
        }
    }

    public class StyleCollection
    {
        readonly Dictionary<int, Style> _styles = new Dictionary<int, Style>();

        public Style this[int index]
        {
            get
            {
                Style style;
                // Any index gets its own style here, made on first read. ScintillaNET's collection
                // holds a fixed set of 256 styles.
                if (!_styles.TryGetValue(index, out style))
                    _styles[index] = style = new Style(index);
                return style;
            }
        }

        internal IEnumerable<Style> All { get { return _styles.Values; } }
    }

    public class Margin
    {
        public Margin(int index) { Index = index; }
        public int Index { get; private set; }
        public int Width { get; set; }
        public bool Sensitive { get; set; }
        public MarginType Type { get; set; }
        public MarginCursor Cursor { get; set; }
        public uint Mask { get; set; }
    }

    public class MarginCollection
    {
        readonly Margin[] _margins = { new Margin(0), new Margin(1), new Margin(2), new Margin(3), new Margin(4) };
        public Margin this[int index] { get { return _margins[index]; } }
        public int Count { get { return _margins.Length; } }
    }

    public class Marker
    {
        public const uint MaskFolders = 0xFE000000;
        public const int FolderEnd = 25, FolderOpenMid = 26, FolderMidTail = 27, FolderTail = 28, FolderSub = 29,
            Folder = 30, FolderOpen = 31;

        public Marker(int index) { Index = index; }
        public int Index { get; private set; }
        public MarkerSymbol Symbol { get; set; }
        public Color ForeColor { get; private set; }
        public Color BackColor { get; private set; }
        public void SetForeColor(Color color) { ForeColor = color; }
        public void SetBackColor(Color color) { BackColor = color; }
    }

    public class MarkerCollection
    {
        readonly Marker[] _markers = new Marker[32];

        public Marker this[int index]
        {
            get { return _markers[index] ?? (_markers[index] = new Marker(index)); }
        }
    }
}
