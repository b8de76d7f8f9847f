/*
 * Specializes TaintRuleBase for diagnostic V5608, potential SQL injection. Each override answers
 * one fixed question for the base class: the error code, level, CWE and OWASP ids, and which
 * resource strings and format arguments to use for direct, interprocedural and property reports.
 * The last three overrides tie the rule to the SQL injection target flags on argument and property
 * annotations. They also decide which sanitization marks clear a value.
 */
using System;
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Rules;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Rules.Base;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// Diagnostic V5608. Potential SQL injection.
    /// </summary>
    public sealed class V5608CSharpRule
        : TaintRuleBase
        , ISASTRuleInfo
    {
        /// <summary>
        /// Expression-bodied, so each read builds a new two-element array from GetOWASPId, unlike
        /// V5611, which builds its array once.
        /// </summary>
        public IEnumerable<string> SASTIds => new[] {
            AnalysisResults.GetOWASPId(5, 3, 4),
            AnalysisResults.GetOWASPId(5, 3, 5),
        };

        public override string ErrorCode => "V5608";

        public override uint Level => 1;

        public override uint CWEId => 89;

        public override AnalyzerType AnalyzerType => AnalyzerType.OWASP;

        /// <summary>
        /// Ignores the infector, model and interprocedural context and returns the fixed CWEId, so
        /// every V5608 report carries CWE 89.
        /// </summary>
        protected override uint GetCWEId(
              ExpressionSyntax infector,
              SemanticModelAdapter model,
              ValueTuple<SyntaxNode, SyntaxNode, int> interprocInfo = default,
              ExpressionSyntax previousInfector = null)
            => CWEId;

        /// <summary>
        /// The short and verbose texts share one format argument, the infector text; cwe does not
        /// affect the result.
        /// </summary>
        protected override MessageInfo CreateBasicMessageInfo(
            string infectorStr,
            uint cwe
            )
        {
            return new MessageInfo(
                    AnalyzerResources.V5608Message,
                    AnalyzerResources.V5608MessageVerbose,
                    infectorStr);
        }

        protected override string GetFormatMessageForVariable(uint cweId)
            => AnalyzerResources.V5608MessageVariableVerbose;

        protected override string GetDefaultMessage(uint cweId)
            => AnalyzerResources.V5608Message;

        /// <summary>
        /// Passes three format arguments in this order: method kind, index number as text, then
        /// infector text. Both resource strings must take their placeholders in that order.
        /// </summary>
        protected override MessageInfo CreateInterproceduralMessageInfoWithInfector(
            string methodKindStr,
            string indexNumberAsString,
            string infectorStr,
            uint cwe
            )
        {
            var basicMessage = AnalyzerResources.V5608MessageInterprocedural;
            var verboseMessage = AnalyzerResources.V5608MessageInterproceduralVerbose;
            var args = new[] { methodKindStr, indexNumberAsString, infectorStr };
            return new MessageInfo(basicMessage, verboseMessage, args);
        }

        protected override MessageInfo CreateInterproceduralMessageInfoWithoutInfector(
            string methodKindStr,
            string indexNumberAsString,
            uint cwe
            )
        {
            // Without an infector only two arguments are passed, and the plain interprocedural
            // text is reused as the verbose text. Both uses must therefore format with method kind
            // and index alone.
            var basicMessage = AnalyzerResources.V5608MessageInterprocedural;
            var verboseMessage = AnalyzerResources.V5608MessageInterprocedural;
            var args = new[] { methodKindStr, indexNumberAsString };
            return new MessageInfo(basicMessage, verboseMessage, args);
        }

        protected override MessageInfo
            CreateInterproceduralPropertyMessageInfoWithInfector(
                ExpressionSyntax property,
                string infectorStr
                )
            => new MessageInfo(
                    AnalyzerResources.V5608MessageInterproceduralProperty,
                    AnalyzerResources.V5608MessageInterproceduralPropertyVerbose,
                    infectorStr);

        /// <summary>
        /// Unlike the variant with an infector, this passes a single message and an empty argument
        /// array. The property resource must therefore format with no arguments at all.
        /// </summary>
        protected override MessageInfo
            CreateInterproceduralPropertyMessageInfoWithoutInfector(ExpressionSyntax property)
            => new MessageInfo(
                    AnalyzerResources.V5608MessageInterproceduralProperty,
                    Array.Empty<object>());

        protected override UtilizationEventType GetAttackTargetUtilizationEventType()
            => UtilizationEventType.SQLInjectionTarget;

        protected override bool IsArgAttackTarget(CSharpMethodArgumentAnnotation annotation)
            => annotation.SqlInjectionTarget;

        protected override bool IsPropertyAttackTarget(CSharpPropertyAnnotation annotation)
            => annotation.SqlInjectionTarget;

        /// <summary>
        /// A value counts as sanitized when its annotation carries either SQLI or Unspecified
        /// sanitization, so a generic sanitizer also clears this rule.
        /// </summary>
        protected override bool IsValueSanitized(TaintAnnotation annotation)
            => annotation.IsSanitized(SanitizationType.SQLI)
               || annotation.IsSanitized(SanitizationType.Unspecified);
    }
}
