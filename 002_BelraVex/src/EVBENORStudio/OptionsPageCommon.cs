/*
 * Shows the common analyzer settings in a property grid. Each property reads and writes straight
 * through to SettingsManager.Instance.Settings, so an edit changes the shared settings object at
 * once, and OnApply then saves it through SettingsManager. ThreadCount turns non-positive counts
 * into the processor count. It warns about counts above the core count but still keeps them.
 * DialogPage's own storage and XML persistence are replaced by empty overrides, so this page does
 * not persist anything itself.
 */
using System;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.Runtime.InteropServices;
using System.ComponentModel;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
  [Guid(GuidList.guidPageCommonString)]
  public class OptionsPageCommon : PropertyGridOptionsPage
  {
    protected override string GetPageName()
    {
      return "Common Analyzer Settings";
    }


    [Description("EVBENOR-Studio can check for new releases on updates.example site.")]
    public bool CheckForNewVersions
    {
      get { return SettingsManager.Instance.Settings.CheckForNewVersions; }
      set { SettingsManager.Instance.Settings.CheckForNewVersions = value; }
    }

    [Description("Enter the number of threads to be used for analysis. Number of processor cores is recommended by default.")]
    public int ThreadCount
    {
      get
      {
        // A stored count of zero or less is replaced by the processor count, at least 1, and
        // written back before it is returned. For example, a stored 0 on an 8-core machine is
        // saved and shown as 8.
        if (SettingsManager.Instance.Settings.ThreadCount <= 0)
          SettingsManager.Instance.Settings.ThreadCount = Math.Max(1, Environment.ProcessorCount);
        return SettingsManager.Instance.Settings.ThreadCount;
      }
      set
      {
        // A count above the core count is warned about but still stored. For example, 12 on an
        // 8-core machine shows the warning and saves 12. Non-positive input falls back to the
        // processor count, and any other value is stored as given.
        if (value > Environment.ProcessorCount)
        {
          String tempMsg = null;
          // The license-limit text is added only when the value also exceeds the non-enterprise
          // thread limit and the current license type is not the enterprise one.
          if (value > LicenseInfo.EffectiveMaxNonEnterpriseThreadsCount &&
            SettingsManager.Instance.LicenseInfo.licenseType != LicenseInfoExtensions.LicenseTypes.EnterpriseLicense)
            tempMsg = String.Format(Resources.MaxThreadsNonEnterprise, 16, LicenseInfo.EffectiveMaxNonEnterpriseThreadsCount);

          String mainMsg = String.Format(Resources.MaxThread, Environment.ProcessorCount, value);
          // When both messages apply, the license message comes first and a blank line separates
          // it from the core-count message.
          tempMsg = String.IsNullOrEmpty(tempMsg) ? mainMsg : tempMsg+Environment.NewLine+Environment.NewLine+mainMsg;

          Utility.WarningMessage(tempMsg);
          SettingsManager.Instance.Settings.ThreadCount = value;
        }
        else if (value <= 0)
          SettingsManager.Instance.Settings.ThreadCount = Math.Max(1, Environment.ProcessorCount);
        else
          SettingsManager.Instance.Settings.ThreadCount = value;
      }
    }

    [Description("If you set this option to false then the C++ analyzer will generate command files for running the analysis from outside IDE through the command line. C# analyzer will create performance log files for each source file analyzed.")]
    public bool RemoveIntermediateFiles
    {
      get { return SettingsManager.Instance.Settings.RemoveIntermediateFiles; }
      set { SettingsManager.Instance.Settings.RemoveIntermediateFiles = value; }
    }

    /// <summary>
    /// These empty overrides replace DialogPage's registry and XML persistence for this page, so
    /// the values live only in the shared settings object until OnApply saves it.
    /// </summary>
    public override void SaveSettingsToStorage()
    {}
    public override void LoadSettingsFromStorage()
    {}
    public override void SaveSettingsToXml(IVsSettingsWriter writer)
    {}
    public override void LoadSettingsFromXml(IVsSettingsReader reader)
    {}

    /// <summary>
    /// The empty body means the base deactivation handling does not run for this page.
    /// </summary>
    protected override void OnDeactivate(System.ComponentModel.CancelEventArgs e)
    {
    }

    protected override void OnApply(DialogPage.PageApplyEventArgs e)
    {
      // Save is called without a target here, unlike the pages that save a single settings target.
      SettingsManager.Instance.Save();
    }
  }
}
