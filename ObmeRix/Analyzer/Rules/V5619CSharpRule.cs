/*
 * Configures TaintRuleBase for values that reach log messages. It supplies the UsedForLogMessage
 * utilization event, the MessageForLog flags on argument and property annotations, and the V5619
 * message formats for direct, interprocedural and property reports. Unlike the SSRF and LDAP rules
 * here, a value is cleared only by the Unspecified sanitization kind. The pre-report checks are
 * left entirely to the base class.
 */
using System.Collections.Generic;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Rules.Base;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V5619CSharpRule : TaintRuleBase, ISingleErrorCodeRule, ISASTRuleInfo
    {
        public override string ErrorCode => "V5619";

        public override uint Level => 1;

        public override uint CWEId => 117;

        public override AnalyzerType AnalyzerType => AnalyzerType.OWASP;

        /// <summary>
        /// A new one-element array is created on each access.
        /// </summary>
        public IEnumerable<string> SASTIds
            => new[] { AnalysisResults.GetOWASPId(7, 3, 1) };

        protected override TaintRuleBase.MessageInfo CreateBasicMessageInfo(string infectorStr, uint cweId) 
            => new TaintRuleBase.MessageInfo(messageFormat: AnalyzerResources.V5619Message,
                                             verboseMessageFormat: AnalyzerResources.V5619MessageVerbose,
                                             infectorStr);

        /// <summary>
        /// The kind word, index string and infector text fill the formats in that order.
        /// </summary>
        protected override TaintRuleBase.MessageInfo CreateInterproceduralMessageInfoWithInfector(
            string methodKindStr, string indexNumberAsString, string infectorStr, uint cweId) 
            => new TaintRuleBase.MessageInfo(messageFormat: AnalyzerResources.V5619MessageInterprocedural,
                                             verboseMessageFormat: AnalyzerResources.V5619MessageInterproceduralVerbose,
                                             methodKindStr, indexNumberAsString, infectorStr);

        /// <summary>
        /// With no infector, the short interprocedural format is reused as the verbose format,
        /// filled with only the kind word and index.
        /// </summary>
        protected override TaintRuleBase.MessageInfo CreateInterproceduralMessageInfoWithoutInfector(
            string methodKindStr, string indexNumberAsString, uint cweId) 
            => new TaintRuleBase.MessageInfo(messageFormat: AnalyzerResources.V5619MessageInterprocedural,
                                             verboseMessageFormat: AnalyzerResources.V5619MessageInterprocedural,
                                             methodKindStr, indexNumberAsString);

        protected override TaintRuleBase.MessageInfo CreateInterproceduralPropertyMessageInfoWithInfector(
            ExpressionSyntax property, string infectorStr) 
            => new TaintRuleBase.MessageInfo(messageFormat: AnalyzerResources.V5619MessageInterproceduralProperty,
                                             verboseMessageFormat: AnalyzerResources.V5619MessageInterproceduralPropertyVerbose,
                                             infectorStr);

        /// <summary>
        /// Property reports without an infector get only the short format.
        /// </summary>
        protected override TaintRuleBase.MessageInfo CreateInterproceduralPropertyMessageInfoWithoutInfector(
            ExpressionSyntax property) 
            => new TaintRuleBase.MessageInfo(messageFormat: AnalyzerResources.V5619MessageInterproceduralProperty);

        protected override UtilizationEventType GetAttackTargetUtilizationEventType() =>
            UtilizationEventType.UsedForLogMessage;

        /// <summary>
        /// Every parameter is ignored; the result is always the fixed CWEId.
        /// </summary>
        protected override uint GetCWEId(
            ExpressionSyntax infector,
            SemanticModelAdapter model,
            (SyntaxNode innerNode, SyntaxNode infectionSource, int argIndex) interprocInfo = default,
            ExpressionSyntax previousInfector = null) => CWEId;

        protected override string GetDefaultMessage(uint cweId) =>
            AnalyzerResources.V5619Message;

        protected override string GetFormatMessageForVariable(uint cweId) =>
            AnalyzerResources.V5619MessageVariableVerbose;

        /// <summary>
        /// An argument is an attack target when its annotation has MessageForLog set; properties
        /// use the same flag.
        /// </summary>
        protected override bool IsArgAttackTarget(CSharpMethodArgumentAnnotation annotation) =>
            annotation.MessageForLog;

        protected override bool IsPropertyAttackTarget(CSharpPropertyAnnotation annotation) =>
            annotation.MessageForLog;

        /// <summary>
        /// Only the Unspecified sanitization kind counts, so a value sanitized for some specific
        /// kind alone stays tainted for this rule.
        /// </summary>
        protected override bool IsValueSanitized(TaintAnnotation annotation) =>
            annotation.IsSanitized(SanitizationType.Unspecified);
    }
}
