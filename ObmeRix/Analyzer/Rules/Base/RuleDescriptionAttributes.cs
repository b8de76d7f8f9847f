using System;
using EvbenorReportsLibrary.AnalyzerReport.Enums;

namespace BelraVex.ObmeRix.Analyzer.Rules.Base
{
    /// <summary>
    /// The levels a rule's description attribute names (1 the highest).
    /// </summary>
    public static class DiagnosticLevel
    {
        public enum Level
        {
            Level1 = 1,
            Level2 = 2,
            Level3 = 3
        }
    }

    /// <summary>
    /// The error code of a C# rule, on its class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CSharpRuleNameAttribute : Attribute
    {
        public string ErrorCode { get; }

        public CSharpRuleNameAttribute(string errorCode)
        {
            ErrorCode = errorCode;
        }
    }

    /// <summary>
    /// The analyzer group of a rule, on its class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RuleAnalyzerTypeAttribute : Attribute
    {
        public AnalyzerType AnalyzerType { get; }

        public RuleAnalyzerTypeAttribute(AnalyzerType analyzerType)
        {
            AnalyzerType = analyzerType;
        }
    }

    /// <summary>
    /// The level of a rule, on its class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class LevelAttribute : Attribute
    {
        public DiagnosticLevel.Level Level { get; }

        public LevelAttribute(DiagnosticLevel.Level level)
        {
            Level = level;
        }
    }
}
