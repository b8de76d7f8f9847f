/*
 * Lazily yields the first element for each key in source order, using the key type's default
 * equality; for example, keys [1, 2, 1] yield elements one and two.
 */
using System.Collections.Generic;

namespace BelraVex.ObmeRix.CommonTypes
{
    public static class EnumarableExtensions
    {
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
            this IEnumerable<TSource> source,
            System.Func<TSource, TKey> keySelector
        )
        {
            var seenKeys = new HashSet<TKey>();
            foreach(var element in source)
            {
                var key = keySelector(element);
                if(seenKeys.Add(key))
                    yield return element;
            }
        }
    }
}
