/*
 * A three-state abstract boolean. Unknown stands for either truth value, Set holds one concrete
 * Value, and Empty means no value is possible. Its & acts as an intersection of the possible
 * values and its | as a union, ExcludeConstant removes one possibility, and ! flips a Set value.
 * Each value also carries a lazily created annotation set, an Assigned flag, a contract expression
 * with its ContractType, and a Parent link, which Clone and the operators point at their source
 * value.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class BooleanVirtualValue : IBooleanVirtualValue
    {
        /// <summary>
        /// Stays null until the first annotation is added, so values without annotations allocate
        /// no set.
        /// </summary>
        private HashSet<IVariableAnnotation>? _annotations;

        /// <summary>
        /// Exposes an empty array while no set exists, so readers never see null.
        /// </summary>
        public IReadOnlyCollection<IVariableAnnotation> Annotations => (IReadOnlyCollection<IVariableAnnotation>?)_annotations ?? Array.Empty<IVariableAnnotation>();

        public IVirtualValue? Parent { get; set; }

        public VirtualState State { get; private set; }

        public bool Value { get; private set; }

        public bool Assigned { get; set; }

        public SyntaxNode? ContractExpression { get; private set; }
        public ContractType ContractType { get; private set; }

        /// <summary>
        /// True only for an Unknown value that was never marked assigned and holds no annotations.
        /// </summary>
        public bool IsDefault => State == VirtualState.Unknown && Assigned == false && (_annotations is null || _annotations.Count == 0);

        /// <summary>
        /// Allocates the set only when the given annotations are non-empty.
        /// </summary>
        public BooleanVirtualValue(IEnumerable<IVariableAnnotation>? annotations = null)
        {
            if (annotations is not null && annotations.Any())
            {
                _annotations ??= new();
                _annotations.UnionWith(annotations);
            }
        }

        /// <summary>
        /// Builds a Set value. ContractType is taken from the argument only when a contract
        /// expression is given; otherwise it keeps its default.
        /// </summary>
        public BooleanVirtualValue(bool value, SyntaxNode? contractExpression = null, ContractType contractType = ContractType.Explicit,
                                   IEnumerable<IVariableAnnotation>? annotations = null)
            : this(annotations)
        {
            State = VirtualState.Set;
            Value = value;

            ContractExpression = contractExpression;
            if (contractExpression is not null)
                ContractType = contractType;
        }

        /// <summary>
        /// Unlike the constant constructor, ContractType is stored even when no contract expression
        /// is given.
        /// </summary>
        public BooleanVirtualValue(VirtualState state, SyntaxNode? contractExpression = null, ContractType contractType = ContractType.Undefined,
                                   IEnumerable<IVariableAnnotation>? annotations = null)
            : this(annotations)
        {
            State = state;
            if (contractExpression is not null)
                ContractExpression = contractExpression;
            ContractType = contractType;
        }

        /// <summary>
        /// A null expression resets the type to Undefined. With an expression, the new type
        /// replaces the old one only when ContainerUtils.CanOverrideContractType allows it;
        /// otherwise the expression changes and the old type stays.
        /// </summary>
        public void SetContract(SyntaxNode? contractExpression, ContractType contractType = ContractType.Explicit)
        {
            ContractExpression = contractExpression;
            if (contractExpression is not null)
            {
                if (ContainerUtils.CanOverrideContractType(ContractType, contractType))
                    ContractType = contractType;
            }
            else
            {
                ContractType = ContractType.Undefined;
            }
        }

        /// <summary>
        /// Making the value a constant marks it assigned and drops all annotations. With a null
        /// contract expression, the old ContractType is left in place.
        /// </summary>
        public void SetConstant(bool newValue, SyntaxNode? contractExpression = null, ContractType contractType = ContractType.Explicit)
        {
            State = VirtualState.Set;
            Value = newValue;
            Assigned = true;

            ContractExpression = contractExpression;
            if (contractExpression is not null)
                ContractType = contractType;

            _annotations?.Clear();
        }

        public void AppendUtilizationEvent(SyntaxNode originatingNode, UtilizationEventType eventType, SyntaxNode site, IVirtualValue valueAtSite)
        {
            _annotations ??= new();
            _annotations.Add(new VariableAnnotation<UtilizationEventType>(eventType, originatingNode, site, valueAtSite));
        }

        public void AppendUtilizationEvent(VariableAnnotation<UtilizationEventType> annotation)
        {
            _annotations ??= new();
            _annotations.Add(annotation);
        }

        /// <summary>
        /// Goes through AnnotationUtils, which rebuilds the old annotation with the new originating
        /// node and keeps an AnnotatedArgumentAnnotation as that subtype.
        /// </summary>
        void IVirtualValue.AppendUtilizationEvent(SyntaxNode newOriginatingNode, VariableAnnotation<UtilizationEventType> oldAnnotation)
        {
            _annotations ??= new();
            AnnotationUtils.AppendUtilizationEvent(_annotations, newOriginatingNode, oldAnnotation);
        }

        /// <summary>
        /// Only the other value's utilization annotations are taken; origins and other kinds are
        /// left out.
        /// </summary>
        public void MergeUtilizationAnnotations(IVirtualValue other)
        {
            _annotations ??= new();

            foreach (var anno in other.Annotations.OfType<VariableAnnotation<UtilizationEventType>>())
                _annotations.Add(anno);
        }

        /// <summary>

        /// Adds annotations made elsewhere (the relations a value takes over from another one).

        /// </summary>

        public void AppendAnnotations(IEnumerable<IVariableAnnotation> annotations)

        {

            _annotations ??= new HashSet<IVariableAnnotation>();

            _annotations.UnionWith(annotations);

        }


        public void AppendOrigin(SyntaxNode originatingNode, OriginType originType)
        {
            _annotations ??= new();
            // An origin annotation uses the node as both its originating node and its site, with
            // no value at the site.
            _annotations.Add(new VariableAnnotation<OriginType>(originType, originatingNode, originatingNode, null));
        }

        /// <summary>
        /// Returns the BoolRelatedToVarAnnotation entries whose variable type parameter is exactly
        /// RelatedVarType.
        /// </summary>
        public IEnumerable<BoolRelatedToVarAnnotation<RelatedVarType>> GetRelations<RelatedVarType>() where RelatedVarType : IVirtualVariable =>
            Annotations.OfType<BoolRelatedToVarAnnotation<RelatedVarType>>();

        /// <summary>
        /// Stores a BoolRelatedToVarAnnotation built from the condition value, the variable and the
        /// relation site; GetRelations reads these back.
        /// </summary>
        internal void AppendDependentVariable<RelatedVarType>(bool conditionValue, RelatedVarType variableWithCorrespondingValue,
                                                              SyntaxNode relationSite)
                                                              where RelatedVarType : IVirtualVariable
        {
            _annotations ??= new();
            _annotations.Add(new BoolRelatedToVarAnnotation<RelatedVarType>(conditionValue, variableWithCorrespondingValue, relationSite));
        }

        public void RemoveAnnotations<T>(T type) where T : Enum
        {
            _annotations?.RemoveAnnotations(type);
        }

        /// <summary>
        /// Only another BooleanVirtualValue can be excluded; any other type throws
        /// ArgumentException.
        /// </summary>
        public void ExcludeConstant(IVirtualValue constant)
        {
            if (constant is not BooleanVirtualValue booleanConstant)
                throw new ArgumentException($"Constant should be of '{nameof(BooleanVirtualValue)}' type.");

            ExcludeConstant(booleanConstant);
        }

        /// <summary>
        /// A constant that is not Set excludes nothing. Unknown minus Set(true) becomes Set(false)
        /// and takes the constant's contract; its annotations replace ours only if it has any.
        /// Set(true) minus Set(true) becomes Empty, while Set(true) minus Set(false) stays
        /// Set(true).
        /// </summary>
        private void ExcludeConstant(BooleanVirtualValue other)
        {
            if (other.State != VirtualState.Set)
                return;

            switch (State)
            {
                case VirtualState.Unknown:
                    Value = !other.Value;
                    State = VirtualState.Set;
                    ContractExpression = other.ContractExpression;
                    ContractType = other.ContractType;
                    if (other._annotations?.Any() == true)
                    {
                        _annotations ??= new();
                        _annotations.Clear();
                        _annotations.UnionWith(other._annotations);
                    }
                    break;

                case VirtualState.Set:
                    if (Value == other.Value)
                        State = VirtualState.Empty;
                    break;

                case VirtualState.Empty:
                    return;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The parameterless form passes false, which marks the value as assigned.
        /// </summary>
        public void ResetToDefault() => ResetToDefault(preserveAssignments: false);
        /// <summary>
        /// Returns to Unknown and drops the contract and annotations. Assigned is set to true only
        /// when preserveAssignments is false; otherwise it is left as it was.
        /// </summary>
        public void ResetToDefault(bool preserveAssignments)
        {
            State = VirtualState.Unknown;
            if (preserveAssignments == false)
                Assigned = true;
            ContractExpression = null;
            ContractType = ContractType.Undefined;
            _annotations?.Clear();
        }

        /// <summary>
        /// Marks the value impossible. Assigned and the stale Value are left as they were.
        /// </summary>
        public void Clear()
        {
            State = VirtualState.Empty;
            ContractExpression = null;
            ContractType = ContractType.Undefined;
            _annotations?.Clear();
        }

        /// <summary>
        /// A fresh Unknown value with no annotations, linked to this one as its parent.
        /// </summary>
        public BooleanVirtualValue CopyAsDefault() =>
            new() { Parent = this };

        IVirtualValue IVirtualValue.Clone() => Clone(false);
        IVirtualValue IVirtualValue.Clone(bool preserveAssigmnents) => Clone(preserveAssigmnents);

        /// <summary>
        /// Parent must be set after CopyFrom, because CopyFrom overwrites it with the source's own
        /// parent.
        /// </summary>
        public BooleanVirtualValue Clone(bool preserveAssignments = false)
        {
            var tmp = new BooleanVirtualValue();
            tmp.CopyFrom(this, preserveAssignments, true);
            tmp.Parent = this;
            return tmp;
        }

        public void CopyFrom(IVirtualValue other) => CopyFrom(other, false, true);

        /// <summary>
        /// Assigned is copied only with preserveAssignments, so a plain copy keeps the target's
        /// flag. Without preserveAnnotations, the target's existing annotations remain.
        /// </summary>
        public void CopyFrom(IVirtualValue other, bool preserveAssignments, bool preserveAnnotations)
        {
            if (other is not BooleanVirtualValue otherVal)
                throw new ArgumentException($"The value should be of '{nameof(BooleanVirtualValue)}' type.");

            Parent = otherVal.Parent;
            State = otherVal.State;
            Value = otherVal.Value;
            if (preserveAssignments)
                Assigned = otherVal.Assigned;
            ContractExpression = other.ContractExpression;
            ContractType = other.ContractType;
            if (preserveAnnotations)
            {
                _annotations?.Clear();
                if (other.Annotations.Any())
                {
                    _annotations ??= new();
                    _annotations.UnionWith(other.Annotations);
                }
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException if the other value is not boolean.
        /// </summary>
        IVirtualValue IVirtualValue.AndOperator(IVirtualValue other) => this & (BooleanVirtualValue)other;

        /// <summary>
        /// The result's parent is always the left operand.
        /// </summary>
        public static BooleanVirtualValue operator &(BooleanVirtualValue left, BooleanVirtualValue right)
        {
            var result = CalculateAnd(left, right);
            result.Parent = left;
            return result;
        }

        /// <summary>
        /// Intersection of possible values. Empty wins. Unknown with Set(v) gives Set(v) with that
        /// side's contract and annotations. Set(true) &amp; Set(true) gives Set(true) with unioned
        /// annotations, while Set(true) &amp; Set(false) gives Empty.
        /// </summary>
        private static BooleanVirtualValue CalculateAnd(BooleanVirtualValue left, BooleanVirtualValue right)
        {
            if (left.State == VirtualState.Empty || right.State == VirtualState.Empty)
                return new(VirtualState.Empty);

            // Two Unknowns keep the left contract but carry no annotations.
            if (left.State == VirtualState.Unknown && right.State == VirtualState.Unknown)
                return new(VirtualState.Unknown, left.ContractExpression, left.ContractType);

            if (left.State == VirtualState.Set && right.State == VirtualState.Unknown)
                return new(left.Value, left.ContractExpression, left.ContractType, left.Annotations);

            if (left.State == VirtualState.Unknown && right.State == VirtualState.Set)
                return new(right.Value, right.ContractExpression, right.ContractType, right.Annotations);

            if (left.State == VirtualState.Set && right.State == VirtualState.Set)
            {
                if (left.Value == right.Value)
                    return new(left.Value, left.ContractExpression ?? right.ContractExpression, ContainerUtils.GetContractType(left, right),
                               left.Annotations.Union(right.Annotations));

                return new(VirtualState.Empty);
            }

            throw new NotSupportedException();
        }

        IVirtualValue IVirtualValue.OrOperator(IVirtualValue other) => this | (BooleanVirtualValue)other;

        /// <summary>
        /// Unlike &amp;, the result's parent is the right operand.
        /// </summary>
        public static BooleanVirtualValue operator |(BooleanVirtualValue left, BooleanVirtualValue right)
        {
            var result = CalculateOr(left, right);
            result.Parent = right;
            return result;
        }

        /// <summary>
        /// Union of possible values, so Unknown wins even over Empty. Empty with Set(v) gives
        /// Set(v), and Set(true) | Set(false) gives Unknown with no contract or annotations.
        /// </summary>
        private static BooleanVirtualValue CalculateOr(BooleanVirtualValue left, BooleanVirtualValue right)
        {
            if (left.State == VirtualState.Unknown || right.State == VirtualState.Unknown)
                return new(VirtualState.Unknown);

            if (left.State == VirtualState.Empty && right.State == VirtualState.Empty)
                return new(VirtualState.Empty);

            if (left.State == VirtualState.Set && right.State == VirtualState.Empty)
                return new(left.Value, left.ContractExpression, left.ContractType, left.Annotations);

            if (left.State == VirtualState.Empty && right.State == VirtualState.Set)
                return new(right.Value, right.ContractExpression, right.ContractType, right.Annotations);

            if (left.State == VirtualState.Set && right.State == VirtualState.Set)
            {
                if (left.Value == right.Value)
                    return new(left.Value, left.ContractExpression ?? right.ContractExpression, ContainerUtils.GetContractType(left, right),
                               left.Annotations.Union(right.Annotations));

                return new(VirtualState.Unknown);
            }

            throw new NotSupportedException();
        }

        public IVirtualValue NotOperator() => !this;
        /// <summary>
        /// A Set value flips and keeps its contract. Unknown and Empty keep their state and
        /// annotations but lose the contract.
        /// </summary>
        public static BooleanVirtualValue operator !(BooleanVirtualValue other)
        {
            if (other.State == VirtualState.Set)
                return new(!other.Value, other.ContractExpression, other.ContractType, other.Annotations);

            return new(other.State, annotations: other.Annotations);
        }

        public bool PreciseEquals(IVirtualValue other) => Equals(other);

        /// <summary>
        /// Compares State, Value and annotations through AreAnnotationsEqual without utilization
        /// events; Assigned, the contract and Parent are ignored. Any other object, including null,
        /// compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is not BooleanVirtualValue oBool)
                return ReferenceEquals(this, obj);

            return State == oBool.State &&
                   Value == oBool.Value &&
                   AnnotationUtils.AreAnnotationsEqual(_annotations, oBool._annotations);
        }

        /// <summary>
        /// Hashing only State keeps equal values in the same bucket, since Equals requires equal
        /// states.
        /// </summary>
        public override int GetHashCode()
        {
            return State.GetHashCode();
        }

        /// <summary>
        /// A null left side is equal only to null; otherwise this defers to Equals.
        /// </summary>
        public static bool operator ==(BooleanVirtualValue? a, BooleanVirtualValue? b)
            => a is null ? ReferenceEquals(a, b) : a.Equals(b);

        public static bool operator !=(BooleanVirtualValue? a, BooleanVirtualValue? b)
            => a is null ? !ReferenceEquals(a, b) : !a.Equals(b);

        /// <summary>
        /// For example, an assigned Set true value with no contract or annotations prints
        /// "[True](Asgnd)".
        /// </summary>
        public override string ToString()
        {
            string state = State switch
            {
                VirtualState.Empty => "[Empty]",
                VirtualState.Set => $"[{Value.ToString()}]",
                VirtualState.Unknown => "[Unknown]",
                _ => "Incorrect State"
            };

            return
                state +
                (Assigned ? "(Asgnd)" : string.Empty) +
                (ContractExpression is not null ? $"(Ctr:{ContractType.ToString()})" : string.Empty) +
                (Annotations.Any() ? $"({string.Join(",", Annotations.Select(item => item.TypeString))})" : string.Empty);
        }
    }
}
