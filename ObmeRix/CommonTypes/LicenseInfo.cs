using System;
using System.Globalization;
using System.Linq;

namespace BelraVex.ObmeRix.CommonTypes
{
    /// <summary>
    /// The licence state of the programs. Reload asks the analyzer core (through
    /// LicenseInfoExtensions.GetLicenseInfo) about the user name and serial number of the settings;
    /// until the core has answered "valid" the state is not valid.
    /// </summary>
    public class LicenseInfo
    {
        public enum RegistrationStates
        {
            /// <summary>
            /// No licence has been entered (or none asked about yet).
            /// </summary>
            Unknown,
            Valid,
            Invalid,
            Timeout,
            TrialMode,
            Demo = TrialMode
        }

        /// <summary>
        /// Licences other than Enterprise analyze with at most this many threads.
        /// </summary>
        public static int EffectiveMaxNonEnterpriseThreadsCount => Math.Min(16, Environment.ProcessorCount);

        /// <summary>
        /// The lines a source file must begin with to be analyzed under a free licence.
        /// </summary>
        private readonly string[] _freeLicenseHeader;

        public RegistrationStates RegistrationState { get; private set; } = RegistrationStates.Unknown;

        public LicenseInfoExtensions.LicenseTypes licenseType = LicenseInfoExtensions.LicenseTypes.UnknownLicenseType;

        public LicenseInfoExtensions.LicenseTypes LicenseType => licenseType;

        /// <summary>
        /// DateTime.MinValue while the expiration date is not known.
        /// </summary>
        public DateTime ExpirationDate { get; private set; } = DateTime.MinValue;

        public string SerialNumber { get; private set; } = string.Empty;

        public event EventHandler<LicenseReloadedEventArgs> LicenseReloaded;

        public LicenseInfo() : this(null) { }

        public LicenseInfo(string freeLicenseHeader)
        {
            _freeLicenseHeader = (freeLicenseHeader ?? string.Empty)
                .Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Trim())
                .Where(line => line.Length > 0)
                .ToArray();
        }

        /// <summary>
        /// Reads the licence of the settings again. Without a user name and serial number the state
        /// is Unknown and the core is not asked; otherwise the core's answer is taken (an error
        /// starting the core is passed on to the caller).
        /// </summary>
        public void Reload(ApplicationSettings settings, Func<bool> proxyRequestHandler = null, string licFile = null, bool raiseReloadedEvent = true)
        {
            RegistrationState = RegistrationStates.Unknown;
            licenseType = LicenseInfoExtensions.LicenseTypes.UnknownLicenseType;
            ExpirationDate = DateTime.MinValue;
            SerialNumber = string.Empty;

            if (settings != null && (!string.IsNullOrWhiteSpace(settings.UserName) || !string.IsNullOrWhiteSpace(settings.SerialNumber)))
            {
                RegistrationState = RegistrationStates.Invalid;
                if (LicenseInfoExtensions.GetLicenseInfo(out string serialNumber, out string registrationState,
                        out LicenseInfoExtensions.LicenseTypes type, out string date, settings, licFile))
                {
                    RegistrationState = ToRegistrationState(registrationState);
                    licenseType = type;
                    SerialNumber = serialNumber;
                    if (DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out var expiration))
                        ExpirationDate = expiration;
                }
            }

            if (raiseReloadedEvent)
                LicenseReloaded?.Invoke(this, new LicenseReloadedEventArgs(RegistrationState));
        }

        private static RegistrationStates ToRegistrationState(string state)
        {
            switch (state)
            {
                case LicenseInfoExtensions.RegistrationStateValid:
                    return RegistrationStates.Valid;
                case LicenseInfoExtensions.RegistrationStateTrial:
                    return RegistrationStates.TrialMode;
                case LicenseInfoExtensions.RegistrationStateTimeout:
                    return RegistrationStates.Timeout;
                default:
                    return RegistrationStates.Invalid;
            }
        }

        /// <summary>
        /// A valid licence of no paid type: it lets the analyzer check only the files that begin
        /// with the free-licence comment.
        /// </summary>
        public bool IsFreeLicense()
        {
            return RegistrationState == RegistrationStates.Valid
                && licenseType == LicenseInfoExtensions.LicenseTypes.UnknownLicenseType;
        }

        /// <summary>
        /// Under a free licence a file is analyzed only when its first lines are the free-licence
        /// comment; under any other licence every file is.
        /// </summary>
        public bool VerifyFreeLicenseSourceFileHeader(string[] sourceFileBody, ApplicationSettings settings)
        {
            if (!IsFreeLicense() || _freeLicenseHeader.Length == 0)
                return true;

            var firstLines = (sourceFileBody ?? new string[0])
                .Select(line => line.Trim())
                .Where(line => line.Length > 0)
                .Take(_freeLicenseHeader.Length)
                .ToArray();
            return firstLines.SequenceEqual(_freeLicenseHeader);
        }
    }
}
