/*
 * Specializes TaintRuleBase for diagnostic V5611, insecure deserialization of input data. It
 * follows the same pattern as V5608 with its own resource strings, CWE 502 and OWASP ids.
 * Arguments and properties count as targets through their insecure deserialization flags. The rule
 * differs from V5608 in three places: the level and CWE come from constants, the OWASP id array is
 * built once, and only one sanitization kind clears a value.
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
    /// Diagnostic V5611. Insecure deserialization of input data.
    /// </summary>
    public sealed class V5611CSharpRule
        : TaintRuleBase
        , ISASTRuleInfo
    {
        /// <summary>
        /// These constants back Level and CWEId, so changing them changes every report this rule
        /// produces.
        /// </summary>
        private const uint _defaultLevel = 1;
        private const uint _cweID = 502;

        public override string ErrorCode => "V5611";

        public override uint Level => _defaultLevel;

        public override uint CWEId => _cweID;

        public override AnalyzerType AnalyzerType => AnalyzerType.OWASP;

        /// <summary>
        /// Initialized once per rule instance, so every read returns the same array object, unlike
        /// V5608's property, which allocates on each read.
        /// </summary>
        public IEnumerable<string> SASTIds { get; } = new[] {
            AnalysisResults.GetOWASPId(1, 5, 2),
            AnalysisResults.GetOWASPId(5, 5, 3),
        };

        /// <summary>
        /// Returns the constant 502 whatever the infector, model or interprocedural context.
        /// </summary>
        protected override uint GetCWEId(
              ExpressionSyntax infector,
              SemanticModelAdapter model,
              ValueTuple<SyntaxNode, SyntaxNode, int> interprocInfo = default,
              ExpressionSyntax previousInfector = null)
            => CWEId;

        /// <summary>
        /// The short text is obtained through GetDefaultMessage, which ignores cwe and returns
        /// V5611Message. Editing GetDefaultMessage therefore changes this message as well.
        /// </summary>
        protected override MessageInfo CreateBasicMessageInfo(
            string infectorStr,
            uint cwe
            )
            => new MessageInfo(
                    GetDefaultMessage(cwe),
                    AnalyzerResources.V5611MessageVerbose,
                    infectorStr);

        protected override string GetFormatMessageForVariable(uint cweId)
            => AnalyzerResources.V5611MessageVariableVerbose;

        protected override string GetDefaultMessage(uint cweId)
            => AnalyzerResources.V5611Message;

        /// <summary>
        /// The format arguments are method kind, index number as text and infector text, in that
        /// order, matching the placeholders of both interprocedural resources.
        /// </summary>
        protected override MessageInfo CreateInterproceduralMessageInfoWithInfector(
            string methodKindStr,
            string indexNumberAsString,
            string infectorStr,
            uint cwe
            )
        {
            var basicMessage = AnalyzerResources.V5611MessageInterprocedural;
            var verboseMessage = AnalyzerResources.V5611MessageInterproceduralVerbose;
            var args = new[] { methodKindStr, indexNumberAsString, infectorStr };
            return new MessageInfo(basicMessage, verboseMessage, args);
        }

        protected override MessageInfo CreateInterproceduralMessageInfoWithoutInfector(
            string methodKindStr,
            string indexNumberAsString,
            uint cwe
            )
        {
            // With no infector, the plain interprocedural text serves as both short and verbose
            // text, formatted with just the two arguments.
            var basicMessage = AnalyzerResources.V5611MessageInterprocedural;
            var verboseMessage = AnalyzerResources.V5611MessageInterprocedural;
            var args = new[] { methodKindStr, indexNumberAsString };
            return new MessageInfo(basicMessage, verboseMessage, args);
        }

        protected override MessageInfo
            CreateInterproceduralPropertyMessageInfoWithInfector(
                ExpressionSyntax property,
                string infectorStr
                )
            => new MessageInfo(
                    AnalyzerResources.V5611MessageInterproceduralProperty,
                    AnalyzerResources.V5611MessageInterproceduralPropertyVerbose,
                    infectorStr);

        /// <summary>
        /// Takes a single message plus an empty argument array, so the property text must contain
        /// no placeholders.
        /// </summary>
        protected override MessageInfo
            CreateInterproceduralPropertyMessageInfoWithoutInfector(ExpressionSyntax property)
            => new MessageInfo(
                    AnalyzerResources.V5611MessageInterproceduralProperty,
                    Array.Empty<object>());

        protected override UtilizationEventType GetAttackTargetUtilizationEventType()
            => UtilizationEventType.InsecureDeserializationTarget;

        protected override bool IsArgAttackTarget(CSharpMethodArgumentAnnotation annotation)
            => annotation.InsecureDeserializationTarget;

        protected override bool IsPropertyAttackTarget(CSharpPropertyAnnotation annotation)
            => annotation.InsecureDeserializationTarget;

        /// <summary>
        /// Only InsecureDeserialization sanitization counts here. Unlike V5608, a value marked only
        /// Unspecified is not treated as sanitized by this rule.
        /// </summary>
        protected override bool IsValueSanitized(TaintAnnotation annotation)
            => annotation.IsSanitized(SanitizationType.InsecureDeserialization);
    }
}
