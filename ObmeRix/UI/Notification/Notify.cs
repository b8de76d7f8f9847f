/*
 * Wraps a tray icon that shows balloon warnings, raises Click on a left click or a balloon click,
 * and plays an icon animation while an analysis runs. The constructor builds the tray icon first,
 * then the menu, the animation frames and a timer whose ticks cycle those frames. BeginAnimation
 * attaches the abort/pause menu and starts the timer, and the pause item stops and restarts it.
 * EndAnimation removes the menu, clears the pause flag and restores the static icon. Every timer
 * change goes through TrayAnimationSet, which hands it to Utility.CommonUIInvoke together with
 * OwnerControl.
 */
using System.Diagnostics.CodeAnalysis;

namespace BelraVex.ObmeRix.UI.Notification
{
    public class Notify : System.ComponentModel.Component
    {
        public delegate void BalloonClickEventHandler(object sender, System.EventArgs e);
        public event BalloonClickEventHandler Click;

        public delegate void AbortAnalysisEventHandler(object sender, System.EventArgs e);
        public event AbortAnalysisEventHandler AbortAnalysis;

        private System.Windows.Forms.Timer trayAnimationTimer;
        private System.Windows.Forms.Timer TrayAnimationTimer
        {
            get { return trayAnimationTimer; }
            set { trayAnimationTimer = value; }
        }

        private System.Drawing.Icon[] trayAnimationFrames;
        private System.Drawing.Icon[] TrayAnimationFrames
        {
            get { return trayAnimationFrames; }
            set { trayAnimationFrames = value; }
        }

        /// <summary>
        /// Index of the next frame the timer shows; reset to 0 by TrayIconReset and wrapped after
        /// the last frame.
        /// </summary>
        private int сurrentTrayAnimationFrame;
        private int CurrentTrayAnimationFrame
        {
            get { return сurrentTrayAnimationFrame; }
            set { сurrentTrayAnimationFrame = value; }
        }

        private System.Windows.Forms.NotifyIcon trayComponent;
        private System.Windows.Forms.NotifyIcon TrayComponent
        {
            get { return trayComponent; }
            set { trayComponent = value; }
        }

        private System.Windows.Forms.ToolStripMenuItem abortAnalysisToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem AbortAnalysisToolStripMenuItem
        {
            get { return abortAnalysisToolStripMenuItem; }
            set { abortAnalysisToolStripMenuItem = value; }
        }

        private System.Windows.Forms.ToolStripMenuItem pauseAnalysisToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem PauseAnalysisToolStripMenuItem
        {
            get { return pauseAnalysisToolStripMenuItem; }
            set { pauseAnalysisToolStripMenuItem = value; }
        }

        /// <summary>
        /// Tooltip and context menu used only while animating: BeginAnimation attaches its menu,
        /// and each tick writes its tooltip to the tray icon.
        /// </summary>
        private NotifySettings activeState;
        [SuppressMessage("ReSharper", "ConvertToAutoProperty")]
        public NotifySettings ActiveState
        {
            get { return activeState; }
            set { activeState = value; }
        }

        /// <summary>
        /// The static icon; TrayIconReset puts it back after animation, and Dispose disposes it.
        /// </summary>
        private System.Drawing.Icon defaultIcon;
        public System.Drawing.Icon Icon
        {
            get { return defaultIcon; }
            set
            {
                defaultIcon = value;
                TrayComponent.Icon = defaultIcon;
            }
        }

        public bool Visible
        {
            get { return TrayComponent.Visible; }
            private set
            {
                TrayComponent.Visible = value;
            }
        }

        /// <summary>
        /// Toggled only by the pause menu item and cleared by EndAnimation; volatile, so a read on
        /// any thread sees the latest write.
        /// </summary>
        private volatile bool wantPause;
        public bool WantPause
        {
            get { return wantPause; }
            private set { wantPause = value; }
        }

        public string Tooltip
        {
            get { return TrayComponent.Text; }
            set { TrayComponent.Text = value; }
        }

        private System.Windows.Forms.Control ownerControl;
        public System.Windows.Forms.Control OwnerControl
        {
            get { return ownerControl; }
            private set { ownerControl = value; }
        }

        public Notify(System.Windows.Forms.Control ownerControl)
        {
            // InitializeTrayIcon has to run before the Tooltip and Icon setters below, since both
            // write straight to TrayComponent.
            OwnerControl = ownerControl;
            InitializeTrayIcon();
            this.Tooltip = Resources.EVBENORTrayTooltip;
            this.Icon = Resources.Package;
            ActiveState = new NotifySettings();
            ActiveState.Tooltip = Resources.EVBENORTrayInProgress;
            ActiveState.ContextMenuStrip = InitializeContextMenu();
            FillTrayAnimationArray();
            // No Interval is set, so the Windows Forms timer ticks at its default of 100 ms, one
            // frame per tick.
            TrayAnimationTimer = new System.Windows.Forms.Timer();
            TrayAnimationTimer.Tick += TrayAnimationTimer_Tick;
        }

        private void InitializeTrayIcon()
        {
            TrayComponent = new System.Windows.Forms.NotifyIcon();
            // The icon is visible from construction on.
            TrayComponent.Visible = true;
            TrayComponent.MouseClick += new System.Windows.Forms.MouseEventHandler(TrayEVBENOR_MouseClick);
            TrayComponent.BalloonTipClicked += new System.EventHandler(TrayEVBENOR_BalloonTipClicked);
        }

        private System.Windows.Forms.ContextMenuStrip InitializeContextMenu()
        {
            AbortAnalysisToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            AbortAnalysisToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            AbortAnalysisToolStripMenuItem.Text = "Abort EVBENOR-Studio analysis";
            AbortAnalysisToolStripMenuItem.Click += AbortAnalysisToolStripMenuItem_Click;

            PauseAnalysisToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            PauseAnalysisToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            PauseAnalysisToolStripMenuItem.Text = "Pause EVBENOR-Studio analysis";
            PauseAnalysisToolStripMenuItem.Click += PauseAnalysisToolStripMenuItem_Click;
            
            System.Windows.Forms.ContextMenuStrip contextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            contextMenuStrip.SuspendLayout();

            #region Anchoring

            contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { AbortAnalysisToolStripMenuItem, PauseAnalysisToolStripMenuItem });

            contextMenuStrip.ResumeLayout(false);
            #endregion
            return contextMenuStrip;
        }

        public void ShowNotification(string caption, string message, int timeout)
        {
            // Tooltip is reset here, but while the animation timer runs, each tick replaces it
            // with ActiveState.Tooltip.
            ShowIcon();
            Tooltip = Resources.EVBENORTrayTooltip;
            ShowBalloonTip(caption, message, timeout);
        }

        public void BeginAnimation()
        {
            // The abort/pause menu is on the icon only between BeginAnimation and EndAnimation.
            TrayComponent.ContextMenuStrip = ActiveState.ContextMenuStrip;
            TrayAnimationSet(true, true);
        }

        public void EndAnimation()
        {
            // Clearing the flag means a session that ended while paused does not start the next
            // one paused; the reset also restores the pause item's text.
            this.WantPause = false;
            TrayComponent.ContextMenuStrip = null;
            TrayAnimationSet(false, true);
        }

        public void ShowIcon()
        {
            this.Visible = true;
        }

        public void HideIcon()
        {
            this.Visible = false;
        }

        private void TrayEVBENOR_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only a left click raises Click; other buttons are ignored here.
            if (e.Button != System.Windows.Forms.MouseButtons.Left) return;
            if (Click != null) Click(this, new System.EventArgs());
        }

        private void TrayEVBENOR_BalloonTipClicked(object sender, System.EventArgs e)
        {
            this.OnBalloonClick();
        }

        /// <summary>
        /// Public so callers can raise Click as if the balloon had been clicked.
        /// </summary>
        public void OnBalloonClick()
        {
            if (Click != null) Click(this, new System.EventArgs());
        }

        private void ShowBalloonTip(string caption, string message, int timeout)
        {

            // The timeout is in milliseconds, and every balloon uses the warning icon.
            TrayComponent.ShowBalloonTip(timeout, caption, message, System.Windows.Forms.ToolTipIcon.Warning);
        }

        private void FillTrayAnimationArray()
        {
            // The strip holds square frames side by side, each as wide as the strip is tall;
            // integer division drops any leftover width. Example: a 64x16 bitmap yields 4 frames
            // cut at x = 0, 16, 32 and 48.
            int frameSize = Resources.EvbenorTrayAnim_Orig.Height;
            this.TrayAnimationFrames = new System.Drawing.Icon[Resources.EvbenorTrayAnim_Orig.Width / frameSize];
            for (int frameCount = 0; frameCount < this.TrayAnimationFrames.Length; frameCount++)
            {
                System.Drawing.Rectangle cloneRect = new System.Drawing.Rectangle(frameCount * frameSize, 0, frameSize, frameSize);
                System.Drawing.Bitmap tmp = Resources.EvbenorTrayAnim_Orig.Clone(cloneRect, Resources.EvbenorTrayAnim_Orig.PixelFormat);
                // Each frame bitmap is turned into an icon through an HICON handle so it can be
                // assigned to NotifyIcon.Icon.
                this.TrayAnimationFrames[frameCount] = System.Drawing.Icon.FromHandle(tmp.GetHicon());
            }
        }

        private void TrayIconReset()
        {
            // Restoring Icon here replaces whatever animation frame was shown last; reached
            // through TrayAnimationSet from BeginAnimation and EndAnimation.
            TrayComponent.Icon  = Icon;
            CurrentTrayAnimationFrame = 0;
            pauseAnalysisToolStripMenuItem.Text = Resources.EVBENORTrayPauseAnalysis;
        }

        void TrayAnimationTimer_Tick(object sender, System.EventArgs e)
        {
            // While the icon is hidden the frame index does not advance, so the animation resumes
            // from the same frame once the icon is shown.
            if (!this.Visible) return;

            TrayComponent.Text = ActiveState.Tooltip;

            TrayComponent.Icon = TrayAnimationFrames[CurrentTrayAnimationFrame];
            // Wraps after the last frame: with 4 frames the indexes shown are 0, 1, 2, 3, 0, and
            // so on.
            if (CurrentTrayAnimationFrame == TrayAnimationFrames.Length - 1)
                CurrentTrayAnimationFrame = 0;
            else
                CurrentTrayAnimationFrame++;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.Icon != null) this.Icon.Dispose();
                if (this.TrayAnimationTimer != null) this.TrayAnimationTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        private
        delegate void TrayAnimationSetDelegate(bool _enable, bool _isReset);
        private
        void TrayAnimationSet(bool enable, bool isReset)
        {
                // The enable flag and the reset request both go to Utility.CommonUIInvoke with
                // OwnerControl; the lambda sets the timer's Enabled and, on reset, restores the
                // static icon, frame 0 and the pause text.
                Utility.CommonUIInvoke(OwnerControl,
                                   new TrayAnimationSetDelegate((_enable, _isReset) =>
                                                                                           {
                                                                                               TrayAnimationTimer.Enabled =
                                                                                                   _enable;

                                                                                               if (_isReset)
                                                                                               {
                                                                                                   TrayIconReset();
                                                                                               }
                                                                                           }), enable, isReset);
        }

        private void PauseAnalysisToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            WantPause = !WantPause;
            // Pausing stops the timer without a reset, so the icon freezes on its current frame
            // and resuming continues from there.
            TrayAnimationSet(!WantPause, false);
            if(WantPause)
            {
                pauseAnalysisToolStripMenuItem.Text = Resources.EVBENORTrayResumeAnalysis;
            }
            else
            {
                pauseAnalysisToolStripMenuItem.Text = Resources.EVBENORTrayPauseAnalysis;
            }
        }

        private void AbortAnalysisToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // Nothing happens when no handler is subscribed.
            if (AbortAnalysis != null)
            {
                AbortAnalysis(this, new System.EventArgs());
            }
        }
    }
    /// <summary>
    /// Plain holder for the tooltip and context menu that Notify applies while its animation runs.
    /// </summary>
    public class NotifySettings
    {
        private string tooltip;
        public string Tooltip
        {
            get { return tooltip; }
            set { tooltip = value; }
        }

        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        public System.Windows.Forms.ContextMenuStrip ContextMenuStrip
        {
            get { return contextMenuStrip; }
            set { contextMenuStrip = value; }
        }
    }
}
