/*
 * Reports a simple assignment such as a =- b, where '-' is joined to '=' but set apart from its
 * operand, so it reads like a -= b.
 */
using System;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3036CSharpRule : ISingleErrorCodeRule, IVisitAssignmentExpressionRule
    {
        public const string errorCode = "V3036";

        private const uint defaultLevel = 2;

        public AnalyzerType AnalyzerType
        {
            get { return AnalyzerType.General; }
        }

        public string ErrorCode
        {
            get { return errorCode; }
        }

        public uint Level
        {
            get { return defaultLevel; }
        }

        public uint CWEId => 480;

        public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
        {
            if (node.Kind() != SyntaxKind.SimpleAssignmentExpression)
                return;

            // A pre-decrement such as x =--y is never reported.
            if (node.Right.Kind() == SyntaxKind.PreDecrementExpression)
                return;

            if(node.OperatorToken.TrailingTrivia.Count == 0)
            {
                // The '-' must be followed by a space or tab. x =-1 and x =-y pass, while x =- 1
                // is reported when no trivia sits after '='.
                if (node.Right.ToFullString().StartsWith("- ") || node.Right.ToFullString().StartsWith("-\t"))
                {
                    PrefixUnaryExpressionSyntax right = node.Right as PrefixUnaryExpressionSyntax;

                    // Negating the left side in place, as in x =- x, is found by comparing by
                    // value and skipped.
                    if (right != null && SyntaxNodeUtils.CompareExpressions(model, node.Left, right.Operand, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                        return;

                    results.AppendError(this, node, AnalyzerResources.V3036Message, string.Format(AnalyzerResources.V3036VerboseMessage, node.GetNormalizedText()));
                }
            }
        }
    }
}
