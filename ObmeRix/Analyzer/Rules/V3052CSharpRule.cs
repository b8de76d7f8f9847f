/*
 * Reports catch clauses under two rule aliases unless SwallowedExtensions' filter or predicates
 * exclude them. VisitCatchClause starts from a base level and lowers it when DecreaseIfLogged
 * finds the caught variable read by the catch block's non-throwing statements. The report lists
 * the clause's line and, through GetSecondaryLine, the line of its first throw when there is one.
 */
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    using System;
    using System.Linq;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp.Syntax;
    using BelraVex.ObmeRix.Analyzer.Core;
    using BelraVex.ObmeRix.Analyzer.Core.Utils;
    using BelraVex.ObmeRix.Analyzer.Core.Walkers;
    using BelraVex.ObmeRix.Analyzer.Rules.Base;
    using BelraVex.ObmeRix.CommonTypes;

    public sealed class V3052CSharpRule : IAliasedRule, IVisitCatchClauseRule
    {
        /// <summary>
        /// Base level; VisitCatchClause lowers only a local copy, so this stays 2 across clauses.
        /// </summary>
        private uint _level = 2u;

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public uint CWEId => 390u;

        /// <summary>
        /// Each finding goes out under both aliases: V3052 in the general set and V5603 in the
        /// OWASP set, both at level 2 with CWE 390.
        /// </summary>
        public IEnumerable<RuleAlias> RuleAliases { get; } = new[] {
            new RuleAlias("V3052", AnalyzerType.General, 2u, 390u, Array.Empty<string>()),
            new RuleAlias("V5603", AnalyzerType.OWASP, 2u,
                390u,
                new[] { AnalysisResults.GetOWASPId(Category.InsufficientLoggingAndMonitoring, 1, 8) })
        };

        private void DecreaseIfLogged(SemanticModelAdapter model, CatchClauseSyntax node, SyntaxToken errorObjectToken, ref uint level)
        {
            // Null only when the clause has no Block, in which case the level is left as is.
            var bodyStatements = node.Block?.Statements;
            if (bodyStatements == null)
            {
                return;
            }

            // Keeps top-level statements with no throw at any depth, so an if that wraps a throw
            // is dropped.
            var topStatementsWithoutThrow = bodyStatements.Cast<StatementSyntax>()
                .Where(catchTopStatement =>
                 !catchTopStatement.DescendantNodesAndSelf().OfType<ThrowStatementSyntax>().Any())
                .ToList();

            if (topStatementsWithoutThrow.Count == 0) // AKA catch (...) { throw; }
            {
                return;
            }

            // The region runs from the first to the last kept statement, so it also spans any
            // statements lying between them.
            var logsDataFlow =
                model.AnalyzeDataFlow(topStatementsWithoutThrow.First(),
                    topStatementsWithoutThrow.Last());

            // Matching is by name only: a read of any symbol named like the catch variable, e.g.
            // Log(ex), lowers the level once.
            if (logsDataFlow != null && logsDataFlow.ReadInside.Any(
                    readInSymbol => readInSymbol.Name == errorObjectToken.Text))
            {
                SyntaxNodeUtils.DecreaseWarningLevel(ref level);
            }
        }

        /// <summary>
        /// Gives the 1-based line of the first throw in the block, or 0 from FirstOrDefault when
        /// there is none; the caller treats 0 as no secondary line.
        /// </summary>
        private static int GetSecondaryLine(CatchClauseSyntax node)
        {
            return node.Block.DescendantNodesAndSelf().OfType<ThrowStatementSyntax>()
                .Select(syntax => syntax.SkipParenthesize())
                .Select(syntaxNode => syntaxNode.GetLocation().GetLineSpan().StartLinePosition.Line + 1)
                .FirstOrDefault();
        }

        public void VisitCatchClause(SemanticModelAdapter model, VisitInfo visitInfo, CatchClauseSyntax node, AnalysisResults results)
        {
            // Suppressed clauses are dropped before any other check.
            if (SwallowedExtensions.SuppressionFilter(node, model))
            {
                return;
            }

            var catchTDeclarationSyntax = node.Declaration;

            // Null only for a catch with no declaration, e.g. catch { }; for catch (Exception)
            // with no name the token exists but its text is empty.
            var errorObjectToken = catchTDeclarationSyntax?.Identifier;

            var level = this._level;
            if (errorObjectToken != null)
            {
                var errorObject = errorObjectToken.Value;
                // Either helper returning true ends the visit with no report.
                if (SwallowedExtensions.LegalThrowPredicate(node, model, errorObject) ||
                    SwallowedExtensions.AggrFalsePositive(node, model, errorObject, catchTDeclarationSyntax))
                {
                    return;
                }

                this.DecreaseIfLogged(model, node, errorObject, ref level);
            }

            var primaryLine = node.GetLocation().GetLineSpan().StartLinePosition.Line + 1;
            var secondaryLine = GetSecondaryLine(node);

            var lineArray = secondaryLine != 0 ?
                            new[] { primaryLine, secondaryLine } :
                            new[] { primaryLine };

            // A named variable goes into the formatted message; an unnamed or absent one gets the
            // plain message.
            var message = !string.IsNullOrWhiteSpace(errorObjectToken?.Text) ? 
                          string.Format(AnalyzerResources.V3052FormatMessage, errorObjectToken.Value.Text) :
                          AnalyzerResources.V3052Message;
            results.AppendError(RuleAliases, lineArray, message, level: level);
        }
    }
}
