/*
 * Reports a for loop whose single ++ or -- step changes some variable other than the loop's
 * control variable, when that variable also appears in the condition or in the counter's initial
 * value. VisitForStatement hands each loop to ApplyRuleV3113, which keeps only loops with one
 * initializer, one flat comparison as the condition and one prefix or postfix step. It then
 * matches variables through IsFound and AreNodesTheSameVariable. IsException1 uses the counter's
 * virtual value range to let through loops where the stepped variable moves toward the counter.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Analyzer.Rules {
	public class V3113CSharpRule : ISingleErrorCodeRule, IVisitForStatementRule {
		public const string errorCode = "V3113";
		private const string decrementedMessage = "decremented";
		private const string incrementedMessage = "incremented";

		public AnalyzerType AnalyzerType => AnalyzerType.General;
		public string ErrorCode => errorCode;
		public uint CWEId => 190; // CWE-190: Integer Overflow or Wraparound
		/// <summary>
		/// Severity passed with every reported error; it starts at 2 and only this class can change
		/// it.
		/// </summary>
		public uint Level { get; private set; } = 2;
		public void VisitForStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForStatementSyntax node,
			AnalysisResults results) {
			ApplyRuleV3113(model, visitInfo, node, results);
		}
		/// <summary>
		/// Runs as a chain of early returns, and later steps rely on earlier ones: IsException1
		/// casts the condition to BinaryExpressionSyntax, which holds only because the condition
		/// was already checked to be a comparison.
		/// </summary>
		private void ApplyRuleV3113(SemanticModelAdapter model, VisitInfo visitInfo, ForStatementSyntax node,
			AnalysisResults results) {
			// ignore empty for
			if ((node.Declaration == null && node.Initializers.Count == 0) ||
				node.Condition == null || node.Incrementors.Count != 1)
				return;
			var condExpr = node.Condition.SkipParenthesize();
			if (!IsComparsion(condExpr)) {
				return;
			}
			// DescendantNodes skips the condition itself, so this rejects only nested comparisons
			// or logical operators, such as (a < b) == c; the walk does not enter invocations, so
			// comparisons inside call arguments still pass.
			if (condExpr.DescendantNodes(desc => !(desc is InvocationExpressionSyntax)).OfType<ExpressionSyntax>().Any(expr => IsComparsion(expr) || IsLogical(expr))) {
				return;
			}
			var condVariables = GetVariables(condExpr);
			if (!condVariables.Any()) {
				return;
			}
			// Compound steps such as i += 1 match neither branch below, so variableNode stays null
			// and the loop is skipped.
			var incrementor = node.Incrementors[0].SkipParenthesize();
			ExpressionSyntax variableNode = null;
			if (incrementor is PrefixUnaryExpressionSyntax) {
				if (!(incrementor.Kind() is (SyntaxKind.PreIncrementExpression or SyntaxKind.PreDecrementExpression))) {
					return;
				}
				variableNode = (incrementor as PrefixUnaryExpressionSyntax).Operand;
			}
			if (incrementor is PostfixUnaryExpressionSyntax) {
				if (!(incrementor.Kind() is (SyntaxKind.PostDecrementExpression or SyntaxKind.PostIncrementExpression))) {
					return;
				}
				variableNode = (incrementor as PostfixUnaryExpressionSyntax).Operand;
			}
			if (variableNode == null) {
				return;
			}
			var isIncrementorDecrement = incrementor.Kind() is (SyntaxKind.PreDecrementExpression or SyntaxKind.PostDecrementExpression);
			// Loops with zero or several control variables are not checked.
			var counterVars = SyntaxNodeUtils.CollectControlVariables(model, node);
			if (counterVars.Count != 1)
				return;
			var counterVar = counterVars[0];
			//get initial value
			SyntaxToken counterVariableToken = new SyntaxToken();
			// Stays null for a declared counter without an initializer, such as for (int i; i < n;
			// j++), which ends the check.
			IEnumerable<SyntaxNode> initValue = null;
			if (node.Declaration != null) {
				if (node.Declaration.Variables.Count != 1)
					return;
				counterVariableToken = node.Declaration.Variables[0].Identifier;
				initValue = node.Declaration.Variables[0].Initializer?.DescendantNodesAndSelf(desc => !(desc is InvocationExpressionSyntax)).Where(desc => desc is IdentifierNameSyntax or MemberAccessExpressionSyntax or ElementAccessExpressionSyntax);
			}
			if (node.Initializers.Count != 0) {
				if (node.Initializers.Count != 1)
					return;
				var init = node.Initializers[0].SkipParenthesize();
				if (!(init is AssignmentExpressionSyntax))
					return;
				initValue = GetVariables((init as AssignmentExpressionSyntax).Right);
			}
			if (initValue == null)
				return;
			// The ordinary loop for (int i = 0; i < n; i++) stops here because the stepped operand
			// is the counter.
			if (SyntaxNodeUtils.AreNodesTheSameVariable(model, counterVar, variableNode,
				SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile, null, null, true))
				return;
			// For for (int i = 0; i < j; j++), i and j both occur in the condition, so
			// IsVarFoundInCondition is set; for (int i = j; i < n; j++), only
			// IsVarFoundInInitializer is set.
			var IsVarFoundInCondition = IsFound(model, counterVar, condVariables) && IsFound(model, variableNode, condVariables);
			var IsVarFoundInInitializer = IsFound(model, counterVar, condVariables) && IsFound(model, variableNode, initValue);
			if (!IsVarFoundInCondition && !IsVarFoundInInitializer)
				return;
			// A condition such as j != i with j++ puts the stepped variable on the left and is not
			// reported.
			if (condExpr.Kind() is (SyntaxKind.NotEqualsExpression)) {
				var left = (condExpr as BinaryExpressionSyntax).Left;
				if (SyntaxNodeUtils.AreNodesTheSameVariable(model, variableNode, left,
					SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile, null, null, true)) {
					return;
				}
			}
			if (IsException1(model, visitInfo, counterVar, condExpr, isIncrementorDecrement, variableNode)) {
				return;
			}
			// A stepped variable that both seeds the counter and occurs in the condition is not
			// reported.
			if (IsVarFoundInCondition && IsFound(model, variableNode, initValue)) { return; }
			string actionMessage = isIncrementorDecrement ? decrementedMessage : incrementedMessage;
			string detailedMessage;
			// The token stays default when the loop uses an assignment initializer, so the message
			// falls back to the counter node's text.
			if (counterVariableToken == new SyntaxToken()) {
				detailedMessage = string.Format(AnalyzerResources.V3113VerboseMessage, counterVar.GetNormalizedText(), actionMessage, variableNode.GetNormalizedText());
			} else {
				detailedMessage = string.Format(AnalyzerResources.V3113VerboseMessage, counterVariableToken, actionMessage, variableNode.GetNormalizedText());
			}
			results.AppendError(this, node, AnalyzerResources.V3113Message,
				detailedMessage, Level);
		}

		/// <summary>
		/// For a.b[i] this yields the element access, a.b, a, b and i; invocations are not entered,
		/// so for x.Count() neither x nor its arguments are collected.
		/// </summary>
		IEnumerable<SyntaxNode> GetVariables(ExpressionSyntax expression) {
			return expression.DescendantNodesAndSelf(desc => !(desc is InvocationExpressionSyntax)).Where(desc => desc is IdentifierNameSyntax or MemberAccessExpressionSyntax or ElementAccessExpressionSyntax);
		}
		bool IsComparsion(ExpressionSyntax node) {
			return node.Kind() is (SyntaxKind.GreaterThanOrEqualExpression or SyntaxKind.LessThanOrEqualExpression or
				SyntaxKind.GreaterThanExpression or SyntaxKind.LessThanExpression or SyntaxKind.EqualsExpression or SyntaxKind.NotEqualsExpression);
		}
		bool IsLogical(ExpressionSyntax node) {
			return node.Kind() is (SyntaxKind.LogicalOrExpression or SyntaxKind.LogicalAndExpression or SyntaxKind.LogicalNotExpression);
		}
		
		/// <summary>
		/// True when any node in the list refers to the same variable, with volatile access ignored
		/// in the comparison.
		/// </summary>
		bool IsFound(SemanticModelAdapter model,SyntaxNode variable, IEnumerable<SyntaxNode> list) {
			return list.Any(item => SyntaxNodeUtils.AreNodesTheSameVariable(model, variable, item,
				SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile, null, null, true));
		}
		/// <summary>
		/// Returns true for loops whose stepped variable moves toward the counter. One case is a
		/// counter ranged exactly at 0 with a decrement; the other is a counter not ranged at 0
		/// with an increment. The answer then depends on which side of the comparison holds the
		/// stepped variable.
		/// </summary>
		bool IsException1(SemanticModelAdapter model, VisitInfo visitInfo,
			SyntaxNode counterVariable, ExpressionSyntax conditionExpression, bool isIncrementorDecrement, ExpressionSyntax incrementorVariable) {

			var virtualValuesFinder = VirtualValuesFinder.Create(model, visitInfo.ParentContainer,
				counterVariable, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);
			var varVirtualValues = virtualValuesFinder.GetVirtualValuesContainer(counterVariable);
			var counterVarValues = EnumerableExtensions.FirstOrDefault(varVirtualValues.IntegerVariables,
				item => SyntaxNodeUtils.AreNodesTheSameVariable(model, item.Node, counterVariable,
					SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile, null, null, true));
			// With no integer range known for the counter, the loop is not excused.
			if (counterVarValues == null) return false;
			var zero = (counterVarValues.Value.GetMinBound() == 0 && counterVarValues.Value.GetMaxBound() == 0);
			//код должен быть или i-- < 0 или i++ >0
			if ((zero && !isIncrementorDecrement) || (!zero && isIncrementorDecrement)) return false;
			var condBinaryExpr = conditionExpression as BinaryExpressionSyntax;
			var conditionLeft = condBinaryExpr.Left;
			var conditionRight = condBinaryExpr.Right;
			var leftVars = GetVariables(conditionLeft);
			var rightVars = GetVariables(conditionRight);

			//условие или i > Current или i < Current где Current это декремент или инкремент
			if (conditionExpression.Kind() is (SyntaxKind.NotEqualsExpression)) {
				// Under != the stepped variable on either side is enough to excuse the loop.
				if (IsFound(model, incrementorVariable, leftVars)) { return true; }
				if (IsFound(model, incrementorVariable, rightVars)) { return true; }
			}
			if (conditionExpression.Kind() is (SyntaxKind.GreaterThanExpression or SyntaxKind.GreaterThanOrEqualExpression)) {
				if (zero && isIncrementorDecrement) { 
					// With i at 0, j > i and j-- excuses the loop; otherwise i > j with j++ puts j
					// on the right.
					if (IsFound(model, incrementorVariable, leftVars)) { return true; }
				} else {
					if (IsFound(model, incrementorVariable, rightVars)) { return true; }
				}
			}
			if (conditionExpression.Kind() is (SyntaxKind.LessThanExpression or SyntaxKind.LessThanOrEqualExpression)) {
				if (zero && isIncrementorDecrement) {
					// With i at 0, i < j and j-- excuses the loop; otherwise j < i with j++ puts j
					// on the left.
					if (IsFound(model, incrementorVariable, rightVars)) { return true; }
				}
				else {
					if (IsFound(model, incrementorVariable, leftVars)) { return true; }
				}
			}
			// For example, for (int i = 5; j > i; j++) falls through here, because j++ moves j
			// away from i, and the loop is reported.
			return false;
		}
	}
}
