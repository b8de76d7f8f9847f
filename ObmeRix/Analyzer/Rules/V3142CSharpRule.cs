/*
 * Reports the first statement in a block that follows the node the walker's reachability tagger
 * marked. Each block's check is deferred until after the block has been visited. Blocks containing
 * #if directives, code inside unit tests, and a return or throw that directly follows a tagged
 * call statement are not reported. A visit tag set by this rule stops repeat reports.
 */
using Microsoft.CodeAnalysis;
using BelraVex.ObmeRix.CommonTypes;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using System;
using System.Linq;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3142CSharpRule : ISingleErrorCodeRule, IVisitBlockRule
    {
        public string ErrorCode { get; } = "V3142";
        public uint Level { get; } = 2;
        public uint CWEId { get; } = 561;
        public AnalyzerType AnalyzerType { get; } = AnalyzerType.General;

        public void VisitBlock(SemanticModelAdapter model, VisitInfo visitInfo, BlockSyntax node, AnalysisResults results) 
        {
            // The check runs after the block is visited, so the reachability tag is already
            // available by then.
            visitInfo.AfterNodeVisit += (object e, AfterBlockVisitEventArgs obj ) =>
            {
                Apply(visitInfo ,node, results);
            };
        }

        public void Apply(VisitInfo visitInfo, BlockSyntax node, AnalysisResults results)
        {
            if (node.Statements.LastOrDefault() == null)
            {
                return;
            }

            // Conditional compilation can hide code paths, so blocks containing #if are skipped.
            if (node.DescendantTrivia().Any(x => x.Kind() == SyntaxKind.IfDirectiveTrivia)) 
            {
                return;
            }

            var tagReach = visitInfo.Tag.Get<SyntaxNode>(visitInfo.ParentContainer.Walker.ReachabilityTagger);
            // A value stored under this rule in the tag means a report was already made.
            if (visitInfo.Tag.Get<object>(this) != null || tagReach == null)
            {
                return;
            }
            // The sequence starts at the statement that is or contains the tagged node, so element
            // 0 is always that statement.
            var relevantBodyStatements = node.Statements.SkipWhile(x => !x.Equals(tagReach) && !x.Contains(tagReach));

            for (int i = 0; i < relevantBodyStatements.Count(); i++)
            {
                var statement = relevantBodyStatements.ElementAt(i);

                // Empty statements, local functions and the tagged statement itself are never
                // reported.
                if (statement is EmptyStatementSyntax || statement is LocalFunctionStatementSyntax 
                    || tagReach.Equals(statement) || statement.Contains(tagReach))
                {
                    continue;
                }

                if (i > 0)
                {
                    var prevStatement = relevantBodyStatements.ElementAt(i - 1);

                    // A return or throw right after a tagged call statement ends the check with no
                    // report.
                    if (prevStatement is ExpressionStatementSyntax psyn && psyn.Expression is InvocationExpressionSyntax)
                    {
                        if (tagReach == prevStatement || prevStatement.Contains(tagReach))
                        {
                            if (statement is ReturnStatementSyntax || statement is ThrowStatementSyntax)
                            {
                                return;
                            }
                        }
                    }
                }

                var level = Level;

                if (node.IsInsideUnitTestMarked(visitInfo.Model))
                {
                    return;
                }

                results.AppendError(this, statement, AnalyzerResources.V3142Message, level: level);
                // Storing a value under this rule in the tag blocks further reports for it.
                visitInfo.Tag.Set(this, true);
                return;
            }
        }
    }
}
