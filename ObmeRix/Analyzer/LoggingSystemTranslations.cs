using BelraVex.ObmeRix.Analyzer.Core;

namespace BelraVex.ObmeRix.Analyzer
{
    /// <summary>
    /// The run's option values as the configuration events of the log write them: an enum value's
    /// name with a lower first letter, "off"/"none" for the modes that are not used, the MISRA
    /// editions as their year.
    /// </summary>
    internal static class LoggingSystemTranslations
    {
        public static string DependencyCacheTrackingMode(BelraVex.ObmeRix.DependencyCacheTrackingMode mode) => LowerFirst(mode.ToString());

        public static string FilteredOutMessagesSavingMode(BelraVex.ObmeRix.Analyzer.Core.FilteredOutMessagesSavingMode mode) =>
            mode == Core.FilteredOutMessagesSavingMode.Disabled ? "none" : LowerFirst(mode.ToString());

        public static string IncrementalAnalysisMode(BelraVex.ObmeRix.Analyzer.IncrementalAnalysisMode mode) =>
            mode == Analyzer.IncrementalAnalysisMode.NoIncrementalAnalysis ? "off" : LowerFirst(mode.ToString());

        public static string MisraCVersion(BelraVex.ObmeRix.MisraCVersion version) => ((int)version).ToString();

        public static string MisraCppVersion(BelraVex.ObmeRix.MisraCppVersion version) => ((int)version).ToString();

        private static string LowerFirst(string name) => string.IsNullOrEmpty(name) ? name : char.ToLowerInvariant(name[0]) + name.Substring(1);
    }
}
