/*
 * Flags `is null` and `is not null` pattern checks that sit inside an if condition and test an
 * expression of a UnityEngine.Object type. VisitIsPatternExpression filters the syntax and
 * UnityCheckAndRuleApply filters by type. ApplyRule then drops cases where the tracked value is
 * already null or potentially null, or came from a GetComponent call. It also drops cases whose
 * text mentions a singleton or component lookup. Only then does AppendErrorAndMessage record one
 * level-3 V3212 error on the is-expression.
 */
using System;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.Utils;
using Microsoft.CodeAnalysis;
using BelraVex.ObmeRix.Core.VirtualValues;
using Microsoft.CodeAnalysis.CSharp;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3212CSharpRule : ISingleErrorCodeRule, IVisitIsPatternExpressionRule
    {
        /// <summary>
        /// ErrorCode returns this constant, so the code string is defined once.
        /// </summary>
        public const string errorCode = "V3212";

        #region Implementation of IRuleId

        public string ErrorCode => errorCode;

        #endregion

        #region Implementation of ILevelData

        public uint Level => 3;

        #endregion

        #region Implementation of ICWEData

        public uint CWEId => 0;

        #endregion

        #region Implementation of IRuleInfo

        public AnalyzerType AnalyzerType => AnalyzerType.CSharp;

        #endregion

        #region Implementation of IVisitIsPatternExpressionRule

        public void VisitIsPatternExpression(SemanticModelAdapter model, VisitInfo visitInfo, IsPatternExpressionSyntax node, AnalysisResults results)
        {
            // Pattern checks outside an if condition, such as in a return statement or a
            // conditional expression, are never reported.
            if (!node.IsInsideIfCondition())
            {
                return;
            }

            PatternSyntax pattern = node.Pattern;
            // One not pattern is unwrapped, so `x is not null` is handled like `x is null`. A
            // doubly negated pattern stays unary after this and is ignored.
            if (node.Pattern is UnaryPatternSyntax unaryPattern)
            {
                pattern = unaryPattern.Pattern;
            }

            if (pattern is ConstantPatternSyntax constantPattern && constantPattern.Expression.IsKind(SyntaxKind.NullLiteralExpression))
            {
                // Only the left operand, the value being tested, is passed on.
                UnityCheckAndRuleApply(model, visitInfo, node, results, node.Expression);
            }
        }

        #endregion

        private void UnityCheckAndRuleApply(SemanticModelAdapter model, VisitInfo visitInfo, CSharpSyntaxNode node, AnalysisResults results, ExpressionSyntax expression)
        {
            var typeSymbols = model.GetTypeSymbol(expression);
            // Types not derived from UnityEngine.Object end the check here, so ordinary C# objects
            // are never reported.
            if (UnityUtils.IsUnityEngineObject(typeSymbols, model))
            {
                ApplyRule(model, visitInfo, node, results, expression);
            }
        }

        private void ApplyRule(SemanticModelAdapter model, VisitInfo visitInfo, CSharpSyntaxNode node, AnalysisResults results, ExpressionSyntax expression)
        {
            if (IsValueNullOrUnknown(model, visitInfo, expression))
            {
                return;
            }

            // This is a case-insensitive substring match on the normalized text, so
            // `GameManager.Instance is null` and `GetComponent<Rigidbody>() is null` are skipped.
            // A name that merely contains one of the words, such as `instanceCount`, is skipped
            // too.
            if (Core.Utils.SyntaxNodeExtensions.GetNormalizedText(expression).IndexOf("instance", StringComparison.OrdinalIgnoreCase) >= 0 ||
               Core.Utils.SyntaxNodeExtensions.GetNormalizedText(expression).IndexOf("singleton", StringComparison.OrdinalIgnoreCase) >= 0 ||
               Core.Utils.SyntaxNodeExtensions.GetNormalizedText(expression).IndexOf("getcomponent", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return;
            }

            AppendErrorAndMessage(expression, node, results);
        }

        private void AppendErrorAndMessage(ExpressionSyntax expression, SyntaxNode node, AnalysisResults results)
        {
            // The error is attached to the whole is-expression, not just the tested operand, with
            // an empty extra argument and this rule's level.
            results.AppendError(this, node, AnalyzerResources.V3212Message, "", Level);
        }

        private bool IsValueNullOrUnknown(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax expression)
        {
            // Gets the value that data-flow tracking holds for the expression within the enclosing
            // container.
            var varValue = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, expression, true);

            // A known null or potential null state suppresses the warning. Other values go on
            // to the checks below.
            if (varValue.State == VirtualState.Set &&
                (varValue.ValueNullState == NullState.Null ||
                 varValue.ValueNullState == NullState.PotentialNull))
            {
                return true;
            }

            // The contract expression recorded with the value is checked for two more shapes that
            // also suppress the report.
            var contractNode = varValue.ContractExpression;

            //flags
            if (contractNode is BinaryExpressionSyntax bex && (bex.Left.IsKind(SyntaxKind.NullLiteralExpression) || bex.Right.IsKind(SyntaxKind.NullLiteralExpression)))
            {
                // This is reached only when the contract is a binary expression with a null
                // literal on either side. A bitwise & or | of that form, for example `flag |
                // null`, suppresses the report.
                if (bex.IsKind(SyntaxKind.BitwiseAndExpression) ||
                    bex.IsKind(SyntaxKind.BitwiseOrExpression))
                {
                    return true;
                }
            }

            // Suppresses when the value was assigned from a method named GetComponent whose
            // containing type is itself a UnityEngine.Object type, for example `rb =
            // GetComponent<Rigidbody>()`.
            if (contractNode is AssignmentExpressionSyntax ase
                && ase.Right is InvocationExpressionSyntax invocation
                && model.TryGetSymbol(invocation, out IMethodSymbol symbol)
                && symbol.Name == "GetComponent"
                && UnityUtils.IsUnityEngineObject(symbol.ContainingType, model))
            {
                return true;
            }

            // Any other state, including a known non-null value, lets ApplyRule continue to its
            // text checks.
            return false;
        }
    }
}
