/*
 * Adapts TaintRuleBase to LDAP injection. It names the LDAPInjectionTarget utilization event,
 * treats arguments flagged LDAPITarget and properties flagged LdapInjectionTaget as targets, and
 * provides the V5620 message formats. The base class does the taint tracking and reporting,
 * calling back into these overrides for formats, target tests and the sanitization test.
 */
using System.Collections.Generic;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.CommonTypes;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Rules.Base;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public sealed class V5620CSharpRule : TaintRuleBase, ISASTRuleInfo
    {
        /// <summary>
        /// Built anew on each access, holding one OWASP id.
        /// </summary>
        public IEnumerable<string> SASTIds
            => new[] { AnalysisResults.GetOWASPId(5, 3, 7) };

        public override string ErrorCode => "V5620";

        public override uint Level => 1;

        public override uint CWEId => 90;

        public override AnalyzerType AnalyzerType => AnalyzerType.OWASP;

        /// <summary>
        /// Returns the fixed CWEId whatever the infector, model or interprocedural details.
        /// </summary>
        protected override uint GetCWEId(
            ExpressionSyntax infector,
            SemanticModelAdapter model,
            (SyntaxNode innerNode, SyntaxNode infectionSource, int argIndex) interprocInfo = default,
            ExpressionSyntax previousInfector = null) => CWEId;

        /// <summary>
        /// Direct reports fill both formats with the infector text alone.
        /// </summary>
        protected override TaintRuleBase.MessageInfo CreateBasicMessageInfo(string infectorStr, uint cwe)
            => new TaintRuleBase.MessageInfo(messageFormat: AnalyzerResources.V5620Message,
                                             verboseMessageFormat: AnalyzerResources.V5620MessageVerbose,
                                             infectorStr);

        protected override string GetFormatMessageForVariable(uint cweId)
            => AnalyzerResources.V5620MessageVariableVerbose;

        protected override string GetDefaultMessage(uint cweId) =>
            AnalyzerResources.V5620Message;

        /// <summary>
        /// Fills the formats with the kind word, index string and infector text, in that order.
        /// </summary>
        protected override TaintRuleBase.MessageInfo CreateInterproceduralMessageInfoWithInfector(
            string methodKindStr, string indexNumberAsString, string infectorStr, uint cwe)
            => new TaintRuleBase.MessageInfo(messageFormat: AnalyzerResources.V5620MessageInterprocedural,
                                             verboseMessageFormat: AnalyzerResources.V5620MessageInterproceduralVerbose,
                                             methodKindStr, indexNumberAsString, infectorStr);

        /// <summary>
        /// The short interprocedural format also serves as the verbose one when no infector text is
        /// known.
        /// </summary>
        protected override TaintRuleBase.MessageInfo CreateInterproceduralMessageInfoWithoutInfector(
            string methodKindStr, string indexNumberAsString, uint cwe)
            => new TaintRuleBase.MessageInfo(messageFormat: AnalyzerResources.V5620MessageInterprocedural,
                                             verboseMessageFormat: AnalyzerResources.V5620MessageInterprocedural,
                                             methodKindStr, indexNumberAsString);

        protected override TaintRuleBase.MessageInfo CreateInterproceduralPropertyMessageInfoWithInfector(
            ExpressionSyntax property, string infectorStr)
            => new TaintRuleBase.MessageInfo(messageFormat: AnalyzerResources.V5620MessageInterproceduralProperty,
                                             verboseMessageFormat: AnalyzerResources.V5620MessageInterproceduralPropertyVerbose,
                                             infectorStr);

        /// <summary>
        /// Only the short property format is given, with no verbose text and no arguments.
        /// </summary>
        protected override TaintRuleBase.MessageInfo CreateInterproceduralPropertyMessageInfoWithoutInfector(
            ExpressionSyntax property)
            => new TaintRuleBase.MessageInfo(messageFormat: AnalyzerResources.V5620MessageInterproceduralProperty);

        protected override UtilizationEventType GetAttackTargetUtilizationEventType() => 
            UtilizationEventType.LDAPInjectionTarget;

        /// <summary>
        /// Argument and property targets are read from differently named flags, LDAPITarget and
        /// LdapInjectionTaget.
        /// </summary>
        protected override bool IsArgAttackTarget(CSharpMethodArgumentAnnotation annotation) => 
            annotation.LDAPITarget;

        protected override bool IsPropertyAttackTarget(CSharpPropertyAnnotation annotation) =>
            annotation.LdapInjectionTaget;

        /// <summary>
        /// Either an LDAP-specific or an Unspecified sanitization marks the value as sanitized, so
        /// one of the two is enough.
        /// </summary>
        protected override bool IsValueSanitized(TaintAnnotation annotation) =>
            annotation.IsSanitized(SanitizationType.LDAPI)
            || annotation.IsSanitized(SanitizationType.Unspecified);
    }
}
