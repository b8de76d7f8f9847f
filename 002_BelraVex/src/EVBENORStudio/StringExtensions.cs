using System;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// String extensions for internal usage
    /// </summary>
    internal static class StringExtensions
    {
        /// <summary>
        /// Trim string and remove BOM symbol if exists
        /// </summary>
        /// <param name="str">String for trimming</param>
        public static string ExtendedTrim(this string str)
        {
            return str.Trim().Trim('\uFEFF');
        }
    }
}
