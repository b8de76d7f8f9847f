/*
 * Adapts the taint analysis of its base class to report cross-site scripting sinks as V5610 with
 * CWE 79. The base class runs the analysis and calls the overrides here. The attack-target
 * predicates pick which method arguments and properties are sinks, and the sanitization check
 * picks which tainted values are harmless. The message factories supply V5610 text for each kind
 * of finding, and the rule keeps no state of its own.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Rules.Base;
using OWASP = BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System.Collections.Generic;
using BelraVex.ObmeRix.Analyzer.Core;
using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public sealed class V5610CSharpRule :
        TaintRuleBase,
        OWASP::ISASTRuleInfo
    {
        private const uint _defaultLevel = 1;
        private const uint _cweID = 79;
        public override string ErrorCode => "V5610";
        public override uint Level => _defaultLevel;
        public override uint CWEId => _cweID;
        public override AnalyzerType AnalyzerType => AnalyzerType.OWASP;

        /// <summary>
        /// The list holds one entry, the OWASP identifier built from the three numbers passed to
        /// GetOWASPId.
        /// </summary>
        public IEnumerable<string> SASTIds { get; } = new[] { AnalysisResults.GetOWASPId(5, 3, 3) };

        /// <summary>
        /// The infector, model and interprocedural details are ignored, so every finding carries
        /// CWE 79 whatever its source.
        /// </summary>
        protected override uint GetCWEId(ExpressionSyntax infector, SemanticModelAdapter model, (SyntaxNode innerNode, SyntaxNode infectionSource, int argIndex) interprocInfo = default, ExpressionSyntax previousInfector = null)
        {
            return CWEId;
        }

        /// <summary>
        /// GetDefaultMessage ignores its cwe argument, so the short text is always V5610Message;
        /// infectorStr is passed as the format argument.
        /// </summary>
        protected override MessageInfo CreateBasicMessageInfo(string infectorStr, uint cwe)
        {
            return new MessageInfo(
                  GetDefaultMessage(cwe),
                  AnalyzerResources.V5610MessageVerbose,
                  infectorStr);
        }

        protected override string GetFormatMessageForVariable(uint cweId)
        {
            return AnalyzerResources.V5610MessageVariableVerbose;
        }

        protected override string GetDefaultMessage(uint cweId)
        {
            return AnalyzerResources.V5610Message;
        }

        protected override MessageInfo CreateInterproceduralMessageInfoWithInfector(string methodKindStr, string indexNumberAsString, string infectorStr, uint cwe)
        {
            return new MessageInfo(
                   AnalyzerResources.V5610MessageInterprocedural,
                   AnalyzerResources.V5610MessageInterproceduralVerbose,
                   methodKindStr, indexNumberAsString, infectorStr);
        }

        /// <summary>
        /// With no infector to show, one interprocedural resource serves as both the short and the
        /// verbose text.
        /// </summary>
        protected override MessageInfo CreateInterproceduralMessageInfoWithoutInfector(string methodKindStr, string indexNumberAsString, uint cwe)
        {
            return new MessageInfo(
                   AnalyzerResources.V5610MessageInterprocedural,
                   AnalyzerResources.V5610MessageInterprocedural,
                   methodKindStr, indexNumberAsString);
        }

        protected override MessageInfo CreateInterproceduralPropertyMessageInfoWithInfector(ExpressionSyntax property, string infectorStr)
        {
            return new MessageInfo(
                AnalyzerResources.V5610MessageInterproceduralProperty,
                AnalyzerResources.V5610MessageInterproceduralPropertyVerbose,
                infectorStr);
        }

        /// <summary>
        /// Only a short message is given, and neither the property nor an infector is formatted
        /// into it.
        /// </summary>
        protected override MessageInfo CreateInterproceduralPropertyMessageInfoWithoutInfector(ExpressionSyntax property)
        {
            return new MessageInfo(
                AnalyzerResources.V5610MessageInterproceduralProperty);
        }

        protected override UtilizationEventType GetAttackTargetUtilizationEventType() => UtilizationEventType.XSSInjectionTarget;
        protected override bool IsArgAttackTarget(CSharpMethodArgumentAnnotation annotation) => annotation.XssInjectionTarget;
        protected override bool IsPropertyAttackTarget(CSharpPropertyAnnotation annotation) => annotation.XSSInjectionTarget;
        /// <summary>
        /// A value also counts as cleaned when marked with an unspecified sanitization, so a
        /// generic sanitizer suppresses the warning too.
        /// </summary>
        protected override bool IsValueSanitized(TaintAnnotation annotation) =>
            annotation.IsSanitized(SanitizationType.XSS) || annotation.IsSanitized(SanitizationType.Unspecified);
    }
}
