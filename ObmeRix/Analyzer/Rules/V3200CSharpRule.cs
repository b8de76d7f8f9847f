/*
 * Reports casts of a parenthesised integer binary expression to a signed integer type with a
 * larger maximum, as in (long)(a * b), where the arithmetic runs in the narrower type. The cast
 * visitor first checks the syntactic shape and compares the two types' value ranges. It then
 * expands the binary expression into operands and operators. It requires at least one add,
 * subtract or multiply and rejects any invoked operand that is unresolved or has no declaring
 * syntax reference. Last, it asks the virtual-value engine whether the expression is a known set
 * value with no overflow before reporting.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using System.Linq;
using System.Collections.Generic;



using BelraVex.ObmeRix.Core.VirtualValues;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;


using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// Possible overflow. Consider casting operands, not the result.
    /// </summary>
    public class V3200CSharpRule : ISingleErrorCodeRule,
        IVisitCastExpressionRule
    {
        public static readonly string errorCode = "V3200";
        public string ErrorCode => errorCode;
        public uint Level => 2u;
        public uint CWEId => 190u;
        public AnalyzerType AnalyzerType => AnalyzerType.CSharp;

        public void VisitCastExpression(SemanticModelAdapter model, VisitInfo visitInfo, CastExpressionSyntax node, AnalysisResults results)
        {
            // Only the form (T)(x op y) is considered; a cast of a bare name, call or
            // unparenthesised expression is ignored.
            if (!(node.Expression is ParenthesizedExpressionSyntax parentExpr))
                return;

            if (!(parentExpr.Expression is BinaryExpressionSyntax binaryExpr))
                return;

            var typeNode = node.Type;
            var typeSymbol = model.GetTypeSymbol(typeNode);
            // This is the type the arithmetic is done in, e.g. int when both operands are int.
            var exprNodeType = model.GetTypeSymbol(parentExpr);

            if (typeSymbol == null || exprNodeType == null)
                return;

            // Both the target and the expression type must be integer special types, so float,
            // double and decimal casts are ignored.
            if (!typeSymbol.SpecialType.IsIntegerType() || !exprNodeType.SpecialType.IsIntegerType())
                return;

            var (typeMinValue, typeMaxValue) = TypeUtils.GetMinAndMaxValues(typeSymbol.SpecialType);
            var (_, exprNodeMaxValue) = TypeUtils.GetMinAndMaxValues(exprNodeType.SpecialType);

            // This rule uses virtual values. BigIntegers are unsupported
            if (typeMinValue == 0)
                return;

            // For (long)(a * b) with int operands, long's maximum exceeds int's and checking
            // continues; a narrowing cast such as (int)(x * y) on longs is not reported.
            if (typeMaxValue > exprNodeMaxValue)
            {
                var (operands, operators) = SyntaxNodeUtils.ExpandBinaryExpression(binaryExpr);
                // An expansion yielding no operands or no operators ends the check without a
                // report.
                if (operands.Count == 0 || operators.Count == 0)
                    return;

                // ContainsAllowedOperation uses Any, so a single +, - or * anywhere in the chain
                // qualifies, e.g. a / b + c.
                if (!ContainsAllowedOperation(operators) || ContainsUnkownMethod(operands, model))
                        return;

                var virtualValue = VirtualValuesUtils.GetIntegerVirtualValue(model, visitInfo.ParentContainer, parentExpr);
                // The report is suppressed only for a Set value with overflow state None; an
                // unknown value or a possible overflow is reported.
                if (virtualValue.State == VirtualState.Set
                    && virtualValue.PossiblyOverflowed == IntegerVirtualValue.OverflowState.None)
                    return;

                results.AppendError(
                    this,
                    node,
                    AnalyzerResources.V3200Message,
                    string.Format(AnalyzerResources.V3200MessageVerbose
                        , binaryExpr.GetNormalizedText()
                        , typeSymbol.Name),
                    verboseMessageTemplate: AnalyzerResources.V3200MessageVerbose,
                    sastMetrics: new []{ "SEC-OVERFLOW-OR-INT-UINT" });
            }
        }

        private static bool ContainsAllowedOperation(List<BinaryExpressionSyntax> operators) =>
            operators.Any(node => IsAllowedOperation(node.Kind()));

        private static bool IsAllowedOperation(SyntaxKind syntaxKind) =>
            syntaxKind == SyntaxKind.AddExpression ||
            syntaxKind == SyntaxKind.SubtractExpression ||
            syntaxKind == SyntaxKind.MultiplyExpression;

        /// <summary>
        /// Only operands that are invocations are examined; the first one that does not resolve, or
        /// that resolves to a method with no declaring syntax reference, makes the whole cast go
        /// unreported.
        /// </summary>
        private bool ContainsUnkownMethod(List<ExpressionSyntax> operands, SemanticModelAdapter model)
        {
            foreach (var method in operands.OfType<InvocationExpressionSyntax>())
            {
                if (!model.TryGetSymbol<ISymbol>(method, out var symbol))
                    return true;

                // Method has no definition <=> not simple arithmetic operator as max/min
                if (symbol.Kind == SymbolKind.Method && symbol.TryGetDeclaringSyntaxReferences(out _) == false)
                    return true;
            }
            return false;
        }
    }
}
