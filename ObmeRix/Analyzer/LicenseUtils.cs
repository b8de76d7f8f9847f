using System;

using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Cpp;

namespace BelraVex.ObmeRix.Analyzer
{
    /// <summary>
    /// The licence checks of the command line and of the analyzer service: a run goes on only with
    /// a valid (or trial) licence the analyzer core has confirmed.
    /// </summary>
    internal static class LicenseUtils
    {
        /// <summary>
        /// A licence that expires within this time is in the grey zone: the run goes on and is
        /// flagged as LicenseRenewal ("will expire in less than a month").
        /// </summary>
        private static readonly TimeSpan GrayZone = TimeSpan.FromDays(30);

        /// <summary>
        /// False (with the reason logged) when no licence was entered, it is invalid or it has
        /// expired. The service (webAnalyzer) reports the same way; its client reads the log.
        /// </summary>
        public static bool CheckLicense(LicenseInfo license, bool disableLicenseExpirationCheck, out bool isGrayZone, bool webAnalyzer)
        {
            isGrayZone = false;

            switch (license.RegistrationState)
            {
                case LicenseInfo.RegistrationStates.Unknown:
                    EVBENORLogger.LogError(Resources.LicenseInfoNotFound);
                    return false;
                case LicenseInfo.RegistrationStates.Timeout:
                    EVBENORLogger.LogError(Resources.LicenseExpired);
                    return false;
                case LicenseInfo.RegistrationStates.Invalid:
                    EVBENORLogger.LogError(CppAnalyzerResources.ErrorMessageIncorrectLicense);
                    return false;
            }

            if (!disableLicenseExpirationCheck && license.ExpirationDate != DateTime.MinValue
                && license.ExpirationDate - DateTime.Now < GrayZone)
            {
                isGrayZone = true;
                EVBENORLogger.LogInfo("{0}: {1:d}", Resources.LicStateExpired, license.ExpirationDate);
            }

            return true;
        }

        /// <summary>
        /// The credentials mode's --licenseInfo: prints the licence of the settings file.
        /// </summary>
        public static CredentialsRunState LicenseInfoMode(ApplicationSettings settings, string settingsPath)
        {
            var license = new LicenseInfo();
            license.Reload(settings, null, null, false);

            EVBENORLogger.LogInfo("{0}: {1}", settingsPath, license.RegistrationState);
            if (license.RegistrationState != LicenseInfo.RegistrationStates.Valid
                && license.RegistrationState != LicenseInfo.RegistrationStates.TrialMode)
            {
                return CredentialsRunState.IncorrectLicenseInfo;
            }

            EVBENORLogger.LogInfo("{0}, {1}, {2:d}", settings.UserName, license.LicenseType, license.ExpirationDate);
            return CredentialsRunState.Success;
        }
    }
}
