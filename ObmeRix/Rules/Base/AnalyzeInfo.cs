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
        V3022_StatementA_should_be_checked_for_statementB_on_null,
        V3022_StatementA_fails_to_check_condition_statementB_on_null,
        /// <summary>
        /// A case that is not analyzed: nothing is reported for it.
        /// </summary>
        NotAnalize,
    }
}
