// Stand-in for SourceGrid.DataGrid, DataGridColumn(s) and DataGridRows: a grid bound to a
// DevAge IBoundList (a DataView), one header row of captions, then one row per bound item;
// each column reads one property of the item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevAge.ComponentModel;
using DevAge.Drawing;
using SourceGrid.Cells;
using SourceGrid.Cells.Models;

namespace SourceGrid
{
    public class DataGrid : GridVirtual
    {
        private IBoundList _dataSource;

        public DataGrid()
        {
            Columns = new DataGridColumns(this);
            Rows = new DataGridRows(this);
            FixedRows = 1;
        }

        public DataGridColumns Columns { get; }
        public DataGridRows Rows { get; }

        /// <summary>The sorted column (-1 when none) and its direction, shown by the header.</summary>
        public int SortedColumn { get; set; } = -1;
        public bool SortedAscending { get; set; } = true;

        public IBoundList DataSource
        {
            get => _dataSource;
            set
            {
                if (_dataSource != null)
                    _dataSource.ListChanged -= DataSource_ListChanged;
                _dataSource = value;
                if (_dataSource != null)
                    _dataSource.ListChanged += DataSource_ListChanged;
                Selection?.ResetSelection(false);
                Rows.Reset();
                RecalcCustomScrollBars();
                Invalidate();
            }
        }

        private void DataSource_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => DataSource_ListChanged(sender, e)));
                return;
            }
            Rows.Reset();
            RecalcCustomScrollBars();
            Invalidate();
        }

        /// <summary>The bound items of the selected rows, in row order.</summary>
        public object[] SelectedDataRows
        {
            get
            {
                if (Selection == null || DataSource == null)
                    return new object[0];
                return Selection.GetSelectionRegion().GetRowsIndex()
                    .Select(r => Rows.IndexToDataSourceRow(r))
                    .Where(item => item != null)
                    .ToArray();
            }
        }

        public override int RowsCount => Rows.Count;
        public override int ColumnsCount => Columns.Count;
        protected internal override int GetRowHeight(int row) => Rows.GetHeight(row);
        protected internal override int GetColumnWidth(int column) => Columns[column].Width;
        protected internal override bool IsColumnVisible(int column) => Columns[column].Visible;

        protected internal override ICellVirtual GetCell(int row, int column)
        {
            var col = Columns[column];
            return row < FixedRows ? col.HeaderCell : col.GetDataCell(row);
        }

        /// <summary>A header click sorts by the column, ascending first, then flips.</summary>
        protected override void OnHeaderClick(int column)
        {
            if (DataSource == null || !DataSource.AllowSort || Rows.Count <= FixedRows)
                return;
            bool ascending = SortedColumn != column || !SortedAscending;
            SortedColumn = column;
            SortedAscending = ascending;
            SortRangeRows(new Range(FixedRows, 0, Rows.Count - 1, Columns.Count - 1), column, ascending);
        }

        /// <summary>Sorts the bound list by the key column's property.</summary>
        protected override void OnSortingRangeRows(SortRangeRowsEventArgs e)
        {
            base.OnSortingRangeRows(e);
            if (DataSource == null || !DataSource.AllowSort)
                return;
            var prop = Columns[e.KeyColumn].PropertyColumn;
            if (prop == null)
                return;
            DataSource.ApplySort(new ListSortDescriptionCollection(new[]
            {
                new ListSortDescription(prop, e.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending)
            }));
        }

        protected override void OnSortedRangeRows(SortRangeRowsEventArgs e)
        {
            Rows.Reset();
            base.OnSortedRangeRows(e);
        }
    }

    /// <summary>Width and visibility of a column.</summary>
    public class ColumnInfo
    {
        private int _width = 80;

        internal ColumnInfo(DataGridColumns owner) { Owner = owner; }

        internal DataGridColumns Owner { get; }
        public int Index => Owner.IndexOf(this as DataGridColumn);
        public bool Visible { get; set; } = true;
        public int MinimalWidth { get; set; } = 5;
        public int MaximalWidth { get; set; } = int.MaxValue;

        public int Width
        {
            get => _width;
            set => Owner.SetWidth(Index, value);
        }

        internal void SetWidthInternal(int width) => _width = width;
    }

    public class DataGridColumn : ColumnInfo
    {
        private readonly string _propertyName;

        internal DataGridColumn(DataGridColumns owner, string propertyName, string caption, Type type) : base(owner)
        {
            _propertyName = propertyName;
            DataType = type;
            DataCell = new CellVirtual();
            DataCell.Model.ValueModel = new DataGridValueModel();
            HeaderCell = new CellVirtual { View = new Cells.Views.ColumnHeader() };
            HeaderCell.Model.ValueModel = new ValueModel(caption);
            HeaderCell.Model.AddModel(new DataGridSortableHeader());
        }

        public Type DataType { get; }
        public ICellVirtual DataCell { get; set; }
        public ICellVirtual HeaderCell { get; set; }
        public List<Conditions.ICondition> Conditions { get; } = new List<Conditions.ICondition>();

        /// <summary>The bound list's property this column shows (by the name given at Add).</summary>
        public PropertyDescriptor PropertyColumn =>
            Owner.Grid.DataSource?.GetItemProperty(_propertyName, StringComparison.Ordinal);

        /// <summary>The data cell, replaced by the first condition that holds for the row.</summary>
        public virtual ICellVirtual GetDataCell(int gridRow)
        {
            if (Conditions.Count == 0)
                return DataCell;
            object itemRow = Owner.Grid.Rows.IndexToDataSourceRow(gridRow);
            foreach (var condition in Conditions)
            {
                if (condition.Evaluate(this, gridRow, itemRow))
                    return condition.ApplyCondition(DataCell);
            }
            return DataCell;
        }
    }

    public class DataGridColumns : IEnumerable<DataGridColumn>
    {
        private readonly List<DataGridColumn> _columns = new List<DataGridColumn>();

        internal DataGridColumns(DataGrid grid) { Grid = grid; }

        internal DataGrid Grid { get; }
        public int Count => _columns.Count;
        public DataGridColumn this[int index] => _columns[index];

        public event ColumnInfoEventHandler ColumnWidthChanged;

        public DataGridColumn Add(string propertyName, string caption, Type type)
        {
            var column = new DataGridColumn(this, propertyName, caption, type);
            _columns.Add(column);
            Grid.RecalcCustomScrollBars();
            Grid.Invalidate();
            return column;
        }

        public int IndexOf(DataGridColumn column) => _columns.IndexOf(column);

        public void SetWidth(int column, int width)
        {
            var col = _columns[column];
            width = Math.Max(col.MinimalWidth, Math.Min(col.MaximalWidth, width));
            if (col.Width == width)
                return;
            col.SetWidthInternal(width);
            Grid.RecalcCustomScrollBars();
            Grid.Invalidate();
            ColumnWidthChanged?.Invoke(this, new ColumnInfoEventArgs(col));
        }

        /// <summary>Right edge of the column from the grid's left (visible columns only, no scroll).</summary>
        public int GetRight(int column)
        {
            int right = 0;
            for (int c = 0; c <= column && c < _columns.Count; c++)
                if (_columns[c].Visible)
                    right += _columns[c].Width;
            return right;
        }

        /// <summary>Right edge of the column in client coordinates (scroll applied).</summary>
        public int GetAbsoluteRight(int column) => GetRight(column) - Grid.HScrollBar.Value * (Grid.HScrollBar.Visible ? 1 : 0);

        public int? ColumnAtPoint(int x) => Grid.ColumnAtPoint(x);

        public IEnumerator<DataGridColumn> GetEnumerator() => _columns.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _columns.GetEnumerator();
    }

    /// <summary>Row 0 is the header; row i (i &gt;= FixedRows) is the bound item i - FixedRows.</summary>
    public class DataGridRows
    {
        private readonly DataGrid _grid;
        private readonly Dictionary<object, int> _heights = new Dictionary<object, int>();

        internal DataGridRows(DataGrid grid) { _grid = grid; }

        public int RowHeight { get; set; } = 20;
        public int Count => _grid.FixedRows + (_grid.DataSource?.Count ?? 0);

        internal void Reset() => _heights.Clear();

        public object IndexToDataSourceRow(int gridRow)
        {
            int index = gridRow - _grid.FixedRows;
            if (_grid.DataSource == null || index < 0 || index >= _grid.DataSource.Count)
                return null;
            return _grid.DataSource[index];
        }

        /// <summary>The item's index in the bound list (the grid row is this plus FixedRows), -1 if absent.</summary>
        public int DataSourceRowToIndex(object item) => _grid.DataSource?.IndexOf(item) ?? -1;

        public int? RowAtPoint(int y) => _grid.RowAtPoint(y);

        public int? FirstVisibleScrollableRow
        {
            get
            {
                var rows = _grid.GetVisibleRows(false);
                return rows.Count == 0 ? (int?)null : rows[0];
            }
        }

        public int? LastVisibleScrollableRow
        {
            get
            {
                var rows = _grid.GetVisibleRows(false);
                return rows.Count == 0 ? (int?)null : rows[rows.Count - 1];
            }
        }

        private object Key(int row) => row < _grid.FixedRows ? (object)row : (IndexToDataSourceRow(row) is System.Data.DataRowView drv ? drv.Row : (object)row);

        public int GetHeight(int row) => _heights.TryGetValue(Key(row), out int h) ? h : RowHeight;

        public void SetHeight(int row, int height)
        {
            if (row < 0 || row >= Count)
                return;
            _heights[Key(row)] = height;
            _grid.RecalcCustomScrollBars();
            _grid.Invalidate();
        }

        public void AutoSizeRow(int row) => AutoSizeRow(row, true, 0, _grid.Columns.Count - 1);

        public void AutoSizeRow(int row, bool useRowHeight, int startCol, int endCol)
        {
            if (row < 0 || row >= Count)
                return;
            int height = MeasureRowHeight(row, useRowHeight, startCol, endCol);
            if (GetHeight(row) != height)
                SetHeight(row, height);
        }

        /// <summary>The height the row's cells need at their column widths (at least RowHeight).</summary>
        public int MeasureRowHeight(int row, bool useRowHeight, int startCol, int endCol)
        {
            int height = useRowHeight ? RowHeight : 0;
            using (var g = _grid.CreateGraphics())
            {
                for (int c = Math.Max(0, startCol); c <= endCol && c < _grid.Columns.Count; c++)
                {
                    if (!_grid.Columns[c].Visible)
                        continue;
                    var cell = row < _grid.FixedRows ? _grid.Columns[c].HeaderCell : _grid.Columns[c].GetDataCell(row);
                    if (cell?.View == null)
                        continue;
                    var size = cell.View.Measure(new CellContext(_grid, new Position(row, c), cell), g, _grid.Columns[c].Width);
                    height = Math.Max(height, size.Height);
                }
            }
            return height;
        }
    }
}
