using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Linq;

using SourceGrid.Cells;
using SourceGrid.Cells.Controllers;
using SourceGrid;

using BelraVex.ObmeRix.CommonTypes;


namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    /// <summary>
    /// Shows a hand cursor over the cells treated as clickable: the level cell of a real message, a
    /// file name with an error code, a non-blank CWE id, and a description with more than one
    /// source position.
    /// </summary>
    [ComVisible(false)]
    public class EVBENORCursorController : MouseCursor
    {
        public EVBENORCursorController(System.Windows.Forms.Cursor cursor, bool applyOnMouseEnter)
            : base(cursor, applyOnMouseEnter)
        {
        }

        public override void OnMouseEnter(CellContext sender, EventArgs e)
        {
            System.Data.DataRowView gridRow = (System.Data.DataRowView)((DataGrid)sender.Grid).Rows.IndexToDataSourceRow(sender.Position.Row);
            if (gridRow == null)
                return;

            string errorCode = gridRow["ErrorCode"] as string;
            int columnIndex = sender.Position.Column;

            // Column positions are compared with ModelCellContentType values, so this relies on
            // the grid's column order matching that enum.
            switch (columnIndex)
            {
                case (int) EVBENORUniversalModel.ModelCellContentType.Level:
                    if (errorCode == string.Empty)
                        break;

                    // Cursor is kept on this controller between calls, so the filtered-messages
                    // row needs Default set explicitly; otherwise a hand set for an earlier cell
                    // would be applied.
                    if (errorCode == Resources.ErrorCodeFilteredMessages)
                        Cursor = Cursors.Default;
                    else
                        Cursor = Cursors.Hand;
                    ApplyCursor(sender, e);
                    break;
                case (int) EVBENORUniversalModel.ModelCellContentType.Filename:
                    if (string.IsNullOrWhiteSpace(errorCode))
                        break;
                    Cursor = Cursors.Hand;
                    ApplyCursor(sender, e);
                    break;
                case (int) EVBENORUniversalModel.ModelCellContentType.CWEID:
                    object cweId = gridRow["CWECode"];
                    if (cweId == DBNull.Value || !(cweId is string) || String.IsNullOrWhiteSpace((string)cweId))
                        break;
                    Cursor = Cursors.Hand;
                    ApplyCursor(sender, e);
                    break;
                case (int) EVBENORUniversalModel.ModelCellContentType.Description:
                    SourceFilePositions positions = gridRow["Positions"] as
                                                    SourceFilePositions;
                    // Needs at least two positions.
                    if (positions == null || positions.Count() <= 1)
                        break;
                    Cursor = Cursors.Hand;
                    ApplyCursor(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Resets on every leave, including cells where no cursor was applied.
        /// </summary>
        public override void OnMouseLeave(CellContext sender, EventArgs e)
        {
            ResetCursor(sender, e);
        }
    }
}
