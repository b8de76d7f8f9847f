/*
 * Reports a simple assignment such as a =+b, where '+' directly follows '=' with no whitespace, so
 * it reads like a += b.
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
    public class V3035CSharpRule : ISingleErrorCodeRule, IVisitAssignmentExpressionRule
    {
        public const string errorCode = "V3035";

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
            if(node.Kind() != SyntaxKind.SimpleAssignmentExpression)
                return;

            // x =++y also begins with '+' right after '=', so pre-increment is let through here.
            if (node.Right.Kind() == SyntaxKind.PreIncrementExpression)
                return;

            // Empty trailing trivia on '=' means the right side's text comes right after it. a =
            // +b has a space as trivia of '=' and is not reported.
            if (node.OperatorToken.TrailingTrivia.Count == 0 && node.Right.ToFullString().StartsWith("+"))
                results.AppendError(this, node, AnalyzerResources.V3035Message, string.Format(AnalyzerResources.V3035VerboseMessage, node.GetNormalizedText()));
        }
    }
}
