/*
 * Merges contract information when two virtual values are combined, and offers an identity
 * comparer and a walk up a value's Parent chain. GetContractTypeAndExpressionOR chooses which
 * side's contract survives and falls back on GetContractType when neither side decides it.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Core.VirtualValues;
using System.Linq;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    internal static class ContainerUtils
    {
        /// <summary>
        /// When one side is Nonexplicit, the other side wins. When both sides are Set and null or
        /// potentially null, Invocation beats Explicit and left beats right. When only one side is,
        /// that side wins. Otherwise the type comes from GetContractType and the expression is the
        /// left one, or the right one when the left is null.
        /// </summary>
        public static (ContractType, SyntaxNode) GetContractTypeAndExpressionOR(ReferenceVirtualValue left, ReferenceVirtualValue right)
        {
            if ((left.ContractType == ContractType.Nonexplicit) || (right.ContractType == ContractType.Nonexplicit))
            {
                // If both sides are Nonexplicit, the left pair is returned unchanged.
                if (right.ContractType == ContractType.Nonexplicit)
                    return (left.ContractType, left.ContractExpression);
                else
                    return (right.ContractType, right.ContractExpression);
            }

            if (left.isNullOrPotentialNull && left.State == VirtualState.Set && right.isNullOrPotentialNull && right.State == VirtualState.Set)
            {
                if (left.ContractType == ContractType.Invocation)
                    return (ContractType.Invocation, left.ContractExpression);
                else if (right.ContractType == ContractType.Invocation)
                    return (ContractType.Invocation, right.ContractExpression);
                else if (left.ContractType == ContractType.Explicit)
                    return (ContractType.Explicit, left.ContractExpression);
                else if (right.ContractType == ContractType.Explicit)
                    return (ContractType.Explicit, right.ContractExpression);
            }
            else if (left.isNullOrPotentialNull && left.State == VirtualState.Set || right.isNullOrPotentialNull && right.State == VirtualState.Set)
            {
                if (left.isNullOrPotentialNull && left.State == VirtualState.Set)
                    return (left.ContractType, left.ContractExpression);
                else
                    return (right.ContractType, right.ContractExpression);
            }


            // Neither side is Nonexplicit here, so GetContractType returns left's type. This line
            // is also reached when both sides are Set and nullish but neither is Invocation or
            // Explicit.
            return (ContainerUtils.GetContractType(left, right), left.ContractExpression ?? right.ContractExpression);
        }

        /// <summary>
        /// Left wins unless it is Nonexplicit. For example, (Nonexplicit, Invocation) gives
        /// Invocation, and (Nonexplicit, Nonexplicit) gives Explicit.
        /// </summary>
        public static ContractType GetContractType(IVirtualValue left, IVirtualValue right)
        {
            if (left.ContractType == ContractType.Nonexplicit)
            {
                if (right.ContractType == ContractType.Nonexplicit)
                    return ContractType.Explicit;
                return right.ContractType;
            }
            return left.ContractType;
        }

        public static bool CanOverrideContractType(ContractType from, ContractType to)
        {
            // The only refused change is Invocation to Explicit; every other pair is allowed,
            // including a type to itself.
            if (from == ContractType.Invocation && to == ContractType.Explicit)
                return false;

            return true;
        }

        /// <summary>
        /// Compares values by identity, for sets and maps of the value objects themselves (a
        /// value's own Equals compares what it holds).
        /// </summary>
        public static readonly System.Collections.Generic.IEqualityComparer<IVirtualValue> ValueReferenceComparer = new ReferenceComparer();

        private sealed class ReferenceComparer : System.Collections.Generic.IEqualityComparer<IVirtualValue>
        {
            public bool Equals(IVirtualValue x, IVirtualValue y) => ReferenceEquals(x, y);

            /// <summary>
            /// RuntimeHelpers.GetHashCode ignores any GetHashCode override, which matches the
            /// ReferenceEquals test above.
            /// </summary>
            public int GetHashCode(IVirtualValue obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }

        /// <summary>
        /// Whether the value or one of the values it was made from knows something.
        /// </summary>
        public static bool HasNonDefaultValueInParentChain(IVirtualValue value)
        {
            // Checks the value itself first, then each Parent in turn; a null value gives false.
            for (var current = value; current != null; current = current.Parent)
            {
                if (!current.IsDefault)
                    return true;
            }
            return false;
        }
    }
}
