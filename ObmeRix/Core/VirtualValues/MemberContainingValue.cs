using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.CodeAnalysis;

using BelraVex.ObmeRix.Analyzer.Core;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    /// <summary>
    /// A value that holds the possible values of its members (fields and properties of an object,
    /// the items of a tuple): for `a.b = 1`, the value of `a` records the values of its member `b`,
    /// so that they travel with `a` when it is copied, merged or passed to a method.
    /// </summary>
    public abstract class MemberContainingValue
    {
        /// <summary>
        /// A member of the value: its symbol where the model knows one, else its name (the items of
        /// a tuple made by the evaluator). The node it was last recorded from is kept, so the member
        /// values can be re-linked to the variables of that node.
        /// </summary>
        public class ValueMemberItem : IEquatable<ValueMemberItem>
        {
            public ISymbol Symbol { get; }

            public string Name { get; }

            public SyntaxNode Node { get; internal set; }

            public ValueMemberItem(ISymbol symbol, string name, SyntaxNode node = null)
            {
                Symbol = symbol?.OriginalDefinition;
                Name = symbol?.Name ?? name;
                Node = node;
            }

            public bool Equals(ValueMemberItem other) =>
                other is not null
                && (Symbol is not null && other.Symbol is not null
                    ? SymbolEqualityComparer.Default.Equals(Symbol, other.Symbol)
                    : Symbol is null && other.Symbol is null && Name == other.Name);

            public override bool Equals(object obj) => Equals(obj as ValueMemberItem);

            public override int GetHashCode() => Name?.GetHashCode() ?? 0;
        }

        private Dictionary<ValueMemberItem, List<IVirtualValue>> _memberValues;

        public IReadOnlyDictionary<ValueMemberItem, List<IVirtualValue>> MemberValues =>
            _memberValues ?? (IReadOnlyDictionary<ValueMemberItem, List<IVirtualValue>>)EmptyMembers;

        public IEnumerable<KeyValuePair<ValueMemberItem, List<IVirtualValue>>> MemberValuesForRead =>
            _memberValues ?? Enumerable.Empty<KeyValuePair<ValueMemberItem, List<IVirtualValue>>>();

        public int MembersCount => _memberValues?.Count ?? 0;

        private static readonly Dictionary<ValueMemberItem, List<IVirtualValue>> EmptyMembers =
            new Dictionary<ValueMemberItem, List<IVirtualValue>>();

        private static ValueMemberItem GetMemberItem(SemanticModelAdapter model, SyntaxNode memberNode)
        {
            var symbol = model.GetSymbol(memberNode);
            var name = memberNode is Microsoft.CodeAnalysis.CSharp.Syntax.MemberAccessExpressionSyntax memberAccess
                ? memberAccess.Name.Identifier.ValueText
                : (memberNode as Microsoft.CodeAnalysis.CSharp.Syntax.SimpleNameSyntax)?.Identifier.ValueText ?? memberNode.ToString();
            return new ValueMemberItem(symbol, name, memberNode);
        }

        /// <summary>
        /// The recorded values of the member that the node names, or null when none are recorded.
        /// </summary>
        public List<IVirtualValue> GetMemberValue(SyntaxNode memberNode, SemanticModelAdapter model)
        {
            if (_memberValues is null)
                return null;
            return _memberValues.TryGetValue(GetMemberItem(model, memberNode), out var values) ? values : null;
        }

        public IEnumerable<IVirtualValue> GetAllMemberValues() =>
            _memberValues?.Values.Where(values => values is not null).SelectMany(values => values)
            ?? Enumerable.Empty<IVirtualValue>();

        public void AddOrUpdateMemberValues(SemanticModelAdapter model, SyntaxNode memberNode, IEnumerable<IVirtualValue> values)
        {
            if (values is null)
                return;
            AddOrUpdateMemberValues(GetMemberItem(model, memberNode), values.ToList());
        }

        public void AddOrUpdateMemberValues(ISymbol member, List<IVirtualValue> values, bool cloneValues)
        {
            if (values is null)
                return;
            AddOrUpdateMemberValues(new ValueMemberItem(member, member.Name),
                cloneValues ? values.Select(value => value.Clone()).ToList() : values);
        }

        private void AddOrUpdateMemberValues(ValueMemberItem item, List<IVirtualValue> values)
        {
            _memberValues ??= new Dictionary<ValueMemberItem, List<IVirtualValue>>();
            // The key is replaced too, so that it keeps the node the values were last recorded from.
            _memberValues.Remove(item);
            _memberValues[item] = values;
        }

        public void ResetMemberValues() => _memberValues = null;

        /// <summary>
        /// Re-links the member values to the variables of the nodes they were recorded from, so that
        /// after a container is cloned the owner holds the values of the clone's member variables.
        /// </summary>
        public void SyncMemberValues(IEnumerable<IVirtualVariable> variables)
        {
            if (_memberValues is null)
                return;
            foreach (var item in _memberValues.Keys.ToList())
            {
                if (item.Node is null)
                    continue;
                var values = variables.Where(variable => ReferenceEquals(variable.GetNode(), item.Node))
                                      .Select(variable => variable.GetValue()).ToList();
                if (values.Count > 0)
                    _memberValues[item] = values;
            }
        }

        /// <summary>
        /// Takes over every member value the other value records (an argument's members after the call).
        /// </summary>
        public void SyncMemberValues(MemberContainingValue other, SemanticModelAdapter model)
        {
            if (other?._memberValues is null)
                return;
            foreach (var entry in other._memberValues)
                AddOrUpdateMemberValues(entry.Key, entry.Value?.Select(value => value.Clone()).ToList());
        }

        protected void CopyMemberValues(MemberContainingValue other, bool preserveAssignments, bool preserveMembersParent) =>
            CopyMemberValues(other?._memberValues, preserveAssignments, preserveMembersParent);

        protected void CopyMemberValues(Dictionary<ValueMemberItem, List<IVirtualValue>> memberValues, bool preserveAssignments, bool preserveMembersParent)
        {
            if (memberValues is null || memberValues.Count == 0)
            {
                _memberValues = null;
                return;
            }
            _memberValues = new Dictionary<ValueMemberItem, List<IVirtualValue>>(memberValues.Count);
            foreach (var entry in memberValues)
            {
                _memberValues[entry.Key] = entry.Value?.Select(value =>
                {
                    var copy = value.Clone(preserveAssignments);
                    if (preserveMembersParent)
                        copy.Parent = value.Parent;
                    return copy;
                }).ToList();
            }
        }

        public bool AreAllMembersDefault() =>
            _memberValues is null || _memberValues.Values.All(values => values is null || values.All(value => value.IsDefault));

        public bool MembersEquals(MemberContainingValue other)
        {
            if (MembersCount != (other?.MembersCount ?? 0))
                return false;
            if (MembersCount == 0)
                return true;
            foreach (var entry in _memberValues)
            {
                if (!other._memberValues.TryGetValue(entry.Key, out var otherValues))
                    return false;
                if (entry.Value is null || otherValues is null)
                {
                    if (!ReferenceEquals(entry.Value, otherValues))
                        return false;
                    continue;
                }
                if (entry.Value.Count != otherValues.Count
                    || !entry.Value.Zip(otherValues, (value, otherValue) => value.PreciseEquals(otherValue)).All(equal => equal))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Combines the members of two values with the operator given (the values of a member that
        /// only one side records are kept as they are: the other side knows nothing of it).
        /// </summary>
        public static Dictionary<ValueMemberItem, List<IVirtualValue>> MergeMemberValues(
            MemberContainingValue left, MemberContainingValue right, Func<IVirtualValue, IVirtualValue, IVirtualValue> merge)
        {
            if (left?._memberValues is null && right?._memberValues is null)
                return null;
            var result = new Dictionary<ValueMemberItem, List<IVirtualValue>>();
            foreach (var item in left.MemberValues.Keys.Union(right.MemberValues.Keys))
            {
                left.MemberValues.TryGetValue(item, out var leftValues);
                right.MemberValues.TryGetValue(item, out var rightValues);
                if (leftValues is null || rightValues is null || leftValues.Count != rightValues.Count)
                    result[item] = (leftValues ?? rightValues)?.Select(value => value.Clone()).ToList();
                else
                    result[item] = leftValues.Zip(rightValues, merge).ToList();
            }
            return result;
        }
    }
}
