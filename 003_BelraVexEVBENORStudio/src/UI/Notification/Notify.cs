/*
 * Wraps a tray NotifyIcon for a running analysis: it keeps an icon and tooltip, reports messages
 * as Windows toasts on OS major version 10 or later and as warning balloons otherwise, and
 * animates the icon with frames cut from one strip image. BeginAnimation attaches the abort/pause
 * context menu and starts the frame timer; EndAnimation clears pause, drops the menu and restores
 * the static icon. Timer changes are passed with OwnerControl to Utility.CommonUIInvoke. Left
 * clicks on the icon, balloon clicks and toast activation raise Click; the abort item raises
 * AbortAnalysis, and the pause item toggles WantPause.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.ComponentModel;

namespace BelraVex.ObmeRix.UI.Notification
{
    public class Notify : Component
    {
        public delegate void AbortAnalysisEventHandler(object sender, EventArgs e);
        public delegate void BalloonClickEventHandler(object sender, EventArgs e);

        private System.Windows.Forms.Timer TrayAnimationTimer { get; set; }
        private Icon[] TrayAnimationFrames { get; set; }
        private int CurrentTrayAnimationFrame { get; set; }
        private Icon DefaultIcon { get; set; }
        /// <summary>
        /// Volatile so a read on any thread sees the latest toggle from the menu handler.
        /// </summary>
        private volatile bool wantPause;

        /// <summary>
        /// Holds the tooltip written on each animation tick and the context menu installed by
        /// BeginAnimation.
        /// </summary>
        public NotifySettings ActiveState { get; set; }
        public Icon Icon
        {
            get { return DefaultIcon; }
            // Also pushes the icon to the tray; TrayIconReset reads this property to restore the
            // static icon after animating.
            set
            {
                DefaultIcon = value;
                TrayComponent.Icon = DefaultIcon;
            }
        }
        public Boolean Visible
        {
            get { return TrayComponent.Visible; }
            private set { TrayComponent.Visible = value; }
        }
        public Boolean WantPause
        {
            get { return wantPause; }
            private set { wantPause = value; }
        }
        public String Tooltip
        {
            get { return TrayComponent.Text; }
            set { TrayComponent.Text = value; }
        }
        public Control OwnerControl { get; private set; }

        public event BalloonClickEventHandler Click;
        public event AbortAnalysisEventHandler AbortAnalysis;

        private NotifyIcon TrayComponent { get; set; }
        private ToolStripMenuItem AbortAnalysisToolStripMenuItem { get; set; }
        private ToolStripMenuItem PauseAnalysisToolStripMenuItem { get; set; }

        #region Construction/Destruction
        /// <summary>
        /// InitializeTrayIcon must run first because the Tooltip and Icon setters write to
        /// TrayComponent. InitializeContextMenu must also run before any animation call, since
        /// TrayIconReset uses the pause item it creates. The timer keeps the WinForms default
        /// interval of 100 ms.
        /// </summary>
        public Notify(System.Windows.Forms.Control ownerControl)
        {
            OwnerControl = ownerControl;
            
            InitializeTrayIcon();

            Tooltip = Resources.EVBENORTrayTooltip;
            Icon = Resources.Package;

            ActiveState = new NotifySettings()
            {
                Tooltip = Resources.EVBENORTrayInProgress,
                ContextMenuStrip = InitializeContextMenu()
            };
            FillTrayAnimationArray();

            TrayAnimationTimer = new System.Windows.Forms.Timer { };
            TrayAnimationTimer.Tick += TrayAnimationTimer_Tick;
        }

        private void InitializeTrayIcon()
        {
            // Shown immediately, before any notification is requested.
            TrayComponent = new NotifyIcon { Visible = true };
            TrayComponent.MouseClick += TrayEVBENOR_MouseClick;
            TrayComponent.BalloonTipClicked += TrayEVBENOR_BalloonTipClicked;
        }

        private ContextMenuStrip InitializeContextMenu()
        {
            AbortAnalysisToolStripMenuItem = new ToolStripMenuItem()
            {
                DisplayStyle = ToolStripItemDisplayStyle.Text,
                Text = "Abort EVBENOR-Studio analysis"
            };
            AbortAnalysisToolStripMenuItem.Click += AbortAnalysisToolStripMenuItem_Click;

            PauseAnalysisToolStripMenuItem = new ToolStripMenuItem()
            {
                DisplayStyle = ToolStripItemDisplayStyle.Text,
                Text = "Pause EVBENOR-Studio analysis"
            };
            PauseAnalysisToolStripMenuItem.Click += PauseAnalysisToolStripMenuItem_Click;

            ContextMenuStrip ret = new ContextMenuStrip();
            // Suspending layout batches the item additions; ResumeLayout(false) does not force an
            // immediate layout pass.
            ret.SuspendLayout();

            ret.Items.AddRange(new ToolStripItem[] { AbortAnalysisToolStripMenuItem, PauseAnalysisToolStripMenuItem } );

            ret.ResumeLayout(false);
            return ret;
        }
        #endregion

        #region Show/Hide
        /// <summary>
        /// The timeout reaches only the balloon path; the toast path ignores it. Errors raised
        /// while creating the toast are reported to Utility.ProcessInternalError. Errors on the
        /// toast's own thread are swallowed there and never reach this handler.
        /// </summary>
        public void ShowNotification(string caption, string message, int timeout)
        {
            // update/show icon
            ShowIcon();

            Tooltip = Resources.EVBENORTrayTooltip;

            if (Environment.OSVersion.Version.Major >= 10)
            {
                // display error as WinRT-notification
                try
                {
                    CallWrapToastNotification(caption, message, timeout);
                }
                catch (Exception ex)
                {
                    Utility.ProcessInternalError(ex);
                }
            }
            else
            {
                // display error as ballon
                ShowBalloonTip(caption, message, timeout);
            }
        }

        private void CallWrapToastNotification(string caption, string message, int timeout)
        {
            // A new wrapper per call, so each toast has its own wait flag and worker thread.
            WrapToastNotification toastNotification = new WrapToastNotification(this);
            toastNotification.ShowToastNotification(caption, message);
        }

        /// <summary>
        /// Installs the menu, then enables the timer and resets the icon and frame index.
        /// </summary>
        public void BeginAnimation()
        {
            TrayComponent.ContextMenuStrip = ActiveState.ContextMenuStrip;
            TrayAnimationSet(true, true);
        }

        /// <summary>
        /// Clearing WantPause means the next run starts unpaused. Removing the menu hides the abort
        /// and pause items while idle.
        /// </summary>
        public void EndAnimation()
        {
            WantPause = false;
            TrayComponent.ContextMenuStrip = null;
            TrayAnimationSet(false, true);
        }

        public void ShowIcon()
        {
            Visible = true;
        }

        public void HideIcon()
        {
            Visible = false;
        }
        #endregion

        #region Events
        private void TrayEVBENOR_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only left clicks raise Click. A right click opens the context menu, when one is
            // attached.
            if (e.Button != MouseButtons.Left) return;
            // Copying to a local first means a handler unsubscribed after the null check cannot
            // cause a null call.
            BalloonClickEventHandler handler = Click;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        private void TrayEVBENOR_BalloonTipClicked(object sender, EventArgs e)
        {
            this.OnBalloonClick();
        }

        /// <summary>
        /// Public so WrapToastNotification can raise Click when a toast is activated.
        /// </summary>
        public void OnBalloonClick()
        {
            BalloonClickEventHandler handler = Click;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        private void ShowBalloonTip(string caption, string message, int timeout)
        {
            // Timeout is in milliseconds and the balloon always carries a warning icon.
            TrayComponent.ShowBalloonTip(timeout, caption, message, ToolTipIcon.Warning);
        }

        #endregion

        #region Tray Animation

        private void FillTrayAnimationArray()
        {
            // Frames are squares whose side equals the strip's height. For example, a 64x16 strip
            // yields 4 frames at x offsets 0, 16, 32 and 48; integer division drops any leftover
            // columns.
            Int32 wUniside = Resources.EvbenorTrayAnim_Orig.Height;

            TrayAnimationFrames = new Icon[Resources.EvbenorTrayAnim_Orig.Width / wUniside];
            for (Int32 s = 0; s < TrayAnimationFrames.Length; s++)
            {
                Rectangle rect_withRectangle = new Rectangle((s * wUniside), 0, wUniside, wUniside);
                Bitmap bmp_copy = Resources.EvbenorTrayAnim_Orig.Clone(rect_withRectangle, Resources.EvbenorTrayAnim_Orig.PixelFormat);
                TrayAnimationFrames[s] = Icon.FromHandle(bmp_copy.GetHicon());
            }
        }

        /// <summary>
        /// Restores the static icon, sets the next frame to 0 and resets the menu label to its
        /// pause text.
        /// </summary>
        private void TrayIconReset()
        {
            TrayComponent.Icon = Icon;
            CurrentTrayAnimationFrame = 0;
            PauseAnalysisToolStripMenuItem.Text = Resources.EVBENORTrayPauseAnalysis;
        }

        /// <summary>
        /// The frame advances only while the icon is visible, wrapping from the last index to 0.
        /// With four frames the sequence is 0, 1, 2, 3, 0.
        /// </summary>
        private void TrayAnimationTimer_Tick(object sender, EventArgs e)
        {
            if (Visible)
            {
                TrayComponent.Text = ActiveState.Tooltip;
                TrayComponent.Icon = TrayAnimationFrames[CurrentTrayAnimationFrame];

                if (CurrentTrayAnimationFrame == TrayAnimationFrames.Length - 1)
                {
                    CurrentTrayAnimationFrame = 0;
                }
                else
                {
                    CurrentTrayAnimationFrame++;
                }
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Icon != null) Icon.Dispose();
                if (TrayAnimationTimer != null) TrayAnimationTimer.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The lambda needs a concrete delegate type so it can be handed over with an object array
        /// of arguments.
        /// </summary>
        private delegate void TrayAnimationSetDelegate(bool _enable, bool _isReset);

        /// <summary>
        /// Enable starts or stops the timer; isReset also restores the static icon and frame 0.
        /// Pausing passes false, so the icon freezes on its current frame.
        /// </summary>
        private void TrayAnimationSet(bool enable, bool isReset)
        {
            Utility.CommonUIInvoke(OwnerControl, (TrayAnimationSetDelegate)((_enable, _isReset) =>
            {
                TrayAnimationTimer.Enabled = _enable;
                if (_isReset)
                {
                    TrayIconReset();
                }
            }), new object[] { enable, isReset });
        }

        /// <summary>
        /// Each click flips the flag: pausing stops the timer and shows the resume text, and
        /// resuming restarts it from the frame it stopped on.
        /// </summary>
        void PauseAnalysisToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.WantPause = !this.WantPause;

            TrayAnimationSet(!this.WantPause, false);

            if (this.WantPause)
            {
                PauseAnalysisToolStripMenuItem.Text = Resources.EVBENORTrayResumeAnalysis;
            }
            else
            {
                PauseAnalysisToolStripMenuItem.Text = Resources.EVBENORTrayPauseAnalysis;
            }
        }

        void AbortAnalysisToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AbortAnalysisEventHandler handler = AbortAnalysis;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }
    }

    /// <summary>
    /// Plain holder for the tooltip and menu used while the analysis runs.
    /// </summary>
    public class NotifySettings
    {
        public String Tooltip { get; set; }
        public ContextMenuStrip ContextMenuStrip { get; set; }
    }
}
