/*
 * Code-behind helpers for the error list control: the quick-filter text boxes reject the '*' and
 * '?' keystrokes, and an arrow key that appears in the stop-key list resets the cyclic navigation
 * history. The analyzed-files drop-down is filled from the single selected grid row each time it
 * opens and emptied again when it closes. Each menu item carries the file's absolute path in its
 * Name, which the click handlers pass to the processing engine to open the file. Dispose releases
 * the control's timer, tray icon and log controller along with its designer components.
 */
using EnvDTE;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows.Forms;
using Microsoft.Build.Construction;
using Microsoft.Build.Execution;
using BelraVex.ObmeRix.Plog;
using BelraVex.ObmeRix.UI.Notification;
using Process = System.Diagnostics.Process;
using Environment = System.Environment;
using BelraVex.ObmeRix.UI.Log;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
    public partial class DynamicErrorListControl : UserControl
    {
        private void QF_Messages_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.Equals('*') || e.KeyChar.Equals('?'))
            {
                // Marking the key as handled keeps '*' and '?' out of the filter text; every other
                // character passes through unchanged.
                e.Handled = true;
                return;
            }
        }

        private void QF_Codes_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.Equals('*') || e.KeyChar.Equals('?'))
            {
                e.Handled = true;
                return;
            }
        }

        private void QF_CWE_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.Equals('*') || e.KeyChar.Equals('?'))
            {
                e.Handled = true;
                return;
            }
        }

        private void QF_SAST_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.Equals('*') || e.KeyChar.Equals('?'))
            {
                e.Handled = true;
                return;
            }
        }


        private void QF_Files_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.Equals('*') || e.KeyChar.Equals('?'))
            {
                e.Handled = true;
                return;
            }
        }

        private void QF_Projects_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.Equals('*') || e.KeyChar.Equals('?'))
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Обработчик события изменения текущей строки в t_grid с помощью клавиши со стрелкой.
        /// </summary>
        private void OnRowChangedByKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            int e_keyValue = e.KeyValue;

            // Array.BinarySearch only gives correct results if StopKeys is sorted ascending. A
            // non-negative result means the pressed key is one of the stop keys.
            int pos = Array.BinarySearch(CyclicNavigationHistory.Instance.StopKeys, e_keyValue);
            if (pos >= 0 && pos < CyclicNavigationHistory.Instance.StopKeys.Length)
                CyclicNavigationHistory.Instance.Reset();
        }

        private void toolStripButtonOpenAnalyzedSourceFiles_DropDownOpening(object sender, EventArgs e)
        {
            var toolStrip = sender as ToolStripDropDownButton;
            if (toolStrip == null)
                return;

            OpenAnalyzedSourceFilesFillDropDown((ToolStripDropDownItem)toolStrip);
        }

        private void OpenAnalyzedSourceFilesFillDropDown(ToolStripDropDownItem dropDown)
        {
            // get data for drop down item from EVBENORErrorList
            var selectedRows = EVBENORErrorList.SelectedDataRows;
            // The list is rebuilt only when exactly one row is selected. With zero or several rows
            // the items are left as they are, and the DropDownClosed handler has already emptied
            // them.
            if (selectedRows.Length == 1)
            {
                var dataRow = (DataRowView)selectedRows.First();
                if (dataRow == null)
                    return;

                // Column 17 of the row holds the analyzed file names as one '*'-separated string.
                // A DBNull or non-string value leaves the drop-down untouched.
                var analyzedFileNamesCell = dataRow.Row.ItemArray[17];

                if (analyzedFileNamesCell is DBNull || !(analyzedFileNamesCell is string))
                    return;

                var analyzedFileNames = (string)analyzedFileNamesCell;

                // Old items are removed here so that opening the drop-down again does not add a
                // second copy of each entry.
                dropDown.DropDownItems.Clear();
                var itemList = new List<ToolStripMenuItem>();
                var projectGroupDirectory = ProcessingEngine.PluginInstance.GetProjectGroupDirectory();

                foreach (var analyzedFileName in analyzedFileNames.Split('*'))
                {
                    // Each stored name is resolved against the project group directory. A null
                    // result becomes an empty string, which gives an item with empty text.
                    var fileName = SettingsManager.Instance.Settings.TransformPathToAbsolute(analyzedFileName, projectGroupDirectory) ?? string.Empty;

                    // The fourth argument sets the item's Name to the full path, while the visible
                    // text is only the file name. For example, "src\a.cs*b.cs" produces two items,
                    // "a.cs" and "b.cs", each named with its absolute path.
                    itemList.Add(new ToolStripMenuItem(System.IO.Path.GetFileName(fileName), null, null, fileName));
                }

                if (itemList.Count > 0)
                {
                    dropDown.DropDownItems.AddRange(itemList.ToArray());
                }
            }
        }

        private void toolStripButtonOpenAnalyzedSourceFiles_DropDownClosed(object sender, EventArgs e)
        {
            var toolStrip = sender as ToolStripDropDownButton;
            if(toolStrip != null)
                toolStrip.DropDownItems.Clear();
        }

        private void toolStripButtonOpenAnalyzedSourceFiles_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // The clicked item's Name is the absolute path stored when the drop-down was filled.
            ProcessingEngine.Instance.OpenRelativePathAndPerformNavigation(e.ClickedItem.Name);
        }

        private void openAnalyzedSourceFilesMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            ProcessingEngine.Instance.OpenRelativePathAndPerformNavigation(e.ClickedItem.Name);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Owned resources are released only on an explicit Dispose. A finalizer call skips
            // them and goes straight to the base class.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                if (_plogController != null)
                {
                    _plogController.Dispose();
                }

                if (tray_EVBENOR != null)
                {
                    tray_EVBENOR.Dispose();
                }

                if (lastScrollTimer != null)
                {
                    lastScrollTimer.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
