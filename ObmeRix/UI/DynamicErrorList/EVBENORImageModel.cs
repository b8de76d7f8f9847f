/*
 * Supplies images for error-list grid cells, chosen from the column name given at construction and
 * the DataRowView bound to the cell's row. Favourite columns get a star drawn on the fly, either
 * filled or outlined, or an exclamation mark for the filtered-messages row. The level column gets
 * a solid bar in the colour of the matching toolstrip level button, and the false-alarm column
 * gets a themed icon. GetValue returns the error code for the ErrorCode column, and SetValue
 * ignores writes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using SourceGrid;
using SourceGrid.Cells;
using System.Data;
using BelraVex.ObmeRix.CommonTypes;
using SourceGrid.Cells.Models;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
	#region EVBENORImageModel class
	
	/// <summary>
	///DynamicErrorList's icons
	/// </summary>
	internal class EVBENORImageModel : IImage
	{
		/// <summary>
		/// figures
		/// </summary>
		public enum Figure
		{
			/// <summary>
			/// Outlined favorites star
			/// </summary>
			FavStar,
			/// <summary>
			/// Filled favorites star
			/// </summary>
			FavStarToggled,
			/// <summary>
			/// Exclamation point
			/// </summary>
			ExclamationPointToggled
		}

		public EVBENORImageModel(string columnName)
		{
			_columnName = columnName;			
		}
		/// <summary>
		/// Column key tested in GetValue and GetImage; any name not tested there yields an empty
		/// value and no image.
		/// </summary>
		private string _columnName;

		/// <summary>
		/// Returns the error code of the row for the error code column, an empty string otherwise
		/// </summary>
		/// <param name="cellContext"></param>
		/// <returns>The cell value</returns>
		public object GetValue(CellContext cellContext)
		{
			// Provides a specific behavior for a column, in this case for the error code col
			if (_columnName == "ErrorCode")
			{
                var dataGrid = (SourceGrid.DataGrid)cellContext.Grid;
                var dataRow = (DataRowView)dataGrid.Rows.IndexToDataSourceRow(cellContext.Position.Row);

                if (dataRow == null)
                {
                    return String.Empty;
                }

			    // Index 3 of the row's item array holds the error code; GetImage reads the same
			    // slot for the favourite column.
			    return dataRow.Row.ItemArray[3];
            }
			else
			{
				return String.Empty;
			}
		}

		/// <summary>
		/// Values are not set through this model
		/// </summary>
		/// <param name="cellContext"></param>
		/// <param name="p_Value">Value to set</param>
		public void SetValue(CellContext cellContext, object p_Value)
		{
		}

		/// <summary>
		/// Draws figures in pictures
		/// </summary>
		/// <param name="figure">figure enum</param>
		/// <returns></returns>
		public static Bitmap DrawFigure(Figure figure, Color clr)
		{
			// Maps each figure to a drawing routine with a fixed toggled flag: both star variants
			// share DrawFavStar, and the exclamation point is always drawn filled.
			switch (figure)
			{
				case Figure.FavStar:
					return DrawFavStar(clr,false);
				case Figure.FavStarToggled:
					return DrawFavStar(clr, true);					
				case Figure.ExclamationPointToggled:
					return DrawExclamationPoint(clr, true);					
				default:
					return new Bitmap(0, 0);
			}
		}

		private static Bitmap DrawExclamationPoint(Color clr, bool toggled)
		{
			int width = 15;
			int height = 15;
			Bitmap bmp = new Bitmap(width, height);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.SmoothingMode = SmoothingMode.HighQuality;
				using (SolidBrush clrBrush = new SolidBrush(clr))
				{

					// Both shapes span 42% to 58% of the width, which is x 6.3 to 8.7 px on the 15
					// px bitmap.
					float leftKoef = 0.42f;
					float rightKoef = 0.58f;

					// This polygon is the upper stroke, from y 0 to 8.25 px (55% of 15); the gap
					// down to the dot at 75% (11.25 px) separates the two parts of the mark.
					PointF[] bottomPoints = new PointF[]
							{
								new PointF(leftKoef * width, 0f),  
								new PointF(rightKoef * width, 0f),
								new PointF(rightKoef * width, 0.55f * height),
								new PointF(leftKoef * width, 0.55f * height)
							};

					// When toggled the shape is filled; otherwise only its outline is drawn in the
					// same colour.
					if (toggled)
						g.FillPolygon(clrBrush, bottomPoints);
					else
						g.DrawPolygon(new Pen(clrBrush), bottomPoints);

					PointF[] topPoints = new PointF[]
							{
								new PointF(leftKoef * width, 0.75f * height),  
								new PointF(rightKoef * width, 0.75f * height),
								new PointF(rightKoef * width, height),
								new PointF(leftKoef * width, height)
							};

					if (toggled)
						g.FillPolygon(clrBrush, topPoints);
					else
						g.DrawPolygon(new Pen(clrBrush), topPoints);
				}
			}
			return bmp;
		}

		private static Bitmap DrawFavStar(Color clr, bool toggled)
		{
			int width = 15;
			int height = 15;
			Bitmap bmp = new Bitmap(width, height);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.SmoothingMode = SmoothingMode.HighQuality;

				using (SolidBrush clrBrush = new SolidBrush(clr))
				{
					// Ten points alternate between the five outer tips, starting at top centre
					// (7.5, 0), and the inner corners, tracing the star around its outline.
					PointF[] pointsT = new PointF[]
							{
								new PointF(0.5f * width, 0f),  
								new PointF(0.64f * width, 0.36f * height),
								new PointF(width, 0.39f * height),
								new PointF(0.75f * width, 0.64f * height),
								new PointF(0.85f * width, height),
								new PointF(0.5f * width, 0.82f * height),
								new PointF(0.14f * width, height),
								new PointF(0.25f * width, 0.64f * height),
								new PointF(0f, 0.39f * height),
								new PointF(0.36f * width, 0.36f * height)
							};

					if (toggled)
						g.FillPolygon(clrBrush, pointsT);
					else
						g.DrawPolygon(new Pen(clrBrush), pointsT);
				}
			}
			return bmp;
		}

		public System.Drawing.Image GetImage(CellContext cellContext)
		{
			try
			{
				var dataGrid = (SourceGrid.DataGrid)cellContext.Grid;
				var dataRow = (DataRowView)dataGrid.Rows.IndexToDataSourceRow(cellContext.Position.Row);

				Bitmap bmp = null;
				Color commonColor = Color.DarkOrange;
				// The header star is drawn only while the column is unsorted or the header has no
				// sortable model.
				if (_columnName == "Header_FavIcon")
				{
					//Check if the header is sortable
					ISortableHeader sortableHeader = cellContext.Cell.Model.FindModel(typeof(ISortableHeader)) as ISortableHeader;

					if (sortableHeader != null)
					{
						if (sortableHeader.GetSortStatus(cellContext).Style == DevAge.Drawing.HeaderSortStyle.None)
							bmp = DrawFigure(Figure.FavStarToggled, commonColor);
					}
					else
						bmp = DrawFigure(Figure.FavStarToggled, commonColor);
				}

				//if this cell is not the header, and it has a data grid row
				if (dataRow != null)
				{
					switch (_columnName)
					{
						case "FavIcon":
							// A figure appears only when the row's code is not empty and column 0
							// holds a value; column 0 is then unboxed as the favourite flag.
							if ((dataRow.Row.ItemArray[3] as string != String.Empty) && (dataRow.Row.ItemArray[0] != DBNull.Value))
							{
								if (dataRow.Row.ItemArray[3] as string == Resources.ErrorCodeFilteredMessages)
								{
									// In high-contrast mode the system hot-track colour replaces
									// fixed blue.
									var messagesFilteredColor = !SystemInformation.HighContrast ? Color.Blue : SystemColors.HotTrack;
									bmp = DrawFigure(Figure.ExclamationPointToggled, messagesFilteredColor);
								}
								else
									bmp = DrawFigure(((bool)dataRow.Row.ItemArray[0]) ? Figure.FavStarToggled : Figure.FavStar, commonColor);
							}
							break;
						case "Level":
							Color color = Color.White;
							// Column 1 is unboxed as uint, so it must be stored as exactly that
							// type; any other type throws, and the catch below returns no image.
							switch ((uint)dataRow.Row.ItemArray[1])
							{
								case (uint)MessageLevel.General:
									color = Color.White;
									break;
								case (uint)MessageLevel.Level1:
									// Level colours are read from the toolstrip buttons' BarColor,
									// so grid bars match those buttons.
									color = DynamicErrorListControl.Instance.toolstrip_L1Warnings.BarColor;
									break;
								case (uint)MessageLevel.Level2:
									color = DynamicErrorListControl.Instance.toolstrip_L2Warnings.BarColor;
									break;
								case (uint)MessageLevel.Level3:
									color = DynamicErrorListControl.Instance.toolstrip_L3Warnings.BarColor;
									break;
								default:
									color = Color.White;
									break;
							}
							// White means no bar; otherwise the bitmap takes column 0's width and
							// this row's height, so a 6 px column and a 20 px row give a 6 x 20
							// solid block.
							if (color != Color.White)
							{
								int width = dataGrid.Columns[0].Width;
								int height = dataGrid.Rows.GetHeight(cellContext.Position.Row);
								bmp = new Bitmap(width, height);
								using (var gfx = Graphics.FromImage(bmp))
								using (var brush = new SolidBrush(color))
								{
									gfx.FillRectangle(brush, 0, 0, width, height);
								}
							}
							break;
						case "FalseAlarm":
							// Column 8 is unboxed as bool, so a DBNull there throws and is handled
							// by the catch.
							var isFalseAlarm = (bool)dataRow.Row.ItemArray[8];
							if (isFalseAlarm)
							{
								int imageWidth = 16;
								int imageHeight = 16;

								// The icon is scaled to 16 x 16, then recoloured against the grid
								// background colour index of the current theme.
								bmp = Utility.ScaleImage(Resources.Icon_FalseAlarms, imageWidth, imageHeight);
								bmp = ProcessingEngine.PluginInstance.ApplyColorTheme(bmp, EVBENORColorIndexes.GridBackground);
							}
							break;
						default:
							bmp = null;
							break;
					}
				}
				return bmp;
			}
			catch (Exception ex)
			{
				// Any failure is reported through the internal-error handler, and the cell shows
				// no image.
				Utility.ProcessInternalError(ex);
				return null;
			}
		}
	}

	#endregion

}
