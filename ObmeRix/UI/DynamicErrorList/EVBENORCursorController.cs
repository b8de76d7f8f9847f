/*
 * Sets the grid's mouse cursor to a hand over error-list cells that respond to clicks, deciding
 * from the data row under the pointer, and resets it when the pointer leaves. Columns 1, 3, 4 and
 * 8 each have their own test. Any other column, or a failed test, leaves the cursor unchanged.
 */
using System;
using System.Windows.Forms;
using SourceGrid;
using SourceGrid.Cells.Controllers;
using System.Data;
using BelraVex.ObmeRix.CommonTypes;
using System.Runtime.InteropServices;
using System.Linq;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    [ComVisible(false)]
    public class EVBENORCursorController : MouseCursor
    {
	    public EVBENORCursorController(Cursor cursor, bool applyOnMouseEnter)
		    : base(cursor, applyOnMouseEnter) {}

	    // ReSharper disable once MemberCanBeMadeStatic.Global
	    public override void OnMouseEnter(CellContext sender, EventArgs e)
	    {
            // Maps the visual row index to its bound DataRowView; when no bound row is found, the
            // method returns and the cursor stays as it is.
            var dataRow = (DataRowView)((SourceGrid.DataGrid)sender.Grid).Rows.IndexToDataSourceRow(sender.Position.Row);

            if (dataRow == null)
            {
                return;
            }

            var errorCode = dataRow["ErrorCode"] as string;

		    switch(sender.Position.Column)
		    {
			    case 1:
				    if (errorCode != String.Empty)
				    {
					    // The filtered-messages row has a code but keeps the default arrow;
					    // ApplyCursor still runs, so that arrow replaces any earlier hand.
					    if (errorCode == Resources.ErrorCodeFilteredMessages)
						    this.Cursor = Cursors.Default;
					    else
						    this.Cursor = Cursors.Hand;

					    ApplyCursor(sender, e);
				    }
				    break;
			    case 3:
				    if (String.IsNullOrWhiteSpace(errorCode))
                        break;

				    this.Cursor = Cursors.Hand;
				    ApplyCursor(sender, e);
				    break;

			    case 8:
				    {
                        var positions = dataRow["Positions"] as SourceFilePositions;

					    // The hand appears only when there is more than one position to choose
					    // from; a single position or none leaves the cursor unchanged.
					    if (positions == null || positions.Count() <= 1)
						    break;

					    this.Cursor = Cursors.Hand;
					    ApplyCursor(sender, e);
					    break;
				    }
			    case 4:
				    {
					    object objCWE = dataRow["CWECode"];

                            // The CWE cell gets a hand only when it holds a non-blank string; a
                            // DBNull or any other type is skipped.
                            if (objCWE == DBNull.Value || !(objCWE is string) || String.IsNullOrWhiteSpace((string)objCWE))
                                break;

					    this.Cursor = Cursors.Hand;
					    ApplyCursor(sender, e);
					    break;
				    }
		    }
	    }

	    // ReSharper disable once MemberCanBeMadeStatic.Global
	    public override void OnMouseLeave(CellContext sender, EventArgs e)
	    {
		    ResetCursor(sender, e);
	    }
    }
}
