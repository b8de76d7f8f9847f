/*
 * Configures the shared taint analysis to report unvalidated redirects: tainted data reaching an
 * argument or property annotated as an open-redirect target. It fixes the error code, level 1, CWE
 * 601 and the OWASP identifier, and it builds its messages from V5623 resource strings. It also
 * overrides AppendError so that the verbose format travels with each report.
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
    public sealed class V5623CSharpRule : TaintRuleBase, ISASTRuleInfo
    {
        // Unvalidated Redirects and Forwards  (5.1.5)
        public IEnumerable<string> SASTIds => new[] { AnalysisResults.GetOWASPId(5, 1, 5) };
        public override string ErrorCode => "V5623";
        public override uint Level => 1;
        public override uint CWEId => 601;
        public override AnalyzerType AnalyzerType => AnalyzerType.OWASP;
        /// <summary>
        /// CWE 601 is returned for every finding; none of the parameters affect it.
        /// </summary>
        protected override uint GetCWEId(ExpressionSyntax infector, SemanticModelAdapter model, (SyntaxNode innerNode, SyntaxNode infectionSource, int argIndex) interprocInfo = default, ExpressionSyntax previousInfector = null)
        {
            return CWEId;
        }

        /// <summary>
        /// Forwards the rule itself, the source positions, both message texts, the level, the CWE
        /// and the verbose format string to the results object in a single call, so every report
        /// from this rule carries VerboseMessageFormat.
        /// </summary>
        protected override void AppendError(MessageInfo messageInfo, uint level, uint cwe, IEnumerable<SourceFilePosition> positions, AnalysisResults results)
        {
            results.AppendError(this, positions, messageInfo.Message, messageInfo.VerboseMessage, level, cwe, messageInfo.VerboseMessageFormat);
        }

        /// <summary>
        /// The infector's text is the single format argument for both the short and the verbose
        /// basic message.
        /// </summary>
        protected override TaintRuleBase.MessageInfo CreateBasicMessageInfo(string infectorStr, uint cweId)
        {
            return new TaintRuleBase.MessageInfo(
                AnalyzerResources.V5623Message,
                AnalyzerResources.V5623MessageVerbose,
                infectorStr
                );
        }

        /// <summary>
        /// Method kind, argument position and infector text are passed as format arguments in that
        /// order.
        /// </summary>
        protected override TaintRuleBase.MessageInfo CreateInterproceduralMessageInfoWithInfector(string methodKindStr, string indexNumberAsString, string infectorStr, uint cweId)
        {
            return new TaintRuleBase.MessageInfo(
                    AnalyzerResources.V5623MessageInterprocedural,
                    AnalyzerResources.V5623MessageInterproceduralVerbose,
                    methodKindStr,
                    indexNumberAsString,
                    infectorStr
                );
        }

        /// <summary>
        /// Because there is no infector, the short interprocedural text fills both message slots,
        /// and only the method kind and position are supplied.
        /// </summary>
        protected override TaintRuleBase.MessageInfo CreateInterproceduralMessageInfoWithoutInfector(string methodKindStr, string indexNumberAsString, uint cweId)
        {
            return new TaintRuleBase.MessageInfo(
                AnalyzerResources.V5623MessageInterprocedural,
                AnalyzerResources.V5623MessageInterprocedural,
                methodKindStr,
                indexNumberAsString
                );
        }

        protected override TaintRuleBase.MessageInfo CreateInterproceduralPropertyMessageInfoWithInfector(ExpressionSyntax property, string infectorStr)
        {
            return new TaintRuleBase.MessageInfo(
                AnalyzerResources.V5623MessageInterproceduralProperty,
                AnalyzerResources.V5623MessageInterproceduralPropertyVerbose,
                infectorStr
                );
        }

        /// <summary>
        /// Only the short property text is used, with no verbose variant and no arguments.
        /// </summary>
        protected override TaintRuleBase.MessageInfo CreateInterproceduralPropertyMessageInfoWithoutInfector(ExpressionSyntax property)
        {
            return new TaintRuleBase.MessageInfo(
                AnalyzerResources.V5623MessageInterproceduralProperty
                );
        }

        /// <summary>
        /// Tags this rule's sinks with the open-redirect event type.
        /// </summary>
        protected override UtilizationEventType GetAttackTargetUtilizationEventType()
        {
            return UtilizationEventType.OpenRedirectTarget;
        }

        protected override string GetDefaultMessage(uint cweId)
        {
            return AnalyzerResources.V5623Message;
        }

        protected override string GetFormatMessageForVariable(uint cweId)
        {
            return AnalyzerResources.V5623MessageVariableVerbose;
        }

        /// <summary>
        /// Arguments are sinks only when annotated as open-redirect targets; the property check
        /// below uses the OpenRedirectTaget flag of the property annotation.
        /// </summary>
        protected override bool IsArgAttackTarget(CSharpMethodArgumentAnnotation annotation)
        {
            return annotation.OpenRedirectTarget;
        }

        protected override bool IsPropertyAttackTarget(CSharpPropertyAnnotation annotation)
        {
            return annotation.OpenRedirectTaget;
        }

        /// <summary>
        /// A value counts as cleared if it was sanitized either specifically for open redirects or
        /// with the Unspecified kind; either one is enough.
        /// </summary>
        protected override bool IsValueSanitized(TaintAnnotation annotation)
        {
            return annotation.IsSanitized(SanitizationType.OpenRedirect) ||
                annotation.IsSanitized(SanitizationType.Unspecified);
        }
    }
}
