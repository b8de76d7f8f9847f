using System.Drawing;
using DevAge.Drawing;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    /// <summary>
    /// The header view the colour theme gives every column: a flat background in the header
    /// colour the theme sets, with a thin black line at its right and bottom.
    /// </summary>
    public class ColumnHeaderSolidBlack : SourceGrid.Cells.Views.ColumnHeader
    {
        public ColumnHeaderSolidBlack()
        {
            Border = new RectangleBorder(new BorderLine(Color.Black, 1)) { Left = default(BorderLine), Top = default(BorderLine) };
        }
    }
}
