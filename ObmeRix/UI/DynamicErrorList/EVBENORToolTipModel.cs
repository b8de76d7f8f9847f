/*
 * Returns the tooltip text for a grid cell from the data row behind it, choosing the text by the
 * cell's column index; a shared instance is exposed through Default. Each branch reads fixed
 * positions of the row's ItemArray, and unhandled columns or rows with no data row get an empty
 * string.
 */
using System;
using System.Linq;
using System.Text;
using SourceGrid;
using SourceGrid.Cells.Models;
using System.Data;
using BelraVex.ObmeRix.CommonTypes;
using System.IO;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
	internal class EVBENORToolTipModel : IToolTipText
	{
		private static EVBENORToolTipModel _default = new EVBENORToolTipModel();
		public static EVBENORToolTipModel Default
		{
			get { return _default; }
		}

		#region IToolTipText Members

		public string GetToolTipText(SourceGrid.CellContext cellContext)
		{
			SourceGrid.DataGrid grid = (SourceGrid.DataGrid)cellContext.Grid;
			DataRowView rowView = (DataRowView)grid.Rows.IndexToDataSourceRow(cellContext.Position.Row);

			if (rowView == null)
				return string.Empty;

			#region [1] column - icon badge
			//contains the icon
			if (cellContext.Position.Column == 1)
			{
				// No tooltip when the error code at index 3 is empty or is the filtered-messages
				// marker; otherwise index 0 being DBNull or false gives ToolTip_FavICon and true
				// gives ToolTip_FavICon_Rem.
				if (rowView.Row.ItemArray[3] as string == string.Empty)
					return string.Empty;

				if (rowView.Row.ItemArray[3] as string == Resources.ErrorCodeFilteredMessages)
					return string.Empty;

				if (rowView.Row.ItemArray[0] == DBNull.Value)
					return Resources.ToolTip_FavICon;

				bool isItCheckedWell = (bool)rowView.Row.ItemArray[0];
				if (!isItCheckedWell)
					return Resources.ToolTip_FavICon;

				return Resources.ToolTip_FavICon_Rem;
			}
			#endregion

			#region [8] column - File
			else if (cellContext.Position.Column == 8)
			{
				SourceFilePositions sourceFilePositions = rowView.Row.ItemArray[20] as SourceFilePositions;
				// With source positions present, each position becomes one line holding its
				// absolute path and "(line)", so two positions give two lines.
				if (sourceFilePositions != null && sourceFilePositions.Count > 0)
				{
					return string.Join(Environment.NewLine, sourceFilePositions.Select(position => SettingsManager.Instance.Settings.TransformPathToAbsolute(position.FilePath, ProcessingEngine.PluginInstance.GetProjectGroupDirectory()) + "(" + position.LineNumber + ")"));
				}
				
				string ErrorCode = (string)rowView.Row.ItemArray[6];
				int line = (int)rowView.Row.ItemArray[7];
				// The trial check reads index 6; the line number is appended only when the path is
				// non-empty and the line is above 0.
				if (ErrorCode.Equals("TRIAL RESTRICTION", StringComparison.OrdinalIgnoreCase))
					return Resources.TrialResultsObfuscated;

				string file = SettingsManager.Instance.Settings.TransformPathToAbsolute((string)rowView.Row.ItemArray[9], ProcessingEngine.PluginInstance.GetProjectGroupDirectory());
				return file + ((string.IsNullOrEmpty(file) == false && line > 0) ? ("(" + line.ToString() + ")") : string.Empty);
			}
			#endregion

			#region [3] column - ErrorCode

			//Contains error code
			else if (cellContext.Position.Column == 3)
			{
				string errorCode = (string)rowView.Row.ItemArray[3];
				if (string.IsNullOrEmpty(errorCode))
					return string.Empty;

				// Any error code other than the renew marker gets the generic error-code tooltip.
				if (!errorCode.Equals(Resources.RenewMarker, StringComparison.InvariantCultureIgnoreCase))
					return Resources.ToolTip_ErrorCode;

				return Resources.Tooltip_Renew;
			}
			#endregion

			#region [4] - CWE
			else if (cellContext.Position.Column == 4)
			{
				var value = rowView.Row.ItemArray[18];

				// Only a string starting with "CWE-" at index 18 gets a tooltip.
				if (value != DBNull.Value && value is string && ((string)value).StartsWith("CWE-"))
					return Resources.ToolTip_ErrorCode;

				return string.Empty;
			}
			#endregion

			#region [5] - EVBENOR diagnostic
			else if (cellContext.Position.Column == 5)
			{
				var value = rowView.Row.ItemArray[19];

				// The diagnostic text at index 19 is shown as it stands when it is a non-empty
				// string.
				if (value != DBNull.Value && value is string && !string.IsNullOrEmpty(((string)value)))
					return value.ToString();

				return string.Empty;
			}
			#endregion

			#region [10] column - suppressed in markers

			else if (cellContext.Position.Column == 10)
			{
				// Column 10 without a false alarm falls through to the final empty string.
				bool isFalseAlarm = (bool)rowView.Row.ItemArray[8];
				if (isFalseAlarm)
					return Resources.ToolTip_FalseAlarm;
			}
			#endregion

			#region [7] column - Project names
			else if (cellContext.Position.Column == 7)
			{
				string projectName = rowView.Row.ItemArray[5] as string;
				if (!string.IsNullOrEmpty(projectName))
				{
					// Each '%' becomes ", " and after nine separators the tenth '%' adds "..." and
					// stops, so at most ten names are listed; "a%b" becomes "a, b", and a name
					// without '%' gets no tooltip.
					if (projectName.Contains('%'.ToString()))
					{
						StringBuilder sb = new StringBuilder();
						int currNamePos = 0;
						foreach (char chr in projectName)
						{
							if (chr == '%')
							{
								if (currNamePos > 8)
								{
									sb.Append("...");
									break;
								}
								currNamePos++;
								sb.Append(", ");
							}
							else
							{
								sb.Append(chr);
							}
						}

						return sb.ToString();
					}
				}
			}
			#endregion

			#region [0] column - Analyzer's priority

			// Contains analyser priority
			else if (cellContext.Position.Column == 0)
			{
				// Priority at index 1 is unboxed as uint; values 0 to 3 map to fixed texts and any
				// other value gives an empty string.
				switch ((uint)rowView.Row.ItemArray[1])
				{
					case 0:
						return "Analyzer's Fail";
					case 1:
						return "High Certainty Warning (Level 1)";
					case 2:
						return "Medium Certainty Warning (Level 2)";
					case 3:
						return "Low Certainty Warning (Level 3)";
					default:
						return string.Empty;
				}
			}

			#endregion

			return string.Empty;
		}
		#endregion
	}
}
