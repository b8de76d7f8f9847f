using System;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// The checks of which diagnostic groups the settings leave visible. They stand in a piece of
    /// their own (moved from Utility.cs) because ApplicationSettings.Upgrade uses them, so they
    /// are built with the settings.
    /// </summary>
    public sealed partial class Utility
    {
        /// <summary>
        /// Returns true when at least one diagnostic number in [min, min + count) is absent from
        /// the disabled list. A count of zero means the group has no numbered entries on the
        /// options page, so it counts as visible unless the whole analysis is disabled.
        /// </summary>
        private static bool SettingsContainVisibleErrors(bool disableAnalysis, ApplicationSettings settings,
            int minVisibleErrorNumber, int optionsPageDetectableErrorsCount)
        {
            if (disableAnalysis)
            {
                return false;
            }
            if (optionsPageDetectableErrorsCount == 0)
            {
                return true;
            }

            // The match is a substring test on "v" plus the number, so a disabled "V20011" would
            // also hide V2001; the numbers in each range share a digit count, which limits this to
            // longer numbers.
            string disabledErrors = settings.DisableDetectableErrors.ToLower();
            // Example: min 2001 and count 23 check V2001 through V2023.
            for (int errorNumber = minVisibleErrorNumber; errorNumber < minVisibleErrorNumber + optionsPageDetectableErrorsCount; errorNumber++)
            {
                if (!disabledErrors.Contains(String.Format("v{0}", errorNumber)))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool SettingsContainVisibleCSErrors(ApplicationSettings settings)
        {
            return SettingsContainVisibleErrors(settings.DisableCSAnalysis, settings, 2001, 23);
        }

        public static bool SettingsContainVisibleSASTErrors(ApplicationSettings settings)
        {
            return SettingsContainVisibleMISRAErrors(settings) || 
                   SettingsContainVisibleAUTOSARErrors(settings) ||
                   SettingsContainVisibleOWASPErrors(settings);
        }

        public static bool SettingsContainVisibleMISRAErrors(ApplicationSettings settings)
        {
            return SettingsContainVisibleErrors(settings.DisableMISRAAnalysis, settings, 2501, 177);
        }

        public static bool SettingsContainVisibleAUTOSARErrors(ApplicationSettings settings)
        {
            return SettingsContainVisibleErrors(settings.DisableAUTOSARAnalysis, settings, 3501, 55);
        }

        public static bool SettingsContainVisibleOWASPErrors(ApplicationSettings settings)
        {
            // OWASP has a C++ range starting at V5001 and a C# range starting at V5601, each 45
            // wide, and each with its own disable flag.
            return SettingsContainVisibleErrors(settings.DisableOWASPAnalysis, settings, 5001, 45) ||
                   SettingsContainVisibleErrors(settings.DisableOWASPAnalysisCs, settings, 5601, 45);
        }

        /// <summary>
        /// 64-bit diagnostics lie in four separate ranges: V101 to V128, V201 to V207, V220 to V221
        /// and V301 to V303.
        /// </summary>
        public static bool SettingsContainVisible64BitErrors(ApplicationSettings settings)
        {
            bool disable64BitAnalysis = settings.Disable64BitAnalysis;
            return SettingsContainVisibleErrors(disable64BitAnalysis, settings, 101, 28) ||
                   SettingsContainVisibleErrors(disable64BitAnalysis, settings, 201, 7) ||
                   SettingsContainVisibleErrors(disable64BitAnalysis, settings, 220, 2) ||
                   SettingsContainVisibleErrors(disable64BitAnalysis, settings, 301, 3);
        }
    }
}
