/*
 * Reports `case` labels and constant switch-expression arms whose value the governing expression
 * can never hold, judged from data-flow value info. Both switch forms go through `ApplyRule`. It
 * skips constant governing expressions and keeps only integer, enum and string ones, computing a
 * virtual value for each. One of the two collectors then compares that value with the virtual
 * value of each label or arm through `IsValueUnreachable`. Up to three hits are gathered and
 * reported together as one error.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Linq;
using BelraVex.ObmeRix.Analyzer.Core;
using Microsoft.CodeAnalysis.Diagnostics;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3202CSharpRule : ISingleErrorCodeRule,
        IVisitSwitchStatementRule,
        IVisitSwitchExpressionRule
    {
        /// <summary>
        /// Caps how many labels or arms one switch reports. Each collector checks the count before
        /// adding the next item, so a list never holds more than three.
        /// </summary>
        private const int MaxMatches = 3;

        public string ErrorCode => "V3202";
        public uint Level => 2;
        public uint CWEId => 561;
        public AnalyzerType AnalyzerType => AnalyzerType.CSharp;

        public void VisitSwitchStatement(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, SwitchStatementSyntax node, AnalysisResults results)
        {
            ApplyRule(model, visitInfo, node, results, node.Expression);
        }

        public void VisitSwitchExpression(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, SwitchExpressionSyntax node, AnalysisResults results)
        {
            ApplyRule(model, visitInfo, node, results, node.GoverningExpression);
        }

        /// <summary>
        /// Shared path for switch statements and expressions; `node` picks the collector, and
        /// `expression` is the value being switched on.
        /// </summary>
        private void ApplyRule(
            SemanticModelAdapter model,
            Core.Walkers.VisitInfo visitInfo,
            CSharpSyntaxNode node,
            AnalysisResults results,
            ExpressionSyntax expression
            )
        {
            if (expression is null) return;
            // A compile-time constant governing expression has no range to compare against, so the
            // switch is left alone.
            if (model.GetConstantValue(expression).HasValue) return;

            var virtualValueType = GetVirtualValueType(model, expression);
            if (virtualValueType == TypeKind.UnsupportedType) return;

            var expressionVirtualValue = GetVirtualValue(model, visitInfo, expression, virtualValueType);
            if (expressionVirtualValue is null) return;

            // The error level rises from 2 to 3 when the value's contract type is `Invocation`.
            uint level = 2;
            if (expressionVirtualValue.ContractType == ContractType.Invocation)
                level = 3;

            List<SyntaxNode> targetCollection;

            if (node is SwitchStatementSyntax ss)
                targetCollection = GetTargetSectionCollection(model, visitInfo, ss, expressionVirtualValue);
            else if (node is SwitchExpressionSyntax s)
                targetCollection = GetTargetArmCollection(model, visitInfo, s, expressionVirtualValue);
            else return;

            // Nothing is appended when no label or arm was found unreachable.
            if (targetCollection.Count == 0) return;

            AppendErrorAndMessage(expression, targetCollection, results, level);
        }
    

        private void AppendErrorAndMessage(ExpressionSyntax expression, List<SyntaxNode> targetCollection, AnalysisResults results, uint level)
        {
            var message = AnalyzerResources.V3202Message;

            // With exactly one hit, the verbose template is filled with the label's text and the
            // governing expression's text. With two or three hits, the generic message is used.
            if (targetCollection.Count == 1)
            {
                var masterExpression = expression.GetNormalizedText();
                var targetValue = targetCollection.First();
                var targetExpression = "";

                switch (targetValue)
                {
                    case ConstantPatternSyntax constantPattern:
                        targetExpression = constantPattern.Expression.GetNormalizedText();
                        break;
                    case CaseSwitchLabelSyntax caseSwitchLabel:
                        targetExpression = caseSwitchLabel.Value.GetNormalizedText();
                        break;
                    // Any other node kind ends the method without an error being appended.
                    default:
                        return;
                }

                message = string.Format(AnalyzerResources.V3202MessageVerbose, targetExpression, masterExpression);
            }
            
            results.AppendError(this, targetCollection, AnalyzerResources.V3202Message, message, level,
                verboseMessageTemplate: AnalyzerResources.V3202MessageVerbose);
        }

        /// <summary>
        /// Only constant-pattern arms are tested; discards, relational and other patterns never
        /// appear in the result.
        /// </summary>
        public List<SyntaxNode> GetTargetArmCollection(
            SemanticModelAdapter model,
            Core.Walkers.VisitInfo visitInfo,
            SwitchExpressionSyntax node,
            IVirtualValue expressionVirtualValue)
        {
            var targetCollection = new List<SyntaxNode>(3);
            foreach (var arm in node.Arms)
            {
                // The check comes before the next arm, so a fourth match is never examined.
                if (targetCollection.Count == MaxMatches)
                    return targetCollection;

                if (arm.Pattern is not ConstantPatternSyntax constantPattern) continue;

                var armExpression = constantPattern.Expression;
                if (!IsValueUnreachable(model, visitInfo, expressionVirtualValue, armExpression)) continue;

                targetCollection.Add(constantPattern);
            }

            return targetCollection;
        }

        public List<SyntaxNode> GetTargetSectionCollection(
            SemanticModelAdapter model,
            Core.Walkers.VisitInfo visitInfo,
            SwitchStatementSyntax node,
            IVirtualValue expressionVirtualValue)
        {
            // Walks sections in order and tests only `case` labels with a value; `case` pattern
            // labels are passed over.
            var targetCollection = new List<SyntaxNode>(3);
            foreach (var section in node.Sections)
            {
                // A `goto case` anywhere returns an empty list, so the whole switch goes
                // unreported even if earlier sections matched.
                if (section.Statements.Any(value => value.IsKind(SyntaxKind.GotoCaseStatement)))
                    return new List<SyntaxNode>();
                // Sections made of a single `break` or `throw` are skipped, so their labels are
                // never reported.
                if (section.Statements.Count == 1)
                {
                    if (section.Statements[0].IsKind(SyntaxKind.BreakStatement))
                        continue;
                    if (section.Statements[0].IsKind(SyntaxKind.ThrowStatement))
                        continue;
                }

                // A section holding `default` is skipped in full, including any `case` labels it
                // shares.
                if (section.Labels.Any(label => label is DefaultSwitchLabelSyntax))
                        continue;

                foreach (var label in section.Labels)
                {
                    if (targetCollection.Count == MaxMatches)
                        return targetCollection;

                    if (label is not CaseSwitchLabelSyntax caseSwitchLabel) continue;

                    var labelExpression = caseSwitchLabel.Value;
                    if (!IsValueUnreachable(model, visitInfo, expressionVirtualValue, labelExpression)) continue;

                    targetCollection.Add(label);
                }
            }

            return targetCollection;
        }


        /// <summary>
        /// Computes the label's own virtual value and compares it with the governing value. It
        /// returns true only when both are integers or both are strings and the matching check says
        /// the label cannot occur. Any mismatch in kind, or a missing value, yields false.
        /// </summary>
        public bool IsValueUnreachable(
            SemanticModelAdapter model, 
            Core.Walkers.VisitInfo visitInfo, 
            IVirtualValue masterExpressionVirtualValue, 
            ExpressionSyntax slaveExpressionValue)
        {
            var labelVirtualValueType = GetVirtualValueType(model, slaveExpressionValue);
            if (labelVirtualValueType == TypeKind.UnsupportedType) return false;

            var intLabelVirtualValue = GetVirtualValue(model, visitInfo, slaveExpressionValue, labelVirtualValueType);
            if (intLabelVirtualValue is null) return false;

            if (masterExpressionVirtualValue is IntegerVirtualValue masterIntValue
                && intLabelVirtualValue is IntegerVirtualValue slaveIntValue
                && IsIntegerValueIncorrect(masterIntValue, slaveIntValue))
            {
                return true;
            }

            if (masterExpressionVirtualValue is StringVirtualValue stringExpressionVirtualValue
                && intLabelVirtualValue is StringVirtualValue strLabelVirtualValue
                && IsStringValueIncorrect(stringExpressionVirtualValue, strLabelVirtualValue))
            {
                return true;
            }

            return false;
        }

        public bool IsIntegerValueIncorrect(IntegerVirtualValue expressionValue, IntegerVirtualValue intLabelVirtualValue)
        {
            // No conclusion is drawn from an empty, undefined or default-range value.
            if (expressionValue.Empty()
                || expressionValue.Undefined()
                || expressionValue.IsOneOfDefaultRanges())
            {
                return false;
            }

            // The label must resolve to one number. Example: governing value known to lie in 0..5
            // and label `7`; the single range's `High` is 7, which is outside, so the method
            // returns true.
            if (!intLabelVirtualValue.IsSingleValue) return false;

            if (!expressionValue.IsInRange(intLabelVirtualValue.GetRanges()[0].High))
                return true;

            return false;
        }

        /// <summary>
        /// A string label is unreachable only if the governing string is known, with a `Set` state,
        /// to exclude certain values and the label is exactly one known string. Example: excluded
        /// values {"a"} and label "a" give true.
        /// </summary>
        public bool IsStringValueIncorrect(StringVirtualValue expressionValue, StringVirtualValue strLabelVirtualValue)
        {
            if (expressionValue.State != VirtualState.Set) return false;

            if (expressionValue.ExcludedValues.Count == 0) return false;

            if (strLabelVirtualValue.State != VirtualState.Set) return false;

            if (strLabelVirtualValue.Values.Count != 1) return false;
 
            return expressionValue.ExcludedValues.Any(excludedValue => excludedValue == strLabelVirtualValue.Values.First());
        }

        private enum TypeKind
        {
            IntegerType,
            StringType,
            UnsupportedType,
        }

        /// <summary>
        /// Integer special types and enums are both treated as integers, and that test runs before
        /// the string test.
        /// </summary>
        private TypeKind GetVirtualValueType(SemanticModelAdapter model, ExpressionSyntax expression)
        {
            if (TypeUtils.IsIntegerType(model.GetTypeSymbol(expression)?.SpecialType) || 
                SuspiciousMethodUtils.IsEnum(expression, model) == true)
                return TypeKind.IntegerType;
            if (TypeUtils.IsStringType(model.GetTypeSymbol(expression)?.SpecialType))
            {
                return TypeKind.StringType;
            }
            return TypeKind.UnsupportedType;
        }

        /// <summary>
        /// Chooses the integer or string value builder to match the kind. Both get the parent
        /// container and the walker's timeout and cancellation token. An unsupported kind gives
        /// null, which callers treat as "no value".
        /// </summary>
        private IVirtualValue GetVirtualValue(
            SemanticModelAdapter model, 
            Core.Walkers.VisitInfo visitInfo, 
            ExpressionSyntax expression, 
            TypeKind virtualValueType) => virtualValueType switch
            {
                TypeKind.IntegerType =>
                    VirtualValuesUtils.GetIntegerVirtualValue(
                        model, 
                        visitInfo.ParentContainer, 
                        expression,
                        visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken,
                        true),

                TypeKind.StringType =>
                    VirtualValuesUtils.GetStringVirtualValue(
                        model, 
                        visitInfo.ParentContainer, 
                        expression,
                        visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken,
                        true),

                _ => null,
            };
    }
}
