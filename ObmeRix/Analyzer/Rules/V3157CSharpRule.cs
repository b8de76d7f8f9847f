/*
 * Reports integer division and modulo, including compound assignments, where the left operand's
 * magnitude is always smaller than the right operand's. It judges this from the possible value
 * ranges the analyzer computes for each side. Both visitor entry points pass their operands and
 * syntax kind to one shared routine. That routine strips parentheses, skips non-integer operands
 * and code inside marked unit tests, and keeps only the four division and modulo kinds. It then
 * compares the ranges of the two sides, and a positive result adds one error whose message depends
 * on whether the operation was modulo or division.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3157CSharpRule
        : ISingleErrorCodeRule,
        IVisitBinaryExpressionRule,
        IVisitAssignmentExpressionRule
    {
        public const string errorCode = "V3157";

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public string ErrorCode => errorCode;

        public uint Level => 2;

        public uint CWEId => 682;


        /// <summary>
        /// Binary expressions of every kind arrive here, and the kind filter in the shared routine
        /// drops anything that is not division or modulo.
        /// </summary>
        public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo, BinaryExpressionSyntax node, AnalysisResults results)
            => ApplyRule3157(model, visitInfo, results, node.Left, node.Right, node, node.Kind());


        /// <summary>
        /// Compound assignments such as x /= y take the same path, with the assigned target as the
        /// left operand.
        /// </summary>
        public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
            => ApplyRule3157(model, visitInfo, results, node.Left, node.Right, node, node.Kind());

        private void ApplyRule3157(
    SemanticModelAdapter model,
    VisitInfo visitInfo,
    AnalysisResults results,
    ExpressionSyntax leftOp,
    ExpressionSyntax rightOp,
    SyntaxNode originalNode,
    SyntaxKind operationKind)
        {
            // Parentheses are removed first so the type lookups and range queries see the inner
            // expression, so (a) / (b) is handled like a / b.
            leftOp = leftOp.SkipParenthesize();
            rightOp = rightOp.SkipParenthesize();

            // Exceptions are checked before the kind filter, so the type lookups run for every
            // visited binary and assignment expression, not only division and modulo.
            if (CheckDiagnosticExceptions(model, originalNode, leftOp, rightOp))
                return;

            if (IsInterestedOperation(operationKind))
            {
                List<IntegerRange> leftValueRanges = model.GetIntegerVirtualValue(visitInfo.ParentContainer, leftOp, default(CancellationToken), true)
                    .GetRanges();
                List<IntegerRange> rightValueRanges = model.GetIntegerVirtualValue(visitInfo.ParentContainer, rightOp, default(CancellationToken), true)
                    .GetRanges();

                // If either side yields no ranges, the comparison returns false and nothing is
                // reported.
                if (IsAlwaysLess(leftValueRanges, rightValueRanges))
                    AppendError(results, originalNode, operationKind);
            }
        }

        private static bool IsAlwaysLess(
            List<IntegerRange> leftValueRanges,
            List<IntegerRange> rightValueRanges)
        {
            if (leftValueRanges.Count == 0
                || rightValueRanges.Count == 0)
                return false;

            // minValue ends up holding the largest magnitude the left operand can reach. For
            // example, left ranges [-7,3] give max(|-7|, |3|) = 7.
            BigInteger maxValue = leftValueRanges.Max(e => e.High);

            // in case we have ranges for both signs we need to
            // find the absolute value that is bigger
            BigInteger minValue = BigInteger.Max(
                BigInteger.Abs(leftValueRanges.Min(e => e.Low)),
                BigInteger.Abs(maxValue)
            );
            // Every right range must lie strictly on one side of zero and exceed that magnitude,
            // and a single failing range returns false. With a left magnitude of 7, [8,20] passes,
            // and [-20,-8] passes because |High| = 8, but [7,20] fails.
            foreach (IntegerRange right in rightValueRanges)
            {
                if (right.Low > 0 && right.High > 0)
                {
                    if (minValue >= right.Low)
                        return false;
                }
                else if (right.Low < 0 && right.High < 0)
                {
                    if (minValue >= BigInteger.Abs(right.High))
                        return false;
                }
                else
                    return false;
            }

            return true;
        }
        private void AppendError(
            AnalysisResults results,
            SyntaxNode originalNode,
            SyntaxKind operationKind)
        {
            string message;
            string verbose;
            // Both the plain and the compound modulo kinds select the modulo texts, and every
            // other kind reaching here uses the division texts.
            if (operationKind == SyntaxKind.ModuloExpression
                || operationKind == SyntaxKind.ModuloAssignmentExpression)
            {
                message = AnalyzerResources.V3157MessageModulo;
                verbose = string.Format(
                    AnalyzerResources.V3157MessageModuloVerbose,
                    originalNode.GetNormalizedText()
                );
            }
            else
            {
                message = AnalyzerResources.V3157MessageDivision;
                verbose = string.Format(
                    AnalyzerResources.V3157MessageDivisionVerbose,
                    originalNode.GetNormalizedText()
                );
            }

            results.AppendError(
                ruleInfo: this,
                node: originalNode,
                message: message,
                verboseMessage: verbose);
        }

        private static bool IsInterestedOperation(SyntaxKind operationKind)
        {
            return operationKind == SyntaxKind.DivideExpression
                || operationKind == SyntaxKind.ModuloExpression
                || operationKind == SyntaxKind.DivideAssignmentExpression
                || operationKind == SyntaxKind.ModuloAssignmentExpression;
        }

        private static bool CheckDiagnosticExceptions(
            SemanticModelAdapter model,
            SyntaxNode binExpr,
            ExpressionSyntax left,
            ExpressionSyntax right)
        {
            // Operands whose type is not an integer type are exempt, because the ranges requested
            // later are integer ranges.
            if (!TypeUtils.IsIntegerType(model.GetTypeSymbol(left)?.SpecialType)
                || !TypeUtils.IsIntegerType(model.GetTypeSymbol(right)?.SpecialType))
                return true;

            // Expressions inside code marked as a unit test are not reported.
            if (binExpr.IsInsideUnitTestMarked(model))
                return true;

            return false;
        }
    }
}
