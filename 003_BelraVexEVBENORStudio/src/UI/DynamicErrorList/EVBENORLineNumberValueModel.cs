/*
 * Turns each grid row's bound data row into line-number text for a SourceGrid cell; values set on
 * the cell are only kept in a field.
 */
using SourceGrid;
using SourceGrid.Cells.Models;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    class EVBENORLineNumberValueModel : IValueModel
    {
        private DataGrid grid;

        public EVBENORLineNumberValueModel(DataGrid curgrid)
        {
            grid = curgrid;
        }

        public object GetValue(CellContext cellContext)
        {
            try
            {
                // Maps the grid row index to its bound DataRowView; a row without a data source
                // row shows no value.
                System.Data.DataRowView row = (System.Data.DataRowView)grid.Rows.IndexToDataSourceRow(cellContext.Position.Row);
                if (row == null)
                    return null;

                int line = (int)row["Line"];
                if (string.IsNullOrEmpty(row["LineExtension"] as string) == false)
                    return string.Format("{0} (...)", line);
                else
                    return line.ToString();
            }
            catch (System.Exception ex)
            {
                // A missing column or a non-int Line ends up here, and the cell shows nothing.
                Utility.ProcessInternalError(ex);
                return null;
            }
        }

        private object Value;

        public void SetValue(CellContext cellContext, object p_Value)
        {
            Value = p_Value;
        }
    }
}
