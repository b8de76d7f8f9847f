/*
 * Reports equality and relational comparisons in which one operand is a compile-time constant
 * float or double NaN, because the result does not depend on the other operand.
 * VisitBinaryExpression filters by operator kind and reads the constant value of each side from
 * the semantic model. It remembers the operand opposite the NaN and the NaN's type name, then
 * emits at most one error per comparison.
 */
using Microsoft.CodeAnalysis.CSharp;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Analyzer.Core;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using Microsoft.CodeAnalysis;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3076CSharpRule : ISingleErrorCodeRule, IVisitBinaryExpressionRule
    {
        public const string errorCode = "V3076";
        private const uint defaultLevel = 1;
        private const uint CWEIdAlwaysTrue = 571;
        private const uint CWEIdAlwaysFalse = 570;

        public AnalyzerType AnalyzerType { get; } = AnalyzerType.General;
        public string ErrorCode => errorCode;
        public uint Level => defaultLevel;
        public uint CWEId => 0;

        public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            BinaryExpressionSyntax node, AnalysisResults results)
        {
            // Any other binary operator, such as arithmetic or logical, returns at once.
            if (node.Kind() != SyntaxKind.EqualsExpression &&
                node.Kind() != SyntaxKind.NotEqualsExpression &&
                node.Kind() != SyntaxKind.GreaterThanExpression &&
                node.Kind() != SyntaxKind.LessThanExpression &&
                node.Kind() != SyntaxKind.GreaterThanOrEqualExpression &&
                node.Kind() != SyntaxKind.LessThanOrEqualExpression)
                return;

            // detectedNode starts as the whole comparison and is replaced by the operand opposite
            // a NaN constant.
            ExpressionSyntax detectedNode = node;
            string typeName = string.Empty;
            bool isDetected = false;

            var leftConst = model.GetConstantValue(node.Left);
            if (leftConst.HasValue)
            {
                if (leftConst.Value is float && float.IsNaN((float)leftConst.Value))
                {
                    detectedNode = node.Right;
                    typeName = "float";
                    isDetected = true;
                }
                if (leftConst.Value is double && double.IsNaN((double)leftConst.Value))
                {
                    detectedNode = node.Right;
                    typeName = "double";
                    isDetected = true;
                }
            }

            // The right side is checked after the left. If both sides are NaN, the message names
            // the left operand with the type of the right.
            var rightConst = model.GetConstantValue(node.Right);
            if (rightConst.HasValue)
            {
                if (rightConst.Value is float && float.IsNaN((float)rightConst.Value))
                {
                    detectedNode = node.Left;
                    typeName = "float";
                    isDetected = true;
                }
                if (rightConst.Value is double && double.IsNaN((double)rightConst.Value))
                {
                    detectedNode = node.Left;
                    typeName = "double";
                    isDetected = true;
                }
            }

            if (isDetected)
            {
                // With NaN, != is always true and every other comparison here is always false, so
                // each report passes the matching cwe argument while the CWEId property stays 0.
                // Example: x == double.NaN names x with type double and gets 570.
                results.AppendError(this, node,
                    string.Format(AnalyzerResources.V3076Message, typeName),
                    string.Format(AnalyzerResources.V3076VerboseMessage, detectedNode.GetNormalizedText(), typeName),
                    cwe: node.IsKind(SyntaxKind.NotEqualsExpression) ? CWEIdAlwaysTrue : CWEIdAlwaysFalse);
            }
        }
    }
}
