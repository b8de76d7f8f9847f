/*
 * Shows the user name and license key in a property grid, together with two read-only fields
 * derived from them. Setting either key field trims it, stores it in the shared settings and
 * reloads the license info, which can show a dialog. RefreshProperties.All makes the grid re-read
 * LicenseType and LicenseValidThru afterwards. LicenseType reloads the license info quietly on
 * each read when both fields are filled. LicenseValidThru only reads the registration state left
 * by the last reload.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.Runtime.InteropServices;
using BelraVex.ObmeRix.CommonTypes;
using System.ComponentModel;

namespace BelraVex.ObmeRix
{
  [Guid(GuidList.guidPageRegistrationString)]
  public class OptionsPageRegistration : PropertyGridOptionsPage
  {
    public OptionsPageRegistration()
    {}

    protected override string GetPageName()
    {
      return "Registration";
    }

    /// <summary>
    /// This reloads the license info from the current settings, then reports the outcome when
    /// showDialog is true. An invalid state shows an error, and a valid or expired state with both
    /// fields filled shows the mode and expiry date.
    /// </summary>
    private void ResetRegistrationInformation(bool showDialog = true)
    {
      LicenseInfo.RegistrationStates oldState = SettingsManager.Instance.LicenseInfo.RegistrationState;

      try
      {
        SettingsManager.Instance.LicenseInfo.Reload(SettingsManager.Instance.Settings, Utility.ProxyRequestHandler, null);
      }
      catch (System.Exception e)
      {
        if (showDialog)
        {
          // A Win32Exception raised while System.Diagnostics.Process starts a process is reported
          // as a corrupted install, with the exception message. Any other exception goes to
          // ProcessInternalError.
          if (e is System.ComponentModel.Win32Exception &&
              e.TargetSite != null && e.TargetSite.Name.Equals("StartWithCreateProcess") &&
              e.TargetSite.DeclaringType != null && e.TargetSite.DeclaringType.Equals(typeof(System.Diagnostics.Process)))
            Utility.ErrorMessage(string.Format(Resources.InstallCorruptedState, e.Message), EnvironmentUtils.GetAppName() + " falal error");
          else
            Utility.ProcessInternalError(e);
        }
      }


      // This check runs even after a failed reload, using whatever state the license info then
      // holds.
      if (SettingsManager.Instance.LicenseInfo.RegistrationState == LicenseInfo.RegistrationStates.Invalid)
      {
        // Reading LicenseType here runs another, silent reload before the text is chosen.
        if (showDialog)
          Utility.ErrorMessage(this.LicenseType,
                               EnvironmentUtils.GetAppName());
      }
      else if (!string.IsNullOrEmpty(this.Name) && !string.IsNullOrEmpty(LicenseKey))
      {
        if (showDialog)
          Utility.InformationMessage(Resources.CurrentMode + this.LicenseType +
                                   "\nLicense Valid Thru: " + this.LicenseValidThru + "");
      }
    }


    [Category("Registration")]
    [Description("Enter registration name here.")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    public string Name
    {
      get { return SettingsManager.Instance.Settings.UserName; }

      set
      {
        // Trimming comes before storing, so surrounding whitespace never reaches the reload.
        SettingsManager.Instance.Settings.UserName = value.ExtendedTrim();
        ResetRegistrationInformation();
      }
    }

    [Category("Registration")]
    [Description("Enter license key here.")]
    [DefaultValue("")]
    [RefreshProperties(RefreshProperties.All)]
    public string LicenseKey
    {
      get { return SettingsManager.Instance.Settings.SerialNumber; }
      set
      {
        SettingsManager.Instance.Settings.SerialNumber = value.ExtendedTrim();
        ResetRegistrationInformation();
      }
    }

    [Category("License")]
    [Description("Type of license.")]
    public string LicenseType
    {
      get
      {
        // When either field is empty, "Trial" is returned without any reload.
        if (string.IsNullOrEmpty(SettingsManager.Instance.Settings.SerialNumber)
          || string.IsNullOrEmpty(SettingsManager.Instance.Settings.UserName))
          return "Trial";

        // A silent reload on every read keeps the text in step with the current name and key.
        ResetRegistrationInformation(false);
        
        switch(SettingsManager.Instance.LicenseInfo.RegistrationState)
        {
          case LicenseInfo.RegistrationStates.Valid:
          // An expired license still reports its license type, just as a valid one does.
          case LicenseInfo.RegistrationStates.Timeout:                
            // The text is the Description attribute of the LicenseTypes member whose name matches
            // the current license type.
            return ReflectionUtils.GetAttributes<DescriptionAttribute, LicenseInfoExtensions.LicenseTypes>(SettingsManager.Instance.LicenseInfo.licenseType.ToString()).First().Description;
          case LicenseInfo.RegistrationStates.Invalid:
            return "Incorrect registration info";
          default:
            return "Trial";
        }
      }
    }

   
    [Category("License")]
    [Description("License Expiration Date. You must renew your license to use it after this date.")]
    public string LicenseValidThru
    {
      get
      {
        switch (SettingsManager.Instance.LicenseInfo.RegistrationState)
        {
          case LicenseInfo.RegistrationStates.Valid:
          case LicenseInfo.RegistrationStates.Timeout:
            // DateTime.MinValue marks an expiration date that is not known, and it is shown as
            // "Unknown".
            return SettingsManager.Instance.LicenseInfo.ExpirationDate == DateTime.MinValue ? "Unknown" : SettingsManager.Instance.LicenseInfo.ExpirationDate.ToShortDateString();
          case LicenseInfo.RegistrationStates.Invalid:
            return "Unknown";
          default:
            return "Trial";
        }
      }
    }

    public override void SaveSettingsToStorage()
    {}
    public override void LoadSettingsFromStorage()
    {}
    public override void SaveSettingsToXml(IVsSettingsWriter writer)
    {  }
    public override void LoadSettingsFromXml(IVsSettingsReader reader)
    {}

    protected override void OnDeactivate(System.ComponentModel.CancelEventArgs e)
    {
    }

    protected override void OnApply(DialogPage.PageApplyEventArgs e)
    {
      // All settings are saved, including the registration name and key.
      SettingsManager.Instance.Save();
    }
  }
}
