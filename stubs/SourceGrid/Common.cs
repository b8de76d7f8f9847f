// Stand-in for SourceGrid's positions, ranges, regions, cell context, enums and event
// arguments (the SourceGrid library is not served by NuGet).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace SourceGrid
{
    public enum GridSelectionMode { Cell, Row, Column }

    [Flags]
    public enum ClipboardMode { None = 0, Copy = 1, Cut = 2, Paste = 4, Delete = 8, All = Copy | Cut | Paste | Delete }

    [Flags]
    public enum FocusStyle { None = 0, FocusFirstCellOnEnter = 1, RemoveFocusCellOnLeave = 2, RemoveSelectionOnLeave = 4, Default = RemoveFocusCellOnLeave }

    public struct Position : IEquatable<Position>
    {
        public static readonly Position Empty = new Position(-1, -1);

        public Position(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row { get; }
        public int Column { get; }
        public bool IsEmpty => Row < 0 || Column < 0;

        public bool Equals(Position other) => Row == other.Row && Column == other.Column;
        public override bool Equals(object obj) => obj is Position p && Equals(p);
        public override int GetHashCode() => Row * 397 ^ Column;
        public static bool operator ==(Position a, Position b) => a.Equals(b);
        public static bool operator !=(Position a, Position b) => !a.Equals(b);
        public override string ToString() => $"{Row};{Column}";
    }

    /// <summary>A rectangle of cells, from Start to End inclusive (normalized).</summary>
    public struct Range : IEquatable<Range>
    {
        public Range(int startRow, int startCol, int endRow, int endCol)
            : this(new Position(startRow, startCol), new Position(endRow, endCol)) { }

        public Range(Position start, Position end)
        {
            Start = new Position(Math.Min(start.Row, end.Row), Math.Min(start.Column, end.Column));
            End = new Position(Math.Max(start.Row, end.Row), Math.Max(start.Column, end.Column));
        }

        public Position Start { get; }
        public Position End { get; }
        public bool IsEmpty() => Start.IsEmpty;
        public bool Contains(Position p) => p.Row >= Start.Row && p.Row <= End.Row && p.Column >= Start.Column && p.Column <= End.Column;
        public bool ContainsRow(int row) => row >= Start.Row && row <= End.Row;

        public bool Equals(Range other) => Start == other.Start && End == other.End;
        public override bool Equals(object obj) => obj is Range r && Equals(r);
        public override int GetHashCode() => Start.GetHashCode() * 31 ^ End.GetHashCode();
        public override string ToString() => $"{Start}-{End}";
    }

    /// <summary>A set of ranges.</summary>
    public class RangeRegion
    {
        private readonly List<Range> _ranges = new List<Range>();

        public RangeRegion() { }
        public RangeRegion(Range range) { Add(range); }

        public void Add(Range range)
        {
            if (!range.IsEmpty())
                _ranges.Add(range);
        }

        public void Clear() => _ranges.Clear();
        public IList<Range> GetRanges() => _ranges.ToList();
        public bool IsEmpty() => _ranges.Count == 0;
        public bool ContainsRow(int row) => _ranges.Any(r => r.ContainsRow(row));
        public bool Contains(Position p) => _ranges.Any(r => r.Contains(p));

        /// <summary>The rows of the region, each once, in ascending order.</summary>
        public int[] GetRowsIndex()
        {
            var rows = new SortedSet<int>();
            foreach (var r in _ranges)
                for (int i = r.Start.Row; i <= r.End.Row; i++)
                    rows.Add(i);
            return rows.ToArray();
        }

        /// <summary>Removes the rows of a range from every range of the region.</summary>
        internal void RemoveRows(int startRow, int endRow)
        {
            var result = new List<Range>();
            foreach (var r in _ranges)
            {
                if (r.End.Row < startRow || r.Start.Row > endRow)
                {
                    result.Add(r);
                    continue;
                }
                if (r.Start.Row < startRow)
                    result.Add(new Range(r.Start.Row, r.Start.Column, startRow - 1, r.End.Column));
                if (r.End.Row > endRow)
                    result.Add(new Range(endRow + 1, r.Start.Column, r.End.Row, r.End.Column));
            }
            _ranges.Clear();
            _ranges.AddRange(result);
        }
    }

    /// <summary>A cell of a grid at a position, handed to the views, models and controllers.</summary>
    public struct CellContext
    {
        public CellContext(GridVirtual grid, Position position, Cells.ICellVirtual cell)
        {
            Grid = grid;
            Position = position;
            Cell = cell;
        }

        public GridVirtual Grid { get; }
        public Position Position { get; }
        public Cells.ICellVirtual Cell { get; }

        public object Value => Cell?.Model?.ValueModel?.GetValue(this);

        public string DisplayText
        {
            get
            {
                var value = Value;
                return value == null || value == DBNull.Value ? string.Empty : Convert.ToString(value);
            }
        }
    }

    public class RangeRegionChangedEventArgs : EventArgs
    {
        public RangeRegionChangedEventArgs(RangeRegion added, RangeRegion removed)
        {
            AddedRange = added;
            RemovedRange = removed;
        }

        public RangeRegion AddedRange { get; }
        public RangeRegion RemovedRange { get; }
    }

    public delegate void RangeRegionChangedEventHandler(object sender, RangeRegionChangedEventArgs e);

    public class RowCancelEventArgs : CancelEventArgs
    {
        public RowCancelEventArgs(int row) { Row = row; }
        public int Row { get; }
    }

    public delegate void RowCancelEventHandler(object sender, RowCancelEventArgs e);

    public class SortRangeRowsEventArgs : EventArgs
    {
        public SortRangeRowsEventArgs(Range range, int keyColumn, bool ascending)
        {
            Range = range;
            KeyColumn = keyColumn;
            Ascending = ascending;
        }

        public Range Range { get; }
        public int KeyColumn { get; }
        public bool Ascending { get; }
    }

    public delegate void SortRangeRowsEventHandler(object sender, SortRangeRowsEventArgs e);

    public class ScrollPositionChangedEventArgs : EventArgs
    {
        public ScrollPositionChangedEventArgs(int newValue, int oldValue)
        {
            NewValue = newValue;
            OldValue = oldValue;
        }

        public int NewValue { get; }
        public int OldValue { get; }
        public int Delta => NewValue - OldValue;
    }

    public delegate void ScrollPositionChangedEventHandler(object sender, ScrollPositionChangedEventArgs e);

    public class ColumnInfoEventArgs : EventArgs
    {
        public ColumnInfoEventArgs(DataGridColumn column) { Column = column; }
        public DataGridColumn Column { get; }
    }

    public delegate void ColumnInfoEventHandler(object sender, ColumnInfoEventArgs e);

    /// <summary>A control shown over a cell of the grid.</summary>
    public class LinkedControlValue
    {
        public LinkedControlValue(Control control, Position position)
        {
            Control = control;
            Position = position;
        }

        public Control Control { get; }
        public Position Position { get; set; }
        public bool UseCellBorder { get; set; } = true;
    }

    public class LinkedControlsList : List<LinkedControlValue>
    {
        internal event EventHandler Changed;

        public new void Add(LinkedControlValue item)
        {
            base.Add(item);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public new void Clear()
        {
            base.Clear();
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public new bool Remove(LinkedControlValue item)
        {
            bool removed = base.Remove(item);
            Changed?.Invoke(this, EventArgs.Empty);
            return removed;
        }

        public LinkedControlValue GetByControl(Control control) => this.FirstOrDefault(v => v.Control == control);
    }
}
