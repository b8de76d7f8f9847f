/*
 * Describes one rule through ISASTRuleInfo: the code, analyzer type, level, CWE id and SAST ids
 * are fixed at construction, and only IsEnabled, which starts as true, can change.
 */
using System.Collections.Generic;


using BelraVex.ObmeRix.CommonTypes;
using EvbenorReportsLibrary.AnalyzerReport.Enums;

namespace BelraVex.ObmeRix.Analyzer.Rules.Base
{
    public class RuleAlias : ISASTRuleInfo
    {
        public string ErrorCode { get; }

        public bool IsEnabled { get; set; } = true;

        public AnalyzerType AnalyzerType { get; }

        public uint Level { get; }

        public uint CWEId { get; }

        public IEnumerable<string> SASTIds { get; }

        public RuleAlias(string errorCode, AnalyzerType analyzerType, uint level,
            uint? cweId = null,
            params string[] sastIds)
        {
            ErrorCode = errorCode;
            AnalyzerType = analyzerType;
            Level = level;
            // An omitted CWE id is stored as 0, and omitted SAST ids give an empty sequence.
            CWEId = cweId ?? 0;
            SASTIds = sastIds;
        }
    }
}
