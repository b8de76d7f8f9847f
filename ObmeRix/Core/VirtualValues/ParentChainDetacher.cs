using BelraVex.ObmeRix.Analyzer.Core;
using System;
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Core.VirtualValues;

public static partial class ParentChainDetacher
{
    public static void Detach(
        InvocationResults results)
    {
        // One state covers every section, so a value reached from several sources is handled once
        // and shared parents map to one stub.
        var state = new State();

        if (results.Container is not null)
        {
            foreach (IVirtualVariable variable in results.Container.AllVariables)
                Detach(variable.GetValue(), state);
        }

        if (results.ThrowVariables is not null)
        {
            foreach (IVirtualVariable variable in results.ThrowVariables)
                Detach(variable.GetValue(), state);
        }

        if (results.ParameterMemberValues is not null)
        {
            foreach (var item in results.ParameterMemberValues)
                Detach(item.Item2 as IVirtualValue, state);
        }

        if (results.InstanceMemberValues is not null)
        {
            foreach (var list in results.InstanceMemberValues.Values)
            {
                if (list is null)
                    continue;

                foreach (IVirtualValue value in list)
                    Detach(value, state);
            }
        }

        if (results.ContainersForUniqueReturnBoolValues is not null)
        {
            foreach (VirtualValuesContainer container in results.ContainersForUniqueReturnBoolValues.Values)
            {
                if (container is null)
                    continue;

                foreach (IVirtualVariable variable in container.AllVariables)
                    Detach(variable.GetValue(), state);
            }
        }

        if (results.ParameterAnnotations is not null)
        {
            foreach (VariableAnnotation<UtilizationEventType>? annotation in results.ParameterAnnotations)
                Detach(annotation?.ValueAtSite, state);
        }
    }

    /// <summary>
    /// Each overload makes its own State, so stubs are never shared between separate calls.
    /// </summary>
    public static void Detach(IVirtualValue? value)
    {
        if (value is not null)
            Detach(value, new State());
    }

    public static void Detach(IEnumerable<IVirtualValue> values)
    {
        var state = new State();

        foreach (IVirtualValue value in values)
            Detach(value, state);
    }

    public static void Detach(IEnumerable<IVirtualVariable> variables)
    {
        var state = new State();

        foreach (IVirtualVariable variable in variables)
            Detach(variable.GetValue(), state);
    }

    private sealed class State
    {
        /// <summary>
        /// Created on first access.
        /// </summary>
        private Dictionary<IVirtualValue, IVirtualValue>? _stubs;

        public Dictionary<IVirtualValue, IVirtualValue> Stubs
            => _stubs ??= new Dictionary<IVirtualValue, IVirtualValue>(ContainerUtils.ValueReferenceComparer);

        public readonly HashSet<IVirtualValue> Visited = new(ContainerUtils.ValueReferenceComparer);
    }

    private static void Detach(IVirtualValue? value, State state)
    {
        // Add returns false for a value already seen by reference, which ends cycles.
        if (value is null || !state.Visited.Add(value))
            return;

        IVirtualValue? parent = value.Parent;

        // The parent itself is not walked; only the link to it is replaced. A parent that is
        // already a stub is left as it is.
        if (parent is not null and not IParentStub)
            value.Parent = GetStub(parent, state);

        foreach (IVariableAnnotation annotation in value.Annotations)
        {
            if (annotation is VariableAnnotation<UtilizationEventType> utilizationEventTypeAnnotation)
                Detach(utilizationEventTypeAnnotation.ValueAtSite, state);
            else if (annotation is VariableAnnotation<OriginType> originTypeAnnotation)
                Detach(originTypeAnnotation.ValueAtSite, state);
        }

        if (value is ReferenceVirtualValue reference)
            Detach(reference.CountWithoutNormalization, state);

        if (value is MemberContainingValue memberContainingValue)
        {
            foreach (KeyValuePair<MemberContainingValue.ValueMemberItem, List<IVirtualValue>?> entry in memberContainingValue.MemberValuesForRead)
            {
                if (entry.Value is null)
                    continue;

                foreach (IVirtualValue memberValue in entry.Value)
                    Detach(memberValue, state);
            }
        }
    }

    /// <summary>
    /// Returns the first reference value on the chain, starting with parent, whose
    /// ContractExpression is set. The search stops at a non-reference link or a repeated node. For
    /// a chain P → Q → R where only R has a contract, it returns R.
    /// </summary>
    private static ReferenceVirtualValue? FindContractValueInChain(IVirtualValue parent)
    {
        if (parent is not ReferenceVirtualValue reference)
            return null;

        if (reference.ContractExpression is not null)
            return reference;

        if (reference.Parent is not ReferenceVirtualValue referenceParent)
            return null;

        if (referenceParent.ContractExpression is not null)
            return referenceParent;

        // The set starts with the first node, so a loop back to it ends the search with null.
        var seenNodes = new HashSet<IVirtualValue>(ContainerUtils.ValueReferenceComparer) { reference };
        ReferenceVirtualValue? current = referenceParent;

        while (current is not null)
        {
            if (current.ContractExpression is not null)
                return current;

            if (!seenNodes.Add(current))
                return null;

            current = current.Parent as ReferenceVirtualValue;
        }

        return null;
    }

    private static IVirtualValue GetStub(IVirtualValue parent, State state)
    {
        Dictionary<IVirtualValue, IVirtualValue> stubs = state.Stubs;

        if (stubs.TryGetValue(parent, out IVirtualValue? stub))
            return stub;

        if (FindContractValueInChain(parent) is { } contract)
        {
            var referenceStub = new ReferenceParentStub();
            referenceStub.SetContract(contract.ContractExpression!, contract.ContractType);
            stub = referenceStub;
        }
        else
        {
            stub = new BooleanParentStub();
        }

        // The stub is marked assigned from whether the original parent chain holds a non-default
        // value.
        stub.Assigned = ContainerUtils.HasNonDefaultValueInParentChain(parent);

        List<IVariableAnnotation>? relationAnnotations = null;

        // Only relation annotations are copied from the original parent.
        foreach (var annotation in parent.Annotations)
        {
            if (annotation is IRelationAnnotation)
            {
                relationAnnotations ??= new List<IVariableAnnotation>();
                relationAnnotations.Add(annotation);
            }
        }

        if (relationAnnotations is not null)
            stub.AppendAnnotations(relationAnnotations);

        // The stub is cached before returning, so later values with the same parent get this same
        // instance.
        stubs.Add(parent, stub);

        return stub;
    }

    /// <summary>
    /// Marks the stand-in parents made here, so a detached chain is not detached twice.
    /// </summary>
    private interface IParentStub;

    private sealed class BooleanParentStub() : BooleanVirtualValue(annotations: null), IParentStub;

    private sealed class ReferenceParentStub() : ReferenceVirtualValue(), IParentStub;
}
