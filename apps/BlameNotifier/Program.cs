/*
 * Runs the blame notifier from the command line. AcceptArguments parses and checks the arguments;
 * Main then loads settings, checks the license and hands the options to Notifier to send the
 * reports. AcceptArguments must run first because it fills SettingsPath with a default when none
 * is given. Main returns 1 on a bad argument, a license problem or a handled exception, and
 * otherwise returns the logger's ErrorCode. Every log call uses ?., so a null Logger skips output
 * instead of throwing.
 */
using System;
using System.IO;
using System.Reflection;
using CommandLine;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using BelraVex.ObmeRix;
using BelraVex.PlogConverter;
using CommonTypes = BelraVex.ObmeRix.CommonTypes;


namespace BelraVex.BlameNotifier
{
    class Program
    {
        public static readonly TextWriter DefaultWriter = Console.Out;
        public static ILogger Logger { get; private set; } = new DefaultLogger();
        private static readonly string DefaultOutputFolder = Environment.CurrentDirectory;
        private static readonly string NewLine = Environment.NewLine;

        /// <summary>
        /// Starts as a new ApplicationSettings and is passed by ref to LoadSettings, so the loaded
        /// values reach the license check through this field.
        /// </summary>
        private static ApplicationSettings _settings = new ApplicationSettings();

        static int Main(string[] args)
        {
            try
            {
                CmdOptionsBlameNotifier blameNotifierArgs;
                string errorMessage;
                if (!AcceptArguments(args, out blameNotifierArgs, out errorMessage))
                {
                    Logger?.LogError(NewLine + errorMessage + NewLine);
                    return 1;
                }

                blameNotifierArgs.ReplaceMaxTasks();
                // SettingsPath is set by this point: AcceptArguments either confirmed a supplied
                // file or replaced a blank path with the default one.
                SettingsUtils.LoadSettings(blameNotifierArgs.SettingsPath, ref _settings);

                var license = new CommonTypes.LicenseInfo();
                // The license is read from the settings just loaded, so this call must follow
                // LoadSettings.
                license.Reload(_settings, null, null, false);

                // Checks run in order and the first match returns 1: unknown registration, then an
                // unknown type or Invalid state, then Timeout, and last anything that is not both
                // Enterprise and Valid. A Valid license of another type therefore stops at the
                // last check.
                if (license.RegistrationState == CommonTypes.LicenseInfo.RegistrationStates.Unknown)
                {
                    Logger?.LogError($@"License was not entered. Please enter a valid EVBENOR-Studio license or request a trial license at https://analyzer-vendor.example/try-free/.");
                    return 1;
                }

                if (license.licenseType == CommonTypes.LicenseInfoExtensions.LicenseTypes.UnknownLicenseType ||
                    license.RegistrationState == CommonTypes.LicenseInfo.RegistrationStates.Invalid)
                {
                    Logger?.LogError($@"Your license is invalid or incorrect. Please check that your credentials are spelled correctly.");
                    return 1;
                }

                if (license.RegistrationState == CommonTypes.LicenseInfo.RegistrationStates.Timeout)
                {
                    Logger?.LogError($"Your license has expired. Contact us at support@analyzer-vendor.example.");
                    return 1;
                }

                if (license.licenseType != CommonTypes.LicenseInfoExtensions.LicenseTypes.EnterpriseLicense ||
                    license.RegistrationState != CommonTypes.LicenseInfo.RegistrationStates.Valid)
                {
                    Logger?.LogError("The BlameNotifier tool is available for Enterprise license only. Please contact us (https://analyzer-vendor.example/feedback/) to order a license.");
                    return 1;
                }

                var notifier = new Notifier(blameNotifierArgs, Logger);
                notifier.SendReports();

                // Notifier may have set the logger's ErrorCode; with no logger the result is 0.
                return Logger?.ErrorCode ?? 0;
            }
            catch (TargetInvocationException e)
            {
                // Only a FIPS-related InvalidOperationException wrapped by reflection becomes exit
                // code 1. Anything else is rethrown with its stack, and because it leaves from a
                // catch clause, the catch (Exception) below does not handle it.
                var exc = e.InnerException as InvalidOperationException;
                if (exc != null && exc.Message.Contains("FIPS"))
                {
                    Logger?.LogError(string.Format("{0} For the analyzer to work, it is recommended to disable the FIPS security policy.", exc.Message));
                    return 1;
                }
                else
                {
                    throw;
                }
            }
            catch (Exception e)
            {
                if (Logger == null)
                    return 0;

                // A SettingsLoadException logs only its message; any other exception logs its full
                // text, including the stack trace.
                if (e is SettingsLoadException)
                    Logger.LogError(e.Message);
                else
                    Logger.LogError(e.ToString());

                return 1;
            }
        }

        /// <summary>
        /// Fills blameNotifierArgs from args, then checks in order the plog path, recipients file,
        /// automatic recipients support, blame tool and settings file. The first failing check sets
        /// errorMessage and returns false. blameNotifierArgs is assigned even on failure.
        /// </summary>
        public static bool AcceptArguments(string[] args, out CmdOptionsBlameNotifier blameNotifierArgs, out string errorMessage)
        {
            errorMessage = string.Empty;
            blameNotifierArgs = new CmdOptionsBlameNotifier();
            using(var commandLineParser = new Parser((ParserSettings parsingSettings) => { parsingSettings.IgnoreUnknownArguments = false; }))
            {
                // A local copy is needed because a lambda cannot capture an out parameter.
                var parsedOptions = blameNotifierArgs;
                // The factory returns the object already created, so parsed values land in
                // blameNotifierArgs; on failure an error line is logged and the usage text becomes
                // errorMessage.
                if (commandLineParser.ParseArguments(() => parsedOptions, args).WithNotParsed(_ => { Logger?.LogError(NewLine + "Incorrect command line arguments." + NewLine); }).Tag != ParserResultType.Parsed)
                {
                    errorMessage = blameNotifierArgs.GetUsage();
                    return false;
                }
            }
            if (!blameNotifierArgs.IsValidPlogPath())
            {
                errorMessage = $"Plog file at the supplied path \"{blameNotifierArgs.PlogPath}\" does not exist";
                return false;
            }

            if (!blameNotifierArgs.IsValidRecipientsListPath())
            {
                // A missing recipients file is allowed only in VCS-based mode with a blank path.
                // VCS-based mode with "" passes, but with a path to a missing file it still fails.
                if (!(blameNotifierArgs.VCSBasedRecipientsList && string.IsNullOrWhiteSpace(blameNotifierArgs.RecipientsListPath)))
                {
                    errorMessage = $"File with recipients at the supplied path \"{blameNotifierArgs.RecipientsListPath}\" does not exist";
                    return false;
                }
            }

            if (blameNotifierArgs.VCSBasedRecipientsList && !blameNotifierArgs.IsAutoRecipientsListSupported())
            {
                errorMessage = $"The automatic obtaining of a recipients list is not supported for current VCS: {blameNotifierArgs.Vcs}";
                return false;
            }

            if (!blameNotifierArgs.IsBlameConsist())
            {
                errorMessage = $"{blameNotifierArgs.Vcs} doesn't exist in system variable %PATH%";
                return false;
            }

            // A supplied settings path that does not exist fails at once, with no fallback to the
            // default.
            if (!string.IsNullOrWhiteSpace(blameNotifierArgs.SettingsPath))
            {
                if (!File.Exists(blameNotifierArgs.SettingsPath))
                {
                    errorMessage = $"Settings file {blameNotifierArgs.SettingsPath} does not exist";
                    return false;
                }
            }
            else
            {
                // The default path is written back so that Main loads settings from it.
                blameNotifierArgs.SettingsPath = CommonTypes.EnvironmentUtils.GetDefaultSettingsPath();
                if (!File.Exists(blameNotifierArgs.SettingsPath))
                {
                    errorMessage = $"Default settings file {blameNotifierArgs.SettingsPath} does not exist";
                    return false;
                }
            }

            return true;
        }
    }
}
