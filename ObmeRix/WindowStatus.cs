using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// The view helper of the report tool window's frame (VSFPROPID_ViewHelper): the frame tells
    /// it when the window is shown, hidden, moved, resized, docked or closed, and it passes each of
    /// these on as StatusChange, on which the report control repaints. It keeps the output pane
    /// the window belongs with.
    /// </summary>
    public class WindowStatus : IVsWindowFrameNotify3
    {
        public WindowStatus(IVsOutputWindowPane outputPane)
        {
            OutputPane = outputPane;
        }

        public event EventHandler StatusChange;

        public IVsOutputWindowPane OutputPane { get; }

        private void OnStatusChange()
        {
            StatusChange?.Invoke(this, EventArgs.Empty);
        }

        public int OnShow(int fShow)
        {
            OnStatusChange();
            return VSConstants.S_OK;
        }

        public int OnMove(int x, int y, int w, int h)
        {
            OnStatusChange();
            return VSConstants.S_OK;
        }

        public int OnSize(int x, int y, int w, int h)
        {
            OnStatusChange();
            return VSConstants.S_OK;
        }

        public int OnDockableChange(int fDockable, int x, int y, int w, int h)
        {
            OnStatusChange();
            return VSConstants.S_OK;
        }

        public int OnClose(ref uint pgrfSaveOptions)
        {
            OnStatusChange();
            return VSConstants.S_OK;
        }
    }
}
