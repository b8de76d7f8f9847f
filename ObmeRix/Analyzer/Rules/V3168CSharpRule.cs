/*
 * Reports awaits whose operand may be null, either directly at an await expression or
 * interprocedurally when a possibly null value is passed into a call, a constructor or a property
 * setter that records an await on it. Direct awaits use GetNullState and CreateMessageInfo and are
 * reported at the await node. Calls, object creations and assignments to source-declared
 * properties all go through ApplyRule. ApplyRule builds one virtual-values container for the whole
 * expression, then checks each argument for an AwaitedOnNullOrPotentialNull annotation before
 * testing the argument's own null state. Interprocedural findings carry two positions, the
 * argument and the annotated await site, and every finding uses level 1 for definite null and 2
 * for potential null.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Rules.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <inheritdoc/>
    public class V3168CSharpRule : ISingleErrorCodeRule,
                                   IVisitAwaitExpressionRule,
                                   IVisitInvocationExpressionRule,
                                   IVisitObjectCreationExpressionRule,
                                   IVisitAssignmentExpressionRule
    {
        /// <inheritdoc/>
        public string ErrorCode => "V3168";
        /// <inheritdoc/>
        public uint Level => 1;
        /// <inheritdoc/>
        public uint CWEId => 476;
        /// <inheritdoc/>
        public AnalyzerType AnalyzerType => AnalyzerType.General;

        /// <inheritdoc/>
        public void VisitAwaitExpression(SemanticModelAdapter model,
                                         VisitInfo visitInfo,
                                         AwaitExpressionSyntax awaitNode,
                                         AnalysisResults results)
        {
            var awaitedExpression = awaitNode.Expression;
            // GetNullState strips parentheses and applies its suppression checks, so a value that
            // is also dereferenced, or that is exempted by the connected-variables check, counts
            // as NotNull here and is not reported.
            var state = GetNullState(model, visitInfo.ParentContainer, awaitedExpression);

            if (state == NullState.Null || state == NullState.PotentialNull)
            {
                // The symbol only chooses the wording of the message, so a null symbol still
                // produces a report.
                var message = CreateMessageInfo(awaitedExpression, model.GetSymbol(awaitedExpression));

                // The report is placed on the whole await node, not on its operand.
                results.AppendError(ruleInfo: this,
                                    node: awaitNode,
                                    message: message.message,
                                    verboseMessage: message.verboseMessage,
                                    level: state == NullState.Null ? 1u : 2u,
                                    verboseMessageTemplate: message.verboseMessageFormat);
            }
        }

        /// <inheritdoc/>
        public void VisitInvocationExpression(SemanticModelAdapter model,
                                              VisitInfo visitInfo,
                                              InvocationExpressionSyntax invocationExpression,
                                              AnalysisResults results)
        {
            // A null argument list makes the sequence null, which ApplyRule treats like an empty
            // list and skips.
            ApplyRule(model,
                      visitInfo,
                      invocationExpression,
                      invocationExpression.ArgumentList?.Arguments.Select(argument => argument.Expression),
                      results,
                      CreateMessageInfoForInvocation);
        }

        /// <inheritdoc/>
        public void VisitObjectCreationExpression(SemanticModelAdapter model,
                                                  VisitInfo visitInfo,
                                                  ObjectCreationExpressionSyntax objectCreationExpression,
                                                  AnalysisResults results)
        {
            // An object creation such as new T { X = 1 } has no argument list, so it is skipped
            // inside ApplyRule.
            ApplyRule(model,
                      visitInfo,
                      objectCreationExpression,
                      objectCreationExpression.ArgumentList?.Arguments.Select(argument => argument.Expression),
                      results,
                      CreateMessageInfoForObjectCreation);
        }

        /// <inheritdoc/>
        public void VisitAssignmentExpression(SemanticModelAdapter model,
                                              VisitInfo visitInfo,
                                              AssignmentExpressionSyntax assignment,
                                              AnalysisResults results)
        {
            // Only targets that resolve to a property with source declarations are checked;
            // metadata properties, fields, locals and unresolved targets return early.
            var symbol = model.GetSymbol(assignment.Left);

            if (symbol == null
                || symbol.Kind != SymbolKind.Property
                || !symbol.DeclaringSyntaxReferences.Any())
            {
                return;
            }

            // The right-hand side is treated as the single argument at index 1, and the property
            // message factory ignores that index.
            ApplyRule(model,
                      visitInfo,
                      assignment,
                      new[] { assignment.Right },
                      results,
                      (argumentIndex, argumentExpression) => CreateMessageInfoForPropertyAssignment(assignment.Right));
        }

        /// <summary>
        /// Shared path for calls, constructors and property assignments; getMessageInfo receives
        /// the 1-based argument position and the argument expression.
        /// </summary>
        private void ApplyRule(SemanticModelAdapter model,
                               VisitInfo visitInfo,
                               ExpressionSyntax expression,
                               IEnumerable<ExpressionSyntax> argumentsExpressions,
                               AnalysisResults results,
                               Func<int, ExpressionSyntax, MessageInfo> getMessageInfo)
        {
            // Null or empty argument sequences return before any virtual-values container is
            // built.
            if (!(argumentsExpressions?.Any() ?? false))
            {
                return;
            }

            // One container is built for the whole expression and reused for every argument; the
            // walker's timeout and global cancellation token bounds the search.
            var virtualValuesContainer = VirtualValuesFinder
                .Create(model, visitInfo.ParentContainer, expression, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                .GetVirtualValuesContainer(expression);

            int argumentIndex = 0;
            foreach (var argumentExpression in argumentsExpressions)
            {
                // The index is incremented before use, so the first argument is 1; for M(a, b), b
                // gets index 2 in its message.
                argumentIndex++;

                // Only the first reference virtual value among the argument's annotated values is
                // examined; when there is none, the null-conditional below yields null and the
                // argument is skipped.
                var annotatedVirtualValue = VirtualValuesUtils
                    .GetAnnotatedValuesFromArgument(model, virtualValuesContainer, expression, argumentExpression, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                    .OfType<ReferenceVirtualValue>()
                    .FirstOrDefault();

                // The annotation is looked up for this specific argument expression, so an
                // argument without it is skipped whatever its null state.
                var awaitedAnnotation = annotatedVirtualValue?.FindAnnotation(UtilizationEventType.AwaitedOnNullOrPotentialNull, argumentExpression);
                if (awaitedAnnotation == null)
                {
                    continue;
                }

                // The argument's own null state at the call site decides both whether a report is
                // made and its level.
                var argumentState = GetNullState(model, visitInfo.ParentContainer, argumentExpression);

                if (argumentState == NullState.Null || argumentState == NullState.PotentialNull)
                {
                    // The annotation site supplies the second position, the await recorded for the
                    // callee.
                    AppendErrorInterprocedural(results, argumentExpression, awaitedAnnotation.Site.GetPosition(), argumentState, getMessageInfo(argumentIndex, argumentExpression));
                }
            }
        }

        /// <summary>
        /// Returns the reference virtual value's null state, turning Null or PotentialNull into
        /// NotNull in two suppression cases; every other state passes through unchanged.
        /// </summary>
        private NullState GetNullState(SemanticModelAdapter model, VisitInfoContainer visitContainer, ExpressionSyntax expression)
        {
            // Parentheses are stripped so that (x) and x resolve to the same virtual value.
            expression = expression.SkipParenthesize();

            var vv = VirtualValuesUtils.GetReferenceVirtualValue(model, visitContainer, expression, true);
            var state = vv.ValueNullState;

            if (state == NullState.Null || state == NullState.PotentialNull)
            {
                // Values exempted by the connected-variables check of NullDerefRuleBase are
                // treated as not null.
                if (NullDerefRuleBase.CheckConnectedVariablesException(vv, expression, false))
                {
                    return NullState.NotNull;
                }

                // Any Dereference annotation on the value also yields NotNull, so this rule does
                // not report a value that carries a dereference.
                if (vv.FindAnnotation(UtilizationEventType.Dereference) != null)
                {
                    return NullState.NotNull;
                }
            }

            return state;
        }

        private void AppendErrorInterprocedural(AnalysisResults results,
                                                ExpressionSyntax argument,
                                                SourceFilePosition annotationSitePosition,
                                                NullState nullState,
                                                MessageInfo messageInfo)
        {
            // Unlike the direct-await path, this overload takes a list of positions instead of a
            // node.
            results.AppendError(ruleInfo: this,
                                positions: new[] { argument.GetPosition(), annotationSitePosition },
                                message: messageInfo.message,
                                verboseMessage: messageInfo.verboseMessage,
                                level: nullState == NullState.Null ? 1u : 2u, // first AnalysisLocation is a location of an argument expression, not Null/PotentialNull one
                                verboseMessageTemplate: messageInfo.verboseMessageFormat);
        }

        /// <summary>
        /// Picks the noun inserted into the V3168 templates from the kind of the awaited
        /// expression's symbol.
        /// </summary>
        private MessageInfo CreateMessageInfo(ExpressionSyntax awaitedExpression, ISymbol awaitedExpressionSymbol)
        {
            string message;

            switch (awaitedExpressionSymbol?.Kind)
            {
                case SymbolKind.Field:
                case SymbolKind.Parameter:
                case SymbolKind.Local:
                    message = "variable";
                    break;

                case SymbolKind.Property:
                    message = "property";
                    break;

                // Covers a null symbol and every kind not listed above.
                default:
                    message = "expression";
                    break;
            }

            // The verbose text adds the normalized source of the awaited expression, while
            // verboseMessageFormat keeps the unformatted template.
            return new MessageInfo
            {
                message = string.Format(AnalyzerResources.V3168Message, message),
                verboseMessage = string.Format(AnalyzerResources.V3168MessageVerbose, message, awaitedExpression.GetNormalizedText()),
                verboseMessageFormat = AnalyzerResources.V3168MessageVerbose
            };
        }

        /// <summary>
        /// Fills the interprocedural templates with "method" and the ordinal text of the argument;
        /// the verbose form also gets the argument's normalized text.
        /// </summary>
        private MessageInfo CreateMessageInfoForInvocation(int argumentIndex, ExpressionSyntax argumentExpression)
        {
            var argumentName = argumentIndex.GetIndexNumberAsString();

            return new MessageInfo
            {
                message = string.Format(AnalyzerResources.V3168MessageInterprocedural, "method", argumentIndex.GetIndexNumberAsString()),
                verboseMessage = string.Format(AnalyzerResources.V3168MessageInterproceduralVerbose, "method", argumentName, argumentExpression.GetNormalizedText()),
                verboseMessageFormat = AnalyzerResources.V3168MessageInterproceduralVerbose
            };
        }

        /// <summary>
        /// Same as the invocation variant, but with "constructor" as the callee kind.
        /// </summary>
        private MessageInfo CreateMessageInfoForObjectCreation(int argumentIndex, ExpressionSyntax argumentExpression)
        {
            var argumentName = argumentIndex.GetIndexNumberAsString();

            return new MessageInfo
            {
                message = string.Format(AnalyzerResources.V3168MessageInterprocedural, "constructor", argumentName),
                verboseMessage = string.Format(AnalyzerResources.V3168MessageInterproceduralVerbose, "constructor", argumentName, argumentExpression.GetNormalizedText()),
                verboseMessageFormat = AnalyzerResources.V3168MessageInterproceduralVerbose
            };
        }

        /// <summary>
        /// The short message is used as-is with no placeholders filled; only the verbose form
        /// receives the assigned expression's text.
        /// </summary>
        private MessageInfo CreateMessageInfoForPropertyAssignment(ExpressionSyntax assignedExpression)
        {
            return new MessageInfo
            {
                message = AnalyzerResources.V3168MessageInterproceduralProperty,
                verboseMessage = string.Format(AnalyzerResources.V3168MessageInterproceduralPropertyVerbose, assignedExpression.GetNormalizedText()),
                verboseMessageFormat = AnalyzerResources.V3168MessageInterproceduralPropertyVerbose
            };
        }

        /// <summary>
        /// Bundles the three strings that every AppendError call in this rule needs.
        /// </summary>
        private struct MessageInfo
        {
            public string message; //Use for error list
            public string verboseMessage; //Use for messages in main window and header lines in annotations.
            public string verboseMessageFormat; //Use for messages in annotations.
        };
    }
}
