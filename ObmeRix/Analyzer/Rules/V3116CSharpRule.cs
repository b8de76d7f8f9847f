/*
 * Reports for loops whose counter, stepped only by ++ or --, is compared in the condition against
 * a constant in a way that does not end the loop as expected. ApplyRuleV3116 splits an &&
 * condition into plain comparisons and collects the operands of the ++ and -- iterators. For each
 * comparison where a counter stands alone on one side, it passes the other side and the counter to
 * IsError. IsError asks the virtual-value analysis for one exact value on the compared side, and
 * for the counter's lower bound when counting up or its upper bound when counting down, then
 * decides per operator. The first hit appends one error for the loop and stops the check.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.CommonTypes;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	/* Example:
		for (int i = 1; i >= 1; i++) {} */

	/* Correct example:
		for(int i = 0; i < 10; i++){} */

	/* Correct example:
		for(int i = 3; i > 0; i--){} */

	public class V3116CSharpRule : ISingleErrorCodeRule, IVisitForStatementRule
	{
		public const string errorCode = "V3116";

		public AnalyzerType AnalyzerType => AnalyzerType.General;

		public string ErrorCode { get { return errorCode; } }

		/// <summary>
		/// Severity level passed with each reported error; it is set only here, so it stays 2.
		/// </summary>
		public uint Level { get; private set; } = 2u;

		public uint CWEId { get { return 835; } }

		#region Implementation of IRule

		/// <summary>
		/// Entry point that the for-statement walker calls once per loop; all of the work is in
		/// ApplyRuleV3116.
		/// </summary>
		public void VisitForStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForStatementSyntax node, AnalysisResults results)
		{
			ApplyRuleV3116(model, visitInfo, node, results);
		}

		#endregion

		#region Implementation of Rule V3116

		//Principium explicationis:
		//1. Ищем for соотвествующий шаблону "for (init; condition; iterator++|--)"
		//2. Пробуем вытащить значения всех переменных участвующих в выражении condition. Пробуем вытащить информацию о типе переменных инициализации (init).
		//3. Сравниваем их
		private void ApplyRuleV3116(SemanticModelAdapter model, VisitInfo visitInfo, ForStatementSyntax node, AnalysisResults results)
		{
			// A loop with no condition or no iterator part falls outside the pattern this rule
			// checks.
			if (node.Condition == null || node.Incrementors.Count == 0)
			{
				return;
			}

			var skipParenthesesCondition = node.Condition.SkipParenthesize();
			var conditionSubExpressions = new List<ExpressionSyntax>();
			// For an && condition the parsing helper fills conditionSubExpressions with its
			// operands, and the filter keeps only plain comparisons, so "i < n && Check(i)" keeps
			// just "i < n". Any other condition, such as one joined by ||, is used only if it is
			// itself a single comparison; otherwise the list stays empty and the check ends.
			if (skipParenthesesCondition.Kind() == SyntaxKind.LogicalAndExpression)
			{
				var tokens = new List<ExpressionSyntax>();
				SyntaxNodeUtils.ParseBooleanBinaryExpression(model, conditionSubExpressions, tokens, skipParenthesesCondition as BinaryExpressionSyntax, (skipParenthesesCondition as BinaryExpressionSyntax).OperatorToken);
				conditionSubExpressions.RemoveAll(expr => !IsMatchConditionSubExpression(expr));
			}
			else if (IsMatchConditionSubExpression(skipParenthesesCondition))
			{
				conditionSubExpressions.Add(skipParenthesesCondition);
			}

			if (conditionSubExpressions.Count == 0)
			{
				return;
			}

			// Collects the operand of each ++ or -- in the iterator part; other iterator forms
			// such as i += 2 add nothing.
			var updateIterators = new List<ExpressionSyntax>();
			foreach (var incrementor in node.Incrementors)
			{
				var skipParenthesesUpdate = incrementor.SkipParenthesize();
				if (skipParenthesesUpdate is PrefixUnaryExpressionSyntax)
				{
					// Prefix forms such as -x or !x are also PrefixUnaryExpressionSyntax, so only
					// the two counting kinds pass this check.
					if (skipParenthesesUpdate.Kind() != SyntaxKind.PreDecrementExpression &&
					    skipParenthesesUpdate.Kind() != SyntaxKind.PreIncrementExpression)
					{
						continue;
					}
					updateIterators.Add((skipParenthesesUpdate as PrefixUnaryExpressionSyntax).Operand);
				}
				if (skipParenthesesUpdate is PostfixUnaryExpressionSyntax)
				{
					if (skipParenthesesUpdate.Kind() != SyntaxKind.PostDecrementExpression &&
					    skipParenthesesUpdate.Kind() != SyntaxKind.PostIncrementExpression)
					{
						continue;
					}
					updateIterators.Add((skipParenthesesUpdate as PostfixUnaryExpressionSyntax).Operand);
				}
			}

			if (updateIterators.Count == 0)
			{
				return;
			}

			// Each comparison is tried against each counter. The counter must be the only variable
			// on its side and the whole of that side apart from parentheses, so "i + 1 < n" is
			// skipped.
			foreach (var expression in conditionSubExpressions)
			{
				var left = (expression as BinaryExpressionSyntax).Left;
				var right = (expression as BinaryExpressionSyntax).Right;

				var leftVariables = new List<SyntaxNode>(GetVariables(left));
				var rightVariables = new List<SyntaxNode>(GetVariables(right));

				foreach (var iterator in updateIterators)
				{
					if (IsFound(model, iterator, leftVariables))
					{
						if (leftVariables.Count == 1 && IsSimply(left, leftVariables[0]))
						{
							if (IsError(model, visitInfo, expression.Kind(), right, iterator, true))
							{
								SetError(node, results);
								return;
							}
						}
						// A counter found on the left side is not also tried on the right side of
						// the same comparison.
						continue;
					}
					if (IsFound(model, iterator, rightVariables))
					{
						if (rightVariables.Count == 1 && IsSimply(right, rightVariables[0]))
						{
							if (IsError(model, visitInfo, expression.Kind(), left, iterator, false))
							{
								SetError(node, results);
								return;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The error is attached to the whole for statement, and at most once per loop because the
		/// caller returns right after it.
		/// </summary>
		private void SetError(ForStatementSyntax node, AnalysisResults results)
		{
			results.AppendError(this, node, AnalyzerResources.V3116Message, "", Level);
		}

		private bool IsError(SemanticModelAdapter model, VisitInfo visitInfo, SyntaxKind cmpOperartion, ExpressionSyntax cmpCondition, ExpressionSyntax incrementor, bool isCounterLeft)
		{
		    // Only a compared side that resolves to one exact value takes part; an unknown or
		    // ranged value means no report.
		    var cmpValue = GetExpressionValue(model, visitInfo, cmpCondition, out var isError);
			if (isError)
			{
				return false;
			}

		    // A null flag means the counter was not found among tracked integers, its range was
		    // too wide, or it is not stepped by ++ or --.
		    var incrementorValue = GetIncrementorInitialValueAndType(model, visitInfo, incrementor, out var isIncrementOrError);
			if (isIncrementOrError == null)
			{
				return false;
			}

		    // Mirrors the operator so the counter is always read as the left operand: "10 > i"
		    // with the counter on the right becomes "i < 10". == and != read the same either way
		    // and are left as they are.
		    switch (cmpOperartion)
		    {
			    case SyntaxKind.GreaterThanExpression:
				    if (!isCounterLeft)
				    {
					    cmpOperartion = SyntaxKind.LessThanExpression;
				    }
				    break;
			    case SyntaxKind.GreaterThanOrEqualExpression:
				    if (!isCounterLeft)
				    {
					    cmpOperartion = SyntaxKind.LessThanOrEqualExpression;
				    }
				    break;
			    case SyntaxKind.LessThanExpression:
				    if (!isCounterLeft)
				    {
					    cmpOperartion = SyntaxKind.GreaterThanExpression;
				    }
				    break;
			    case SyntaxKind.LessThanOrEqualExpression:
				    if (!isCounterLeft)
				    {
					    cmpOperartion = SyntaxKind.GreaterThanOrEqualExpression;
				    }
				    break;
		    }

			// Counting up: > and >= always report. < and != report unless the lower bound is below
			// the value, <= unless it is at most the value, and == unless it equals it. For
			// example, in for (int i = 1; i >= 1; i++) the compared value is 1, and
			// GreaterThanOrEqual reports.
			if (isIncrementOrError == true)
			{
				switch (cmpOperartion)
				{
					case SyntaxKind.LessThanOrEqualExpression:
						if (incrementorValue <= cmpValue)
						{
							return false;
						}
						break;
					case SyntaxKind.LessThanExpression:
						if (incrementorValue < cmpValue)
						{
							return false;
						}
						break;
					case SyntaxKind.NotEqualsExpression:
						if (incrementorValue < cmpValue)
						{
							return false;
						}
						break;
					case SyntaxKind.GreaterThanOrEqualExpression:
					case SyntaxKind.GreaterThanExpression:
						return true;
					case SyntaxKind.EqualsExpression:
						if (incrementorValue == cmpValue)
						{
							return false;
						}
						break;
					default:
						return false;
				}
			}
			else
			{
				// Counting down: < and <= always report. > and != report unless the upper bound
				// exceeds the value, >= unless it reaches it, and == unless it equals it. For
				// example, for (int i = 3; i > 0; i--) gives 3 > 0, so no report.
				switch (cmpOperartion)
				{
					case SyntaxKind.LessThanOrEqualExpression:
						return true;
					case SyntaxKind.LessThanExpression:
						return true;
					case SyntaxKind.NotEqualsExpression:
						if (incrementorValue > cmpValue)
						{
							return false;
						}
						break;
					case SyntaxKind.GreaterThanOrEqualExpression:
						if (incrementorValue >= cmpValue)
						{
							return false;
						}
						break;
					case SyntaxKind.GreaterThanExpression:
						if (incrementorValue > cmpValue)
						{
							return false;
						}
						break;
					case SyntaxKind.EqualsExpression:
						if (incrementorValue == cmpValue)
						{
							return false;
						}
						break;
					default:
						return false;
				}
			}
			// Reached when the operator's test did not clear the loop.
			return true;
		}

		/// <summary>
		/// Uses reference equality on syntax nodes, so it is true only when the variable node is
		/// the expression itself, possibly inside parentheses.
		/// </summary>
		private bool IsSimply(SyntaxNode root, SyntaxNode node)
		{
			return root.SkipParenthesize() == node;
		}

		/// <summary>
		/// The operand collected in ApplyRuleV3116 sits directly under its ++ or -- node, so the
		/// parent's kind gives the direction: true for ++, false for --, null otherwise.
		/// </summary>
		private bool? IsIteratorIncrement(ExpressionSyntax iterator)
		{
			if (iterator.Parent.Kind() == SyntaxKind.PreIncrementExpression ||
			    iterator.Parent.Kind() == SyntaxKind.PostIncrementExpression)
			{
				return true;
			}

			if (iterator.Parent.Kind() == SyntaxKind.PreDecrementExpression ||
			    iterator.Parent.Kind() == SyntaxKind.PostDecrementExpression)
			{
				return false;
			}
			return null;
		}

		private bool IsComparsion(ExpressionSyntax node)
		{
			return node.Kind() == SyntaxKind.GreaterThanExpression ||
			       node.Kind() == SyntaxKind.LessThanExpression ||
			       node.Kind() == SyntaxKind.GreaterThanOrEqualExpression ||
			       node.Kind() == SyntaxKind.LessThanOrEqualExpression ||
			       node.Kind() == SyntaxKind.EqualsExpression ||
			       node.Kind() == SyntaxKind.NotEqualsExpression;
		}

		private bool IsLogical(ExpressionSyntax node)
		{
			return node.Kind() == SyntaxKind.LogicalAndExpression ||
			       node.Kind() == SyntaxKind.LogicalOrExpression ||
			       node.Kind() == SyntaxKind.LogicalNotExpression;
		}

		private bool IsMatchConditionSubExpression(ExpressionSyntax conditionSubExpression)
		{
			if (!IsComparsion(conditionSubExpression))
			{
				return false;
			}
			// Rejects a comparison that contains another comparison or a logical operator. Call
			// arguments are not searched, so "i < Count(a == b)" still qualifies.
			if (conditionSubExpression.DescendantNodes(desc => !(desc is InvocationExpressionSyntax))
			                          .OfType<ExpressionSyntax>()
				                      .Any(expr => IsComparsion(expr) || IsLogical(expr)))
			{
				return false;
			}
			return true;
		}

		private bool IsFound(SemanticModelAdapter model, SyntaxNode variable, IEnumerable<SyntaxNode> list)
		{
			// Matching uses the shared same-variable test with IgnoreVolatile rather than plain
			// syntax equality.
			return list.Any(item => SyntaxNodeUtils.AreNodesTheSameVariable(model, variable, item, SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile, null, null, true));
		}

		private IEnumerable<SyntaxNode> GetVariables(ExpressionSyntax expression)
		{
			// Descent stops at calls, member accesses and element accesses. As a result, a.b
			// yields the single node a.b, x[k] yields x[k] and not k, and names inside call
			// arguments are not collected.
			return expression.DescendantNodesAndSelf(desc => !(desc is InvocationExpressionSyntax) && !(desc is ElementAccessExpressionSyntax) && !(desc is MemberAccessExpressionSyntax))
							 .Where(desc => desc is IdentifierNameSyntax || desc is MemberAccessExpressionSyntax || desc is ElementAccessExpressionSyntax);
		}

		private BigInteger GetIncrementorInitialValueAndType(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax incrementor, out bool? isIncrementOrError)
		{
			isIncrementOrError = null;
			// Looks for the tracked integer variable that is the same variable as the counter; if
			// none is found, the flag stays null.
			var intVar = EnumerableExtensions.FirstOrDefault(VirtualValuesFinder.Create(model, visitInfo.ParentContainer, incrementor, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken).GetVirtualValuesContainer(incrementor).IntegerVariables, item => SyntaxNodeUtils.AreNodesTheSameVariable(model, item.Node, incrementor, SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile, null, null, true));
			if (intVar == null)
			{
				return 0;
			}

			// A range reaching below half of GetMinValue and above half of GetMaxValue is treated
			// as unknown. With limits -100 and 100, a range of -60..60 is rejected (-60 < -50 and
			// 60 > 50), while 0..60 is kept.
			if (intVar.Value.GetMinBound() < intVar.Value.GetMinValue() / 2 && intVar.Value.GetMaxBound() > intVar.Value.GetMaxValue() / 2)
			{
				return 0;
			}

			// Counting up returns the lowest value the counter can start from, and counting down
			// returns the highest; IsError compares that value with the constant.
			isIncrementOrError = IsIteratorIncrement(incrementor);
			if (isIncrementOrError == true)
			{
				return intVar.Value.GetMinBound();
			}
			if (isIncrementOrError == false)
			{
				return intVar.Value.GetMaxBound();
			}

			return 0;
		}

		private BigInteger GetExpressionValue(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax expr, out bool isError)
		{
			isError = true;

			var virtualValuesFinder = VirtualValuesFinder.Create(model, visitInfo.ParentContainer, expr, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);

			// Asks for the expression's integer virtual value, passing a default cancellation
			// token rather than the walker's.
			var exprValue = VirtualValuesUtils.GetIntegerVirtualValue(model, virtualValuesFinder.GetVirtualValuesContainer(expr), expr, true, default(CancellationToken), true, true);
			if (exprValue.Undefined())
			{
				return 0;
			}

			// Only an exact value is usable; for a range such as 0..10 the bounds differ, so
			// isError stays true.
			if (exprValue.GetMinBound() != exprValue.GetMaxBound())
			{
				return 0;
			}

			isError = false;
			return exprValue.GetMinBound();
		}

		#endregion
	}
}
