/*
 * Analyzer modes as bit flags, so several modes can be combined into one value.
 */
namespace BelraVex.ObmeRix.CommonTypes
{
    [System.Flags]
    public enum AnalyzerMode
    {
        Viva64 = 0x1,
        VivaMP = 0x2,
        GA = 0x4,
        OP = 0x8,
        CS = 0x10,
        MISRA = 0x20,
        AUTOSAR = 0x40,
        OWASP = 0x80
    }
}
