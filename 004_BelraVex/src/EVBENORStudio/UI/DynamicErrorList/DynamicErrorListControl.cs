/*
 * Wires the error list's toolbars, quick filter boxes and context menus to filtering, settings and
 * navigation. Each quick filter box writes its trimmed text into one of six filter strings through
 * a shared ref routine, which reapplies the UI filters and may switch on the CWE or SAST column.
 * ClearQFilters empties all six strings and their boxes. A hide-messages submenu adds a saved path
 * mask, and the analyzed-files drop-down is filled from the selected row when it opens and emptied
 * when it closes. A DPI change sets a flag and hides and re-shows the frame, so that the next
 * paint re-docks the scroll bars and the main toolbar once.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using EnvDTE;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Application = System.Windows.Forms.Application;
using MessageBox = System.Windows.Forms.MessageBox;
using Path = System.IO.Path;
using Process = System.Diagnostics.Process;
using Task = System.Threading.Tasks.Task;

using BelraVex.ObmeRix.EditorUtils;
using BelraVex.ObmeRix.UI.Notification;
using System.Collections.Generic;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
	public partial class DynamicErrorListControl : UserControl
	{
		/// <summary>
		/// Adds the clicked submenu text as a new path mask after the user says Yes. Declining
		/// returns at once, so nothing is saved and the test dump at the end does not run.
		/// </summary>
		private void HideAllMessagesFromToolStripMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{

			try
			{
				string dontCheck = e.ClickedItem.Text;
				if (Utility.QuestionMessage(string.Format(Resources.DontCheckConfirm, dontCheck)) != DialogResult.Yes)
				{
					return;
				}
				// The mask array grows by one: the existing masks are copied and the new mask goes
				// last. For example, three masks give a four-slot array with the new mask at index
				// 3. Nothing checks for duplicates, so picking the same entry twice stores it
				// twice.
				string[] filters = new string[SettingsManager.Instance.Settings.PathMasks.Length + 1];
				SettingsManager.Instance.Settings.PathMasks.CopyTo(filters, 0);
				// A leading Dots prefix is stripped, so the stored mask is only the text after it.
				filters[filters.Length - 1] = (dontCheck.StartsWith(Dots)) ? dontCheck.Substring(Dots.Length) : dontCheck;
				SettingsManager.Instance.Settings.PathMasks = filters;
				// Settings are saved before ApplyGlobalFilters runs, so the stored settings
				// already include the new mask when filtering is reapplied.
				SettingsManager.Instance.Save();
				ApplyGlobalFilters();
			}
			catch (Exception x)
			{
				Utility.ProcessInternalError(x);
			}
			// Reached after a successful update and after a handled error, but not on a declined
			// confirmation.
			Instance.DumpTestData();
		}

		private void EVBENORContextMenuStrip_Closed(object sender, ToolStripDropDownClosedEventArgs e)
		{
			// at closed time clear it
			hideAllMessagesFromToolStripMenuItem.DropDownItems.Clear();
		}

		/// <summary>
		/// The old values are kept so the list is refiltered only if at least one filter was
		/// non-empty. If all six were already empty, ApplyUIFilters is skipped.
		/// </summary>
		private void ClearQFilters()
		{
			string oldQFilterCodes = QFilterCodes;
			string oldQFilterMessages = QFilterMessages;
			string oldQFilterFiles = QFilterFiles;
			string oldQFilterProjects = QFilterProjects;
			string oldQFilterCWE = QFilterCWE;
			string oldQFilterSAST = QFilterSAST;

			QFilterCodes = String.Empty;
			QFilterMessages = String.Empty;
			QFilterFiles = String.Empty;
			QFilterProjects = String.Empty;
			QFilterCWE = String.Empty;
			QFilterSAST = String.Empty;

			if (!string.IsNullOrEmpty(oldQFilterCodes)
					|| !string.IsNullOrEmpty(oldQFilterCWE)
					|| !string.IsNullOrEmpty(oldQFilterSAST)
					|| !string.IsNullOrEmpty(oldQFilterMessages)
					|| !string.IsNullOrEmpty(oldQFilterFiles)
					|| !string.IsNullOrEmpty(oldQFilterProjects))
				ApplyUIFilters();
			// The boxes are cleared after the strings, so the visible text matches the emptied
			// filters. Strip items that are not CustomToolStripTextBox are left alone.
			foreach (object item in FiltersToolStrip.Items)
			{
				if (item is CustomToolStripTextBox textBox)
				{
					textBox.Text = String.Empty;
				}
			}
		}

		/// <summary>
		/// Despite the handler's name, this button clears every quick filter.
		/// </summary>
		private void toolStripButton_FiltersApply_Click(object sender, EventArgs e)
		{
			try
			{
				ClearQFilters();
			}
			catch (Exception x)
			{
				Utility.ProcessInternalError(x);
			}
		}

		private void toolStripButton_Filters_Click(object sender, EventArgs e)
		{
			try
			{
				// The button's checked state decides whether the filter strip is shown.
				toolStripButton_Filters.Checked = !toolStripButton_Filters.Checked;
				FiltersToolStrip.Visible = toolStripButton_Filters.Checked;
				// Make sure we have the proper z-order since the toolbar is imitating the caption of the grid
				FiltersToolStrip.SendToBack();
				AdditionalActionsToolStrip.SendToBack();
				EVBENORToolStrip.SendToBack();
				// Hidden filters must not keep filtering the list
				if (!FiltersToolStrip.Visible)
					ClearQFilters();
			}
			catch (Exception x)
			{
				Utility.ProcessInternalError(x);
			}
		}

		private void toolStripButtonAdditionalActions_Click(object sender, EventArgs e)
		{
			try
			{
				// Shared by any ToolStripButton. Any other sender is ignored.
				if (sender is not ToolStripButton tsb)
					return;
				tsb.Checked = !tsb.Checked;
				AdditionalActionsToolStrip.Visible = tsb.Checked;
				FiltersToolStrip.SendToBack();
				AdditionalActionsToolStrip.SendToBack();
				EVBENORToolStrip.SendToBack();
				// Button enablement is recalculated after the strip's visibility changes.
				RecalculateToolStripButtonEnablability();
			}
			catch (Exception x)
			{
				Utility.ProcessInternalError(x);
			}
		}

		/// <summary>
		/// The ref parameter lets one routine update whichever of the six filter fields the calling
		/// handler passes. The trimmed text is stored, but the change test compares the old value
		/// with the untrimmed text. For example, a stored "abc" and a typed "abc " count as a
		/// change and refilter.
		/// </summary>
		void QFilters_Apply(object sender, ref string filter)
		{
			if (sender is not ToolStripTextBox tbox)
				return;
			// The wait cursor lasts only as long as this using block.
			using (new WaitCursor())
			{
				string oldfilter = filter;
				filter = tbox.Text.Trim();
				if (oldfilter != tbox.Text)
				{
					ApplyUIFilters();
					// turn CWE column on
					if ((object)tbox == QF_CWE
							&& !string.IsNullOrWhiteSpace(tbox.Text)
							&& !SettingsManager.Instance.Settings.DisplayCWE)
					{
						// The CWE column is switched on only when the CWE box has text and the
						// column is hidden. The setting is set before the column is shown.
						SettingsManager.Instance.Settings.DisplayCWE = true;
						EVBENORErrorList.SetColumnVisibility(
								(int)DgColIndex.ColIdx_CWE,
								SettingsManager.Instance.Settings.ColumnStates.CWE, true, true);
					}
					// turn SAST column on
					else if ((object)tbox == QF_SAST
							&& !string.IsNullOrWhiteSpace(tbox.Text)
							&& !SettingsManager.Instance.Settings.DisplaySAST)
					{
						// Same rule for the SAST box and its column.
						SettingsManager.Instance.Settings.DisplaySAST = true;
						EVBENORErrorList.SetColumnVisibility(
								(int)DgColIndex.ColIdx_SAST,
								SettingsManager.Instance.Settings.ColumnStates.SAST, true, true);
					}
				}
			}
		}
		/// <summary>
		/// Leaving a box applies its filter. Pressing Return does the same through the KeyDown
		/// handlers below.
		/// </summary>
		private void QF_CWE_Leave(object sender, EventArgs e)
		{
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
				// Suppressing the key keeps Return out of the box. Moving focus to the strip then
				// ends editing.
				e.SuppressKeyPress = true;
				QFilters_Apply(sender, ref QFilterCodes);
				// move focus
				FiltersToolStrip.Focus();
			}
		}
		private void QF_CWE_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				e.SuppressKeyPress = true;
				QFilters_Apply(sender, ref QFilterCWE);
				// move focus
				FiltersToolStrip.Focus();
			}
		}
		private void QF_SAST_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				e.SuppressKeyPress = true;
				QFilters_Apply(sender, ref QFilterSAST);
				// move focus
				FiltersToolStrip.Focus();
			}
		}
		private void QF_Messages_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				e.SuppressKeyPress = true;
				QFilters_Apply(sender, ref QFilterMessages);
				// move focus
				FiltersToolStrip.Focus();
			}
		}
		private void QF_Files_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				e.SuppressKeyPress = true;
				QFilters_Apply(sender, ref QFilterFiles);
				// move focus
				FiltersToolStrip.Focus();
			}
		}
		private void QF_Projects_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				e.SuppressKeyPress = true;
				QFilters_Apply(sender, ref QFilterProjects);
				// move focus
				FiltersToolStrip.Focus();
			}
		}
		/// <summary>
		/// Discards typed '*' and '?' characters, so wildcards cannot be entered in the quick
		/// filters by typing.
		/// </summary>
		private void QF_Messages_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar.Equals('*') || e.KeyChar.Equals('?'))
			{
				e.Handled = true;
			}
		}
		private void QF_Codes_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar.Equals('*') || e.KeyChar.Equals('?'))
			{
				e.Handled = true;
			}
		}
		private void QF_CWE_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar.Equals('*') || e.KeyChar.Equals('?'))
			{
				e.Handled = true;
			}
		}
		private void QF_SAST_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar.Equals('*') || e.KeyChar.Equals('?'))
			{
				e.Handled = true;
			}
		}
		private void QF_Files_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar.Equals('*') || e.KeyChar.Equals('?'))
			{
				e.Handled = true;
			}
		}
		private void QF_Projects_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar.Equals('*') || e.KeyChar.Equals('?'))
			{
				e.Handled = true;
			}
		}
		private void OnRowChangedByKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			int keyCode = e.KeyValue;
			// BinarySearch needs StopKeys sorted in ascending order. A negative index means the
			// key is not a stop key, and the cyclic navigation history is left alone.
			int idx = Array.BinarySearch(CyclicNavigationHistory.Instance.StopKeys, keyCode);
			if (idx >= 0 && idx < CyclicNavigationHistory.Instance.StopKeys.Length)
				// interrupt cyclic navigation handling if any navigational key is pressed
				CyclicNavigationHistory.Instance.Reset();
		}

		private void toolStripButtonOpenAnalyzedSourceFiles_DropDownOpening(object sender, EventArgs e)
		{
			if (sender is not ToolStripDropDownButton dropDown)
				return;
			OpenAnalyzedSourceFilesFillDropDown(dropDown);
		}

		private void OpenAnalyzedSourceFilesFillDropDown(ToolStripDropDownItem dropDown)
		{
			// The drop-down is rebuilt only for a single selected row. With zero or several rows,
			// its items stay as they were.
			object[] items = EVBENORErrorList.SelectedDataRows;
			if (items.Length == 1)
			{
				DataRowView item = (DataRowView)items.First();
				if (item == null)
					return;
				// Column 17 holds file names separated by '*'. For example, "a.cpp*b.h" gives two
				// menu items. A null or non-string value leaves the menu unchanged.
				object fileNames = item.Row.ItemArray[17];
				if (fileNames is DBNull || fileNames is not string)
					return;
				string names = (string)fileNames;
				dropDown.DropDownItems.Clear();
				List<ToolStripMenuItem> menuItems = new List<ToolStripMenuItem>();
				string projectGroupDirectory = ProcessingEngine.PluginInstance.GetProjectGroupDirectory();
				foreach (string name in names.Split(new char[] { '*' }))
				{
					// An untransformable path becomes an empty string, so its item has empty text
					// and an empty name.
					string absoluteFilePath = SettingsManager.Instance.Settings.TransformPathToAbsolute(name, projectGroupDirectory) ?? string.Empty;
					// The absolute path is kept in the item's Name, and the click handlers pass
					// that Name on for opening.
					menuItems.Add(new ToolStripMenuItem(
							Path.GetFileName(absoluteFilePath), null, null, absoluteFilePath));
				}
				if (menuItems.Count > 0)
					dropDown.DropDownItems.AddRange(menuItems.ToArray());
			}
		}

		private void toolStripButtonOpenAnalyzedSourceFiles_DropDownClosed(object sender, EventArgs e)
		{
			if (sender is ToolStripDropDownButton dropDown)
				dropDown.DropDownItems.Clear();
		}

		private void toolStripButtonOpenAnalyzedSourceFiles_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			// Opens the file stored in the item's Name, with both position arguments set to 0.
			ProcessingEngine.Instance.OpenRelativePathAndPerformNavigation(e.ClickedItem.Name, 0, 0);
		}

		private void openAnalyzedSourceFilesMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			ProcessingEngine.Instance.OpenRelativePathAndPerformNavigation(e.ClickedItem.Name, 0, 0);
		}

		/// <summary>
		/// A paint handler that does its restore work once per DPI change. isPaintDisabled blocks
		/// repeats until DpiChanging clears it again. The non-short-circuit &amp; evaluates both
		/// flags, but the result is the same as &amp;&amp;.
		/// </summary>
		private void RestoreDynamicErrorListDisplay(object sender, PaintEventArgs e)
		{
			// disallow other attempts
			if (!isPaintDisabled & isDpiChanged)
			{
				isPaintDisabled = true;
				DrawingControl.SuspendDrawing(this);
				//floating window was moved
				var dockStyle = EVBENORErrorList.HScrollBar.Parent.Dock;
				// Setting Dock to None and then back forces the scroll bar containers and the
				// toolbar to be laid out again at the new DPI.
				EVBENORErrorList.HScrollBar.Parent.Dock = DockStyle.None;
				EVBENORErrorList.HScrollBar.Parent.Dock = dockStyle;

				dockStyle = EVBENORErrorList.VScrollBar.Dock;
				EVBENORErrorList.VScrollBar.Dock = DockStyle.None;
				EVBENORErrorList.VScrollBar.Dock = dockStyle;

				SuspendLayout();
				dockStyle = EVBENORToolStrip.Dock;

				EVBENORToolStrip.Dock = DockStyle.None;
				EVBENORToolStrip.Dock = dockStyle;

				ResumeLayout();
				DrawingControl.ResumeDrawing(this);
			}
		}

		/// <summary>
		/// isDpiChanged is set here and never cleared in this code, so after the first DPI change
		/// only isPaintDisabled gates the restore.
		/// </summary>
		private void DpiChanging(object sender, EventArgs e)
		{
			isDpiChanged = true;
			IVsWindowFrame frame = (IVsWindowFrame)(object)EVBENORStudio.EVBENORErrorList_pane.Frame;
			// A value of 1 means the frame is on screen. Only then is it hidden and shown again,
			// with isPaintDisabled reset so the next paint reruns the restore.
			frame.IsOnScreen(out int isOnScreen);
			//floating window is being moved
			if (isOnScreen == 1)
			{
				DrawingControl.SuspendDrawing(this);
				frame.Hide();
				isPaintDisabled = false;
				frame.Show();

				DrawingControl.ResumeDrawing(this);
			}
		}

		/// <summary>
		/// When disposing, releases the components, the controller, the tray object and the scroll
		/// timer, each only if it is non-null, before base disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
				if (_plogController != null)
					_plogController.Dispose();
                if (tray_EVBENOR != null)
                    tray_EVBENOR.Dispose();
				if (lastScrollTimer != null)
					lastScrollTimer.Dispose();
			}

			base.Dispose(disposing);
		}
	}
}
