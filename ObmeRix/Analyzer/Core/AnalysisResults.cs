using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Microsoft.CodeAnalysis;

using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using EvbenorReportsLibrary.AnalyzerReport.Enums;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    /// <summary>
    /// The warnings found in one source file. Each warning gets the file, its lines (the first is
    /// the main one), the hashes of the lines around the main one and the project; in trial mode
    /// with results hidden they are marked as such. Errors of the whole run that belong to no file
    /// (solution errors) are kept apart, for all threads, until they are retrieved.
    /// </summary>
    public partial class AnalysisResults
    {
        /// <summary>
        /// A verbose message replaces the short one unless what is inserted into its template is
        /// longer than this.
        /// </summary>
        private const int MaxVerboseInsertionLength = 120;

        private static readonly object _solutionErrorsLock = new object();
        private static readonly List<ErrorInfo> _solutionErrors = new List<ErrorInfo>();

        private SourceFileInfo _sourceFileInfo;

        public AnalyzerOptions Options { get; }

        public CancellationToken CancellationToken { get; }

        public bool ObfuscateResults { get; }

        public IProjectBox Project { get; }

        public string FilePath { get; }

        public List<ErrorInfo> ListErrorInfo { get; } = new List<ErrorInfo>();

        /// <summary>
        /// With benchmarks on: the time each rule (by its error code) took on this file.
        /// </summary>
        public Dictionary<string, System.Diagnostics.Stopwatch> DiagnosticsElapsedTime { get; } = new Dictionary<string, System.Diagnostics.Stopwatch>();

        public AnalysisResults(SourceFileInfo sourceFileInfo, AnalyzerOptions options, CancellationToken cancellationToken, bool obfuscateResults, IProjectBox project)
        {
            _sourceFileInfo = sourceFileInfo;
            FilePath = sourceFileInfo.FilePath;
            Options = options;
            CancellationToken = cancellationToken;
            ObfuscateResults = obfuscateResults;
            Project = project;
        }

        /// <summary>
        /// The files of the project under analysis (its tasks), or this file alone when no project
        /// is given.
        /// </summary>
        public IEnumerable<string> EnumeratePathsOfAnalysedFiles()
        {
            return Project?.Tasks.Select(task => task.SourceFilePath) ?? new[] { FilePath };
        }

        #region Warnings of the rules

        public void AppendError(IRuleInfo ruleInfo, SyntaxNode node, string message, string verboseMessage = "", uint? level = null, uint? cwe = null, string verboseMessageTemplate = null, IEnumerable<string> sastMetrics = null)
        {
            AppendError(ruleInfo, new[] { node }, message, verboseMessage, level, cwe, verboseMessageTemplate, sastMetrics);
        }

        public void AppendError(IRuleInfo ruleInfo, SyntaxToken token, string message, string verboseMessage = "", uint? level = null, uint? cwe = null, string verboseMessageTemplate = null, IEnumerable<string> sastMetrics = null)
        {
            AppendError(ruleInfo, new[] { token.GetLocation().GetLineSpan().StartLinePosition.Line + 1 }, message, verboseMessage, level, cwe, verboseMessageTemplate, sastMetrics);
        }

        public void AppendError(IRuleInfo ruleInfo, IEnumerable<SyntaxNode> nodes, string message, string verboseMessage = "", uint? level = null, uint? cwe = null, string verboseMessageTemplate = null, IEnumerable<string> sastMetrics = null)
        {
            AppendError(ruleInfo, GetPositionsOfNodes(nodes.Where(node => node != null)), message, verboseMessage, level, cwe, verboseMessageTemplate, sastMetrics);
        }

        public void AppendError(IRuleInfo ruleInfo, IEnumerable<int> lines, string message, string verboseMessage = "", uint? level = null, uint? cwe = null, string verboseMessageTemplate = null, IEnumerable<string> sastMetrics = null)
        {
            AppendError(ruleInfo, lines.Select(line => new SourceFilePosition(FilePath, line)), message, verboseMessage, level, cwe, verboseMessageTemplate, sastMetrics);
        }

        public void AppendError(IRuleInfo ruleInfo, IEnumerable<SourceFilePosition> positions, string message, string verboseMessage = "", uint? level = null, uint? cwe = null, string verboseMessageTemplate = null, IEnumerable<string> sastMetrics = null)
        {
            var positionList = positions.ToList();
            if (!positionList.Any())
                return;

            var mainPosition = positionList.First();
            var errorInfo = new ErrorInfo
            {
                ErrorCode = ruleInfo.ErrorCode,
                Message = ChooseCorrectMessage(message, verboseMessage, verboseMessageTemplate?.Length ?? 0),
                FileName = mainPosition.FilePath ?? FilePath,
                LineNumber = mainPosition.LineNumber,
                Level = level ?? ruleInfo.Level,
                CweId = cwe ?? ruleInfo.CWEId,
                SastId = string.Join(",", (sastMetrics ?? Enumerable.Empty<string>())
                                          .Concat((ruleInfo as ISASTRuleInfo)?.SASTIds ?? Enumerable.Empty<string>())
                                          .Distinct()),
                AnalyzerType = ruleInfo.AnalyzerType,
                TrialMode = ObfuscateResults,
                Positions = new SourceFilePositions(positionList.Distinct())
            };

            SetLineHashes(errorInfo);
            if (!string.IsNullOrEmpty(_sourceFileInfo?.CurrentProjectName))
                errorInfo.ProjectNames.Add(_sourceFileInfo.CurrentProjectName);
            errorInfo.AnalyzedSourceFiles.Add(FilePath);

            lock (ListErrorInfo)
                ListErrorInfo.Add(errorInfo);
        }

        /// <summary>
        /// A rule published under several codes reports under each of its enabled aliases.
        /// </summary>
        public void AppendError(IEnumerable<RuleAlias> ruleAliases, IEnumerable<int> lines, string message, string verboseMessage = "", uint? level = null, uint? cwe = null, string verboseMessageTemplate = null, IEnumerable<string> sastMetrics = null)
        {
            foreach (var ruleAlias in ruleAliases.Where(alias => alias.IsEnabled))
                AppendError(ruleAlias, lines, message, verboseMessage, level, cwe, verboseMessageTemplate, sastMetrics);
        }

        public void AppendError(IEnumerable<RuleAlias> ruleAliases, SyntaxNode node, string message, string verboseMessage = "", uint? level = null, uint? cwe = null, string verboseMessageTemplate = null, IEnumerable<string> sastMetrics = null)
        {
            foreach (var ruleAlias in ruleAliases.Where(alias => alias.IsEnabled))
                AppendError(ruleAlias, node, message, verboseMessage, level, cwe, verboseMessageTemplate, sastMetrics);
        }

        public void AppendError(IEnumerable<RuleAlias> ruleAliases, IEnumerable<SyntaxNode> nodes, string message, string verboseMessage = "", uint? level = null, uint? cwe = null, string verboseMessageTemplate = null, IEnumerable<string> sastMetrics = null)
        {
            foreach (var ruleAlias in ruleAliases.Where(alias => alias.IsEnabled))
                AppendError(ruleAlias, nodes, message, verboseMessage, level, cwe, verboseMessageTemplate, sastMetrics);
        }

        /// <summary>
        /// The analyzer could not analyze the file (e.g. V009: the free licence needs the comment
        /// header): a warning of the first level on the given line.
        /// </summary>
        public void AppendAnalyzerFail(int lineNumber, string errorCode, string message)
        {
            var errorInfo = new ErrorInfo(message, FilePath, _sourceFileInfo?.CurrentProjectName ?? string.Empty)
            {
                ErrorCode = errorCode,
                LineNumber = lineNumber,
                Level = 1,
                AnalyzerType = AnalyzerType.Unknown
            };
            errorInfo.AnalyzedSourceFiles.Add(FilePath);

            lock (ListErrorInfo)
                ListErrorInfo.Add(errorInfo);
        }

        private void SetLineHashes(ErrorInfo errorInfo)
        {
            if (_sourceFileInfo == null || !string.Equals(errorInfo.FileName, FilePath, StringComparison.OrdinalIgnoreCase))
                return;

            var index = errorInfo.LineNumber - 1;
            errorInfo.CodePrev = GetLineHash(index - 1);
            errorInfo.CodeCurrent = GetLineHash(index);
            errorInfo.CodeNext = GetLineHash(index + 1);
        }

        private uint GetLineHash(int index)
        {
            if (index < 0 || index >= _sourceFileInfo.LinesCount)
                return 0;
            return ErrorInfo.GetHashCodeEVBENOR(_sourceFileInfo[index]);
        }

        /// <summary>
        /// Drops the source text once the file is analyzed; the warnings stay.
        /// </summary>
        public void ReleaseResources()
        {
            _sourceFileInfo = null;
        }

        #endregion

        #region Messages and positions

        /// <summary>
        /// The verbose message when there is one and what it inserts into its template (of the
        /// given length) is not too long; else the short one.
        /// </summary>
        public static string ChooseCorrectMessage(string message, string verboseMessage, int verboseMessageTemplateLength)
        {
            if (string.IsNullOrEmpty(verboseMessage))
                return message;
            if (verboseMessage.Length - verboseMessageTemplateLength > MaxVerboseInsertionLength)
                return message;
            return verboseMessage;
        }

        public static IEnumerable<SourceFilePosition> GetPositionsOfNodes(params SyntaxNode[] nodes)
        {
            return GetPositionsOfNodes((IEnumerable<SyntaxNode>)nodes);
        }

        /// <summary>
        /// The node and the site where the annotation on its value was recorded.
        /// </summary>
        public static IEnumerable<SourceFilePosition> GetPositionsOfNodes<T>(SyntaxNode node, BelraVex.ObmeRix.Core.VirtualValues.VariableAnnotation<T> annotation)
            where T : Enum
        {
            return GetPositionsOfNodes(node, annotation?.Site);
        }

        /// <summary>
        /// The file and first line of each node, in the order of the nodes.
        /// </summary>
        public static IEnumerable<SourceFilePosition> GetPositionsOfNodes(IEnumerable<SyntaxNode> nodes)
        {
            return nodes.Where(node => node != null)
                        .Select(node =>
                        {
                            var span = node.GetLocation().GetLineSpan();
                            return new SourceFilePosition(span.Path, span.StartLinePosition.Line + 1);
                        })
                        .ToList();
        }

        public static class OWASP
        {
            public enum Version
            {
                Web2017_RC1,
                Web2021
            }

            public enum Group
            {
                DesignRecomendation,
                SecurityMisconfiguration
            }
        }

        /// <summary>
        /// The id of an OWASP ASVS requirement: chapter, section and number.
        /// </summary>
        public static string GetOWASPId(int chapter, int section, int number)
        {
            return string.Format("OWASP-{0}.{1}.{2}", chapter, section, number);
        }

        public static string GetOWASPId(OWASP.Version version, OWASP.Group group, int number)
        {
            return string.Format("OWASP-{0}-{1}-{2}", version, group, number);
        }

        #endregion

        #region Errors of the whole project

        /// <summary>
        /// Chooses between the warning kept under a key and a new one: returns the one to keep and
        /// its priority.
        /// </summary>
        public delegate ErrorInfo ProjectLevelErrorUpdater(ErrorInfo existingError, int existingPriority, ErrorInfo newError, int newPriority, out int updatedPriority);

        /// <summary>
        /// A warning about the whole project, kept once per key on the project (a C# project box)
        /// until all its units have run; a second one under the same key goes through updateError.
        /// </summary>
        public void AddOrUpdateUniqueProjectLevelError(string key, string errorCode, AnalyzerType analyzerType, uint level, string message,
            ProjectLevelErrorUpdater updateError, int priority)
        {
            if (!(Project is DotNetProjectBox project))
                return;

            var newError = new ErrorInfo(message, project.Path ?? string.Empty, project.Name)
            {
                ErrorCode = errorCode,
                Level = level,
                AnalyzerType = analyzerType
            };
            project.ProjectLevelErrors.AddOrUpdate(key, (newError, priority), (existingKey, existing) =>
            {
                var error = updateError(existing.Error, existing.Priority, newError, priority, out int updatedPriority);
                return (error, updatedPriority);
            });
        }

        #endregion

        #region Errors of the whole run

        public static void AppendSolutionError(int lineNumber, string errorCode, string message, string projectName, string fileName, AnalyzerType analyzerType = AnalyzerType.Unknown)
        {
            var errorInfo = new ErrorInfo(message, fileName ?? string.Empty, projectName ?? string.Empty)
            {
                ErrorCode = errorCode ?? string.Empty,
                LineNumber = lineNumber,
                Level = 1,
                AnalyzerType = analyzerType
            };

            AppendSolutionError(errorInfo);
        }

        public static void AppendSolutionError(ErrorInfo errorInfo)
        {
            lock (_solutionErrorsLock)
                _solutionErrors.Add(errorInfo);
        }

        /// <summary>
        /// The solution errors gathered so far; they are handed out once.
        /// </summary>
        public static List<ErrorInfo> RetrieveSolutionErrors()
        {
            lock (_solutionErrorsLock)
            {
                var errors = _solutionErrors.ToList();
                _solutionErrors.Clear();
                return errors;
            }
        }

        #endregion
    }
}
