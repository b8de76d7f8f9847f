/*
 * Edits the keyword message filters through a WPF control that the base page hosts. The Filters
 * setter drops null and empty entries before storing the array in the shared settings.
 * OnDeactivate hands control to the WPF control, and OnApply saves only the Filters target. The
 * storage overrides are empty, so DialogPage persists nothing for this page.
 */
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.Runtime.InteropServices;
using System;
using System.ComponentModel;
using System.Windows;

using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.UI.OptionsPages.KeywordMessageFiltering;

namespace BelraVex.ObmeRix
{
  [Guid(GuidList.guidPageMessageSuppressionString)]
  public class OptionsPageMessageSuppression : WPFHostOptionsPage
  {
    #region Wpf control management
    /// <summary>
    /// The field has the concrete control type so that OnDeactivate can call
    /// ProcessPageDeactivation on it.
    /// </summary>
    private KeywordMessageFilteringControl _wpfControl = null;

    protected override UIElement WPFControl
    {
      get
      {
        // The control is created on the first read of WPFControl and reused afterwards.
        if (_wpfControl == null)
          _wpfControl = new KeywordMessageFilteringControl(this);

        return _wpfControl;
      }
    }
    #endregion

    #region Properties

    [System.ComponentModel.Description("When it's necessary to hide from analyzer's report some of the errors containing particular words or phrases, add these words to keyword message filter.")]
    [System.ComponentModel.DefaultValue("")]
    public string[] Filters
    {
      get
      {
        return SettingsManager.Instance.Settings.Filters;
      }
      set
      {
        try
        {
          System.Collections.Generic.List<string> listValue = new System.Collections.Generic.List<string>();
          // Null and empty entries are dropped while the order of the rest is kept. For example,
          // {"foo", "", "bar"} is stored as {"foo", "bar"}.
          for (int i = 0; i < value.Length; i++)
          {
            string tempValue = value[i];
            if (!string.IsNullOrEmpty(tempValue))
              listValue.Add(tempValue);
          }
          SettingsManager.Instance.Settings.Filters = listValue.ToArray();
        }
        catch (System.Exception exception)
        {
          Utility.ErrorMessage(exception.Message, EnvironmentUtils.GetAppName());
        }
      }
    }
    #endregion


    protected override string GetPageName()
    {
      return "Keyword Message Filtering";
    }

    public override void SaveSettingsToStorage()
    {
    }
    public override void LoadSettingsFromStorage()
    {
    }
    public override void SaveSettingsToXml(IVsSettingsWriter writer)
    {
    }
    public override void LoadSettingsFromXml(IVsSettingsReader reader)
    {
    }

    /// <summary>
    /// The base deactivation handling is not called; only the control's own deactivation step runs.
    /// </summary>
    protected override void OnDeactivate(CancelEventArgs e)
    {
      _wpfControl.ProcessPageDeactivation();
    }

    protected override void OnApply(DialogPage.PageApplyEventArgs e)
    {
      // Only the Filters target is saved, not the whole settings set.
      SettingsManager.Instance.Save(target: SettingsManager.SettingTarget.Filters);
    }
  }
}
