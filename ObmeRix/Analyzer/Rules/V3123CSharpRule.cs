/*
 * Reports diagnostic V3123 for C# expressions where operator precedence may group operands
 * differently than the layout suggests. It flags two cases: a ternary whose condition or false
 * branch holds a logical, bitwise or coalesce operator, and a `??` whose left side holds
 * arithmetic. Both visitors share two helpers. DescendIntoChildren keeps the syntax walk out of
 * creations, member and element accesses, equality comparisons, invocations and queries, so
 * operators nested there are ignored. IsSuspiciousCondition exempts expressions already wrapped in
 * parentheses, a logical negation or a cast. Findings go to the shared AnalysisResults, either on
 * an operator's line or on a node.
 */
using System;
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

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3123CSharpRule : ISingleErrorCodeRule, IVisitConditionalExpressionRule, IVisitBinaryExpressionRule
	{
		public const string errorCode = "V3123";
		private const uint defaultLevel = 1U;

		public AnalyzerType AnalyzerType => AnalyzerType.General;
		public string ErrorCode          => errorCode;
		public uint Level                => defaultLevel;
		public uint CWEId                => 783;

		/// <summary>
		/// True for bool, and for a type named Nullable with exactly one bool type argument (that
		/// is, bool?). False when the model yields no type.
		/// </summary>
		private static bool IsBooleanOrNullableBoolean(SemanticModelAdapter model, ExpressionSyntax expression)
		{
			var typeOfCondition = model.GetTypeSymbol(expression);
			if(typeOfCondition is null)
				return false;

			if(typeOfCondition.SpecialType == SpecialType.System_Boolean)
				return true;

			if(typeOfCondition.Name == "Nullable" &&
			   typeOfCondition is INamedTypeSymbol nullableType &&
			   nullableType.TypeArguments.Count() == 1 &&
			   nullableType.TypeArguments.First().SpecialType == SpecialType.System_Boolean)
				return true;

			return false;
		}

		/// <summary>
		/// Used as the descend predicate of DescendantNodesAndSelf. Returning false still yields
		/// the node itself but stops the walk from entering its children. For example, a `||`
		/// inside a lambda passed to an invocation is never seen.
		/// </summary>
		private static bool DescendIntoChildren(SyntaxNode node) =>
			node.Kind() != SyntaxKind.AnonymousObjectCreationExpression &&
			node.Kind() != SyntaxKind.ArrayCreationExpression           &&
			node.Kind() != SyntaxKind.ImplicitArrayCreationExpression   &&
			node.Kind() != SyntaxKind.ObjectCreationExpression          &&
			node.Kind() != SyntaxKind.SimpleMemberAccessExpression      &&
			node.Kind() != SyntaxKind.MemberBindingExpression           &&
			node.Kind() != SyntaxKind.ElementAccessExpression           &&
			node.Kind() != SyntaxKind.ElementBindingExpression          &&
			node.Kind() != SyntaxKind.EqualsExpression                  &&
			node.Kind() != SyntaxKind.NotEqualsExpression               &&
			node.Kind() != SyntaxKind.InvocationExpression              &&
			node.Kind() != SyntaxKind.QueryExpression;

		/// <summary>
		/// A parenthesized, negated or cast expression counts as explicit grouping and is not
		/// reported. Every other kind is suspect.
		/// </summary>
		private static bool IsSuspiciousCondition(SyntaxNode node)
		{
			switch(node.Kind())
			{
				case SyntaxKind.ParenthesizedExpression:
				case SyntaxKind.LogicalNotExpression:
					return false;
				default:
					return node.Kind() != SyntaxKind.CastExpression;
			}
		}



		/// <summary>
		/// Gathers plain identifiers plus the receiver of every member, element and conditional
		/// access. It then keeps only those that the model resolves to a local, parameter, field or
		/// property. Duplicates are kept, which only costs extra comparisons later.
		/// </summary>
		private List<ExpressionSyntax> CollectIdentifiers(SemanticModelAdapter model, ExpressionSyntax expression)
		{
			var identifiers = new List<ExpressionSyntax>();

			identifiers.AddRange(expression.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>());
			identifiers.AddRange(expression.DescendantNodesAndSelf()
										   .OfType<MemberAccessExpressionSyntax>()
										   .Select(memberAccess => memberAccess.Expression));
			identifiers.AddRange(expression.DescendantNodesAndSelf()
										   .OfType<ElementAccessExpressionSyntax>()
										   .Select(elementAccess => elementAccess.Expression));
			identifiers.AddRange(expression.DescendantNodesAndSelf()
										   .OfType<ConditionalAccessExpressionSyntax>()
										   .Select(conditionalAccess => conditionalAccess.Expression));

			// only variables
			var resultList = identifiers.Where(identifier => {
											var symbolToCheck = model.GetSymbol(identifier);

											return (symbolToCheck != null) && 
												   (symbolToCheck.Kind == SymbolKind.Local || 
													symbolToCheck.Kind == SymbolKind.Parameter || 
													symbolToCheck.Kind == SymbolKind.Field ||
													symbolToCheck.Kind == SymbolKind.Property);
										})
										.ToList();

			return resultList;
		}

		public void VisitConditionalExpression(SemanticModelAdapter model, VisitInfo visitInfo, Microsoft.CodeAnalysis.CSharp.Syntax.ConditionalExpressionSyntax node, AnalysisResults results)
		{
			// A ternary that merely chooses between two bool literals is skipped entirely.
			if((node.WhenTrue.Kind() == SyntaxKind.TrueLiteralExpression  ||
				node.WhenTrue.Kind() == SyntaxKind.FalseLiteralExpression) &&
			   (node.WhenFalse.Kind() == SyntaxKind.TrueLiteralExpression ||
				node.WhenFalse.Kind() == SyntaxKind.FalseLiteralExpression))
			{
				return;
			}

			// Despite its name, this checks only for &&, ||, &, |, ?? or ^ reachable without
			// entering the nodes excluded by DescendIntoChildren.
			Func<ExpressionSyntax, bool> hasPureMethodOrLambda = expression =>
				expression.DescendantNodesAndSelf(DescendIntoChildren)
							 .Where(innerNode => innerNode.Kind() is SyntaxKind.LogicalAndExpression  or
																	 SyntaxKind.LogicalOrExpression   or
																	 SyntaxKind.BitwiseAndExpression  or
																	 SyntaxKind.BitwiseOrExpression   or
																	 SyntaxKind.CoalesceExpression    or
																	 SyntaxKind.ExclusiveOrExpression)
							 .Any();

			// Condition check: the condition must be ungrouped and contain such an operator, and
			// WhenTrue must be bool or bool?.
			if(IsSuspiciousCondition(node.Condition) && hasPureMethodOrLambda(node.Condition) &&
			   IsBooleanOrNullableBoolean(model, node.WhenTrue))
			{
				// A multi-line condition whose last line is also where WhenTrue starts is reported
				// at the `?` line without further checks.
				if(node.Condition.GetLineNumber() != node.Condition.GetEndingLineNumber() &&
				   node.Condition.GetEndingLineNumber() == node.WhenTrue.GetLineNumber())
				{
					results.AppendError(this, new List<int> { node.QuestionToken.GetLineNumber() }, AnalyzerResources.V3123MessageConditionalCondition);
				}
				else
				{
					// Otherwise only the first binary expression in pre-order is compared. That is
					// the outermost one, or the condition itself.
					var binaryCondition = node.Condition.DescendantNodesAndSelf().OfType<BinaryExpressionSyntax>().FirstOrDefault();

					if(binaryCondition != null)
					{
						var errorNodeFound = false;
						var leftComparedIds = CollectIdentifiers(model, binaryCondition.Left);
						var rightComparedIds = CollectIdentifiers(model, binaryCondition.Right);

						var ifTrueIds = CollectIdentifiers(model, node.WhenTrue);
						var ifFalseIds = CollectIdentifiers(model, node.WhenFalse);

						// A report is suppressed as soon as any left-operand variable matches one
						// from the right operand or either branch. For example, `a || b ? a : c`
						// shares `a` and passes, while `a || b ? c : d` is reported.
						foreach(var leftVar in leftComparedIds)
						{
							foreach(var rightVar in rightComparedIds.Concat(ifTrueIds).Concat(ifFalseIds))
							{
								if(SyntaxNodeUtils.AreNodesTheSameVariable(model, leftVar, rightVar, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null, null, true))
								{
									errorNodeFound = true;
									break;
								}
							}

							if(errorNodeFound)
								break;
						}

						if(!errorNodeFound)
						{
							results.AppendError(this, new List<int> { node.QuestionToken.GetLineNumber() }, AnalyzerResources.V3123MessageConditionalCondition);
						}
					}
				}
			}

			// False-branch check: it reports an ungrouped, multi-line bool or bool? WhenFalse with
			// such an operator that starts on the line where WhenTrue ends.
			if(IsSuspiciousCondition(node.WhenFalse) && hasPureMethodOrLambda(node.WhenFalse) &&
			   IsBooleanOrNullableBoolean(model, node.WhenFalse) && 
			   node.WhenFalse.GetLineNumber() != node.WhenFalse.GetEndingLineNumber() && 
			   node.WhenTrue.GetEndingLineNumber() == node.WhenFalse.GetLineNumber())
			{
				results.AppendError(this, node.WhenFalse, AnalyzerResources.V3123MessageConditionalWhenFalse);
			}
		}

		/// <summary>
		/// Only `??` expressions are examined. Every other binary kind returns at once.
		/// </summary>
		public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo, BinaryExpressionSyntax node, AnalysisResults results)
		{
			if(node.Kind() is not SyntaxKind.CoalesceExpression)
				return;

			// Takes the last node of the left operand in pre-order, its rightmost leaf. If that is
			// a compile-time constant, nothing is reported. So `x + 1 ?? y` passes, while `1 + x
			// ?? y` is checked.
			var rightOfCoalesce = node.Left?.DescendantNodesAndSelf().LastOrDefault();
			if(rightOfCoalesce is not null)
			{
				if(model.GetConstantValue(rightOfCoalesce).HasValue)
					return;
			}

			if(IsSuspiciousCondition(node.Left))
			{
				// Arithmetic and ^ bind tighter than `??`, so `a + b ?? c` parses as `(a + b) ??
				// c`. Any such operator outside the excluded nodes triggers the report on the `??`
				// line.
				if(node.Left.DescendantNodesAndSelf(DescendIntoChildren)
						 .Where(innerNode => innerNode.Kind() is SyntaxKind.MultiplyExpression    or
																 SyntaxKind.DivideExpression      or
																 SyntaxKind.AddExpression         or
																 SyntaxKind.SubtractExpression    or
																 SyntaxKind.ModuloExpression      or
																 SyntaxKind.ExclusiveOrExpression)
						 .Any())
				{
					results.AppendError(this, new List<int> { node.OperatorToken.GetLineNumber() }, AnalyzerResources.V3123MessageCoalesce);
				}
			}
		}
	}
}
