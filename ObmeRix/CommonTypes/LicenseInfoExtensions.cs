/*
 * Reads the current license state by running the studio executable with a registration-check
 * argument and parsing what it prints. GetLicenseInfo picks the executable and license file per
 * platform: on Windows a temporary file generated from the settings, elsewhere a caller-given or
 * default file. It maps the process output lines to state, license type and date, then reads the
 * serial number back from the license file. GetEnumValueFromDescription turns the printed license
 * type text into LicenseTypes through Description attributes, and the GetDefaultLicensePath
 * methods pick the license file location for each platform. LicenseReloadedEventArgs carries a new
 * registration state to event handlers.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;

namespace BelraVex.ObmeRix.CommonTypes
{
    public class LicenseReloadedEventArgs : EventArgs
    {
        /// <summary>
        /// Set only in the constructor, so every handler sees the same value.
        /// </summary>
        public LicenseInfo.RegistrationStates NewRegistrationState { get; private set; }

        public LicenseReloadedEventArgs(LicenseInfo.RegistrationStates newRegistrationState)
            : base()
        {
            this.NewRegistrationState = newRegistrationState;
        }
    }

    public static class LicenseInfoExtensions
    {
        #region --- Public constants ---

        public const string RegistrationStateTrial = "trial";
        public const string RegistrationStateInvalid = "invalid";
        public const string RegistrationStateValid = "valid";
        public const string RegistrationStateTimeout = "timeout";
        #endregion


        /// <summary>
        /// Each Description text must match the license type line the studio prints, exactly. Text
        /// without a match maps to UnknownLicenseType, value 0, which is the enum default.
        /// </summary>
        public enum LicenseTypes
        {
            [Description("Single User License")]
            SingleUserLicense = 1,
            [Description("Team License")]
            TeamLicense = 2,
            [Description("Enterprise License")]
            EnterpriseLicense = 3,
            [Description("Unknown license type")]
            UnknownLicenseType = 0
        }

        /// <summary>
        /// Returns true only when stdout splits into exactly four pieces on '\n', for example three
        /// newline-terminated lines. All out values start empty or Unknown and keep those values
        /// when it returns false. Exceptions from starting or reading the process reach the caller.
        /// </summary>
        public static bool GetLicenseInfo(
            out string serialNumber,
            out string registrationState,
            out LicenseTypes licenseType,
            out string date,
            ApplicationSettings settings,
            string? licFile = null)
        {
            registrationState = date = serialNumber = string.Empty;
            licenseType = LicenseTypes.UnknownLicenseType;

            string? licPath, evbenorStudioExePath;
            string args;
            if (EnvironmentUtils.IsWindows)
            {
                string tempDirPath = Path.GetTempPath();
                if (!Directory.Exists(tempDirPath))
                    Directory.CreateDirectory(tempDirPath);

                evbenorStudioExePath = EnvironmentUtilsSpecific.GetEVBENORStudioExePath(settings);
                // A new GUID file name in the temp folder keeps concurrent checks from sharing one
                // license file; the finally block removes it.
                licPath = Path.Combine(tempDirPath, Guid.NewGuid().ToString());
                args = $"--checkreg=yes --lic-file=\"{licPath}\"";
            }
            else
            {
                if (string.IsNullOrEmpty(licFile))
                    licPath = GetDefaultLicensePathUnix();
                else
                    licPath = licFile;

                // Outside Windows, option values are separated by spaces instead of '=', and the
                // license file is read in place and never deleted.
                args = $"--checkreg yes --lic-file \"{licPath}\"";
                evbenorStudioExePath = "evbenor-studio";
                // Other non-Windows systems use the path from GetEVBENORStudioPathOnMac.
                if (!EnvironmentUtils.IsLinux)
                    evbenorStudioExePath = EnvironmentUtilsSpecific.GetEVBENORStudioPathOnMac();
            }

            try
            {
                // The license file is written from the settings before the check runs, and only on
                // Windows.
                if (EnvironmentUtils.IsWindows)
                    settings.GenerateLicFile(licPath);

                Process evbenorStudioDemoExeProcess = new Process
                {
                    StartInfo =
                    {
                        FileName = evbenorStudioExePath,
                        Arguments = args,
                        UseShellExecute = false,
                        RedirectStandardError = true,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true
                    },
                    EnableRaisingEvents = true
                };

                evbenorStudioDemoExeProcess.Start();
                // Both streams are read to the end before the wait for exit, so the output is
                // complete when it is parsed.
                string output = evbenorStudioDemoExeProcess.StandardOutput.ReadToEnd();
                string error = evbenorStudioDemoExeProcess.StandardError.ReadToEnd();
                evbenorStudioDemoExeProcess.WaitForExit();

                var lineSeparator = new[] { '\n' };

                var stdErrorLines = error.Split(lineSeparator);

                var stdOutputLines = output.Split(lineSeparator);

                if (stdOutputLines.Length == 4)
                {
                    // TrimEnd strips any carriage return left by splitting CRLF output on '\n'.
                    // The fourth piece is never read.
                    registrationState = stdOutputLines[0].TrimEnd();
                    licenseType = GetEnumValueFromDescription<LicenseTypes>(stdOutputLines[1].TrimEnd());
                    date = stdOutputLines[2].TrimEnd();

                    if (File.Exists(licPath))
                    {
                        var lines = File.ReadAllLines(licPath);
                        // The serial number is taken from the second line only when the license
                        // file has exactly two lines. Otherwise serialNumber stays empty while the
                        // method still returns true.
                        if (lines.Length == 2)
                        {
                            serialNumber = lines[1];
                        }
                    }

                    return true;
                }
                else
                    return false;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                throw;
            }
            finally
            {
                if (EnvironmentUtils.IsWindows && File.Exists(licPath))
                    File.Delete(licPath);
            }
        }

        /// <summary>
        /// Scans the type's public fields, including an enum's value fields, and parses the first
        /// one whose Description equals the text exactly, case-sensitive. With no match it returns
        /// default(T).
        /// </summary>
        public static T GetEnumValueFromDescription<T>(string description)
        {
            var field = typeof(T).GetFields();

            foreach (var currentField in field)
            {
                DescriptionAttribute[] attributeArray = (DescriptionAttribute[])currentField.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributeArray.Length > 0 && attributeArray[0].Description == description)
                    return (T)Enum.Parse(typeof(T), currentField.Name);
            }
            return default(T);
        }

        public static string GetDefaultLicensePath()
        {
            if (EnvironmentUtils.IsWindows)
                return GetDefaultLicensePathWindows();
            else return GetDefaultLicensePathUnix();
        }

        public static string GetDefaultLicensePathWindows()
        {
            return EnvironmentUtilsSpecific.GetDefaultSettingsPath();
        }

        /// <summary>
        /// Places EVBENOR-Studio.lic in a folder named after the application inside the app data
        /// folder.
        /// </summary>
        public static string GetDefaultLicensePathUnix()
        {
            return Path.Combine(EnvironmentUtilsSpecific.GetAppDataFolder(),
                        EnvironmentUtils.GetAppName(), "EVBENOR-Studio.lic");
        }
    }
}
