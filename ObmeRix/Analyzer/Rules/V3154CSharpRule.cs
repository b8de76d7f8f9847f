/*
 * Flags integer modulo operations, both `%` and `%=`, whose right operand can be exactly 1 or -1.
 * Binary and assignment visits both pass their operands into one shared check. That check strips
 * parentheses and skips some cases: left operands that are not integers, code inside marked unit
 * tests, and user-defined operators. It then looks at the computed value ranges of the right
 * operand. Each hit is reported with the operator text in the short message and the normalized
 * expression in the verbose one.
 */
using System.Diagnostics.CodeAnalysis;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Threading;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1015:ClosingGenericBracketsMustBeSpacedCorrectly", Justification = "<Pending>")]
    public class V3154CSharpRule : ISingleErrorCodeRule, IVisitBinaryExpressionRule, IVisitAssignmentExpressionRule
    {
        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public string ErrorCode => "V3154";
        public uint Level => 2;
        public uint CWEId => 682;

        public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo, BinaryExpressionSyntax node,
            AnalysisResults results)
        {
            if (ApplyRule3154(model, visitInfo, node.Left, node.Right, node, node.Kind()))
            {
                AppendError(results, node, node.OperatorToken.ValueText);
            }
        }

        public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node,
            AnalysisResults results)
        {
            if (ApplyRule3154(model, visitInfo, node.Left, node.Right, node, node.Kind()))
            {
                AppendError(results, node, node.OperatorToken.ValueText);
            }
        }

        private bool ApplyRule3154(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax leftOpSrcValue,
            ExpressionSyntax rightOpSrcValue, SyntaxNode originalNode, SyntaxKind operationKind)
        {
            // Parentheses are removed on both sides so that `(x) % (1)` is judged the same as `x %
            // 1`.
            leftOpSrcValue = leftOpSrcValue.SkipParenthesize();
            rightOpSrcValue = rightOpSrcValue.SkipParenthesize();

            switch (operationKind)
            {
                case SyntaxKind.ModuloExpression:
                case SyntaxKind.ModuloAssignmentExpression:
                {
                    // The exclusions run before the right operand's value ranges are computed.
                    if (DiagnosticExceptions(model, originalNode, leftOpSrcValue)) return false;

                    // For `a % n`, where `n` is known to be 1 on some path, the ranges of `n`
                    // include [1,1], so the expression is reported.
                    return CheckRangeByOne(model.GetIntegerVirtualValue(visitInfo.ParentContainer, rightOpSrcValue, default(CancellationToken), true));
                }
            }

            // Any operator other than modulo is never reported by this rule.
            return false;
        }

        private void AppendError(AnalysisResults results, SyntaxNode originalNode, string operatorToken)
        {
            var message = string.Format(AnalyzerResources.V3154Message, operatorToken);
            var messageVerbose = string.Format(AnalyzerResources.V3154MessageVerbose, originalNode.GetNormalizedText());

            results.AppendError(this, originalNode, message, messageVerbose);
        }

        private static bool CheckRangeByOne(IntegerVirtualValue integerVV)
        {
            foreach (var range in integerVV.GetRanges())
            {
                // Only single-point ranges count. Ranges [1,1] plus [3,5] match, while a single
                // range [0,2] holds 1 but does not match.
                if ((range.Low == 1 && range.High == 1) || (range.Low == -1 && range.High == -1))
                    return true;
            }

            return false;
        }

        private static bool DiagnosticExceptions(SemanticModelAdapter model, SyntaxNode node, ExpressionSyntax left)
        {
            if (!TypeUtils.IsIntegerType(model.GetTypeSymbol(left)?.SpecialType))
                return true;

            // Expressions inside code marked as a unit test are exempt.
            if (node.IsInsideUnitTestMarked(model))
                return true;

            // A `%` that binds to a user-defined operator method is excluded, even when its left
            // operand is an integer type.
            if (model.GetSymbol(node) is IMethodSymbol methodSymbol && methodSymbol.MethodKind == MethodKind.UserDefinedOperator)
                return true;

            return false;
        }
    }
}
