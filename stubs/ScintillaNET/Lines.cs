// Stands in for ScintillaNET's Line and LineCollection (ScintillaNET is not served): the lines of the text the
// control holds, with their positions, text and marker masks. The text control shows every line, so no line is
// a fold header and every line is expanded.
using System.Collections;
using System.Collections.Generic;

namespace ScintillaNET
{
    public class Line
    {
        readonly Scintilla _scintilla;

        public Line(Scintilla scintilla, int index)
        {
            _scintilla = scintilla;
            Index = index;
        }

        public int Index { get; private set; }

        /// <summary>Position of the line's first character.</summary>
        public int Position { get { return _scintilla.LineStart(Index); } }

        /// <summary>Position after the line's end of line.</summary>
        public int EndPosition { get { return _scintilla.LineStart(Index + 1); } }

        public int Length { get { return EndPosition - Position; } }

        /// <summary>The line's text with its end of line.</summary>
        public string Text { get { return _scintilla.GetTextRange(Position, Length); } }

        public uint MarkerGet() { return _scintilla.GetMarkers(Index); }

        public void MarkerAdd(int marker) { _scintilla.SetMarkers(Index, MarkerGet() | (1u << marker)); }

        /// <summary>Marker -1 deletes every marker of the line.</summary>
        public void MarkerDelete(int marker)
        {
            _scintilla.SetMarkers(Index, marker < 0 ? 0 : MarkerGet() & ~(1u << marker));
        }

        /// <summary>The first line from this one down holding a marker of the mask, or -1.</summary>
        public int MarkerNext(uint markerMask)
        {
            for (int i = Index; i < _scintilla.Lines.Count; i++)
                if ((_scintilla.GetMarkers(i) & markerMask) != 0)
                    return i;
            return -1;
        }

        /// <summary>The first line from this one up holding a marker of the mask, or -1.</summary>
        public int MarkerPrevious(uint markerMask)
        {
            for (int i = Index; i >= 0; i--)
                if ((_scintilla.GetMarkers(i) & markerMask) != 0)
                    return i;
            return -1;
        }

        public FoldLevelFlags FoldLevelFlags { get { return FoldLevelFlags.None; } }

        public bool Expanded { get { return true; } }

        public int FoldParent { get { return -1; } }

        /// <summary>No line is a fold header in the text control, so there is nothing to toggle.</summary>
        public void ToggleFold() { }

        /// <summary>Puts the caret at the line's start and scrolls it into view.</summary>
        public void Goto() { _scintilla.GotoPosition(Position); }
    }

    public class LineCollection : IEnumerable<Line>
    {
        readonly Scintilla _scintilla;

        public LineCollection(Scintilla scintilla) { _scintilla = scintilla; }

        public int Count { get { return _scintilla.LineCount; } }

        /// <summary>As in ScintillaNET, an index out of range is clamped to the first or last line.</summary>
        public Line this[int index]
        {
            get
            {
                if (index < 0) index = 0;
                if (index > Count - 1) index = Count - 1;
                return new Line(_scintilla, index);
            }
        }

        public IEnumerator<Line> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return new Line(_scintilla, i);
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
