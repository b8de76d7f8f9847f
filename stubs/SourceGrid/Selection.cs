// Stand-in for SourceGrid.Selection: the selected ranges of a grid and its focused cell.
using System;
using System.Drawing;
using DevAge.Drawing;

namespace SourceGrid.Selection
{
    public abstract class SelectionBase
    {
        private RangeRegion _region = new RangeRegion();

        public GridVirtual Grid { get; private set; }
        public Position ActivePosition { get; private set; } = Position.Empty;
        public bool EnableMultiSelection { get; set; } = true;
        public FocusStyle FocusStyle { get; set; } = FocusStyle.Default;
        public RectangleBorder Border { get; set; } = new RectangleBorder(new BorderLine(Color.Black, 1));
        public Color BackColor { get; set; } = Color.FromArgb(120, SystemColors.Highlight);
        public Color FocusBackColor { get; set; } = Color.FromArgb(90, SystemColors.Highlight);

        public event RangeRegionChangedEventHandler SelectionChanged;
        public event RowCancelEventHandler FocusRowLeaving;
        public event EventHandler FocusRowEntered;

        internal void BindToGrid(GridVirtual grid) => Grid = grid;

        /// <summary>A copy of the selected region.</summary>
        public RangeRegion GetSelectionRegion()
        {
            var copy = new RangeRegion();
            foreach (var r in _region.GetRanges())
                copy.Add(r);
            return copy;
        }

        public bool IsSelectedRow(int row) => _region.ContainsRow(row);
        public bool IsEmpty() => _region.IsEmpty();

        protected virtual Range Normalize(Range range) => range;

        public virtual void SelectRange(Range range, bool select)
        {
            if (range.IsEmpty())
                return;
            range = Normalize(range);
            if (select)
            {
                if (!EnableMultiSelection)
                    _region.Clear();
                _region.Add(range);
                OnChanged(new RangeRegion(range), new RangeRegion());
            }
            else
            {
                // In this stub, deselecting a range clears every selected cell of its rows, not
                // only the cells of the range. SourceGrid removes just the range.
                _region.RemoveRows(range.Start.Row, range.End.Row);
                OnChanged(new RangeRegion(), new RangeRegion(range));
            }
        }

        public virtual void SelectRow(int row, bool select)
        {
            if (Grid == null || row < 0)
                return;
            SelectRange(new Range(row, 0, row, Math.Max(0, Grid.ColumnsCount - 1)), select);
        }

        public void ResetSelection(bool mantainFocus)
        {
            var removed = GetSelectionRegion();
            _region.Clear();
            if (!mantainFocus)
                ActivePosition = Position.Empty;
            OnChanged(new RangeRegion(), removed);
        }

        /// <summary>Moves the focus to the row; false when a FocusRowLeaving handler cancels.</summary>
        public bool FocusRow(int row)
        {
            if (Grid == null || row < Grid.FixedRows || row >= Grid.RowsCount)
                return false;
            return Focus(new Position(row, Math.Max(0, ActivePosition.Column)), false);
        }

        public bool Focus(Position position, bool resetSelection)
        {
            if (ActivePosition.Row != position.Row && !ActivePosition.IsEmpty)
            {
                var args = new RowCancelEventArgs(ActivePosition.Row);
                FocusRowLeaving?.Invoke(this, args);
                if (args.Cancel)
                    return false;
            }
            bool rowChanged = ActivePosition.Row != position.Row;
            if (resetSelection)
                ResetSelection(true);
            ActivePosition = position;
            if (rowChanged)
                FocusRowEntered?.Invoke(this, EventArgs.Empty);
            Grid?.ShowRow(position.Row);
            Grid?.Invalidate();
            return true;
        }

        private void OnChanged(RangeRegion added, RangeRegion removed)
        {
            Grid?.Invalidate();
            SelectionChanged?.Invoke(this, new RangeRegionChangedEventArgs(added, removed));
        }
    }

    /// <summary>Selects whole rows.</summary>
    public class RowSelection : SelectionBase
    {
        protected override Range Normalize(Range range)
        {
            int lastColumn = Grid == null ? range.End.Column : Math.Max(0, Grid.ColumnsCount - 1);
            return new Range(range.Start.Row, 0, range.End.Row, lastColumn);
        }
    }
}
