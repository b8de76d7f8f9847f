/*
 * Adds ExtendedTrim, which strips whitespace and then leading or trailing U+FEFF byte-order-mark
 * characters.
 */
using System;

namespace BelraVex.ObmeRix
{
    internal static class StringExtensions
    {
        public static string ExtendedTrim(this string str)
        {
            return str.Trim().Trim(new[] {'\uFEFF'});
        }
    }
}
