/*
 * Reuses three PreprocessorEnum values by cast, so int conversion between the two enums keeps
 * meaning.
 */
namespace BelraVex.ObmeRix
{
    public enum PreprocessorOptions
    {
        VisualCPP = (int)PreprocessorEnum.VisualCPP,
        Clang = (int)PreprocessorEnum.Clang,
        VisualCPPAfterClang = (int)PreprocessorEnum.VisualCPPAfterClang,
    }
}
