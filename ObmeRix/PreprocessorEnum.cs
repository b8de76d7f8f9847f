/*
 * Preprocessor codes with explicit values. Unknown is -1 and no member has the value 3, so an int
 * cast can produce an unnamed value.
 */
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
        c6000 = 10,
    }
}
