/*
 * Configures the shared taint analysis to report XPath injection: tainted data reaching an
 * argument or property annotated as an XPath injection target. The class supplies constants and
 * small hooks and leaves the rest to TaintRuleBase. These are the error code, level 1, CWE 643,
 * the OWASP identifier, message builders based on resources, the utilization event type and the
 * sanitization check.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Rules.Base;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V5622CSharpRule : TaintRuleBase, ISASTRuleInfo
    {
        // Improper Neutralization of Special Elements used in an XPath Query ('XPath Injection') (5.3.10)
        public IEnumerable<string> SASTIds => new[] { AnalysisResults.GetOWASPId(5, 3, 10) };
        public override string ErrorCode => "V5622";
        public override uint Level => 1;
        public override uint CWEId => 643;
        public override AnalyzerType AnalyzerType => AnalyzerType.OWASP;

        /// <summary>
        /// The basic message pairs the short and verbose resource texts and passes the infector's
        /// text as the only format argument.
        /// </summary>
        protected override TaintRuleBase.MessageInfo CreateBasicMessageInfo(string infectorStr, uint cweId)
        {
            return new TaintRuleBase.MessageInfo(
                AnalyzerResources.V5622Message,
                AnalyzerResources.V5622MessageVerbose,
                infectorStr
                );
        }

        protected override TaintRuleBase.MessageInfo CreateInterproceduralMessageInfoWithInfector(string methodKindStr, string indexNumberAsString, string infectorStr, uint cweId)
        {
            return new TaintRuleBase.MessageInfo(
                    AnalyzerResources.V5622MessageInterprocedural,
                    AnalyzerResources.V5622MessageInterproceduralVerbose,
                    methodKindStr,
                    indexNumberAsString,
                    infectorStr
                );
        }

        /// <summary>
        /// With no infector to show, the non-verbose interprocedural text fills both the message
        /// and the verbose slot. Only the method kind and the argument position are passed as
        /// arguments.
        /// </summary>
        protected override TaintRuleBase.MessageInfo CreateInterproceduralMessageInfoWithoutInfector(string methodKindStr, string indexNumberAsString, uint cweId)
        {
            return new TaintRuleBase.MessageInfo(
                AnalyzerResources.V5622MessageInterprocedural,
                AnalyzerResources.V5622MessageInterprocedural,
                methodKindStr,
                indexNumberAsString
                );
        }

        protected override TaintRuleBase.MessageInfo CreateInterproceduralPropertyMessageInfoWithInfector(ExpressionSyntax property, string infectorStr)
        {
            return new TaintRuleBase.MessageInfo(
                AnalyzerResources.V5622MessageInterproceduralProperty,
                AnalyzerResources.V5622MessageInterproceduralPropertyVerbose,
                infectorStr
                );
        }
        /// <summary>
        /// Only the short property message is passed here, with no verbose text and no arguments.
        /// The property expression is not used, as in the overload above.
        /// </summary>
        protected override TaintRuleBase.MessageInfo CreateInterproceduralPropertyMessageInfoWithoutInfector(ExpressionSyntax property)
        {
            return new TaintRuleBase.MessageInfo(
                AnalyzerResources.V5622MessageInterproceduralProperty
                );
        }

        protected override UtilizationEventType GetAttackTargetUtilizationEventType()
        {
            return UtilizationEventType.XPathInjectionTarget;
        }

        /// <summary>
        /// Every finding of this rule reports CWE 643 regardless of the infector, model or
        /// interprocedural context.
        /// </summary>
        protected override uint GetCWEId(ExpressionSyntax infector, SemanticModelAdapter model, (SyntaxNode innerNode, SyntaxNode infectionSource, int argIndex) interprocInfo = default, ExpressionSyntax previousInfector = null)
        {
            return CWEId;
        }
        protected override string GetDefaultMessage(uint cweId)
        {
            return AnalyzerResources.V5622Message;
        }

        protected override string GetFormatMessageForVariable(uint cweId)
        {
            return AnalyzerResources.V5622MessageVariableVerbose;
        }

        /// <summary>
        /// An argument counts as a sink only when its annotation carries the XPath injection flag;
        /// the property check below reads the same flag from property annotations.
        /// </summary>
        protected override bool IsArgAttackTarget(CSharpMethodArgumentAnnotation annotation)
        {
            return annotation.XPathInjectionTarget;
        }

        protected override bool IsPropertyAttackTarget(CSharpPropertyAnnotation annotation)
        {
            return annotation.XPathInjectionTarget;
        }

        /// <summary>
        /// Only the Unspecified sanitization kind clears a value here, so data marked as sanitized
        /// for some other kind alone does not satisfy this check.
        /// </summary>
        protected override bool IsValueSanitized(TaintAnnotation annotation)
        {
            return annotation.IsSanitized(SanitizationType.Unspecified);
        }
    }
}
