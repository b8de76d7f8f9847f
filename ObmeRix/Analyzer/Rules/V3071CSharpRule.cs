/*
 * Reports a using statement whose body contains a return statement handing back one of the values
 * that GetUsingValues takes from that using statement. ApplyRuleV3071 searches the body and
 * VisitUsingStatement reports the first match it finds.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.CommonTypes;
using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3071CSharpRule : DisposableCSharpRuleBase, ISingleErrorCodeRule, IVisitUsingStatementRule
    {
        public const string errorCode = "V3071";

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public string ErrorCode => errorCode;

        public uint Level => 1;

        public uint CWEId => 0;

        public void VisitUsingStatement(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, UsingStatementSyntax node, AnalysisResults results)
        {
            var returnStatementValue = ApplyRuleV3071(model, node);

            if (returnStatementValue != null)
            {
                // A plain using has an await keyword of kind None, so the message names Dispose,
                // while an 'await using' names DisposeAsync.
                var memberName = node.AwaitKeyword.IsKind(SyntaxKind.None) ? "Dispose" : "DisposeAsync";

                // The error carries both the return statement and the using statement, and the
                // verbose message also quotes the normalized returned expression.
                results.AppendError(this
                        , new List<SyntaxNode>() { returnStatementValue, node }
                        , message: string.Format(AnalyzerResources.V3071Message, memberName)
                        , verboseMessage: string.Format(AnalyzerResources.V3071VerboseMessage, returnStatementValue.Expression.GetNormalizedText(), memberName)
                        );
            }
        }

        /// <summary>
        /// DescendantNodes walks the whole body in document order, lambdas and local functions
        /// included. It returns the first matching return statement, or null when none matches.
        /// </summary>
        private ReturnStatementSyntax ApplyRuleV3071(SemanticModelAdapter model, UsingStatementSyntax node)
        {
            var usingValues = DisposableCSharpRuleBase.GetUsingValues(node);

            foreach (var returnStatement in node.Statement.DescendantNodes().OfType<ReturnStatementSyntax>())
            {
                // The returned expression is passed through RetrieveExpression with the Cast,
                // CastAs and Parenthesize flags before AreNodesTheSameVariable compares it with
                // each using value.
                if (usingValues.Any(av => model.AreNodesTheSameVariable(returnStatement.Expression.RetrieveExpression(WrappingExpressions.Cast | WrappingExpressions.CastAs | WrappingExpressions.Parenthesize), av, SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile)))
                    return returnStatement;
            }

            return null;
        }
    }
}
