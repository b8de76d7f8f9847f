/*
 * Dockable tool window titled Analyzer Output that wraps a DynamicErrorListControl, docked at the
 * bottom by default and hidden rather than destroyed when closed. Show gives it a float pane sized
 * from the primary screen the first time, and going back to a docked state brings the main MDI
 * form forward.
 */
using System;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using BelraVex.ObmeRix.UI.DynamicErrorList;

namespace BelraVex.ObmeRix.Standalone
{
	class OutputToolwindow : DockContent
	{
		readonly DynamicErrorListControl ErrorList;
		
        public OutputToolwindow()
        {
            this.Text = "Analyzer Output";
			this.Icon = Resources.Package;
            this.HideOnClose = true;
            this.ShowHint = DockState.DockBottom;
            this.DockAreas = DockAreas.DockBottom | DockAreas.DockTop | DockAreas.DockLeft | DockAreas.DockRight | DockAreas.Document | DockAreas.Float;
			this.Icon = Resources.Package;
			ErrorList = new DynamicErrorListControl();
			ErrorList.Dock = DockStyle.Fill;
            ErrorList.Font = StandaloneTool.ParentMDIForm.Font;
			Controls.Add(ErrorList);

			ContextMenuStrip cMenu = new ContextMenuStrip();
            cMenu.Items.Add("Close");
            cMenu.Items[0].Click += this.menuClose_Click;
            this.TabPageContextMenuStrip = cMenu;
        }
		
		void menuClose_Click(object sender, EventArgs e)
		{
			// HideOnClose is set in the constructor, so this menu hides the window and the error
			// list keeps its contents.
			if(this.HideOnClose)
				this.Hide();
			else
				this.Close();
		}
		
		// Override show method to ensure that when we show the toolbar via the View menu if will be floating
		public new void Show(DockPanel dockPanel)
		{
			base.Show(dockPanel);
            // The float pane is made only once; on a 1920 by 1040 working area the floating window
            // becomes 1440 by 346 pixels.
            if(this.FloatPane == null)
            {
                this.FloatPane = this.DockPanel.Theme.Extender.DockPaneFactory.CreateDockPane(this, DockState.Float, false);
                FloatWindow floatWindow = this.FloatPane.FloatWindow;

                if (floatWindow != null)
                {
                    floatWindow.Width = (int)(Screen.PrimaryScreen.WorkingArea.Width * 0.75);
                    floatWindow.Height = Screen.PrimaryScreen.WorkingArea.Height / 3;
                }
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

        protected override void Dispose(bool disposing)
        {
            // The lock and flag make repeated Dispose calls return at once; the error list is
            // released only on the disposing path.
            lock (_locker)
            {
                if (disposed)
                {
                    return;
                }

                if (disposing)
                {
                    ErrorList.Dispose();
                }

                base.Dispose(disposing);
                disposed = true;
            }
        }
    }
}
