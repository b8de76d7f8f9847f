/*
 * Supplies read-only cell values from the CWECode field of the data row behind a grid row; DBNull
 * and a missing data row both become an empty string, and setting a value throws
 * InvalidOperationException.
 */
using System;
using BelraVex.ObmeRix.CommonTypes;
using System.Data;
using SourceGrid.Cells.Models;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
	internal class PVSCWEValueModel : IValueModel
	{
		#region IValueModel Members

		public object GetValue(SourceGrid.CellContext cellContext)
		{
			SourceGrid.DataGrid grid = (SourceGrid.DataGrid)cellContext.Grid;
			DataRowView rowView = (DataRowView)grid.Rows.IndexToDataSourceRow(cellContext.Position.Row);

			if (rowView == null)
				return string.Empty;

			object value = rowView["CWECode"];

			if (value != DBNull.Value)
				return value;

			return string.Empty;
		}

		public void SetValue(SourceGrid.CellContext cellContext, object p_Value)
		{
			throw new InvalidOperationException();
		}

		#endregion
	}
}
