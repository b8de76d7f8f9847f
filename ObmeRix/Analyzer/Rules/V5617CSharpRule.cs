/*
 * Flags integer values used as a session expiration time whose computed range can go below zero or
 * above MaxExpirationTimeBound. Assignments to a property annotated as a session expiration time
 * are checked directly, using the integer virtual value computed for the assignment. Invocations,
 * object creations and assignments to other source-declared properties go through
 * ApplyRuleInterprocedural. That method reads the annotations attached to each argument's values
 * and reports through AppendInterproceduralMessage. Both paths use error number 1 for a negative
 * bound and 2 for a bound that is too large, and test the negative case first.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Core.VirtualValues;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

using VariableAnnotation = BelraVex.ObmeRix.Core.VirtualValues.VariableAnnotation<BelraVex.ObmeRix.Core.VirtualValues.UtilizationEventType>;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V5617CSharpRule : ISingleErrorCodeRule, ISASTRuleInfo, IVisitAssignmentExpressionRule, IVisitInvocationExpressionRule, IVisitObjectCreationExpressionRule
    {
        public string ErrorCode => "V5617";

        public uint Level => 1;

        public uint CWEId => 613;

        public AnalyzerType AnalyzerType => AnalyzerType.OWASP;

        /// <summary>
        /// Inclusive upper limit: 2 * 60 - 1 is 119, so a maximum bound of 119 passes and 120 is
        /// reported as too large.
        /// </summary>
        private const ushort MaxExpirationTimeBound = 2 * 60 - 1;

        public IEnumerable<string> SASTIds { get; } 
            = new[] { AnalysisResults.GetOWASPId(3, 3, 2) };

        public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
        {
            // Only annotated expiration properties get the direct check, and for them the
            // interprocedural branch below is never taken.
            if (CheckForRequirements(model, node))
            {
                var value = VirtualValuesUtils.GetIntegerVirtualValue
                    (model, visitInfo.ParentContainer, node, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);

                // Returns before either bound check, so a value whose range is one of the default
                // ranges is never reported by this path.
                if (value.IsOneOfDefaultRanges()) 
                    return;

                // The negative test comes first, so a range such as -5..500 is reported only as
                // negative, never also as too large.
                if (value.GetMinBound() < 0)
                {
                    var text = node.Right.GetNormalizedText();
                    var message = string.Format(AnalyzerResources.V5617MessageNegativeValueVerbose, text);

                    results.AppendError(
                        this,
                        node,
                        AnalyzerResources.V5617MessageNegativeValue, message, 1,
                        verboseMessageTemplate: AnalyzerResources.V5617MessageNegativeValueVerbose);
                }
                else if (value.GetMaxBound() > MaxExpirationTimeBound)
                {
                    var text = node.Right.GetNormalizedText();
                    var message = string.Format(AnalyzerResources.V5617MessageLargeValueVerbose, text);
                    results.AppendError(
                        this,
                        node,
                        AnalyzerResources.V5617MessageLargeValue, message, 2,
                        verboseMessageTemplate: AnalyzerResources.V5617MessageLargeValueVerbose);
                }
            }
            else if (model.TryGetSymbol<IPropertySymbol>(node.Left, out var symbol))
            {
                // Only properties with declaring syntax references, that is properties declared in
                // source, go on to the interprocedural check; properties known only from metadata
                // are skipped.
                if (symbol.DeclaringSyntaxReferences.Length > 0)
                {
                    ApplyRuleInterprocedural(model, visitInfo, node, results);
                }
            }
        }

        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            ApplyRuleInterprocedural(model, visitInfo, node, results);
        }

        public void VisitObjectCreationExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ObjectCreationExpressionSyntax node,
            AnalysisResults results)
        {
            ApplyRuleInterprocedural(model, visitInfo, node, results);
        }

        /// <summary>
        /// Shared by all three visitors. An assignment node is neither an invocation nor an object
        /// creation, so AppendInterproceduralMessage picks the property message set for it.
        /// </summary>
        private void ApplyRuleInterprocedural(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ExpressionSyntax invocation,
            AnalysisResults results)
        {
            var arguments = invocation.GetArgumentExpressions(model);
            // With no argument expressions there is nothing to check, so the virtual values
            // container is never built.
            if (arguments.Count == 0) 
                return;

            // The container is built once per expression and reused for every argument below.
            var virtualValuesContainer = VirtualValuesFinder.Create
                    (model, visitInfo.ParentContainer, invocation, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                .GetVirtualValuesContainer(invocation);

            // i is incremented at the top of each pass, even for arguments skipped later, so it is
            // the 1-based argument position: the first argument is reported as 1, the third as 3.
            var i = 0;
            foreach (var argument in arguments)
            {
                ++i;

                // Takes the first integer virtual value among the argument's annotated values and
                // looks up its session-expiration annotation; the null-conditional leaves value
                // null when there is no integer value.
                var value = VirtualValuesUtils.GetAnnotatedValuesFromArgument
                            (model, virtualValuesContainer, invocation, argument, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                       .OfType<IntegerVirtualValue>()
                       .FirstOrDefault()
                      ?.FindAnnotation(UtilizationEventType.UsedAsSessionExpirationTime);

                // Skips arguments that have no such annotation or whose value at the annotated
                // site is not an integer virtual value; the bound checks use that site value.
                if (!(value is { ValueAtSite: IntegerVirtualValue integerValue }))
                {
                    continue;
                }

                if (integerValue.GetMinBound() < 0)
                {
                    AppendInterproceduralMessage(invocation, argument, value, MessageKind.NegativeValue, results, i);
                }
                else if (integerValue.GetMaxBound() > MaxExpirationTimeBound)
                {
                    AppendInterproceduralMessage(invocation, argument, value, MessageKind.LargeValue, results, i);
                }
            }
        }

        /// <summary>
        /// True only when the left side resolves to a property whose annotation exists and has
        /// UsedAsSessionExpirationTime set; any other target gives false.
        /// </summary>
        private bool CheckForRequirements(SemanticModelAdapter model, AssignmentExpressionSyntax node)
        {
            if (model.TryGetSymbol<IPropertySymbol>(node.Left, out var symbol))
            {
                var propertyAnnotation = model.GetPropertyAnnotation(symbol);
                return propertyAnnotation != null && propertyAnnotation.UsedAsSessionExpirationTime;
            }

            return false;
        }

        private enum MessageKind
        {
            NegativeValue,
            LargeValue
        }

        /// <summary>
        /// Picks the message pair by node kind and problem kind, formats it, and reports at
        /// positions taken from both the argument and its annotation.
        /// </summary>
        private void AppendInterproceduralMessage(
            ExpressionSyntax invoc,
            ExpressionSyntax arg,
            VariableAnnotation annotation,
            MessageKind messageKind,
            AnalysisResults results,
            int i)
        {
            string message;
            string verboseMessage;
            string formattedVerboseMessage;

            uint errorNumber;

            // Invocations and object creations get the method or constructor messages; any other
            // node, such as an assignment, gets the property messages.
            if (invoc.IsKindEqual(SyntaxKind.InvocationExpression, SyntaxKind.ObjectCreationExpression))
            {
                if (messageKind == MessageKind.NegativeValue)
                {
                    errorNumber = 1;
                    message = AnalyzerResources.V5617MessageNegativeValueInterprocedural;

                    verboseMessage = AnalyzerResources.V5617MessageNegativeValueInterproceduralVerbose;
                }
                else
                {
                    errorNumber = 2;
                    message = AnalyzerResources.V5617MessageLargeValueInterprocedural;

                    verboseMessage = AnalyzerResources.V5617MessageLargeValueInterproceduralVerbose;
                }

                var methodKindStr = invoc.IsKind(SyntaxKind.ObjectCreationExpression) ? "constructor" : "method";

                message = string.Format(message, methodKindStr);
                // The verbose text gets the argument position as an index string, the argument's
                // normalized text and the kind word; the short message gets only the kind word.
                formattedVerboseMessage = string.Format(verboseMessage, i.GetIndexNumberAsString(), arg.GetNormalizedText(), methodKindStr);
            }
            else
            {
                if (messageKind == MessageKind.NegativeValue)
                {
                    errorNumber = 1;
                    message = AnalyzerResources.V5617MessageNegativeValueInterproceduralProperty;
                    verboseMessage = AnalyzerResources.V5617MessageNegativeValueInterproceduralPropertyVerbose;
                }
                else
                {
                    errorNumber = 2;
                    message = AnalyzerResources.V5617MessageLargeValueInterproceduralProperty;
                    verboseMessage = AnalyzerResources.V5617MessageLargeValueInterproceduralPropertyVerbose;
                }

                // Property messages carry no position or kind word, only the argument text.
                formattedVerboseMessage = string.Format(verboseMessage, arg.GetNormalizedText());
            }

            // The unformatted verbose template is passed alongside the formatted text.
            results.AppendError(
                this,
                AnalysisResults.GetPositionsOfNodes(arg, annotation),
                message, formattedVerboseMessage, errorNumber,
                verboseMessageTemplate: verboseMessage
            );
        }
    }
}
