using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Core.VirtualValues;
using System;
using System.Collections.Generic;
using System.Linq;
using static BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeUtils;
using static BelraVex.ObmeRix.Analyzer.Core.Utils.ExpressionSyntaxExtensions;
using static BelraVex.ObmeRix.Core.VirtualValues.VirtualValuesFinder;
using static BelraVex.ObmeRix.Core.VirtualValues.VirtualValuesUtils;

namespace BelraVex.ObmeRix.Rules.RulesUtils
{
	static class ConditionalRuleUtils
	{
		public static bool IsConstVarUsedInBinaryExpression(ExpressionSyntax expression, SemanticModelAdapter model,
			bool considerEnumConstants = true, VisitInfoContainer container = null)
		{
			bool IsConstVarUsed(
				ExpressionSyntax expressionToConstCheck,
				ExpressionSyntax otherExpression,
				ExpressionSyntax originNode,
				VisitInfoContainer r,
				SemanticModelAdapter t)
			{
				// Only fields and locals with source declarations and a compile-time constant
				// value count as named constants; literals have no symbol and fall through.
				if (t.GetSymbol(expressionToConstCheck)?.Kind is SymbolKind.Field or SymbolKind.Local &&
					t.GetSymbol(expressionToConstCheck)?.DeclaringSyntaxReferences.Length > 0 &&
					t.GetConstantValue(expressionToConstCheck).HasValue)
				{
					// For V3022: if the constant is an enum member and enum constants are not taken into account
					// the code above will be false. Possible constant virtual value will be checked.
					if (!considerEnumConstants && t.GetSymbol(expressionToConstCheck)?.GetTypeSymbol()?.TypeKind == TypeKind.Enum)
						return false;

					// Without a visit container no virtual values can be looked up, and any
					// constant counts.
					if (r != null)
					{
						var valuesFinder = Create(t, r, otherExpression, r.Walker.TimeoutAndGlobalCancellationToken);
						var possibleVirtualValues = GetVirtualValues(
							t,
							valuesFinder.GetVirtualValuesContainer(otherExpression),
							otherExpression,
							t.GetTypeSymbol(otherExpression)
						);
						// If a possible value of the other operand was formed by an expression
						// that mentions both operands, the constant check came from that earlier
						// expression, so this comparison is not treated as using a constant.
						foreach (var val in possibleVirtualValues)
							if (val.ContractType == ContractType.Expression &&
								val.ContractExpression.DescendantNodes().Any(node =>
								node is ExpressionSyntax exp &&
								SyntaxNodeUtils.CompareExpressions(t, exp, otherExpression, NodesComparrisonOptions.CompareByValueAlways)) &&
								val.ContractExpression.DescendantNodes().Any(node =>
								node is ExpressionSyntax k &&
								SyntaxNodeUtils.CompareExpressions(t, k, expressionToConstCheck, NodesComparrisonOptions.CompareByValueAlways))
								)
							{
								return false;
							}
					}

					// It is necessary to make sure that the constant is used 
					// to compare with another variable.
					return true;
				}

				// It is necessary to make sure that the variable being compared is not
				// a member of the structure.
				// But we don't need to make sure that the member of the structure is a constant.
				if (expressionToConstCheck is MemberAccessExpressionSyntax member)
					return IsConstVarUsed(member.Expression, otherExpression, originNode, r, t);

				return false;
			}

			// check if we have binary expression
			if (expression is not BinaryExpressionSyntax binaryExpression)
				return false;

			// Either side may hold the constant, so both orders are tried.
			return IsConstVarUsed(binaryExpression.Left, binaryExpression.Right, binaryExpression, container, model) ||
				   IsConstVarUsed(binaryExpression.Right, binaryExpression.Left, binaryExpression, container, model);
		}

		/// <summary>
		/// Returns true only when the condition was evaluated as always true, sits in an if
		/// statement and an operand's value was formed by an equality check in a different if.
		/// Returns false for null or false evaluations.
		/// </summary>
		public static bool CheckExceptionForV3022And3063(
			bool? evaluateValue,
			ExpressionSyntax condition,
			VirtualValuesContainer container,
			SemanticModelAdapter model)
		{
			void CollectEqualsExpressionsFromCondition(ExpressionSyntax expression, List<BinaryExpressionSyntax> equalsExpressions)
			{
				expression = expression.SkipParenthesize();
				if (expression is BinaryExpressionSyntax binaryExpression)
				{
					// Only == and != are collected; other binary operators end the descent, and &&
					// and || are searched on both sides.
					if (binaryExpression.IsKind(SyntaxKind.EqualsExpression)
						|| binaryExpression.IsKind(SyntaxKind.NotEqualsExpression)
						)
					{
						equalsExpressions.Add(binaryExpression);
					}
					else if (expression.IsKind(SyntaxKind.LogicalAndExpression)
						|| expression.IsKind(SyntaxKind.LogicalOrExpression)
						)
					{
						CollectEqualsExpressionsFromCondition(binaryExpression.Left, equalsExpressions);
						CollectEqualsExpressionsFromCondition(binaryExpression.Right, equalsExpressions);
					}
				}
			}

			static StatementSyntax GetContainingStatement(SyntaxNode node)
			{
				// Walks up to the nearest enclosing statement; returns null when the node is not
				// inside one.
				while (node is not null and not StatementSyntax)
					node = node.Parent;

				return node as StatementSyntax;
			}

			// Check the way virtual value is evaluated
			if (evaluateValue is not true)
				return false;

			var equalsExpressions = new List<BinaryExpressionSyntax>();
			CollectEqualsExpressionsFromCondition(condition, equalsExpressions);

			var currentIfSatement = GetContainingStatement(condition) as IfStatementSyntax;

			if (currentIfSatement is null)
				return false;

			// Go through all operands in binary expression
			foreach (var equalsExpression in equalsExpressions)
			{
				var operands = new ExpressionSyntax[] { equalsExpression.Left, equalsExpression.Right };

				foreach (var operand in operands)
				{
					var operandType = model.GetTypeSymbol(operand);

					if (operandType is null)
						continue;

					SyntaxNode originNode = null;

					// For value comparison expressions try to get integer virtual value,
					// for reference comparison try to get reference virtual value
					// Default case: try any virtual value (integer value is a priority)
					if (operandType.SpecialType.IsIntegerType() || operandType.TypeKind == TypeKind.Enum)
					{
						var integerVirtValue = VirtualValuesUtils.GetIntegerVirtualValue(model, container, operand);

						if (integerVirtValue is not null)
							originNode = integerVirtValue.ContractExpression;
					}

					originNode ??= VirtualValuesUtils.GetReferenceVirtualValue(model, container, operand)?.ContractExpression;

					if (originNode is ExpressionSyntax entryExpression)
					{
						var entryIfStatement = GetContainingStatement(originNode) as IfStatementSyntax;

						if (entryIfStatement is not null)
						{
							// The virtual value is defined by an assignment expression in a condition
							if (entryIfStatement != currentIfSatement && (!entryIfStatement.Contains(currentIfSatement) || currentIfSatement.Parent is ElseClauseSyntax))
							{
								var entryEqualsExpressions = new List<BinaryExpressionSyntax>();
								CollectEqualsExpressionsFromCondition(entryExpression, entryEqualsExpressions);

								// Check if the current virtual value was obtained during the comparison inside the condition
								var fromCurrentCondition = entryEqualsExpressions.Where(
										expr =>
										SyntaxNodeUtils.AreNodesTheSameVariable(model, operand, expr.Left, NodesComparrisonOptions.CompareByValueAlways) ||
										SyntaxNodeUtils.AreNodesTheSameVariable(model, operand, expr.Right, NodesComparrisonOptions.CompareByValueAlways));

								// virtual value formed by condition
								if (fromCurrentCondition.Any())
								{
									// Both conditions use != on the same variable, so the
									// always-true result comes from the earlier check and is
									// skipped.
									if (equalsExpression.IsKind(SyntaxKind.NotEqualsExpression)
										&& fromCurrentCondition.Any(ex => ex.IsKind(SyntaxKind.NotEqualsExpression)))
									{
										// if both conditions has not equals operator
										// than it's false positive
										continue;
									}
									else
									{
										// if there has any differences, report it
										return !operands.First(o => o != operand).IsKind(SyntaxKind.NullLiteralExpression);
									}
								}
							}
						}
					}
				}
			}

			return false;
		}
	}

}
