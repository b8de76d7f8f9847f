/*
 * Equality comparer for lists of virtual variables; the constructor is private, so callers use the
 * shared Instance. Two lists are equal when they have the same length and, at each index, either
 * both entries are dummy variables or they share the same syntax node object and have equal
 * values.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class VirtualVariableComparer : IEqualityComparer<IList<IVirtualVariable>>
    {
        private VirtualVariableComparer()
        {
        }
        public bool Equals(IList<IVirtualVariable> x, IList<IVirtualVariable> y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            if (x.Count != y.Count)
            {
                return false;
            }

            for (var i = 0; i < x.Count; i++)
            {
                var variableLeft = x[i];
                var variableRight = y[i];

                if (variableLeft is DummyVariable && variableRight is DummyVariable)
                {
                    continue;
                }

                // Nodes are compared by reference, so two separate nodes with identical text never
                // match, and list order matters, unlike VirtualValuesContainer.Equals.
                if (!ReferenceEquals(variableLeft.GetNode(), variableRight.GetNode()))
                {
                    return false;
                }

                if (!variableLeft.GetValue().Equals(variableRight.GetValue()))
                {
                    return false;
                }
            }

            return true;
        }

        public int GetHashCode(IList<IVirtualVariable> obj)
        {
            // XOR of the element hashes, since the int accumulator hashes to itself.
            return obj.Aggregate(0, (accum, next) => accum.GetHashCode() ^ next.GetHashCode());
        }

        public static VirtualVariableComparer Instance = new VirtualVariableComparer();
    }
}
