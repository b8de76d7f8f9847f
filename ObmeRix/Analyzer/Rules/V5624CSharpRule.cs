/*
 * Configures the shared taint analysis for configuration attacks (CWE 15) by flagging tainted data
 * that reaches an argument or property annotated as a configuration attack target. Besides the
 * usual constants, message builders based on resources and a sanitization check, it reports
 * through its own AppendError. It adds one exception: when the infection source is a parameter
 * declaration, CheckExceptionsBeforeAppendError returns true before the base checks run. SASTIds
 * is empty, so no OWASP identifier is attached.
 */
using System;
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Rules.Base;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public sealed class V5624CSharpRule : TaintRuleBase, ISASTRuleInfo
    {
        /// <summary>
        /// An empty array rather than null, so callers that enumerate the IDs simply get no items
        /// for this rule.
        /// </summary>
        public IEnumerable<string> SASTIds => Array.Empty<String>();
        public override string ErrorCode => "V5624";
        public override uint Level => 1;
        public override uint CWEId => 15;
        public override AnalyzerType AnalyzerType => AnalyzerType.OWASP;
        /// <summary>
        /// CWE 15 is returned for every finding, whatever the infector or interprocedural data.
        /// </summary>
        protected override uint GetCWEId(ExpressionSyntax infector, SemanticModelAdapter model, (SyntaxNode innerNode, SyntaxNode infectionSource, int argIndex) interprocInfo = default, ExpressionSyntax previousInfector = null)
        {
            return CWEId;
        }

        /// <summary>
        /// Passes both message texts and the verbose format string, along with the level, the CWE
        /// and the positions, to the results object in one call, with this rule as the reporter.
        /// </summary>
        protected override void AppendError(MessageInfo messageInfo, uint level, uint cwe, IEnumerable<SourceFilePosition> positions, AnalysisResults results)
        {
            results.AppendError(this, positions, messageInfo.Message, messageInfo.VerboseMessage, level, cwe, messageInfo.VerboseMessageFormat);
        }

        /// <summary>
        /// The infector's text is the only format argument of the basic messages.
        /// </summary>
        protected override TaintRuleBase.MessageInfo CreateBasicMessageInfo(string infectorStr, uint cweId)
        {
            return new TaintRuleBase.MessageInfo(
                AnalyzerResources.V5624Message,
                AnalyzerResources.V5624MessageVerbose,
                infectorStr
                );
        }

        protected override TaintRuleBase.MessageInfo CreateInterproceduralMessageInfoWithInfector(string methodKindStr, string indexNumberAsString, string infectorStr, uint cweId)
        {
            return new TaintRuleBase.MessageInfo(
                AnalyzerResources.V5624MessageInterprocedural,
                AnalyzerResources.V5624MessageInterproceduralVerbose,
                methodKindStr,
                indexNumberAsString,
                infectorStr
                );
        }

        /// <summary>
        /// Without an infector, the short interprocedural resource serves as both the message and
        /// its verbose slot, formatted with the method kind and argument position.
        /// </summary>
        protected override TaintRuleBase.MessageInfo CreateInterproceduralMessageInfoWithoutInfector(string methodKindStr, string indexNumberAsString, uint cweId)
        {
            return new TaintRuleBase.MessageInfo(
                AnalyzerResources.V5624MessageInterprocedural,
                AnalyzerResources.V5624MessageInterprocedural,
                methodKindStr,
                indexNumberAsString
                );
        }

        protected override TaintRuleBase.MessageInfo CreateInterproceduralPropertyMessageInfoWithInfector(ExpressionSyntax property, string infectorStr)
        {
            return new TaintRuleBase.MessageInfo(
                AnalyzerResources.V5624MessageInterproceduralProperty,
                AnalyzerResources.V5624MessageInterproceduralPropertyVerbose,
                infectorStr
                );
        }

        /// <summary>
        /// Only the short property resource is passed, with no verbose text or arguments.
        /// </summary>
        protected override TaintRuleBase.MessageInfo CreateInterproceduralPropertyMessageInfoWithoutInfector(ExpressionSyntax property)
        {
            return new TaintRuleBase.MessageInfo(
                AnalyzerResources.V5624MessageInterproceduralProperty
                );
        }

        /// <summary>
        /// Sinks found by this rule are tagged with the configuration-attack event type.
        /// </summary>
        protected override UtilizationEventType GetAttackTargetUtilizationEventType()
        {
            return UtilizationEventType.ConfigurationAttackTarget;
        }

        protected override string GetDefaultMessage(uint cweId)
        {
            return AnalyzerResources.V5624Message;
        }

        protected override string GetFormatMessageForVariable(uint cweId)
        {
            return AnalyzerResources.V5624MessageVariableVerbose;
        }

        /// <summary>
        /// Both the argument check and the property check read a flag named
        /// ConfigurationAttackTarget from their respective annotations.
        /// </summary>
        protected override bool IsArgAttackTarget(CSharpMethodArgumentAnnotation annotation)
        {
            return annotation.ConfigurationAttackTarget;
        }

        protected override bool IsPropertyAttackTarget(CSharpPropertyAnnotation annotation)
        {
            return annotation.ConfigurationAttackTarget;
        }

        /// <summary>
        /// Sanitization for configuration attacks or of the Unspecified kind is each enough on its
        /// own to clear a value.
        /// </summary>
        protected override bool IsValueSanitized(TaintAnnotation annotation)
        {
            return annotation.IsSanitized(SanitizationType.ConfigurationAttack) ||
                   annotation.IsSanitized(SanitizationType.Unspecified);
        }

        /// <summary>
        /// The parameter test runs first and short-circuits. For a parameter source the method
        /// returns true without calling the base, so none of the inherited checks run and none of
        /// their effects on the container or results happen. Any other source kind, such as a
        /// variable declarator, goes through the base implementation unchanged.
        /// </summary>
        protected override bool CheckExceptionsBeforeAppendError(ExpressionSyntax infector, SyntaxNode infectionSource, SemanticModelAdapter model, VisitInfoContainer container, AnalysisResults results, (SyntaxNode innerNode, SyntaxNode infectionSource, int argIndex) interprocInfo)
        {
            if (infectionSource.IsKind(SyntaxKind.Parameter))
                return true;
            return base.CheckExceptionsBeforeAppendError(infector, infectionSource, model, container, results, interprocInfo);
        }
    }
}
