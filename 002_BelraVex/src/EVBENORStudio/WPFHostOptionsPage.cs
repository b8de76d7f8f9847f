/*
 * Hosts a WPF element inside a WinForms ElementHost, so that WPF content can be used as an options
 * page. The host is created lazily on the first read of Filler, through the base InitializeFiller
 * and CreateFiller. It is disposed once, under a lock, before the base disposal runs.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Microsoft.VisualStudio.Shell;

namespace BelraVex.ObmeRix
{
  public abstract class WPFHostOptionsPage : OptionsPage
  {
    protected abstract UIElement WPFControl { get; }

    #region Control management

    private ElementHost _wpfHost = null;

    [System.ComponentModel.Browsable(false)]
    public override Control Filler
    {
      get
      {
        // The first read builds the host through InitializeFiller, which also hooks the visibility
        // handler.
        if (_wpfHost == null)
          InitializeFiller();

        return _wpfHost;
      }
    }

    protected override void CreateFiller()
    {
      _wpfHost = new ElementHost
      {
        Child = WPFControl,
        Dock = DockStyle.Fill,
      };
    }

    private readonly object _locker = new object();
    private bool disposed;


    protected override void Dispose(bool disposing)
    {
      lock (_locker)
      {

        if (disposed)     return;

        // The host is released only on explicit disposal, not on finalization.
        if (disposing && _wpfHost != null)
          _wpfHost.Dispose();

        disposed = true;
        base .Dispose(disposing);
      }
    }

    #endregion
  }
}
