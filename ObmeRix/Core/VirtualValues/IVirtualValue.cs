/*
 * Contract for a value tracked by the analyzer. It holds a state, an optional contract expression
 * with its kind, and a read-only collection of annotations. Values combine through the Or, And and
 * Not operators, each of which returns a new IVirtualValue. They can also be copied, cloned or
 * reset to a default, with an option to keep assignment data. A value can link to a Parent value.
 */
using System.Collections.Generic;

using Microsoft.CodeAnalysis;


namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public interface IVirtualValue
    {
        bool Assigned { get; set; }
        SyntaxNode ContractExpression { get; }
        ContractType ContractType { get; }

        VirtualState State { get; }

        void ResetToDefault(bool preserveAssignments);
        void ResetToDefault();
        void Clear();
        void CopyFrom(IVirtualValue other);
        /// <summary>
        /// This overload lets the caller choose separately whether assignment data and annotations
        /// are copied.
        /// </summary>
        void CopyFrom(IVirtualValue other, bool copyAssignments, bool copyAnnotations);
        bool PreciseEquals(IVirtualValue other);

        IVirtualValue OrOperator(IVirtualValue other);
        IVirtualValue AndOperator(IVirtualValue other);
        IVirtualValue NotOperator();

        /// <summary>
        /// When no kind is passed, the contract kind is Explicit.
        /// </summary>
        void SetContract(
            SyntaxNode contractExpression, 
            ContractType contractType = ContractType.Explicit);

        void AppendOrigin(SyntaxNode originatingNode, OriginType originType);
        void AppendAnnotations(IEnumerable<IVariableAnnotation> annotations);
        void AppendUtilizationEvent(SyntaxNode newOriginatingNode, VariableAnnotation<UtilizationEventType> oldAnnotation);
        void AppendUtilizationEvent(VariableAnnotation<UtilizationEventType> annotation);
        void ExcludeConstant(IVirtualValue constant);

        IReadOnlyCollection<IVariableAnnotation> Annotations { get; }
        void MergeUtilizationAnnotations(IVirtualValue other);

        IVirtualValue Clone();

        /// <summary>
        /// T must be an enum type, which the constraint enforces at compile time.
        /// </summary>
        void RemoveAnnotations<T>(T type) where T : System.Enum;

        IVirtualValue Clone(bool preserveAssignments);

        IVirtualValue Parent { get; set; }

        bool IsDefault { get; }
    }
}
