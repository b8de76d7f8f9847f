/*
 * Reports whether a value equals its type's default. Null counts as default, and a value type is
 * compared with a freshly created zero instance such as 0 or false.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    internal static class ObjectExtensions
    {
        public static bool IsEqualsDefault<T>(this T val)
        {
            if (val == null)
            {
                return true;
            }

            var t = val.GetType();
            return val.Equals(t.IsValueType ? Activator.CreateInstance(t) : default(object));
        }
    }
}
