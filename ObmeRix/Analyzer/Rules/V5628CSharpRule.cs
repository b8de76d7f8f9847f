/*
 * Taint rule for tainted data from archive objects reaching ZipSlip targets (CWE 641). It supplies
 * the message resources, the ZipSlipTarget annotation flag and the sanitization kinds that clear
 * taint. A finding proceeds only when the infection source's type is one of the archive types in
 * suitableSourceTypes, either directly or as a type argument. Otherwise
 * CheckExceptionsBeforeAppendError returns true before the base checks run. Errors carry the
 * SEC-TAINT tag, and the rule exposes one OWASP id.
 */
using System.Collections.Generic;
using System.Linq;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Rules.Base;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using System;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public sealed class V5628CSharpRule : TaintRuleBase, ISASTRuleInfo
    {

        public static readonly string errorCode = "V5628";
        /// <summary>
        /// Builds a new array on each read, holding the single OWASP id made from 5, 1 and 4.
        /// </summary>
        public IEnumerable<string> SASTIds => new[]
        {
            AnalysisResults.GetOWASPId(5, 1, 4)
        };

        public override string ErrorCode => errorCode;

        public override uint Level => 1;

        public override uint CWEId => 641;

        public override AnalyzerType AnalyzerType => AnalyzerType.OWASP;

        /// <summary>
        /// Entries are compared against ITypeSymbol.ToString output, so they must be fully
        /// qualified names without type arguments. The list covers types from both
        /// System.IO.Compression and SharpCompress.
        /// </summary>
        private string[] suitableSourceTypes = {
            "System.IO.Compression.ZipArchiveEntry",
            "System.IO.Compression.ZipArchive",
            "SharpCompress.Archives.IArchive",
            "SharpCompress.Archives.IArchiveEntry"
        };

        /// <summary>
        /// Ignores its arguments, so every finding uses CWE 641.
        /// </summary>
        protected override uint GetCWEId(ExpressionSyntax infector, SemanticModelAdapter model, (SyntaxNode innerNode, 
            SyntaxNode infectionSource, int argIndex) interprocInfo = default, ExpressionSyntax previousInfector = null)
        {
            return CWEId;
        }

        protected override void AppendError(MessageInfo messageInfo, uint level, uint cwe, IEnumerable<SourceFilePosition> positions, AnalysisResults results)
        {
            results.AppendError(this, positions, messageInfo.Message, messageInfo.VerboseMessage, level, cwe,
                messageInfo.VerboseMessageFormat, new[] { "SEC-TAINT" });
        }

        protected override MessageInfo CreateBasicMessageInfo(string infectorStr, uint cweId)
        {
            // The infector text is the only format argument of the basic message.
            return new MessageInfo(AnalyzerResources.V5628Message, AnalyzerResources.V5628MessageVerbose, infectorStr);
        }

        protected override MessageInfo CreateInterproceduralMessageInfoWithInfector(string methodKindStr, string indexNumberAsString, string infectorStr, uint cweId)
        {
            var message = AnalyzerResources.V5628MessageInterprocedural;
            var messageVerbose = AnalyzerResources.V5628MessageInterproceduralVerbose;
            return new MessageInfo(message, messageVerbose, methodKindStr, indexNumberAsString, infectorStr);
        }

        protected override MessageInfo CreateInterproceduralMessageInfoWithoutInfector(string methodKindStr, string indexNumberAsString, uint cweId)
        {
            var message = AnalyzerResources.V5628MessageInterprocedural;
            var messageVerbose = AnalyzerResources.V5628MessageInterproceduralVerbose;
            // Unlike the property case below, the verbose resource is kept even when there is no
            // infector.
            return new MessageInfo(message, messageVerbose, methodKindStr, indexNumberAsString);
        }

        protected override MessageInfo CreateInterproceduralPropertyMessageInfoWithInfector(ExpressionSyntax property, string infectorStr)
        {
            return new MessageInfo(AnalyzerResources.V5628MessageInterproceduralProperty, AnalyzerResources.V5628MessageInterproceduralPropertyVerbose, infectorStr);
        }

        protected override MessageInfo CreateInterproceduralPropertyMessageInfoWithoutInfector(ExpressionSyntax property)
        {
            // Only the short property message is used when no infector is known.
            return new MessageInfo(AnalyzerResources.V5628MessageInterproceduralProperty);
        }

        protected override UtilizationEventType GetAttackTargetUtilizationEventType()
        {
            return UtilizationEventType.ZipSlipTarget;
        }

        protected override string GetDefaultMessage(uint cweId)
        {
            return AnalyzerResources.V5628Message;
        }

        protected override string GetFormatMessageForVariable(uint cweId)
        {
            return AnalyzerResources.V5628MessageVariableVerbose;
        }

        protected override bool IsArgAttackTarget(CSharpMethodArgumentAnnotation annotation)
        {
            // Arguments here, and properties below, are targets when their annotation sets
            // ZipSlipTarget.
            return annotation.ZipSlipTarget;
        }

        protected override bool IsPropertyAttackTarget(CSharpPropertyAnnotation annotation)
        {
            return annotation.ZipSlipTarget;
        }

        protected override bool IsValueSanitized(TaintAnnotation annotation)
        {
            // Either unspecified sanitization or ZipSlip-specific sanitization clears the taint.
            return annotation.IsSanitized(SanitizationType.Unspecified) || annotation.IsSanitized(SanitizationType.ZipSlip);
        }

        /// <summary>
        /// The || short-circuits: the base checks run only for a suitable source type, and an
        /// unsuitable one returns true at once.
        /// </summary>
        protected override bool CheckExceptionsBeforeAppendError(ExpressionSyntax infector, SyntaxNode infectionSource,
            SemanticModelAdapter model, VisitInfoContainer container, AnalysisResults results,
            (SyntaxNode innerNode, SyntaxNode infectionSource, int argIndex) interprocInfo)
        {
            // The infection source is the site of the infector's taint annotation.
            return !IsSourceTypeSuitable(infectionSource, model)
                || base.CheckExceptionsBeforeAppendError(infector, infectionSource, model, container, results, interprocInfo);
        }

        private bool IsSourceTypeSuitable(SyntaxNode infectionSource, SemanticModelAdapter model)
        {
            // Non-named types such as arrays give false, so a ZipArchiveEntry[] source doesn't
            // match even though its element type is listed.
            if (model.GetTypeSymbol(infectionSource) is INamedTypeSymbol typeSymbol)
            {
                // Direct type arguments are checked first, so IEnumerable<ZipArchiveEntry> matches
                // through its argument. Nested arguments, as in List<List<ZipArchiveEntry>>, are
                // not searched.
                foreach (var type in typeSymbol.TypeArguments)
                {
                    if (suitableSourceTypes.Contains(type.ToString()))
                    {
                        return true;
                    }
                }
                // The type itself matches when its full name equals a list entry, e.g.
                // System.IO.Compression.ZipArchive.
                return suitableSourceTypes.Contains(typeSymbol.ToString());
            }
            return false;
        }
    }
}
