// Stand-in for SourceGrid.GridVirtual: a scrollable Windows Forms control that draws a table of
// cells (fixed header rows, then scrollable rows), keeps the selection, sorts on a header click,
// shows tooltips, places linked controls over cells and copies the selected rows.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using SourceGrid.Cells;

namespace SourceGrid
{
    public abstract class GridVirtual : Control
    {
        private Selection.SelectionBase _selection;
        private readonly ToolTip _toolTip = new ToolTip { ShowAlways = true };
        private Position _mouseCell = Position.Empty;
        private int _firstScrollableRow;
        private int _hOffset;
        private BorderStyle _borderStyle;

        protected GridVirtual()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint |
                     ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            VScrollBar = new VScrollBar { Dock = DockStyle.Right, Visible = false, SmallChange = 1 };
            HScrollBar = new HScrollBar { Dock = DockStyle.Bottom, Visible = false, SmallChange = 10 };
            VScrollBar.ValueChanged += (s, e) => SetFirstScrollableRow(FixedRows + VScrollBar.Value);
            HScrollBar.ValueChanged += (s, e) =>
            {
                int old = _hOffset;
                _hOffset = HScrollBar.Value;
                LayoutLinkedControls();
                Invalidate();
                HScrollPositionChanged?.Invoke(this, new ScrollPositionChangedEventArgs(_hOffset, old));
            };
            Controls.Add(VScrollBar);
            Controls.Add(HScrollBar);
            LinkedControls.Changed += (s, e) => LayoutLinkedControls();
            Selection = new Selection.RowSelection();
            BackColor = SystemColors.Window;
        }

        #region properties the report window sets

        public Selection.SelectionBase Selection
        {
            get => _selection;
            set
            {
                _selection = value;
                _selection?.BindToGrid(this);
                Invalidate();
            }
        }

        /// <summary>
        /// SelectionMode is only stored here. Clicks and keys always select whole rows, whereas in
        /// SourceGrid the mode decides whether cells, rows or columns are selected.
        /// </summary>
        public GridSelectionMode SelectionMode { get; set; } = GridSelectionMode.Row;
        public ClipboardMode ClipboardMode { get; set; } = ClipboardMode.None;
        public int FixedRows { get; set; }
        public int FixedColumns { get; set; }
        /// <summary>
        /// EnableSort is only stored here. A header click sorts whenever the bound list allows
        /// sorting, whereas SourceGrid's DataGrid does not sort on a header click when EnableSort
        /// is false.
        /// </summary>
        public bool EnableSort { get; set; } = true;
        public string ToolTipText { get; set; } = string.Empty;
        /// <summary>
        /// DeleteQuestionMessage is only stored here. The Delete key neither asks anything nor
        /// deletes rows, whereas SourceGrid's DataGrid shows this question before deleting the
        /// selected rows with the Delete key.
        /// </summary>
        public string DeleteQuestionMessage { get; set; } = string.Empty;
        public VScrollBar VScrollBar { get; }
        public HScrollBar HScrollBar { get; }
        public bool VScrollBarVisible => VScrollBar.Visible;
        public LinkedControlsList LinkedControls { get; } = new LinkedControlsList();

        /// <summary>The most rows one wheel step may scroll.</summary>
        public int NumberOfLinesOnScreen { get; set; } = int.MaxValue;

        /// <summary>The rows the last wheel step scrolled.</summary>
        public int NumberOfScrollLinesOnLastTime { get; set; }

        public BorderStyle BorderStyle
        {
            get => _borderStyle;
            set { _borderStyle = value; Invalidate(); }
        }

        #endregion

        public event ScrollPositionChangedEventHandler VScrollPositionChanged;
        public event ScrollPositionChangedEventHandler HScrollPositionChanged;
        public event SortRangeRowsEventHandler SortingRangeRows;
        public event SortRangeRowsEventHandler SortedRangeRows;

        #region geometry the subclass gives

        public abstract int RowsCount { get; }
        public abstract int ColumnsCount { get; }
        protected internal abstract int GetRowHeight(int row);
        protected internal abstract int GetColumnWidth(int column);
        protected internal abstract bool IsColumnVisible(int column);
        protected internal abstract ICellVirtual GetCell(int row, int column);

        #endregion

        protected int FirstScrollableRow => Math.Max(FixedRows, Math.Min(_firstScrollableRow, RowsCount));

        protected Rectangle DisplayRectangleInner
        {
            get
            {
                int w = ClientSize.Width - (VScrollBar.Visible ? VScrollBar.Width : 0);
                int h = ClientSize.Height - (HScrollBar.Visible ? HScrollBar.Height : 0);
                return new Rectangle(0, 0, Math.Max(0, w), Math.Max(0, h));
            }
        }

        /// <summary>Left edge of a column in client coordinates (scroll offset applied).</summary>
        protected int ColumnLeft(int column)
        {
            int x = -_hOffset;
            for (int c = 0; c < column; c++)
                if (IsColumnVisible(c))
                    x += GetColumnWidth(c);
            return x;
        }

        /// <summary>Top edge of a visible row in client coordinates, or null when it is scrolled out.</summary>
        protected int? RowTop(int row)
        {
            int y = 0;
            for (int r = 0; r < FixedRows && r < RowsCount; r++)
            {
                if (r == row)
                    return y;
                y += GetRowHeight(r);
            }
            if (row < FirstScrollableRow)
                return null;
            for (int r = FirstScrollableRow; r < RowsCount && y < DisplayRectangleInner.Height; r++)
            {
                if (r == row)
                    return y;
                y += GetRowHeight(r);
            }
            return null;
        }

        public int? RowAtPoint(int y)
        {
            int top = 0;
            for (int r = 0; r < FixedRows && r < RowsCount; r++)
            {
                if (y >= top && y < top + GetRowHeight(r))
                    return r;
                top += GetRowHeight(r);
            }
            for (int r = FirstScrollableRow; r < RowsCount && top < DisplayRectangleInner.Height; r++)
            {
                if (y >= top && y < top + GetRowHeight(r))
                    return r;
                top += GetRowHeight(r);
            }
            return null;
        }

        public int? ColumnAtPoint(int x)
        {
            for (int c = 0; c < ColumnsCount; c++)
            {
                if (!IsColumnVisible(c))
                    continue;
                int left = ColumnLeft(c);
                if (x >= left && x < left + GetColumnWidth(c))
                    return c;
            }
            return null;
        }

        /// <summary>The visible row indexes (fixed rows included when asked).</summary>
        public List<int> GetVisibleRows(bool includeFixed)
        {
            var rows = new List<int>();
            int y = 0;
            for (int r = 0; r < FixedRows && r < RowsCount; r++)
            {
                if (includeFixed)
                    rows.Add(r);
                y += GetRowHeight(r);
            }
            for (int r = FirstScrollableRow; r < RowsCount && y < DisplayRectangleInner.Height; r++)
            {
                rows.Add(r);
                y += GetRowHeight(r);
            }
            return rows;
        }

        public List<int> GetVisibleColumns(bool includeFixed)
        {
            var cols = new List<int>();
            for (int c = 0; c < ColumnsCount; c++)
            {
                if (!IsColumnVisible(c))
                    continue;
                int left = ColumnLeft(c);
                if (left + GetColumnWidth(c) > 0 && left < DisplayRectangleInner.Width)
                    cols.Add(c);
            }
            return cols;
        }

        protected int? FirstVisibleScrollable => FirstScrollableRow < RowsCount ? FirstScrollableRow : (int?)null;

        protected int? LastVisibleScrollable
        {
            get
            {
                var rows = GetVisibleRows(false);
                return rows.Count == 0 ? (int?)null : rows[rows.Count - 1];
            }
        }

        #region scrolling

        private void SetFirstScrollableRow(int row)
        {
            int old = _firstScrollableRow;
            _firstScrollableRow = Math.Max(FixedRows, Math.Min(row, Math.Max(FixedRows, RowsCount - 1)));
            if (old == _firstScrollableRow)
                return;
            if (VScrollBar.Visible && VScrollBar.Value != _firstScrollableRow - FixedRows)
                VScrollBar.Value = Math.Min(VScrollBar.Maximum, _firstScrollableRow - FixedRows);
            LayoutLinkedControls();
            Invalidate();
            VScrollPositionChanged?.Invoke(this, new ScrollPositionChangedEventArgs(_firstScrollableRow, old));
        }

        /// <summary>Scrolls so that the row is visible.</summary>
        public void ShowRow(int row)
        {
            if (row < FixedRows || row >= RowsCount)
                return;
            if (row < FirstScrollableRow)
            {
                SetFirstScrollableRow(row);
                return;
            }
            if (!GetVisibleRows(false).Contains(row) || RowBottomOutside(row))
            {
                int height = DisplayRectangleInner.Height - FixedRowsHeight();
                int first = row;
                int sum = GetRowHeight(row);
                while (first - 1 >= FixedRows && sum + GetRowHeight(first - 1) <= height)
                {
                    first--;
                    sum += GetRowHeight(first);
                }
                SetFirstScrollableRow(first);
            }
        }

        private bool RowBottomOutside(int row)
        {
            int? top = RowTop(row);
            return top.HasValue && top.Value + GetRowHeight(row) > DisplayRectangleInner.Height && row != FirstScrollableRow;
        }

        private int FixedRowsHeight()
        {
            int h = 0;
            for (int r = 0; r < FixedRows && r < RowsCount; r++)
                h += GetRowHeight(r);
            return h;
        }

        /// <summary>Shows or hides the scroll bars after rows, columns or sizes change.</summary>
        public void RecalcCustomScrollBars()
        {
            int totalWidth = 0;
            for (int c = 0; c < ColumnsCount; c++)
                if (IsColumnVisible(c))
                    totalWidth += GetColumnWidth(c);
            int scrollRows = Math.Max(0, RowsCount - FixedRows);
            int visibleHeight = ClientSize.Height - FixedRowsHeight();
            int contentHeight = 0;
            for (int r = FixedRows; r < RowsCount && contentHeight <= visibleHeight; r++)
                contentHeight += GetRowHeight(r);
            bool needV = contentHeight > visibleHeight;
            bool needH = totalWidth > ClientSize.Width - (needV ? VScrollBar.Width : 0);
            VScrollBar.Visible = needV;
            HScrollBar.Visible = needH;
            if (needV)
            {
                int pageRows = Math.Max(1, GetVisibleRows(false).Count - 1);
                VScrollBar.LargeChange = pageRows;
                VScrollBar.Maximum = Math.Max(0, scrollRows - 1);
            }
            else if (_firstScrollableRow != FixedRows)
                SetFirstScrollableRow(FixedRows);
            if (needH)
            {
                HScrollBar.LargeChange = Math.Max(1, DisplayRectangleInner.Width);
                HScrollBar.Maximum = Math.Max(0, totalWidth);
            }
            else if (_hOffset != 0)
                HScrollBar.Value = 0;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            RecalcCustomScrollBars();
            base.OnSizeChanged(e);
            LayoutLinkedControls();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            int lines = Math.Max(1, Math.Min(SystemInformation.MouseWheelScrollLines, NumberOfLinesOnScreen)) * Math.Abs(e.Delta / 120 == 0 ? 1 : e.Delta / 120);
            NumberOfScrollLinesOnLastTime = lines;
            SetFirstScrollableRow(FirstScrollableRow + (e.Delta > 0 ? -lines : lines));
            base.OnMouseWheel(e);
        }

        #endregion

        #region drawing

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            var area = DisplayRectangleInner;
            using (var back = new SolidBrush(BackColor))
                g.FillRectangle(back, area);
            g.SetClip(area);
            foreach (int row in GetVisibleRows(true))
            {
                int y = RowTop(row) ?? 0;
                int h = GetRowHeight(row);
                bool selected = row >= FixedRows && Selection != null && Selection.IsSelectedRow(row);
                bool focused = Selection != null && Selection.ActivePosition.Row == row;
                for (int c = 0; c < ColumnsCount; c++)
                {
                    if (!IsColumnVisible(c))
                        continue;
                    int x = ColumnLeft(c);
                    int w = GetColumnWidth(c);
                    if (x + w < 0 || x > area.Width)
                        continue;
                    var rect = new Rectangle(x, y, w, h);
                    var cell = GetCell(row, c);
                    if (cell?.View == null)
                        continue;
                    cell.View.DrawCell(new CellContext(this, new Position(row, c), cell), g, rect);
                    if (selected)
                    {
                        Color color = focused ? Selection.FocusBackColor : Selection.BackColor;
                        if (color.A > 0)
                            using (var brush = new SolidBrush(color))
                                g.FillRectangle(brush, rect);
                    }
                }
            }
            g.ResetClip();
            if (BorderStyle != BorderStyle.None)
                ControlPaint.DrawBorder(g, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
            base.OnPaint(e);
        }

        #endregion

        #region mouse and keys

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            var row = RowAtPoint(e.Y);
            var col = ColumnAtPoint(e.X);
            if (row.HasValue && col.HasValue && Selection != null)
            {
                if (row.Value < FixedRows)
                {
                    if (e.Button == MouseButtons.Left)
                        OnHeaderClick(col.Value);
                }
                else if (e.Button == MouseButtons.Left)
                {
                    var pos = new Position(row.Value, col.Value);
                    if ((ModifierKeys & Keys.Shift) == Keys.Shift && !Selection.ActivePosition.IsEmpty)
                    {
                        int from = Selection.ActivePosition.Row;
                        Selection.ResetSelection(true);
                        Selection.SelectRange(new Range(from, 0, row.Value, ColumnsCount - 1), true);
                    }
                    else if ((ModifierKeys & Keys.Control) == Keys.Control)
                    {
                        Selection.Focus(pos, false);
                        Selection.SelectRow(row.Value, !Selection.IsSelectedRow(row.Value));
                    }
                    else if (Selection.Focus(pos, true))
                        Selection.SelectRow(row.Value, true);
                }
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            var cell = CellContextAt(e.X, e.Y);
            if (cell.HasValue)
                cell.Value.Cell.Controller.OnClick(cell.Value, e);
            base.OnMouseClick(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            var cell = CellContextAt(e.X, e.Y);
            var pos = cell?.Position ?? Position.Empty;
            if (pos != _mouseCell)
            {
                if (!_mouseCell.IsEmpty && _mouseCell.Row < RowsCount)
                {
                    var old = GetCell(_mouseCell.Row, _mouseCell.Column);
                    old?.Controller.OnMouseLeave(new CellContext(this, _mouseCell, old), e);
                }
                _mouseCell = pos;
                if (cell.HasValue)
                    cell.Value.Cell.Controller.OnMouseEnter(cell.Value, e);
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (!_mouseCell.IsEmpty && _mouseCell.Row < RowsCount)
            {
                var old = GetCell(_mouseCell.Row, _mouseCell.Column);
                old?.Controller.OnMouseLeave(new CellContext(this, _mouseCell, old), e);
            }
            _mouseCell = Position.Empty;
            base.OnMouseLeave(e);
        }

        private CellContext? CellContextAt(int x, int y)
        {
            var row = RowAtPoint(y);
            var col = ColumnAtPoint(x);
            if (!row.HasValue || !col.HasValue)
                return null;
            var cell = GetCell(row.Value, col.Value);
            return cell == null ? (CellContext?)null : new CellContext(this, new Position(row.Value, col.Value), cell);
        }

        /// <summary>Shows the text as the tooltip of the grid (null or empty hides it).</summary>
        public void ShowCellToolTip(string text)
        {
            if (string.IsNullOrEmpty(text))
                _toolTip.Hide(this);
            else
                _toolTip.SetToolTip(this, text);
            if (string.IsNullOrEmpty(text))
                _toolTip.SetToolTip(this, ToolTipText);
        }

        protected virtual void OnHeaderClick(int column) { }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up: case Keys.Down: case Keys.PageUp: case Keys.PageDown: case Keys.Home: case Keys.End:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled || Selection == null || RowsCount <= FixedRows)
                return;
            if (e.Control && e.KeyCode == Keys.C && (ClipboardMode & ClipboardMode.Copy) != 0)
            {
                string text = GetSelectedRowsText();
                if (!string.IsNullOrEmpty(text))
                    Clipboard.SetText(text);
                e.Handled = true;
                return;
            }
            if (e.Control && e.KeyCode == Keys.A)
            {
                Selection.SelectRange(new Range(FixedRows, 0, RowsCount - 1, ColumnsCount - 1), true);
                e.Handled = true;
                return;
            }
            int current = Selection.ActivePosition.IsEmpty ? FixedRows - 1 : Selection.ActivePosition.Row;
            int page = Math.Max(1, GetVisibleRows(false).Count - 1);
            int target;
            switch (e.KeyCode)
            {
                case Keys.Up: target = current - 1; break;
                case Keys.Down: target = current + 1; break;
                case Keys.PageUp: target = current - page; break;
                case Keys.PageDown: target = current + page; break;
                case Keys.Home: target = FixedRows; break;
                case Keys.End: target = RowsCount - 1; break;
                default: return;
            }
            target = Math.Max(FixedRows, Math.Min(RowsCount - 1, target));
            if (e.Shift && !Selection.ActivePosition.IsEmpty)
            {
                Selection.SelectRange(new Range(current, 0, target, ColumnsCount - 1), true);
                Selection.Focus(new Position(target, Math.Max(0, Selection.ActivePosition.Column)), false);
            }
            else if (Selection.FocusRow(target))
            {
                Selection.ResetSelection(true);
                Selection.SelectRow(target, true);
            }
            e.Handled = true;
        }

        /// <summary>The selected rows as text, one line per row, cells split by tabs.</summary>
        protected string GetSelectedRowsText()
        {
            var sb = new StringBuilder();
            foreach (int row in Selection.GetSelectionRegion().GetRowsIndex())
            {
                var values = new List<string>();
                for (int c = 0; c < ColumnsCount; c++)
                {
                    if (!IsColumnVisible(c))
                        continue;
                    var cell = GetCell(row, c);
                    values.Add(cell == null ? string.Empty : new CellContext(this, new Position(row, c), cell).DisplayText);
                }
                sb.AppendLine(string.Join("\t", values));
            }
            return sb.ToString();
        }

        #endregion

        #region sorting

        /// <summary>Raises SortingRangeRows, sorts (OnSortingRangeRows), then raises SortedRangeRows.</summary>
        public void SortRangeRows(Range range, int keyColumn, bool ascending)
        {
            var args = new SortRangeRowsEventArgs(range, keyColumn, ascending);
            SortingRangeRows?.Invoke(this, args);
            OnSortingRangeRows(args);
            SortedRangeRows?.Invoke(this, args);
            OnSortedRangeRows(args);
        }

        protected virtual void OnSortingRangeRows(SortRangeRowsEventArgs e) { }

        protected virtual void OnSortedRangeRows(SortRangeRowsEventArgs e)
        {
            Invalidate();
        }

        #endregion

        #region linked controls

        protected void LayoutLinkedControls()
        {
            foreach (var linked in LinkedControls.ToArray())
            {
                if (linked.Control == null || linked.Control.IsDisposed)
                    continue;
                if (linked.Control.Parent != this)
                    Controls.Add(linked.Control);
                int? top = linked.Position.Row < RowsCount ? RowTop(linked.Position.Row) : null;
                if (!top.HasValue || linked.Position.Column >= ColumnsCount || !IsColumnVisible(linked.Position.Column))
                {
                    linked.Control.Visible = false;
                    continue;
                }
                linked.Control.Bounds = new Rectangle(ColumnLeft(linked.Position.Column), top.Value,
                    GetColumnWidth(linked.Position.Column), GetRowHeight(linked.Position.Row));
                linked.Control.Visible = true;
                linked.Control.BringToFront();
            }
        }

        #endregion
    }
}
