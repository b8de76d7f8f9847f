/*
 * Extension methods that tell whether a sequence has more than a given number of elements,
 * optionally counting only elements of a given type, and that stop as soon as that count is
 * exceeded.
 */
using System.Collections;
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Core.Utils
{
    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Only elements that are CriteriaType are counted, and null elements never match; a
        /// negative number returns true at the first match, and an empty list returns false.
        /// </summary>
        public static bool CountOfTypeLargerThan<BaseType, CriteriaType>(this List<BaseType> list, int number)
        {
            var counter = 0;
            foreach (var element in list)
            {
                if (element is CriteriaType)
                {
                    counter++;
                    if (counter > number)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Example: with three elements and number 2 it returns true on the third element; with
        /// number 3 it walks all three and returns false.
        /// </summary>
        public static bool CountLargerThan(this IEnumerable enumerable, int number)
        {
            var counter = 0;
            foreach (var element in enumerable)
            {
                counter++;
                if (counter > number)
                    return true;
            }
            return false;
        }

        public static bool CountOfTypeLargerThan<CriteriaType>(this IEnumerable enumerable, int number)
        {
            var counter = 0;
            foreach (var element in enumerable)
            {
                if (element is CriteriaType)
                {
                    counter++;
                    if (counter > number)
                        return true;
                }
            }
            return false;
        }
    }
}
