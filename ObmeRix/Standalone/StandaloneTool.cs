using BelraVex.ObmeRix.Analyzer.Integration;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.UI;
using BelraVex.ObmeRix.UI.DynamicErrorList;
using ScintillaNET;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using WeifenLuo.WinFormsUI.Docking;

namespace BelraVex.ObmeRix.Standalone
{
	public class StandaloneTool : IObmeRixPlugin
	{
		/// <summary>
		/// Creating this instance runs the private constructor, so the plugin registration has
		/// happened by the time this field is first read.
		/// </summary>
		public static StandaloneTool instance = new StandaloneTool();
		OptionsDialog optionsDialog;

        /// <summary>
        /// Main window that the status-bar, tab and dialog calls go through; only the two open
        /// methods check it for null, so it must be set before the others run.
        /// </summary>
        public static FormMain ParentMDIForm { get; set; }

		/// <summary>
		/// Tab count at which CanAddOpenedTab closes an existing tab before it lets a new one open.
		/// </summary>
		public const int MAX_OPENED_TABS = 100;
        /// <summary>
        /// The prefixes keep file tabs and URL tabs apart in the one dictionary, for example
        /// "File:" + path versus "URL:" + address.
        /// </summary>
        private string fileTabMark = "File:";
        private string urlTabMark = "URL:";
        /// <summary>
        /// Open editor and browser tabs by prefixed key; opening, renaming, URL changes, closing
        /// and eviction all update it.
        /// </summary>
        private Dictionary<string, DockContent> _openedTabs = new Dictionary<string, DockContent>();
        /// <summary>
        /// Empty means no suppress file: GetSuppressPaths and GetSuppressFilePathsForProject then
        /// return empty lists.
        /// </summary>
        private string _suppressFilePath = string.Empty;
        /// <summary>
        /// Handed on unchanged to each service session that GetAnalyzerServiceSession creates.
        /// </summary>
        private string _evbenorConfigPath = string.Empty;

		// Made on first use: the client holds its WPF dialogs, and a runtime without WPF (Mono) cannot
		// load it, so making it with the tool would stop the viewer from starting.
		private CLMonitoringUIClient _monitoringClient;
		public CLMonitoringUIClient MonitoringClient => _monitoringClient ?? (_monitoringClient = new CLMonitoringUIClient());

        /// <summary>
        /// Returns the live dictionary, not a copy, so callers see and can change the same entries.
        /// </summary>
        public Dictionary<string, DockContent> OpenedTabs
        {
            get { return _openedTabs; }
        }

		/// <summary>
		/// Private, so the static instance is the only one; it registers with ProcessingEngine
		/// before the options dialog is built.
		/// </summary>
		StandaloneTool()
		{
			ProcessingEngine.PluginInstance = this;
            optionsDialog = new OptionsDialog();
		}

        /// <summary>
        /// Returns true when another tab may open. Below the cap it does nothing; at the cap it
        /// closes one tab and forgets its key, or it returns false if the user cancels on a
        /// modified page.
        /// </summary>
        private bool CanAddOpenedTab(string fileName)
        {
            if (_openedTabs.Count >= MAX_OPENED_TABS)
            {
                // Only DocumentBase tabs take part, keyed by their last activation time so that
                // the list below sorts them from oldest to newest.
                var opendedPages = _openedTabs
                    .Where(kvp => kvp.Value is DocumentBase)
                    .ToDictionary(ks => ((DocumentBase)ks.Value).WhenActivated, vs => Tuple.Create(vs.Key, vs.Value));

                // SortedList orders by ascending time, so the first entry is the tab activated
                // longest ago.
                var sorted = new SortedList<DateTime, Tuple<string, DockContent>>(opendedPages);

                // && binds tighter than ||, so this picks the oldest tab that is either an
                // unmodified editor page or any browser page.
                var firstUnmodified = sorted.FirstOrDefault(
                    tot => tot.Value.Item2 is EditorPage && !((EditorPage)tot.Value.Item2).Modified ||
                    tot.Value.Item2 is BrowserPage);

                // When nothing matches, FirstOrDefault gives a default pair whose Value is null,
                // and the oldest editor page, which must then be modified, is used instead.
                // Example: if the three oldest tabs are a modified editor, an unmodified editor
                // and a browser, the second is closed without a prompt.
                var document = firstUnmodified.Value ?? sorted.First(tot => tot.Value.Item2 is EditorPage).Value;

                // Activated first, so that the page shown is the one the prompt below names.
                document.Item2.Activate();
                if (document.Item2 is EditorPage && ((EditorPage)document.Item2).Modified)
                {
                    EditorPage page = (EditorPage)document.Item2;
                    // Yes saves the page. No undoes every edit so the page closes unmodified.
                    // Cancel or any other answer keeps all tabs and refuses the new one.
                    switch (Utility.QuestionMessage2(string.Format(Resources.MaximumOpenedTabsMessage,
                        MAX_OPENED_TABS, page.Filename)))
                    {
                        case DialogResult.Yes:
                            page.Save();
                            break;
                        case DialogResult.No:
                            // Undoing until nothing is left returns the buffer to its loaded text,
                            // so the close that follows drops the edits without saving them.
                            while (page.Editor.CanUndo)
                            {
                                page.Editor.Undo();
                            }
                            break;
                        case DialogResult.Cancel:
                        default:
                            return false;
                    }
                }
                // The key is removed as well as the tab being closed, so the count falls below the
                // cap before the caller adds its tab.
                document.Item2.Close();
                _openedTabs.Remove(document.Item1);
            }
            return true;
        }

        /// <summary>
        /// Wraps the main window's handle, read on its UI thread through Invoke when the call comes
        /// from another thread; a missing or disposed form yields a wrapper around a zero handle.
        /// </summary>
        public System.Windows.Forms.IWin32Window GetParent()
        {
            IntPtr mdiHwnd = IntPtr.Zero;

            if (ParentMDIForm != null && !ParentMDIForm.IsDisposed)
            {
                if (ParentMDIForm.InvokeRequired)
                {
                    ParentMDIForm.Invoke(new Action(() =>
                    {
                        mdiHwnd = ParentMDIForm.Handle;
                    }
                       ));
                }
                else
                {
                    mdiHwnd = ParentMDIForm.Handle;
                }
            }


            var window = new NativeWindowWrapper(mdiHwnd);
            return window;
        }

		public string GetIDEIdentity()
		{
			return "Standalone";
		}

        /// <summary>
        /// A null or empty path leaves the viewer with no suppress file.
        /// </summary>
        public void SetSuppressFilePath(string suppressFilePath)
        {
            this._suppressFilePath = suppressFilePath;
        }

        public void SetEvbenorConfigPath(string evbenorConfigPath)
        {
            this._evbenorConfigPath = evbenorConfigPath;
        }

		public string GetCppLanguageStyle(PreprocessorEnum preprocessor, string CComLine, string CurPlatName)
		{
			return null;
		}

		#region NativeIDEStatusBar_Wrapper

		public void UpdateEVBENORWindowPaneTitleAndIconForNewMessages()
		{

		}

		/// <summary>
		/// Calls itself again on the UI thread and returns, so the body below runs only there.
		/// Shows an indeterminate marquee bar with the text; the left filler is shown only while
		/// the zoom field is hidden.
		/// </summary>
		public void NativeIDEStatusBar_SetText(string text)
		{
			if (ParentMDIForm.InvokeRequired)
			{
                ParentMDIForm.Invoke(
                    new Action<string>(NativeIDEStatusBar_SetText), text);
                return;
			}

			ParentMDIForm.StripProgressBar.Style = ProgressBarStyle.Marquee;
			ParentMDIForm.StripProgressBar.Value = 0;
			ParentMDIForm.StripProgressBar.Visible = true;
			ParentMDIForm.StripStatusLabel.Text = text;
			ParentMDIForm.StripStatusLabel.Visible = true;
			if (!ParentMDIForm.statusZoom.Visible)
				ParentMDIForm.StripProgressLeftFiller.Visible = true;
		}

		/// <summary>
		/// Shows determinate progress: for example, completed 30 of total 120 fills a quarter of
		/// the bar.
		/// </summary>
		public void StatusBarMakeProgress(bool Progress, string Text, int completed, int total)
		{
			if (ParentMDIForm.InvokeRequired)
			{
                ParentMDIForm.Invoke(
                    new Action<bool, string, int, int>(StatusBarMakeProgress), Progress, Text, completed, total);
                return;
			}

			ParentMDIForm.StripProgressBar.Visible = true;
			ParentMDIForm.StripProgressBar.Style = ProgressBarStyle.Continuous;
			// Maximum is set before Value because a ProgressBar throws when Value lies outside its
			// range; completed must lie between 0 and total.
			ParentMDIForm.StripProgressBar.Maximum = total;
			ParentMDIForm.StripProgressBar.Value = completed;
			ParentMDIForm.StripStatusLabel.Visible = true;
			ParentMDIForm.StripStatusLabel.Text = Text;
		}

		/// <summary>
		/// Hides the bar, label and filler that the two methods above show.
		/// </summary>
		public void StatusBarClear()
		{
			if (ParentMDIForm.InvokeRequired)
			{
                ParentMDIForm.Invoke(
                    new Action(StatusBarClear));
                return;
			}

			ParentMDIForm.StripProgressBar.Visible = false;
			ParentMDIForm.StripStatusLabel.Visible = false;
			ParentMDIForm.StripProgressLeftFiller.Visible = false;
		}
		#endregion

        /// <summary>
        /// Writes to the file status field, not to the label the progress methods use.
        /// </summary>
        public void StatusBarSetMessage(string message)
        {
            if (ParentMDIForm.InvokeRequired)
            {
                ParentMDIForm.Invoke(new Action<string>(StatusBarSetMessage), message);
                return;
            }
            ParentMDIForm.statusFile.Text = message;
        }

        public void DisableIncrementalAnalysisMenuItem() { }

        public void UpdateIncrementalAnalysisMenuItem(bool shouldSaveAfterUpdate) { }

		public string GetColorThemeGUID() 
		{
			return null;
		}

		public string GetCurrentEditorSelection()
		{
			return null;
		}

		public bool IDEWantsShutDown() { return false; }

		/// <summary>
		/// Both calls go through the static instance, so they act on it whatever object they are
		/// called on.
		/// </summary>
		public string PlaceTODOMArkInCode(ErrorInfo ei)
		{
			return instance.AddTODOtaskMark(ei);
		}

		public bool PlaceFAMarkInCode(ErrorInfo ei, bool enableMark)
		{
			return instance.PlaceFalseAlarmMarkInCode(ei, enableMark);
		}

		public bool IsProjectGroupOpen()
		{
			return true;
		}

		public void OpenProjectInIDE(string Path) { }

		/// <summary>
		/// Prefers the version recorded in the loaded report and falls back to a
		/// version-independent text when that is null or empty.
		/// </summary>
		public string GetIDEVersion()
		{
			if (!string.IsNullOrEmpty(DynamicErrorListControl.Instance.Plog.IDEVersion))
				return DynamicErrorListControl.Instance.Plog.IDEVersion;
			else
				return Resources.LogVersionIndependent;
		}

		/// <summary>
		/// Does nothing when the main window gives back a zero handle.
		/// </summary>
		public void BringEVBENORToolWindowToFront()
		{
			IntPtr handle = ParentMDIForm.GetWindowHandle();
			if (handle != IntPtr.Zero)
				NativeMethods.SetForegroundWindow(handle);
		}

		/// <summary>
		/// Only the next and previous navigation commands have shortcuts here; any other command
		/// gets an empty string.
		/// </summary>
		public string GetKeyBindingsForCommand(ObmeRixGLobalCommands Command)
		{
			if (Command == ObmeRixGLobalCommands.AnalyzerOutputNavigateToNext)
				return ParentMDIForm.toolStripMenuItemNavigateNext.ShortcutKeyDisplayString;
			else if (Command == ObmeRixGLobalCommands.AnalyzerOutputNavigateToPrevious)
				return ParentMDIForm.toolStripMenuItemNavigatePrevious.ShortcutKeyDisplayString;
			return string.Empty;
		}

		public string GetProjectGroupDirectory()
		{
			return string.Empty;
		}

		public string GetProjectFullPathByName(string projectName)
		{
			return string.Empty;
		}

        /// <summary>
        /// Holds zero or one path: the suppress file set through SetSuppressFilePath.
        /// </summary>
        public IEnumerable<SuppressFilePath> GetSuppressPaths()
        {
            var result = new List<SuppressFilePath>();

            if(!string.IsNullOrEmpty(_suppressFilePath))
                result.Add(new SuppressFilePath(_suppressFilePath));

            return result;
        }

		public string GetProjectGroupFilename()
		{
			return string.Empty;
		}

		/// <summary>
		/// Returns a new empty list on every read.
		/// </summary>
		public IEnumerable<string> LoadedProjectsPaths
		{
			get { return new List<string>(); }
		}

		/// <summary>
		/// Shows the dialog built in the constructor, modally.
		/// </summary>
		public void OpenEVBENOROptionsWindow()
		{
            optionsDialog.ShowDialog();
		}

		/// <summary>
		/// Line and column are zero-based editor indices. The method unfolds the line so it is
		/// visible, puts the caret at the line start plus the column, then scrolls so the line sits
		/// mid-screen.
		/// </summary>
		private void GoToInEditor(Editor editor, int line, int column, int[] lines)
		{
			editor.UnfoldAtLine(line);
			editor.GotoPosition(editor.Lines[line].Position + column);

			int topLine = line - (editor.FirstVisibleLine + editor.LinesOnScreen / 2);
			editor.LineScroll(topLine, 0);

			// Marks the extra lines the caller passed in.
			EvbenorHighlightWordTagger.HighlightLines(editor, lines);
		}

		/// <summary>
		/// Overload that always records the jump in the navigation history.
		/// </summary>
		public bool OpenFileInIDEAndNavigateTo(string path, int line, int column, int[] lines)
		{
			return OpenFileInIDEAndNavigateTo(path, line, column, true, lines);
		}

		/// <summary>
		/// Returns false when there is no main window, when the key maps to a page that is not an
		/// editor page, or when opening fails with an IOException or any other error. An
		/// ArgumentException is shown to the user and still returns true, and so does a refusal
		/// from CanAddOpenedTab.
		/// </summary>
		public bool OpenFileInIDEAndNavigateTo(string path, int line, int column,
			bool addToNavigationHistory = true, int[] lines = null)	
		{
            if (ParentMDIForm == null)
            {
                return false;
            }

            try
            {
				// The same path always yields the same key, so a second request reuses the tab
				// that is already open.
				string nameKey = fileTabMark + path;
				if (_openedTabs.ContainsKey(nameKey))
				{
					EditorPage openedPage = _openedTabs[nameKey] as EditorPage;

					if (openedPage == null)
                    {
                        return false;
                    }
					Editor openedEditor = openedPage.Editor;
					openedPage.Activate();
					openedEditor.Focus();

					GoToInEditor(openedEditor, line, column, lines);
					return true;
				}
				else
				{
					// May close an older tab to stay under the cap, or refuse when the user
					// cancels.
					if (CanAddOpenedTab(nameKey))
					{
						EditorPage newPage = new EditorPage();
						newPage.Filename = path;
                        // Subscribed so that a change of file name moves the tab to the key for
                        // its new path.
                        newPage.FilenameChanged += page_FilenameChanged;
						_openedTabs.Add(nameKey, newPage);
						ParentMDIForm.addTab(newPage);
						
						newPage.Activate();
						newPage.Editor.Focus();
                        // The recent-files menu is updated on the UI thread.
                        if (ParentMDIForm.InvokeRequired)
                        {
                            ParentMDIForm.Invoke(
                                new Action<string>(ParentMDIForm.RecentFilesMenu.AddFile),
                                newPage.Filename);
                        }
                        else
                        {
                            ParentMDIForm.RecentFilesMenu.AddFile(newPage.Filename);
                        }
						GoToInEditor(newPage.Editor, line, column, lines);
					}
				}
            }
            catch (ArgumentException ex)
            {
                Utility.InformationMessage(ex.Message, ParentMDIForm.GetWindowHandle());
            }
            catch (IOException)
            {
                return false;
            }
            catch (Exception ex)
            {
                Utility.ErrorMessage(ex.Message, "Error!");
                return false;
            }
			finally
			{
				// Runs on every exit from the try, early false returns and caught failures
				// included. It pushes only when the path or line differs from the current entry,
				// so repeated jumps to the same spot add a single entry.
				if (addToNavigationHistory)
				{
					var current = ParentMDIForm.NavigationHistory.GetCurrent();
					if (current == null || path != current.Item1 || line != current.Item2)
						ParentMDIForm.NavigationHistory.PushNew(new Tuple<string, int>(path, line));
				}
			}

            return true;
		}

        /// <summary>
        /// Moves the tab to the key for its new name; if nothing is stored under the old key,
        /// nothing changes.
        /// </summary>
        private void page_FilenameChanged(object sender, ValueChangedEventArgs<string> e)
        {
            DockContent value;
            if (_openedTabs.TryGetValue(fileTabMark + e.OldValue, out value))
            {
                _openedTabs.Remove(fileTabMark + e.OldValue);
                _openedTabs.Add(fileTabMark + e.NewValue, value);
            }
        }

		/// <summary>
		/// Opens or reactivates a browser tab for the URL. A page under that key that is not a
		/// browser page is left alone, and with no main window nothing happens.
		/// </summary>
		public void OpenURLInIDEWindow(string url)
		{
			if (ParentMDIForm == null)
				return;

			string nameKey = urlTabMark + url;
			if (_openedTabs.ContainsKey(nameKey))
			{
				BrowserPage openedPage = _openedTabs[nameKey] as BrowserPage;

				if (openedPage == null)
					return;
				openedPage.Activate();
			}
			else
			{
                if (CanAddOpenedTab(nameKey))
                {
                    BrowserPage newPage = new BrowserPage();
                    newPage.UserChangedUrl += page_UserChangedUrl;
                    // The Uri constructor throws on a malformed string; that happens after the
                    // handler is attached but before the tab is registered or shown.
                    newPage.URL = new Uri(url);
                    _openedTabs.Add(nameKey, newPage);
                    ParentMDIForm.addTab(newPage);
                    newPage.Activate();
                }
			}
		}

        /// <summary>
        /// Drops the entry under the old URL's key; the page stays open but can no longer be found
        /// by that URL.
        /// </summary>
        private void page_UserChangedUrl(object sender, ValueChangedEventArgs<Uri> e)
        {
            DockContent value;
            if (_openedTabs.TryGetValue(urlTabMark + e.OldValue?.ToString(), out value))
            {
                _openedTabs.Remove(urlTabMark + e.OldValue?.ToString());
            }
        }

		/// <summary>
		/// Forgets every key that maps to the page without closing the page. The keys are copied to
		/// an array first because removing from a Dictionary while enumerating it throws.
		/// </summary>
		public void CloseTab(DockContent page)
		{
			foreach (var tab in _openedTabs.Where(pair => pair.Value == page).Select(pair => pair.Key).ToArray())
			{
				_openedTabs.Remove(tab);
			}
		}

        /// <summary>
        /// The page is selected before the modal show, because ShowDialog blocks until the dialog
        /// closes.
        /// </summary>
        public void OpenDontCheckFilesPage()
        {
            instance.optionsDialog.ShowDontCheckFilesPage();
            instance.OpenEVBENOROptionsWindow();
        }

        /// <summary>
        /// Looks in the active editor page for the line whose hash, and whose neighbours' hashes,
        /// match. It returns false with -1 when no editor page is active or when any exception
        /// occurs. The line the finder reports is returned plus one, so 9 becomes 10.
        /// </summary>
        public bool? SearchForLine(uint TargetLineHash_Cur, uint TargetLineHash_Prev, uint TargetLineHash_Next, out int lineToGo)
		{
			try
			{
				if (ParentMDIForm.ActiveDocument as EditorPage == null)
				{
					lineToGo = -1;
					return false;
				}

				EditorPage activeEditorPage = ParentMDIForm.ActiveDocument as EditorPage;
				var lineFound = DynamicErrorListControl.Instance.FindLineInOpenDocument(TargetLineHash_Cur,
					TargetLineHash_Prev, TargetLineHash_Next, activeEditorPage.Editor, out lineToGo);
				lineToGo = lineToGo + 1;
				return lineFound;
			}
			catch (Exception)
			{
				lineToGo = -1;
			}
			return false;
		}

		public string DteWindowCaption { get; set; }

		/// <summary>
		/// The project name plays no part: every project gets the single suppress path, or none.
		/// </summary>
		public IEnumerable<string> GetSuppressFilePathsForProject(string projectName)
		{
			return string.IsNullOrEmpty(_suppressFilePath) ? new List<string>() : new List<string> { _suppressFilePath };
		}

		public string GetEvbenorConfigPath()
		{
			return _evbenorConfigPath;
		}

		/// <summary>
		/// These document methods accept only a Scintilla control; any other object gives -1 here
		/// and in GetDocBorderLineNumber, and an ArgumentException in GetCurrentLineText.
		/// </summary>
		public int GetCurrentLineNumber(object IDESpecificDocument)
		{
			Scintilla editor;
			if (IDESpecificDocument is Scintilla)
				editor = IDESpecificDocument as Scintilla;
			else
				return -1;

			return editor.CurrentLine;
		}

		public string GetCurrentLineText(object IDESpecificDocument)
		{
			Scintilla editor;
			if (IDESpecificDocument is Scintilla)
				editor = IDESpecificDocument as Scintilla;
			else
				throw new ArgumentException("Received editor is not a Scintilla editor.");
            var text = editor.Lines[editor.CurrentLine].Text;
            // TrimEnd(null) removes trailing white-space characters, so the line break is trimmed
            // along with any trailing spaces.
            return text.TrimEnd(null);
        }

		/// <summary>
		/// TheEnd gives the last line's index, for example 50 for a 51-line document; otherwise it
		/// gives the first line, 0.
		/// </summary>
		public int GetDocBorderLineNumber(object IDESpecificDocument, bool TheEnd)
		{
			Scintilla editor;
			if (IDESpecificDocument is Scintilla)
				editor = IDESpecificDocument as Scintilla;
			else
				return -1;

			if (TheEnd)
				return editor.Lines.Count - 1;
			return 0;

		}

		/// <summary>
		/// Unfolds first, so the caret does not land inside a hidden block.
		/// </summary>
		public void MoveSelectionToLineInIDEDocument(object IDESpecificDocument, int line)
		{
			Editor editor;
			if (IDESpecificDocument is Scintilla)
				editor = IDESpecificDocument as Editor;
			else 
				return;

			editor.UnfoldAtLine(line);
			editor.Lines[line].Goto();
		}

		/// <summary>
		/// Invoke runs the lock or unlock on the UI thread and waits for it to finish, whichever
		/// thread calls.
		/// </summary>
		public void EnableCommands(bool Enable)
		{
            if (Enable)
                ParentMDIForm.Invoke((Action)(() => { ParentMDIForm.Unlock(); }));
            else
                ParentMDIForm.Invoke((Action)(() => { ParentMDIForm.Lock(); }));
        }

		/// <summary>
		/// Returns the new line text. It returns null when the message has no code, the file does
		/// not open, the line cannot be found by its hashes, or no editor page is active.
		/// LineNumber is one-based, hence the minus one for the editor's zero-based index.
		/// </summary>
		public string AddTODOtaskMark(ErrorInfo ei)
		{
			if (string.IsNullOrEmpty(ei.ErrorCode))
				return null;

			if (!OpenFileInIDEAndNavigateTo(ei.FileName, ei.LineNumber - 1, 1))
			{
				return null;
			}

			int lineToGo;
			if (DynamicErrorListControl.Instance.SearchForLine(ei.CodeCurrent, ei.CodePrev, ei.CodeNext, out lineToGo) == false)
			{
                Utility.InformationMessage(string.Format(Resources.UnableToLocateMessage, ei.LineNumber));
				return null;
			}

			EditorPage page = getCurrentEditorPage();
			if (page == null)
				return null;

			var editor = page.Editor;

			string url = string.Format(" https://warnings.example/en/docs/warnings/{0}/ ", ei.ErrorCode);
			var nativeString = GetCurrentLineText(editor);
			string replacementString = nativeString + " //TODO: " + ei.ErrorCode + url + ei.Message;

			// The target runs from the caret for the length of the trimmed text; with the caret at
			// the line start, it covers the line's text and leaves the line break in place.
			editor.TargetStart = editor.CurrentPosition;
			editor.TargetEnd = editor.CurrentPosition + nativeString.Length;
			editor.ReplaceTarget(replacementString);

			// Saved unconditionally, unlike in the false-alarm methods.
			page.Save();
			return replacementString;
		}

		/// <summary>
		/// Uses the same lookup as AddTODOtaskMark, then rewrites the current line through
		/// ProcessLineForFalseAlarmMark, passing enableMark on to it.
		/// </summary>
		public bool PlaceFalseAlarmMarkInCode(ErrorInfo ei, bool enableMark)
		{
			if (string.IsNullOrEmpty(ei.ErrorCode))
				return false;

			if (!OpenFileInIDEAndNavigateTo(ei.FileName, ei.LineNumber - 1, 1))
			{
				return false;
			}

			int lineToGo;
			if (DynamicErrorListControl.Instance.SearchForLine(ei.CodeCurrent, ei.CodePrev, ei.CodeNext, out lineToGo) == false)
			{
				Utility.InformationMessage(string.Format(Resources.UnableToLocateMessage, ei.LineNumber));
				return false;
			}

			EditorPage page = getCurrentEditorPage();
			if (page == null)
				return false;

			var editor = page.Editor;
			var nativeString = GetCurrentLineText(editor);

			var replacementString = DynamicErrorListControl.ProcessLineForFalseAlarmMark(nativeString, ei, enableMark);

			var line = editor.Lines[editor.CurrentLine];
			// The anchor is at the line start and the caret one position before the line end, so
			// the line's last character is kept.
			editor.SetSelection(line.EndPosition - 1, line.Position);
			editor.ReplaceSelection(replacementString);

			try
			{
				// Saves only when the setting is on and enableMark is false. A failed save is
				// reported and returns false, though the text has already been changed.
				if (SettingsManager.Instance.Settings.SaveAfterEachMarkAsFalseAlarm && !enableMark)
				{
					page.Save();
				}
				return true;
			}
			catch (Exception ex)
			{
				Utility.ErrorMessage(ex.Message, EnvironmentUtils.GetAppName());
				return false;
			}
		}

		/// <summary>
		/// Inserts the comment lines over the current line using that line's indent. Unlike the
		/// methods above, it opens no file and works on the active page's current line.
		/// </summary>
		public void PlaceFACommentInCode(string commentToPlace, ErrorInfo ei)
		{
			EditorPage page = getCurrentEditorPage();
			if (page == null)
				return;

			var editor = page.Editor;
			var nativeString = GetCurrentLineText(editor);
			var makeOffsetAs = string.Empty;
			var index = 0;
			var stop = false;

			// Gathers the line's leading spaces and tabs, so "\t  int x;" gives "\t  ". The loop
			// ends at the first other character or at the string's last character.
			while (!stop) // find offset 
			{
				char current = nativeString[index];
				if (current.Equals('\r') ||
					current.Equals('\n'))
				{
					stop = false;
				}
				else if (current.Equals(' ') || current.Equals('\t'))
					makeOffsetAs += current.ToString();
				else
					stop = true;

				if (index == nativeString.Length - 1)
					break;
				index++;
			}

			// The whole comment is trimmed before splitting, so a trailing newline adds no empty
			// piece; each piece is trimmed again when it is inserted.
			var comments = commentToPlace.Trim().Split('\n');
			var line = editor.Lines[editor.CurrentLine];

			// Empties the line's text but keeps its final character, which leaves the caret at the
			// line start for the inserts.
			editor.SetSelection(line.EndPosition - 1, line.Position);
			editor.ReplaceSelection(string.Empty);

			foreach (var cm in comments)
			{
				// Position -1 inserts at the caret. Goto returns the caret to the start of the
				// same line index before the next insert, and the original text goes in last.
				editor.InsertText(-1, makeOffsetAs + cm.Trim() + Environment.NewLine);
				line.Goto();
			}
			editor.InsertText(-1, nativeString);

			if (SettingsManager.Instance.Settings.SaveAfterEachMarkAsFalseAlarm)
			{
				page.Save();
			}
		}

		/// <summary>
		/// Null unless the active document is an editor page.
		/// </summary>
		private EditorPage getCurrentEditorPage()
		{
			EditorPage page;
			if (ParentMDIForm.ActiveDocument as EditorPage == null)
				return null;
			else
				page = ParentMDIForm.ActiveDocument as EditorPage;
			return page;
		}

		/// <summary>
		/// Off the UI thread, the dialog is queued with BeginInvoke, so the caller returns before
		/// the dialog is shown or closed.
		/// </summary>
		public void ShowModalDialogForIDE(System.Windows.Forms.Form frm)
		{
			if (ParentMDIForm.InvokeRequired)
			{				
				ParentMDIForm.BeginInvoke((Action)(() => { frm.ShowDialog(ParentMDIForm); }));
				return;
			}

			frm.ShowDialog(ParentMDIForm);
		}

		/// <summary>
		/// Gives the WPF window the main form's handle as its owner. While the main form is
		/// maximized, a window set to centre on its owner is shown centred on the screen instead,
		/// and the setting is put back afterwards so later shows start from CenterOwner again.
		/// </summary>
		internal static void ShowWindowOverMainForm(System.Windows.Window form)
		{
			WindowInteropHelper helper = new WindowInteropHelper(form);
			helper.Owner = ParentMDIForm.Handle;
			bool needToDoTrick = false;
			if (ParentMDIForm.WindowState == FormWindowState.Maximized &&
				form.WindowStartupLocation == WindowStartupLocation.CenterOwner)
				needToDoTrick = true;
			if (needToDoTrick)
				form.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			form.ShowDialog();
			if (needToDoTrick)
				form.WindowStartupLocation = WindowStartupLocation.CenterOwner;
		}

		/// <summary>
		/// Follows the same thread rule as the Form overload.
		/// </summary>
		public void ShowModalDialogForIDE(System.Windows.Window frm)
		{
			if (ParentMDIForm.InvokeRequired)
			{
				ParentMDIForm.BeginInvoke((Action)(() => { ShowWindowOverMainForm(frm); }));
				return;
			}

			ShowWindowOverMainForm(frm);
		}

		public string GetTrialExtensionReturnIconExePath()
		{
			return System.Windows.Forms.Application.ExecutablePath;
		}

		public void GetActiveConfigurationAndPlatform(out string platform, out string configuration)
		{
			platform = null;
			configuration = null;
		}

		public Bitmap ApplyColorTheme(Bitmap bmp, EVBENORColorIndexes backgroundColorIndex)
		{
			return bmp;
		}

		/// <summary>
		/// Builds a new session on each call from the current settings, the licence info and the
		/// config path.
		/// </summary>
		public IAnalyzerServiceSession GetAnalyzerServiceSession()
		{
			return new StandaloneServiceSession(SettingsManager.Instance.Settings,
				SettingsManager.Instance.LicenseInfo,
				_evbenorConfigPath,
				null, null);
		}

        /// <summary>
        /// Uses the dialog's static instance, not the field; any exception goes to the
        /// internal-error handler instead of the caller.
        /// </summary>
        public void ShowRegistrationPage()
        {
            try
            {
                OptionsDialog.instance.ShowRegistrationPage();
                OptionsDialog.instance.ShowDialog();
            }
            catch (Exception ex)
            {
                Utility.ProcessInternalError(ex);
            }
        }

        public void GetConfigurationForProject(string projectPath, out string configuration, out string platform)
        {
            configuration = string.Empty;
            platform = string.Empty;
        }

        public bool CheckFolderViewMode()
        {
            return false;
        }

        /// <summary>
        /// Passes null, which GetSuppressFilePathsForProject ignores.
        /// </summary>
        public IEnumerable<string> GetSolutionSuppressPaths()
        {
            return GetSuppressFilePathsForProject(null);
        }

        public void InitializeErrorListWindow()
        {
        }

        /// <summary>
        /// The viewer has no IDE colour theme: the report window gets the system's window, control and
        /// tool-strip colours in its place (the colour manager's defaults are gray for text and
        /// background alike, which leaves the grid's text unreadable).
        /// </summary>
        public System.Collections.Hashtable GetControlColors(out bool result)
        {
            var colors = new System.Collections.Hashtable
            {
                { EVBENORColorIndexes.GridHeaderBackground, System.Drawing.SystemColors.Control },
                { EVBENORColorIndexes.GridHeaderText, System.Drawing.SystemColors.ControlText },
                { EVBENORColorIndexes.GridBackground, System.Drawing.SystemColors.Window },
                { EVBENORColorIndexes.GridText, System.Drawing.SystemColors.WindowText },
                { EVBENORColorIndexes.GridTextSelected, System.Drawing.SystemColors.HighlightText },
                { EVBENORColorIndexes.GridLink, System.Drawing.SystemColors.HotTrack },
                { EVBENORColorIndexes.GridSelection, System.Drawing.SystemColors.Highlight },
                { EVBENORColorIndexes.RetiredMessageText, System.Drawing.SystemColors.GrayText },
                { EVBENORColorIndexes.ToolStripCheckedButtonBackground, ProfessionalColors.ButtonCheckedHighlight },
                { EVBENORColorIndexes.ToolStripHoveredButtonBackground, ProfessionalColors.ButtonSelectedHighlight },
                { EVBENORColorIndexes.ToolStripHoveredCheckedButtonBackground, ProfessionalColors.ButtonSelectedGradientMiddle },
                { EVBENORColorIndexes.ToolStripPressedButtonBackground, ProfessionalColors.ButtonPressedHighlight },
                { EVBENORColorIndexes.ToolStripPressedButtonText, System.Drawing.SystemColors.ControlText },
                { EVBENORColorIndexes.ToolStripPressedButtonBorder, ProfessionalColors.ButtonPressedBorder },
                { EVBENORColorIndexes.ToolStripUnPressedButtonText, System.Drawing.SystemColors.ControlText },
                { EVBENORColorIndexes.ToolStripBackgroundGradientBegin, ProfessionalColors.ToolStripGradientBegin },
                { EVBENORColorIndexes.ToolStripBackgroundGradientMiddle, ProfessionalColors.ToolStripGradientMiddle },
                { EVBENORColorIndexes.ToolStripBackgroundGradientEnd, ProfessionalColors.ToolStripGradientEnd },
                { EVBENORColorIndexes.ToolStripSeparatorHighlight, ProfessionalColors.SeparatorLight },
                { EVBENORColorIndexes.ToolStripSeparatorBackground, ProfessionalColors.SeparatorDark },
                { EVBENORColorIndexes.SearchFieldBackground, System.Drawing.SystemColors.Window },
                { EVBENORColorIndexes.SearchFieldText, System.Drawing.SystemColors.WindowText },
                { EVBENORColorIndexes.SearchFieldDefaultText, System.Drawing.SystemColors.GrayText },
                { EVBENORColorIndexes.ToolWindowBackgroundCommon, System.Drawing.SystemColors.Control },
                { EVBENORColorIndexes.PropertyGridBorder, System.Drawing.SystemColors.ControlDark },
                { EVBENORColorIndexes.PropertyGridTextBold, System.Drawing.SystemColors.ControlText },
                { EVBENORColorIndexes.PropertyGridText, System.Drawing.SystemColors.ControlText },
                { EVBENORColorIndexes.PropertyComboBoxBackground, System.Drawing.SystemColors.Window },
                { EVBENORColorIndexes.PropertyComboBoxText, System.Drawing.SystemColors.WindowText },
                { EVBENORColorIndexes.MenuBackgroundGradientBegin, ProfessionalColors.ToolStripDropDownBackground },
                { EVBENORColorIndexes.MenuBackgroundGradientEnd, ProfessionalColors.ToolStripDropDownBackground },
                { EVBENORColorIndexes.MenuSubmenuGlyph, System.Drawing.SystemColors.ControlText },
                { EVBENORColorIndexes.MenuSeparatorBackground, ProfessionalColors.SeparatorDark },
                { EVBENORColorIndexes.MenuText, System.Drawing.SystemColors.MenuText },
                { EVBENORColorIndexes.MenuMouseOverColorMain, ProfessionalColors.MenuItemSelected },
                { EVBENORColorIndexes.MenuMouseOverColor1, ProfessionalColors.MenuItemSelectedGradientBegin },
                { EVBENORColorIndexes.MenuMouseOverColor2, ProfessionalColors.MenuItemSelectedGradientEnd },
            };
            result = true;
            return colors;
        }

        /// <summary>
        /// The rules-config switches of the project group, read as the package reads them; the viewer
        /// opens no project group, so none is found and each is off.
        /// </summary>
        public bool IsUseSolutionDirAsSourceTreeRoot()
        {
            return PVSRulesConfigUtils.GetUseSolutionDirAsSourceTreeRoot(GetProjectGroupFilename());
        }

        public bool GetIsDisableSuppressFileSorting()
        {
            return PVSRulesConfigUtils.GetDisableSuppressFileSorting(GetProjectGroupFilename());
        }

        public bool GetEnableFalseAlarmsWithHash()
        {
            return PVSRulesConfigUtils.GetEnableFalseAlarmsWithHash(GetProjectGroupFilename());
        }

        /// <summary>
        /// True whenever the setting yields any non-null value.
        /// </summary>
        public bool HasUseEvbenorStudioInstalledVersion()
        {
            return PVSRulesConfigUtils.GetUsePvsStudioInstalledVersion(GetProjectGroupFilename()) != null;
        }

        /// <summary>
        /// Every project of a report opened here shares the one suppress file the viewer was given.
        /// </summary>
        public IEnumerable<string> GetAllSuppressPaths(string projectName)
        {
            return GetSuppressFilePathsForProject(projectName);
        }

        public void SetError(ErrorInfo ei) { }

        /// <summary>
        /// A message marked as a false alarm is hidden already; suppressing it as well is not wanted.
        /// </summary>
        public bool IsFalseAlarmSuppressUndesirable(ErrorInfo ei)
        {
            return ei != null && ei.FalseAlarmMark;
        }

        /// <summary>
        /// The message stands in a suppress file the viewer has loaded.
        /// </summary>
        public bool IsSuppressed(ErrorInfo ei)
        {
            // True when the inter-project cache lists at least one suppress file that holds the
            // message.
            return ProcessingEngine.RetiredMessageBase.GetSuppressFilesForMessageFromInterProjectCache(ei).Any();
        }
    }
}
