using System;
using System.IO;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Mru;

namespace BelraVex.ObmeRix.Standalone
{
    /// <summary>
    /// Main window of the standalone viewer: a docking panel that holds the start page, the editor
    /// and browser tabs and the analyzer output window, the File menu with Open and the recent
    /// files, the navigation history and the status strip. StandaloneTool reaches it through
    /// ParentMDIForm.
    /// </summary>
    public class FormMain : Form
    {
        readonly string _fileToOpen;
        readonly DockPanel dockPanel;
        readonly OutputToolwindow outputWindow;
        StartPageWindow startPage;
        Action _cancelAction;

        readonly MenuStrip menuStrip;
        readonly ToolStripMenuItem fileMenu;
        readonly ToolStripMenuItem openMenuItem;
        readonly ToolStripMenuItem recentFilesMenuItem;

        readonly StatusStrip statusStrip;
        readonly ToolStripStatusLabel statusCancel;

        public ToolStripStatusLabel statusFile;
        public ToolStripStatusLabel statusZoom;
        public ToolStripStatusLabel StripStatusLabel;
        public ToolStripStatusLabel StripProgressLeftFiller;
        public ToolStripProgressBar StripProgressBar;
        public ToolStripMenuItem toolStripMenuItemNavigateNext;
        public ToolStripMenuItem toolStripMenuItemNavigatePrevious;

        /// <summary>
        /// Files opened in the viewer, reports and sources alike; kept in the settings folder
        /// between runs.
        /// </summary>
        public MruStripMenu RecentFilesMenu { get; private set; }

        /// <summary>
        /// Places (file, zero-based line) the editor went to, walked by the navigation items.
        /// </summary>
        public DisplaceableQueue<Tuple<string, int>> NavigationHistory { get; private set; }

        public IDockContent ActiveDocument
        {
            get { return dockPanel.ActiveDocument; }
        }

        public FormMain(string fileToOpen)
        {
            _fileToOpen = fileToOpen;
            // Set first: the windows created below read the main form's font through it.
            StandaloneTool.ParentMDIForm = this;

            Text = EnvironmentUtils.GetAppName();
            Icon = Resources.Package;
            Size = new System.Drawing.Size(1100, 750);
            StartPosition = FormStartPosition.CenterScreen;

            NavigationHistory = new DisplaceableQueue<Tuple<string, int>>();
            NavigationHistory.PositionChanged += (sender, e) => UpdateNavigationItems();

            openMenuItem = new ToolStripMenuItem("&Open...", null, openMenuItem_Click, Keys.Control | Keys.O);
            recentFilesMenuItem = new ToolStripMenuItem("Recent &Files");
            var exitMenuItem = new ToolStripMenuItem("E&xit", null, (sender, e) => Close());
            // The active editor tab's save, find/replace, go-to and zoom (EditorPage, Editor).
            var saveMenuItem = new ToolStripMenuItem("&Save", null, (sender, e) => WithActiveEditor(page => page.Save()), Keys.Control | Keys.S);
            var saveAsMenuItem = new ToolStripMenuItem("Save &As...", null, (sender, e) => WithActiveEditor(page => page.SaveAs()));
            fileMenu = new ToolStripMenuItem("&File", null, openMenuItem, recentFilesMenuItem, new ToolStripSeparator(),
                saveMenuItem, saveAsMenuItem, new ToolStripSeparator(), exitMenuItem);
            var editMenu = new ToolStripMenuItem("&Edit", null,
                new ToolStripMenuItem("&Find...", null, (sender, e) => WithActiveEditor(page => page.Editor.FindReplace.Value.ShowFind()), Keys.Control | Keys.F),
                new ToolStripMenuItem("&Replace...", null, (sender, e) => WithActiveEditor(page => page.Editor.FindReplace.Value.ShowReplace()), Keys.Control | Keys.H),
                new ToolStripMenuItem("&Go To Line...", null, (sender, e) => WithActiveEditor(page => page.Editor.GoTo.Value.ShowGoToDialog()), Keys.Control | Keys.G),
                new ToolStripSeparator(),
                new ToolStripMenuItem("Zoom &In", null, (sender, e) => WithActiveEditor(page => page.zoomIn()), Keys.Control | Keys.Add),
                new ToolStripMenuItem("Zoom &Out", null, (sender, e) => WithActiveEditor(page => page.zoomOut()), Keys.Control | Keys.Subtract),
                new ToolStripMenuItem("Reset &Zoom", null, (sender, e) => WithActiveEditor(page => page.zoomReset()), Keys.Control | Keys.D0));

            toolStripMenuItemNavigatePrevious = new ToolStripMenuItem("Navigate &Backward", null, toolStripMenuItemNavigatePrevious_Click,
                Keys.Control | Keys.OemMinus) { ShortcutKeyDisplayString = "Ctrl+-", Enabled = false };
            toolStripMenuItemNavigateNext = new ToolStripMenuItem("Navigate &Forward", null, toolStripMenuItemNavigateNext_Click,
                Keys.Control | Keys.Shift | Keys.OemMinus) { ShortcutKeyDisplayString = "Ctrl+Shift+-", Enabled = false };
            var viewMenu = new ToolStripMenuItem("&View", null,
                new ToolStripMenuItem("&Start Page", null, (sender, e) => ShowStartPage()),
                new ToolStripMenuItem("Analyzer &Output", null, (sender, e) => outputWindow.Show(dockPanel)),
                new ToolStripSeparator(),
                toolStripMenuItemNavigatePrevious,
                toolStripMenuItemNavigateNext);

            // Compiler monitoring: the client shows its dialog (start monitoring, or analyze a dump).
            var toolsMenu = new ToolStripMenuItem("&Tools", null,
                new ToolStripMenuItem("&Analyze Your Files (C and C++)...", null,
                    (sender, e) => StandaloneTool.instance.MonitoringClient.InitializeMonitoring(Font)),
                new ToolStripSeparator(),
                new ToolStripMenuItem("&Options...", null, (sender, e) => StandaloneTool.instance.OpenEVBENOROptionsWindow()));

            menuStrip = new MenuStrip();
            menuStrip.Items.AddRange(new ToolStripItem[] { fileMenu, editMenu, viewMenu, toolsMenu });
            MainMenuStrip = menuStrip;

            statusFile = new ToolStripStatusLabel("Ready") { Spring = true, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
            StripProgressLeftFiller = new ToolStripStatusLabel { AutoSize = false, Width = 20, Visible = false };
            StripStatusLabel = new ToolStripStatusLabel { Visible = false };
            StripProgressBar = new ToolStripProgressBar { Visible = false };
            statusCancel = new ToolStripStatusLabel("Cancel") { IsLink = true, Visible = false };
            statusCancel.Click += statusCancel_Click;
            statusZoom = new ToolStripStatusLabel { Visible = false };
            statusStrip = new StatusStrip();
            statusStrip.Items.AddRange(new ToolStripItem[]
                { statusFile, StripProgressLeftFiller, StripStatusLabel, StripProgressBar, statusCancel, statusZoom });

            dockPanel = new DockPanel { Dock = DockStyle.Fill, Theme = new VS2015LightTheme() };
            dockPanel.ActiveDocumentChanged += (sender, e) => UpdateZoomStatus();

            // The docking panel is added first so that the menu and status strips keep their edges.
            Controls.Add(dockPanel);
            Controls.Add(statusStrip);
            Controls.Add(menuStrip);

            RecentFilesMenu = new MruStripMenu(new ToolStripMruRootItem(recentFilesMenuItem), RecentFilesMenu_Clicked,
                new FileInfo(Path.Combine(SettingsManager.Instance.SettingsStorageRoot, "RecentFilesStandalone.mru")),
                10, new ToolStripMruMenuItemFactory());
            RecentFilesMenu.LoadFromFileStorage();

            outputWindow = new OutputToolwindow();
            // A report that the output window has loaded goes to the recent files.
            UI.DynamicErrorList.DynamicErrorListControl.Instance.LogLoaded += (sender, e) =>
            {
                if (InvokeRequired)
                    BeginInvoke(new Action<string>(RecentFilesMenu.AddFile), e.LogPath);
                else
                    RecentFilesMenu.AddFile(e.LogPath);
            };
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ShowStartPage();
            outputWindow.Show(dockPanel);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (!string.IsNullOrEmpty(_fileToOpen))
                ProcessingEngine.Instance.LoadLog(_fileToOpen);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // As the plug-ins do on shutdown: a report changed since it was opened may be saved.
            ProcessingEngine.Instance.LogModificationCheck(ProcessingEngine.LogModificationCheckType.OnShutwown);
            RecentFilesMenu.SaveToFileStorage();
            base.OnFormClosed(e);
        }

        void ShowStartPage()
        {
            if (startPage == null || startPage.IsDisposed)
                startPage = new StartPageWindow();
            addTab(startPage);
        }

        public void addTab(DockContent page)
        {
            var editorPage = page as EditorPage;
            if (editorPage != null)
                editorPage.Editor.ZoomChanged += (sender, e) => UpdateZoomStatus();
            page.Show(dockPanel, DockState.Document);
        }

        void WithActiveEditor(Action<EditorPage> action)
        {
            var page = ActiveDocument as EditorPage;
            if (page != null)
                action(page);
        }

        /// <summary>
        /// The zoom of the active editor tab (points added to its font); hidden for other tabs.
        /// </summary>
        void UpdateZoomStatus()
        {
            var page = ActiveDocument as EditorPage;
            statusZoom.Visible = page != null;
            if (page != null)
                statusZoom.Text = "Zoom " + (page.Editor.Zoom > 0 ? "+" : "") + page.Editor.Zoom;
        }

        void openMenuItem_Click(object sender, EventArgs e)
        {
            ProcessingEngine.Instance.LoadLog(null);
        }

        /// <summary>
        /// Reports are loaded into the output window, other files open in an editor tab; a file
        /// that is gone is dropped from the list.
        /// </summary>
        void RecentFilesMenu_Clicked(int number, string filename)
        {
            if (!File.Exists(filename))
            {
                Utility.InformationMessage(string.Format(Resources.FIleDoesNotExist, filename));
                RecentFilesMenu.RemoveFile(number);
                return;
            }

            string extension = Path.GetExtension(filename);
            if (extension.Equals(PlogFileExtensionUtils.PlogExtension, StringComparison.InvariantCultureIgnoreCase) ||
                extension.Equals(PlogFileExtensionUtils.JsonLogExtension, StringComparison.InvariantCultureIgnoreCase))
                ProcessingEngine.Instance.LoadLog(filename);
            else
                StandaloneTool.instance.OpenFileInIDEAndNavigateTo(filename, 0, 0);
        }

        void toolStripMenuItemNavigatePrevious_Click(object sender, EventArgs e)
        {
            if (!NavigationHistory.IsFirstItem)
                NavigateTo(NavigationHistory.MoveToPrevItem());
        }

        void toolStripMenuItemNavigateNext_Click(object sender, EventArgs e)
        {
            if (!NavigationHistory.IsLastItem)
                NavigateTo(NavigationHistory.MoveToNextItem());
        }

        void NavigateTo(Tuple<string, int> position)
        {
            if (position != null)
                StandaloneTool.instance.OpenFileInIDEAndNavigateTo(position.Item1, position.Item2, 0, false);
        }

        void UpdateNavigationItems()
        {
            toolStripMenuItemNavigatePrevious.Enabled = !NavigationHistory.IsFirstItem;
            toolStripMenuItemNavigateNext.Enabled = !NavigationHistory.IsLastItem;
        }

        /// <summary>
        /// Shows or hides the running-progress marquee with its text; with a cancel action the
        /// status strip also offers Cancel, which calls it.
        /// </summary>
        public void DisplayContiniousProgressAction(bool show, string text, Action cancelAction = null)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<bool, string, Action>(DisplayContiniousProgressAction), show, text, cancelAction);
                return;
            }

            _cancelAction = show ? cancelAction : null;
            StripProgressBar.Style = ProgressBarStyle.Marquee;
            StripProgressBar.Visible = show;
            StripStatusLabel.Text = text;
            StripStatusLabel.Visible = show;
            statusCancel.Visible = _cancelAction != null;
        }

        void statusCancel_Click(object sender, EventArgs e)
        {
            if (_cancelAction != null)
                _cancelAction();
        }

        /// <summary>
        /// While an analysis runs no other report may be opened.
        /// </summary>
        public void Lock()
        {
            openMenuItem.Enabled = false;
            RecentFilesMenu.RootMenuItem.Enabled = false;
        }

        public void Unlock()
        {
            openMenuItem.Enabled = true;
            RecentFilesMenu.RootMenuItem.Enabled = true;
        }

        public IntPtr GetWindowHandle()
        {
            if (IsDisposed)
                return IntPtr.Zero;
            if (InvokeRequired)
                return (IntPtr)Invoke(new Func<IntPtr>(GetWindowHandle));
            return Handle;
        }

        /// <summary>
        /// Lets an editor hand the keys it doesn't handle to the main menu shortcuts.
        /// </summary>
        public bool InvokeProcessCmdKey(ref Message msg, Keys keyData)
        {
            return ProcessCmdKey(ref msg, keyData);
        }
    }
}
