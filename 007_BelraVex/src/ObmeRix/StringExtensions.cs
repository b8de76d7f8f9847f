/*
 * Removes surrounding whitespace, then U+FEFF characters, from both ends of a string.
 */
namespace BelraVex.ObmeRix
{
    internal static class StringExtensions
    {
        public static string ExtendedTrim(this string str)
        {
            return str.Trim().Trim('\uFEFF');
        }
    }
}
