/*
 * Reports an expression whose value is reached both through null-conditional access and through
 * plain member or element access. Plain `.` and `[]` accesses go through ApplyRuleV3042, which
 * reports when the receiver's tracked reference value is in the NullCondition state. Each `?.`
 * node is checked from the other side: plain accesses on the same variable inside its full
 * expression are collected and judged by their tracked null state. Both paths report the plain
 * access first and the null-conditional operand second.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using ConditionalAccessExpressionSyntax = Microsoft.CodeAnalysis.CSharp.Syntax.ConditionalAccessExpressionSyntax;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3042CSharpRule: ISingleErrorCodeRule,
								  IVisitMemberAccessExpressionRule,
								  IVisitElementAccessExpressionRule,
								  IVisitConditionalAccessExpressionRule
	{
		public const string errorCode = "V3042";

		public AnalyzerType AnalyzerType => AnalyzerType.General;

		public string ErrorCode => errorCode;

		public uint Level => 1;

		public uint CWEId => 476;

		/// <summary>
		/// Members and extension methods that TypeUtils classes as nullable are skipped before the
		/// receiver is checked.
		/// </summary>
		public void VisitMemberAccessExpression(SemanticModelAdapter model, VisitInfo visitInfo,
												MemberAccessExpressionSyntax node, AnalysisResults results)
		{
			if (TypeUtils.IsNullableMemberOrExtensionMethod(model, node))
				return;

			ApplyRuleV3042(model, visitInfo, node.Expression, results);
		}

		public void VisitElementAccessExpression(SemanticModelAdapter model, VisitInfo visitInfo,
												 ElementAccessExpressionSyntax node, AnalysisResults results)
		{
			ApplyRuleV3042(model, visitInfo, node.Expression, results);
		}

		/// <summary>
		/// Expressions inside nameof are skipped. Only the NullCondition state triggers a report
		/// here.
		/// </summary>
		private void ApplyRuleV3042(SemanticModelAdapter model, VisitInfo visitInfo,
									ExpressionSyntax expression, AnalysisResults results)
		{
			if (expression.IsInsideNameof())
				return;

			if (VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, expression, true).State == VirtualState.NullCondition)
			{
				var conditionalAccesses = expression.UpToDeclaration()
													?.DescendantNodes()
													.OfType<ConditionalAccessExpressionSyntax>()
													.Where(cae => SyntaxNodeUtils.AreNodesTheSameVariable(model, cae.Expression, expression,
															   SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
													.Where(cae => cae.GetLineNumber() <= expression.GetLineNumber())
													.OrderByDescending(cae => cae.GetLineNumber());

				var conditionalAccess = conditionalAccesses?.FirstOrDefault();
				// With no matching `?.`, or no enclosing declaration, the accessed expression
				// itself becomes the second location.
				var expressionToDisplay = conditionalAccess?.Expression ?? expression;

				results.AppendError(this, new List<SyntaxNode>()
				{
					expression,
					expressionToDisplay
				}, 
				AnalyzerResources.V3042Message, 
				string.Format(AnalyzerResources.V3042VerboseMessage, expression.GetNormalizedText()));

				return;
			}
		}

		/// <summary>
		/// A `?.` inside the governing expression of a switch expression is left alone.
		/// </summary>
		public void VisitConditionalAccessExpression(SemanticModelAdapter model, VisitInfo visitInfo,
													 ConditionalAccessExpressionSyntax node, AnalysisResults results)
		{
			if (IsCheckedBySwitchExpression(node))
				return;

			var memberAccesses = node.GetFullExpression()?.DescendantNodesAndSelf().OfType<MemberAccessExpressionSyntax>()
													  .Where(memberAccess => SyntaxNodeUtils.AreNodesTheSameVariable(model, memberAccess.Expression, node.Expression,
															  SyntaxNodeUtils.NodesComparrisonOptions.CompareStructConditionalAccessAndMemberAccess)
													  && !memberAccess.IsInsideNameof() && !TypeUtils.IsNullableMemberOrExtensionMethod(model, memberAccess))
													  .Select(memberAccess => memberAccess.Expression);

			var elementAccesses = node.GetFullExpression()?.DescendantNodesAndSelf()
															.OfType<ElementAccessExpressionSyntax>()
															.Where(elementAccess => SyntaxNodeUtils.AreNodesTheSameVariable(model, elementAccess.Expression, node.Expression,
																	SyntaxNodeUtils.NodesComparrisonOptions.CompareStructConditionalAccessAndMemberAccess)
															&& !elementAccess.IsInsideNameof())
															.Select(elementAccess => elementAccess.Expression);

			// If GetFullExpression yields null, memberAccesses is null and nothing is checked.
			var relatedExpressions = memberAccesses?.Concat(elementAccesses ?? Enumerable.Empty<ExpressionSyntax>())
				   .ToList();

			if (relatedExpressions is not null)
			{
				foreach(var expression in relatedExpressions)
				{
					// A match here returns from the whole visit, so no later expression in the
					// list is examined.
					if (IsCheckConditionalNull(model, expression, node))
						return;

					var isNullState = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, expression, true);

					// A value known to be set and non-null is skipped.
					if(isNullState.State == VirtualState.Set && isNullState.IsNull == false)
						continue;

					// Every other known state, including Set with a null value, is reported; Empty
					// means nothing is known and gives no report.
					if(isNullState.State != VirtualState.Empty)
						results.AppendError(this, new List<SyntaxNode>()
						{
							expression,
							node.Expression
						}, 
						 AnalyzerResources.V3042Message, 
						 string.Format(AnalyzerResources.V3042VerboseMessage, expression.GetNormalizedText()));
				}
			}
		}

		/// <summary>
		/// Walks up only through expression parents, replacing node at each step. The check
		/// therefore also holds when the `?.` is nested deeper inside the governing expression.
		/// </summary>
		private bool IsCheckedBySwitchExpression(ExpressionSyntax node)
		{
			while (node.Parent is ExpressionSyntax parentNode)
			{
				if (parentNode is SwitchExpressionSyntax AsSwitchExpression && AsSwitchExpression.GoverningExpression == node)
					return true;

				node = parentNode;
			}

			return false;
		}

		/// <summary>
		/// Returns true when some ancestor of the access is a `?.` whose operand matches node's
		/// operand by value, for example `a?.M(a.P)`.
		/// </summary>
		private static bool IsCheckConditionalNull(SemanticModelAdapter model, SyntaxNode accessExpression, ConditionalAccessExpressionSyntax node)
		{
			while (accessExpression.Parent is SyntaxNode parentNode)
			{
				if (parentNode is ConditionalAccessExpressionSyntax AsConditionalAccess
					&& SyntaxNodeUtils.AreNodesTheSameVariable(model, node.Expression, AsConditionalAccess.Expression,
					SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
				{
					return true;
				}

				accessExpression = parentNode;
			}

			return false;
		}
	}
}
