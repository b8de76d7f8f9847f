/*
 * Flag enums for the languages an analyzer covers and for its diagnostic modes; each member is a
 * distinct bit, so values combine with |.
 */
using System;
using System.Web;
using System.Runtime.InteropServices.ComTypes;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace BelraVex.ObmeRix.CommonTypes
{
    [Flags]
    public enum AnalyzerLanguage
    {
        Unknown = 1,
        CCpp = 2,
        Cs = 4,
        Java = 8,
        /// <summary>
        /// This is 2 | 4 | 8 = 14; Unknown (1) is not included.
        /// </summary>
        Undefined = CCpp | Cs | Java
    }

    [Flags]
    public enum AnalyzerMode
    {
        Garsanor = 1,
        VivaMP = 2,
        GA = 4,
        OP = 8,
        CS = 16,
        MISRA = 32,
        AUTOSAR = 64,
        OWASP = 128,
    }
}
