/*
 * Declares the nested menu items and small types of the error list's suppress-file menus. Each
 * SuppressFileToolStripMenuItem stands for one suppress file by full path, with a check state
 * restored from a caller's dictionary. A "process all" item flips the check state of its sibling
 * file items as a group and rebuilds its own caption through a caller-supplied prefix function.
 * The primary variant does the same but only over items whose file is marked primary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Media;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Settings;
using Newtonsoft.Json;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Suppression;
using EvbenorReportsLibrary.AnalyzerReport.Enums;
using SourceGrid;
using System.Collections;
using System.Diagnostics;
using Microsoft.VisualStudio;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
	public partial class DynamicErrorListControl : UserControl
	{
        private class SuppressFileToolStripMenuItem : ToolStripMenuItem
        {
            public readonly string FullAbsolutePathToSuppressFile;
            public readonly bool IsPrimarySuppressFile;

            public SuppressFileToolStripMenuItem(string suppressFilePath, Dictionary<string, bool> checkedBackupField, bool checkedOnItemClick, bool defaultCheckedValue)
            {
                bool _;
                // Only the primary flag is used; the second output of the cache lookup is
                // discarded.
                IsPrimarySuppressFile = SuppressionUtils.GetIsPrimarySuppressFileFromCache(suppressFilePath, out _);

                // Shows the bare file name, for example "C:\x\main.suppress" becomes "main
                // (primary)" when primary or "main" otherwise.
                Text = Path.GetFileNameWithoutExtension(suppressFilePath) + (IsPrimarySuppressFile ? " (primary)" : string.Empty);
                FullAbsolutePathToSuppressFile = suppressFilePath;
                // Name and tooltip keep the full path, while Text shows only the short name.
                Name = suppressFilePath;
                ToolTipText = suppressFilePath;

                // A saved state keyed by full path wins; a missing key or a null dictionary falls
                // back to defaultCheckedValue.
                if (checkedBackupField != null)
                {
                    Checked = checkedBackupField.TryGetValue(suppressFilePath, out var res) ? res : defaultCheckedValue;
                }
                else
                {
                    Checked = defaultCheckedValue;
                }
                CheckOnClick = checkedOnItemClick;
            }
        }


        private class SuppressFileToolStripMenuItemProcessAllToSuppressFiles : ToolStripMenuItem
        {
            protected readonly Func<ToolStripItemCollection, string> _getProcessAllItemTextPrefix;
            protected readonly ToolStripItemCollection _dropDownItems;

            protected virtual string GetTextPostfix()
            {
                return " all suppress files from list";
            }

            protected virtual IEnumerable<SuppressFileToolStripMenuItem> GetSuppressFileToolStripMenuItemDropDownItems()
            {
                return _dropDownItems.OfType<SuppressFileToolStripMenuItem>();
            }

            public SuppressFileToolStripMenuItemProcessAllToSuppressFiles(Func<ToolStripItemCollection, string> getProcessAllItemTextPrefix, ToolStripItemCollection dropDownItems, bool needCheckOrUnckeckAllItems)
            {
                CheckOnClick = false;
                Name = "ProcessAllSuppressFilesItem";
                _getProcessAllItemTextPrefix = getProcessAllItemTextPrefix;
                _dropDownItems = dropDownItems;
                // GetTextPostfix is virtual and runs here, inside the base constructor, so an
                // override in a subclass must not depend on that subclass's own constructor having
                // run.
                Text = _getProcessAllItemTextPrefix.Invoke(_dropDownItems) + GetTextPostfix();
                ToolTipText = Text;

                // Without this flag the item only shows its caption and clicking it changes
                // nothing.
                if (needCheckOrUnckeckAllItems)
                {
                    Click += ClickOnItem;
                }
            }

            protected void ClickOnItem(object sender, EventArgs eventArgs)
            {
                var items = GetSuppressFileToolStripMenuItemDropDownItems().ToList();

                // If every item is checked, all get unchecked; otherwise all get checked. With 3
                // items and 2 checked, all 3 end up checked. An empty list gives false and the
                // loop does nothing.
                var areAllItemsChecked = items.Count > 0 && items.All(item => item.Checked);
                foreach (var item in items)
                {
                    item.Checked = !areAllItemsChecked;
                }
                // The caption is rebuilt after the change so the prefix function sees the new
                // check states.
                Text = _getProcessAllItemTextPrefix.Invoke(_dropDownItems) + GetTextPostfix();
                ToolTipText = Text;
            }
        }

        private class SuppressFileToolStripMenuItemProcessAllToPrimarySuppressFiles : SuppressFileToolStripMenuItemProcessAllToSuppressFiles
        {
            protected override string GetTextPostfix()
            {
                return " all primary suppress files from list";
            }

            protected override IEnumerable<SuppressFileToolStripMenuItem> GetSuppressFileToolStripMenuItemDropDownItems()
            {
                // Narrows the base selection to primary files, so the group toggle ignores
                // non-primary items.
                return base.GetSuppressFileToolStripMenuItemDropDownItems().Where(item => item.IsPrimarySuppressFile).ToList();
            }

            public SuppressFileToolStripMenuItemProcessAllToPrimarySuppressFiles(Func<ToolStripItemCollection, string> getProcessAllItemTextPrefix, ToolStripItemCollection dropDownItems, bool needCheckOrUnckeckAllItems) 
                : base(getProcessAllItemTextPrefix, dropDownItems, needCheckOrUnckeckAllItems)
            {
            }
        }
        private delegate void UpdatePVSErrorList_Delegate(List<ErrorInfo> items, System.Drawing.Drawing2D.FillMode mode);

		private enum SuppressionAction
		{
			AddToSuppress,
			RemoveFromSuppress,
			MoveToSuppress
		}

        private enum SuppressStatus
        {
            Success,
            UnSuccess,
            NotSuppressedInAnyPrimarySuppressFileInProject
        }
	}
}
