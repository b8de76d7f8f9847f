/*
 * Enums for preprocessor kinds, trace verbosity, help language and preprocessor options;
 * PreprocessorEnum uses explicit values, with Unknown at -1.
 */
using System.Runtime;
using System.Runtime.CompilerServices;


namespace BelraVex.ObmeRix
{
    public enum PreprocessorEnum
    {
        Unknown = -1,
        VisualCPP = 0,
        Clang = 1,
        VisualCPPAfterClang = 2,
        MicrosoftClang = 4,
        gcc = 5,
        keil5arm = 6,
        iar_arm = 7,
        ClangCL = 8,
        ti_arm_cgt = 9,
        c6000 = 10
    }

    public enum TraceMode
    {
        Off,
        Information,
        Verbose
    }

    public enum IntegratedHelpLanguage
    {
        English,
        Russian
    };
    /// <summary>
    /// Same names and values 0–2 as the first three PreprocessorEnum members.
    /// </summary>
    public enum PreprocessorOptions
    {
        VisualCPP = 0,
        Clang = 1,
        VisualCPPAfterClang = 2
    }
}
