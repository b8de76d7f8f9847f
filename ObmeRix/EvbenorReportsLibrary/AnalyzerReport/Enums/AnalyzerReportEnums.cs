namespace EvbenorReportsLibrary.AnalyzerReport.Enums
{
    /// <summary>
    /// The analyzer group of a warning. The numbers are the values of the report's "Analyzer" column
    /// that the report window's analyzer filter compares with (-1 for the window's own rows).
    /// </summary>
    public enum AnalyzerType
    {
        Transient = -1,
        Unknown = 0,
        [BelraVex.ObmeRix.CommonTypes.PVSConfigGroup("64")] Viva64 = 1,
        VivaMP = 2,
        [BelraVex.ObmeRix.CommonTypes.PVSConfigGroup("GA")] General = 4,
        [BelraVex.ObmeRix.CommonTypes.PVSConfigGroup("OP")] Optimization = 5,
        [BelraVex.ObmeRix.CommonTypes.PVSConfigGroup("CS")] CustomerSpecific = 6,
        [BelraVex.ObmeRix.CommonTypes.PVSConfigGroup("MISRA")] MISRA = 7,
        [BelraVex.ObmeRix.CommonTypes.PVSConfigGroup("AUTOSAR")] AUTOSAR = 8,
        [BelraVex.ObmeRix.CommonTypes.PVSConfigGroup("OWASP")] OWASP = 9,

        Predefined = 10,
        Custom = 11,
        Common = 12,
        UserAnnotations = 13,

        // The C# analyzer's rule groups.
        CSharp = 20,
        Csharp = CSharp,
        GeneralAnalysis = 21,
        InterproceduralAnalysis = 22,
        Unity = 23,
        Cpp = 24,
        All = 25,
        UtilizationX64 = 26,
        SecurityTaint = 27,
        PrivateRule = 28,
        NoSQLInjection = 29,
        Cs_TaintedData = 30,
        Core = 31,
        Cloud = 32,
        ApplicationLogic = 33,
        ObmeRix = 34,

        // The C++ analysis groups of the rules configuration (//-V::GA), named on both names of a value.
        [BelraVex.ObmeRix.CommonTypes.PVSConfigGroup("GA")] Ga = General,
        [BelraVex.ObmeRix.CommonTypes.PVSConfigGroup("OP")] OP = Optimization,
        [BelraVex.ObmeRix.CommonTypes.PVSConfigGroup("64")] X64 = Viva64,
        [BelraVex.ObmeRix.CommonTypes.PVSConfigGroup("CS")] Cs = CustomerSpecific,
        [BelraVex.ObmeRix.CommonTypes.PVSConfigGroup("MISRA")] Misra = MISRA,
    }

    /// <summary>
    /// The language of a rule; the values are the flag bits of CommonTypes.AnalyzerLanguage.
    /// </summary>
    [System.Flags]
    public enum AnalyzerLanguage
    {
        Unknown = 1,
        CCpp = 2,
        Cpp = CCpp,
        cpp = CCpp,
        Cs = 4,
        CSharp = Cs,
        Java = 8,
        Undefined = CCpp | Cs | Java
    }

    /// <summary>
    /// How a warning was retired (suppressed): not at all, or by a suppress base.
    /// </summary>
    public enum RetiredMark
    {
        None = 0,
        Base = 1
    }

    public enum RuleType
    {
        Rule,
        ProblemMajor
    }
}
