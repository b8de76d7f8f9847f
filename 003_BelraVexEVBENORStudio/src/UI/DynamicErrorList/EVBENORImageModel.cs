/*
 * Supplies the images of SourceGrid cells in the error list, and the value of one column, choosing
 * by the column name given to the constructor and by the DataRowView that the grid row maps to.
 * GetImage draws a star, an exclamation mark, a solid level bar or a recoloured false-alarm icon.
 * The star and exclamation shapes come from DrawFigure, which paints them into 15×15 bitmaps.
 * Columns without a case get no image, and any exception while an image is built is reported
 * through Utility.ProcessInternalError and also yields no image.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using SourceGrid;
using SourceGrid.Cells;
using DevAge.Drawing;
using SourceGrid.Cells.Models;
using ImageAttributes = System.Drawing.Imaging.ImageAttributes;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    internal class EVBENORImageModel : IImage
    {
        /// <summary>
        /// Shapes DrawFigure can paint; the Toggled members are drawn filled and FavStar as an
        /// outline.
        /// </summary>
        public enum Figure
        {
            FavStar,
            FavStarToggled,
            ExclamationPointToggled
        }

        /// <summary>
        /// Selects the behaviour of GetValue and GetImage by exact, case-sensitive match against
        /// names such as "ErrorCode" or "FavIcon".
        /// </summary>
        String _columnName;

        public EVBENORImageModel(string columnName)
        {
            _columnName = columnName;
        }

        public object GetValue(CellContext cellContext)
        {
            // Only the ErrorCode column has a value, element 3 of the data row's ItemArray; a grid
            // row with no data row behind it gives an empty string.
            if (_columnName == "ErrorCode")
            {
                System.Data.DataRowView gridRow = (System.Data.DataRowView)((DataGrid)cellContext.Grid).Rows.
                    IndexToDataSourceRow(cellContext.Position.Row);
                if (gridRow == null)
                {
                    return String.Empty;
                }
                return gridRow.Row.ItemArray[3];
            }
            return String.Empty;
        }

        /// <summary>
        /// Values written through the grid are discarded.
        /// </summary>
        public void SetValue(CellContext cellContext, object p_Value)
        {
        }

        public static Bitmap DrawFigure(EVBENORImageModel.Figure figure, Color clr)
        {
            switch (figure)
            {
                case Figure.FavStar:
                    return DrawFavStar(clr, false);
                case Figure.FavStarToggled:
                    return DrawFavStar(clr, true);
                case Figure.ExclamationPointToggled:
                    return DrawExclamationPoint(clr, true);
            }
            return new Bitmap(0, 0);
        }

        /// <summary>
        /// Two rectangles on a 15×15 bitmap, both spanning x = 0.42·15 = 6.3 to 0.58·15 = 8.7: the
        /// bar runs from y = 0 to 0.55·15 = 8.25 and the dot from 0.75·15 = 11.25 to 15. They are
        /// filled when toggled and outlined otherwise; the caller owns the returned bitmap.
        /// </summary>
        private static Bitmap DrawExclamationPoint(Color clr, bool toggled)
        {
            int length = 15;
            int width = 15;

            Bitmap bmp = new Bitmap(length, width);
            using (Graphics gfx = Graphics.FromImage(bmp))
            {
                gfx.SmoothingMode = SmoothingMode.HighQuality;
                using (SolidBrush b = new SolidBrush(clr))
                {
                    float concaveRatioTop = 0.42f;
                    float concaveRatioBottom = 0.58f;

                    PointF[] points = new PointF[]
                    {
                        new PointF( concaveRatioTop * length, 0),
                        new PointF( concaveRatioBottom * length, 0),
                        new PointF( concaveRatioBottom * length, 0.55f * width),
                        new PointF( concaveRatioTop * length, 0.55f * width),
                    };

                    if (toggled)
                        gfx.FillPolygon(b, points);
                    else
                        gfx.DrawPolygon(new Pen(b), points);

                    points = new PointF[]
                    {
                        new PointF( concaveRatioTop * length, 0.75f * width),
                        new PointF( concaveRatioBottom * length, 0.75f * width),
                        new PointF( concaveRatioBottom * length, width),
                        new PointF( concaveRatioTop * length, width),
                    };

                    if (toggled)
                        gfx.FillPolygon(b, points);
                    else
                        gfx.DrawPolygon(new Pen(b), points);
                }
            }
            return bmp;
        }

        /// <summary>
        /// A ten-point polygon on a 15×15 bitmap alternates tips and inner corners; for example,
        /// the top tip is at (7.5, 0) and the right tip at (15, 0.39·15 = 5.85). It is filled when
        /// toggled and outlined otherwise.
        /// </summary>
        private static Bitmap DrawFavStar(Color clr, bool toggled)
        {
            int length = 15;
            int width = 15;

            Bitmap bmp = new Bitmap(length, width);
            using (Graphics gfx = Graphics.FromImage(bmp))
            {
                gfx.SmoothingMode = SmoothingMode.HighQuality;
                using (SolidBrush b = new SolidBrush(clr))
                {
                    PointF[] points = new PointF[]
                    {
                        new PointF( length * 0.5f, (float)0),
                        new PointF( length * 0.64f, width * 0.36f),
                        new PointF( length, width * 0.39f),
                        new PointF( length * 0.75f, width * 0.64f),
                        new PointF( length * 0.85f, width),
                        new PointF( length * 0.5f, width * 0.82f),
                        new PointF( length * 0.14f, width),
                        new PointF( length * 0.25f, width * 0.64f),
                        new PointF( (float)0, width * 0.39f),
                        new PointF( length * 0.36f, width * 0.36f)
                    };

                    if (toggled)
                        gfx.FillPolygon(b, points);
                    else
                        gfx.DrawPolygon(new Pen(b), points);
                }
            }
            return bmp;
        }

        public System.Drawing.Image GetImage(CellContext cellContext)
        {
            try
            { 
            DataGrid dataGrid = (DataGrid)cellContext.Grid;
            // Maps the grid row index to its DataRowView; null means no data row backs this grid
            // row, and the column switch below is then skipped.
            System.Data.DataRowView gridRow = (System.Data.DataRowView)dataGrid.Rows.IndexToDataSourceRow(cellContext.Position.Row);

            Bitmap bmp = null;
            Color clr = Color.DarkOrange;

            // The header star is shown when the header has no ISortableHeader model or is
            // unsorted, and it is suppressed while the column is sorted.
            if (_columnName == "Header_FavIcon")
            {
                ISortableHeader sortHeader = cellContext.Cell.Model.FindModel(typeof(ISortableHeader)) as ISortableHeader;
                if (sortHeader != null)
                {
                    if (sortHeader.GetSortStatus(cellContext).Style == HeaderSortStyle.None)
                        bmp = DrawFigure(Figure.FavStarToggled, clr);
                    else
                        bmp = null;
                }
                else
                    bmp = DrawFigure(Figure.FavStarToggled, clr);
            }
            // The default case sets bmp to null for every name without its own case,
            // Header_FavIcon included, so the header star is kept only when gridRow is null.
            if (gridRow != null)
            {
                switch (_columnName)
                {
                    case "FavIcon":
                        // There is no image when the error code (element 3) is an empty string or
                        // the favourite flag (element 0) is DBNull; a non-string element 3 becomes
                        // null through as and does not match string.Empty.
                        if (gridRow.Row.ItemArray[3] as string == string.Empty || gridRow.Row.ItemArray[0] == DBNull.Value)
                            break;

                        // A row whose error code text equals the filtered-messages resource gets a
                        // filled exclamation mark in the grid link colour instead of a star.
                        if (gridRow.Row.ItemArray[3] as string == Resources.ErrorCodeFilteredMessages)
                        {
                            bmp = DrawFigure(Figure.ExclamationPointToggled, ColorThemeManager.Manager.GetColorForComponent(EVBENORColorIndexes.GridLink).Value);
                            break;
                        }

                        // Element 0 is the favourite flag: true gives a filled star and false an
                        // outlined one, both dark orange.
                        bmp = DrawFigure((Boolean)gridRow.Row.ItemArray[0] ? Figure.FavStarToggled : Figure.FavStar, clr);
                        break;

                    case "Level":
                    {
                        Color newClr;

                        // Level values map to the bar colours of the three level buttons on
                        // DynamicErrorListControl; CriticalEmpty and any other value map to
                        // Color.White, which the next check treats as no image.
                        switch (((EVBENORUniversalModel.LevelUnderlying)gridRow.Row.ItemArray[EVBENORUniversalModel.GetIndexByName(EVBENORUniversalModel.ModelCellContentType.Level)]))
                        {
                            case EVBENORUniversalModel.LevelUnderlying.CriticalEmpty:
                                newClr = Color.White;
                                break;
                            case EVBENORUniversalModel.LevelUnderlying.Level1:
                                newClr = DynamicErrorListControl.Instance.toolstrip_L1Warnings.BarColor;
                                break;
                            case EVBENORUniversalModel.LevelUnderlying.Level2:
                                newClr = DynamicErrorListControl.Instance.toolstrip_L2Warnings.BarColor;
                                break;
                            case EVBENORUniversalModel.LevelUnderlying.Level3:
                                newClr = DynamicErrorListControl.Instance.toolstrip_L3Warnings.BarColor;
                                break;
                            default:
                                newClr = Color.White;
                                break;
                        }

                        // White serves as the no-bar marker, so a level button whose bar colour
                        // equals Color.White also produces no bar.
                        if (newClr == Color.White)
                            break;

                        // The bar is as wide as column 0, whichever column this cell is in, and as
                        // tall as the current row, filled with one solid colour.
                        int newWidth = dataGrid.Columns[0].Width;
                        int rowHeight = dataGrid.Rows.GetHeight(cellContext.Position.Row);

                        bmp = new Bitmap(newWidth, rowHeight);
                        using (Graphics gfx = Graphics.FromImage(bmp))
                        {
                            using (SolidBrush b = new SolidBrush(newClr))
                                gfx.FillRectangle(b, 0, 0, newWidth, rowHeight);
                        }

                        break;
                    }

                    case "FalseAlarm":
                    {
                        // Element 8 is the false-alarm flag; if it is not a bool, such as DBNull,
                        // the cast throws and the catch below returns null.
                        bool falseAlarmValue = (bool)gridRow.Row.ItemArray[8];
                        if (falseAlarmValue == false)
                            break;

                        int width = 16, height = 16;
                        // The icon is scaled to 16×16 and then recoloured against the theme's grid
                        // background colour.
                        bmp = Utility.ScaleImage(Resources.Icon_FalseAlarms, width, height);
                        bmp = ProcessingEngine.PluginInstance.ApplyColorTheme(bmp, EVBENORColorIndexes.GridBackground);
                    
                        break;
                    }

                    default:
                        bmp = null;
                        break;
                }
            }

            return bmp;
            }
            catch(Exception eh)
            {
                // Any failure, such as a bad cast or a missing row element, is reported, and the
                // cell shows no image instead of the exception reaching the grid.
                Utility.ProcessInternalError(eh);
                return null;
            }
        }
    }
}
