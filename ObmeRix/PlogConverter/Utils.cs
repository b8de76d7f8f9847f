using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.PlogConverter
{
    public static class Utils
    {
        /// <summary>
        /// The analyzer names a level filter may use ("GA:1,2"), as the report window shows them.
        /// </summary>
        private static readonly Dictionary<string, AnalyzerType> AnalyzerNames =
            new Dictionary<string, AnalyzerType>(StringComparer.OrdinalIgnoreCase)
            {
                { "GA", AnalyzerType.General },
                { "OP", AnalyzerType.Optimization },
                { "64", AnalyzerType.Viva64 },
                { "CS", AnalyzerType.CustomerSpecific },
                { "MISRA", AnalyzerType.MISRA },
                { "OWASP", AnalyzerType.OWASP },
                { "AUTOSAR", AnalyzerType.AUTOSAR }
            };

        private const uint MinLevel = 1;
        private const uint MaxLevel = 3;

        /// <summary>
        /// Reads the warnings of a .plog report into the report table's schema, and the path of the
        /// solution the report was made for (empty when the report does not name one).
        /// </summary>
        public static IEnumerable<ErrorInfoAdapter> GetErrors(string plogPath, out string solutionPath)
        {
            var dataSet = new DataSet();
            var errorTable = new DataTable();
            var metaTable = new DataTable();
            DataTableUtils.CreateEVBENORDataTable(errorTable, metaTable, errorTable.DefaultView);
            dataSet.Tables.Add(metaTable);
            dataSet.Tables.Add(errorTable);
            dataSet.ReadXml(plogPath);

            solutionPath = metaTable.Rows.Count > 0
                ? metaTable.Rows[0][DataTableUtils.ReportHeaderSolutionPath] as string ?? string.Empty
                : string.Empty;
            return DataTableUtils.TransformTableToList(errorTable).Select(error => new ErrorInfoAdapter(error)).ToList();
        }

        /// <summary>
        /// Keeps the warnings whose analyzer and level the level map holds (all of them when the
        /// map is empty) and whose code is not disabled.
        /// </summary>
        public static IEnumerable<ErrorInfoAdapter> FilterErrors(IEnumerable<ErrorInfoAdapter> errors, IDictionary<AnalyzerType, ISet<uint>> levelMap, IEnumerable<string> disabledErrorCodes)
        {
            var disabled = new HashSet<string>(disabledErrorCodes ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);

            return errors.Where(error =>
            {
                if (levelMap != null && levelMap.Count > 0)
                {
                    if (!levelMap.TryGetValue(error.ErrorInfo.AnalyzerType, out var levels) || !levels.Contains(error.ErrorInfo.Level))
                        return false;
                }

                return error.ErrorInfo.ErrorCode == null || !disabled.Contains(error.ErrorInfo.ErrorCode);
            });
        }

        /// <summary>
        /// Parses filters such as "GA:1,2" or "GA:1;OP:1,2,3" into levels per analyzer. A filter
        /// without levels takes every level of its analyzer.
        /// </summary>
        public static bool TryParseLevelFilters(IEnumerable<string> filters, IDictionary<AnalyzerType, ISet<uint>> levels, out string errorMessage)
        {
            errorMessage = string.Empty;
            foreach (var filter in filters.SelectMany(f => f.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)))
            {
                var parts = filter.Split(':');
                if (parts.Length > 2 || !AnalyzerNames.TryGetValue(parts[0].Trim(), out var analyzer))
                {
                    errorMessage = $"Unknown analyzer in the level filter \"{filter}\". Known analyzers: {string.Join(", ", AnalyzerNames.Keys)}.";
                    return false;
                }

                if (!levels.TryGetValue(analyzer, out var analyzerLevels))
                    levels.Add(analyzer, analyzerLevels = new HashSet<uint>());

                if (parts.Length == 1)
                {
                    for (var level = MinLevel; level <= MaxLevel; level++)
                        analyzerLevels.Add(level);
                    continue;
                }

                foreach (var levelText in parts[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!uint.TryParse(levelText.Trim(), out var level) || level < MinLevel || level > MaxLevel)
                    {
                        errorMessage = $"Wrong level \"{levelText}\" in the level filter \"{filter}\": levels are {MinLevel} to {MaxLevel}.";
                        return false;
                    }

                    analyzerLevels.Add(level);
                }
            }

            return true;
        }

        /// <summary>
        /// The item and the items next gives from it, up to the first null: e.g. an exception and
        /// its inner exceptions.
        /// </summary>
        public static IEnumerable<T> FromHierarchy<T>(this T source, Func<T, T> next) where T : class
        {
            for (var current = source; current != null; current = next(current))
                yield return current;
        }
    }
}
