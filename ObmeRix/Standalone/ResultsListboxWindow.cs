/*
 * A dockable window lists find results and opens the chosen one in the editor. The results live in
 * a list held by the window, and a list box is bound to that list as its data source.
 * Double-clicking an entry, ShowNextItem and ShowPrevItem all end in ShowSelected. ShowSelected
 * has StandaloneTool open the result's file at its line and column. If the active page is an
 * EditorPage for that same file, it then selects the matched text. With HideOnClose set, closing
 * only hides the window, so the list survives.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using BelraVex.ObmeRix.UI;
using ScintillaNET.FindReplaceDialog;

namespace BelraVex.ObmeRix.Standalone
{
    public class ResultsListboxWindow : DockContent
    {
        /// <summary>
        /// Results exposes this same instance and has no setter, so the list box stays bound to one
        /// list for the window's whole lifetime.
        /// </summary>
        SynchronizedBindingList<FindResult> results = new SynchronizedBindingList<FindResult>();
        public SynchronizedBindingList<FindResult> Results
		{
            get { return results; }
		}

        /// <summary>
        /// The getter passes through the list box's own index, which is -1 when nothing is
        /// selected; the navigation methods test for that value.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return ResultsListbox.SelectedIndex;
            }
            set
            {
                // Out-of-range values are ignored, so callers can set an index without first
                // checking the item count.
                if (value >= 0 && value < ResultsListbox.Items.Count)
                {
                    ResultsListbox.SelectedIndex = value;
                }
            }
        }

        public ListBox ListControl
        {
            get
            {
                return ResultsListbox;
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the list box already exists when
        /// the constructor sets it up.
        /// </summary>
        ListBox ResultsListbox = new ListBox();

        public ResultsListboxWindow(string caption)
        {
            this.DockAreas = DockAreas.DockBottom | DockAreas.DockTop | DockAreas.DockLeft | DockAreas.DockRight | DockAreas.Float;
            this.ShowHint = DockState.DockBottom;
            this.Icon = Icon.FromHandle(Resources.icoZoom.GetHicon());

            // Each FindResult is shown through its DisplayResult property.
            ResultsListbox.DisplayMember = @"DisplayResult";
            ResultsListbox.DataSource = results;
            ResultsListbox.Dock = DockStyle.Fill;
            ResultsListbox.DoubleClick += new EventHandler(this.lstResults_DoubleClick);
            this.Controls.Add(ResultsListbox);

            // If Consolas is missing, the FontFamily constructor throws ArgumentException and the
            // generic monospace family stays. Style, character set and units are copied from the
            // main form's font.
            System.Drawing.FontFamily ff = System.Drawing.FontFamily.GenericMonospace;
            try
            {
                ff = new System.Drawing.FontFamily("Consolas");
            }
            catch (ArgumentException)
            {
                // Default fallback anyway
            }
            this.Font = ControlStyleUtils.CreateFont(new ControlStyleUtils.FontSettings
            {
                Family = ff,
                Size = 9.1f,
                Style = StandaloneTool.ParentMDIForm.Font.Style,
                GDICharSet = StandaloneTool.ParentMDIForm.Font.GdiCharSet,
                Units = StandaloneTool.ParentMDIForm.Font.Unit
            });

            ContextMenuStrip cMenu = new ContextMenuStrip();
            cMenu.Items.Add("Close");
            cMenu.Items[0].Click += this.menuClose_Click;
            this.TabPageContextMenuStrip = cMenu;

            this.Text = caption;
        }
		
		void menuClose_Click(object sender, EventArgs e)
		{
			if(this.HideOnClose)
				this.Hide();
			else
				this.Close();
		}
		
		void lstResults_DoubleClick(object sender,EventArgs e)
        {
            this.ShowSelected();
		}

        public void ShowNextItem()
        {
            // Moving past the last item, or having no selection, wraps round to the first.
            if (this.SelectedIndex == -1 || this.SelectedIndex == (this.Results.Count - 1))
            {
                this.SelectedIndex = 0;
            }
            else
            {
                // With three results and index 2 selected, the next call wraps to 0. With an empty
                // list, both branches set an index the setter ignores, so ShowSelected sees -1 and
                // returns.
                this.SelectedIndex += 1;
            }

            if (this.IsHidden && this.DockPanel != null)
            {
                this.Show(this.DockPanel);
            }

            this.Activate();
            this.ShowSelected();
        }

        public void ShowPrevItem()
        {
            // Moving back from the first item, or having no selection, wraps round to the last.
            if (this.SelectedIndex == -1 || this.SelectedIndex == 0)
            {
                // With an empty list, this sets -1, which the setter ignores.
                this.SelectedIndex = this.Results.Count - 1;
            }
            else
            {
                this.SelectedIndex -= 1;
            }

            if (this.IsHidden)
            {
                this.Show(this.DockPanel);
            }

            this.Activate();
            this.ShowSelected();
        }

        public void ShowSelected()
        {
            if(ResultsListbox.SelectedIndex == -1)
                return;

            FindResult selected;

            // Indexing results directly is valid because the list box is bound to this list, so
            // its indexes match the list's indexes.
            selected = results[ResultsListbox.SelectedIndex];
            StandaloneTool.instance.OpenFileInIDEAndNavigateTo(selected.Filename, selected.StartingLine, selected.StartingColumn, true, null);

            // The selection is refined only when the page now active holds the same file, compared
            // as exact strings.
            if(StandaloneTool.ParentMDIForm.ActiveDocument is EditorPage)
            {
                EditorPage currentPage = StandaloneTool.ParentMDIForm.ActiveDocument as EditorPage;
                if(currentPage.Filename == selected.Filename)
                {
                    // Lines is zero-based, so StartingLine must be smaller than the line count to
                    // be indexed safely here.
                    if(selected.StartingLine < currentPage.Editor.Lines.Count)
                    {
                        ScintillaNET.Line currentLine = currentPage.Editor.Lines[selected.StartingLine];

                        // The search is confined to the result's own line, from its start position
                        // to its end position.
                        FindReplaceDialog.CharacterRange SearchRange = new FindReplaceDialog.CharacterRange(currentLine.Position, currentLine.EndPosition);
                        FindReplaceDialog.CharacterRange FoundRange = currentPage.Editor.FindReplace.Value.Find(SearchRange, selected.OrigSearchString);
                        // An empty range means the search text was not found on that line, and the
                        // selection falls back to the stored columns.
                        if(FoundRange.cpMin != FoundRange.cpMax)
                        {
                            currentPage.Editor.SelectionStart = FoundRange.cpMin;
                            currentPage.Editor.SelectionEnd = FoundRange.cpMax;
                            return;
                        }
                    }

                    // Message 2456 is SCI_FINDCOLUMN, which converts a line and column into a
                    // document position and takes tab width into account.
                    currentPage.Editor.SelectionStart = currentPage.Editor.DirectMessage(2456, new IntPtr(selected.StartingLine), new IntPtr(selected.StartingColumn)).ToInt32();
                    // Both ends use StartingLine, so the fallback selection never spans lines.
                    currentPage.Editor.SelectionEnd = currentPage.Editor.DirectMessage(2456, new IntPtr(selected.StartingLine), new IntPtr(selected.EndingColumn)).ToInt32();
                }
            }
        }

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);
			// With HideOnClose set, closing only hides the window, so its result list survives.
			if(this.HideOnClose)
            {
				e.Cancel = true;
                this.Hide();
			}
		}

		// After a close or float action, bring the main MDI form back into focus
		protected override void OnDockStateChanged(EventArgs e)
		{
			base.OnDockStateChanged(e);
			if (this.DockState != DockState.Float && this.DockState != DockState.Unknown)
			{
				StandaloneTool.ParentMDIForm.BringToFront();
			}
		}

        readonly object _locker = new object();
        bool disposed;

        /// <summary>
        /// As in the other pages, the lock and the disposed flag make a repeated Dispose return
        /// early.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            lock (_locker)
            {
                if (disposed)
                {
                    return;
                }

                if (disposing)
                {
                    // The list box is disposed only on the disposing path, not during
                    // finalization.
                    ResultsListbox.Dispose();
                }

                base.Dispose(disposing);
                disposed = true;
            }
        }
    }
}
