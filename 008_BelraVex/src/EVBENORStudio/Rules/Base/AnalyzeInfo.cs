namespace BelraVex.ObmeRix.Rules.Base
{
    internal enum AnalyzeInfo
    {
        /// <summary>
        /// NoError is first, so default(AnalyzeInfo) is NoError.
        /// </summary>
        NoError,
        GeneralCase,
        ZeroInRangeCase,
        InterProcMethod,
        InterProcProp,
    }
}
