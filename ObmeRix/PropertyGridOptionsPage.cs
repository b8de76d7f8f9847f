/*
 * Provides options pages whose content is a PropertyGrid that shows the page object itself. It is
 * wrapped in a UserControl that is created on the first read of Filler and disposed once, under a
 * lock.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;
using System.ComponentModel;


namespace BelraVex.ObmeRix
{
  public abstract class PropertyGridOptionsPage : OptionsPage
  {
    [Browsable(false)]
    public UInt32 Mode { get; }

    #region Control management 

    private UserControl _userCtrl = null;

    [Browsable(false)]
    public override Control Filler
    {
      get
      {
        if (_userCtrl == null)
          InitializeFiller();

        return _userCtrl;
      }
    }

    protected override void CreateFiller()
    {
      // SelectedObject = this makes the grid list this page's own browsable properties, so
      // Browsable(false) keeps Filler and Mode out of it.
      var propertyGrid = new PropertyGrid
      {
        PropertySort = PropertySort.Categorized,
        ToolbarVisible = false,
        SelectedObject = this,
        Dock = DockStyle.Fill,
      };

      // The grid sits inside a UserControl, and that UserControl is what Filler returns and what
      // Dispose releases.
      _userCtrl = new UserControl();
      _userCtrl.Controls.Add(propertyGrid);
      _userCtrl.Dock = DockStyle.Fill;
    }


    private readonly object _locker = new object();
    private bool disposed;

    protected override void Dispose(bool disposing)
    {
      lock (_locker)
      {

        if (disposed)     return;

        // The UserControl is disposed only on explicit disposal. Disposing it also disposes the
        // grid it contains.
        if (disposing && _userCtrl != null)
          _userCtrl.Dispose();

        disposed= true;
        base .Dispose(disposing);
      }
    }

    #endregion
  }
}
