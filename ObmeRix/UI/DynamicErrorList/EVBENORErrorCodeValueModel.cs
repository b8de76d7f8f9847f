/*
 * Supplies read-only cell values from the ErrorCode field of the data row behind a grid row; rows
 * with no data row show an empty string, and setting a value throws InvalidOperationException.
 */
using System;
using System.Data;
using SourceGrid.Cells.Models;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
	internal class EVBENORErrorCodeValueModel : IValueModel
	{
		#region IValueModel Members

		public object GetValue(SourceGrid.CellContext cellContext)
		{
			SourceGrid.DataGrid grid = (SourceGrid.DataGrid)cellContext.Grid;
			DataRowView rowView = (DataRowView)grid.Rows.IndexToDataSourceRow(cellContext.Position.Row);

			if (rowView == null)
				return string.Empty;

			return rowView["ErrorCode"];
		}

		public void SetValue(SourceGrid.CellContext cellContext, object p_Value)
		{
			throw new InvalidOperationException();
		}

		#endregion
	}
}
