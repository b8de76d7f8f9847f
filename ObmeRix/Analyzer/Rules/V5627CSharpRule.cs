/*
 * Configures a taint-tracking rule for NoSQL injection on top of TaintRuleBase by overriding its
 * hooks. Arguments and properties annotated as NoSQL injection targets are the sinks. Values
 * sanitized either without a stated kind or specifically against NoSQL injection count as
 * sanitized. The remaining overrides choose the message resources, the CWE number, and how an
 * error is appended with the "SEC-TAINT" metric. CheckExceptionsBeforeAppendError adds one
 * condition ahead of the base checks.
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

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V5627CSharpRule : 
        TaintRuleBase,
        ISASTRuleInfo
    {
        /// <summary>
        /// One OWASP id is built from the three numbers passed to GetOWASPId.
        /// </summary>
        public IEnumerable<string> SASTIds => new string[] { AnalysisResults.GetOWASPId(5, 3, 4),};

        public override string ErrorCode => "V5627";

        public override uint Level => 1;

        public override uint CWEId => 943;

        public override AnalyzerType AnalyzerType => AnalyzerType.NoSQLInjection;

        protected override bool CheckExceptionsBeforeAppendError(
            ExpressionSyntax infector,
            SyntaxNode infectionSource,
            SemanticModelAdapter model,
            VisitInfoContainer container,
            AnalysisResults results,
            (SyntaxNode innerNode, SyntaxNode infectionSource, int argIndex) interprocInfo)
        {
            // The conditional access gives null when no type symbol is found. Null is not
            // System_String, so a parameter of unknown type also takes the early return.
            var type = model.GetTypeSymbol(infectionSource)?.SpecialType;
            // Returns true without consulting the base checks when the source is a parameter of
            // any type other than string. For a string parameter or any other kind of source, the
            // base class decides.
            if (infectionSource is ParameterSyntax && type != Microsoft.CodeAnalysis.SpecialType.System_String)
                return true;

            return base.CheckExceptionsBeforeAppendError(
                infector,
                infectionSource,
                model,
                container,
                results,
                interprocInfo);
        }

        /// <summary>
        /// Ignores all its arguments and returns 943 for every infector.
        /// </summary>
        protected override uint GetCWEId(
            ExpressionSyntax infector,
            SemanticModelAdapter model,
            (SyntaxNode, SyntaxNode, int) interprocInfo = default,
            ExpressionSyntax previousInfector = null) => CWEId;

        /// <summary>
        /// Every error from this rule carries the "SEC-TAINT" SAST metric, together with the level
        /// and CWE chosen by the caller.
        /// </summary>
        protected override void AppendError(
            MessageInfo messageInfo,
            uint level,
            uint cwe,
            IEnumerable<SourceFilePosition> positions,
            AnalysisResults results)
            => results.AppendError(
                ruleInfo: this,
                positions: positions,
                message: messageInfo.Message,
                verboseMessage: messageInfo.VerboseMessage,
                level: level,
                cwe: cwe,
                verboseMessageTemplate: messageInfo.VerboseMessageFormat,
                sastMetrics: new[] { "SEC-TAINT" });

        /// <summary>
        /// The cweId argument is not used. The message is the same for every CWE and takes the
        /// infector text as its only format argument.
        /// </summary>
        protected override MessageInfo CreateBasicMessageInfo(string infectorStr, uint cweId)
            => new MessageInfo(
                AnalyzerResources.V5627Message,
                AnalyzerResources.V5627MessageVerbose,
                new object[] { infectorStr });

        protected override MessageInfo CreateInterproceduralMessageInfoWithInfector(
            string methodKindStr,
            string indexNumberAsString,
            string infectorStr,
            uint cweId)
            => new MessageInfo(
                AnalyzerResources.V5627MessageInterprocedural,
                AnalyzerResources.V5627MessageInterproceduralVerbose,
                new object[] { methodKindStr, indexNumberAsString, infectorStr });

        /// <summary>
        /// Both message and verbose text use the non-verbose interprocedural resource, formatted
        /// with the method kind and the argument index.
        /// </summary>
        protected override MessageInfo CreateInterproceduralMessageInfoWithoutInfector(
            string methodKindStr,
            string indexNumberAsString,
            uint cweId)
            => new MessageInfo(
                AnalyzerResources.V5627MessageInterprocedural,
                AnalyzerResources.V5627MessageInterprocedural,
                new object[] { methodKindStr, indexNumberAsString });

        /// <summary>
        /// The property expression is not used. Only the infector text goes into the format
        /// arguments.
        /// </summary>
        protected override MessageInfo CreateInterproceduralPropertyMessageInfoWithInfector(
            ExpressionSyntax property,
            string infectorStr)
            => new MessageInfo(
                AnalyzerResources.V5627MessageInterproceduralProperty,
                AnalyzerResources.V5627MessageInterproceduralPropertyVerbose,
                new object[] { infectorStr });

        /// <summary>
        /// Uses the two-argument MessageInfo constructor with an empty argument array, as there is
        /// no infector to insert.
        /// </summary>
        protected override MessageInfo CreateInterproceduralPropertyMessageInfoWithoutInfector(
            ExpressionSyntax property)
            => new MessageInfo(
                AnalyzerResources.V5627MessageInterproceduralProperty,
                Array.Empty<object>());

        /// <summary>
        /// Like the other message hooks, these return the same resource for any CWE id.
        /// </summary>
        protected override string GetDefaultMessage(uint cweId)
            => AnalyzerResources.V5627Message;

        protected override string GetFormatMessageForVariable(uint cweId)
            => AnalyzerResources.V5627MessageVariableVerbose;

        protected override UtilizationEventType GetAttackTargetUtilizationEventType() =>
            UtilizationEventType.NoSQLInjectionTarget;

        protected override bool IsArgAttackTarget(CSharpMethodArgumentAnnotation annotation)
            => annotation.NoSQLInjectionTarget;

        protected override bool IsPropertyAttackTarget(CSharpPropertyAnnotation annotation)
            => annotation.NoSqlInjectionTarget;

        /// <summary>
        /// Either an unspecified sanitization or a NoSQL-specific one is enough. Sanitization aimed
        /// at other kinds of injection does not clear the taint here.
        /// </summary>
        protected override bool IsValueSanitized(TaintAnnotation annotation)
        {
            return annotation.IsSanitized(SanitizationType.Unspecified) ||
                annotation.IsSanitized(SanitizationType.NoSQLInjection);
        }
    }
}
