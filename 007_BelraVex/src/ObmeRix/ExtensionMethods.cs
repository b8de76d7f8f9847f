/*
 * Adds a generic Clamp extension: a value below min returns min, a value above max returns max,
 * and anything else returns itself.
 */
using System;

namespace BelraVex.ObmeRix
{
    public static class ExtensionMethods
    {
        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            if (val.CompareTo(min) < 0) return min;
            else if (val.CompareTo(max) > 0) return max;
            else return val;
        }
    }
}
