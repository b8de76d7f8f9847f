/*
 * Reads analyzer settings for a target path by building a config aggregator from solution and
 * global configs, merging them with an optional command-line config, and querying one value. Most
 * getters use TryCreateNewWithSolutionConfig and fall back to a default when creation fails.
 * ChangeSettings and GetDisableSynchronizeSuppressFiles instead use CreateNewWithGlobalConfig
 * followed by AddSolutionPVSRulesConfigs, without a failure check. ChangeSettings and
 * RestoreSettings share no state in the class; the caller owns the settings and switcher variables
 * and passes them by ref so both methods can replace them.
 */
using System;
using System.Linq;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
    // Wrapper to get values from PVSRulesConfig
    public class PVSRulesConfigUtils
    {
        /// <summary>
        /// configFromCliArgs is handed to GetAllMergedRulesConfigs, so a non-null command-line
        /// config takes part in the merge for this one query.
        /// </summary>
        public static bool GetUseSolutionDirAsSourceTreeRoot(string targetPath, PVSRulesConfig configFromCliArgs = null)
        {
            // Each getter builds a new aggregator and re-reads the configs on every call. A failed
            // creation yields the default (false, Full, or null).
            bool ret = PVSRulesConfig.PVSRulesConfigAggregator.TryCreateNewWithSolutionConfig(targetPath, out PVSRulesConfig.PVSRulesConfigAggregator config);
            // The && means config is used only after creation succeeded; a failed creation returns
            // false without touching it.
            return ret && config.GetAllMergedRulesConfigs(configFromCliArgs).IsSolutionDirAsSourceTreeRoot();
        }

        public static bool GetUseSolutionDirAsDepCacheSourceTreeRoot(string targetPath, PVSRulesConfig configFromCliArgs = null)
        {
            bool ret = PVSRulesConfig.PVSRulesConfigAggregator.TryCreateNewWithSolutionConfig(targetPath, out PVSRulesConfig.PVSRulesConfigAggregator config);
            return ret && config.GetAllMergedRulesConfigs(configFromCliArgs).IsSolutionDirAsDepCacheSourceTreeRoot();
        }

        public static bool GetEnableFalseAlarmsWithHash(string targetPath, PVSRulesConfig configFromCliArgs = null) 
        {
            bool ret = PVSRulesConfig.PVSRulesConfigAggregator.TryCreateNewWithSolutionConfig(targetPath, out PVSRulesConfig.PVSRulesConfigAggregator config);
            return ret && config.GetAllMergedRulesConfigs(configFromCliArgs).IsEnableFalseAlarmsWithHash();
        }

        public static bool GetDisableSuppressFileSorting(string targetPath, PVSRulesConfig configFromCliArgs = null)
        {
            bool ret = PVSRulesConfig.PVSRulesConfigAggregator.TryCreateNewWithSolutionConfig(targetPath, out PVSRulesConfig.PVSRulesConfigAggregator config);
            return ret && config.GetAllMergedRulesConfigs(configFromCliArgs).IsDisableSuppressFileSorting();
        }
        public static DependencyCacheTrackingMode GetModifiedFilesAnalysisMode(string targetPath, PVSRulesConfig configFromCliArgs = null)
        {
            bool ret = PVSRulesConfig.PVSRulesConfigAggregator.TryCreateNewWithSolutionConfig(targetPath, out PVSRulesConfig.PVSRulesConfigAggregator config);
            if (ret) {
                return config.GetAllMergedRulesConfigs(configFromCliArgs).GetCacheStateKeepMode();
            }
            return DependencyCacheTrackingMode.DependencyCacheStateFull;
        }

        public static Version GetUsePvsStudioInstalledVersion(string targetPath, PVSRulesConfig configFromCliArgs = null) {
            bool ret = PVSRulesConfig.PVSRulesConfigAggregator.TryCreateNewWithSolutionConfig(targetPath, out PVSRulesConfig.PVSRulesConfigAggregator config);
            if (ret) {
                // The out value from GetUsePvsStudioInstalledVersion is discarded; only the
                // returned Version is passed on.
                return config.GetAllMergedRulesConfigs(configFromCliArgs).GetUsePvsStudioInstalledVersion(out _);
            }
            return null;
        }

        /// <summary>
        /// Returns the whole merged config, so a caller can query several values from one read
        /// instead of calling several getters that each rebuild the aggregator.
        /// </summary>
        public static PVSRulesConfig GetPvsConfig(string solutionFilePath, PVSRulesConfig configFromCliArgs = null) 
        {
            bool ret = PVSRulesConfig.PVSRulesConfigAggregator.TryCreateNewWithSolutionConfig(solutionFilePath, out PVSRulesConfig.PVSRulesConfigAggregator config);
            if (ret)
            {
                return config.GetAllMergedRulesConfigs(configFromCliArgs);
            }
            return null;
        }

        /// <summary>
        /// This getter takes no command-line config; the merge always receives null.
        /// </summary>
        public static bool GetDisableAnalysisAfterBuild(string targetPath)
        {
            bool ret = PVSRulesConfig.PVSRulesConfigAggregator.TryCreateNewWithSolutionConfig(targetPath, out PVSRulesConfig.PVSRulesConfigAggregator config);
            return (ret 
                && config.GetAllMergedRulesConfigs(null).IsDisableAnalysisAfterBuild());
        }

        public static void ChangeSettings(string targetPath, ref ApplicationSettings _settings, ref SettingsSwitcher _settingsSwither)
        {
            // Unlike the getters, a failure to build the aggregator is not caught here, so
            // whatever these calls throw reaches the caller.
            PVSRulesConfig.PVSRulesConfigAggregator solutionConfig
                = PVSRulesConfig.PVSRulesConfigAggregator.CreateNewWithGlobalConfig().AddSolutionPVSRulesConfigs(targetPath);

            // When application settings are to be ignored, the current settings are swapped for
            // modified ones and the switcher keeps the originals for a later restore.
            if (solutionConfig.GetAllMergedRulesConfigs(null).IsIgnoreApplicationSettings())
            {
                // Restoring first undoes a switch left by an earlier call, so the new switcher
                // wraps the original settings rather than ones that were already modified.
                RestoreSettings(ref _settings, ref _settingsSwither);
                _settingsSwither = new SettingsSwitcher(_settings);
                _settings = _settingsSwither.GetModifiedSettings();
            }
            else
            {
                // Without the ignore flag, any earlier switch is undone so the original settings
                // are back in place.
                RestoreSettings(ref _settings, ref _settingsSwither);
            }
        }

        /// <summary>
        /// Does nothing if no switch was made. The switcher is cleared so the originals are not
        /// restored twice.
        /// </summary>
        public static void RestoreSettings(ref ApplicationSettings _settings, ref SettingsSwitcher _settingsSwitcher)
        {
            if (_settingsSwitcher != null)
            {
                _settings = _settingsSwitcher.RestoreSettings();
                _settingsSwitcher = null;
            }
        }

        public static bool GetDisableSynchronizeSuppressFiles(string solutionFilePath, ApplicationSettings settings,
            PVSRulesConfig configFromCliArgs = null)
        {
            // A null path or null settings returns false, so synchronization is treated as not
            // disabled.
            if (solutionFilePath == null || settings == null)
                return false;

            bool ret1 = false;
            bool isEnforceSuppressFileSync = false;

            // Configs are read only for a solution path. For any other path, only the application
            // setting decides.
            if (EnvironmentUtils.IsTargetPathSolution(solutionFilePath)) {
                PVSRulesConfig config = PVSRulesConfig.PVSRulesConfigAggregator.CreateNewWithGlobalConfig()
                .AddSolutionPVSRulesConfigs(solutionFilePath).GetAllMergedRulesConfigs(configFromCliArgs);

                // Both flags come from the same merged config, so the command-line config can set
                // either one.
                ret1 = config.IsDisableSuppressFileSync();
                isEnforceSuppressFileSync = config.IsEnforceSuppressFileSync();
            }

            // Enforced synchronization always wins and returns false, overriding both the config
            // disable flag and the application setting.
            if (isEnforceSuppressFileSync) {
                return !isEnforceSuppressFileSync;
            } else {
                // Example: for a non-solution path, ret1 and isEnforceSuppressFileSync stay false,
                // so the result is just settings.DisableSynchronizeSuppressFiles; for a solution
                // whose config disables sync, the result is true whatever the setting says.
                return ret1 || settings.DisableSynchronizeSuppressFiles;
            }
        }
    }
}
