/*
 * Shows a line number in a SourceGrid cell by mapping the cell's grid row to its DataRowView and
 * reading the "Line" and "LineExtension" columns; SetValue only stores the value in a field.
 */
using System;
using SourceGrid.Cells.Models;
using SourceGrid;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    class EVBENORLineNumberValueModel:IValueModel
    {
        SourceGrid.DataGrid grid;
        object Value;

        public EVBENORLineNumberValueModel(SourceGrid.DataGrid curgrid)
        {
            grid = curgrid;
        }

        #region IValueModel Members

        public object GetValue(CellContext cellContext)
        {
            try
            {
                System.Data.DataRowView data = (System.Data.DataRowView)grid.Rows.IndexToDataSourceRow(cellContext.Position.Row);
                if (data == null)
                    return null;
                int line = (int)data["Line"];
                string ext = data["LineExtension"] as string;

                return string.IsNullOrEmpty(ext) ? line.ToString() : string.Format("{0} (...)", line);
            }
            catch (Exception ex)
            {
                // A failure, such as a missing column or a Line that is not an int, is reported
                // and leaves the cell empty.
                Utility.ProcessInternalError(ex);
                return null;
            }
        }

        public void SetValue(CellContext cellContext, object p_Value)
        {
            Value = p_Value;
        }

        #endregion
    }
}
