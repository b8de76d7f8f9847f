/*
 * Sets up the error-list control's starting state from saved settings and supplies row predicates
 * for the grid. SetInitialToolstripButtonsCheckState restores the checked state of the toolstrip's
 * toggle buttons. SetInitialColPositions applies stored widths and width limits to the grid
 * columns, collapses optional columns to width 5 when their setting hides them, and turns off
 * editing for each column it touches. The five evaluate functions receive a SourceGrid column, a
 * grid row index and the bound item. They classify that row by its Retired field, by the grid's
 * current selection, and by whether it is the filtered-messages row that IsFilteredEmptyTable
 * recognises. The code reads the SettingsManager and ProcessingEngine singletons together with the
 * EVBENORToolStrip and EVBENORErrorList controls.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel.Design;
using System.Data;
using Microsoft.VisualStudio.Shell;
using System.Linq.Expressions;
using Microsoft.VisualStudio.Shell.Interop;
using BelraVex.ObmeRix.EVBENORStudioSolution;
using System.IO.MemoryMappedFiles;
using System.Threading;
using Microsoft.VisualStudio;
using Clipboard = System.Windows.Clipboard;
using ListView = System.Windows.Controls.ListView;
using ListViewItem = System.Windows.Controls.ListViewItem;
using Timer = System.Windows.Forms.Timer;
using UserControl = System.Windows.Controls.UserControl;
using BelraVex.ObmeRix.VisualStudio.WindowPkg.Maximalism;
using StringList = System.Collections.Generic.List<string>;
using SourceGrid;
using SourceGrid.Cells.Views;
using ContextMenuStrip = System.Windows.Forms.ContextMenuStrip;
using DataGridView = System.Windows.Forms.DataGridView;
using DataGridViewAutoSizeColumnMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode;
using DataGridViewCellMouseEventArgs = System.Windows.Forms.DataGridViewCellMouseEventArgs;
using DataGridViewHeaderCell = System.Windows.Forms.DataGridViewHeaderCell;
using DataGridViewHeaderCellEventArgs = System.Windows.Forms.DataGridViewHeaderCellEventArgs;
using ToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;
using Keys = System.Windows.Forms.Keys;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using Resources = BelraVex.ObmeRix.UI.DynamicErrorList.Properties.Resources;
using DataGridViewCell = System.Windows.Forms.DataGridViewCell;
using Image = System.Drawing.Image;
using Cursors = System.Windows.Forms.Cursors;
using CheckBox = System.Windows.Forms.CheckBox;
using Microsoft.CSharp.RuntimeBinder;
using Convert = System.Convert;
using ImageList = System.Windows.Forms.ImageList;
using BelraVex.ObmeRix.DynamicErrorList;
using SourceGridViews = BelraVex.ObmeRix.UI.DynamicErrorList.Classes.SourceGridViews;
using SourceGridRows = BelraVex.ObmeRix.UI.DynamicErrorList.Classes.SourceGridRows;
using SourceGridColumns = BelraVex.ObmeRix.UI.DynamicErrorList.Classes.SourceGridColumns;
using System.Reflection.Emit;
using System.Security.AccessControl;
using System.Security.Principal;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    public partial class DynamicErrorListControl : System.Windows.Forms.UserControl
    {

        #region Initial toolstrip buttons state

        /// <summary>
        /// Gives each plain or message-level toolstrip button its starting checked state; other
        /// item types in the strip are left alone.
        /// </summary>
        public void SetInitialToolstripButtonsCheckState()
        {
            // In GUI test mode nothing is restored, so the buttons keep whatever checked state
            // they already have.
            if (Utility.GUITestMode) 
                return;
            
            // The loop variable is dynamic so that Checked and Name can be used on both button
            // types without a cast per type.
            foreach (dynamic button in EVBENORToolStrip.Items)
            {
                if (button is ToolStripButton || button is ToolStripMessageLevelButton)
                {
                    // Buttons held in _checkedStateUnpreservedToolstripButtons are skipped, so
                    // their state is never taken from settings here.
                    if (_checkedStateUnpreservedToolstripButtons.Contains(button))
                        continue;

                    // Self-testing mode forces every remaining button on, whatever the saved
                    // settings say.
                    if (ProcessingEngine.Instance.InSelfTestingMode)
                    {
                        button.Checked = true;
                        continue;
                    }
                    
                    // Settings keep only the names of unchecked buttons, so a button is checked
                    // unless its name is listed; a button never saved before starts checked. The
                    // string cast gives Contains a statically typed argument instead of a dynamic
                    // one.
                    button.Checked = SettingsManager.Instance.Settings.UncheckedButtons.Contains((string) button.Name)
                                         ? false
                                         : true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Sizes and locks every grid column using the widths stored in ColumnStates; it expects
        /// EVBENORErrorList to already contain all the SourceGridColumns indexes used below.
        /// </summary>
        private void SetInitialColPositions()
        {
            // An exception from any step is handed to Utility.ProcessInternalError and is not
            // rethrown, so the columns after the failing step keep their earlier sizes.
            try
            {
                // FavIcon gets the same value for width, minimum and maximum, which fixes its
                // width so the user cannot resize it.
                EVBENORErrorList.Columns.SetWidth((int) SourceGridColumns.FavIcon,
                                             SettingsManager.Instance.Settings.ColumnStates.FavIcon);
                EVBENORErrorList.Columns[(int) SourceGridColumns.FavIcon].MinimalWidth =
                    SettingsManager.Instance.Settings.ColumnStates.FavIcon;
                EVBENORErrorList.Columns[(int) SourceGridColumns.FavIcon].MaximalWidth =
                    SettingsManager.Instance.Settings.ColumnStates.FavIcon;
                EVBENORErrorList.Columns[(int) SourceGridColumns.FavIcon].DataCell.Editor.EnableEdit = false;

                // Level is pinned the same way as FavIcon, with its minimum and maximum both equal
                // to the stored width.
                EVBENORErrorList.Columns.SetWidth((int) SourceGridColumns.Level,
                                             SettingsManager.Instance.Settings.ColumnStates.Level);
                EVBENORErrorList.Columns[(int) SourceGridColumns.Level].MaximalWidth =
                    SettingsManager.Instance.Settings.ColumnStates.Level;
                EVBENORErrorList.Columns[(int) SourceGridColumns.Level].MinimalWidth =
                    SettingsManager.Instance.Settings.ColumnStates.Level;
                EVBENORErrorList.Columns[(int) SourceGridColumns.Level].DataCell.Editor.EnableEdit = false;


                // Order has no maximum, so when it is visible the user can widen it beyond the
                // stored width but cannot make it narrower.
                if (SettingsManager.Instance.Settings.ColumnStates.Order_IsVisible)
                {
                    EVBENORErrorList.Columns[(int)SourceGridColumns.Order].MinimalWidth =
                        SettingsManager.Instance.Settings.ColumnStates.Order;
                    EVBENORErrorList.Columns.SetWidth((int)SourceGridColumns.Order, SettingsManager.Instance.Settings.ColumnStates.Order);
                }
                else
                {
                    // A hidden Order column is shrunk to minimum 5 and width 5 rather than
                    // removed, so the column indexes used elsewhere stay valid.
                    EVBENORErrorList.Columns[(int)SourceGridColumns.Order].MinimalWidth = 5;
                    EVBENORErrorList.Columns.SetWidth((int)SourceGridColumns.Order, 5);
                }

                EVBENORErrorList.Columns[(int)SourceGridColumns.Order].DataCell.Editor.EnableEdit = false;

                // ErrorCode uses its stored width both as its starting width and as its minimum,
                // so it can grow but not shrink.
                EVBENORErrorList.Columns.SetWidth((int) SourceGridColumns.ErrorCode,
                                              SettingsManager.Instance.Settings.ColumnStates.ErrorCode);
                EVBENORErrorList.Columns[(int)SourceGridColumns.ErrorCode].MinimalWidth = SettingsManager.Instance.Settings.ColumnStates.ErrorCode;
                
                EVBENORErrorList.Columns[(int) SourceGridColumns.CWE].MinimalWidth =
                    SettingsManager.Instance.Settings.ColumnStates.CWE;
                
                EVBENORErrorList.Columns[(int) SourceGridColumns.SAST].MinimalWidth =
                    SettingsManager.Instance.Settings.ColumnStates.SAST;

                EVBENORErrorList.Columns[(int) SourceGridColumns.ErrorCode].DataCell.Editor.EnableEdit = false;
                EVBENORErrorList.Columns[(int) SourceGridColumns.Message].DataCell.Editor.EnableEdit = false;
                // Message has a fixed minimum of 90 regardless of settings, while its starting
                // width still comes from ColumnStates.Message.
                EVBENORErrorList.Columns[(int) SourceGridColumns.Message].MinimalWidth = 90;
                EVBENORErrorList.Columns.SetWidth((int) SourceGridColumns.Message,
                                              SettingsManager.Instance.Settings.ColumnStates.Message);

                // Project follows the same visible-or-collapsed rule as Order, driven by
                // Project_IsVisible.
                if (SettingsManager.Instance.Settings.ColumnStates.Project_IsVisible)
                {
                    EVBENORErrorList.Columns[(int)SourceGridColumns.Project].MinimalWidth =
                        SettingsManager.Instance.Settings.ColumnStates.Project;
                    EVBENORErrorList.Columns.SetWidth((int)SourceGridColumns.Project, SettingsManager.Instance.Settings.ColumnStates.Project);
                }
                else
                {
                    EVBENORErrorList.Columns.SetWidth((int)SourceGridColumns.Project, 5);
                    EVBENORErrorList.Columns[(int)SourceGridColumns.Project].MinimalWidth = 5;
                }

                EVBENORErrorList.Columns[(int)SourceGridColumns.Project].DataCell.Editor.EnableEdit = false;
                EVBENORErrorList.Columns[(int) SourceGridColumns.CWE].DataCell.Editor.EnableEdit = false;

                // CWE visibility depends on the DisplayCWE setting rather than on a ColumnStates
                // flag; this branch sets the final minimum and width for CWE.
                if (SettingsManager.Instance.Settings.DisplayCWE)
                {
                    EVBENORErrorList.Columns[(int) SourceGridColumns.CWE].MinimalWidth =
                        SettingsManager.Instance.Settings.ColumnStates.CWE;
                    EVBENORErrorList.Columns.SetWidth((int) SourceGridColumns.CWE,
                        SettingsManager.Instance.Settings.ColumnStates.CWE);
                }
                else
                {
                    EVBENORErrorList.Columns[(int) SourceGridColumns.CWE].MinimalWidth = 5;
                    EVBENORErrorList.Columns.SetWidth((int) SourceGridColumns.CWE, 5);
                }

                EVBENORErrorList.Columns[(int) SourceGridColumns.SAST].DataCell.Editor.EnableEdit = false;

                // SAST is shown or collapsed according to DisplaySAST, in the same way as CWE.
                if (SettingsManager.Instance.Settings.DisplaySAST)
                {
                    EVBENORErrorList.Columns[(int) SourceGridColumns.SAST].MinimalWidth =
                        SettingsManager.Instance.Settings.ColumnStates.SAST;
                    EVBENORErrorList.Columns.SetWidth((int) SourceGridColumns.SAST,
                        SettingsManager.Instance.Settings.ColumnStates.SAST);
                }
                else
                {
                    EVBENORErrorList.Columns[(int) SourceGridColumns.SAST].MinimalWidth = 5;
                    EVBENORErrorList.Columns.SetWidth((int) SourceGridColumns.SAST, 5);
                }


                // ShortFile and Line take their minimum and starting width from settings, so they
                // can be widened but not made narrower than the stored size.
                EVBENORErrorList.Columns[(int) SourceGridColumns.ShortFile].DataCell.Editor.EnableEdit = false;
                EVBENORErrorList.Columns.SetWidth((int) SourceGridColumns.ShortFile,
                                             SettingsManager.Instance.Settings.ColumnStates.ShortFile);
                EVBENORErrorList.Columns[(int) SourceGridColumns.ShortFile].MinimalWidth =
                    SettingsManager.Instance.Settings.ColumnStates.ShortFile;
                EVBENORErrorList.Columns[(int) SourceGridColumns.Line].DataCell.Editor.EnableEdit = false;
                EVBENORErrorList.Columns[(int) SourceGridColumns.Line].MinimalWidth =
                    SettingsManager.Instance.Settings.ColumnStates.Line;
                EVBENORErrorList.Columns.SetWidth((int) SourceGridColumns.Line,
                                              SettingsManager.Instance.Settings.ColumnStates.Line);

                // With false alarms enabled the column is pinned like FavIcon, with minimum,
                // maximum and width all equal to ColumnStates.FalseAlarm; when disabled it is
                // collapsed to width 5.
                if (SettingsManager.Instance.Settings.FalseAlarmsEnabled)
                {
                    EVBENORErrorList.Columns[(int) SourceGridColumns.FalseAlarms].MinimalWidth =  SettingsManager.Instance.Settings.ColumnStates.FalseAlarm;
                    EVBENORErrorList.Columns[(int) SourceGridColumns.FalseAlarms].MaximalWidth =  SettingsManager.Instance.Settings.ColumnStates.FalseAlarm;
                    EVBENORErrorList.Columns.SetWidth((int)SourceGridColumns.FalseAlarms, SettingsManager.Instance.Settings.ColumnStates.FalseAlarm);
                }
                else
                {
                    EVBENORErrorList.Columns[(int)SourceGridColumns.FalseAlarms].MinimalWidth = 5;
                    EVBENORErrorList.Columns.SetWidth((int)SourceGridColumns.FalseAlarms, 5);
                }
                EVBENORErrorList.Columns[(int)SourceGridColumns.FalseAlarms].DataCell.Editor.EnableEdit = false;
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
        }

        /// <summary>
        /// Matches a retired row that is not selected. The Retired field must be non-null and true,
        /// and the row must be outside the current selection. An item that is not a DataRowView
        /// never matches.
        /// </summary>
        private bool RetiredNotSelectedEvaluateFunction(SourceGrid.DataGridColumn column, int gridRow, object itemRow)
        {
            DataRowView view = itemRow as DataRowView;

            if (view == null)
                return false;

            if (view[(int) ErrorListColumns.Retired] != null && (bool) view[(int) ErrorListColumns.Retired] && !EVBENORErrorList.Selection.IsSelectedRow(gridRow))
                return true;

            return false;
        }

        /// <summary>
        /// Matches a row that is retired and currently selected. A selected retired row therefore
        /// passes this check and SelectedEvaluateFunction, but fails
        /// RetiredNotSelectedEvaluateFunction and NonRetiredSelectedEvaluateFunction.
        /// </summary>
        private bool RetiredSelectedEvaluateFunction(SourceGrid.DataGridColumn column, int gridRow, object itemRow)
        {
            DataRowView view = itemRow as DataRowView;

            if (view == null)
                return false;

            if (view[(int) ErrorListColumns.Retired] != null && (bool) view[(int) ErrorListColumns.Retired] && EVBENORErrorList.Selection.IsSelectedRow(gridRow))
                return true;

            return false;
        }

        /// <summary>
        /// Matches a selected row whose Retired field is non-null and false, excluding the
        /// filtered-messages row.
        /// </summary>
        private bool NonRetiredSelectedEvaluateFunction(SourceGrid.DataGridColumn column, int gridRow, object itemRow)
        {
            DataRowView view = itemRow as DataRowView;

            if (view == null)
                return false;

            // The filtered-messages row is rejected before the Retired field is read, so it is
            // never treated as a normal selected row.
            if (IsFilteredEmptyTable(view))
                return false;

            if (view[(int) ErrorListColumns.Retired] != null && !(bool) view[(int) ErrorListColumns.Retired] && EVBENORErrorList.Selection.IsSelectedRow(gridRow))
                return true;

            return false;
        }

        /// <summary>
        /// Matches any selected row, retired or not, except the filtered-messages row. A null or
        /// non-DataRowView item still matches when its grid row is selected, because
        /// IsFilteredEmptyTable returns false for null.
        /// </summary>
        private bool SelectedEvaluateFunction(SourceGrid.DataGridColumn column, int gridRow, object itemRow)
        {
            DataRowView view = itemRow as DataRowView;

            if (IsFilteredEmptyTable(view))
                return false;

            return EVBENORErrorList.Selection.IsSelectedRow(gridRow);
        }
        
        /// <summary>
        /// Matches only the filtered-messages row, whatever the selection; items that are not
        /// DataRowView never match.
        /// </summary>
        private bool FilteredEmptyTableEvaluateFunction(SourceGrid.DataGridColumn column, int gridRow, object itemRow)
        {
            DataRowView view = itemRow as DataRowView;

            if (view == null)
                return false;

            if (IsFilteredEmptyTable(view))
                return true;
            
            return false;
        }

        /// <summary>
        /// A row counts as the filtered-messages row when its ErrorCode field is a string equal to
        /// Resources.ErrorCodeFilteredMessages. A non-string ErrorCode becomes null under the as
        /// cast and does not match.
        /// </summary>
        private bool IsFilteredEmptyTable(DataRowView view) => view != null && view[(int)ErrorListColumns.ErrorCode] != null && 
            (view[(int)ErrorListColumns.ErrorCode] as string) == Resources.ErrorCodeFilteredMessages;
    }
}
