namespace BelraVex.ObmeRix.Analyzer.Rules.Base
{
    /// <summary>
    /// The certainty levels a rule reports at, as the report's Level column holds them.
    /// </summary>
    public enum WarningLevel : uint
    {
        High = 1,
        Medium = 2,
        Low = 3
    }
}
