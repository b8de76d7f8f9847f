/*
 * Hands out ids from one shared counter; Interlocked.Increment gives concurrent callers distinct
 * values, starting at 1.
 */
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using System.Threading;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    internal static class VirtualValueHashEvaluator
    {
        private static volatile int hash;

        public static int GetNextHash()
        {
            return Interlocked.Increment(ref hash);
        }
    }
}
