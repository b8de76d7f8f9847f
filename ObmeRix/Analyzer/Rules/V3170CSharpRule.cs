/*
 * Reports `??` and `??=` expressions whose left and right operands compare as equal. Each visit
 * method filters the node by kind and passes both operands to ApplyRuleV3170. ApplyRuleV3170
 * unwraps the operands, rejects any operand that contains constructs it cannot compare, and then
 * compares them by value. When the check passes, AppendError builds the messages from the operator
 * token and the left operand's text.
 */
using System;
using System.Linq;

using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3170CSharpRule : ISingleErrorCodeRule, IVisitBinaryExpressionRule, IVisitAssignmentExpressionRule
	{
		public const string errorCode = "V3170";

		public string ErrorCode => errorCode;

		public uint Level => 1;

		public uint CWEId => 670;

		public AnalyzerType AnalyzerType => AnalyzerType.General;

		public void VisitBinaryExpression(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, BinaryExpressionSyntax node, AnalysisResults results)
		{
			// Only the `??` operator is checked; every other binary operator returns here.
			if (node.Kind() != SyntaxKind.CoalesceExpression)
				return;

			if (ApplyRuleV3170(model, node.Left, node.Right))
				AppendError(results, node);
		}
		public void VisitAssignmentExpression(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
		{
			if (node.Kind() != SyntaxKind.CoalesceAssignmentExpression)
				return;

			if (ApplyRuleV3170(model, node.Left, node.Right))
				AppendError(results, node);
		}

		/// <summary>
		/// A node is either an assignment or a binary expression, so at most one cast succeeds. If
		/// neither succeeds, op stays empty and nothing is reported.
		/// </summary>
		private void AppendError(AnalysisResults results, ExpressionSyntax node)
		{
			ExpressionSyntax left = null;
			var op = string.Empty;

			var assignmentExpression = node as AssignmentExpressionSyntax;
			if (assignmentExpression != null) {
				left = assignmentExpression.Left;
				op = assignmentExpression.OperatorToken.ValueText;
			}
			
			var binaryExpression = node as BinaryExpressionSyntax;
			if (binaryExpression != null) {
				left = binaryExpression.Left;
				op = binaryExpression.OperatorToken.ValueText;
			}

			if (string.IsNullOrEmpty(op))
				return;

			if (left == null)
				return;

			// The short message receives the operator text, such as `??=`. The verbose message
			// also receives the normalized text of the left operand.
			results.AppendError(this, node, string.Format(AnalyzerResources.V3170Message, op),
				string.Format(AnalyzerResources.V3170MessageVerbose, op, left.GetNormalizedText()));
		}

		/// <summary>
		/// Returns true only when the operands compare as equal and contain no increments,
		/// unverified calls, non-trivial properties or user-defined binary operators.
		/// </summary>
		private bool ApplyRuleV3170(
			SemanticModelAdapter model, 
			ExpressionSyntax left, 
			ExpressionSyntax right)
		{
			left = left.SkipParenthesize();
			right = right.SkipParenthesize();

			// Parentheses are already stripped, so `(a) ?? a` compares two identifier nodes and
			// continues.
			if (left.Kind() != right.Kind())
				return false;
			// Matching await, checked and default wrappers are each removed once. For default, the
			// two type syntaxes are compared instead.
			if (left is AwaitExpressionSyntax awaitLeft && right is AwaitExpressionSyntax awaitRight) {
				left = awaitLeft.Expression;
				right = awaitRight.Expression;
			}
			if (left is CheckedExpressionSyntax checkedLeft && right is CheckedExpressionSyntax checkedRight) {
				left = checkedLeft.Expression;
				right = checkedRight.Expression;
			}
			if (left is DefaultExpressionSyntax defaultLeft && right is DefaultExpressionSyntax defaultRight) {
				left = defaultLeft.Type;
				right = defaultRight.Type;
			}

			var left_d = left.DescendantNodesAndSelf();
			var right_d = right.DescendantNodesAndSelf();

			// An increment or decrement anywhere in either operand ends the check with no report.
			if (left_d.Any(n => n.IsIncrementOrDecrement()) || 
				right_d.Any(n => n.IsIncrementOrDecrement()))
				return false; 

			// `!= true` also rejects a null result, so a call of unknown purity stops the check.
			if (left_d.OfType<InvocationExpressionSyntax>().Any(m => model.IsImmutableStateMethod(m) != true))
				return false;
			if (right_d.OfType<InvocationExpressionSyntax>().Any(m => model.IsImmutableStateMethod(m) != true))
				return false;

			// Properties reached through identifiers must be confirmed trivial, with the same
			// handling of null.
			if (left_d.Where(n => n is IdentifierNameSyntax)
				.Select(n => model.GetSymbol(n)).OfType<IPropertySymbol>().Any(symbol => model.IsTrivialProperty(symbol) != true))
				return false;
			if (right_d.Where(n => n is IdentifierNameSyntax)
				.Select(n => model.GetSymbol(n)).OfType<IPropertySymbol>().Any(symbol => model.IsTrivialProperty(symbol) != true))
				return false;

			// Any binary expression that binds to a user-defined operator ends the check with no
			// report.
			if (left_d
				.OfType<BinaryExpressionSyntax>()
				.Where(n => 
					(model.GetSymbol(n) as IMethodSymbol)?.MethodKind == MethodKind.UserDefinedOperator)
				.Any())
				return false;
			if (right_d
				.OfType<BinaryExpressionSyntax>()
				.Where(n =>
					(model.GetSymbol(n) as IMethodSymbol)?.MethodKind == MethodKind.UserDefinedOperator)
				.Any())
				return false;

			// With these options, an enum member and a constant holding the same value can compare
			// as equal.
			return model.CompareExpressions(left, right, 
				SyntaxNodeUtils.NodesComparrisonOptions.CompareByExpressionValue |
				SyntaxNodeUtils.NodesComparrisonOptions.CompareEnumsByValue |
				SyntaxNodeUtils.NodesComparrisonOptions.CompareConstByValue |
				SyntaxNodeUtils.NodesComparrisonOptions.CompareLiteralByValue | 
				SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueRest |
				SyntaxNodeUtils.NodesComparrisonOptions.CompareStructCast |
				SyntaxNodeUtils.NodesComparrisonOptions.CompareStructAssignment);
		}
	}
}
