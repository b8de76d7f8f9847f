/*
 * Equality comparer for pairs of a virtual-value list and an optional member-containing value. The
 * constructor is private, so callers use the shared Instance. Two pairs are equal when their
 * member parts match and their value lists match position by position. The static
 * VirtualValuesEquals does the list part and can also be called on its own.
 */
using System.Collections.Generic;
using System.Linq;
using BelraVex.ObmeRix.Analyzer.Core;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class VirtualValuesComparer : IEqualityComparer<(IList<IVirtualValue> VirtualValues, MemberContainingValue MembersValues)>
    {
        private VirtualValuesComparer()
        {
        }

        public bool Equals(
            (IList<IVirtualValue> VirtualValues, MemberContainingValue MembersValues) x,
            (IList<IVirtualValue> VirtualValues, MemberContainingValue MembersValues) y)
        {
            bool membersEquals;
            // A missing or empty member part matches only a part of the same kind: both null, or
            // both present with MembersCount 0. One null and one empty fails this test, because
            // null?.MembersCount is null and not 0, and the next branch returns false.
            if ((x.MembersValues is null && y.MembersValues is null)
                || (x.MembersValues?.MembersCount == 0 && y.MembersValues?.MembersCount == 0))
            {
                membersEquals = true;
            }
            else if (x.MembersValues is null || y.MembersValues is null)
            {
                return false;
            }
            else
            {
                membersEquals = x.MembersValues.MembersEquals(y.MembersValues);
            }

            return membersEquals && VirtualValuesEquals(x.VirtualValues, y.VirtualValues);
        }

        public static bool VirtualValuesEquals(IList<IVirtualValue> x, IList<IVirtualValue> y)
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
                var valueLeft = x[i];
                var valueRight = y[i];

                // Two dummy values at the same index count as a match without calling Equals.
                if (valueLeft is DummyVirtualValue && valueRight is DummyVirtualValue)
                {
                    continue;
                }

                if (!valueLeft.Equals(valueRight))
                {
                    return false;
                }
            }

            return true;
        }

        public int GetHashCode((IList<IVirtualValue> VirtualValues, MemberContainingValue MembersValues) obj)
        {
            var membersHashCode = obj.MembersValues?.GetHashCode() ?? 0;
            // The hash is the XOR of the element hashes, because the int accumulator hashes to
            // itself. Example: values hashing 5 and 3 give 6.
            var valuesHashCode = obj.VirtualValues!.Aggregate(0, (accum, next) => accum.GetHashCode() ^ next.GetHashCode());

            return membersHashCode ^ valuesHashCode;
        }

        public static VirtualValuesComparer Instance = new VirtualValuesComparer();
    }
}
