/*
 * Maps what an analysed callee did back onto its caller during virtual-value evaluation. For async
 * callees it picks the syntax node that stands for the call's result: a .Result access, an
 * enclosing await, or the call itself inside an awaited conditional. The other methods read the
 * terminal states and throw-negated variables of an InvocationVirtualValuesEvaluator and keep only
 * variables whose origin annotations point at the callee's parameters. From those they build
 * throw-contract variables, member-carrying parameter values, members of the current type and
 * utilization annotations re-targeted to parameter syntax. ProcessConstructorInitializer evaluates
 * an initializer with a parameter container pushed onto Containers, and pops it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using static BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeUtils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public partial class VirtualValuesEvaluator : CSharpSyntaxWalker
    {
        /// <summary>
        /// Returns the node whose value stands for the call's result, or null when the call should
        /// be left to another handler. A call whose symbol is not an async method, including a null
        /// or non-method symbol, maps to originalNode unchanged.
        /// </summary>
        private SyntaxNode GetActualInterproceduralParentNode(SyntaxNode originalNode, ISymbol symbol)
        {
            var methodSymbol = symbol as IMethodSymbol;
            if (methodSymbol?.IsAsync == true)
            {
                // Synchronous blocking on a task, e.g. GetAsync().Result: the member access itself
                // carries the awaited value, so it is returned instead of the bare invocation.
                if (originalNode.ParentSkippingParenthesized() is MemberAccessExpressionSyntax childNode
                    && Model.GetSymbol(childNode.Name) is { } childSymbol
                    && childSymbol.Name == "Result"
                    && childSymbol.ContainingType?.FullName().StartsWith("System.Threading.Tasks.Task") == true)
                {
                    return childNode;
                }

                // Looks upward from the parent for an await. The second condition rejects argument
                // lists, conditional expressions and invocations of non-async methods, so an await
                // that belongs to an outer call does not count. An invocation of another async
                // method is accepted, as in await Outer(Inner()).
                var container = originalNode.Parent.FirstAncestorOrSelf(
                        anc => anc is AwaitExpressionSyntax,
                        anc => anc is ArgumentListSyntax == false &&
                               anc is ConditionalExpressionSyntax == false &&
                               ((anc is InvocationExpressionSyntax invocationSyntax &&
                                 Model.GetSymbol(invocationSyntax) is IMethodSymbol nodeMethodSymbol)
                                    ? !nodeMethodSymbol.IsAsync
                                    : true)) as AwaitExpressionSyntax;

                if (container is not null)
                    return container;

                // When no await qualifies, a conditional expression is looked for instead, again
                // without crossing an argument list.
                var conditionalContainer = originalNode.Parent.FirstAncestorOrSelf(
                        anc => anc is ConditionalExpressionSyntax,
                        anc => anc is ArgumentListSyntax == false)
                    as ConditionalExpressionSyntax;

                if (conditionalContainer is not null)
                {
                    // The conditional only counts if it is itself under an await that is not
                    // beyond an argument list, e.g. await (flag ? A() : B()).
                    var awaitSyntax = conditionalContainer.FirstAncestorOrSelf(
                        anc => anc is AwaitExpressionSyntax,
                        anc => anc is ArgumentListSyntax == false);

                    if (awaitSyntax is AwaitExpressionSyntax asyncNode)
                    {
                        // The call must sit in one of the branches and not in the condition. It
                        // then stands for itself, because either branch can become the awaited
                        // value.
                        if ((conditionalContainer.WhenTrue as SyntaxNode).Contains(originalNode) ||
                            (conditionalContainer.WhenFalse as SyntaxNode).Contains(originalNode))
                        {
                            return originalNode;
                        }
                    }
                }

                // We ignore sequences like UrlHelper.Action(urlHelper.Action("Edit", new { Id = option.OptionId }))
                // because "urlHelper.Action(" is an InvocationExpressionSyntax as well
                // and is called by an interprocedural handler in the first place.
                return null;
            }

            return originalNode;
        }

        /// <summary>
        /// Evaluates a base(...) or this(...) initializer as an interprocedural call while
        /// parameterValuesContainer is the current container. It adds the utilization annotations
        /// found there to parameterAnnotations and writes throw values back into the parameter
        /// variables. The push and the pop must stay paired, or later evaluation would see the
        /// wrong current container.
        /// </summary>
        private void ProcessConstructorInitializer(
            ConstructorInitializerSyntax constructorInitializer,
            VirtualValuesContainer parameterValuesContainer,
            HashSet<VariableAnnotation<UtilizationEventType>> parameterAnnotations)
        {
            Containers.Push(parameterValuesContainer);
            ProcessInterproceduralNode(constructorInitializer, null, constructorInitializer.ArgumentList);

            if (Annotations.ContainsKey(constructorInitializer))
            {
                // Only UtilizationEventType annotations on the values recorded for this
                // initializer are gathered. The set absorbs duplicates coming from several
                // variables.
                parameterAnnotations.UnionWith(Annotations[constructorInitializer]
                    .SelectMany(var => var.GetValue().Annotations.OfType<VariableAnnotation<UtilizationEventType>>()));
            }

            if (ThrowVariables.ContainsKey(constructorInitializer))
            {
                foreach (var throwVariable in ThrowVariables[constructorInitializer])
                {
                    // Each throw variable is matched to the variable of the same node in the
                    // parameter container. Its value is copied in so the throw contract is also
                    // known at constructor level. A throw variable with no match is skipped.
                    var variable = VirtualValuesUtils
                        .FindVirtualVariable(Model, parameterValuesContainer, throwVariable);

                    variable?.GetValue().CopyFrom(throwVariable.GetValue());
                }
            }

            Containers.Pop();
        }

        /// <summary>
        /// Collects the callee results that matter to the caller. throwVariables holds variables
        /// tied to a parameter that end in a Throw contract raised inside the callee.
        /// paramMemberValues pairs each parameter syntax with a clone of its member-carrying value.
        /// memberValues maps members of thisTypeSymbol to their values at the callee's exit.
        /// </summary>
        private void ProcessInvocationTerminalContainers(
            IEnumerable<SyntaxNode> parameters,
            InvocationVirtualValuesEvaluator invocationEvaluator,
            ConstructorInitializerSyntax constructorInitializer,
            ITypeSymbol thisTypeSymbol,
            out IList<(SyntaxNode, MemberContainingValue)> paramMemberValues,
            out List<IVirtualVariable> throwVariables,
            out Dictionary<ISymbol, List<IVirtualValue>> memberValues)
        {
            throwVariables = new List<IVirtualVariable>();
            // First source: throw-negated variables. They need a Throw contract whose expression
            // lies inside the callee body and a Parameter origin annotation pointing at one of the
            // given parameters.
            foreach (var container in invocationEvaluator.ThrowNegatedVariables)
            {
                foreach (var var in container)
                {
                    if (var.GetValue().ContractType == ContractType.Throw &&
                        invocationEvaluator.MethodBody.Contains(var.GetValue().ContractExpression))
                    {
                        if (var.GetValue().Annotations.Any(
                            annotation => annotation is VariableAnnotation<OriginType> {Type: OriginType.Parameter} originAnnotation &&
                                          parameters.Contains(originAnnotation.OriginatingNode)))
                        {
                            throwVariables.Add(var);
                        }
                    }
                }
            }

            // Second source: the terminal states merged into one container. Here any origin
            // annotation on a parameter qualifies, whatever its type. The contract expression may
            // also lie in the constructor initializer. A variable found by both passes is added
            // twice.
            var terminalContainerMerged = VirtualValuesUtils.MergeMultipleContainers(
                invocationEvaluator.VirtualValueTerminalNodeStates, Model, true, true, true);

            foreach (var mergedVariable in terminalContainerMerged)
            {
                var value = mergedVariable.GetValue();
                if (value.Annotations.OfType<VariableAnnotation<OriginType>>().Any(
                        annotation => parameters.Contains(annotation.OriginatingNode)) &&
                    value.ContractType == ContractType.Throw)
                {
                    if (invocationEvaluator.MethodBody.Contains(value.ContractExpression) ||
                        constructorInitializer?.Contains(value.ContractExpression) == true)
                    {
                        throwVariables.Add(mergedVariable);
                    }
                }
            }

            paramMemberValues = new List<(SyntaxNode, MemberContainingValue)>();
            foreach (var mergedVariable in terminalContainerMerged)
            {
                // Only values carrying a Parameter origin annotation pointing at one of the
                // parameters are considered for member values.
                if (mergedVariable.GetValue().Annotations.Any(
                    annotation => annotation is VariableAnnotation<OriginType> {Type: OriginType.Parameter} originAnnotation &&
                        parameters.Contains(originAnnotation.OriginatingNode)))
                {
                    var value = mergedVariable.GetValue();
                    if (value is MemberContainingValue memberContainingValue)
                    {
                        var originAnnotations = value.Annotations.OfType<VariableAnnotation<OriginType>>();
                        if (originAnnotations.Any())
                        {
                            // The parameter is matched by variable identity with value comparison,
                            // not by reference, so an origin node that is a different syntax
                            // occurrence of the same parameter still matches.
                            var paramSyntax = parameters.FirstOrDefault(
                                param => originAnnotations.Any(
                                    originAnnotation => originAnnotation.Type == OriginType.Parameter &&
                                                        SyntaxNodeUtils.AreNodesTheSameVariable(
                                                            Model,
                                                            originAnnotation.OriginatingNode,
                                                            param,
                                                            NodesComparrisonOptions.CompareByValueAlways)));

                            if (paramSyntax is not null && // paramSyntax can be null with collection expressions
                                memberContainingValue.MembersCount > 0)
                            {
                                // The value is cloned so later changes to the callee's merged
                                // state do not reach the recorded pair. Values with no members are
                                // dropped.
                                paramMemberValues.Add((paramSyntax, (MemberContainingValue) value.Clone()));
                            }
                        }
                    }
                }
            }

            memberValues = FindMemberValues(thisTypeSymbol, terminalContainerMerged);
        }

        /// <summary>
        /// Builds a map from each member of the current type, or of a type it inherits from, to the
        /// values of every variable whose node equals that member's node. It returns an empty map
        /// for a null type, e.g. for static contexts.
        /// </summary>
        private Dictionary<ISymbol, List<IVirtualValue>> FindMemberValues(
            ITypeSymbol thisTypeSymbol,
            VirtualValuesContainer container)
        {
            // The supplied comparer is used so keys are matched by SymbolComparer instead of
            // default symbol equality.
            var memberValues = new Dictionary<ISymbol, List<IVirtualValue>>(SymbolExtensions.SymbolComparer);

            if (thisTypeSymbol == null)
                return memberValues;

            var allMergedVars = container.AllVariables;
            foreach (var mergedVariable in allMergedVars)
            {
                var node = mergedVariable.GetNode();
                // Accesses on another object, such as other.Field or x?.Field, do not describe
                // this instance's state. Only bare names and this.Field remain.
                if (node is MemberAccessExpressionSyntax {Expression: not ThisExpressionSyntax})
                    continue;

                if (node is MemberBindingExpressionSyntax)
                    continue;

                // The first variable seen for a symbol fixes its entry, and later variables for
                // the same symbol are skipped. Its list still gathers all equal nodes, cloned with
                // assignments kept.
                if (VirtualValuesUtils.IsValidMemberForMemberContainingValue(Model, node, out var symbol) &&
                    !memberValues.ContainsKey(symbol) && thisTypeSymbol.IsSubclassOf(Model, symbol.ContainingType))
                {
                    memberValues.Add(
                        symbol,
                        allMergedVars
                            .Where(var => VirtualValuesUtils.AreNodesEqual(Model, var.GetNode(), mergedVariable.GetNode()))
                            .Select(var => var.GetValue().Clone(preserveAssignments: true))
                            .ToList());
                }
            }

            return memberValues;
        }

        /// <summary>
        /// Turns utilization annotations raised inside the callee into annotations on the caller's
        /// parameter syntax. It works over each terminal state separately, not a merged one, so an
        /// event seen on only one exit path is kept.
        /// </summary>
        private HashSet<VariableAnnotation<UtilizationEventType>> GetParameterAnnotations(
            IEnumerable<SyntaxNode> parameters,
            InvocationVirtualValuesEvaluator invocationEvaluator)
        {
            var parameterAnnotations = new HashSet<VariableAnnotation<UtilizationEventType>>();

            foreach (var container in invocationEvaluator.VirtualValueTerminalNodeStates)
            {
                foreach (var var in container)
                {
                    if (var.GetValue().Annotations.Any(
                            annotation => annotation is VariableAnnotation<OriginType> { Type: OriginType.Parameter } originAnnotation &&
                                          parameters.Contains(originAnnotation.OriginatingNode)))
                    {
                        var value = var.GetValue();
                        // The first Parameter origin among the given parameters is the one that
                        // connection checks below test against.
                        var originatingParamAnnotation = value.Annotations.First(
                            annotation => annotation is VariableAnnotation<OriginType> { Type: OriginType.Parameter } originAnnotation &&
                                          parameters.Contains(originAnnotation.OriginatingNode)) as VariableAnnotation<OriginType>;

                        var originAnnotations = value.Annotations.OfType<VariableAnnotation<OriginType>>();
                        if (originAnnotations.Any())
                        {
                            // Same identity matching as for member values. Without a matching
                            // parameter syntax, no annotation of this value is transferred.
                            var paramSyntax = parameters.FirstOrDefault(
                                param => originAnnotations.Any(
                                    originAnnotation => originAnnotation.Type == OriginType.Parameter &&
                                                        SyntaxNodeUtils.AreNodesTheSameVariable(
                                                            Model,
                                                            originAnnotation.OriginatingNode,
                                                            param,
                                                            NodesComparrisonOptions.CompareByValueAlways)));

                            if (paramSyntax is not null)
                            {
                                foreach (var annotation in value.Annotations)
                                {
                                    if (annotation is VariableAnnotation<UtilizationEventType> utilizationAnnotation &&
                                        invocationEvaluator.MethodBody.Contains(
                                            annotation.OriginatingNode))
                                    {
                                        // An event whose site lies in the callee counts only if
                                        // the value at that site is connected to the originating
                                        // parameter. Otherwise its origin must be the same
                                        // variable as the tracked node, compared by value and
                                        // ignoring casts.
                                        if (invocationEvaluator.MethodBody.Contains(
                                                utilizationAnnotation.Site)
                                                ?  utilizationAnnotation.ValueAtSite.IsConnectedWithParameter(originatingParamAnnotation!.OriginatingNode)
                                                :SyntaxNodeUtils.AreNodesTheSameVariable(
                                                    Model,
                                                    annotation.OriginatingNode,
                                                    var.GetNode(),
                                                    NodesComparrisonOptions.CompareByExpressionValue |
                                                    NodesComparrisonOptions.CompareEnumsByValue |
                                                    NodesComparrisonOptions.CompareConstByValue |
                                                    NodesComparrisonOptions.CompareLiteralByValue |
                                                    NodesComparrisonOptions.CompareByValueRest |
                                                    NodesComparrisonOptions.IgnoreCast)
                                            )
                                        {
                                            parameterAnnotations.Add(
                                                AnnotationUtils.UpdateUtilizationEvent(paramSyntax, utilizationAnnotation));
                                            // An annotation already added here is not tested again
                                            // as an argument annotation below.
                                            continue;
                                        }
                                    }

                                    // Argument annotations are kept only for security utilization
                                    // types, and only when they originate in the callee and their
                                    // value at the site is connected to the parameter.
                                    if (annotation is AnnotatedArgumentAnnotation argAnnotation &&
                                        AnnotationUtils.SecurityUtilizationAnnotations.Contains(argAnnotation.Type) &&
                                        invocationEvaluator.MethodBody.Contains(
                                            argAnnotation.OriginatingNode) &&
                                        argAnnotation.ValueAtSite.IsConnectedWithParameter(
                                            originatingParamAnnotation!.OriginatingNode))
                                    {
                                        parameterAnnotations.Add(
                                            AnnotationUtils.UpdateUtilizationEvent(paramSyntax, argAnnotation));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return parameterAnnotations;
        }
    }
}
