/*
 * Bit flags naming kinds of sanitization, one bit each, so several can be combined; None is the
 * empty set.
 */
using System;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    [Flags]
    public enum SanitizationType
    {
        None = 0,
        SQLI = 1 << 0,
        PathTraversal = 1 << 1,
        XSS = 1 << 2,
        Unspecified = 1 << 3,
        InsecureDeserialization = 1 << 4,
        SSRF = 1 << 5,
        LDAPI = 1 << 6,
        OpenRedirect = 1 << 7,
        ConfigurationAttack = 1 << 8,
        ReDos = 1 << 9,
        NoSQLInjection = 1 << 10,
        ZipSlip = 1 << 11,
        FormatStringInjection = 1 << 12,

        /// <summary>
        /// Full combines only the first eight flags; ConfigurationAttack, ReDos, NoSQLInjection,
        /// ZipSlip and FormatStringInjection are not part of it.
        /// </summary>
        Full = SQLI | PathTraversal | XSS | Unspecified | InsecureDeserialization | SSRF | LDAPI | OpenRedirect
    }
}
