/*
 * Configures the shared taint analysis of TaintRuleBase for path traversal. It supplies the rule's
 * codes, picks the resource strings for each kind of message, and tells the base which annotated
 * arguments and properties are sinks and which sanitizations clear tainted data. The CWE is the
 * same for every report, whatever the infector or interprocedural path.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Rules.Base;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public sealed class V5609CSharpRule : TaintRuleBase, ISASTRuleInfo
	{
		/// <summary>
		/// Maps the rule to the OWASP 2021 Broken Access Control category, path traversal
		/// subcategory.
		/// </summary>
		public IEnumerable<string> SASTIds => new[]
		{
			AnalysisResults.GetOWASPId(
				owaspVersion: AnalysisResults.OWASP.Version.Web2021,
				category: OWASP2021Category.BrokenAccessControl,
				subCategory: OWASP2021ASubCategory.PathTraversal)
		};
		public override string ErrorCode => "V5609";

		public override uint Level { get; } = 1;

		public override uint CWEId => 22;

		public override AnalyzerType AnalyzerType => AnalyzerType.OWASP;

		/// <summary>
		/// Ignores every input and returns CWEId.
		/// </summary>
		protected override uint GetCWEId(ExpressionSyntax infector, SemanticModelAdapter model,
			(SyntaxNode innerNode, SyntaxNode infectionSource, int argIndex) interprocInfo = default,
			ExpressionSyntax previousInfector = null)
		{
			return CWEId;
		}

		/// <summary>
		/// The verbose text is formatted with one argument, the infector's text.
		/// </summary>
		protected override MessageInfo CreateBasicMessageInfo(string infectorStr, uint cwe)
		{
			return new MessageInfo(
				GetDefaultMessage(cwe),
				AnalyzerResources.V5609MessageVerbose,
				new object[] { infectorStr }
			);
		}

		protected override string GetFormatMessageForVariable(uint cweId)
		{
			return AnalyzerResources.V5609MessageVariableVerbose;
		}

		protected override string GetDefaultMessage(uint cweId)
		{
			return AnalyzerResources.V5609Message;
		}

		/// <summary>
		/// The three parameters fill the interprocedural templates in order: method kind, argument
		/// index and infector.
		/// </summary>
		protected override MessageInfo CreateInterproceduralMessageInfoWithInfector(
			string methodKindStr, string indexNumberAsString, string infectorStr, uint cwe)
		{
			var message = AnalyzerResources.V5609MessageInterprocedural;
			var messageVerbose = AnalyzerResources.V5609MessageInterproceduralVerbose;
			var messageParameters = new[] { methodKindStr, indexNumberAsString, infectorStr };
			return new MessageInfo(message, messageVerbose, messageParameters);
		}

		/// <summary>
		/// Without an infector, the plain interprocedural text serves as both the message and the
		/// verbose message, filled with the method kind and index only.
		/// </summary>
		protected override MessageInfo CreateInterproceduralMessageInfoWithoutInfector(
			string methodKindStr, string indexNumberAsString, uint cwe)
		{
			var message = AnalyzerResources.V5609MessageInterprocedural;
			var messageVerbose = AnalyzerResources.V5609MessageInterprocedural;
			var messageParameters = new[] { methodKindStr, indexNumberAsString };
			return new MessageInfo(message, messageVerbose, messageParameters);
		}

		protected override MessageInfo CreateInterproceduralPropertyMessageInfoWithInfector(
			ExpressionSyntax property, string infectorStr)
		{
			return new MessageInfo(
				AnalyzerResources.V5609MessageInterproceduralProperty,
				AnalyzerResources.V5609MessageInterproceduralPropertyVerbose,
				new object[] { infectorStr }
			);
		}

		/// <summary>
		/// Only the short property text is passed, with no verbose text or arguments.
		/// </summary>
		protected override MessageInfo CreateInterproceduralPropertyMessageInfoWithoutInfector(
			ExpressionSyntax property)
		{
			return new MessageInfo(
				AnalyzerResources.V5609MessageInterproceduralProperty
			);
		}

		protected override UtilizationEventType GetAttackTargetUtilizationEventType()
		{
			return UtilizationEventType.PathTraversalTarget;
		}

		/// <summary>
		/// An argument or property is a sink only when its annotation has PathTraversalTarget set.
		/// </summary>
		protected override bool IsArgAttackTarget(CSharpMethodArgumentAnnotation annotation)
		{
			return annotation.PathTraversalTarget;
		}

		protected override bool IsPropertyAttackTarget(CSharpPropertyAnnotation annotation)
		{
			return annotation.PathTraversalTarget;
		}

		/// <summary>
		/// Tainted data counts as sanitized if it is marked for path traversal or with unspecified
		/// sanitization; other sanitization kinds do not clear it.
		/// </summary>
		protected override bool IsValueSanitized(TaintAnnotation annotation)
		{
			return annotation.IsSanitized(SanitizationType.PathTraversal) ||
				annotation.IsSanitized(SanitizationType.Unspecified);
		}
	}
}
