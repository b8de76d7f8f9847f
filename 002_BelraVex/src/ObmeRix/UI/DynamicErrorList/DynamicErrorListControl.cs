/*
 * Handles user actions on the error list control's toolbar, tray icon, context menu and
 * quick-filter strip, turning them into changes to persisted settings and to the rows shown.
 * Toolbar button toggles are kept in the shared settings singleton as a space-separated string of
 * unchecked button names, saved after each click. The quick-filter text boxes write their trimmed
 * text into per-column filter fields through one helper that reapplies the UI filters only when
 * the text changed, and can switch on the CWE or SAST column. Hiding messages by path appends a
 * path mask, saves and reapplies the global filters. The toolbar and menu handlers pass any
 * exception to the internal error routine, while the tray and text-box handlers have no catch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using EVBENOR_Studio.Plugin.ExceptionHandling;
using SolutionAnalysisLogic;
using BelraVex.ObmeRix.UI.SettingsDialog;
using EnvDTE;
using EnvDTE80;
using LicenseManagerWrapper;
using BelraVex.ObmeRix.UI.ErrorDescription;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    public partial class DynamicErrorListControl : UserControl
    {
        #region Events

        #region ToolStrip

        /// <summary>
        /// Keeps the UncheckedButtons setting in step with a clicked toolbar button: if the
        /// button's Checked is true when this runs, its name is added to the list, otherwise it is
        /// removed.
        /// </summary>
        private void EVBENORToolStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            try
            {
                if (e.ClickedItem is ToolStripButton ||
                    e.ClickedItem is ToolStripMessageLevelButton)
                {
                    // Because the variable is dynamic, the set lookup and the Name and Checked
                    // reads below are bound at run time for either button type.
                    dynamic tsButton = e.ClickedItem; //this is the workaround so that compile-time flow compiles. These two classes both have Text, Name and Checked properties.
                    // Buttons in this set are left out, so their state is never written to
                    // settings.
                    if (_checkedStateUnpreservedToolstripButtons.Contains(tsButton))
                    {
                        return;
                    }

                    if (tsButton.Checked)
                    {
                        // Contains matches any substring, not a whole space-separated name, so a
                        // name that is part of a longer stored name already counts as present.
                        if (!SettingsManager.Instance.Settings.UncheckedButtons.Contains(tsButton.Name))
                        {
                            // The leading space separates the new name from the previous one, e.g.
                            // " A" becomes " A  B" after adding B.
                            SettingsManager.Instance.Settings.UncheckedButtons += " " + tsButton.Name;
                        }
                    }
                    else
                    {
                        if (SettingsManager.Instance.Settings.UncheckedButtons.Contains(tsButton.Name))
                        {
                            // Replace removes every substring occurrence of the name but keeps the
                            // spaces around it, e.g. " A B " without A becomes "  B ".
                            SettingsManager.Instance.Settings.UncheckedButtons =
                                SettingsManager.Instance.Settings.UncheckedButtons.Replace(tsButton.Name, string.Empty);
                        }
                    }

                    // Ends the string with a separator so the next appended name is kept apart
                    // from the last one.
                    SettingsManager.Instance.Settings.UncheckedButtons += " ";
                    // One pass of Replace turns each pair of spaces into one, e.g. " A  B "
                    // becomes " A B ", so the separators from the steps above do not pile up.
                    SettingsManager.Instance.Settings.UncheckedButtons = SettingsManager.Instance.Settings.UncheckedButtons.Replace("  ", " "); //dont increase the length to infinity

                    // Settings are saved on every qualifying click, not when the control closes.
                    SettingsManager.Instance.Save();
                }
            }
            catch (Exception exception)
            {
                Utility.ProcessInternalError(exception);
            }
        }

        #endregion

        #region TrayEVBENOR

        /// <summary>
        /// Clicking the tray balloon brings the tool window to the front.
        /// </summary>
        private void tray_EVBENOR_BalloonTipClicked(object sender, EventArgs e)
        {
            ProcessingEngine.PluginInstance.BringEVBENORToolWindowToFront();
        }

        /// <summary>
        /// The tray's abort action stops the running analysis through the engine singleton.
        /// </summary>
        private void Tray_EVBENOR_AbortAnalysis(object sender, EventArgs e)
        {
            ProcessingEngine.Instance.StopAnalysis();
        }

        #endregion

        #region MenuStrip

        private void navigateToIDToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // With one row or fewer the dialog is not shown at all.
                if (EVBENORErrorList.Rows.Count <= 1)
                {
                    return;
                }

                var dialog = new NavigateToIDWindow();
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // An ID of 0 ends the action without navigating or showing a message.
                    if (dialog.IDToSearchFor == 0)
                    {
                        return;
                    }

                    int errorID = dialog.IDToSearchFor;

                    // NavigateToRowByID returns false when no row has the ID; the user is then
                    // told which ID was not found.
                    if (!NavigateToRowByID(errorID))
                    {
                        Utility.InformationMessage(string.Format(Resources.IDNotFound, errorID));
                    }
                }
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
                // The menu entry's text is used directly as the path mask to hide.
                string pathMask = e.ClickedItem.Text;
                // Anything but a Yes answer returns from inside the try, so the DumpTestData call
                // at the end is skipped too.
                if (Utility.QuestionMessage(string.Format(Resources.DontCheckConfirm, pathMask)) != DialogResult.Yes)
                {
                    return;
                }

                // Arrays do not grow, so a copy one slot longer is built with the existing masks
                // in front and the new mask in the last slot.
                var newPathMasks = new string[SettingsManager.Instance.Settings.PathMasks.Length + 1];
                SettingsManager.Instance.Settings.PathMasks.CopyTo(newPathMasks, 0);
                // A leading Dots prefix is cut from the menu text before the mask is stored; text
                // without it is stored unchanged.
                newPathMasks[newPathMasks.Length - 1] = pathMask.StartsWith(Dots) ? pathMask.Substring(Dots.Length) : pathMask;
                SettingsManager.Instance.Settings.PathMasks = newPathMasks;
                SettingsManager.Instance.Save();

                // Reapplies the global filters so rows matching the new mask are hidden at once.
                ApplyGlobalFilters();
            }
            catch (Exception exception)
            {
                Utility.ProcessInternalError(exception);
            }

            // Runs after a successful update and also after a caught exception, but not when the
            // user declines.
            Instance.DumpTestData();
        }

        private void EVBENORContextMenuStrip_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            // The path entries are cleared each time the menu closes, so none from one opening are
            // left for the next.
            hideAllMessagesFromToolStripMenuItem.DropDownItems.Clear();
        }

        #endregion

        #region FiltersToolStrip

        /// <summary>
        /// Empties all six quick-filter fields and their text boxes, reapplying the UI filters only
        /// if at least one field held text, so clearing filters that are already empty costs no
        /// filter pass.
        /// </summary>
        private void ClearQFilters()
        {
            string prevQFilterCodes = QFilterCodes;
            string prevQFilterMessages = QFilterMessages;
            string prevQFilterFiles = QFilterFiles;
            string prevQFilterProjects = QFilterProjects;
            string prevQFilterCWE = QFilterCWE;
            string prevQFilterSAST = QFilterSAST;

            QFilterCodes = string.Empty;
            QFilterMessages = string.Empty;
            QFilterFiles = string.Empty;
            QFilterProjects = string.Empty;
            QFilterCWE = string.Empty;
            QFilterSAST = string.Empty;

            if (!string.IsNullOrEmpty(prevQFilterCodes) ||
                !string.IsNullOrEmpty(prevQFilterCWE) ||
                !string.IsNullOrEmpty(prevQFilterSAST) ||
                !string.IsNullOrEmpty(prevQFilterMessages) ||
                !string.IsNullOrEmpty(prevQFilterFiles) ||
                !string.IsNullOrEmpty(prevQFilterProjects))
            {
                ApplyUIFilters();
            }

            // Text boxes are blanked after the fields are cleared, so a later Leave sees empty
            // text that matches the empty field and does not reapply.
            foreach (ToolStripItem item in FiltersToolStrip.Items)
            {
                if (item is CustomToolStripTextBox)
                {
                    ((CustomToolStripTextBox)item).Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// This button only clears the quick filters through ClearQFilters.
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
                // Checked is toggled here by hand and the filter strip's visibility follows it.
                this.toolStripButton_Filters.Checked = !this.toolStripButton_Filters.Checked;
                FiltersToolStrip.Visible = toolStripButton_Filters.Checked;

                // Sending the three strips to the back one after another fixes their z-order,
                // which WinForms uses for docking layout; the last strip sent ends up at the back.
                FiltersToolStrip.SendToBack();
                AdditionalActionsToolStrip.SendToBack();
                this.EVBENORToolStrip.SendToBack();

                // Hiding the filter strip also clears its filters, so no filter stays active while
                // its text boxes are hidden.
                if (!FiltersToolStrip.Visible)
                {
                    ClearQFilters();
                }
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
                // Clicks from anything but a ToolStripButton are ignored.
                ToolStripButton clickedButton = sender as ToolStripButton;
                if (clickedButton == null)
                {
                    return;
                }

                clickedButton.Checked = !clickedButton.Checked;
                AdditionalActionsToolStrip.Visible = clickedButton.Checked;

                FiltersToolStrip.SendToBack();
                AdditionalActionsToolStrip.SendToBack();
                this.EVBENORToolStrip.SendToBack();

                // Button enabled states are recalculated after the actions strip is shown or
                // hidden.
                RecalculateToolStripButtonEnablability();
            }
            catch (Exception exception)
            {
                Utility.ProcessInternalError(exception);
            }
        }

        /// <summary>
        /// Writes the sender's trimmed text into the field passed by ref and reapplies the UI
        /// filters when the text differs from the field's previous value.
        /// </summary>
        private void QFilters_Apply(object sender, ref string filter)
        {
            if (!(sender is ToolStripTextBox))
            {
                return;
            }

            ToolStripTextBox control = (ToolStripTextBox)sender;

            using (new WaitCursor())
            {
                string prevFilter = filter;
                filter = control.Text.Trim();

                // The old value is compared with the untrimmed text, so "abc " against a stored
                // "abc" counts as a change and filters are reapplied.
                if (prevFilter != control.Text)
                {
                    ApplyUIFilters();

                    // Typing a CWE filter while the CWE column is hidden turns the setting on and
                    // shows column 4; the return skips the SAST check, which cannot match this
                    // control.
                    if (control == this.QF_CWE && !string.IsNullOrWhiteSpace(control.Text) &&
                        !SettingsManager.Instance.Settings.DisplayCWE)
                    {
                        SettingsManager.Instance.Settings.DisplayCWE = true;
                        EVBENORErrorList.SetColumnVisibility(4, SettingsManager.Instance.Settings.ColumnStates.CWE, true, true);
                        return;
                    }

                    // The same for a SAST filter, which shows column 5.
                    if (control == this.QF_SAST && !string.IsNullOrWhiteSpace(control.Text) &&
                        !SettingsManager.Instance.Settings.DisplaySAST)
                    {
                        SettingsManager.Instance.Settings.DisplaySAST = true;
                        EVBENORErrorList.SetColumnVisibility(5, SettingsManager.Instance.Settings.ColumnStates.SAST, true, true);
                    }
                }
            }
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void QF_CWE_Leave(object sender, EventArgs e)
        {
            // Each Leave handler hands over its own filter field by ref, so the helper updates
            // that field in place.
            QFilters_Apply(sender, ref QFilterCWE);
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void QF_SAST_Leave(object sender, EventArgs e)
        {
            QFilters_Apply(sender, ref QFilterSAST);
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void QF_Codes_Leave(object sender, EventArgs e)
        {
            QFilters_Apply(sender, ref QFilterCodes);
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void QF_Messages_Leave(object sender, EventArgs e)
        {
            QFilters_Apply(sender, ref QFilterMessages);
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void QF_Files_Leave(object sender, EventArgs e)
        {
            QFilters_Apply(sender, ref QFilterFiles);
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void QF_Projects_Leave(object sender, EventArgs e)
        {
            QFilters_Apply(sender, ref QFilterProjects);
        }

        #region Filters onKeydowns
        
        //needed to make Enter Q-filter from keyboard
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void QF_Codes_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // SuppressKeyPress keeps the Enter key from reaching the text box after the filter
                // has been applied.
                e.SuppressKeyPress = true;
                QFilters_Apply(sender, ref QFilterCodes);
                // Moving focus to the strip takes it away from the text box once the filter is
                // applied.
                FiltersToolStrip.Focus();
            }                                           
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void QF_CWE_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                // Same Enter handling as the Codes box, for the CWE filter field.
                QFilters_Apply(sender, ref QFilterCWE);
                FiltersToolStrip.Focus();
            }                                           
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void QF_SAST_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                // Same Enter handling, for the SAST filter field.
                QFilters_Apply(sender, ref QFilterSAST);
                FiltersToolStrip.Focus();
            }                                           
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void QF_Messages_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                // Same Enter handling, for the Messages filter field.
                QFilters_Apply(sender, ref QFilterMessages);
                FiltersToolStrip.Focus();
            }                                           
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void QF_Files_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                // Same Enter handling, for the Files filter field.
                QFilters_Apply(sender, ref QFilterFiles);
                FiltersToolStrip.Focus();
            }                                           
        }
        
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void QF_Projects_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                // Same Enter handling, for the Projects filter field.
                QFilters_Apply(sender, ref QFilterProjects);
                FiltersToolStrip.Focus();
            }                                           
        }
        
        #endregion
        
        #endregion

        #endregion
    }
        
}
