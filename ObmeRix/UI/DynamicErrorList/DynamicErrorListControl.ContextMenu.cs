/*
 * Sets the visibility, checked state, enabled state and text of the error grid's context menu
 * items each time the menu opens. Column and display toggles mirror the current settings. The
 * other items depend on the grid's selected rows. A single selected row gets file-specific items
 * and drop-downs listing that row's suppress file paths. Several or no rows get the bulk
 * suppression items instead, and separators are shown only when an item in their group is visible.
 */
using Microsoft.VisualStudio.Shell;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Suppression;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
	public partial class DynamicErrorListControl : UserControl
	{
		private void EVBENORContextMenuStrip_Opened(object sender, EventArgs e)
		{
			try
			{
				#region set state of show/hide columns
				ColumnStates columnState = SettingsManager.Instance.Settings.ColumnStates;
				iDToolStripMenuItem.Checked = columnState.Order_IsVisible;
				projectsToolStripMenuItem.Checked = columnState.Project_IsVisible;
				cWEIDToolStripMenuItem.Checked = SettingsManager.Instance.Settings.DisplayCWE;
				sASTToolStripMenuItem.Checked = SettingsManager.Instance.Settings.DisplaySAST;
				showFullPathFileItem.Checked = columnState.File_IsFullPath;
				#endregion set state of show/hide columns

				// At least we have a header in dataGrid
				// if grid has header only then rows.count is equal 1.
				// So we don't have error messages in dataGrid.
				bool isMessagesInErrorListGrid = PVSErrorList.Rows.Count > 1;

				navigateToIDToolStripMenuItem.Visible = isMessagesInErrorListGrid;

				// Get selected rows
				var selectedItems = PVSErrorList.SelectedDataRows ?? new object[] { };
				_ = ((SourceGrid.GridVirtual)PVSErrorList).Selection.GetSelectionRegion();

				bool selectedApplicable = selectedItems.Length != 0;

				copyToolStripMenuItem.Visible = selectedApplicable;
				markSelectedErrorsAsFalseAlarmsToolStripMenuItem.Enabled = selectedApplicable;
				addSelectedMessagesToSuppressionBaseToolStripMenuItem.Enabled = selectedApplicable;
				removeFalseToolStripMenuItem.Enabled = selectedApplicable;
				removeFromRetiredMessagesToolStripMenuItem.Enabled = selectedApplicable;

				// Hidden by default; only the single-row branch below can show it again.
				moveSelectedMessageToSuppressFilesToolStripMenuItem.Visible = false;

				addTODOItemToTaskListToolStripMenuItem.Visible = selectedApplicable;
				// The caption offers to mark as important when any selected row is not yet
				// important, otherwise to remove the mark: with rows [important, not important]
				// Any is true, so the mark caption is shown. With no selection Any is false and
				// the remove caption appears.
				markSelecledMessagesAsImportantToolStripMenuItem.Text = selectedItems.Any(row => !GetImportanceValue((DataRowView)row))
					? Resources.ContextMenuItemMarkAsImportant
					: Resources.ContextMenuItemMarkAsImportantRemove;

				openAnalyzedSourceFilesMenuItem.Visible = CalcOpenAnalyzedSourceFilesElementState();
				OpenAnalyzedSourceFilesFillDropDown(openAnalyzedSourceFilesMenuItem);

				toolStripSeparator5.Visible = copyToolStripMenuItem.Visible || navigateToIDToolStripMenuItem.Visible;

				bool unrealSolution = Utility.IsUnrealEngineSolution();

				// A row can use the suppress-file drop-downs only if its analyzer type is known
				// and the ErrorInfo passes IsSuitableErrorInfo.
				static bool errorInfoCanBeProcessedWithSuppressFiles(ErrorInfo ei) =>
					ei.AnalyzerType != EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.Unknown
						&& ei.IsSuitableErrorInfo();

				// The single-row branch fills per-file items and per-path drop-downs; the
				// primary-suppress items are for multi-row use only.
				if (selectedItems.Length == 1)
				{
					addSelectedMessagesToPrimarySuppressionBaseToolStripMenuItem.Visible = false;
					moveSelectedMessagesToPrimarySuppressFilesToolStripMenuItem.Visible = false;

					AddToUndetectMenuItem.Visible = true;

					DataRow row = ((DataRowView)selectedItems.First()).Row;
					// Cells are read by fixed ItemArray position, so reordering the table's
					// columns would break these casts.
					string filePath = (string)row.ItemArray[3];
					string fileName = (string)row.ItemArray[9];

					// Rows with no file path or with the renew marker have no file to undetect, so
					// the item is hidden.
					if (string.IsNullOrEmpty(filePath) || filePath == Resources.RenewMarker)
					{
						AddToUndetectMenuItem.Visible = false;
					}

					// The caption is formatted even when the item is hidden, so it must tolerate
					// an empty path.
					AddToUndetectMenuItem.Text = string.Format(Resources.HideAllTypeErrors, filePath);

					hideAllMessagesFromToolStripMenuItem.Visible = CalcDontCheckFilesElementState();

					if (hideAllMessagesFromToolStripMenuItem.Visible)
					{
						FillDropDowItemsWithAllSubDirs(hideAllMessagesFromToolStripMenuItem, fileName);
					}

					toolStripSeparator8.Visible = AddToUndetectMenuItem.Visible ||
												  hideAllMessagesFromToolStripMenuItem.Visible || openAnalyzedSourceFilesMenuItem.Visible;

					// Singular captions here; the multi-row branch sets plural ones, so both
					// branches must set the text on every open.
					addSelectedMessagesToSuppressionBaseToolStripMenuItem.Text = "Add selected message to suppression files...";
					removeFromRetiredMessagesToolStripMenuItem.Text = "Remove selected message from suppression files...";

					var selectedItem = DataTableUtils.ConvertDataRowtoErrorInfo(row);

					if (errorInfoCanBeProcessedWithSuppressFiles(selectedItem))
					{
						GetAllSuppressPaths(row, out IEnumerable<string> retiredMessagesPaths, out IEnumerable<string> primarySuppressFilesPaths, out IEnumerable<string> suppressFileNames);

						bool primarySuppressFilesIsEmpty = !primarySuppressFilesPaths.Any();

						// Cell 16 is read as the row's false-alarm flag; the multi-row branch
						// reads the same cell.
						bool thisRowIsFalseAlarms = (bool)row.ItemArray[16];
						bool thisRowHasSuppressPaths = retiredMessagesPaths.Any();

						// A false-alarm row with no primary suppress paths hides this item; every
						// other combination shows it.
						addSelectedMessagesToSuppressionBaseToolStripMenuItem.Visible = !thisRowIsFalseAlarms || !primarySuppressFilesIsEmpty;
						// Remove and move share one condition: the row is a false alarm, it has
						// retired-message paths, and the controller does not keep retired messages
						// separate.
						removeFromRetiredMessagesToolStripMenuItem.Visible =
							!_plogController.RetiredMessagesAreSeparated
							&& thisRowIsFalseAlarms
							&& thisRowHasSuppressPaths;
						moveSelectedMessageToSuppressFilesToolStripMenuItem.Visible =
							!_plogController.RetiredMessagesAreSeparated
							&& thisRowIsFalseAlarms
							&& thisRowHasSuppressPaths;

						// Drop-downs are rebuilt only for visible items, so hidden items keep
						// whatever entries they had before.
						if (addSelectedMessagesToSuppressionBaseToolStripMenuItem.Visible)
						{
							ReFillDropDownItemsDisplayedSuppressFiles(
								addSelectedMessagesToSuppressionBaseToolStripMenuItem.DropDownItems,
								primarySuppressFilesPaths,
								null,
								false,
								true,
								_ => "Add to",
								false);
						}

						if (removeFromRetiredMessagesToolStripMenuItem.Visible)
						{
							ReFillDropDownItemsDisplayedSuppressFiles(
								removeFromRetiredMessagesToolStripMenuItem.DropDownItems,
								retiredMessagesPaths,
								null,
								false,
								true,
								_ => "Remove from",
								false);
						}

						if (moveSelectedMessageToSuppressFilesToolStripMenuItem.Visible)
						{
							ReFillDropDownItemsDisplayedSuppressFiles(
								moveSelectedMessageToSuppressFilesToolStripMenuItem.DropDownItems,
								suppressFileNames,
								null,
								false,
								true,
								_ => "Move to",
								false);
						}
					}
					else
					{
						// For rows that cannot use suppress files, only the add item is shown, and
						// its drop-down is not refilled.
						addSelectedMessagesToSuppressionBaseToolStripMenuItem.Visible = true;
						moveSelectedMessageToSuppressFilesToolStripMenuItem.Visible = false;
						removeFromRetiredMessagesToolStripMenuItem.Visible = false;
					}
				}
				else
				{
					// None or more than one item selected.
					IEnumerable<DataRowView> selectedRows = selectedItems.Cast<DataRowView>().Where(sr => errorInfoCanBeProcessedWithSuppressFiles(DataTableUtils.ConvertDataRowtoErrorInfo(sr.Row)));

					// Rows that cannot use suppress files are skipped here, so a selection made up
					// only of such rows goes to the else branch.
					if (selectedRows.Any())
					{
						bool anyOfSelectedRowsIsFalseAlarms = selectedRows.Any(sr => (bool)sr.Row.ItemArray[16]);
						// Moving to primary suppress files is also withheld for Unreal Engine
						// solutions, while removal is not.
						moveSelectedMessagesToPrimarySuppressFilesToolStripMenuItem.Visible = !unrealSolution && !_plogController.RetiredMessagesAreSeparated && anyOfSelectedRowsIsFalseAlarms;
						removeFromRetiredMessagesToolStripMenuItem.Visible = !_plogController.RetiredMessagesAreSeparated && anyOfSelectedRowsIsFalseAlarms;

						// The loop stops at the first row that is not a false alarm, or at the
						// first false-alarm row that has primary suppress paths; false-alarm rows
						// with no such paths keep it searching. Example: [false alarm with no
						// primary paths, not a false alarm] sets the flag on the second row.
						bool hasPrimarySuppressPathsSomewhereAmongSelectedRows = false;
						foreach (DataRow dr in selectedRows.Select(rw => rw.Row))
						{
							if (!(bool)dr.ItemArray[16])
							{
								hasPrimarySuppressPathsSomewhereAmongSelectedRows = true;
								break;
							}

							GetAllSuppressPaths(
								dr,
								out _,
								out IEnumerable<string> drPrimarySuppressFilesPaths,
								out _);

							if (drPrimarySuppressFilesPaths.Any())
							{
								hasPrimarySuppressPathsSomewhereAmongSelectedRows = true;
								break;
							}
						}

						addSelectedMessagesToSuppressionBaseToolStripMenuItem.Visible = hasPrimarySuppressPathsSomewhereAmongSelectedRows;
						addSelectedMessagesToPrimarySuppressionBaseToolStripMenuItem.Visible = hasPrimarySuppressPathsSomewhereAmongSelectedRows;
					}
					else
					{
						// An empty selection also reaches this branch, but the add items are
						// disabled above because nothing is selected.
						addSelectedMessagesToSuppressionBaseToolStripMenuItem.Visible = true;
						addSelectedMessagesToPrimarySuppressionBaseToolStripMenuItem.Visible = true;

						moveSelectedMessagesToPrimarySuppressFilesToolStripMenuItem.Visible = false;
						removeFromRetiredMessagesToolStripMenuItem.Visible = false;
					}

					// Per-row and per-file items are always hidden when the selection is not
					// exactly one row.
					moveSelectedMessageToSuppressFilesToolStripMenuItem.Visible = false;

					AddToUndetectMenuItem.Visible = false;
					toolStripSeparator8.Visible = false;
					hideAllMessagesFromToolStripMenuItem.Visible = false;
					addSelectedMessagesToSuppressionBaseToolStripMenuItem.Text = "Add selected messages to all suppression files";
					removeFromRetiredMessagesToolStripMenuItem.Text = "Remove selected messages from all suppression files";
				}

				// The suppression separator shows only when one of the five suppression items in
				// its group is visible.
				toolStripSeparator16.Visible =
					addSelectedMessagesToSuppressionBaseToolStripMenuItem.Visible
					|| removeFromRetiredMessagesToolStripMenuItem.Visible
					|| moveSelectedMessageToSuppressFilesToolStripMenuItem.Visible
					|| addSelectedMessagesToPrimarySuppressionBaseToolStripMenuItem.Visible
					|| moveSelectedMessagesToPrimarySuppressFilesToolStripMenuItem.Visible;
			}
			catch (Exception ex)
			{
				// Any failure while setting up the menu is handled here instead of escaping from
				// the event handler.
				Utility.ProcessInternalError(ex);
			}
		}
	}
}
