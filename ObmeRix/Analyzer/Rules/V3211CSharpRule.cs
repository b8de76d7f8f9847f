/*
 * Reports uses of `?.`, `??` and `??=` when the tested operand's type passes IsUnityEngineObject.
 * Each visit method passes the operand being null-tested, plus a TypeKind, to
 * UnityCheckAndRuleApply, which filters by type. ApplyRule then skips the report in two cases: the
 * virtual-value analysis already knows the operand's null state or links it to a null comparison
 * or GetComponent assignment, or the operand's text names an instance, singleton or GetComponent.
 * Otherwise AppendErrorAndMessage reports at level 3 with the operator token in the message. No
 * state is kept between calls, so the visits can come in any order.
 */
using System;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.Utils;
using BelraVex.ObmeRix.Core.VirtualValues;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3211CSharpRule : ISingleErrorCodeRule,
		IVisitConditionalAccessExpressionRule, IVisitBinaryExpressionRule, IVisitAssignmentExpressionRule
	{
		public const string errorCode = "V3211";

		public string ErrorCode => errorCode;

		public uint Level => 3;

		public uint CWEId => 0;

		public AnalyzerType AnalyzerType => AnalyzerType.CSharp;

		/// <summary>
		/// Chooses which operator token is put into the reported message.
		/// </summary>
		private enum TypeKind
		{
			ConditionalAccess,
			Coalesce,
			CoalesceAssignment
		}

		public void VisitConditionalAccessExpression(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			ConditionalAccessExpressionSyntax node,
			AnalysisResults results)
		{
			// For `a?.b` the operand checked is `a`, taken from node.Expression.
			UnityCheckAndRuleApply(model, visitInfo, node, results, node.Expression, TypeKind.ConditionalAccess);
		}

		public void VisitBinaryExpression(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			BinaryExpressionSyntax node,
			AnalysisResults results)
		{
			// Every other binary operator is ignored; only `??` is considered.
			if (node.IsKind(SyntaxKind.CoalesceExpression))
			{
				UnityCheckAndRuleApply(model, visitInfo, node, results, node.Left, TypeKind.Coalesce);
			}
		}

		public void VisitAssignmentExpression(
			SemanticModelAdapter model,
			VisitInfo visitInfo,
			AssignmentExpressionSyntax node,
			AnalysisResults results)
		{
			if (node.IsKind(SyntaxKind.CoalesceAssignmentExpression))
			{
				// For `x ??= y` only `x` is checked, since it is the side tested for null.
				UnityCheckAndRuleApply(model, visitInfo, node, results, node.Left, TypeKind.CoalesceAssignment);
			}
		}

		private void ApplyRule(SemanticModelAdapter model, VisitInfo visitInfo, CSharpSyntaxNode node, AnalysisResults results,
			ExpressionSyntax expression, TypeKind errorType)
		{
			// The type check has already passed in UnityCheckAndRuleApply; this step drops
			// operands the data-flow analysis already has information about.
			if (IsValueNullOrUnknown(model, visitInfo, expression))
				return;

			// The match is a case-insensitive substring test on the normalized text, so
			// `_instance?.Foo()`, `MySingleton ?? x` and `GetComponent<T>()?.x` all return here
			// without a report.
			if (expression.GetNormalizedText().IndexOf("instance", StringComparison.OrdinalIgnoreCase) >= 0 ||
				expression.GetNormalizedText().IndexOf("singleton", StringComparison.OrdinalIgnoreCase) >= 0 ||
				expression.GetNormalizedText().IndexOf("getcomponent", StringComparison.OrdinalIgnoreCase) >= 0)
				return;

			AppendErrorAndMessage(expression, node, results, errorType);
		}

		private void UnityCheckAndRuleApply(SemanticModelAdapter model, VisitInfo visitInfo, CSharpSyntaxNode node,
			AnalysisResults results, ExpressionSyntax expression, TypeKind errorType)
		{
			if (model.GetTypeSymbol(expression).IsUnityEngineObject(model))
			{
				ApplyRule(model, visitInfo, node, results, expression, errorType);
			}
		}

		private void AppendErrorAndMessage(ExpressionSyntax expression, SyntaxNode node,
			AnalysisResults results, TypeKind errorType)
		{
			string operatorForMessage = GenerateOperatorForMessage(errorType);
			// A null result only comes from a TypeKind outside the three handled cases, and then
			// nothing is reported.
			if (operatorForMessage == null)
			{
				return;
			}
			
			// For TypeKind.Coalesce the token "??" fills the format placeholder of the resource
			// message.
			results.AppendError(this, node, string.Format(AnalyzerResources.V3211Message, operatorForMessage),
				level: Level);
		}
		
		private bool IsValueNullOrUnknown(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax expression)
		{
			var refValue = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, expression, true);
			// A Set state counts as known only with Null, PotentialNull or NotNull; any other null
			// state falls through to the contract check.
			if (refValue.State == VirtualState.Set)
			{
				if (refValue.ValueNullState == NullState.Null ||
					refValue.ValueNullState == NullState.PotentialNull ||
					refValue.ValueNullState == NullState.NotNull)
				{
					return true;
				}
			}
			
			// The contract is matched by shape: an `==` or `!=` comparison with a null literal on
			// either side, or an assignment whose right side is a call.
			switch (refValue.ContractExpression)
			{
				case BinaryExpressionSyntax binary:
				{
					if (binary.Left.IsKind(SyntaxKind.NullLiteralExpression) ||
						binary.Right.IsKind(SyntaxKind.NullLiteralExpression))
					{
						if (binary.IsKind(SyntaxKind.EqualsExpression) ||
							binary.IsKind(SyntaxKind.NotEqualsExpression))
						{
							return true;
						}
					}

					break;
				}
				case AssignmentExpressionSyntax assignment:

					if (assignment.Right is InvocationExpressionSyntax invocation &&
						model.TryGetSymbol<IMethodSymbol>(invocation, out var methodInfo))
					{
						// Only the method name is compared, so any GetComponent overload or
						// generic form on a Unity object type qualifies.
						if (methodInfo.Name == "GetComponent" &&
							methodInfo.ContainingType.IsUnityEngineObject(model))
						{
							return true;
						}
					}

					break;
			}

			// Reaching here means nothing about the operand's nullness is known, so the caller
			// goes on to the text check.
			return false;
		}

		/// <summary>
		/// Maps each TypeKind to the operator token that appears in the message.
		/// </summary>
		private string GenerateOperatorForMessage(TypeKind errorType)
		{
			string messageParam = null;
			
			switch (errorType)
			{
				case TypeKind.ConditionalAccess:
					messageParam = "?.";
					break;
				case TypeKind.Coalesce:
					messageParam = "??";
					break;
				case TypeKind.CoalesceAssignment:
					messageParam = "??=";
					break;
			}
			return messageParam;
		}
	}
}
