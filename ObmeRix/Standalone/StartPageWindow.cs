/*
 * Document-only tab hosting a StartPage control that fills it and uses the main MDI form's font.
 */
using System.Windows.Forms;
using System.Drawing;
using WeifenLuo.WinFormsUI.Docking;
using BelraVex.ObmeRix.UI;

namespace BelraVex.ObmeRix.Standalone
{
	class StartPageWindow : DocumentBase
	{
        private readonly StartPage sp;

        readonly object _locker = new object();
        bool disposed;

        public StartPageWindow()
        {
            this.Text = "Start Page";
            this.Icon = Resources.Package;
            this.ShowHint = DockState.Document;
            this.DockAreas = DockAreas.Document;
            this.Icon = Resources.Package;

            this.sp = new StartPage();
            this.sp.Dock = DockStyle.Fill;
            this.sp.Font = StandaloneTool.ParentMDIForm.Font;

            this.Controls.Add(this.sp);
        }

        /// <summary>
        /// The lock and flag stop a second Dispose from running again; the StartPage control is
        /// disposed only when disposing is true, before the base releases the tab.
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
                    this.sp.Dispose();
                }

                base.Dispose(disposing);
                disposed = true;
            }
        }
    }
}
