/*
 * Configures a taint rule that reports when data reaching a cookie injection target is not
 * sanitized, under code V5630 with CWE 113. The base class does the flow tracking and calls back
 * into these overrides. The overrides pick the sinks, the sanitization check and the message
 * resources, and they pass each error to the results object. LockStateInfo is a small holder for
 * per-node lock state.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Diagnostics;
using Microsoft.CodeAnalysis.Operations;

using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data.SqlTypes;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Remoting;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Rules.Base;
using EvbenorReportsLibrary.AnalyzerReport.Enums;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	/// <summary>
	/// Pairs a syntax node with a three-state lock flag, where null means unknown. Node and Locked
	/// are fixed once constructed, while Credibility stays writable afterwards.
	/// </summary>
	internal class LockStateInfo
	{
		public SyntaxNode Node { get; private set; }
		public bool? Locked { get; private set; }
		public bool Credibility { get; set; }

		public LockStateInfo(SyntaxNode node, bool? locked, bool credibility)
		{
			Node = node;
			Locked = locked;
			Credibility = credibility;
		}
	}

	public class V5630CSharpRule : TaintRuleBase, ISASTRuleInfo
	{
		/// <summary>
		/// Static so code without a rule instance can read the code; ErrorCode returns this same
		/// value.
		/// </summary>
		public static readonly  string errorCode = "V5630";
		public override string ErrorCode { get { return errorCode; } }
        public override uint Level => 1;
        public override uint CWEId => 113u;
		public override AnalyzerType AnalyzerType => AnalyzerType.SecurityTaint;
		/// <summary>
		/// Builds a new one-element array on every read.
		/// </summary>
		public IEnumerable<string> SASTIds => new string[] { AnalysisResults.GetOWASPId(5, 1, 3) };

		/// <summary>
		/// Ignores the infector, model and interprocedural data, so every report from this rule
		/// carries CWE 113.
		/// </summary>
		protected override uint GetCWEId(ExpressionSyntax infector, SemanticModelAdapter model,
			(SyntaxNode, SyntaxNode, int) interprocInfo = default, ExpressionSyntax previousInfector = null) 
        {
			return CWEId;
		}

		protected override void AppendError(MessageInfo messageInfo, uint level, uint cwe,
			IEnumerable<SourceFilePosition> positions, AnalysisResults results)
        {
			// Every error gets the single "SEC-TAINT" tag and passes on both messages along with
			// the verbose format.
			results.AppendError(this, positions, messageInfo.Message,
				messageInfo.VerboseMessage, level, cwe, messageInfo.VerboseMessageFormat, new string[] { "SEC-TAINT" });
        }

		protected override MessageInfo CreateBasicMessageInfo(string infectorStr,
			uint cweId) => new MessageInfo(AnalyzerResources.V5630Message,
				AnalyzerResources.V5630MessageVerbose, infectorStr);

		protected override MessageInfo CreateInterproceduralMessageInfoWithInfector(string methodKindStr,
			string indexNumberAsString, string infectorStr, uint cweId)
			=> new MessageInfo(AnalyzerResources.V5630MessageInterprocedural, AnalyzerResources.V5630MessageInterproceduralVerbose,
				methodKindStr, indexNumberAsString, infectorStr);

		protected override MessageInfo CreateInterproceduralMessageInfoWithoutInfector(string methodKindStr,
			string indexNumberAsString, uint cweId)
			=> new MessageInfo(AnalyzerResources.V5630MessageInterprocedural, AnalyzerResources.V5630MessageInterprocedural,
				methodKindStr, indexNumberAsString);

		protected override MessageInfo CreateInterproceduralPropertyMessageInfoWithInfector(ExpressionSyntax property,
			string infectorStr) => new MessageInfo(AnalyzerResources.V5630MessagePropertyVerbose, AnalyzerResources.V5630MessagePropertyVerbose,
			infectorStr);

		protected override MessageInfo CreateInterproceduralPropertyMessageInfoWithoutInfector(ExpressionSyntax property)
			=> new MessageInfo(AnalyzerResources.V5630Message);

		/// <summary>
		/// Matches the CookieInjectionTarget flag used by the argument and property sink checks
		/// below.
		/// </summary>
		protected override UtilizationEventType GetAttackTargetUtilizationEventType()
			=> UtilizationEventType.CookieInjectionTarget;

		protected override string GetDefaultMessage(uint cweId) => AnalyzerResources.V5630Message;

		protected override string GetFormatMessageForVariable(uint cweId)
			=> AnalyzerResources.V5630MessageVariableVerbose;

		/// <summary>
		/// An argument is a sink only when its annotation sets CookieInjectionTarget.
		/// </summary>
		protected override bool IsArgAttackTarget(CSharpMethodArgumentAnnotation annotation) =>
			annotation.CookieInjectionTarget;

		protected override bool IsPropertyAttackTarget(CSharpPropertyAnnotation annotation) =>
			annotation.CookieInjectionTarget;

		/// <summary>
		/// Sanitization is queried only for SanitizationType.Unspecified.
		/// </summary>
		protected override bool IsValueSanitized(TaintAnnotation annotation)
			=> annotation.IsSanitized(SanitizationType.Unspecified);
	}
}
