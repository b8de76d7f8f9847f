using System.Collections.Generic;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer
{
    /// <summary>
    /// Collects the errors found at solution level (outside any source file's analysis), e.g. the
    /// rules config's refused setting overrides (V020).
    /// </summary>
    internal static class SolutionErrorsAggregator
    {
        private static readonly List<ErrorInfo> _solutionErrors = new List<ErrorInfo>();

        internal static IReadOnlyList<ErrorInfo> SolutionErrors => _solutionErrors;

        internal static void AppendSolutionError(ErrorInfo error)
        {
            _solutionErrors.Add(error);
        }
    }
}
