/*
 * Supplies the SSRF-specific pieces of a taint rule to TaintRuleBase. These are the message
 * formats for direct, interprocedural and property reports, the SSRFTarget utilization event, the
 * annotation flags that mark an argument or property as a target, and the sanitization kind that
 * clears a value. The base class drives the analysis and calls these overrides. This class adds
 * one exception, which lets parameter sources short-circuit the pre-report checks.
 */
using System.Collections.Generic;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Rules.Base;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public sealed class V5618CSharpRule : TaintRuleBase, ISASTRuleInfo
    {
        /// <summary>
        /// Expression-bodied, so each access builds a new array holding the two OWASP ids.
        /// </summary>
        public IEnumerable<string> SASTIds
            => new[] 
            { 
                AnalysisResults.GetOWASPId(5, 2, 6), 
                AnalysisResults.GetOWASPId(12, 6, 1)
            };

        public override string ErrorCode => "V5618";

        public override uint Level => 1;

        public override uint CWEId => 918;

        public override AnalyzerType AnalyzerType => AnalyzerType.OWASP;

        /// <summary>
        /// Ignores all its arguments and returns the fixed CWEId, so every report of this rule
        /// carries the same CWE number.
        /// </summary>
        protected override uint GetCWEId(
            ExpressionSyntax infector,
            SemanticModelAdapter model,
            (SyntaxNode innerNode, SyntaxNode infectionSource, int argIndex) interprocInfo = default,
            ExpressionSyntax previousInfector = null) => CWEId;

        protected override TaintRuleBase.MessageInfo CreateBasicMessageInfo(string infectorStr, uint cwe)
            => new TaintRuleBase.MessageInfo(messageFormat: AnalyzerResources.V5618Message,
                                             verboseMessageFormat: AnalyzerResources.V5618MessageVerbose,
                                             infectorStr);

        /// <summary>
        /// Format arguments are passed as kind word, index string, then infector text, so the
        /// resource formats are filled in that order.
        /// </summary>
        protected override TaintRuleBase.MessageInfo CreateInterproceduralMessageInfoWithInfector(
            string methodKindStr, string indexNumberAsString, string infectorStr, uint cweId) 
            => new TaintRuleBase.MessageInfo(messageFormat: AnalyzerResources.V5618MessageInterprocedural,
                                             verboseMessageFormat: AnalyzerResources.V5618MessageInterproceduralVerbose,
                                             methodKindStr, indexNumberAsString, infectorStr);

        /// <summary>
        /// Without an infector, the short interprocedural format is used for both texts and
        /// receives only the kind word and index.
        /// </summary>
        protected override TaintRuleBase.MessageInfo CreateInterproceduralMessageInfoWithoutInfector(
            string methodKindStr, string indexNumberAsString, uint cweId) 
            => new TaintRuleBase.MessageInfo(messageFormat: AnalyzerResources.V5618MessageInterprocedural,
                                             verboseMessageFormat: AnalyzerResources.V5618MessageInterprocedural,
                                             methodKindStr, indexNumberAsString);

        protected override TaintRuleBase.MessageInfo CreateInterproceduralPropertyMessageInfoWithInfector(
            ExpressionSyntax property, string infectorStr) 
            => new TaintRuleBase.MessageInfo(messageFormat: AnalyzerResources.V5618MessageInterproceduralProperty,
                                             verboseMessageFormat: AnalyzerResources.V5618MessageInterproceduralPropertyVerbose,
                                             infectorStr);

        /// <summary>
        /// Only the short format is given, with no verbose format and no arguments.
        /// </summary>
        protected override TaintRuleBase.MessageInfo CreateInterproceduralPropertyMessageInfoWithoutInfector(
            ExpressionSyntax property) 
            => new TaintRuleBase.MessageInfo(messageFormat: AnalyzerResources.V5618MessageInterproceduralProperty);

        protected override UtilizationEventType GetAttackTargetUtilizationEventType() =>
            UtilizationEventType.SSRFTarget;

        protected override string GetDefaultMessage(uint cweId) =>
            AnalyzerResources.V5618Message;

        protected override string GetFormatMessageForVariable(uint cweId) =>
            AnalyzerResources.V5618MessageVariableVerbose;

        protected override bool IsArgAttackTarget(CSharpMethodArgumentAnnotation annotation) =>
            annotation.SSRFTarget;

        protected override bool IsPropertyAttackTarget(CSharpPropertyAnnotation annotation) =>
            annotation.SSRFTarget;

        /// <summary>
        /// A value counts as sanitized only when it is marked sanitized for SSRF; other
        /// sanitization kinds do not clear it.
        /// </summary>
        protected override bool IsValueSanitized(TaintAnnotation annotation) =>
            annotation.IsSanitized(SanitizationType.SSRF);

        protected override bool CheckExceptionsBeforeAppendError(
            ExpressionSyntax infector,
            SyntaxNode infectionSource,
            SemanticModelAdapter model,
            VisitInfoContainer container,
            AnalysisResults results,
            (SyntaxNode innerNode, SyntaxNode infectionSource, int argIndex) interprocInfo)
        {
            // A parameter as the infection source returns true at once, before any base check
            // runs; every other source defers to the base implementation with unchanged arguments.
            if (infectionSource.IsKind(SyntaxKind.Parameter))
                return true;

            return base.CheckExceptionsBeforeAppendError(
                infector, infectionSource, model, container,
                results, interprocInfo);
        }
    }
}
