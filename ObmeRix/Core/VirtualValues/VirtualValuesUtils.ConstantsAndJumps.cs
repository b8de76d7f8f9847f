/*
 * Helpers for a virtual-value analysis over Roslyn syntax. They recognise upper-casing and
 * string.Concat calls by shape, turn compile-time constants into typed virtual variables, wrap
 * values in variables, and clear contracts tied to a loop expression. EnsureVirtualVariables
 * drives the main path: for each variable missing from a container it tries a cached result of the
 * invoked method (FindVirtualValuesContainer), then a member value of the variable's owner
 * (FindValueForNode), and otherwise a default-valued clone. AppendUtilizationEventForValue records
 * a utilization event either on the value itself or, for tainted values, on related parameters.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Diagnostics;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public static partial class VirtualValuesUtils
    {
        public enum ConstantProcessingType
        {
            SetConstant,
            AppendConstant,
            ExcludeConstant
        }

        public enum JumpKind
        {
            AllJumps,
            ProceduralJumps,
            SwitchJumps,
            InterProceduralJumps
        }

        /// <summary>
        /// Matches by member name only, so the receiver's type is never checked; an unqualified
        /// call such as ToUpper() has an identifier rather than a member access as its expression
        /// and returns false.
        /// </summary>
        public static bool IsToUpper(InvocationExpressionSyntax invocation)
        {
            if (invocation.Expression.Kind() == SyntaxKind.SimpleMemberAccessExpression)
            {
                var expression = invocation.Expression as MemberAccessExpressionSyntax;
                if (expression != null)
                {
                    return expression.Name.Identifier.Text == "ToUpper" || expression.Name.Identifier.Text == "ToUpperInvariant";
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Needs at least two arguments and a receiver whose normalized text, lower-cased, equals
        /// "string", so the casing of the receiver does not matter; one-argument Concat calls are
        /// rejected before the receiver is looked at.
        /// </summary>
        public static bool IsConcat(InvocationExpressionSyntax invocation)
        {
            if (invocation.Expression.Kind() == SyntaxKind.SimpleMemberAccessExpression)
            {
                if (invocation.ArgumentList.Arguments.Count < 2)
                    return false;

                var expression = invocation.Expression as MemberAccessExpressionSyntax;
                if (expression == null)
                    return false;

                return expression.Expression.GetNormalizedText().ToLower() == "string" && expression.Name.Identifier.Text == "Concat";
            }

            return false;
        }

        /// <summary>
        /// For each variable whose value contract points into the given expression, the contract is
        /// set to Undefined; with a null expression the null-conditional yields null, the
        /// comparison with true fails, and nothing changes.
        /// </summary>
        public static void ResetContractsAfterLoop(ListEnumerable<IVirtualVariable> variables, ExpressionSyntax expression)
        {
            foreach (IVirtualVariable loopVarVar in variables)
            {
                if (expression?.Contains(loopVarVar.GetValue().ContractExpression) == true)
                {
                    // An OwnerNotNull contract means the value's state was derived under that
                    // contract, so the value is reset to default before the contract is dropped;
                    // reference variables get the overload with all four flags set.
                    if (loopVarVar.GetValue().ContractType == ContractType.OwnerNotNull)
                    {
                        var reference = loopVarVar as ReferenceVariable;
                        if (reference != null)
                        {
                            reference.Value.ResetToDefault(true, true, true, true);
                        }
                        else
                            loopVarVar.GetValue().ResetToDefault();
                    }

                    loopVarVar.GetValue().SetContract(null, ContractType.Undefined);
                }

                // A reference's Count holds a contract of its own, checked separately from the
                // value's contract, so a count contract set by the loop is cleared even when the
                // value's contract is not.
                if (loopVarVar is ReferenceVariable)
                {
                    ReferenceVariable loopVar = (ReferenceVariable) loopVarVar;
                    if (expression?.Contains(loopVar.Value.Count.ContractExpression) == true)
                        loopVar.Value.Count.SetContract(null, ContractType.Undefined);
                }
            }
        }

        /// <summary>
        /// Wraps value.Clone() rather than value itself, choosing the variable class from the
        /// runtime type of the clone; the owner comes from GetOwner on the node cast to
        /// ExpressionSyntax, and any value type not listed yields null.
        /// </summary>
        public static IVirtualVariable? GetVariableForValue(this IVirtualValue value, SyntaxNode node)
        {
            IVirtualValue valueLocal = value.Clone();
            var owner = GetOwner(node as ExpressionSyntax);

            switch (valueLocal)
            {
                case ReferenceVirtualValue reference:
                    return new ReferenceVariable(node, owner, reference);
                case StringVirtualValue str:
                    return new StringVariable(node, owner, str);
                case IntegerVirtualValue integer:
                    return new IntegerVariable(node, owner, integer);
                case BooleanVirtualValue boolean:
                    return new BooleanVariable(node, owner, boolean);
                case DummyVirtualValue dummy:
                    return new DummyVariable(node, owner, dummy);
                default:
                    return null;
            }
        }

        /// <summary>
        /// isConstant reports only that the model found a constant; the list can still be null,
        /// e.g. for 2.5, which has no integer form, or for a non-null constant whose type matches
        /// no branch.
        /// </summary>
        public static List<IVirtualVariable>? GetVariablesFromConstantExpression(ExpressionSyntax expression, SemanticModelAdapter model, out bool isConstant, SyntaxNode? contractExpression = null)
        {
            List<IVirtualVariable>? retValVars = null;
            isConstant = false;

            var constantValue = model.GetConstantValue(expression.SkipSuppressNullable());
            if (constantValue.HasValue)
            {
                isConstant = true;
                var specialType = model.GetTypeSymbol(expression).GetSpecialType();
                if (specialType == SpecialType.System_Boolean)
                {
                    BooleanVirtualValue boolVal = new BooleanVirtualValue();
                    boolVal.SetConstant((bool)constantValue.Value, contractExpression, ContractType.Explicit);

                    retValVars = new List<IVirtualVariable>();
                    retValVars.Add(new BooleanVariable(expression, null, boolVal, true));
                }
                else if (specialType.IsIntegerType())
                {
                    var integerDescriptor = new IntegerVirtualValue(specialType);
                    // If ConvertToInteger yields null, the constant falls back to 0.
                    integerDescriptor.SetConstant(constantValue.Value.ConvertToInteger() ?? 0, contractExpression, ContractType.Explicit);

                    retValVars = new List<IVirtualVariable>();
                    retValVars.Add(new IntegerVariable(expression, null, integerDescriptor, true));
                }
                else if (specialType == SpecialType.System_Double || specialType == SpecialType.System_Single)
                {
                    double? doubleValue = constantValue.Value.ConvertToDouble();
                    // Only whole numbers with magnitude below int.MaxValue become an Int32
                    // constant: 3.0 gives 3, while 3.5 or 3e10 give no variable even though
                    // isConstant is already true.
                    if (doubleValue.HasValue && doubleValue.Value == Math.Round(doubleValue.Value) &&
                        Math.Abs(doubleValue.Value) < int.MaxValue)
                    {
                        IntegerVirtualValue integerVariable = new IntegerVirtualValue(SpecialType.System_Int32);
                        integerVariable.SetConstant(Convert.ToInt32(doubleValue.Value), contractExpression,
                            ContractType.Explicit);

                        retValVars = new List<IVirtualVariable>();
                        retValVars.Add(new IntegerVariable(expression, null, integerVariable, true));
                    }
                }
                else if (specialType == SpecialType.System_String)
                {
                    // A string constant gives two variables on the same expression: the string
                    // value and a reference whose Count holds the length, so "abc" yields Count 3.
                    List<IVirtualVariable> newVars = new List<IVirtualVariable>(2);

                    // A null string constant also lands here, since the special type comes from
                    // the expression's type rather than the value; it is appended as null, gets
                    // length 0 and a reference marked null.
                    var stringValue = (string?)constantValue.Value;

                    StringVirtualValue strVal = new StringVirtualValue();
                    strVal.AppendConstant(stringValue!, contractExpression, ContractType.Explicit);
                    newVars.Add(new StringVariable(expression, null, strVal, true));

                    IntegerVirtualValue integerValue = new IntegerVirtualValue(SpecialType.System_Int64);
                    // The length is an Int64 constant with no contract expression, unlike the
                    // string value, which carries contractExpression.
                    integerValue.SetConstant(new BigInteger(stringValue?.Length ?? 0), null, ContractType.Explicit);

                    // The first argument is whether the constant is null.
                    ReferenceVirtualValue referenceValue = new ReferenceVirtualValue(constantValue.Value == null, null,
                                                                                     ContractType.Explicit);

                    // Count takes the length through CopyFrom instead of being replaced by
                    // integerValue.
                    referenceValue.Count.CopyFrom(integerValue);
                    newVars.Add(new ReferenceVariable(expression, null, referenceValue, true));

                    retValVars = new List<IVirtualVariable>();
                    retValVars.AddRange(newVars);
                }
                else if (constantValue.Value == null)
                {
                    retValVars = new List<IVirtualVariable>();
                    retValVars.AddRange(new List<IVirtualVariable>()
                    {
                        new ReferenceVariable(expression, null, new ReferenceVirtualValue(true, contractExpression, ContractType.Explicit), true)
                    });
                }
            }

            return retValVars;
        }

        /// <summary>
        /// ThreadLocal gives each thread its own stack, created lazily on first access, so
        /// concurrent analyses on different threads never see each other's entries.
        /// </summary>
        private static ThreadLocal<Stack<ISymbol>> _jumpInterproceduralAnalysisStack = new ThreadLocal<Stack<ISymbol>>(() => new Stack<ISymbol>());

        /// <summary>
        /// Walks all descendant nodes (not trivia) and stops as soon as the count passes 50:
        /// exactly 50 invocations returns false, the 51st returns true.
        /// </summary>
        internal static bool ContainsManyInvocations(SyntaxNode methodBody)
        {
            int retCount = 0;
            var descenNodes = methodBody.DescendantNodes(null, false);
            foreach (SyntaxNode desc in descenNodes)
                if (desc.IsKind(SyntaxKind.InvocationExpression))
                    if (++retCount > 50) return true;
            return false;
        }

        /// <summary>
        /// The value of nodeRight is fetched through GetVirtualValue; tainted values without a
        /// Parameter origin send the event to related parameters instead of the value.
        /// </summary>
        internal static void AppendUtilizationEventForValue<T>(SemanticModelAdapter model, VirtualValuesContainer container, ExpressionSyntax nodeRight, CancellationToken cancellationToken, UtilizationEventType utilizationEventType, ExpressionSyntax node) where T : class, IVirtualValue
        {
            T virtualValue = GetVirtualValue<T>(model, container, nodeRight, true, cancellationToken, true);
            // A value already annotated with a Parameter origin always takes the direct path
            // below, even when it also has taint annotations.
            if (!virtualValue.ContainsAnnotation(OriginType.Parameter))
            {
                var taintAnnotations = virtualValue.FindAnnotations(OriginType.TaintedObject);
                if (taintAnnotations.Any())
                {
                    // The annotation is passed as a factory, so
                    // AppendUtilizationForRelatedParameters decides when, and how many times, one
                    // is created.
                    AppendUtilizationForRelatedParameters(taintAnnotations.OfType<TaintAnnotation>(),
                        model, container, () => new VariableAnnotation<UtilizationEventType>(utilizationEventType, node, node, virtualValue)
                    );
                    // Returning here keeps the event off the value itself once it has been routed
                    // to parameters.
                    return;
                }
            }

            virtualValue.AppendUtilizationEvent(new VariableAnnotation<UtilizationEventType>(utilizationEventType, node, node, virtualValue));
        }

        /// <summary>
        /// Only invocations are handled; other nodes return null.
        /// </summary>
        internal static VirtualValuesContainer? FindVirtualValuesContainer(this SyntaxNode node, SemanticModelAdapter model, List<IVirtualVariable> virtualVariables)
        {
            if (!(node is InvocationExpressionSyntax invocation))
                return null;

            List<IVirtualValue> arguments = new List<IVirtualValue>();
            if (invocation.ArgumentList != null)
                foreach (ArgumentSyntax argument in invocation.ArgumentList.Arguments)
                {
                    // Arguments with no matching virtual variable are left out of the list used as
                    // the cache key.
                    var argPair = FindVirtualVariable<IVirtualVariable>(model, virtualVariables, argument.Expression);
                    if (argPair != null)
                        arguments.Add(argPair.GetValue());
                }

            SemanticModelAdapter? methodModel = null;
            // The invoked method's body and its own model are needed to reach the cache; with no
            // body, the result is null.
            var methodBody = GetBodyForExpression(model, invocation, false, out _, out _, out _);
            if (methodBody != null)
                methodModel = model.GetModelAdapter(methodBody);

            if (methodModel != null)
            {
                methodModel.GetVirtualValuesFromCache(
                    model.GetSymbol(invocation),
                    out var cachedInvocationItem);

                // A cache hit with an empty result bag means the call was analysed but produced
                // nothing, so an empty container is returned rather than null.
                if (cachedInvocationItem?.TryGetResultForValues(arguments,
                                                                null,
                                                                out ConcurrentBag<InvocationResults>? results) == true)
                {
                    if (results != null)
                    {
                        if (!results.Any())
                            return new VirtualValuesContainer();

                        return results.First().Container;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when owner is null, when no container variable whose value is a
        /// MemberContainingValue matches the owner under AreNodesEqual, or when that value has no
        /// member values for node; otherwise the first member value of type F.
        /// </summary>
        internal static F? FindValueForNode<F>(SyntaxNode node, VirtualValuesContainer container, SyntaxNode? owner, SemanticModelAdapter model)
            where F : class, IVirtualValue
        {
            if (owner != null)
            {
                MemberContainingValue? memberValueFound = null;
                foreach (IVirtualVariable var in container)
                {
                    if (var.GetValue() is MemberContainingValue memberValue &&
                        AreNodesEqual(model, owner, var.GetNode()))
                    {
                        memberValueFound = memberValue;
                        // Only the first matching owner variable is consulted.
                        break;
                    }
                }

                if (memberValueFound != null)
                {
                    List<IVirtualValue>? memberValues = memberValueFound.GetMemberValue(node, model);
                    if (memberValues == null)
                        return null;

                    return memberValues.OfType<F>().FirstOrDefault();
                }
            }

            return null;
        }

        /// <summary>
        /// Adds a variable for each entry of vars that has no match among the container's T
        /// variables, appending every created variable to both the container and newVars; variable
        /// declarators are skipped unless ensureVariableDeclarators is set.
        /// </summary>
        internal static void EnsureVirtualVariables<T, F>(IEnumerable<T> vars, List<IVirtualVariable> virtualVariables,
                                                        SemanticModelAdapter model, VirtualValuesContainer container,
                                                        bool ensureVariableDeclarators, List<IVirtualVariable> newVars)
            where T : class, IVirtualVariable
            where F : class, IVirtualValue
        {
            IEnumerable<T> containerVars = container.AllVariables.OfType<T>();
            foreach (T currentVar in vars)
            {
                if (ensureVariableDeclarators || currentVar.GetNode().Kind() != SyntaxKind.VariableDeclarator)
                {
                    T? virtVar = FindVirtualVariable(model, containerVars, currentVar);
                    if (virtVar == null)
                    {
                        // First choice: the container cached for the invoked method with the
                        // current argument values, using a clone of its first T variable's value.
                        VirtualValuesContainer? memContainer = currentVar.GetNode().FindVirtualValuesContainer(model, virtualVariables);
                        T? memContainerVar =
                            memContainer?.AllVariables.OfType<T>().FirstOrDefault();

                        IVirtualVariable? newVar = null;
                        if (memContainerVar != null)
                            newVar = (IVirtualVariable)VirtualValuesFactory.CreateVirtualVariable<T, F>((F)memContainerVar.GetValue().Clone(), currentVar.GetNode());
                        else
                        {
                            // Second choice: the owner's member value for this node; failing both,
                            // the variable is cloned with a default value.
                            var valueForNode = FindValueForNode<F>(currentVar.GetNode(), container, currentVar.GetOwner(), model);
                            if (valueForNode != null)
                                newVar = (IVirtualVariable)VirtualValuesFactory.CreateVirtualVariable<T,F>(valueForNode, currentVar.GetNode(), currentVar.GetOwner());
                            else
                                newVar = currentVar.CloneWithDefaultValue();
                        }

                        container.Add(newVar);
                        newVars.Add(newVar);
                    }
                }
            }
        }
    }
}
