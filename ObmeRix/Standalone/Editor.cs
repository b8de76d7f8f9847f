/*
 * A Scintilla editor control hosted in an EditorPage, with a context menu for editing, folding,
 * bookmarks and dependency-based code navigation. Bookmarks are marker 3, toggled from margin 1 or
 * the menu. The next and previous menu items only raise events, while NextMarker and
 * PreviousMarker search for the marker, unfold its line and move the caret there. Find references,
 * find definitions and open include run DependencyManager lookups on background tasks while the
 * parent MDI form shows progress. The menu shows those items only when dependencies are loaded and
 * the caret line holds a usable symbol or an #include. The line-number margin is resized whenever
 * the line count or the zoom changes.
 */
#pragma warning disable S3881  // due to the dispose pattern
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using ScintillaNET;
using ScintillaNET.FindReplaceDialog.FindReplace;
using ScintillaNET.FindReplaceDialog.GoTo;
using Line = ScintillaNET.Line;
using Task = System.Threading.Tasks.Task;
using System.IO;
using System.Threading;
using EVBENOR_Studio;
using BelraVex.ObmeRix.DependencyManagement;

namespace BelraVex.ObmeRix.Standalone {
    public class Editor : Scintilla {
        readonly ToolStripItem undo;
        readonly ToolStripItem redo;

        readonly ToolStripItem cut;
        readonly ToolStripItem copy;
        readonly ToolStripItem paste;
        readonly ToolStripItem delete;
        readonly ToolStripItem findRefs;
        readonly ToolStripItem findDefs;
        readonly ToolStripItem openInclude;
        readonly ToolStripItem separatorForCodeSearh;

        /// <summary>
        /// Decides key routing: while this page floats, command keys are handed to the parent MDI
        /// form.
        /// </summary>
        private readonly EditorPage parentWindow;

        private readonly Lazy<FindReplace> _findReplace;
        public Lazy<FindReplace> FindReplace { get { return _findReplace; }}

        private readonly Lazy<GoToDialog> _gotoDialog;
        public Lazy<GoToDialog> GoTo { get { return _gotoDialog; } }

        public string FileName { get; set; }
        public const int SCI_FINDCOLUMN = 2456;

        /// <summary>
        /// Margin 1 takes bookmark clicks and marker 3 draws bookmarks, so the mask bit tested
        /// against MarkerGet is 1 &lt;&lt; 3 = 8.
        /// </summary>
        public const int BOOKMARK_MARGIN = 1;
        public const int BOOKMARK_MARKER = 3;

        public Editor(EditorPage parentToolWindow) {
            this.parentWindow = parentToolWindow;
            this.ContextMenuStrip = new ContextMenuStrip();

            undo = ContextMenuStrip.Items.Add("Undo");
            undo.Click += new EventHandler(undo_Click);
            redo = ContextMenuStrip.Items.Add("Redo");
            redo.Click += new EventHandler(redo_Click);

            ContextMenuStrip.Items.Add("-");
            cut = ContextMenuStrip.Items.Add("Cut");
            cut.Click += new EventHandler(cut_Click);
            copy = ContextMenuStrip.Items.Add("Copy");
            copy.Click += new EventHandler(copy_Click);
            paste = ContextMenuStrip.Items.Add("Paste");
            paste.Click += new EventHandler(paste_Click);
            delete = ContextMenuStrip.Items.Add("Delete");
            delete.Click += new EventHandler(delete_Click);

            ContextMenuStrip.Items.Add("-");
            ContextMenuStrip.Items.Add("Select all").Click += new EventHandler(selectAll_Click);

            ContextMenuStrip.Items.Add("-");
            ContextMenuStrip.Items.Add("Fold all").Click += new EventHandler(foldAll_Click);
            ContextMenuStrip.Items.Add("Unfold all").Click += new EventHandler(unfoldAll_Click);

            ContextMenuStrip.Items.Add("-");
            findRefs = ContextMenuStrip.Items.Add("Find references of symbol");
            findDefs = ContextMenuStrip.Items.Add("Find Class/Macro definitions for symbol");
            openInclude = ContextMenuStrip.Items.Add("Open included file");
            openInclude.Image = Resources.Icon_Copy;
            openInclude.Click += openInclude_Click;
            findRefs.Image = Resources.icoZoom;
            findRefs.Click += findRefs_Click;
            // Both search items share one handler, which tells them apart by comparing sender with
            // each item.
            findDefs.Click += findRefs_Click;
            separatorForCodeSearh = ContextMenuStrip.Items.Add("-");

            ContextMenuStrip.Items.Add("Toggle bookmark").Click += new EventHandler(toggle_Click);
            ContextMenuStrip.Items.Add("Next bookmark").Click += new EventHandler(next_Click);
            ContextMenuStrip.Items.Add("Previous bookmark").Click += new EventHandler(prev_Click);

            ContextMenuStrip.Opened += ContextMenuStrip_Opened;
            
            // Undo, redo and clipboard items are enabled or disabled as content and selection
            // change, not when the menu opens.
            UpdateUI += UIUpdated;
            
            MarginClick += MarginClicked;

            // The dialogs are built on first access of Value only.
            _findReplace = new Lazy<FindReplace>(() => new FindReplace(this));
            _gotoDialog = new Lazy<GoToDialog>(() => new GoToDialog(this));
        }
        
        /// <summary>
        /// While the parent page is floating in its own window, keys go to the main form's
        /// InvokeProcessCmdKey instead of the editor's own handling.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
            if (parentWindow.DockState != DockState.Float)
                return base.ProcessCmdKey(ref msg, keyData);
            else
                return StandaloneTool.ParentMDIForm.InvokeProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Only clicks in the bookmark margin act. The clicked line is found from the position, and
        /// its marker bit 8 decides whether to delete or add the bookmark.
        /// </summary>
        private void MarginClicked(object sender, MarginClickEventArgs e) {
            if (e.Margin == BOOKMARK_MARGIN) {
                var line = Lines[LineFromPosition(e.Position)];
                uint Bmask = 1u << BOOKMARK_MARKER;
                if ((line.MarkerGet() & Bmask) != 0)
                    line.MarkerDelete(BOOKMARK_MARKER);
                else
                    line.MarkerAdd(BOOKMARK_MARKER);
            }
        }

        public event EventHandler NextBookmarkClick;
        public event EventHandler PreviousBookmarkClick;
        /// <summary>
        /// With expanding true, every expanded fold header is toggled, folding all; with false,
        /// every collapsed header is toggled, unfolding all. Only headers whose Expanded equals the
        /// argument are touched.
        /// </summary>
        public void Collapse(bool expanding = true) {
            // Styles the whole text first so fold levels and header flags are current for every
            // line before they are read.
            Colorize(0, TextLength);

            foreach (Line line in Lines) {
                if (line.FoldLevelFlags.HasFlag(FoldLevelFlags.Header) && line.Expanded == expanding)
                    line.ToggleFold();
            }
        }

        public void ToggleMarker() {
            // Does nothing when clamping CurrentLine to the valid line range would change it.
            var rng = CurrentLine.Clamp(0, Lines.Count - 1);
            if (rng != CurrentLine)
                return;

            var line = Lines[CurrentLine];
            uint Bmask = 1u << BOOKMARK_MARKER;
            if ((line.MarkerGet() & Bmask) != 0)
                line.MarkerDelete(BOOKMARK_MARKER);
            else
                line.MarkerAdd(BOOKMARK_MARKER);
        }
        public bool PreviousMarker(bool fromEnd = false) {
            var rng = CurrentLine.Clamp(0, Lines.Count - 1);
            if (rng != CurrentLine)
                return false;

            // Searches backward from the line above the caret, or from the last line when fromEnd
            // is set. MarkerPrevious yields a negative index when nothing is found, which the
            // range check then rejects and which leads to a false result.
            var bookmarkLine = fromEnd ? Lines.Last() : Lines[CurrentLine - 1];

            uint Bmask = 1u << BOOKMARK_MARKER;
            var prevBookmark = bookmarkLine.MarkerPrevious(Bmask);
            if (prevBookmark.Clamp(0, Lines.Count - 1) == prevBookmark) {
                var line = Lines[prevBookmark];
                // The target may sit inside a collapsed fold, so its fold parents are expanded
                // before Goto moves the caret.
                UnfoldAtLine(prevBookmark);
                line.Goto();

                return true;
            }

            return false;
        }
        public bool NextMarker(bool fromBeginning = false) {
            var rng = CurrentLine.Clamp(0, Lines.Count - 1);
            if (rng != CurrentLine)
                return false;

            // Searches forward from the line below the caret, or from the first line when
            // fromBeginning is set. A result outside the line range means no bookmark, and false
            // is returned.
            var bookmarkLine = fromBeginning ? Lines.First() : Lines[CurrentLine + 1];
            uint Bmask = 1u << BOOKMARK_MARKER;
            var nextBookmark = bookmarkLine.MarkerNext(Bmask);
            if (nextBookmark.Clamp(0, Lines.Count - 1) == nextBookmark) {
                var line = Lines[nextBookmark];
                UnfoldAtLine(nextBookmark);
                line.Goto();

                return true;
            }

            return false;
        }

        /// <summary>
        /// The menu's bookmark navigation only raises these events, and does nothing when nobody
        /// has subscribed.
        /// </summary>
        void prev_Click(object sender, EventArgs e) {
            if (PreviousBookmarkClick != null)
                PreviousBookmarkClick(sender, e);
        }
        void next_Click(object sender, EventArgs e) {
            if (NextBookmarkClick != null)
                NextBookmarkClick(sender, e);
        }
        void toggle_Click(object sender, EventArgs e) {
            ToggleMarker();
        }

        void unfoldAll_Click(object sender, EventArgs e) {
            Collapse(false);
        }
        void foldAll_Click(object sender, EventArgs e) {
            Collapse();
        }

        void selectAll_Click(object sender, EventArgs e) {
            SelectAll();
        }
        void delete_Click(object sender, EventArgs e) {
            Clear();
        }
        void paste_Click(object sender, EventArgs e) {
            if (CanPaste)
                Paste();
        }
        void copy_Click(object sender, EventArgs e) {
            if (SelectionStart != SelectionEnd)
                Copy();
        }
        void cut_Click(object sender, EventArgs e) {
            if (SelectionStart != SelectionEnd)
                Cut();
        }

        void redo_Click(object sender, EventArgs e) {
            if (CanRedo)
                Redo();
        }

        void undo_Click(object sender, EventArgs e) {
            if (CanUndo)
                Undo();
        }

        /// <summary>
        /// Takes the word at the caret unless it is blank or starts with a digit or '#'. Otherwise
        /// an empty string comes back, which callers treat as no symbol.
        /// </summary>
        string GetCppSymbolAtCurrentPosition() {
            string foundSymbol = GetWordFromPosition(CurrentPosition);
            if ( !String.IsNullOrWhiteSpace(foundSymbol) 
                 && !Char.IsDigit(foundSymbol[0]) 
                 && foundSymbol[0] != '#')
                return foundSymbol;

            return string.Empty;
        }

        /// <summary>
        /// Holds the source of the most recently started search; the progress display's cancel
        /// callback reaches it through CancelReferenceSearch.
        /// </summary>
        CancellationTokenSource cancelReferenceSearch;
        void CancelReferenceSearch() {
            cancelReferenceSearch.Cancel();
        }
        /// <summary>
        /// Disables both search items, shows cancellable progress and creates a results window. It
        /// runs the DependencyManager lookup for the clicked item on a worker task, and after
        /// awaiting it reports when the file was not suitable for the search.
        /// </summary>
        private async void findRefs_Click(object sender, EventArgs e) {
            try {
                string symbol = GetCppSymbolAtCurrentPosition();
                if (string.IsNullOrEmpty(symbol))
                    return;
                findRefs.Enabled = false;
                findDefs.Enabled = false;
                var parentDisplayAction = StandaloneTool.ParentMDIForm;
                parentDisplayAction.DisplayContiniousProgressAction(true, "Searching for symbol occurrences...", CancelReferenceSearch);
                // The window title embeds the symbol, e.g. Results: 'Foo'.
                var winRes = new ResultsListboxWindow("Results: '" + symbol + "'");
                {
                    //Weird but might help resolve problems with cross-thread access to UI members
                    var handle = winRes.Handle;
                }
                // The results window stays hidden until results arrive; each list change shows it
                // again while it is hidden.
                winRes.Results.ListChanged += delegate (object sender1, ListChangedEventArgs e1)
                {
                    if (winRes.IsHidden) {
                        winRes.Show(parentWindow.DockPanel);
                    }
                };
                // Each search gets its own token source, and closing its results window cancels
                // that one. The progress cancel instead targets whichever source is stored in
                // cancelReferenceSearch at that moment.
                var curTokenSource = new CancellationTokenSource();
                cancelReferenceSearch = curTokenSource;
                winRes.FormClosing += (object sender2, FormClosingEventArgs e2) => { curTokenSource.Cancel(); };
                bool isSearchingRelevantFile = false;
                // The lookup runs off the UI thread and fills winRes.Results. Its boolean result
                // tells whether the file was accepted for dependency search.
                System.Action action = () => {
                    if (sender == findRefs) {
                        isSearchingRelevantFile = DependencyManager.Instance.FindAllReferences(FileName, symbol, winRes.Results, cancelReferenceSearch.Token);
                    } else if (sender == findDefs) {
                        isSearchingRelevantFile = DependencyManager.Instance.FindDefinitions(FileName, symbol, winRes.Results, cancelReferenceSearch.Token);
                    }
                };
                Task task = new Task(action);
                task.Start();
                await task;
                // A false result, including when sender matched neither item, shows the
                // information message after the task ends.
                if (!isSearchingRelevantFile) {
                    Utility.InformationMessage(ResourcesIndependent.IncorrectFileForDependencySearch, parentDisplayAction.GetWindowHandle());
                }
            }
            catch (Exception ex) {
                Utility.ProcessInternalError(ex);
            }
            finally {
                // Runs even after the early return for an empty symbol, a failure or a
                // cancellation, so the items come back enabled and the progress display is turned
                // off.
                findRefs.Enabled = true;
                findDefs.Enabled = true;
                StandaloneTool.ParentMDIForm.DisplayContiniousProgressAction(false, "");
            }
        }

        private async void openInclude_Click(object sender, EventArgs e) {
          try {
            openInclude.Enabled = false;
            // Reduces the caret line to the bare name. '#include "foo/bar.h"' becomes foo/bar.h,
            // and '#include <vector>' becomes vector.
            string partialFileName = Lines[CurrentLine].Text.Trim().Substring("#include".Length).Trim().Trim(new char[] { '\"' }).TrimStart(new[] { '<' }).TrimEnd(new[] { '>' });
            StandaloneTool.ParentMDIForm.DisplayContiniousProgressAction(true, "Searching for includes...");
            string includedFilePath = null;
            // Resolving the name runs on a worker. A null or empty result ends quietly, while a
            // resolved path that does not exist shows a message.
            await Task.Run(() => includedFilePath = DependencyManager.Instance.RestoreIncludeName(FileName, partialFileName));
            if (string.IsNullOrEmpty(includedFilePath)) {
              return;
            }
            if (!File.Exists(includedFilePath)) {
              Utility.InformationMessage(string.Format(Resources.FIleDoesNotExist, includedFilePath));
              return;
            }
            StandaloneTool.instance.OpenFileInIDEAndNavigateTo(includedFilePath, 0, 0);
          }
          catch (Exception ex) {
            Utility.ProcessInternalError(ex);
          }
          finally {
            openInclude.Enabled = true;
            StandaloneTool.ParentMDIForm.DisplayContiniousProgressAction(false, "");
          }
        }

        private void ContextMenuStrip_Opened(object sender, EventArgs e) {
          try {
            // Both conditions are computed afresh on every opening, since the caret line may have
            // moved.
            bool isIdeaAndDependenciesIsNull = DependencyManager.Instance.Dependencies == null;
            bool isIncludeDirectiveUnderCursor = Lines[CurrentLine].Text.Trim().StartsWith("#include");

            // Open include shows only with loaded dependencies and an #include on the caret line.
            openInclude.Visible = (!isIdeaAndDependenciesIsNull) && (isIncludeDirectiveUnderCursor);
            string symbolAtCurrentPosition = GetCppSymbolAtCurrentPosition();
            // The search items need loaded dependencies, a caret line that is not an #include, and
            // a non-empty symbol that is not a C++ keyword.
            findDefs.Visible = findRefs.Visible = (!isIdeaAndDependenciesIsNull)
                                               && (!isIncludeDirectiveUnderCursor)
                                               && (!string.IsNullOrEmpty(symbolAtCurrentPosition))
                                               && (!CppKeyWords.Keywords.Contains(symbolAtCurrentPosition));
            // The separator shows only when at least one code-search item is visible, so no bare
            // divider is left.
            separatorForCodeSearh.Visible = openInclude.Visible || findRefs.Visible || findDefs.Visible;
          } catch (Exception ex) {
            Utility.ProcessInternalError(ex);
          }
        }

        /// <summary>
        /// Zoom changes text width without changing the line count, so refresh bypasses the
        /// cached-count check.
        /// </summary>
        protected override void OnZoomChanged(EventArgs e) {
            base.OnZoomChanged(e);
            AdjustLineNumbersWidth(refresh: true);
        }
        

        /// <summary>
        /// Content changes refresh undo/redo and the line-number width; selection changes refresh
        /// the clipboard items. One update can carry both flags.
        /// </summary>
        private void UIUpdated(object sender, UpdateUIEventArgs e) {
            if (e.Change.HasFlag(UpdateChange.Content)) {
                undo.Enabled = CanUndo;
                redo.Enabled = CanRedo;
                AdjustLineNumbersWidth();
            }
            if (e.Change.HasFlag(UpdateChange.Selection)) {
                // Copy, cut and delete need a non-empty selection.
                copy.Enabled = cut.Enabled = delete.Enabled = SelectedText.Length > 0;
                paste.Enabled = CanPaste;
            }
        }

        /// <summary>
        /// Starts at -1 so the first measurement always runs.
        /// </summary>
        private int last_measure_lines = -1;
        private int lineNumbers_padding = 3;

        /// <summary>
        /// A margin width of 0 means line numbers are off, and it is left at 0. Otherwise the width
        /// is the pixel width of the line count drawn in the line-number style plus 3 px. For
        /// example, 1000 lines measures the text 1000, so the margin fits every number up to that
        /// count.
        /// </summary>
        public void AdjustLineNumbersWidth(bool refresh = false) {
            if(Margins[0].Width == 0)
                return;

            var cur_lines_count = Lines.Count;
            if (cur_lines_count != last_measure_lines || refresh) {
                last_measure_lines = cur_lines_count;
                Margins[0].Width = TextWidth(Styles[ScintillaNET.Style.LineNumber].Index, cur_lines_count.ToString()) + lineNumbers_padding;
            }
        }

        /// <summary>
        /// Walks up from the line's fold parent, expanding each collapsed ancestor. It stops at the
        /// first already expanded one, at a null line, or at once for a line index outside the
        /// range.
        /// </summary>
        public void UnfoldAtLine(int line) {
            if (line.Clamp(0, Lines.Count - 1) != line)
                return;
            var l = Lines[Lines[line].FoldParent];
            while (l != null && !l.Expanded) {
                l.ToggleFold();
                l = Lines[l.FoldParent];
            }
        }

        private readonly object _locker = new object();
        private bool disposed = false;

        /// <summary>
        /// The lock and flag make repeated or concurrent calls run the body once. Menu items and
        /// the token source are disposed only when disposing is true, before the base control is
        /// released.
        /// </summary>
        protected override void Dispose(bool disposing) {
          lock (_locker) {
            if (disposed) {
              return;
            }
            if (disposing) {
              undo.Dispose();
              redo.Dispose();

              cut.Dispose();
              copy.Dispose();
              paste.Dispose();
              delete.Dispose();
              findRefs.Dispose();
              findDefs.Dispose();
              openInclude.Dispose();
              separatorForCodeSearh.Dispose();

              if (cancelReferenceSearch != null) {
                cancelReferenceSearch.Dispose();
              }
            }
            base.Dispose(disposing);
            disposed = true;
          }
        }
    }
}
#pragma warning restore S3881
