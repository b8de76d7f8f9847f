using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    /// <summary>
    /// An OWASP category a security id names.
    /// </summary>
    public enum Category
    {
        InsufficientLoggingAndMonitoring
    }

    /// <summary>
    /// A category of the OWASP Top 10 of 2021.
    /// </summary>
    public enum OWASP2021Category
    {
        BrokenAccessControl
    }

    /// <summary>
    /// A weakness within a category of the OWASP Top 10 of 2021.
    /// </summary>
    public enum OWASP2021ASubCategory
    {
        PathTraversal
    }

    public partial class AnalysisResults
    {
        private RulesTweaker _rulesTweaker;

        /// <summary>
        /// The rules' customizations of the run's merged rules configuration (read once per file).
        /// </summary>
        public RulesTweaker RulesTweaker =>
            _rulesTweaker ??= new RulesTweaker(Options?.GetAllMergedRulesConfigs()?.GetDiagnosticsCustomization().ToList()
                                               ?? new System.Collections.Generic.List<DiagnosticCustomizationCs>());

        /// <summary>
        /// The id of a requirement within an OWASP category: the category, section and number.
        /// </summary>
        public static string GetOWASPId(Category category, int section, int number)
        {
            return string.Format("OWASP-{0}.{1}.{2}", category, section, number);
        }

        public static string GetOWASPId(OWASP.Version owaspVersion, OWASP2021Category category, OWASP2021ASubCategory subCategory)
        {
            return string.Format("OWASP-{0}-{1}-{2}", owaspVersion, category, subCategory);
        }
    }
}
