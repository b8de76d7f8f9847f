using System;
using System.Data;
using SourceGrid.Cells.Models;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
	/// <summary>
	/// Shows the '%'-joined project list of a row separated by ", ", for example "A%B" as "A, B".
	/// </summary>
	internal class EVBENORProjectNamesValueModel : IValueModel
	{
		SourceGrid.DataGrid grid;
		// it is the value in this particular cell; it is a name of one loaded project
		object Value;
		public EVBENORProjectNamesValueModel(SourceGrid.DataGrid curgrid)
		{
			this.grid = curgrid;
		}
		public object GetValue(SourceGrid.CellContext cellContext)
		{
			try
			{
				DataRowView rowView = (DataRowView)grid.Rows.IndexToDataSourceRow(cellContext.Position.Row);
				if (rowView == null)
					return null;
				string label = rowView["Project"] as string;
				if (label == null)
					return null;
				// project names are delimited with special character '%'
				// and they are displayed delimited with ', ';
				return label.Replace('%'.ToString(), ", ");
			}
			catch (Exception ex) { Utility.ProcessInternalError(ex); }

			return null;
		}
		public void SetValue(SourceGrid.CellContext cellContext, object p_Value)
		{
			// The stored value is never read by GetValue, which always reads the data row.
			Value = p_Value;
		}
	}
}
