/*
 * Flags assignments that leave their target unchanged: OR with zero, or AND with an all-bits-set
 * mask. VisitAssignmentExpression hands each assignment to ApplyRuleV3060, which picks a check by
 * operator. `|=` goes to CheckOrAssignment and `&=` to CheckAndAssignment. A plain `x = x | y` or
 * `x = y & x` is reduced by CheckSimpleAssignment to the same checks on the operand that is not
 * the target. Both checks fall back to CheckAssignment for shift and AND expressions, which uses
 * constant folding and virtual value ranges to prove a result of zero.
 */
using System.Linq;
using System.Reflection;

using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using Microsoft.CodeAnalysis;
using BelraVex.ObmeRix.Core.VirtualValues;
using System;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3060CSharpRule: ISingleErrorCodeRule, IVisitAssignmentExpressionRule
    {
        public const string errorCode = "V3060";
        /// <summary>
        /// Names of TypeAttributes members; a zero-valued TypeAttributes operand that mentions any
        /// of them is not reported by CheckOrAssignment.
        /// </summary>
        private static readonly string[] typesAttributes =
            { "NotPublic", "AutoLayout", "Class", "AnsiClass" };
        /// <summary>
        /// Compared against lowercased token text, so a zero written through a member spelled none
        /// in any case counts as deliberate and is excused.
        /// </summary>
        const string constNone = "none";

        /// <summary>
        /// Type of analyzer
        /// </summary>
        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public string ErrorCode => errorCode;

        public uint Level => 3;
        public uint CWEId => 682;

        public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
        {
            if (ApplyRuleV3060(model, visitInfo, node))
            {
                // Appends one error per matching assignment; the verbose message names the
                // normalized text of the assigned target.
                results.AppendError(
                    this,
                    node,
                    string.Format(AnalyzerResources.V3060Message),
                    string.Format(
                        AnalyzerResources.V3060VerboseMessage,
                        node.Left.GetNormalizedText()));
            }
        }

        /// <summary>
        /// Any other operator, such as `^=` or `+=`, yields false.
        /// </summary>
        private bool ApplyRuleV3060(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node)
        {
            if (node.OperatorToken.IsKind(SyntaxKind.BarEqualsToken))
            {
                return CheckOrAssignment(model, visitInfo, node.Right);
            }
            else if (node.OperatorToken.IsKind(SyntaxKind.AmpersandEqualsToken))
            {
                return CheckAndAssignment(model, visitInfo, node.Right);
            }
            else if(node.OperatorToken.IsKind(SyntaxKind.EqualsToken)
                && CheckSimpleAssignment(model, visitInfo, node))
                return true;
            return false;
        }

        private bool CheckSimpleAssignment(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node)
        {

            // Parentheses are stripped on both sides so that `x = (x | y)` still matches.
            var left = node.Left.SkipParenthesize();
            var expression = node.Right.SkipParenthesize() as BinaryExpressionSyntax;
            if (expression == null || (!expression.OperatorToken.IsKind(SyntaxKind.BarToken)
                                            && !expression.OperatorToken.IsKind(SyntaxKind.AmpersandToken)))
                return false;
            ExpressionSyntax newRight = null;
            // The left operand is tried first, so `x = x | x` takes the right operand; `flags =
            // mask & flags` sets newRight to mask and is checked like `flags &= mask`.
            if(SyntaxNodeUtils.CompareExpressions(model, left, expression.Left.SkipParenthesize()))
            {
                newRight = expression.Right;
            }
            if (newRight == null && SyntaxNodeUtils.CompareExpressions(model, left, expression.Right.SkipParenthesize()))
            {
                newRight = expression.Left;
            }            

            // When neither operand equals the target, as in `x = a | b`, nothing is reported.
            if (newRight == null)
                return false;
            switch (expression.OperatorToken.RawKind)
            {
                case (int)SyntaxKind.AmpersandToken:
                    return CheckAndAssignment(model, visitInfo, newRight);
                case (int)SyntaxKind.BarToken:                    
                    return CheckOrAssignment(model, visitInfo, newRight);
            }
            return false;
        }

        private bool CheckOrAssignment(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax expression)
        {
            // Comparing the text "0" tests for zero without depending on the integral type of the
            // constant; `x |= 0` is reported.
            var constVal = model.GetConstantValue(expression);
            if (constVal.Value != null && constVal.Value.ToString() == "0")
            {
                var type = model.GetTypeSymbol(expression);
                // A zero member of a [Flags] enum accessed through the type name, such as
                // `Opts.None`, is treated as intended and not reported.
                if (type != null
                    && type.TypeKind == TypeKind.Enum
                    && type.GetAttributes().Any(a => a.AttributeClass.FullName() == typeof(FlagsAttribute).FullName)
                    && expression is MemberAccessExpressionSyntax member
                    && model.GetSymbol(member.Expression)?.Kind == SymbolKind.NamedType)
                {
                    return false;
                }
                else if (type?.FullName() == typeof(TypeAttributes).FullName)
                {
                    // For TypeAttributes, reported only when no token names NotPublic, AutoLayout,
                    // Class or AnsiClass, so `attrs |= TypeAttributes.Class` is skipped.
                    return !expression.DescendantTokens().Any(dt => typesAttributes.Contains(dt.Value));
                }
                // Every other zero constant is reported.
                return true;
            }

            // A non-constant mask is examined only when it is a binary expression, e.g. `x |= a &
            // 0` or `x |= 0 << n`.
            var operand = expression.SkipParenthesize() as BinaryExpressionSyntax;
            if (operand == null)
                return false;

            return CheckAssignment(model, visitInfo, operand);
        }

        private bool CheckAndAssignment(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax expression)
        {
            //k - enum const, if k is 0 then check "none"; if k is != 0 then check "everything"
            var constVal = model.GetConstantValue(expression);
            // A constant mask is reported only when it equals -1 and no token is spelled none: `x
            // &= ~0` folds to -1 and is reported, `x &= 0xFF` folds to 255 and is not.
            if (constVal.HasValue && expression.DescendantTokens().All(t => t.ValueText.ToLower() != constNone))
            {
                return constVal.Value != null && constVal.Value.ToString() == "-1";
            }

            // Non-constant masks, and constants spelled with none, continue only as `~(binary)`,
            // where a zero inner expression makes the mask all bits set.
            var prefix = expression.SkipParenthesize() as PrefixUnaryExpressionSyntax;
            if (prefix == null || !prefix.OperatorToken.IsKind(SyntaxKind.TildeToken))
                return false;
            
            var operand = prefix.Operand.SkipParenthesize() as BinaryExpressionSyntax;
            if (operand == null)
                return false;

            return CheckAssignment(model, visitInfo, operand);
            
        }

        private bool CheckAssignment(SemanticModelAdapter model, VisitInfo visitInfo, BinaryExpressionSyntax operand){
            var leftConstVal = model.GetConstantValue(operand.Left);
            var rightConstVal = model.GetConstantValue(operand.Right);
            // The finder evaluates value ranges of the operand inside the current parent
            // container, bounded by the walker's timeout and cancellation token.
            var vVisitor = VirtualValuesFinder.Create(
                model, visitInfo.ParentContainer, operand, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken
            );
            
            switch (operand.OperatorToken.RawKind)
            {
                case (int)SyntaxKind.LessThanLessThanToken:
                case (int)SyntaxKind.GreaterThanGreaterThanToken:
                    // A constant zero left operand not spelled none is reported whatever the shift
                    // count, since zero shifted stays zero; the count is never inspected.
                    if (leftConstVal.Value?.ToString() == "0"
                        && operand.Left.DescendantTokens().All(t => t.ValueText.ToLower() != constNone))
                        return true;
                    IntegerVirtualValue shift = VirtualValuesUtils.GetIntegerVirtualValue(model, vVisitor.GetVirtualValuesContainer(operand.Left), operand.Left);
                    // Otherwise the left operand's range must be exactly [0, 0].
                    return shift != null && shift.GetMinBound() == 0 && shift.GetMaxBound() == 0;
                case (int)SyntaxKind.AmpersandToken:
                    
                    var leftType = model.GetTypeSymbol(operand.Left);
                    var rightType = model.GetTypeSymbol(operand.Right);

                    // Set for any enum-typed side, whether or not the enum carries [Flags].
                    var leftIsEnumFlag = leftType?.TypeKind == TypeKind.Enum;
                    var rightIsEnumFlag = rightType?.TypeKind == TypeKind.Enum;
                    // A side is zero by constant only if it folds to 0 and none of its tokens is
                    // none.
                    var leftIsNone = leftConstVal.Value?.ToString() == "0"
                            && operand.Left.DescendantTokens().All(t => t.ValueText.ToLower() != constNone);

                    var rightIsNone =  rightConstVal.Value?.ToString() == "0"
                            && operand.Right.DescendantTokens().All(t => t.ValueText.ToLower() != constNone);

                    var xorIsNone = leftIsNone || rightIsNone;

                    // Fallback for a left side not constant but whose virtual value range
                    // collapses to [0, 0].
                    var leftIsZeroValue = VirtualValuesUtils.GetIntegerVirtualValue(model, vVisitor.GetVirtualValuesContainer(operand.Left), operand.Left);
                    var leftIsNoneValue = leftIsZeroValue != null && leftIsZeroValue.GetMinBound() == 0 && leftIsZeroValue.GetMaxBound() == 0;

                    // For an enum side, that proven zero is excused when the enum declares a
                    // zero-valued constant field named none in any case; with `None = 0`, a left
                    // side known to be 0 is not counted.
                    xorIsNone = xorIsNone || (leftIsEnumFlag
                        ? leftIsNoneValue && !(leftType.GetMembers().OfType<IFieldSymbol>().Where(x => x.HasConstantValue)?.GroupBy(x => x.ConstantValue)?.FirstOrDefault(x => x.Key?.ToString() == "0")?.Any(x => x.Name.Equals(constNone, StringComparison.InvariantCultureIgnoreCase)) == true)
                        : leftIsNoneValue);

                    // The same range and none-member test is applied to the right side.
                    var rightIsZero = VirtualValuesUtils.GetIntegerVirtualValue(model, vVisitor.GetVirtualValuesContainer(operand.Right), operand.Right);
                    var rightIsNoneValue = rightIsZero != null && rightIsZero.GetMinBound() == 0 && rightIsZero.GetMaxBound() == 0;
                    xorIsNone = xorIsNone || (rightIsEnumFlag
                        ? rightIsNoneValue && !(rightType.GetMembers().OfType<IFieldSymbol>().Where(x => x.HasConstantValue)?.GroupBy(x => x.ConstantValue)?.FirstOrDefault(x => x.Key?.ToString() == "0")?.Any(x => x.Name.Equals(constNone, StringComparison.InvariantCultureIgnoreCase)) == true)
                        : rightIsNoneValue);

                    // True when either side is zero by any test, making the AND result zero.
                    return xorIsNone;
            }
            // Other binary operators, such as `+`, `|` or `^`, are never reported.
            return false;
        }
    }
}
