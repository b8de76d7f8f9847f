/*
 * Reports values that may be null reaching a throw, a call or constructor argument, or a
 * source-declared property setter. Throw statements and throw expressions go through
 * ApplyRule3141Direct, which asks the virtual-value engine for the thrown reference's state and
 * flags it when that state is Set and may be null. Invocations, object creations and property
 * assignments go through ApplyRule3141Arguments. It looks for a PotentialNullThrow annotation on
 * each passed expression and reports the first hit, naming the argument position or the property.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using System;
using System.Collections.Generic;
using System.Linq;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Rules;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// Registered for five syntax kinds. It keeps no state between visits, so each callback works
    /// only from the node and model it is given.
    /// </summary>
    public class V3141CSharpRule : ISingleErrorCodeRule, IVisitThrowExpressionRule, IVisitThrowStatementRule, IVisitInvocationExpressionRule, IVisitObjectCreationExpressionRule, IVisitAssignmentExpressionRule
    {
        private enum MessageType { Method, Property }

        public string ErrorCode { get; } = "V3141";
        public uint Level { get; } = 2;
        public uint CWEId { get; } = 0;
        public AnalyzerType AnalyzerType { get; } = AnalyzerType.General;

        /// <summary>
        /// Throw expressions and throw statements share one check. ApplyRule3141Direct returns at
        /// once when the thrown expression is absent, as in a bare rethrow.
        /// </summary>
        public void VisitThrowExpression(SemanticModelAdapter model, VisitInfo visitInfo, ThrowExpressionSyntax node, AnalysisResults results) =>
            ApplyRule3141Direct(model, visitInfo, node.Expression, results);

        public void VisitThrowStatement(SemanticModelAdapter model, VisitInfo visitInfo, ThrowStatementSyntax node, AnalysisResults results) =>
            ApplyRule3141Direct(model, visitInfo, node.Expression, results);

        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            // An object creation written only with an initializer, such as new T { X = 1 }, has no
            // argument list, so there is nothing to inspect.
            if (node.ArgumentList == null)
            {
                return;
            }
            var expressions = node.ArgumentList.Arguments.Select(x => x.Expression);
            ApplyRule3141Arguments(model, visitInfo, expressions, results, node, MessageType.Method);
        }

        public void VisitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, ObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            if (node.ArgumentList == null)
            {
                return;
            }
            var expressions = node.ArgumentList.Arguments.Select(x => x.Expression);
            // Constructor arguments use the Method wording, so they are reported by ordinal
            // position just like call arguments.
            ApplyRule3141Arguments(model, visitInfo, expressions, results, node, MessageType.Method);
        }

        public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
        {
            var left = node.Left.SkipParenthesizeCastAndAs();
            var symbol = model.GetSymbol(left);
            // Only properties declared in source are checked, and the right-hand side is treated
            // as the single argument passed to the setter.
            if (symbol != null && symbol is IPropertySymbol property && property.DeclaringSyntaxReferences.Any())
            {
                ApplyRule3141Arguments(model, visitInfo, new List<ExpressionSyntax> { node.Right }, results, node, MessageType.Property);
            }
        }

        private void ApplyRule3141Direct(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax node, AnalysisResults results)
        {
            if (node == null)
            {
                return;
            }
            // Parentheses, casts, as-conversions and null-forgiving operators are peeled off so
            // that the following checks see the underlying expression.
            var expression = node.SkipParenthesizeCastAndAs().SkipSuppressNullable().SkipParenthesize();
            // A literal null or a const field is a fixed value with no tracked state, so it is
            // skipped here.
            if (expression == null || expression.Kind() == SyntaxKind.NullLiteralExpression || model.GetSymbol(expression) is IFieldSymbol field && field.IsConst)
            {
                return;
            }

            // The unstripped node is passed to the engine, and it is also where the error is
            // placed.
            var virtualValue = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, node, true);

            // When the value came from a non-invocation contract, the report is dropped if the
            // throw sits inside any if statement that does not itself contain that contract
            // expression.
            if (virtualValue.ContractExpression != null && virtualValue.ContractExpression.Kind() != SyntaxKind.InvocationExpression
                && node.Ancestors().Any(anc => anc is IfStatementSyntax ifs && !ifs.Contains(virtualValue.ContractExpression)))
            {
                return;
            }

            // Both conditions must hold: the value has been assigned, and that assignment may be
            // null.
            if (virtualValue.State == VirtualState.Set && virtualValue.isNullOrPotentialNull)
            {
                var message = AnalysisResults.ChooseCorrectMessage(AnalyzerResources.V3141Message,
                    string.Format(AnalyzerResources.V3141MessageVerbose, node.GetNormalizedText()), AnalyzerResources.V3141MessageVerbose.Length);
                results.AppendError(this, node, message);
            }
        }

        private void ApplyRule3141Arguments(SemanticModelAdapter model, VisitInfo visitInfo, IEnumerable<ExpressionSyntax> nodes, AnalysisResults results, ExpressionSyntax expression, MessageType message)
        {
            foreach (var node in nodes)
            {
                // A finder is built over the whole call or assignment for each argument, and its
                // container is used to resolve that one argument.
                var valuesFinder = VirtualValuesFinder.Create(
                        model,
                        visitInfo.ParentContainer,
                        expression,
                        visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);

                // Only the first reference value is considered, and only its PotentialNullThrow
                // annotation for this argument counts.
                var utilizationValue = VirtualValuesUtils.GetAnnotatedValuesFromArgument(
                        model,
                        valuesFinder.GetVirtualValuesContainer(expression),
                        expression,
                        node,
                        visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                    .OfType<ReferenceVirtualValue>().FirstOrDefault()?.FindAnnotation(UtilizationEventType.PotentialNullThrow, node);

                if (utilizationValue != null)
                {
                    string messageResult;
                    // The annotation site is quoted for the verbose text, and the argument text
                    // loses any trailing semicolons for the short alias.
                    string normalizedName = "'" + utilizationValue.Site.GetNormalizedText() + "'";
                    string normalizedAlias = node.GetNormalizedText().TrimEnd(';');

                    if (message == MessageType.Method)
                    {
                        // The nearest enclosing Argument node gives the position. For example, a
                        // third argument has index 2, so an ordinal is requested for 3.
                        var argument = (ArgumentSyntax)node.FirstAncestorOrSelf(x => x.Kind() == SyntaxKind.Argument,
                            x => x.Kind() != SyntaxKind.MethodDeclaration);
                        string argumentIndex = EnvironmentUtils.GetOrdinal(
                            (ulong)((ArgumentListSyntax)argument.FirstAncestorOrSelf(x => x.Kind() == SyntaxKind.ArgumentList, x => x.Kind() != SyntaxKind.MethodDeclaration))
                            .Arguments.IndexOf(argument) + 1);

                        messageResult = AnalysisResults.ChooseCorrectMessage(
                            string.Format(AnalyzerResources.V3141MethodMessage, argumentIndex, normalizedAlias),
                            string.Format(AnalyzerResources.V3141MethodMessageVerbose, argumentIndex, normalizedName, normalizedAlias),
                            AnalyzerResources.V3141MethodMessageVerbose.Length);
                    }
                    else if (message == MessageType.Property)
                    {
                        messageResult = AnalysisResults.ChooseCorrectMessage(
                            string.Format(AnalyzerResources.V3141PropertyMessage, normalizedAlias),
                            string.Format(AnalyzerResources.V3141PropertyMessageVerbose, normalizedName, normalizedAlias),
                            AnalyzerResources.V3141PropertyMessageVerbose.Length);
                    }
                    else
                    {
                        // Any MessageType other than Method or Property throws here.
                        throw new ArgumentException();
                    }

                    // The error spans both the argument and the annotation site. The return limits
                    // each call or assignment to at most one report.
                    results.AppendError(this, AnalysisResults.GetPositionsOfNodes(node, utilizationValue), messageResult);
                    return;
                }
            }
        }
    }
}
