/*
 * Builds the file column text from the data row behind a grid row, taking the full path at index 9
 * or the short name at index 6 by the File_IsFullPath setting, and appending "(...)" when the
 * SourceFilePositions at index 20 hold more than one position. Setting a value does nothing.
 */
using System;
using SourceGrid;
using SourceGrid.Cells.Models;
using System.Data;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
	internal class EVBENORFileValueModel : IValueModel
	{
		private SourceGrid.DataGrid _grid;

		public EVBENORFileValueModel(SourceGrid.DataGrid grid)
		{
			this._grid = grid;
		}
		public object GetValue(SourceGrid.CellContext cellContext)
		{
			try
			{
				DataRowView rowView = (DataRowView) _grid.Rows.IndexToDataSourceRow(cellContext.Position.Row);

				if (rowView == null)
					return null;

				string filename;

				if (SettingsManager.Instance.Settings.ColumnStates.File_IsFullPath)
				{
					filename = rowView[9] as string;
					// A path starting with the marker "|?|" is shown with the marker removed and
					// is not made relative; any other path is made relative to the active source
					// tree root when one is set.
					if (filename.StartsWith("|?|", StringComparison.InvariantCultureIgnoreCase))
					{
						filename = filename.Replace("|?|", string.Empty);
					}
					else
					{
						string curProjRoot = SettingsManager.Instance.Settings.GetActiveSourceTreeRoot(ProcessingEngine.PluginInstance.GetProjectGroupDirectory());
						if (!string.IsNullOrWhiteSpace(curProjRoot))
						{
							filename = PathUtils.TransformPathToRelative(filename, curProjRoot, false);
						}
					}
				}
				else
				{
					filename = rowView[6] as string;
				}

				SourceFilePositions sourceFilePositions = rowView[20] as SourceFilePositions;

				return string.IsNullOrEmpty(filename) ? string.Empty : filename + (sourceFilePositions?.Count > 1 ? "(...)" : string.Empty);
			}
			catch (Exception ex) { Utility.ProcessInternalError(ex); }
			// Reached only after an exception has been reported.
			return null;
		}
		public void SetValue(SourceGrid.CellContext cellContext, object p_Value)
		{
		}
	}
}
