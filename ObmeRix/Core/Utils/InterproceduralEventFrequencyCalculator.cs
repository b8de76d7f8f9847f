/*
 * Estimates a relative execution frequency for a code site from the loops and conditions that a
 * syntax walker reports around it. The walker calls the paired OnEntering/OnExiting methods as it
 * enters and leaves loops, switches, if statements and ?: expressions, and calls
 * OnReturnStatement, OnBreak and OnContinue at exit statements. These calls push and pop
 * _infoOfConditions and _enteredLoopOrSwitch and mark the open conditions. When an if body may
 * exit, an inverted copy of its condition is kept in _rememberInversedInfos, so code after the if
 * is still weighed by it. CalculateFrequency reads this state when it is called, so the calls must
 * nest in source order.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Core.Utils
{
	// This class is used to calculate the frequency of the method call
	public class InterproceduralEventFrequencyCalculator
	{
		/// <summary>
		/// Depth of enclosing loops; each level multiplies the result of CalculateFrequency by
		/// CYCLE_WEIGHT, so two nested loops give 4^2 = 16.
		/// </summary>
		private int _cycleNumber = 0;
		private const float CYCLE_WEIGHT = 4f;
		private const float CONDITION_WEIGHT = 2f;

		// needed to calc method frequency
		// to calc with cases: if (a) break; if (b) break;
		private class ConditionInfo
		{
			public ExpressionSyntax Condition;
			public SyntaxNode ElseBlock;
			/// <summary>
			/// Loop depth when the condition was entered; break and continue only mark conditions
			/// opened at the current depth.
			/// </summary>
			public int ParentCycleNumber;
			public bool HappendExitOfParentStatement = false;
			/// <summary>
			/// Tri-state exit flags: false means no exit seen in the body, true means an exit
			/// directly in this condition's body, null means an exit only inside a nested
			/// condition.
			/// </summary>
			public bool? ParentStatementIsIncludedActualBreakOrContinue = false;
			public bool? ParentStatementIsIncludedReturn = false;
			public int OrCount;
			public int AndCount;
			/// <summary>
			/// Statically known value of the condition, or null when it cannot be determined.
			/// </summary>
			public bool? EvaluationResult;

			public ConditionInfo Clone()
			{
				return new ConditionInfo
				{
					Condition = Condition,
					ElseBlock = ElseBlock,
					ParentCycleNumber = ParentCycleNumber,
					HappendExitOfParentStatement = HappendExitOfParentStatement,
					ParentStatementIsIncludedActualBreakOrContinue = ParentStatementIsIncludedActualBreakOrContinue,
					ParentStatementIsIncludedReturn = ParentStatementIsIncludedReturn,
					OrCount = OrCount,
					AndCount = AndCount,
					EvaluationResult = EvaluationResult,
				};
			}
		}

		/// <summary>
		/// Swaps the || and &amp;&amp; counts, since negating a condition turns each &amp;&amp;
		/// into || and back; the other fields are copied unchanged.
		/// </summary>
		private ConditionInfo GetInverseConditionInfo(ConditionInfo conditionInfo)
		{
			var rememberCount = conditionInfo.OrCount;
			var newOrCount = conditionInfo.AndCount;
			var newAndCount = rememberCount;

			var conditionInfoInv = conditionInfo.Clone();
			conditionInfoInv.OrCount = newOrCount;
			conditionInfoInv.AndCount = newAndCount;

			return conditionInfoInv;
		}

		/// <summary>
		/// Inverted conditions of exited if statements whose bodies may return, break or continue;
		/// code after them runs only when those conditions were false.
		/// </summary>
		private List<ConditionInfo> _rememberInversedInfos = new List<ConditionInfo>();

		private Stack<ConditionInfo> _infoOfConditions = new Stack<ConditionInfo>();

		public void OnEnteringCycle()
		{
			_cycleNumber++;
			_enteredLoopOrSwitch.Push(true);
		}
		public void OnExitingCycle()
		{
			// Runs before _cycleNumber is decremented, so the comparison uses the depth of the
			// loop being left. A break or continue has no effect after its loop, so entries
			// remembered only for one are dropped; entries that also record a return stay, with
			// their break flag cleared.
			_rememberInversedInfos = _rememberInversedInfos
				.Where(info =>
				{
					if (info.ParentStatementIsIncludedActualBreakOrContinue == false || info.ParentCycleNumber >= _cycleNumber)
					{
						if (info.ParentStatementIsIncludedReturn == false)
						{
							return false;
						}
						info.ParentStatementIsIncludedActualBreakOrContinue = false;
					}
					return true;
				})
				.ToList();
			_cycleNumber--;
			_enteredLoopOrSwitch.Pop();
		}

		private Dictionary<ExpressionSyntax, ConditionInfo> _ifConditionInfoCache = new Dictionary<ExpressionSyntax, ConditionInfo>();

		private ConditionInfo GetIfConditionInfo(ExpressionSyntax ifCondition, SyntaxNode elseBlock, SemanticModelAdapter model, VirtualValuesContainer conditionContainer)
		{
			// The cache is keyed by the condition node and hands out clones, so flags set on the
			// pushed copy do not change later lookups; a cached entry keeps its first evaluation
			// whatever container is passed later.
			if (_ifConditionInfoCache.TryGetValue(ifCondition, out var result))
			{
				return result.Clone();
			}
			// create new condition info
			result = new ConditionInfo();
			result.Condition = ifCondition;
			result.ElseBlock = elseBlock;
			result.ParentCycleNumber = _cycleNumber;
			var bvvEvaluator = new BooleanVirtualValuesEvaluator(model, ifCondition, conditionContainer);
			var evaluationResult = bvvEvaluator.Evaluate();
			result.EvaluationResult = evaluationResult;
			// count
			CountConditions(ifCondition, out result.OrCount, out result.AndCount);
			// save
			_ifConditionInfoCache.Add(ifCondition, result.Clone());
			return result;
		}

		private void CountConditions(ExpressionSyntax ifCondition, out int orCount, out int andCount)
		{
			int orExprCount = 0;
			int andExprCount = 0;
			// Recurses only through && and || nodes, so operands such as x == y end the count.
			// Example: (a && b) || c gives one || and one &&.
			void CalculateProcess(ExpressionSyntax conditionsExpr)
			{
				conditionsExpr = conditionsExpr.SkipParenthesizeCastAndAs();
				if (conditionsExpr is BinaryExpressionSyntax binaryCondition)
				{
					var needToRecurse = false;
					if (binaryCondition.IsKind(SyntaxKind.LogicalAndExpression))
					{
						andExprCount++;
						needToRecurse = true;
					}
					else if (binaryCondition.IsKind(SyntaxKind.LogicalOrExpression))
					{
						orExprCount++;
						needToRecurse = true;
					}
					if (needToRecurse)
					{
						CalculateProcess(binaryCondition.Left);
						CalculateProcess(binaryCondition.Right);
					}
				}
			}
			CalculateProcess(ifCondition);

			orCount = orExprCount;
			andCount = andExprCount;
		}




		public void OnEnteringIfStatement(IfStatementSyntax ifStatement, VirtualValuesContainer container, SemanticModelAdapter model)
		{
			var conditionInfo = GetIfConditionInfo(ifStatement.Condition, ifStatement.Else, model, container);

			_infoOfConditions.Push(conditionInfo);
		}
		public void OnExitingIfStatement()
		{
			OnExitingParentOfCondition();
		}

		public void OnEnteringConditionExpression(ConditionalExpressionSyntax condExpression, VirtualValuesContainer container, SemanticModelAdapter model)
		{
			// The same guard is on the exit method, which keeps pushes and pops balanced.
			if (!condExpression.IsKind(SyntaxKind.ConditionalExpression))
				return;

			var conditionInfo = GetIfConditionInfo(condExpression.Condition, condExpression.WhenFalse, model, container);

			_infoOfConditions.Push(conditionInfo);
		}
		public void OnExitingConditionExpression(ConditionalExpressionSyntax condExpression)
		{
			if (!condExpression.IsKind(SyntaxKind.ConditionalExpression))
				return;

			OnExitingParentOfCondition();
		}

		private void OnExitingParentOfCondition()
		{
			// Calls with no open condition are ignored.
			if (_infoOfConditions.Count > 0)
			{
				var topCondition = _infoOfConditions.Peek();
				topCondition.HappendExitOfParentStatement = true;
				// if the condition block may contain a return or break statement, the code after it runs under the inversed condition
				// if (a) throw; if (b) break;
				if (topCondition.ParentStatementIsIncludedReturn != false || topCondition.ParentStatementIsIncludedActualBreakOrContinue != false)
				{
					// A null flag counts too, since an exit inside a nested condition may still
					// leave the parent statement.
					_rememberInversedInfos.Add(GetInverseConditionInfo(topCondition));
				}
				_infoOfConditions.Pop();
			}
		}

		public void OnReturnStatement()
		{
			var first = true;
			// A Stack enumerates from the top, so the first item is the innermost open
			// condition.
			foreach (var info in _infoOfConditions) // start from inner conditinos
			{
				// if (a) return; if (b) return;
				if (first)
				{
					info.ParentStatementIsIncludedReturn = true;
					first = false;
				}
				else
				{
					// Outer conditions get null: they hold the return only through the inner
					// condition.
					info.ParentStatementIsIncludedReturn = null;
				}
			}
		}

		private Stack<bool> _enteredLoopOrSwitch = new Stack<bool>();

		public void OnEnteredSwitch()
		{
			_enteredLoopOrSwitch.Push(false);
		}
		public void OnExitingSwitch()
		{
			_enteredLoopOrSwitch.Pop();
		}

		public void OnBreak()
		{
			// Only a break whose innermost enclosing construct is a loop counts; a break in a
			// switch just leaves the switch.
			if (_enteredLoopOrSwitch.Any() && _enteredLoopOrSwitch.Peek())
			{
				OnBreakOrContinue();
			}
		}
		public void OnContinue()
		{
			OnBreakOrContinue();
		}

		private void OnBreakOrContinue()
		{
			if (_cycleNumber == 0)
			{
				return;
			}
			var first = true;
			foreach (var info in _infoOfConditions) // start from inner conditinos
			{
				// Conditions opened at another loop depth are not affected by this break or
				// continue.
				if (info.ParentCycleNumber != _cycleNumber)
				{
					continue;
				}
				// if (a) break; else if (b) break; else if (d) break;
				if (first)
				{
					info.ParentStatementIsIncludedActualBreakOrContinue = true;
					first = false;
				}
				else
				{
					info.ParentStatementIsIncludedActualBreakOrContinue = null;
				}
			}
		}

		public float CalculateFrequency(SyntaxNode site)
		{
			int orCount = 0;
			int andCount = 0;
			int constdivider = 0;
			// Each open condition and each remembered inverse one adds its operator counts to the
			// exponent, unless its known value settles the case below.
			foreach (var s in _infoOfConditions.Concat(_rememberInversedInfos))
			{
				var sLastMethodSite = s;
				// if (a) return; .... || at this moment
				if (!sLastMethodSite.HappendExitOfParentStatement)
				{
					if (sLastMethodSite.ElseBlock != null)
					{
						// A site in the else branch of an open condition runs when the condition
						// is false, so an inverted copy is used: counts swapped and the known
						// value negated (null stays null).
						if (sLastMethodSite.ElseBlock.Contains(site))
						{
							// inverse
							var rememberCount = sLastMethodSite.OrCount;
							var newOrCount = sLastMethodSite.AndCount;
							var newAndCount = rememberCount;

							var conditionInfoInv = sLastMethodSite.Clone();
							conditionInfoInv.OrCount = newOrCount;
							conditionInfoInv.AndCount = newAndCount;
							conditionInfoInv.EvaluationResult = !sLastMethodSite.EvaluationResult;

							sLastMethodSite = conditionInfoInv;
						}
					}
				}

				var relativeReturnOrBreak = sLastMethodSite.ParentStatementIsIncludedReturn == true || sLastMethodSite.ParentStatementIsIncludedActualBreakOrContinue == true;
				// if (false) { SumMeth(); }
				if (sLastMethodSite.EvaluationResult == false)
				{
					// false condition and in block exit statement
					if (sLastMethodSite.HappendExitOfParentStatement)
					{
						// A condition known to be false, whose body exits directly, never took
						// that exit, so it says nothing about the site and is skipped.
						if (relativeReturnOrBreak)
						{
							continue;
						}
					}
					else
					{
						// An open condition known to be false means the site never runs.
						return 0f;
					}
				}
				else if (sLastMethodSite.EvaluationResult == true)
				{
					if (!sLastMethodSite.HappendExitOfParentStatement)
					{
						// An open condition known to be true always holds, so it adds nothing.
						continue;
					}
					if (relativeReturnOrBreak)
					{
						// An exited condition known to be true, whose body exits directly, means
						// code after it is never reached.
						return 0f;
					}
				}
				if (sLastMethodSite.HappendExitOfParentStatement)
				{
					// An exit seen only inside a nested condition adds one more && term.
					if ((sLastMethodSite.ParentStatementIsIncludedReturn == null && sLastMethodSite.ParentStatementIsIncludedActualBreakOrContinue != true)
						|| (sLastMethodSite.ParentStatementIsIncludedActualBreakOrContinue == null && sLastMethodSite.ParentStatementIsIncludedReturn != true))
					{
						andCount++;
					}
				}
				// still alive branch
				orCount += sLastMethodSite.AndCount;
				andCount += sLastMethodSite.OrCount;
				constdivider++;
			}
			var creatureCode = andCount + orCount + constdivider;
			if (_infoOfConditions.Count > 0)
			{
				// The innermost condition is the top item, since Stack enumerates from the top
				// down.
				var isSiteOnParentRightSide = _infoOfConditions.Peek().Condition.Span.End >= site.Span.End;
				// we need to remove exprs after (isntead of providing method span for same result)
				// when we reach signal expr frequency calc, we know that this expr is alive
				// if frequency calc on exit of parent-condition, then we need to remove condition from calc
				if (creatureCode > 0 && isSiteOnParentRightSide)
				{
					creatureCode--;
				}
			}

			var aliveChance = 1;
			// Worked example: one open if (a && b), value unknown, site in its body: orCount 1,
			// andCount 0, constdivider 1, creatureCode 2, not decremented because the site ends
			// after the condition; explosion is 2, so the result is 1/4 times 4 to the loop depth.
			// With a nonzero andCount, the exponent is divided by andCount/constdivider.
			var explosion = creatureCode == 0 ? 0 : (andCount == 0 ? creatureCode : creatureCode / (float)(andCount / (float)constdivider));
			return aliveChance / (float)System.Math.Pow(2, explosion) * (float)System.Math.Pow(CYCLE_WEIGHT, _cycleNumber);
		}
	}
}
