using System;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;
using System.ComponentModel;
using System.Windows;

using BelraVex.ObmeRix.UI.DynamicErrorList;

namespace BelraVex.ObmeRix
{
  /// <summary>
  /// Base for option pages: subclasses supply the hosted control, build it on demand and name the
  /// page.
  /// </summary>
  public abstract class OptionsPage : DialogPage
  {
    public abstract Control Filler { get; }
    protected abstract void CreateFiller();
    protected abstract string GetPageName();

    public event OnOpenPageEventHandler   PreviewOpenPage;
    public event OnClosePageEventHandler  PreviewClosePage;

    // Window property returns the handle to the window the 
    // Property Grid control. Because our PropertyPage is a 
    // wrapper around that control, it is easy to just return its
    // instance after ensuring that it exists.
    protected override IWin32Window Window
    {
      // The hosting dialog shows whatever control Filler returns, so Filler must create it on
      // first access.
      get { return Filler; }
    }


    protected void InitializeFiller()
    {
      CreateFiller();

      // Subscribed once, right after creation, so the page reflects the analysis state whenever it
      // is shown.
      Filler.VisibleChanged += filler_VisibleChanged;
    }

    private void filler_VisibleChanged(object sender, System.EventArgs e)
    {
      var   control = sender as Control;
      if (control != null)
      {
        // Pages are disabled while analysis runs so settings cannot change mid-run.
        control.Enabled = !ProcessingStarted.IsRunning;
      }
    }




    // We override the ToString function to provide the correct
    // category name for our properties
    public override string ToString()
    {
      return GetPageName();
    }

    private readonly object _locker = new object();
    private bool disposed;

    /// <summary>
    /// Guarded so base disposal runs at most once even if Dispose is called again.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      lock (_locker)
      {

        if (disposed)     return;

        base .Dispose(disposing);
        disposed= true;
      }
    }

    protected override void OnActivate(CancelEventArgs e)
    {
      var temp = PreviewOpenPage;
      if (temp != null)
      {
        temp(this, e);
      }

      base.OnActivate(e);
    }

    /// <summary>
    /// Subscribers are notified first; settings are reloaded and the error list refreshed only when
    /// no analysis is running.
    /// </summary>
    protected override void OnClosed(System.EventArgs e)
    {
      var temp = PreviewClosePage;

      if (temp != null)
      {
        temp(this, e);
      }

      if (!ProcessingStarted.IsRunning)
      {
        // Reloads only the listed targets from storage, discarding unapplied edits to them.
        SettingsManager.Instance.Load(target:SettingsManager.SettingTarget.IET| SettingsManager.SettingTarget.Tasks | SettingsManager.SettingTarget.DontCheckFiles);

        ProcessingEngine.PluginInstance.UpdateIncrementalAnalysisMenuItem(false);

        var   instance = DynamicErrorListControl.Instance;
        if (instance != null)
        {
          instance.RefreshErrorList();
          instance.DumpTestData();
          if (SettingsManager.Instance.Settings.ColumnStates.File_IsFullPath)
            instance.Refresh();
        }
      }
    }


  }
}
