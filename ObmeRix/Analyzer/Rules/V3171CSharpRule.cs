/*
 * Reports integer values that are or may be negative when they are used as array sizes. Array
 * creations go to ApplyRule3171, which reads the integer virtual value of each size in the first
 * rank specifier and reports it at that size. Method calls, constructor calls and assignments to
 * source-declared properties go to ProcessInvocations. For each argument (or the assigned value)
 * it looks for an integer value carrying a NegativeSizeArrayCreation annotation and reports it at
 * the argument. Both paths pick a negative bound from the value's ranges and put it into the
 * messages as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3171CSharpRule
        : ISingleErrorCodeRule,
        IVisitArrayCreationExpressionRule,
        IVisitInvocationExpressionRule,
        IVisitObjectCreationExpressionRule,
        IVisitAssignmentExpressionRule
    {
        public string ErrorCode => "V3171";
        /// <summary>
        /// Also passed explicitly to AppendError by ProcessInvocations.
        /// </summary>
        public uint Level => 2;
        public uint CWEId => 839;

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public void VisitArrayCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, ArrayCreationExpressionSyntax node, AnalysisResults results)
        {
            ApplyRule3171(model, visitInfo.ParentContainer, node, results);
        }

        public void VisitInvocationExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            InvocationExpressionSyntax invocationExpression,
            AnalysisResults results)
        {
            // Select is lazy and the result is null when there is no argument list, so the check
            // below returns on both a missing list and an empty one.
            var arguments = invocationExpression.ArgumentList?.Arguments.Select(argument => argument.Expression);
            if (arguments?.Any() != true)
                return;

            ProcessInvocations(model, visitInfo, invocationExpression, results, arguments, InvocationType.MethodInvoc);
        }


        public void VisitObjectCreationExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ObjectCreationExpressionSyntax objectCreation,
            AnalysisResults results)
        {
            // For `new T { ... }` with no parentheses, ArgumentList is null, so the check below
            // returns and nothing is reported.
            var arguments = objectCreation.ArgumentList?.Arguments.Select(argument => argument.Expression);
            if (arguments?.Any() != true)
                return;

            ProcessInvocations(model, visitInfo, objectCreation, results, arguments, InvocationType.ConstructorInvcoc);
        }

        public void VisitAssignmentExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            AssignmentExpressionSyntax node,
            AnalysisResults results)
        {
            // Only properties with source declarations are checked; the right-hand side becomes
            // the single argument, numbered 1.
            var propertySymbol = model.GetSymbol(node.Left);
            if (propertySymbol != null && propertySymbol.Kind == SymbolKind.Property && propertySymbol.DeclaringSyntaxReferences.Any())
                ProcessInvocations(model, visitInfo, node, results, new List<ExpressionSyntax> { node.Right }, InvocationType.PropertyInvoc);
        }

        /// <summary>
        /// Chooses which message templates ProcessInvocations uses and, for calls, whether the
        /// message says "method" or "constructor".
        /// </summary>
        public enum InvocationType
        {
            MethodInvoc,
            ConstructorInvcoc,
            PropertyInvoc
        }
        private void ProcessInvocations(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax invocExpr, AnalysisResults results,
            IEnumerable<ExpressionSyntax> argumentsExpressions, InvocationType invocType)
        {
            // One container is built per call, assignment or creation expression and shared by all
            // of its arguments.
            var vvc = VirtualValuesFinder.
                Create(model, visitInfo.ParentContainer, invocExpr, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken).
                GetVirtualValuesContainer(invocExpr);

            // One-based position. It is incremented before any skip, so the third argument is
            // still reported as the third even when the first two are skipped.
            var argumentNumber = 0ul;
            foreach (var arg in argumentsExpressions)
            {
                argumentNumber += 1;

                // Only the first integer value found for the argument is examined.
                var value = VirtualValuesUtils.GetAnnotatedValuesFromArgument(model, vvc, invocExpr, arg, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                    .OfType<IntegerVirtualValue>()
                    .FirstOrDefault();

                // Null means the value has no negative-array-size annotation at this argument, so
                // nothing is reported for it.
                var currentAnnotatedValue = value?.FindAnnotation(UtilizationEventType.NegativeSizeArrayCreation, arg);
                if (currentAnnotatedValue == null)
                    continue;

                var currentValue = currentAnnotatedValue.ValueAtSite as IntegerVirtualValue;
                // A range qualifies if its precise upper bound is below zero, or if its lower
                // bound is below zero and is not a default border.
                var negativeRange = currentValue.GetRanges().FirstOrDefault(range =>
                    {
                        return (range.IsHighPrecise && range.High < 0) ||
                               (range.Low < 0 && !IntegerVirtualValue.IsOneOfDefaultRangesBorder(range.Low));
                    });

                string value_string = string.Empty;
                // The real negative lower bound is preferred; otherwise the upper bound is shown.
                // For example, [-5, 10] gives "-5", while a default lower border with a precise
                // high of -1 gives "-1".
                if (!IntegerVirtualValue.IsOneOfDefaultRangesBorder(negativeRange.Low) && negativeRange.Low < 0)
                    value_string = negativeRange.Low.ToString();
                else
                    value_string = negativeRange.High.ToString();

                string reportMessage = String.Empty;
                string expression = string.Empty;
                string reportMessageFull = string.Empty;
                string serialMessage = string.Empty;

                if (invocType == InvocationType.MethodInvoc || invocType == InvocationType.ConstructorInvcoc)
                {
                    if (invocType == InvocationType.MethodInvoc)
                        serialMessage = "method";
                    else
                        serialMessage = "constructor";

                    reportMessage = String.Format(AnalyzerResources.V3171InterprocMessage, EnvironmentUtils.GetOrdinal(argumentNumber), value_string, serialMessage);
                    reportMessageFull = String.Format(AnalyzerResources.V3171InterprocMessageVerbose, EnvironmentUtils.GetOrdinal(argumentNumber), arg.GetNormalizedText(), value_string, serialMessage);
                    // The unformatted verbose template is passed as verboseMessageTemplate.
                    expression = AnalyzerResources.V3171InterprocMessageVerbose;
                }
                else if (invocType == InvocationType.PropertyInvoc)
                {
                    reportMessage = String.Format(AnalyzerResources.V3171InterprocMessageProperty, value_string);
                    reportMessageFull = String.Format(AnalyzerResources.V3171InterprocMessagePropertyVerbose, value_string, arg.GetNormalizedText());
                    expression = AnalyzerResources.V3171InterprocMessagePropertyVerbose;
                }

                // For a literal or prefix-unary argument such as `-1`, the short message is also
                // used as the verbose one. Other arguments get the verbose text that includes the
                // argument expression.
                results.AppendError(this,
                    AnalysisResults.GetPositionsOfNodes(arg, currentAnnotatedValue),
                    reportMessage,
                    (arg is LiteralExpressionSyntax || arg is PrefixUnaryExpressionSyntax) ? reportMessage : reportMessageFull,
                    Level,
                    verboseMessageTemplate: expression
                );
            }
        }

        private void ApplyRule3171(
            SemanticModelAdapter model,
            VisitInfoContainer visitInfoContainer,
            ArrayCreationExpressionSyntax arrCreationSyntax,
            AnalysisResults results)
        {
            // Only the first rank specifier holds sizes. In `new int[n][]` that is `[n]`, and a
            // creation without one is skipped.
            var rankSyntax = arrCreationSyntax.Type.RankSpecifiers.FirstOrDefault();
            if (rankSyntax == null)
                return;

            foreach (var size in rankSyntax.Sizes)
            {
                var value = VirtualValuesUtils.GetIntegerVirtualValue(model, visitInfoContainer, size, default);
                // Empty, undefined or default-range values mean nothing is known about the size,
                // so they are skipped.
                if (value.Empty() || value.Undefined() || value.IsOneOfDefaultRanges())
                    continue;

                IntegerRange negativeRange;
                // For sizes that start from a `.Length`, a range counts only when its whole span
                // is negative. Other sizes use the same looser test as ProcessInvocations.
                if (IsArrayLengthUsedAsIndex(size))
                {
                    negativeRange = value.GetRanges().FirstOrDefault(range =>
                    {
                        return range.Low < 0 && range.High < 0 &&
                               !IntegerVirtualValue.IsOneOfDefaultRangesBorder(range.Low);
                    });
                }
                else
                {
                    negativeRange = value.GetRanges().FirstOrDefault(range =>
                    {
                        return (range.IsHighPrecise && range.High < 0) ||
                               (range.Low < 0 && !IntegerVirtualValue.IsOneOfDefaultRangesBorder(range.Low));
                    });
                }

                // The default range means no range matched.
                if (negativeRange == default(IntegerRange))
                    continue;

                var value_string = string.Empty;
                if (!IntegerVirtualValue.IsOneOfDefaultRangesBorder(negativeRange.Low) && negativeRange.Low < 0)
                    value_string = negativeRange.Low.ToString();
                else
                    value_string = negativeRange.High.ToString();

                var messageVerbose = string.Format(AnalyzerResources.V3171MessageVerbose, value_string, size.GetNormalizedText());

                results.AppendError(
                    this,
                    size,
                    string.Format(AnalyzerResources.V3171Message, value_string),
                    messageVerbose
                );
            }
        }

        // Array size calculated by array length, it does't look like possible negative size 
        private bool IsArrayLengthUsedAsIndex(ExpressionSyntax exprSyntax)
        {
            // Follows the left operand down a chain of binary expressions. For example, `a.Length
            // - 1 - k` reduces to `a.Length`, which returns true; any member named Length counts.
            while (exprSyntax is BinaryExpressionSyntax binary)
                exprSyntax = binary.Left;

            return (exprSyntax is MemberAccessExpressionSyntax memberAccess) && memberAccess.Name != null && 
                memberAccess.Name.Identifier.ValueText.Equals("Length");
        }
    }
}
