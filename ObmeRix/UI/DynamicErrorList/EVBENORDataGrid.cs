/*
 * Extends the SourceGrid data grid for the error list so that it builds multi-key sorts, keeps the
 * selected rows across a sort, and fits columns and rows to the control. Initialize must be called
 * first: it installs an EVBENORRowSelection, records the expected column count and stretchable
 * column, and subscribes the event handlers. OnSortingRangeRows turns a header click into sort
 * descriptions applied to the data source, while the SortingRangeRows and SortedRangeRows handlers
 * save and restore the selection. Size, scroll, paint and column-width events drive
 * StretchToControl and AutoSizeVisibleRows, which both move onto the UI thread and report
 * exceptions through Utility.ProcessInternalError.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using SourceGrid;
using SourceGrid.Cells.Views;
using DevAge.Drawing;
using System.Collections;
namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
	using Range = SourceGrid.Range;
	[System.Runtime.InteropServices.ComVisible(false)]
	public class EVBENORDataGrid : SourceGrid.DataGrid
	{
		/// <summary>
		/// Maps the property name of a clicked column to the property names added after it, in
		/// order, as secondary sort keys with the same direction.
		/// </summary>
		private Dictionary<string, IEnumerable<string>> _multilineSortBindings = new Dictionary<string, IEnumerable<string>>();
		/// <summary>
		/// Property names whose sort direction is flipped relative to the header's ascending flag.
		/// </summary>
		private HashSet<string> _columnsWithInvertedSort = new HashSet<string>();

		/// <summary>
		/// Tool strip item that receives focus when Tab is pressed in the grid; may be null.
		/// </summary>
		private ToolStripItem _toolStripItemForJumpFromGrid;
		private bool _autoSizeRows;
		/// <summary>
		/// Column count the layout code waits for; stretching and width-change handling do nothing
		/// while Columns.Count differs from it.
		/// </summary>
		private int _expectedColumnCount;
		/// <summary>
		/// Set only by the first paint after the columns reach the expected count; width-change
		/// handling is skipped until then.
		/// </summary>
		private bool _controlFullyPainted = false;
		private int _stretchableColumnIndex;
		/// <summary>
		/// Data rows that were selected when the SortingRangeRows handler last ran, reselected by
		/// EVBENORDataGrid_SortedRangeRows.
		/// </summary>
		private object[] SelectedRowsBeforeSort;
		/// <summary>
		/// Allows adding complex binding (rather than simple alphabetic) for column
		/// sorting. Each column that has a registered binding is sorted AFTER the column
		/// that was clicked to sort by. This way, the sorting is presented as a sequence.
		/// Note that you can circularly sort by columns AFTER the first-sorted column.
		/// </summary>
		/// <param name="baseColumn">Name of a column to which additional binding is to be added</param>
		/// <param name="secondaryColumns">Collection of property descriptors to apply to SortDescriptionCollection when sorting
		/// baseColumn</param>
		public void AddMultilineSortBinding(string baseColumn, IEnumerable<string> secondaryColumns)
		{
			// Assigning by key replaces any earlier binding for the same column; the names are
			// matched to grid columns only when a sort runs.
			_multilineSortBindings[baseColumn] = secondaryColumns;
		}
		/// <summary>
		/// Allows adding a column to list of columns, to which inversion ("Asc" <-> "Dsc", whatnot) is to be applied.
		/// </summary>
		/// <param name="columnName">Name of a column</param>
		public void AddColumnWithInvertedSort(string columnName)
		{
			// Adding a name that is already present has no further effect.
			_columnsWithInvertedSort.Add(columnName);
		}

		#region event overrides

		/// <summary>
		/// Jumps the focus from DataGrid control;
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Tab is always consumed, so it never moves between cells; focus moves to the owning
			// tool strip and then the item only when an item with an owner was given.
			if (keyData == Keys.Tab)
			{
				if (_toolStripItemForJumpFromGrid != null && _toolStripItemForJumpFromGrid.Owner != null)
				{
					_toolStripItemForJumpFromGrid.Owner.Focus();
					_toolStripItemForJumpFromGrid.Select();
				}
				return true;
			}

			return base.ProcessCmdKey(ref msg, keyData);
		}

		#endregion event overrides

		public void Initialize(int expectedColumnCount, int stretchableColumnIndex, bool autoSizeRows,
			ToolStripItem itemForJumpFromGrid)
		{
			_toolStripItemForJumpFromGrid = itemForJumpFromGrid;

			_expectedColumnCount = expectedColumnCount;
			_stretchableColumnIndex = stretchableColumnIndex;
			_autoSizeRows = autoSizeRows;

			SelectionMode = GridSelectionMode.Row;
			// Selection with mouse and arrow keys works as it is implemented in the EVBENORRowSelection class. 
			Selection = new EVBENORRowSelection(this);
			Selection.FocusStyle = FocusStyle.RemoveFocusCellOnLeave;
			Selection.FocusRowLeaving += Selection_FocusRowLeaving;
			Selection.EnableMultiSelection = true;

			// The cast relies on Selection having just been replaced with a EVBENORRowSelection
			// above.
			EVBENORRowSelection _pvsrowSelection = (EVBENORRowSelection)Selection;
			// All four border widths are zeroed so the selection draws no frame, and the focus
			// colour is set to the selection colour so the focused row looks like the other
			// selected rows.
			RectangleBorder border = _pvsrowSelection.Border;
			border.Left.Width = 0;
			border.Right.Width = 0;
			border.Bottom.Width = 0;
			border.Top.Width = 0;
			_pvsrowSelection.Border = border;
			_pvsrowSelection.FocusBackColor = _pvsrowSelection.BackColor;
			SubscribeHandlers();
		}

		private void SubscribeHandlers()
		{
			Paint += EVBENORDataGrid_Paint;
			Columns.ColumnWidthChanged += Columns_ColumnWidthChanged;
			VScrollPositionChanged += EVBENORDataGrid_VScrollPositionChanged;
			HScrollPositionChanged += EVBENORDataGrid_HScrollPositionChanged;
			SizeChanged += EVBENORDataGrid_SizeChanged;
			SortedRangeRows += EVBENORDataGrid_SortedRangeRows;
			SortingRangeRows += EVBENORDataGrid_SortingRangeRows;
			MouseDown += EVBENORErrorList_MouseDown;
		}

		/// <summary>
		/// While the grid is disabled the focused row stays, as the selection does
		/// (EVBENORRowSelection).
		/// </summary>
		private void Selection_FocusRowLeaving(object sender, RowCancelEventArgs e)
		{
			e.Cancel = !Enabled;
		}

		private void EVBENORErrorList_MouseDown(object sender, MouseEventArgs e)
		{
			try
			{
				// A right click on an already selected row keeps the whole selection, so a
				// multi-row selection survives; a click on any other row selects only that row.
				if (e.Button == MouseButtons.Right)
				{
					// With no row under the cursor the index is -1, which matches no selected row.
					int cellUnderCursorIndex = Rows.RowAtPoint(e.Y) ?? -1;
					var selectedRegion = Selection.GetSelectionRegion();
					var selectedRowsIndexes = selectedRegion.GetRowsIndex();
					foreach (var index in selectedRowsIndexes)
					{
						if (index == cellUnderCursorIndex)
						{
							return;
						}
					}
					Selection.ResetSelection(false);
					Selection.SelectRow(cellUnderCursorIndex, true);
				}
			}
			catch (InvalidOperationException) { /* I suppress it here */ }
			catch (Exception ex) { Utility.ProcessInternalError(ex); }
		}

		public bool ControlFullyPainted
		{
			get { return _controlFullyPainted; }
		}

		private void EVBENORDataGrid_SortedRangeRows(object sender, SortRangeRowsEventArgs e)
		{
			try
			{
				AutoSizeVisibleRows();
				// Nothing was selected before the sort, so only the auto-sizing is done.
				if (SelectedRowsBeforeSort.Length == 0)
				{
					return;
				}
				Selection.ResetSelection(true);
				// Saved data rows are mapped to their new grid indexes, adding one as everywhere
				// in this handler; the first saved row gets the focus.
				Selection.FocusRow(Rows.DataSourceRowToIndex(SelectedRowsBeforeSort[0]) + 1);
				List<int> indexes = new List<int>();
				foreach (DataRowView item in SelectedRowsBeforeSort)
				{
					indexes.Add(Rows.DataSourceRowToIndex(item) + 1);
				}
				var indexesQueue = new Queue<int>();
				// Sorting the indexes lets runs of consecutive rows be merged into ranges over
				// column 0.
				indexes.Sort();
				indexes.ForEach(index => indexesQueue.Enqueue(index));
				List<SourceGrid.Range> ranges = new List<SourceGrid.Range>();

				int rangeBeginNumber = -1;
				int rangeEndNumber = -1;
				// Runs of consecutive indexes become ranges: 3,4,5,8 gives rows 3-5 and 8-8; 3,4
				// gives 3-4 once; a single index 7 adds 7-7 twice, and the list then passes
				// through Distinct before selection.
				while (indexesQueue.Any())
				{
					int index = indexesQueue.Dequeue();
					if (rangeBeginNumber == -1)
					{
						rangeBeginNumber = index;
						rangeEndNumber = index;
						if (indexesQueue.Any()) continue;
					}
					bool wasLastRange = false;
					if (index == rangeEndNumber + 1)
					{
						wasLastRange = true;
						rangeEndNumber = index;
						if (indexesQueue.Any())
							continue;
					}
					ranges.Add(new Range(rangeBeginNumber, 0, rangeEndNumber, 0));
					rangeBeginNumber = index;
					rangeEndNumber = index;
					if (indexesQueue.Any() || wasLastRange) continue;
					ranges.Add(new Range(rangeBeginNumber, 0, rangeEndNumber, 0));
				}
				var toSelect = ranges.Distinct().ToList();
				toSelect.ForEach(range => Selection.SelectRange(range, true));
			}
			catch (Exception ex)
			{
				Utility.ProcessInternalError(ex);
			}
		}

		private void EVBENORDataGrid_SortingRangeRows(object sender, SortRangeRowsEventArgs e)
		{
			// Only the data row objects are kept, because grid indexes change with the sort.
			SelectedRowsBeforeSort = SelectedDataRows;
		}

		private void EVBENORDataGrid_SizeChanged(object sender, EventArgs e)
		{
			// Column widths are refitted first, then rows are resized with re-measurement of the
			// last visible row allowed.
			StretchToControl(_stretchableColumnIndex);
			AutoSizeVisibleRows(true);
		}

		private void EVBENORDataGrid_HScrollPositionChanged(object sender, ScrollPositionChangedEventArgs e)
		{
			StretchToControl(_stretchableColumnIndex);
		}

		private void EVBENORDataGrid_VScrollPositionChanged(object sender, ScrollPositionChangedEventArgs e)
		{
			AutoSizeVisibleRows();
		}

		private void Columns_ColumnWidthChanged(object sender, ColumnInfoEventArgs e)
		{
			try
			{
				// Width changes are ignored before the expected columns exist or before the first
				// full paint.
				if (Columns.Count != _expectedColumnCount)
					return;
				else if (!_controlFullyPainted)
					return;

				if (Columns[e.Column.Index].Visible)
				{
					// A column widened past its minimum makes the column to its right take up the
					// change; the last two columns refit themselves instead.
					if (e.Column.Width > e.Column.MinimalWidth)
					{
						if (e.Column.Index == Columns.Count - 1)
							StretchToControl(e.Column.Index);
						else if (e.Column.Index == Columns.Count - 2)
							StretchToControl(e.Column.Index);
						else
							StretchToControl(e.Column.Index + 1);

						var absRight = Columns.GetAbsoluteRight(Columns.Count - 1);
						var gridWidth = Size.Width;

						// If the columns still reach beyond the control width less a 2-pixel
						// margin, the changed column itself is refitted, which shrinks it toward
						// the space left.
						if (absRight > gridWidth - 2)
							StretchToControl(e.Column.Index);
					}
				}
				AutoSizeVisibleRows();
			}
			catch (Exception ex) { Utility.ProcessInternalError(ex); }
		}

		private void EVBENORDataGrid_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				// Stretching runs on every paint until the columns reach the expected count; the
				// first paint after that sets _controlFullyPainted and unsubscribes this handler.
				StretchToControl(_stretchableColumnIndex);
				if (Columns.Count != _expectedColumnCount)
					return;

				if (_controlFullyPainted)
					return;

				_controlFullyPainted = true;
				this.Paint -= EVBENORDataGrid_Paint;
			}
			catch (Exception ex) { Utility.ProcessInternalError(ex); }
		}

		public void SetColumnVisibility(int columnIndex, int columnWidth, bool showColumn, bool saveColumnStates = true)
		{
			// Returns early when the column is already in the requested state, so nothing is
			// saved.
			if (Columns[columnIndex].Visible == showColumn)
				return;

			int columnMinWidth = 30;

			// The next column's minimum is pinned to its current width, so it cannot shrink below
			// that width during the toggle.
			if (Columns.Count > columnIndex + 1)
				Columns[columnIndex + 1].MinimalWidth = Columns[columnIndex + 1].Width;

			Columns[columnIndex].Visible = showColumn;

			if (Columns[columnIndex].Visible)
			{
				Columns[columnIndex].MinimalWidth = columnWidth;
				Columns.SetWidth(columnIndex, columnWidth);

				// If the requested width equals the column's maximal width it stays the minimum
				// too, fixing the width; otherwise the minimum drops back to 30.
				if (Columns[columnIndex].MaximalWidth != columnWidth)
					Columns[columnIndex].MinimalWidth = columnMinWidth;
			}

			if (Columns.Count > columnIndex + 1)
			{
				// The next column's minimum is relaxed to 30 again, except when the toggled column
				// is 10 or 0, whose neighbours keep the pinned width.
				if (columnIndex != 10 && columnIndex != 0)
					Columns[columnIndex + 1].MinimalWidth = columnMinWidth;
			}

			if (saveColumnStates)
				SettingsManager.Instance.Save("");
			// Column 6 is stretched here, not the stretchable column given to Initialize.
			StretchToControl(6);
			AutoSizeVisibleRows();
		}

		public bool ClearLinkedControls()
		{
			bool result = false;

			// Each live linked control is disposed; the collection is cleared only if at least one
			// was, so a collection holding only null or disposed entries is left as it is and
			// false is returned.
			foreach (LinkedControlValue item in LinkedControls)
			{
				if (item != null && item.Control != null && !item.Control.IsDisposed)
				{
					item.Control.Dispose();
					result = true;
				}
			}

			if (result)
				LinkedControls.Clear();

			return result;
		}

		public void AutoSizeVisibleRows()
		{
			AutoSizeVisibleRows(false);
		}

		public void AutoSizeVisibleRows(bool needReAlignment)
		{
			// Called from another thread, the call is re-sent to the UI thread with Invoke, which
			// waits for it to finish.
			if (InvokeRequired)
			{
				Invoke(new Action<bool>(AutoSizeVisibleRows), needReAlignment);
				return;
			}

			try
			{
				if (DataSource == null)
					return;
				if (!_autoSizeRows)
					return;

				bool needAutoSize = false;
				int attemptCount = 0;
				do
				{
					List<int> visibleRows = GetVisibleRows(true);
					foreach (int item in visibleRows)
					{
						// Each visible row is fitted to the contents of columns 1 through Count-2.
						Rows.AutoSizeRow(item, true, 1, Columns.Count - 2);
					}

					// если последний выводимый ролик не самый последний, то выводим на одну строку больше
					if (visibleRows.Count > 1 && visibleRows[visibleRows.Count - 1] < Rows.Count - 1)
					{
						Rows.AutoSizeRow(visibleRows[visibleRows.Count - 1] + 1);
					}

					// Without realignment a single pass is made.
					if (!needReAlignment)
						break;

					needAutoSize = false;

					List<int> visibleColumns = GetVisibleColumns(true);
					visibleColumns.Sort();
					if (visibleColumns.Count == 0)
						break;

					int minVisibleColumn = visibleColumns[0];
					int maxVisibleColumn = visibleColumns[visibleColumns.Count - 1];
					// The last visible scrollable row, when past the fixed rows, is measured
					// across the visible column span; a mismatch with its current height causes
					// another pass, for at most 8 passes in all.
					int? lastVisibleRow = Rows.LastVisibleScrollableRow;
					if (lastVisibleRow.HasValue && lastVisibleRow.Value > FixedRows - 1)
					{
						int height = Rows.GetHeight(lastVisibleRow.Value);
						int measurementHeight = Rows.MeasureRowHeight(lastVisibleRow.Value, true,
							minVisibleColumn, maxVisibleColumn);
						if (height != measurementHeight)
						{
							needAutoSize = true;
							attemptCount++;
						}
					}
				} while (attemptCount < 8 && needAutoSize);
			}
			catch (Exception ex) { Utility.ProcessInternalError(ex); }
		}
		public void StretchToControl()
		{
			StretchToControl(_stretchableColumnIndex);
		}

		private void StretchToControl(int columnToStretch)
		{
			// As in AutoSizeVisibleRows, calls from other threads are re-sent to the UI thread.
			if (InvokeRequired)
			{
				Invoke(new Action<int>(StretchToControl), columnToStretch);
				return;
			}

			try
			{
				if (Columns.Count != _expectedColumnCount)
					return;

				// The right edge of the last column is the total column width; a visible vertical
				// scroll bar's width is taken off the control width.
				int columnsWidth = Columns.GetRight(Columns.Count - 1);
				int scrollBarWidth = VScrollBarVisible ? VScrollBar.Width : 0; // actual width of VScroll
				int gridWidth = Size.Width - scrollBarWidth;

				if (!_controlFullyPainted && !Columns[columnToStretch].Visible)
				{
					// вызвать метод Invalidate, чтобы правильно стереть лишнюю белую область
					Invalidate();
				}

				// After the first full paint a hidden target column hands the stretch to the
				// column on its right.
				if (_controlFullyPainted && !Columns[columnToStretch].Visible)
				{
					columnToStretch++;
				}

				// игнорируем случай, когда пользователь растянул ширину какого-либо столбца до самого правого края
				// или когда ширина всех столбцов равна ширине контрола
				if (columnToStretch < Columns.Count && columnToStretch > 0 && columnsWidth != gridWidth - 2)
				{
					// Column 0 is never stretched.
					int columnMinWidth = Columns[columnToStretch].MinimalWidth;
					// New width is the current width plus the unused space less a 2-pixel margin,
					// clamped to the column minimum and 2000: with a control 800 wide, a 17-pixel
					// scroll bar, columns ending at 700 and a 150-wide column it becomes 783 - 700
					// + 150 - 2 = 231.
					int columnWidth = gridWidth - columnsWidth + Columns[columnToStretch].Width - 2;

					if (columnWidth < columnMinWidth)
						columnWidth = columnMinWidth;
					else if (columnWidth > 2000)
						columnWidth = 2000;

					Columns.SetWidth(columnToStretch, columnWidth);
				}
			}
			catch (Exception ex) { Utility.ProcessInternalError(ex); }
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			/// Override internal scrollbar handling to accommodate for blank
			/// lines when displaying lesser entries than one could fit on a 
			/// screen in whole.
			var NLinesOnScreen = 1;
			// Lines per wheel step become the span between the first and last visible scrollable
			// rows, or 1 when there is no such span; rows 5 to 25 visible gives 20.
			if (Rows.LastVisibleScrollableRow != null && Rows.FirstVisibleScrollableRow != null
				&& Rows.LastVisibleScrollableRow > Rows.FirstVisibleScrollableRow)
			{
				NLinesOnScreen = Rows.LastVisibleScrollableRow.Value - Rows.FirstVisibleScrollableRow.Value;
			}
			NumberOfLinesOnScreen = NLinesOnScreen;
			base.OnMouseWheel(e);
		}

		protected override void OnSortingRangeRows(SortRangeRowsEventArgs e)
		{
			try
			{
				if (DataSource == null || !DataSource.AllowSort)
					return;
				PropertyDescriptor prop = Columns[e.KeyColumn].PropertyColumn;
				if (prop != null)
				{
					// With full paths shown, the short-file column sorts by the File property
					// instead, so the order follows the displayed path.
					if (SettingsManager.Instance.Settings.ColumnStates.File_IsFullPath && prop.Name.Equals("ShortFile", StringComparison.Ordinal))
					{
						prop = DataSource.GetItemProperty("File", StringComparison.Ordinal);
					}
					ListSortDirection direction;
					bool needToInvertOrder = _columnsWithInvertedSort.Contains(prop.Name);
					// Direction is the header's flag flipped for columns in the inverted set: an
					// ascending click on an inverted column sorts descending.
					if (e.Ascending && !needToInvertOrder || !e.Ascending && needToInvertOrder)
						direction = ListSortDirection.Ascending;
					else
						direction = ListSortDirection.Descending;
					var sortDescriptions = new List<ListSortDescription>();
					sortDescriptions.Add(new ListSortDescription(prop, direction));

					if (_multilineSortBindings.ContainsKey(prop.Name))
					{
						// Secondary keys reuse the primary direction and are matched to grid
						// columns by property name; a name with no column throws while AddRange
						// enumerates, the outer catch reports it and ApplySort is not reached.
						sortDescriptions.AddRange(
							_multilineSortBindings[prop.Name].Select(
								colName =>
								{
									foreach (object column in Columns)
									{
										DataGridColumn modelBind = column as DataGridColumn;
										if (modelBind != null && modelBind.PropertyColumn != null && modelBind.PropertyColumn.Name.Equals(colName))
											return new ListSortDescription(modelBind.PropertyColumn, direction);
									}
									throw new InvalidOperationException(string.Format("Column {0} was not found in the grid.", colName));
								}
								)
							);
					}

					DataSource.ApplySort(new ListSortDescriptionCollection(sortDescriptions.ToArray()));
				}
				else
					DataSource.ApplySort(null);
			}
			catch (Exception ex) { Utility.ProcessInternalError(ex); }
		}
	}
}
