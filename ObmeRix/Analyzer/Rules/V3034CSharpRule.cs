/*
 * Reports a simple assignment written as a =!b, where the '!' directly follows '=' with no
 * whitespace, so it reads like a != b.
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
    public class V3034CSharpRule : ISingleErrorCodeRule, IVisitAssignmentExpressionRule
    {
        public const string errorCode = "V3034";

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

            // No trailing trivia on '=' means the right side follows it directly, and its full
            // text, including leading trivia, must start with '!'. a = !b passes because the space
            // is trivia of '='.
            if (node.OperatorToken.TrailingTrivia.Count == 0 && node.Right.ToFullString().StartsWith("!"))
            {
                PrefixUnaryExpressionSyntax right = node.Right as PrefixUnaryExpressionSyntax;

                // Skips flag toggles such as x =!x, where the two sides are compared by value.
                if (right != null && SyntaxNodeUtils.CompareExpressions(model, node.Left, right.Operand, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                    return;

                results.AppendError(this, node, AnalyzerResources.V3034Message, string.Format(AnalyzerResources.V3034VerboseMessage, node));
            }
        }
    }
}
