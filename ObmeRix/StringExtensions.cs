using System;
using System.Security.Cryptography;
using System.Text;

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

        /// <summary>
        /// The MD5 hash of the string's UTF-8 bytes in lowercase hex: a name for a mutex or a
        /// registry value that stands for the string (e.g. a file path).
        /// </summary>
        public static string GetMD5(this string str)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
                var builder = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                    builder.Append(b.ToString("x2"));
                return builder.ToString();
            }
        }
    }
}
