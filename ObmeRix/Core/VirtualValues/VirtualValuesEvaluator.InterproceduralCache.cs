/*
 * Looks up and selects cached interprocedural evaluation results for a call, and binds a call's
 * argument values to the callee's parameter syntax nodes. GetInterproceduralResultFromCache picks,
 * from the results cached for one argument set, the entry whose recorded recursion stack fits the
 * thread's evaluation stack, and may copy that recursion data onto the top stack item.
 * CalculateParameterVariables pairs positional, named and default-valued parameters with virtual
 * variables, using SubstituteNullableValue on each value, then marks every bound value as
 * originating at its parameter.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public partial class VirtualValuesEvaluator : CSharpSyntaxWalker
    {
        /// <summary>
        /// Returns the default InvocationResults when the method has no cache or no entry matches
        /// the flattened arguments and this value. Otherwise the entry is chosen in this order: a
        /// synthesized empty result for an empty bag, the sole entry when it holds no variables,
        /// the first entry with no recursion stack, an entry whose recursion head matches the
        /// evaluated method, and finally an entry whose recorded stack matches the top of the
        /// thread's evaluation stack.
        /// </summary>
        private InvocationResults GetInterproceduralResultFromCache(
            ISymbol methodSymbol,
            SemanticModelAdapter methodBodyModel,
            List<(List<IVirtualValue>, IdentifierNameSyntax)> argumentValues,
            Stack<InvocationStackItem> evaluationsStackForThread,
            IEnumerable<InvocationStackItem> stackItemsForMethod,
            InvocationStackItem currentRecursionHead,
            MemberContainingValue thisValue,
            out ConcurrentBag<InvocationResults> cachedValue)
        {
            cachedValue = null;
            var cachedInvocationResults = default(InvocationResults);
            if (methodBodyModel.GetVirtualValuesFromCache(methodSymbol, out var invocationCache))
            {
                // The cache is keyed by all argument values in one flat list, so per-argument
                // grouping and identifier names play no part in the lookup.
                var flatCachedArgs = argumentValues.SelectMany(argValues => argValues.Item1).ToList();
                if (!invocationCache.TryGetResultForValues(flatCachedArgs, thisValue, out cachedValue))
                    return cachedInvocationResults;
                // An array snapshot of the concurrent bag lets the branches below count and
                // enumerate one consistent set even if other threads add results meanwhile.
                var cacheInvokations = cachedValue.ToArray();
                // Entries without a recursion stack are preferred over recursion-bound ones and
                // are taken without any stack comparison.
                var interpretatedCache = cacheInvokations.Where(val => val.StackToRecursionHead == null);
                if (cacheInvokations.Length == 0)
                {
                    // An existing but empty bag yields fresh empty collections rather than the
                    // default value, so the caller receives a usable container.
                    cachedInvocationResults.Container = new VirtualValuesContainer();
                    cachedInvocationResults.ParameterAnnotations = new HashSet<VariableAnnotation<UtilizationEventType>>();
                    cachedInvocationResults.ThrowVariables = new List<IVirtualVariable>();
                }
                else if (cacheInvokations.Length == 1 && cacheInvokations[0].Container.AllVariables.Count == 0)
                {
                    cachedInvocationResults = cacheInvokations[0];
                }
                else if (interpretatedCache.Any())
                {
                    cachedInvocationResults = interpretatedCache.First();
                }
                else
                {
                    // While the method already has items on the stack, entries must be headed by
                    // the current recursion head's method; otherwise the callee itself must head
                    // the cached recursion.
                    var evaluatedMethodSymbol = stackItemsForMethod.Any() ? currentRecursionHead.InvokingMethod : methodSymbol;
                    var isCorrectStackValueFound = false;
                    foreach (var cacheItem in cacheInvokations)
                    {
                        var firstMethodStackValue = cacheItem.StackToRecursionHead?.FirstOrDefault();
                        if (!CompareMethodSymbols(firstMethodStackValue, evaluatedMethodSymbol, true))
                            continue;

                        // Outside a recursion of this method, an entry is skipped when any method
                        // on this thread's stack also appears in its full recursion stack.
                        if (!stackItemsForMethod.Any() && evaluationsStackForThread.Any(stackItem => cacheItem.FullRecursionStack?.Contains(stackItem.InvokingMethod) ?? false))
                            continue;

                        cachedInvocationResults = cacheItem;
                        isCorrectStackValueFound = true;
                        break;
                    }

                    // The stack-path fallback runs only when no head-based match was found and no
                    // recursion head is active.
                    if (!isCorrectStackValueFound && currentRecursionHead == null)
                    {
                        Stack<ISymbol> evaluatedStackToRecursionHead = null;
                        var invocationResults = cacheInvokations.FirstOrDefault(val =>
                        {
                            // Enumerating a Stack yields its top first and the constructor pushes
                            // in enumeration order, so reversing first gives a copy with the same
                            // top; popping the copy leaves the thread's stack intact.
                            var currentStack = new Stack<InvocationStackItem>(evaluationsStackForThread.Reverse());
                            evaluatedStackToRecursionHead = new Stack<ISymbol>();
                            // An entry matches when its recursion stack has at least two symbols
                            // and, in reverse enumeration order after skipping the first, each
                            // symbol equals the method popped next from the copy; running out of
                            // items or a mismatch rejects it, as does any remaining item whose
                            // method is in the entry's full recursion stack. For example, a
                            // recorded stack of three symbols requires the top two thread items to
                            // match.
                            return val.StackToRecursionHead?.Count() > 1 &&
                                   !val.StackToRecursionHead.Reverse().Skip(1).Any(recursionSmb =>
                                   {
                                       if (!currentStack.Any())
                                           return true;

                                       var stackItem = currentStack.Pop();
                                       // The variable is reset for each candidate, so after the
                                       // search it holds the methods popped while matching the
                                       // chosen entry.
                                       evaluatedStackToRecursionHead.Push(stackItem.InvokingMethod);
                                       return !CompareMethodSymbols(stackItem.InvokingMethod, recursionSmb, true);
                                   }) &&
                                   !currentStack.Any(stackItem => val.FullRecursionStack.Contains(stackItem.InvokingMethod));
                        });

                        if (invocationResults != default)
                        {
                            cachedInvocationResults = invocationResults;
                            // A match popped at least one item from the copy, so the thread's
                            // stack is non-empty here and Peek cannot throw.
                            var currentInvocation = evaluationsStackForThread.Peek();

                            // Recursion data is written to the current stack item only when it has
                            // none, so values set by an earlier lookup are not overwritten.
                            if (currentInvocation.FullRecursionStack == null &&
                                currentInvocation.StackToCurrentInvocation == null)
                            {
                                currentInvocation.FullRecursionStack = invocationResults.FullRecursionStack;
                                currentInvocation.StackToCurrentInvocation = evaluatedStackToRecursionHead;
                            }
                        }
                    }
                }
            }
            return cachedInvocationResults;
        }

        /// <summary>
        /// Replaces a DummyVirtualValue with a non-null ReferenceVirtualValue carrying the same
        /// contract expression and type when the node's type is nullable; any other value, or a
        /// dummy for a non-nullable type, is returned unchanged.
        /// </summary>
        private IVirtualValue SubstituteNullableValue(IVirtualValue value, SyntaxNode node)
        {
            if (!(value is DummyVirtualValue))
                return value;

            if (!Model.GetTypeSymbol(node).IsNullable())
                return value;

            return new ReferenceVirtualValue(isNull: false, value.ContractExpression, value.ContractType,
                annotations: null, null);
        }
        
        /// <summary>
        /// Returns one entry per virtual variable created for a parameter, with the parameter node
        /// and argument expression (default for default-valued parameters), and fills
        /// paramsToArgVals with the raw argument values per parameter. Example: for M(int a, int b
        /// = 5) called as M(1), a gets the variables for 1 and counts as explicitly passed, while
        /// b, matched by no argument, gets a variable for the constant 5.
        /// </summary>
        private List<(IVirtualVariable, SyntaxNode, ExpressionSyntax)> CalculateParameterVariables(
            ISymbol methodSymbol, 
            List<SyntaxNode> parameters,  
            List<(List<IVirtualValue>, IdentifierNameSyntax, ExpressionSyntax)> argumentValues, 
            out Dictionary<SyntaxNode, List<IVirtualValue>> paramsToArgVals)
        {
            var result = new List<(IVirtualVariable, SyntaxNode, ExpressionSyntax)>();
            paramsToArgVals = new Dictionary<SyntaxNode, List<IVirtualValue>>();
            // When parameters is null or shorter than the argument list, nothing is bound and both
            // outputs stay empty.
            if (parameters?.Count >= argumentValues.Count)
            {
                for (var index = 0; index < parameters.Count; index++)
                {
                    var explicitlyPassedParam = false;
                    var parameterNode = parameters[index];
                    // For an extension method symbol not reported as static, the first parameter
                    // takes the first argument by position, with no name matching or default
                    // handling.
                    if (index == 0 && methodSymbol is IMethodSymbol extensionMethodSymbol &&
                        extensionMethodSymbol.IsExtensionMethod && !extensionMethodSymbol.IsStatic)
                    {
                        if (!argumentValues.Any())
                            continue;
                        var argumentValue = argumentValues[index].Item1;
                        foreach (var value in argumentValue)
                        {
                            var variable = VirtualValuesUtils.GetVariableForValue(SubstituteNullableValue(value, parameterNode), parameterNode);
                            if (variable != null)
                                result.Add((variable, parameterNode, argumentValues[index].Item3));
                        }

                        // The ContainsKey guard avoids the exception Dictionary.Add throws on a
                        // duplicate key; the first argument bound to a parameter keeps its values.
                        if (paramsToArgVals.ContainsKey(parameterNode))
                            continue;
                        paramsToArgVals.Add(parameterNode, argumentValues[index].Item1);
                        continue;
                    }

                    if (index < argumentValues.Count)
                    {
                        var singleArgumentValues = argumentValues[index];
                        var param = parameterNode;
                        
                        // When the argument carries an identifier, its target is the parameter
                        // matching that identifier rather than the one at this position; with no
                        // match param is null and the argument's values are dropped.
                        if (singleArgumentValues.Item2 != null)
                        {
                            param = parameters.FirstOrDefault(candidate => 
                                    SyntaxNodeUtils.AreNodesTheSameVariable(
                                        Model,
                                        singleArgumentValues.Item2,
                                        candidate,
                                        SyntaxNodeUtils.NodesComparrisonOptions.CompareByExpressionValue |
                                        SyntaxNodeUtils.NodesComparrisonOptions.CompareEnumsByValue |
                                        SyntaxNodeUtils.NodesComparrisonOptions.CompareConstByValue |
                                        SyntaxNodeUtils.NodesComparrisonOptions.CompareLiteralByValue |
                                        SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueRest |
                                        SyntaxNodeUtils.NodesComparrisonOptions.IgnoreMethodOwner,
                                        appendResultToCache: true));
                        }

                        if (param != null)
                        {
                            foreach (var value in singleArgumentValues.Item1)
                            {
                                var variable = VirtualValuesUtils.GetVariableForValue(
                                    SubstituteNullableValue(value, parameterNode), param);
                                if (variable != null)
                                {
                                    result.Add((variable, param, singleArgumentValues.Item3));
                                    // Only an argument without an identifier that produced at
                                    // least one variable counts as explicitly passed;
                                    // identifier-bearing arguments are detected by the check
                                    // below.
                                    explicitlyPassedParam = singleArgumentValues.Item2 == null;
                                }
                            }
                            if (!paramsToArgVals.ContainsKey(param))
                                paramsToArgVals.Add(param, singleArgumentValues.Item1);
                        }
                    }

                    // A parameter given a positional value, or matched by any argument's
                    // identifier, never falls back to its default value.
                    if (explicitlyPassedParam || argumentValues.Any(argumentValue => SyntaxNodeUtils.AreNodesTheSameVariable(Model, argumentValue.Item2, parameterNode,
                        SyntaxNodeUtils.NodesComparrisonOptions.CompareByExpressionValue |
                        SyntaxNodeUtils.NodesComparrisonOptions.CompareEnumsByValue |
                        SyntaxNodeUtils.NodesComparrisonOptions.CompareConstByValue |
                        SyntaxNodeUtils.NodesComparrisonOptions.CompareLiteralByValue |
                        SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueRest |
                        SyntaxNodeUtils.NodesComparrisonOptions.IgnoreMethodOwner,
                        appendResultToCache: true)))
                    {
                        continue;
                    }

                    var parameterSyntax = parameterNode as ParameterSyntax;
                    var defaultValue = parameterSyntax?.Default?.Value;
                    if (defaultValue != null)
                    {
                        var variables = VirtualValuesUtils.GetVariablesFromConstantExpression(
                            defaultValue, Model, out var success);
                        // A default is used only when it evaluates as a constant expression
                        // yielding variables; otherwise the parameter gets no entry.
                        if (success && variables != null && variables.Any())
                        {
                            foreach (var virtualVariable in variables)
                            {
                                // If we evaluated default value as a constant expression, use it instead of parameter itself
                                result.Add((VirtualValuesUtils.GetVariableForValue(virtualVariable.GetValue(), parameterNode),
                                    parameterNode, default));
                            }
                        }
                    }
                }
            }

            foreach (var (variable, parameter, _) in result)
            {
                var value = variable.GetValue();
                var groupedByType =
                    value.Annotations.ToLookup(annotation => annotation.TypeString);
                foreach (var annotations in groupedByType)
                {
                    // When a value has exactly one annotation of a given type string and it is an
                    // origin annotation, its site is moved to the parameter; groups with several
                    // annotations keep their sites.
                    if (annotations.CountEqualTo(1) &&
                        annotations.First() is VariableAnnotation<OriginType> annotation)
                    {
                        annotation.Site = parameter;
                    }
                }

                // Runs after the site update, so that update touches only annotations the value
                // already carried.
                value.AppendOrigin(parameter, OriginType.Parameter);
            }

            return result;
        }
    }
}
