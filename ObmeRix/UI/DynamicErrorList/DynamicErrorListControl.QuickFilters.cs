/*
 * Handles the error list's toolbar, tray and context-menu events, and its quick-filter text boxes.
 * Button check states and hidden path masks are written into SettingsManager.Instance.Settings and
 * saved at once. Each quick-filter box sends its own QFilter field by ref to QFilters_Apply, which
 * stores the trimmed text and calls ApplyUIFilters only when the text differs from the stored
 * value. ClearQFilters empties all six fields and boxes, and the filter strip's toggle calls it
 * when the strip is hidden. Most handlers pass exceptions to Utility.ProcessInternalError.
 */
#undef DEBUG

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using SourceGrid.Cells.Editors;
using Task = System.Threading.Tasks.Task;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
	public partial class DynamicErrorListControl : UserControl
	{
		/// <summary>
		/// Keeps UncheckedButtons as one space-separated string of button names: a button that
		/// reads as Checked when this fires has its name appended, otherwise its name is removed.
		/// </summary>
		private void EVBENORToolStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			try
			{
				if (e.ClickedItem is ToolStripButton || e.ClickedItem is ToolStripMessageLevelButton)
				{
					// dynamic lets the same Checked and Name reads work for both button types
					// without a shared cast.
					dynamic queryToButton = e.ClickedItem;

					// Buttons in this set never have their state written to settings.
					if (_checkedStateUnpreservedToolstripButtons.Contains(queryToButton))
						return;

					if (queryToButton.Checked)
					{
						if (!SettingsManager.Instance.Settings.UncheckedButtons.Contains(queryToButton.Name))
						{
							SettingsManager.Instance.Settings.UncheckedButtons +=
							" " + queryToButton.Name;
						}
					}
					else
					{
						if (SettingsManager.Instance.Settings.UncheckedButtons.Contains(queryToButton.Name))
						{
							SettingsManager.Instance.Settings.UncheckedButtons =
							SettingsManager.Instance.Settings.UncheckedButtons.Replace(
								queryToButton.Name, String.Empty);
						}
					}
					SettingsManager.Instance.Settings.UncheckedButtons += " ";
					SettingsManager.Instance.Settings.UncheckedButtons =
						SettingsManager.Instance.Settings.UncheckedButtons.Replace("  ", " ");

					// Settings are saved on every click, not when the control closes.
					SettingsManager.Instance.Save();
				}
			}
			catch (Exception ex)
			{
				Utility.ProcessInternalError(ex);
			}
		}

		private void tray_EVBENOR_BalloonTipClicked(Object sender, EventArgs e)
		{
			ProcessingEngine.PluginInstance.BringEVBENORToolWindowToFront();
		}

		private void Tray_EVBENOR_AbortAnalysis(Object sender, EventArgs e)
		{
			ProcessingEngine.Instance.StopAnalysis();
		}

		private void navigateToIDToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				//if there is not any line
				if (EVBENORErrorList.Rows.Count <= 1)
					return;
				var navigateToIDWindow = new NavigateToIDWindow();
				// A cancelled dialog and an ID of 0 both end here without searching.
				if (navigateToIDWindow.ShowDialog() != DialogResult.OK)
				{
					return;
				}
				else if (navigateToIDWindow.IDToSearchFor == 0)
				{
					return;
				}
				var res = navigateToIDWindow.IDToSearchFor;
				// A false result means no row has that ID; the ID is then shown in the not-found
				// message.
				var success = NavigateToRowByID(res);
				if (!success)
					Utility.InformationMessage(String.Format(Resources.IDNotFound, res));
			}
			catch (Exception exception)
			{
				Utility.ProcessInternalError(exception);
			}
		}

		private void HideAllMessagesFromToolStripMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			try
			{
				string path = e.ClickedItem.Text;

				var res = Utility.QuestionMessage(string.Format(Resources.DontCheckConfirm, path));
				if (res != DialogResult.Yes)
					return;

				// Grows PathMasks by one: the old masks are copied into an array one slot longer
				// and the new path goes in the last slot. It is appended even if the same mask is
				// already stored.
				var buffer = new string[SettingsManager.Instance.Settings.PathMasks.Length + 1];
				SettingsManager.Instance.Settings.PathMasks.CopyTo(buffer, 0);
				// If the item text starts with Dots, that prefix is removed before the path is
				// stored.
				buffer[buffer.Length - 1] = path.StartsWith(Dots) ? path.Remove(0, Dots.Length) : path;
				SettingsManager.Instance.Settings.PathMasks = buffer;
				SettingsManager.Instance.Save();

				// Filters are reapplied at once so messages under the new mask disappear without a
				// reload.
				ApplyGlobalFilters();
			}
			catch (Exception exception)
			{
				Utility.ProcessInternalError(exception);
			}

			// This runs after a handled exception as well as after success, but not when the user
			// declines, since that path returns inside the try.
			Instance.DumpTestData();
		}

		private void EVBENORContextMenuStrip_Closed(object sender, ToolStripDropDownClosedEventArgs e)
		{
			// release the resource
			addSelectedMessagesToSuppressionBaseToolStripMenuItem.DropDownItems.Clear();
			removeFromRetiredMessagesToolStripMenuItem.DropDownItems.Clear();
			moveSelectedMessageToSuppressFilesToolStripMenuItem.DropDownItems.Clear();
			hideAllMessagesFromToolStripMenuItem.DropDownItems.Clear();
		}

		/// <summary>
		/// The old values are kept in buf1 to buf6 so ApplyUIFilters runs only if at least one
		/// filter was set. The fields are emptied first so that the refilter sees no filters.
		/// </summary>
		private void ClearQFilters()
		{
			string buf1 = QFilterCodes;
			string buf2 = QFilterMessages;
			string buf3 = QFilterFiles;
			string buf4 = QFilterProjects;
			string buf5 = QFilterCWE;
			string buf6 = QFilterSAST;
			QFilterCodes = string.Empty;
			QFilterMessages = string.Empty;
			QFilterFiles = string.Empty;
			QFilterProjects = string.Empty;
			QFilterCWE = string.Empty;
			QFilterSAST = string.Empty;
			if (!string.IsNullOrEmpty(buf1) ||
				!string.IsNullOrEmpty(buf5) ||
				!string.IsNullOrEmpty(buf6) ||
				!string.IsNullOrEmpty(buf2) ||
				!string.IsNullOrEmpty(buf3) ||
				!string.IsNullOrEmpty(buf4))
			{
				ApplyUIFilters();
			}

			// The boxes are emptied after the fields, so a later Leave finds an empty field and
			// empty text and does not filter again.
			foreach (object item in FiltersToolStrip.Items)
			{
				if (item is CustomToolStripTextBox)
					((CustomToolStripTextBox)item).Text = string.Empty;
			}
		}

		/// <summary>
		/// This handler clears every quick filter; it does not read the boxes.
		/// </summary>
		private void toolStripButton_FiltersApply_Click(object sender, EventArgs e)
		{
			try
			{
				ClearQFilters();
			}
			catch (Exception exception)
			{
				Utility.ProcessInternalError(exception);
			}
		}

		private void toolStripButton_Filters_Click(object sender, EventArgs e)
		{
			try
			{
				// The check state is toggled here rather than by the button itself, and the
				// strip's visibility follows it.
				toolStripButton_Filters.Checked = !(toolStripButton_Filters.Checked);

				FiltersToolStrip.Visible = toolStripButton_Filters.Checked;
				// The strip sent to back last is laid out first, giving the order
				// EVBENORToolStrip, AdditionalActionsToolStrip, FiltersToolStrip.
				FiltersToolStrip.SendToBack();
				AdditionalActionsToolStrip.SendToBack();
				EVBENORToolStrip.SendToBack();

				// Hiding the strip clears the filters, so boxes the user can no longer see stop
				// narrowing the list.
				if (!FiltersToolStrip.Visible)
					ClearQFilters();
			}
			catch (Exception exception)
			{
				Utility.ProcessInternalError(exception);
			}
		}

		private void toolStripButtonAdditionalActions_Click(object sender, EventArgs e)
		{
			try
			{
				if (!(sender is ToolStripButton toolStripButtonAdditionalActions))
					return;

				// logic
				toolStripButtonAdditionalActions.Checked = !toolStripButtonAdditionalActions.Checked;
				AdditionalActionsToolStrip.Visible = toolStripButtonAdditionalActions.Checked;

				// positioning
				FiltersToolStrip.SendToBack();
				AdditionalActionsToolStrip.SendToBack();
				EVBENORToolStrip.SendToBack();

				// set enabled and details tool strip items
				RecalculateToolStripButtonEnablability();
			}
			catch (Exception exception)
			{
				Utility.ProcessInternalError(exception);
			}
		}

		/// <summary>
		/// Senders that are not ToolStripTextBox are ignored. Because filter is a ref, the caller's
		/// field is updated before ApplyUIFilters reads it.
		/// </summary>
		private void QFilters_Apply(object sender, ref string filter)
		{
			if (!(sender is ToolStripTextBox))
				return;
			ToolStripTextBox tb = (ToolStripTextBox)sender;

			using (WaitCursor wc = new WaitCursor())
			{
				string buf = filter;
				filter = tb.Text.Trim();
				// The old value is compared with the untrimmed text. Example: stored "abc" and
				// text "abc " differ, so the list is filtered again although the stored value
				// stays "abc".
				if (buf != tb.Text) // фильтр изменился
				{
					ApplyUIFilters(); // фильтрация

					if (tb == QF_CWE)
					{
						// A non-blank CWE or SAST filter turns on that column's display so matched
						// values are visible. It is only ever turned on here, and Save is not
						// called.
						if (!string.IsNullOrWhiteSpace(tb.Text) && !SettingsManager.Instance.Settings.DisplayCWE)
						{
							SettingsManager.Instance.Settings.DisplayCWE = true;
							EVBENORErrorList.SetColumnVisibility((int)Column.CWE, SettingsManager.Instance.Settings.ColumnStates.CWE, true, true);
						}
					}
					else if (tb == QF_SAST)
					{
						if (!string.IsNullOrWhiteSpace(tb.Text) && !SettingsManager.Instance.Settings.DisplaySAST)
						{
							SettingsManager.Instance.Settings.DisplaySAST = true;
							EVBENORErrorList.SetColumnVisibility((int)Column.SAST, SettingsManager.Instance.Settings.ColumnStates.SAST, true, true);
						}
					}
				}
			}
		}

		private void QF_CWE_Leave(object sender, EventArgs e)
		{
			// Each Leave handler passes the field that belongs to its box, so edits are applied
			// when focus moves away.
			QFilters_Apply(sender, ref QFilterCWE);
		}

		private void QF_SAST_Leave(object sender, EventArgs e)
		{
			QFilters_Apply(sender, ref QFilterSAST);
		}

		private void QF_Codes_Leave(object sender, EventArgs e)
		{
			QFilters_Apply(sender, ref QFilterCodes);
		}

		private void QF_Messages_Leave(object sender, EventArgs e)
		{
			QFilters_Apply(sender, ref QFilterMessages);
		}

		private void QF_Files_Leave(object sender, EventArgs e)
		{
			QFilters_Apply(sender, ref QFilterFiles);
		}

		private void QF_Projects_Leave(object sender, EventArgs e)
		{
			QFilters_Apply(sender, ref QFilterProjects);
		}

		private void QF_Codes_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				// Suppressing the key press keeps Return from reaching the text box. Moving focus
				// to the strip then makes the box lose focus, but its Leave handler finds the
				// field already updated and usually does not filter again.
				e.SuppressKeyPress = true;
				QFilters_Apply(sender, ref QFilterCodes);
				FiltersToolStrip.Focus();
			}
		}

		private void QF_CWE_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				e.SuppressKeyPress = true;
				QFilters_Apply(sender, ref QFilterCWE);
				FiltersToolStrip.Focus();
			}
		}

		private void QF_SAST_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				e.SuppressKeyPress = true;
				QFilters_Apply(sender, ref QFilterSAST);
				FiltersToolStrip.Focus();
			}
		}

		private void QF_Messages_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				e.SuppressKeyPress = true;
				QFilters_Apply(sender, ref QFilterMessages);
				FiltersToolStrip.Focus();
			}
		}

		private void QF_Files_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				e.SuppressKeyPress = true;
				QFilters_Apply(sender, ref QFilterFiles);
				FiltersToolStrip.Focus();
			}
		}
	}
}
