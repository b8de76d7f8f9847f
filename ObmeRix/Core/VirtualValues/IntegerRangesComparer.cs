/*
 * Orders integer ranges by Low alone, so ranges that share a Low compare equal whatever else
 * differs.
 */
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public class IntegerRangesComparer : IComparer<IntegerRange>
    {
        public int Compare(IntegerRange x, IntegerRange y)
        {
            if (x.Low == y.Low)
            {
                return 0;
            }

            // Lows differ here, so not-less means x sorts after y.
            if (!(x.Low < y.Low))
            {
                return 1;
            }

            return -1;
        }
    }
}
