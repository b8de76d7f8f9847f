/*
 * Sets up the error list control's starting state: toolbar button check marks, grid column widths
 * and edit flags, and a set of row predicates. Button states come from the saved unchecked-button
 * list, overridden by GUI test mode, self-testing mode and a set of buttons whose state is never
 * kept. Column widths come from the saved column states, and columns switched off in settings are
 * shrunk to 5 pixels instead of being removed. The predicates share the signature (column, grid
 * row, item row) and sort rows by the Suppressed flag, by grid selection, and by whether the row
 * is the placeholder row for filtered messages.
 */
using System;
using System.Data;
using System.Linq;
using SourceGrid;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.VCProjectEngine;
using EnvDTE;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    public partial class DynamicErrorListControl : System.Windows.Forms.UserControl
    {
        public void SetInitialToolstripButtonsCheckState()
        {
            // In GUI test mode the method returns at once, so every button keeps whatever check
            // state it already has.
            if (Utility.GUITestMode)
                return;
            foreach (var item in EVBENORToolStrip.Items)
            {
                // Only plain toolbar buttons and message-level buttons have a check state to set;
                // separators and other item kinds are skipped.
                if (!(item is ToolStripButton || item is ToolStripMessageLevelButton))
                    continue;

                // Buttons in this set always start checked, whatever the saved settings or
                // processing mode say.
                if (_checkedStateUnpreservedToolstripButtons.Contains(item))
                {
                    ((dynamic)item).Checked = true;
                    continue;
                }

                // Self-testing mode checks every remaining button and ignores the saved list.
                // Otherwise a button is unchecked only when its Name is in UncheckedButtons, so a
                // button named in that list starts unchecked and any other starts checked.
                if (ProcessingEngine.Instance.InSelfTestingMode)
                {
                    ((dynamic)item).Checked = true;
                }
                else if (SettingsManager.Instance.Settings.UncheckedButtons.Contains(((dynamic)item).Name))
                {
                    ((dynamic)item).Checked = false;
                }
                else
                {
                    ((dynamic)item).Checked = true;
                }
            }
        }

        private void SetInitialColPositions()
        {
            try
            {
                // FavIcon gets the same value for width, minimum and maximum, so the user cannot
                // resize it.
                EVBENORErrorList.Columns.SetWidth(Column.FavIcon,
                    SettingsManager.Instance.Settings.ColumnStates.FavIcon);
                EVBENORErrorList.Columns[Column.FavIcon].MinimalWidth = 
                SettingsManager.Instance.Settings.ColumnStates.FavIcon;
                EVBENORErrorList.Columns[Column.FavIcon].MaximalWidth =
                    SettingsManager.Instance.Settings.ColumnStates.FavIcon;
                EVBENORErrorList.Columns[Column.FavIcon].DataCell.Editor.EnableEdit = false;
                // The Type column takes its width from the Level setting and is pinned the same
                // way.
                EVBENORErrorList.Columns.SetWidth(Column.Type,
                    SettingsManager.Instance.Settings.ColumnStates.Level);
                EVBENORErrorList.Columns[Column.Type].MaximalWidth =
                    SettingsManager.Instance.Settings.ColumnStates.Level;
                EVBENORErrorList.Columns[Column.Type].MinimalWidth =
                    SettingsManager.Instance.Settings.ColumnStates.Level;
                EVBENORErrorList.Columns[Column.Type].DataCell.Editor.EnableEdit = false;
                // A hidden Order column gets a 5-pixel width and minimum instead of being removed,
                // so column indexes stay the same.
                if (SettingsManager.Instance.Settings.ColumnStates.Order_IsVisible)
                {
                    EVBENORErrorList.Columns[Column.Order].MinimalWidth = SettingsManager.Instance.Settings.ColumnStates.Order;
                    EVBENORErrorList.Columns.SetWidth(Column.Order,
                    SettingsManager.Instance.Settings.ColumnStates.Order);
                }
                else
                {
                    EVBENORErrorList.Columns[Column.Order].MinimalWidth = 5;
                    EVBENORErrorList.Columns.SetWidth(Column.Order, 5);
                }
                EVBENORErrorList.Columns[Column.Order].DataCell.Editor.EnableEdit = false;
                // ErrorCode's minimum equals its saved width, so it can be widened but not
                // narrowed below that width.
                EVBENORErrorList.Columns.SetWidth(Column.ErrorCode, SettingsManager.Instance.Settings.ColumnStates.ErrorCode);
                EVBENORErrorList.Columns[Column.ErrorCode].MinimalWidth = SettingsManager.Instance.Settings.ColumnStates.ErrorCode;
                // These CWE and SAST minimums are replaced further down, where DisplayCWE and
                // DisplaySAST decide between the saved width and 5.
                EVBENORErrorList.Columns[Column.CWE].MinimalWidth = SettingsManager.Instance.Settings.ColumnStates.CWE;
                EVBENORErrorList.Columns[Column.SAST].MinimalWidth = SettingsManager.Instance.Settings.ColumnStates.SAST;
                EVBENORErrorList.Columns[Column.ErrorCode].DataCell.Editor.EnableEdit = false;
                EVBENORErrorList.Columns[Column.WarningText].DataCell.Editor.EnableEdit = false;
                // The message column's minimum is a fixed 90 pixels whatever the settings hold,
                // while its starting width comes from the Message setting.
                EVBENORErrorList.Columns[Column.WarningText].MinimalWidth = 90;
                EVBENORErrorList.Columns.SetWidth(Column.WarningText,
                    SettingsManager.Instance.Settings.ColumnStates.Message);
                // Project follows the same rule as Order: the saved width when visible, 5 pixels
                // when hidden.
                if (SettingsManager.Instance.Settings.ColumnStates.Project_IsVisible)
                {
                    EVBENORErrorList.Columns[Column.ProjectName].MinimalWidth = SettingsManager.Instance.Settings.ColumnStates.Project;
                    EVBENORErrorList.Columns.SetWidth(Column.ProjectName,
                    SettingsManager.Instance.Settings.ColumnStates.Project);
                }
                else
                {
                    EVBENORErrorList.Columns.SetWidth(Column.ProjectName, 5);
                    EVBENORErrorList.Columns[Column.ProjectName].MinimalWidth = 5;
                }
                EVBENORErrorList.Columns[Column.ProjectName].DataCell.Editor.EnableEdit = false;

                EVBENORErrorList.Columns[Column.CWE].DataCell.Editor.EnableEdit = false;
                // CWE visibility is read from DisplayCWE and not from a column-state flag.
                if (SettingsManager.Instance.Settings.DisplayCWE)
                {
                    EVBENORErrorList.Columns[Column.CWE].MinimalWidth = SettingsManager.Instance.Settings.ColumnStates.CWE;
                    EVBENORErrorList.Columns.SetWidth(Column.CWE, SettingsManager.Instance.Settings.ColumnStates.CWE);
                }
                else
                {
                    EVBENORErrorList.Columns[Column.CWE].MinimalWidth = 5;
                    EVBENORErrorList.Columns.SetWidth(Column.CWE, 5);
                }
                EVBENORErrorList.Columns[Column.SAST].DataCell.Editor.EnableEdit = false;
                if (SettingsManager.Instance.Settings.DisplaySAST)
                {
                    EVBENORErrorList.Columns[Column.SAST].MinimalWidth = SettingsManager.Instance.Settings.ColumnStates.SAST;
                    EVBENORErrorList.Columns.SetWidth(Column.SAST, SettingsManager.Instance.Settings.ColumnStates.SAST);
                }
                else
                {
                    EVBENORErrorList.Columns[Column.SAST].MinimalWidth = 5;
                    EVBENORErrorList.Columns.SetWidth(Column.SAST, 5);
                }
                EVBENORErrorList.Columns[Column.FileName].DataCell.Editor.EnableEdit = false;
                // The file column takes its width and minimum from the ShortFile setting.
                EVBENORErrorList.Columns.SetWidth(Column.FileName, SettingsManager.Instance.Settings.ColumnStates.ShortFile);
                EVBENORErrorList.Columns[Column.FileName].MinimalWidth = SettingsManager.Instance.Settings.ColumnStates.ShortFile;
                EVBENORErrorList.Columns[Column.Line].DataCell.Editor.EnableEdit = false;
                EVBENORErrorList.Columns[Column.Line].MinimalWidth = SettingsManager.Instance.Settings.ColumnStates.Line;
                EVBENORErrorList.Columns.SetWidth(Column.Line, SettingsManager.Instance.Settings.ColumnStates.Line);
                // When false alarms are enabled, the column is pinned to its saved width. When
                // they are disabled, it shrinks to 5 pixels.
                if (SettingsManager.Instance.Settings.FalseAlarmsEnabled)
                {
                    EVBENORErrorList.Columns[Column.FalseAlarm].MinimalWidth = SettingsManager.Instance.Settings.ColumnStates.FalseAlarm;
                    EVBENORErrorList.Columns[Column.FalseAlarm].MaximalWidth = SettingsManager.Instance.Settings.ColumnStates.FalseAlarm;
                    EVBENORErrorList.Columns.SetWidth(Column.FalseAlarm,
                        SettingsManager.Instance.Settings.ColumnStates.FalseAlarm);
                }
                else
                {
                    EVBENORErrorList.Columns[Column.FalseAlarm].MinimalWidth = 5;
                    EVBENORErrorList.Columns.SetWidth(Column.FalseAlarm, 5);
                }
                EVBENORErrorList.Columns[Column.FalseAlarm].DataCell.Editor.EnableEdit = false;
            }
            catch (Exception exc)
            {
                // Any exception is passed to the internal error handler, so columns after the step
                // that failed keep their previous setup.
                Utility.ProcessInternalError(exc);
            }
        }

        /// <summary>
        /// True for a suppressed row that is not selected. Anything that is not a DataRowView gives
        /// false.
        /// </summary>
        private bool RetiredNotSelectedEvaluateFunction(DataGridColumn column, int gridRow, object itemRow)
        {
            var view = itemRow as DataRowView;
            if (view == null)
                return false;
            if (view[Column.Suppressed] != null &&
                ((bool)view[Column.Suppressed]) &&
                !EVBENORErrorList.Selection.IsSelectedRow(gridRow))
            {
                return true;
            }
            
            return false;
        }
        /// <summary>
        /// True for a suppressed row that is selected, the mirror of the predicate above.
        /// </summary>
        private bool RetiredSelectedEvaluateFunction(DataGridColumn column, int gridRow, object itemRow)
        {
            var view = itemRow as DataRowView;
            if (view == null)
                return false;
            if (view[Column.Suppressed] != null &&
                ((bool)view[Column.Suppressed]) &&
                EVBENORErrorList.Selection.IsSelectedRow(gridRow))
            {
                return true;
            }
            
            return false;
        }
        /// <summary>
        /// True for a selected row that is not suppressed.
        /// </summary>
        private bool NonRetiredSelectedEvaluateFunction(DataGridColumn column, int gridRow, object itemRow)
        {
            var view = itemRow as DataRowView;
            if (view == null)
                return false;
            // The placeholder row for filtered messages is never counted as selected here, even
            // when the grid has it selected.
            if (IsFilteredEmptyTable(view))
                return false;

            if (view[Column.Suppressed] != null &&
                (!(bool)view[Column.Suppressed]) &&
                EVBENORErrorList.Selection.IsSelectedRow(gridRow))
            {
                return true;
            }
            
            return false;
        }
        /// <summary>
        /// Unlike the other predicates, this one does not reject an item row that is not a
        /// DataRowView. The null view passes the placeholder check, so the result then depends only
        /// on grid selection.
        /// </summary>
        private bool SelectedEvaluateFunction(DataGridColumn column, int gridRow, object itemRow)
        {
            var view = itemRow as DataRowView;
            if (IsFilteredEmptyTable(view))
                return false;

            return EVBENORErrorList.Selection.IsSelectedRow(gridRow);
        }

        /// <summary>
        /// True only for the placeholder row that stands in for filtered messages.
        /// </summary>
        private bool FilteredEmptyTableEvaluateFunction(DataGridColumn column, int gridRow, object itemRow)
        {
            var view = itemRow as DataRowView;
            if (view == null)
                return false;

            if (IsFilteredEmptyTable(view))
                return true;

            return false;
        }

        /// <summary>
        /// A row is the placeholder when its ErrorCode cell is a string equal to the
        /// ErrorCodeFilteredMessages resource. A null view, a null cell or a non-string value gives
        /// false.
        /// </summary>
        private bool IsFilteredEmptyTable(DataRowView view) =>
            view?[Column.ErrorCode] != null && (view[Column.ErrorCode] as string) == Resources.ErrorCodeFilteredMessages;
    }
}
