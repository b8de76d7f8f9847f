/*
 * Treats two analysis tasks as equal when their source file paths match under the supplied string
 * comparer, and hashes the same path with that comparer so hash-based collections agree with
 * Equals.
 */
using System.Collections.Generic;

namespace BelraVex.ObmeRix
{
    public class AnalysisTaskEqualityComparer : IEqualityComparer<IAnalysisTask>
    {
        public IEqualityComparer<string> Comparer { get; }

        public AnalysisTaskEqualityComparer(IEqualityComparer<string> comparer)
        {
            Comparer = comparer;
        }

        public bool Equals(IAnalysisTask x, IAnalysisTask y)
        {
            // Reference equality catches the same instance and two nulls before the one-sided null
            // check below.
            if (x == y)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            return Comparer.Equals(x.SourceFilePath, y.SourceFilePath);
        }

        public int GetHashCode(IAnalysisTask obj)
        {
            return Comparer.GetHashCode(obj.SourceFilePath);
        }
    }
}
