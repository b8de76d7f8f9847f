namespace BelraVex.ObmeRix
{
    /// <summary>
    /// Mirrors a subset of PreprocessorEnum, so the numeric values stay equal.
    /// </summary>
    public enum PreprocessorOptions
    {
        VisualCPP = PreprocessorEnum.VisualCPP,
        Clang = PreprocessorEnum.Clang,
        VisualCPPAfterClang = PreprocessorEnum.VisualCPPAfterClang,
    }
}
