/*
 * Flags two null-dereference patterns, matching CWE-476. The first is a foreach over a
 * conditional-access result (`a?.b`), found directly or through the right side of `??` or either
 * branch of `?:`. The second is a conditional access whose result is immediately member- or
 * element-accessed while its receiver is not proven non-null. Each finding is added straight to
 * the results.
 */
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3153CSharpRule : ISingleErrorCodeRule, IVisitForEachStatementRule, IVisitConditionalAccessExpressionRule
	{
		public const string errorCode = "V3153";

		#region IRuleInfo
		public AnalyzerType AnalyzerType => AnalyzerType.General;
		public string ErrorCode => errorCode;
		public uint Level => 1U;
		public uint CWEId => 476U;

		#endregion

		#region Foreach conditional access

		public void VisitForEachStatement(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			ForEachStatementSyntax node,
			AnalysisResults results)
		{
			// Returns null when no conditional access can be the iterated value, and then nothing
			// is reported.
			var conditional = GetConditionalAccess(node.Expression);

			if (conditional == null)
				return;

			results.AppendError(
				this,
				conditional,
				AnalyzerResources.V3153ForeachMessage,
				string.Format(AnalyzerResources.V3153ForeachMessageVerbose, conditional.GetNormalizedText()));
		}

		static ConditionalAccessExpressionSyntax GetConditionalAccess(ExpressionSyntax node)
		{
			var skip = node.SkipParenthesizeAndCast();

			if (skip.IsKind(SyntaxKind.CoalesceExpression))
			{
				// Default case (a?.b ?? c)
				if (skip is BinaryExpressionSyntax coalesce)
					return GetConditionalAccess(coalesce.Right);
			}
			else if (skip.IsKind(SyntaxKind.ConditionalExpression))
			{
				// Cases (a?.b ? c : d or a ? b?.c : d or a ? b : c?.d)
				if (skip is ConditionalExpressionSyntax conditional)
					return GetConditionalAccess(conditional.WhenTrue) ?? GetConditionalAccess(conditional.WhenFalse);
			}

			// Simple case - only conditional access (for example, a?.b or (a?.b))
			return skip as ConditionalAccessExpressionSyntax;
		}

		#endregion

		#region Chained conditional access
		public void VisitConditionalAccessExpression(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			ConditionalAccessExpressionSyntax node,
			AnalysisResults results)
		{
			// Handle only full nodes
			if (node.Expression.DescendantNodesAndSelf().Any(x => x.Kind() == SyntaxKind.CoalesceExpression))
				return;

			// Walks upward to the nearest member or element access. IsPartyStopNode is supplied so
			// the search is bounded at statements and at method or property declarations.
			var outermostNode = node.FirstAncestorOrSelf(
				x => x is MemberAccessExpressionSyntax || x is ElementAccessExpressionSyntax,
				x => !IsPartyStopNode(x));

			if (outermostNode is ConditionalAccessExpressionSyntax)
				return;
			
			// Members of Nullable and extension methods can accept null, so they are skipped. So
			// are accesses where this conditional access is not the direct receiver.
			if (outermostNode is MemberAccessExpressionSyntax memberAccess &&
				(TypeUtils.IsNullableMemberOrExtensionMethod(model, memberAccess) ||
				memberAccess.Expression.SkipParenthesize() != node))
				return;

			if (outermostNode is ElementAccessExpressionSyntax elementAccess &&
				elementAccess.Expression.SkipParenthesize() != node)
				return;

			var virtualValue = VirtualValuesUtils.GetReferenceVirtualValue(
				model,
				visitInfo.ParentContainer,
				node.Expression.SkipParenthesize(),
				true);

			// Reports unless the receiver is proven not null, so both known-null and unknown
			// values are reported.
			if (virtualValue.IsNull == false)
				return;

			var error = AnalysisResults.ChooseCorrectMessage(
				AnalyzerResources.V3153Message,
				string.Format(AnalyzerResources.V3153MessageVerbose, node.GetNormalizedText()),
				AnalyzerResources.V3153MessageVerbose.Length);
			
			// The chosen text is passed as the main message, with an empty verbose message.
			results.AppendError(this, node, error, "");
		}

		/// <summary>
		/// Statements and method or property declarations end the upward search.
		/// </summary>
		bool IsPartyStopNode(SyntaxNode node) => node switch
		{
			StatementSyntax _ => true,
			MethodDeclarationSyntax _ => true,
			PropertyDeclarationSyntax _ => true,
			_ => false,
		};
		#endregion
	}
}
