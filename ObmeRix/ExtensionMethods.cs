/*
 * Clamps a comparable value into min to max: 15.Clamp(0, 10) gives 10, and -3 gives 0.
 */
namespace BelraVex.ObmeRix
{
    using System;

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
