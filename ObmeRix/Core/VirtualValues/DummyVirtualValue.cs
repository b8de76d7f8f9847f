using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    /// <summary>
    /// The value of an expression whose type the evaluator does not track (neither integer, boolean,
    /// string nor reference): nothing is known of it, so every operator gives another unknown value.
    /// It still carries what all values carry: the assignment flag, the contract and the annotations.
    /// </summary>
    public class DummyVirtualValue : IVirtualValue
    {
        private HashSet<IVariableAnnotation> _annotations;

        public bool Assigned { get; set; }

        public SyntaxNode ContractExpression { get; private set; }

        public ContractType ContractType { get; private set; }

        public VirtualState State { get; private set; } = VirtualState.Unknown;

        public IVirtualValue Parent { get; set; }

        public IReadOnlyCollection<IVariableAnnotation> Annotations =>
            (IReadOnlyCollection<IVariableAnnotation>)_annotations ?? Array.Empty<IVariableAnnotation>();

        public bool IsDefault =>
            State == VirtualState.Unknown && !Assigned && ContractExpression is null
            && (_annotations is null || _annotations.Count == 0);

        public void ResetToDefault() => ResetToDefault(false);

        public void ResetToDefault(bool preserveAssignments)
        {
            State = VirtualState.Unknown;
            if (!preserveAssignments)
                Assigned = true;
        }

        public void Clear()
        {
            State = VirtualState.Empty;
            ContractExpression = null;
            ContractType = ContractType.Undefined;
        }

        public void CopyFrom(IVirtualValue other) => CopyFrom(other, false, true);

        public void CopyFrom(IVirtualValue other, bool copyAssignments, bool copyAnnotations)
        {
            State = other.State;
            Parent = other.Parent;
            ContractExpression = other.ContractExpression;
            ContractType = other.ContractType;
            if (copyAssignments)
                Assigned = other.Assigned;
            if (copyAnnotations)
                _annotations = other.Annotations.Count > 0 ? new HashSet<IVariableAnnotation>(other.Annotations) : null;
        }

        /// <summary>
        /// Two unknown values are never known to be the same value: only the same object is.
        /// </summary>
        public bool PreciseEquals(IVirtualValue other) => ReferenceEquals(this, other);

        public IVirtualValue OrOperator(IVirtualValue other) => new DummyVirtualValue();

        public IVirtualValue AndOperator(IVirtualValue other) => new DummyVirtualValue();

        public IVirtualValue NotOperator() => new DummyVirtualValue();

        public void SetContract(SyntaxNode contractExpression, ContractType contractType = ContractType.Explicit)
        {
            ContractExpression = contractExpression;
            if (contractExpression is null)
                ContractType = ContractType.Undefined;
            else if (ContainerUtils.CanOverrideContractType(ContractType, contractType))
                ContractType = contractType;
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
            _annotations ??= new HashSet<IVariableAnnotation>();
            _annotations.Add(new VariableAnnotation<OriginType>(originType, originatingNode, originatingNode, null));
        }

        public void AppendUtilizationEvent(SyntaxNode newOriginatingNode, VariableAnnotation<UtilizationEventType> oldAnnotation)
        {
            _annotations ??= new HashSet<IVariableAnnotation>();
            AnnotationUtils.AppendUtilizationEvent(_annotations, newOriginatingNode, oldAnnotation);
        }

        public void AppendUtilizationEvent(VariableAnnotation<UtilizationEventType> annotation)
        {
            _annotations ??= new HashSet<IVariableAnnotation>();
            _annotations.Add(annotation);
        }

        /// <summary>
        /// Nothing is known of the value, so there is no constant to take out of it.
        /// </summary>
        public void ExcludeConstant(IVirtualValue constant)
        {
        }

        public void MergeUtilizationAnnotations(IVirtualValue other)
        {
            foreach (var annotation in other.Annotations.OfType<VariableAnnotation<UtilizationEventType>>())
            {
                _annotations ??= new HashSet<IVariableAnnotation>();
                _annotations.Add(annotation);
            }
        }

        public void RemoveAnnotations<T>(T type) where T : Enum
        {
            if (_annotations is not null)
                AnnotationUtils.RemoveAnnotations(_annotations, type);
        }

        IVirtualValue IVirtualValue.Clone() => Clone();

        IVirtualValue IVirtualValue.Clone(bool preserveAssignments) => Clone(preserveAssignments);

        public DummyVirtualValue Clone() => Clone(true);

        /// <summary>
        /// A new value that knows nothing, as this one (the contract and annotations are not kept).
        /// </summary>
        public DummyVirtualValue CopyAsDefault() => new DummyVirtualValue();

        public DummyVirtualValue Clone(bool preserveAssignments)
        {
            var clone = new DummyVirtualValue();
            clone.CopyFrom(this, preserveAssignments, true);
            return clone;
        }
    }
}
