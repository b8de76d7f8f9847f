/*
 * Shows a property-grid page where the registration name and license key are entered, and displays
 * the resulting license type and expiry. Setting either value trims it, stores it in the settings,
 * and reloads the license information with messages turned on. LicenseType reloads silently before
 * mapping the registration state to text. LicenseValidThru reads whatever state the last reload
 * left. RefreshProperties.All makes the grid re-read the License category after each edit. Apply
 * only saves the settings, and the storage overrides do nothing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
    [Guid(GuidList.guidPageRegistrationString)]
    public class OptionsPageRegistration : PropertyGridOptionsPage
    {
        public OptionsPageRegistration()
        {
        }

        protected override string GetPageName()
        {
            return "Registration";
        }

        /// <summary>
        /// Reloads the license information using the current settings and the proxy handler. With
        /// showDialog false, load errors and results are silent and only the state changes.
        /// </summary>
        private void ResetRegistrationInformation(bool showDialog = true)
        {
            var unregistratedState = SettingsManager.Instance.LicenseInfo.RegistrationState;
             
            try
            {
                SettingsManager.Instance.LicenseInfo.Reload(
                    SettingsManager.Instance.Settings, 
                    Utility.ProxyRequestHandler);
            }
            catch (Exception e)
            {
                if (showDialog)
                {
                    // A Win32Exception thrown from Process.StartWithCreateProcess means a process
                    // could not be started. It gets the install-corrupted message, and every other
                    // error goes to ProcessInternalError.
                    if (e is System.ComponentModel.Win32Exception
                        && e.TargetSite != null
                        && e.TargetSite.Name.Equals("StartWithCreateProcess")
                        && e.TargetSite.DeclaringType != null
                        && e.TargetSite.DeclaringType.Equals(typeof(System.Diagnostics.Process)))
                    {
                        Utility.ErrorMessage(string.Format(Resources.InstallCorruptedState, e.Message),
                            EnvironmentUtils.GetAppName() + " falal error");
                    }
                    else
                    {
                        Utility.ProcessInternalError(e);
                    }
                }
            }

            // Reading LicenseType in either message branch triggers another silent reload. The
            // text shown therefore reflects that second reload.
            if (SettingsManager.Instance.LicenseInfo.RegistrationState == LicenseInfo.RegistrationStates.Invalid || 
                SettingsManager.Instance.LicenseInfo.RegistrationState == LicenseInfo.RegistrationStates.Timeout)
            {
                if (showDialog)
                {
                    if (SettingsManager.Instance.LicenseInfo.IsFreeLicense())
                    {
                        Utility.InformationMessage("The free EVBENOR-Studio licensing program is discontinued. " +
                                           "Please check other available licensing options for commercial and open source projects on our website.");
                    }
                    else
                    {
                        Utility.ErrorMessage(LicenseType, EnvironmentUtils.GetAppName());
                    }
                }
            } else if (string.IsNullOrEmpty(Name) == false && string.IsNullOrEmpty(LicenseKey) == false)
            {   
                if(showDialog)
                {
                    Utility.InformationMessage(Resources.CurrentMode + LicenseType + "\nLicense Valid Thru: " + LicenseValidThru);
                }
            }
        }

        #region Properties
        [Category("Registration")]
        [Description("Enter registration name here.")]
        [DefaultValue("")]
        [RefreshProperties(RefreshProperties.All)]
        public string Name
        {
            get { return SettingsManager.Instance.Settings.UserName; }
            set
            {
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
            get
            { 
                return SettingsManager.Instance.Settings.SerialNumber;
            }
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
            // An empty key or name returns "Trial" with no reload. Otherwise the license is
            // reloaded silently on every read. For example, Timeout gives "Expired License",
            // Invalid gives "Incorrect registration info", and any unlisted state gives "Trial".
            get
            {
                if (string.IsNullOrEmpty(SettingsManager.Instance.Settings.SerialNumber)
                    || string.IsNullOrEmpty(SettingsManager.Instance.Settings.UserName))
                {
                    return "Trial";
                }

                ResetRegistrationInformation(false);
                
                switch (SettingsManager.Instance.LicenseInfo.RegistrationState)
                {
                    case LicenseInfo.RegistrationStates.Valid:
                        // Valid takes the text from the DescriptionAttribute on the license type
                        // enum value. First() throws if that value has none.
                        return ReflectionUtils
                            .GetAttributes<DescriptionAttribute, LicenseInfoExtensions.LicenseTypes>
                            (SettingsManager.Instance.LicenseInfo.LicenseType)
                            .First()
                            .Description;
                    case LicenseInfo.RegistrationStates.Invalid:
                        return "Incorrect registration info";
                    case LicenseInfo.RegistrationStates.Timeout:
                        return "Expired License";
                    default:
                        return "Trial";
                }
            }
        }

        [Category("License")]
        [Description("License Expiration Date. You must renew your license to use it after this date.")]
        public string LicenseValidThru
        {
            // Makes no reload of its own. DateTime.MinValue is treated as no known date and shows
            // "Unknown". A real date is formatted as a short date in the current culture.
            get
            {
                var state = SettingsManager.Instance.LicenseInfo.RegistrationState;

                switch (state)
                {
                    case LicenseInfo.RegistrationStates.Valid:
                    case LicenseInfo.RegistrationStates.Timeout:
                        return SettingsManager.Instance.LicenseInfo.ExpirationDate == DateTime.MinValue
                            ? "Unknown"
                            : SettingsManager.Instance.LicenseInfo.ExpirationDate.ToShortDateString();
                    case LicenseInfo.RegistrationStates.Invalid:
                        return "Unknown";
                    default:
                        return "Trial";
                }
            }
        }
        #endregion

        #region Save & Load

        public override void SaveSettingsToStorage()
        {
            // don't need here
        }

        public override void LoadSettingsFromStorage()
        {
            // don't need here
        }

        public override void SaveSettingsToXml(IVsSettingsWriter writer)
        {
            
        }

        public override void LoadSettingsFromXml(IVsSettingsReader reader)
        {
            
        }
        #endregion
        #region OptionsPage

        /// <summary>
        /// The empty override keeps the base deactivate logic from running, so the page never
        /// cancels being left.
        /// </summary>
        protected override void OnDeactivate(System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Saves all settings through SettingsManager, without calling the base apply logic.
        /// </summary>
        protected override void OnApply(PageApplyEventArgs e)
        {
            SettingsManager.Instance.Save("");
        }
        #endregion
    }
}
