/*
 * Flags explicit casts that convert a reference which is null or possibly null to a non-nullable
 * value type, since unboxing a null reference to such a type throws NullReferenceException. Direct
 * casts are checked from the operand's virtual value. For arguments of calls and object creations,
 * and for values assigned to properties, CheckArguments looks for an explicit-cast annotation on
 * that argument, possibly at a cast inside the called code. It then reports at both the argument
 * and the cast site. IsRuleException filters both paths the same way.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using System;
using System.Linq;
using System.Threading;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3148CSharpRule : ISingleErrorCodeRule, IVisitCastExpressionRule, IVisitInvocationExpressionRule, IVisitObjectCreationExpressionRule, IVisitAssignmentExpressionRule
    {
        public string ErrorCode => "V3148";

        public uint Level => 2;

        public uint CWEId => 476;

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public void VisitCastExpression(SemanticModelAdapter model, VisitInfo visitInfo, CastExpressionSyntax node, AnalysisResults results)
        {
            if (IsRuleException(model, visitInfo, node))
            {
                return;
            }
            var refVal = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, node.Expression, true);
            // Only a value whose state is Set and that is null or potentially null is reported;
            // unknown or non-null operands are skipped.
            if (refVal.State != VirtualState.Set || !refVal.isNullOrPotentialNull)
                return;

            var additionalMessage = string.Format(AnalyzerResources.V3148MessageVerbose, node.Expression);
            results.AppendError(this, node, AnalyzerResources.V3148Message, additionalMessage, Level);
        }
        /// <summary>
        /// Returns true to skip a cast whose target is written as a nullable type, resolves to a
        /// conversion operator method, lies in unit-test-marked code, targets something other than
        /// a non-nullable value type, or has an operand containing typeof.
        /// </summary>
        bool IsRuleException(SemanticModelAdapter model, VisitInfo visitInfo, CastExpressionSyntax node) 
        {
            // (ClassA?)classB check
            if (node.Type is NullableTypeSyntax)
                return true;
            // Explicit implementation check
            if (model.GetSymbol(node) is IMethodSymbol methodSymbol && methodSymbol.MethodKind == MethodKind.Conversion)
                return true;
            if (node.IsInsideUnitTestMarked(model))
                return true;
            var typeSymbol = model.GetTypeSymbol(node.Type);
            // Casting null to a reference type or to Nullable<T> yields null rather than throwing,
            // so only non-nullable value type targets remain.
            if (!(typeSymbol is ITypeSymbol) || !typeSymbol.IsValueType || typeSymbol.IsNullable())
                return true;
            if (node.Expression.DescendantNodes().Any(x => x is TypeOfExpressionSyntax))
                return true;

            return false;
        }
        public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
        {
            // Only property targets are checked; -1 tells CheckArguments to build the property
            // form of the message.
            if (model.GetSymbol(node.Left)?.Kind == SymbolKind.Property)
            {
                CheckArguments(model, visitInfo, node.Right, node.Left, -1);
            }
        }
        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            if (node.ArgumentList == null)
                return;

            for (int i = 0; i < node.ArgumentList.Arguments.Count; ++i)
            {
                // Argument numbers are one-based, so the second argument is passed as 2 and later
                // shown as its ordinal.
                CheckArguments(model, visitInfo, node.ArgumentList.Arguments[i].Expression, node, i + 1);
            }
        }

        public void VisitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, ObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            if (node.ArgumentList == null)
                return;

            for (int i = 0; i < node.ArgumentList.Arguments.Count; ++i)
            {
                CheckArguments(model, visitInfo, node.ArgumentList.Arguments[i].Expression, node, i + 1);
            }
        }
        void CheckArguments(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax argument, ExpressionSyntax invocation, int argNum)
        {
            if (invocation.IsInsideUnitTestMarked(model))
                return;
            CancellationToken cancellationToken = visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken;
            var finder = VirtualValuesFinder.Create(model, visitInfo.ParentContainer, invocation, cancellationToken);
            // Only the first reference virtual value is used; when there is none, the annotation
            // below is null and the method returns.
            var refVirtualValueAtInvocation = VirtualValuesUtils.GetAnnotatedValuesFromArgument(model, finder.GetVirtualValuesContainer(invocation), invocation, argument, cancellationToken)
                .OfType<ReferenceVirtualValue>()
                .FirstOrDefault();

            // An ExplisitCast annotation marks where the argument's value later meets an explicit
            // cast; its Site is that cast and ValueAtSite the value there.
            var annotation = refVirtualValueAtInvocation?.FindAnnotation<UtilizationEventType>(UtilizationEventType.ExplisitCast, argument);


            // Here we are looking for the explicit value conversion operator later than than at the place of occurence.
            if (!((annotation as VariableAnnotation<UtilizationEventType>)?.Site is CastExpressionSyntax explicitCastSite))
                return;
            if (IsRuleException(model, visitInfo, explicitCastSite))
                return;
            // Check if our reference is null/potential.
            if ((annotation.ValueAtSite as ReferenceVirtualValue)?.isNullOrPotentialNull != true)
                return;

            // Check if our casting operand is not a constant
            var varialeVirtualValueAtInvocation = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, argument, true);
            // The argument itself must also be Set and null or potentially null at the call, not
            // only the value at the cast site.
            if (varialeVirtualValueAtInvocation.State != VirtualState.Set || !varialeVirtualValueAtInvocation.isNullOrPotentialNull)
                return;

            string argMessage;
            string longArgMessage;
            // argNum is negative only for property assignments; invocations and object creations
            // pass positive one-based numbers.
            if (argNum < 0)
            {
                argMessage = string.Format(AnalyzerResources.V3148MessageProp);
                longArgMessage = string.Format(AnalyzerResources.V3148MessagePropVerbose, invocation.GetNormalizedText());
            }
            else
            {
                var strArgNum = EnvironmentUtils.GetOrdinal((ulong)argNum);
                argMessage = string.Format(AnalyzerResources.V3148MessageMethod, strArgNum);
                longArgMessage = string.Format(AnalyzerResources.V3148MessageMethodVerbose, strArgNum, argument.GetNormalizedText());
            }
            // Positions cover both the argument and the annotation, linking the call to the cast
            // it leads to.
            visitInfo.Results.AppendError(this, AnalysisResults.GetPositionsOfNodes(argument, annotation), argMessage, longArgMessage);
        }

    }
}
