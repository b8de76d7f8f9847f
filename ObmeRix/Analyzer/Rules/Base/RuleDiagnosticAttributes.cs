using System;
using EvbenorReportsLibrary.AnalyzerReport.Enums;

namespace BelraVex.ObmeRix.Analyzer.Rules.Base
{
    /// <summary>
    /// The analysis mode a rule's diagnostic is reported in by default; Off: only when enabled.
    /// </summary>
    public enum AnalysisMode
    {
        Off
    }

    /// <summary>
    /// The kind of a rule class (a rule, a problem), on its class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RuleTypeAttribute : Attribute
    {
        public RuleType RuleType { get; }

        public RuleTypeAttribute(RuleType ruleType)
        {
            RuleType = ruleType;
        }
    }

    /// <summary>
    /// The description of a rule's diagnostic, on its class: its group, the resource keys of its
    /// messages and descriptions, its kind, level and default analysis mode.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RuleDiagnosticAttribute : Attribute
    {
        public AnalyzerType Type { get; }
        public string MessageFormat { get; }
        public string MessageFormatVerbose { get; }
        public string ShortDescription { get; }
        public string LongDescription { get; }
        public RuleType DiagnosticType { get; }
        public uint Level { get; }
        public AnalysisMode WarningLevel { get; }

        public RuleDiagnosticAttribute(AnalyzerType type, string messageFormat, string messageFormatVerbose,
            string shortDescription, string longDescription, RuleType diagnosticType, uint level, AnalysisMode warningLevel)
        {
            Type = type;
            MessageFormat = messageFormat;
            MessageFormatVerbose = messageFormatVerbose;
            ShortDescription = shortDescription;
            LongDescription = longDescription;
            DiagnosticType = diagnosticType;
            Level = level;
            WarningLevel = warningLevel;
        }
    }
}
