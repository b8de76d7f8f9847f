/*
 * Maps a diagnostic code such as "V501" to an analyzer category and a source language, using fixed
 * inclusive numeric ranges declared as constants. The string overload with the out parameter does
 * all the work. The other three overloads either drop the language or format an int with ToString
 * and pass it on, so 501 and "V501" give the same result. Beside it sits a small attribute that
 * tags a field with a single group name.
 */
using System;

namespace BelraVex.ObmeRix.CommonTypes
{
    /// <summary>
    /// Allowed only on fields, and only once per field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    class PVSConfigGroupAttribute : Attribute
    {
        public string GroupName { get; private set; }

        public PVSConfigGroupAttribute(string groupName)
        {
            this.GroupName = groupName;
        }
    }

    public static class AnalyzerTypeUtils
    {
        /// <summary>
        /// Bounds are inclusive and are checked in the order listed here; 4000–4999 and everything
        /// above 6499 fall in no range.
        /// </summary>
        public const int Viva64_CCpp_ErrorCode_Begin = 100;
        public const int Viva64_CCpp_ErrorCode_End = 499;

        public const int General_CCpp_Low_ErrorCode_Begin = 500;
        public const int General_CCpp_Low_ErrorCode_End = 799;

        public const int Optimization_CCpp_ErrorCode_Begin = 800;
        public const int Optimization_CCpp_ErrorCode_End = 999;

        public const int General_CCpp_High_ErrorCode_Begin = 1000;
        public const int General_CCpp_High_ErrorCode_End = 1999;

        public const int CustomerSpecific_CCpp_ErrorCode_Begin = 2000;
        public const int CustomerSpecific_CCpp_ErrorCode_End = 2499;

        public const int MISRA_CCpp_ErrorCode_Begin = 2500;
        public const int MISRA_CCpp_ErrorCode_End = 2999;

        public const int General_Cs_ErrorCode_Begin = 3000;
        public const int General_Cs_ErrorCode_End = 3499;

        public const int AUTOSAR_CCpp_ErrorCode_Begin = 3500;
        public const int AUTOSAR_CCpp_ErrorCode_End = 3999;

        public const int OWASP_CCpp_ErrorCode_Begin = 5000;
        public const int OWASP_CCpp_ErrorCode_End = 5299;

        public const int OWASP_Java_ErrorCode_Begin = 5300;
        public const int OWASP_Java_ErrorCode_End = 5599;

        public const int OWASP_Cs_ErrorCode_Begin = 5600;
        public const int OWASP_Cs_ErrorCode_End = 5999;

        public const int General_Java_ErrorCode_Begin = 6000;
        public const int General_Java_ErrorCode_End = 6499;

        /// <summary>
        /// vivaCode must not be null, because TrimStart is called on it. Language starts as Unknown
        /// and keeps that value on any path that does not set it.
        /// </summary>
        public static AnalyzerType GetAnalyzerType(string vivaCode, out AnalyzerLanguage language)
        {
            language = AnalyzerLanguage.Unknown;
            // Strips every leading 'V', not just one, so "V501" and "VV501" both become "501". A
            // lowercase 'v' is kept and makes parsing fail.
            var code = vivaCode.TrimStart(new char[] { 'V' });
            int numCode = -1;
            // int.TryParse accepts a leading sign and surrounding whitespace, so "V-5" parses to
            // -5, which then matches no range and returns Unknown with language Unknown.
            if (!int.TryParse(code, out numCode))
            {
                // This is the only non-numeric code recognised; its language is Undefined, which
                // is distinct from the Unknown returned for an unrecognised code.
                if (code == "External")
                {
                    language = AnalyzerLanguage.Undefined;
                    return AnalyzerType.General;
                }
            }
            else
            {
                // Example: "V3080" parses to 3080, fails every earlier range including MISRA at
                // 2500–2999, and lands in 3000–3499, giving General with language Cs.
                if (numCode >= Viva64_CCpp_ErrorCode_Begin && numCode <= Viva64_CCpp_ErrorCode_End)
                {
                    language = AnalyzerLanguage.CCpp;
                    return AnalyzerType.Viva64;
                }
                else if (numCode >= General_CCpp_Low_ErrorCode_Begin && numCode <= General_CCpp_Low_ErrorCode_End)
                {
                    language = AnalyzerLanguage.CCpp;
                    return AnalyzerType.General;
                }
                else if (numCode >= Optimization_CCpp_ErrorCode_Begin && numCode <= Optimization_CCpp_ErrorCode_End)
                {
                    language = AnalyzerLanguage.CCpp;
                    return AnalyzerType.Optimization;
                }
                else if (numCode >= General_CCpp_High_ErrorCode_Begin && numCode <= General_CCpp_High_ErrorCode_End)
                {
                    // General C/C++ codes are split around the optimization block, so both 500–799
                    // and 1000–1999 give General.
                    language = AnalyzerLanguage.CCpp;
                    return AnalyzerType.General;
                }
                else if (numCode >= CustomerSpecific_CCpp_ErrorCode_Begin && numCode <= CustomerSpecific_CCpp_ErrorCode_End)
                {
                    language = AnalyzerLanguage.CCpp;
                    return AnalyzerType.CustomerSpecific;
                }
                else if (numCode >= MISRA_CCpp_ErrorCode_Begin && numCode <= MISRA_CCpp_ErrorCode_End)
                {
                    language = AnalyzerLanguage.CCpp;
                    return AnalyzerType.MISRA;
                }
                else if (numCode >= General_Cs_ErrorCode_Begin && numCode <= General_Cs_ErrorCode_End)
                {
                    language = AnalyzerLanguage.Cs;
                    return AnalyzerType.General;
                }
                else if (numCode >= AUTOSAR_CCpp_ErrorCode_Begin && numCode <= AUTOSAR_CCpp_ErrorCode_End)
                {
                    language = AnalyzerLanguage.CCpp;
                    return AnalyzerType.AUTOSAR;
                }
                else if (numCode >= OWASP_CCpp_ErrorCode_Begin && numCode <= OWASP_CCpp_ErrorCode_End)
                {
                    language = AnalyzerLanguage.CCpp;
                    return AnalyzerType.OWASP;
                }
                else if (numCode >= OWASP_Java_ErrorCode_Begin && numCode <= OWASP_Java_ErrorCode_End)
                {
                    language = AnalyzerLanguage.Java;
                    return AnalyzerType.OWASP;
                }
                else if (numCode >= OWASP_Cs_ErrorCode_Begin && numCode <= OWASP_Cs_ErrorCode_End)
                {
                    language = AnalyzerLanguage.Cs;
                    return AnalyzerType.OWASP;
                }
                else if (numCode >= General_Java_ErrorCode_Begin && numCode <= General_Java_ErrorCode_End)
                {
                    language = AnalyzerLanguage.Java;
                    return AnalyzerType.General;
                }
                else if (numCode >= 1 && numCode <= 50)
                {
                    // Codes 1–50 count as C/C++; only 4 maps to a known type, and the rest return
                    // Unknown.
                    language = AnalyzerLanguage.CCpp;
                    if (numCode == 4)
                        return AnalyzerType.Viva64;
                    else
                        return AnalyzerType.Unknown;
                }
                else if (numCode == 51 || numCode == 52)
                {
                    // 51 and 52 are C# codes with no category.
                    language = AnalyzerLanguage.Cs;
                    return AnalyzerType.Unknown;
                }
                else if (numCode >= 0 && numCode < Viva64_CCpp_ErrorCode_Begin)
                {
                    // Only 0 and 53–99 reach this branch, since every lower match has already
                    // returned; such codes get Undefined language.
                    language = AnalyzerLanguage.Undefined;
                    return AnalyzerType.Unknown;
                }
            }
            // Reached for unparsable strings other than "External", for negative numbers, and for
            // numbers in the gaps 4000–4999 or above 6499; language stays Unknown.
            return AnalyzerType.Unknown;
        }

        public static AnalyzerType GetAnalyzerType(string vivaCode)
        {
            AnalyzerLanguage language;
            return GetAnalyzerType(vivaCode, out language);
        }

        public static AnalyzerType GetAnalyzerType(int code, out AnalyzerLanguage language)
        {
            // An int formatted this way has no 'V' to strip, so it always takes the numeric path,
            // while a negative int falls through to Unknown.
            return GetAnalyzerType(code.ToString(), out language);
        }

        public static AnalyzerType GetAnalyzerType(int code)
        {
            AnalyzerLanguage language;
            return GetAnalyzerType(code.ToString(), out language);
        }
    }
}
