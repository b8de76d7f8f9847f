/*
 * Reports a condition that tests a variable of the same or a related type right after that
 * variable's value was copied into another one, when the copy itself is never read or tested.
 * Assignments, declarators, ++/-- and ref/out arguments go through ProcessAssigment, which keeps
 * the latest tracked value copied into each variable, grouped by the value's type. Identifier
 * visits mark those records as read, or as tested by the active condition. DefaultVisit captures
 * an if/while/do condition or a switch expression and collects the variables it reads. When the
 * first later node outside the condition reaches DefaultVisit, it matches records against those
 * variables, filters them by scope and name similarity, and reports. Blocks, switch sections and
 * embedded statements drop the records and checks made inside them once visited, while
 * declaration, local-function and lambda bodies reset all state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Rules.RulesUtils;
using System.Text.RegularExpressions;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
	/// <summary>
	/// Keeps mutable state in its fields between visit calls, so results depend on the order in
	/// which the visitor delivers nodes.
	/// </summary>
	public class V3228CSharpRule : ISingleErrorCodeRule,
			IVisitAssignmentExpressionRule,
			IVisitVariableDeclaratorRule,
			IDefaultVisitRule,
			IVisitIdentifierNameRule,
			IVisitBlockRule,
			IVisitSwitchSectionRule,
			IVisitArrowExpressionClauseRule,
			IVisitExpressionStatementRule,
			IVisitPostfixUnaryExpressionRule,
			IVisitPrefixUnaryExpressionRule,
			IVisitArgumentRule
	{
		public string ErrorCode => "V3228";
		public uint Level => 2;
		public uint CWEId => 697;
		public AnalyzerType AnalyzerType => AnalyzerType.CSharp;

		private const SyntaxNodeUtils.NodesComparrisonOptions _compareOptions =
		  SyntaxNodeUtils.NodesComparrisonOptions.CompareByExpressionValue | SyntaxNodeUtils.NodesComparrisonOptions.CompareEnumsByValue |
		  SyntaxNodeUtils.NodesComparrisonOptions.CompareConstByValue | SyntaxNodeUtils.NodesComparrisonOptions.CompareLiteralByValue |
		  SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueRest | SyntaxNodeUtils.NodesComparrisonOptions.IgnoreCast |
		  SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile | SyntaxNodeUtils.NodesComparrisonOptions.CompareStructConditionalAccessAndMemberAccess |
		  SyntaxNodeUtils.NodesComparrisonOptions.IgnoreCastAs;

		/// <summary>
		/// Live assignment records grouped by the type of the assigned value; VarTypeComparer lets
		/// related types share one key, and each list is in visit order, so its last entry is the
		/// newest.
		/// </summary>
		private Dictionary<ITypeSymbol, List<ValueInfo>> _infoOfLastAssignedValues =
		  new Dictionary<ITypeSymbol, List<ValueInfo>>(VarTypeComparer.Instance);
		  
		/// <summary>
		/// Condition being collected; set by DefaultVisit and reset to null after evaluation or
		/// when a declaration body starts.
		/// </summary>
		private ExpressionSyntax _parentCondition;
		/// <summary>
		/// Variables read inside _parentCondition as the full variable expression, its symbol and
		/// its type, one entry per identifier visit, so the same variable can appear more than
		/// once.
		/// </summary>
		private List<(ExpressionSyntax vars, ISymbol vsym, ITypeSymbol csym)> _parentConditionVars = new List<(ExpressionSyntax vars, ISymbol vsym, ITypeSymbol csym)>();
		
#region Visit	  

		public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
		{
			// The left side's declaring syntax is only checked for null inside ProcessAssigment.
			ProcessAssigment(node.Left, node.Left.GetDeclaringSyntax(model), node.Right.SkipParenthesize(), node, model);
		}

		public void VisitVariableDeclarator(SemanticModelAdapter model, VisitInfo visitInfo, VariableDeclaratorSyntax node, AnalysisResults results)
		{
			// A declarator without an initializer passes null and is ignored entirely, leaving
			// earlier records untouched.
			ProcessAssigment(node, node, node.Initializer?.Value.SkipParenthesize(), node, model);
		}

		public void VisitPostfixUnaryExpression(SemanticModelAdapter model, VisitInfo visitInfo, PostfixUnaryExpressionSyntax node, AnalysisResults results)
		{
			// The node is passed as both the value and the assignment, so SetAssignmentParameters
			// never remembers it; the call only forgets earlier records of the operand.
			if (node.IsKindEqual(SyntaxKind.PostIncrementExpression, SyntaxKind.PostDecrementExpression))
				ProcessAssigment(node.Operand, node.Operand.GetDeclaringSyntax(model), node, node, model);
		}

		public void VisitPrefixUnaryExpression(SemanticModelAdapter model, VisitInfo visitInfo, PrefixUnaryExpressionSyntax node, AnalysisResults results)
		{
			if (node.IsKindEqual(SyntaxKind.PreIncrementExpression, SyntaxKind.PreDecrementExpression))
				ProcessAssigment(node.Operand, node.Operand.GetDeclaringSyntax(model), node, node, model);
		}

		public void VisitArgument(SemanticModelAdapter model, VisitInfo visitInfo, ArgumentSyntax node, AnalysisResults results)
		{
			// Handled like ++/--: the expression is its own value, so earlier records of it are
			// dropped and nothing new is stored.
			if (node.RefKindKeyword.ValueText == "ref" || node.RefKindKeyword.ValueText == "out")
				ProcessAssigment(node.Expression, node.Expression.GetDeclaringSyntax(model), node.Expression, node.Expression, model);
		}

		/// <summary>
		/// Removes any earlier record of varNode from the bucket for the value's type, then adds a
		/// new record when SetAssignmentParameters decides the value is tracked.
		/// </summary>
		private void ProcessAssigment(SyntaxNode varNode, SyntaxNode varDec, ExpressionSyntax assignedExpr, SyntaxNode assigmentNode, SemanticModelAdapter model)
		{
			// Member assignments inside object or collection initializers are skipped.
			if (assigmentNode.Parent is InitializerExpressionSyntax)
				return;

			ISymbol varSymbol = null;
			if (!model.TryGetSymbol<ISymbol>(varNode, out varSymbol))
				return;

			if (assignedExpr == null || varDec == null)
				return;

			// The key is the type of the assigned expression, not of the variable; e.g. object o =
			// s with s a string is filed under string.
			ITypeSymbol varType = model.GetTypeSymbol(assignedExpr);
			if (varType == null)
				return;

			bool needToRememberAssigment = false;

			// Replaces assignedExpr with the innermost right side of a chained assignment, while
			// assigmentNode stays the outer node.
			SetAssignmentParameters(assigmentNode, assignedExpr, model, out assignedExpr, out needToRememberAssigment);

			// Removal comes before the remember check, so even an untracked new value such as a
			// constant or ++ ends the earlier record.
			bool needToRemoveAssigments = _infoOfLastAssignedValues.ContainsKey(varType);

			if (needToRemoveAssigments)
				_infoOfLastAssignedValues[varType].RemoveAll(info => SyntaxNodeUtils.AreNodesTheSameVariable(model, info.ContainingVarNode, varNode, _compareOptions));

			if (!needToRememberAssigment)
				return;

			// A bucket is created only when no key of a related type exists; otherwise the record
			// joins that list.
			if (!needToRemoveAssigments)
				_infoOfLastAssignedValues.Add(varType, new List<ValueInfo>());

			_infoOfLastAssignedValues[varType].Add(new ValueInfo { ContainingVarNode = varNode, ContainingVarSymbol = varSymbol,
				AssigmentNode = assigmentNode, AssignedExpr = assignedExpr });
		}

		/// <summary>
		/// Bodies whose parent is a declaration kind, a local function or a parenthesized lambda
		/// reset all state; other blocks get end-of-block cleanup.
		/// </summary>
		public void VisitBlock(SemanticModelAdapter model, VisitInfo visitInfo, BlockSyntax node, AnalysisResults results)
		{
			if (ProcessDeclarationBlock(node))
				return;

			ProcessBlock(node, visitInfo);
		}

		/// <summary>
		/// Each switch section is its own scope for cleanup.
		/// </summary>
		public void VisitSwitchSection(SemanticModelAdapter model, VisitInfo visitInfo, SwitchSectionSyntax node, AnalysisResults results)
		{
			ProcessBlock(node, visitInfo);
		}

		/// <summary>
		/// An expression body resets state the same way a block body does.
		/// </summary>
		public void VisitArrowExpressionClause(SemanticModelAdapter model, VisitInfo visitInfo, ArrowExpressionClauseSyntax node, AnalysisResults results)
		{
			ProcessDeclarationBlock(node);
		}

		public void VisitExpressionStatement(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionStatementSyntax node, AnalysisResults results)
		{
			var parentNode = node.Parent;
			// An expression statement used directly as an if, else or loop body, as in if (x) a =
			// b;, has no block around it, so it gets the same cleanup as a block.
			bool isBlock =
				parentNode is StatementSyntax && !(parentNode is BlockSyntax) ||
				parentNode is ElseClauseSyntax;

			if (isBlock)
				ProcessBlock(node, visitInfo);
		}

		/// <summary>
		/// Returns true after clearing records and condition state, so nothing carries over from
		/// one body into another.
		/// </summary>
		private bool ProcessDeclarationBlock(SyntaxNode node)
		{
			bool needToClearWhenTheyAre = SyntaxNodeUtils.IsDeclaration(node.Parent.Kind()) ||
				node.Parent is LocalFunctionStatementSyntax ||
				node.Parent is ParenthesizedLambdaExpressionSyntax;

			if (needToClearWhenTheyAre)
			{
				_infoOfLastAssignedValues.Clear();
				_parentCondition = null;
				_parentConditionVars.Clear();
				return true;
			}

			return false;
		}

		public void ProcessBlock(SyntaxNode node, VisitInfo visitInfo)
		{
			// Cleanup is deferred to AfterNodeVisit, so assignments inside the node still count
			// while its contents are visited.
			visitInfo.AfterNodeVisit += (_, _) =>
			{
				foreach (var pair in _infoOfLastAssignedValues.ToArray())
				{
					var assignedValuesList = pair.Value;
					// Pops records from the end while their assignment lies inside the node; with
					// lists in visit order the node's own records trail, and earlier outer records
					// survive.
					while (assignedValuesList.Any() && node.Contains(assignedValuesList.Last().AssigmentNode))
						assignedValuesList.RemoveAt(assignedValuesList.Count - 1);

					// An emptied bucket is removed; the loop runs over a ToArray copy, so this
					// removal is allowed.
					if (!assignedValuesList.Any())
						_infoOfLastAssignedValues.Remove(pair.Key);

					foreach (var valueInfo in assignedValuesList)
					{
						// Checks by conditions inside the finished node are forgotten, so a
						// variable tested only there counts as unchecked again.
						valueInfo.Checks = valueInfo.Checks.Where(expr => !node.Contains(expr)).ToList();
					}
				}
			};
		}

		public void VisitIdentifierName(SemanticModelAdapter model, VisitInfo visitInfo, IdentifierNameSyntax node, AnalysisResults results)
		{
			// The name in a named argument is not a variable read.
			if (node.Parent is NameColonSyntax)
				return;
			ISymbol symbol = null;
			if (!model.TryGetSymbol<ISymbol>(node, out symbol))
				return;

			// Only locals, parameters, properties and fields can hold tracked values.
			switch (symbol.Kind)
			{
				case SymbolKind.Local:
				case SymbolKind.Parameter:
				case SymbolKind.Property:
				case SymbolKind.Field:
					break;
				default:
					return;
			}

			ITypeSymbol varType = model.GetTypeSymbol(node);
			if (varType == null)
				return;

			// Records and condition variables are compared on this whole variable expression, not
			// on the bare identifier.
			ExpressionSyntax fullNode = SyntaxNodeUtils.GetFullVarExpression(node);

			// Reads inside the active condition are collected for DefaultVisit.
			bool needAddCurrentVar = fullNode == _parentCondition || _parentCondition?.Contains(fullNode) == true;
			if (needAddCurrentVar) 
				_parentConditionVars.Add((fullNode, symbol, varType));

			if (_infoOfLastAssignedValues.TryGetValue(varType, out var variableInfoList))
			{
				foreach (var varInfo in variableInfoList.Where(vi => SyntaxNodeUtils.AreNodesTheSameVariable(model, vi.ContainingVarNode, fullNode, _compareOptions)).ToArray())
				{
					// Identifiers of the assignment itself, including its left side, lie inside
					// AssigmentNode and do not count as a read.
					if (!varInfo.AssigmentNode.Contains(node))
						varInfo.IsUsed = true;
					// Adds the condition once; a record with any check stops being a candidate
					// until block cleanup drops the check.
					if (needAddCurrentVar && !varInfo.Checks.Contains(_parentCondition))
						varInfo.Checks.Add(_parentCondition);
				}
			}
		}

		/// <summary>
		/// With no active condition, a node that is an if, while or do condition or a switch
		/// expression becomes _parentCondition; while one is active, nodes inside it pass through,
		/// and the first node reaching this method outside it runs the search below.
		/// </summary>
		public void DefaultVisit(SemanticModelAdapter model, VisitInfo visitInfo, SyntaxNode node, AnalysisResults results)
		{
			bool IsCondition(SyntaxNode q) =>
			  q is ExpressionSyntax &&
			  (q.Parent is IfStatementSyntax ifStatement && ifStatement.Condition == q ||
			   q.Parent is WhileStatementSyntax whileStatement && whileStatement.Condition == q ||
			   q.Parent is DoStatementSyntax doStatement && doStatement.Condition == q ||
			   q.Parent is SwitchStatementSyntax switchStatement && switchStatement.Expression == q);

			// Checking if we need to find errors
			if (_parentCondition == null && IsCondition(node))
				_parentCondition = node as ExpressionSyntax;
			else if (_parentCondition != null && _parentCondition != node && !_parentCondition.Contains(node))
			{
				// We need to find an assignment that is similar to one that was used later
				foreach (var pair in _infoOfLastAssignedValues)
				{
					// Each bucket is searched on its own; ITypeSymbol here is a local holding the
					// bucket key.
					var assignedValuesList = pair.Value;
					var ITypeSymbol = pair.Key;
					List<SyntaxNode> varNodes = new List<SyntaxNode>();

					// Candidates are records whose target was neither read nor tested since the
					// assignment, newest first.
					var cl = assignedValuesList.Where(info => !info.IsUsed && !info.Checks.Any()).Reverse().ToList();
					
					// loop receives the loop around the condition's statement, or null.
					_parentCondition.Parent.IsInsideLoop(out SyntaxNode loop);
					var conditionContext = _parentCondition.Parent.ParentSkippingBlock();
					
					foreach (var posSimilarVarInfo in cl)
					{	
						// The assignment's context is the parent of its enclosing statement,
						// skipping a block; it must equal, contain or lie inside the condition's
						// context.
						var lastVarAssigmentParentBlock = posSimilarVarInfo.AssigmentNode.UpTo<StatementSyntax>()?.ParentSkippingBlock();
						if (lastVarAssigmentParentBlock == null)
							continue;
							
						if (conditionContext != lastVarAssigmentParentBlock && !conditionContext.Contains(lastVarAssigmentParentBlock) && !lastVarAssigmentParentBlock.Contains(conditionContext))
							continue;
							
						// The condition must read the assigned source, compared after casts,
						// parentheses, prefix operators and throw guards are peeled; e.g. a = b ??
						// throw e; followed by if (b == null) qualifies.
						if (!_parentConditionVars.Any(i => AreConditionVarAndAssignmentsExpressionTheSame(posSimilarVarInfo.AssignedExpr, i.vars, model)))
							continue;

						// Every report starts at Level 2 and is adjusted below.
						var level = Level;
						varNodes.Clear();
						string varAFullName = null;
						bool isLocalA = posSimilarVarInfo.ContainingVarSymbol.IsKindEqual(SymbolKind.Local, SymbolKind.Parameter);

						foreach (var (condVar, vsym, csym) in _parentConditionVars)
						{
							// Repeated reads of the same variable in the condition are handled
							// once per candidate.
							if (varNodes.Any(varNode => SyntaxNodeUtils.AreNodesTheSameVariable(model, varNode, condVar, _compareOptions)))
								continue;

							varNodes.Add(condVar);
							// Only a condition variable whose type is related to the bucket key is
							// compared with the target.
							if (!VarTypeComparer.Instance.Equals(csym, ITypeSymbol))
								continue;

							// Check, the difference between this two nodes, example
							// this.Filter = filter;        <- filter - varNode
							// filter = this.filter as Tile;<- filder - condVar
							if (SyntaxNodeUtils.AreNodesTheSameVariable(model, condVar, posSimilarVarInfo.ContainingVarNode, _compareOptions))
								continue;

							// Check ahead for assignment to the variable, these cases we don't need to check 
							var lastVarTUsedNode = assignedValuesList.LastOrDefault(info =>
								SyntaxNodeUtils.AreNodesTheSameVariable(model, info.ContainingVarNode, condVar, _compareOptions));
							// Looks for an earlier condition on condVar's newest record that
							// equals the current one and heads a statement of the same kind in the
							// same context, meaning the same test was already made once.
							var previousExpressionForThedLastVarT = lastVarTUsedNode?.Checks.FirstOrDefault(expr =>
								expr != _parentCondition && expr.Parent.IsKind(_parentCondition.Parent.Kind())
									&& expr.Parent.ParentSkippingBlock() == _parentCondition.Parent.ParentSkippingBlock() &&
									SyntaxNodeUtils.CompareExpressions(model, _parentCondition, expr, _compareOptions));

							// The target's name is built lazily, once per candidate.
							if (varAFullName == null)
								varAFullName = GetVarFullName(posSimilarVarInfo.ContainingVarNode, posSimilarVarInfo.ContainingVarSymbol);
							string varBFullName = GetVarFullName(condVar, vsym);
							
							bool isLocalB = vsym.IsKindEqual(SymbolKind.Local, SymbolKind.Parameter);
							// With a repeated test, the names must also pass the default
							// similarity limits below.
							if (previousExpressionForThedLastVarT != null)
							{
								if (!isLocalB && !isLocalA)
								{
									if (vsym.Kind != SymbolKind.Field || posSimilarVarInfo.ContainingVarSymbol.Kind != SymbolKind.Field)
									{
										// Check short name
										int ind = varAFullName.LastIndexOf(".");
										// For two non-local members that are not both fields,
										// equal qualifiers ignoring punctuation skip the pair;
										// e.g. this.Foo and this.Bar both reduce to this.
										string classA = ind >= 0 ? varAFullName.Substring(0, ind) : "";

										int ind1 = varBFullName.LastIndexOf(".");
										string classB = ind1 >= 0 ? varBFullName.Substring(0, ind1) : "";
										if (new string(classA.Where(char.IsLetterOrDigit).ToArray()).Equals(
												new string(classB.Where(char.IsLetterOrDigit).ToArray())))
										{
											continue;
										}
									}
								}

								// Sort out false positives by varable names
								if (!AreVarsSimilar(varAFullName, varBFullName))
									continue;
							}
							else
							{
								// Without a repeated test, at least one side must be a local or
								// parameter.
								if (!isLocalB && !isLocalA)
									continue;

								// Skips when condVar has its own record that starts after the
								// candidate, is nested with it, or is checked only by this
								// condition.
								if (lastVarTUsedNode != null &&
									(lastVarTUsedNode.AssigmentNode.Span.Start > posSimilarVarInfo.AssigmentNode.Span.End ||
									 lastVarTUsedNode.AssigmentNode.Contains(posSimilarVarInfo.AssigmentNode) ||
									 posSimilarVarInfo.AssigmentNode.Contains(lastVarTUsedNode.AssigmentNode) ||
									 lastVarTUsedNode.Checks.Count == 1 && lastVarTUsedNode.Checks.Contains(_parentCondition)))
									continue;

								// Inside a loop the assignment must be in that loop too, and the
								// names must show no counted difference at all, ignoring this.,
								// prefixes, ? and ! and case, with digits compared literally.
								if (loop != null && !loop.Contains(posSimilarVarInfo.AssigmentNode) ||
									!AreVarsSimilar(varAFullName, varBFullName, 0, 0f, true, true, true, false))
									continue;

								// If the first reference to the target returned by GetCallers
								// after the condition, within its context, sits in the condition's
								// statement or inside any condition, the target is checked there
								// and nothing is reported.
								var nextUsage = CallersFindingUtils.GetCallers(posSimilarVarInfo.ContainingVarNode, model)
									.FirstOrDefault(caller => caller.Span.Start > _parentCondition.Span.End && conditionContext.Span.Contains(caller.Span));
								if (nextUsage != null &&
									(_parentCondition.Parent.Span.Contains(nextUsage.Span) ||
									 nextUsage.GetSyntax().AncestorsAndSelf().Any(IsCondition)))
									continue;
							}

							// A read of condVar in the same tree inside the condition's statement
							// but outside the condition means its value is used in the body, so
							// the pair is dropped.
							bool assignFromResult = false;
							foreach (var caller in CallersFindingUtils.GetCallers(condVar, model))
							{
								if (caller.SyntaxTree != condVar.SyntaxTree)
									continue;

								if (_parentCondition.Span.Contains(caller.Span))
									continue;

								if (_parentCondition.Parent.Span.Contains(caller.Span))
								{
									assignFromResult = true;
									break;
								}
							}
							if (assignFromResult)
								continue;

							// The report points at the tested variable and the assignment, plus
							// the earlier equal condition when there is one.
							List<SyntaxNode> errorNodes = new List<SyntaxNode>
							{ condVar, posSimilarVarInfo.AssigmentNode };
							if (previousExpressionForThedLastVarT != null)
							{
								errorNodes.Add(previousExpressionForThedLastVarT);
								// A repeated test lowers the level by one, not below 1, so 2
								// becomes 1.
								level = Math.Max(level - 1, 1);
							}
							else
							{
								// Checking that contextual verifications do not logically make up a condition
								if (_parentConditionVars.Any(vInfo => vInfo.vars != condVar
									&& SyntaxNodeUtils.AreNodesTheSameVariable(model, condVar, vInfo.vars, _compareOptions)))
								{
									// Raises the level by one, capped at 3, when condVar is read
									// more than once in the condition.
									level = Math.Min(level + 1, 3);
								}
								
								// Raises it once more when the contexts differ but are nested;
								// both raises from 2 still end at 3.
								if (conditionContext != lastVarAssigmentParentBlock)
									level = Math.Min(level + 1, 3);
							}

							// The verbose message is formatted with the target's name.
							var header = AnalyzerResources.V3228Message;
							var message = string.Format(AnalyzerResources.V3228MessageVerbose, varAFullName);

							results.AppendError(this, errorNodes,
							  header, message, level, null, AnalyzerResources.V3228MessageVerbose, null);
						}
					}
				}
				
				// Condition state is cleared after evaluation whether or not anything was
				// reported.
				_parentCondition = null;
				_parentConditionVars.Clear();
			}
		}

		private string GetVarFullName(SyntaxNode varNode, ISymbol varASymb)
		{
			// Uses the expression's normalized text, or the symbol name for non-expressions such
			// as declarators.
			string varAFullName = varNode is ExpressionSyntax ? varNode.GetNormalizedText() : varASymb.Name;
			// For a member binding inside a?.b, climbs to the conditional access whose receiver
			// does not contain the node and prefixes the receiver text and a dot; the climb stops
			// at a non-expression, a binary or an assignment.
			if (varNode is MemberBindingExpressionSyntax)
			{
				var parent = varNode;
				do
				{
					parent = parent.Parent;
					if (parent is ConditionalAccessExpressionSyntax conditionalAccess && !conditionalAccess.Expression.Contains(varNode))
					{
						varAFullName = conditionalAccess.Expression.GetNormalizedText() + "." + varAFullName;
						break;
					}
				}
				while (parent is ExpressionSyntax expr &&
						!(expr is BinaryExpressionSyntax || expr is AssignmentExpressionSyntax));
			}
			return varAFullName;
		}
		
		/// <summary>
		/// Compares names dot segment by dot segment after cleanup; a segment fails only when its
		/// difference exceeds both the absolute and the relative limit.
		/// </summary>
		private bool AreVarsSimilar(string varAFullName, string varBFullName, int maxDiffSubstringLength = 2, float maxDiffRatio = 0.45f, bool ignoreThis = true, bool ignorePrefixes = true, bool ignoreRegister = true, bool generalizeDigits = true)
		{
#region Local
			string CleanUpVarFullName(string fullName)
			{
				if (ignoreThis && fullName.StartsWith("this."))
					fullName = fullName.Substring(5);

				// Removes every ? and !, and an underscore at the start of a segment with at most
				// one lowercase letter before it; e.g. this.m_value?.Count becomes value.Count.
				if (ignorePrefixes)
				{
					// Get rid of accessing a variable
					fullName = Regex.Replace(fullName, @"([?!]|(?<=^|\.)[a-z]?_)", "");
				}
				return fullName;
			}
#endregion
			
			varAFullName = CleanUpVarFullName(varAFullName);
			varBFullName = CleanUpVarFullName(varBFullName);
			
			string[] varADivided = varAFullName.Split('.');
			string[] varBDivided = varBFullName.Split('.');
			// Different segment counts are never similar.
			if (varADivided.Length != varBDivided.Length)
				return false;
			foreach (var (varAPart, varBPart) in varADivided.Zip(varBDivided, (a, b) => (a, b)))
			{
				int diffLen = 0;
				List<string> varAPartParts = SyntaxNodeUtils.GetNameParts(varAPart, false);
				List<string> varBPartParts = SyntaxNodeUtils.GetNameParts(varBPart, false);

				// Name parts are paired by position; a part without a partner adds its whole
				// length to diffLen.
				for (int partsInd = 0; partsInd < Math.Max(varAPartParts.Count, varBPartParts.Count); partsInd++)
				{
					if (partsInd >= varAPartParts.Count)
					{
						diffLen += varBPartParts[partsInd].Length;
					}
					else if (partsInd >= varBPartParts.Count)
					{
						diffLen += varAPartParts[partsInd].Length;
					}
					else
					{
						string partA = varAPartParts[partsInd];
						string partB = varBPartParts[partsInd];
						
						if (ignoreRegister)
						{
							partA = partA.ToLower();
							partB = partB.ToLower();
						}

						// The shorter part is compared with the start of the longer one; each
						// extra trailing character counts once.
						var (largePartStart, lessPartStart) = partA.Length >= partB.Length ? (partA, partB) : (partB, partA);

						for (int i = 0; i < largePartStart.Length; i++)
						{
							var charA = largePartStart[i];

							// Exclude last part, added to the end 
							if (i >= lessPartStart.Length)
							{
								diffLen++;
								continue;
							}

							// With generalizeDigits, two digits always match and a digit against a
							// non-digit counts, so item1 and item2 differ by 0.
							var charB = lessPartStart[i];

							// Allow digits[i] === number
							if (generalizeDigits && char.IsDigit(charA) != char.IsDigit(charB))
							{
								diffLen++;
								continue;
							}
							else if (generalizeDigits && char.IsDigit(charA))
							{
								continue;
							}

							if (charA != charB)
							{
								diffLen++;
							}
						}
					}
				}

				// With default limits and one part per segment, index vs indx gives diffLen 2, not
				// above 2, so similar; left vs right gives 5 against length 5, ratio 1 > 0.45, so
				// not similar.
				var maxDiffLength = varAPart.Length >= varBPart.Length ? varAPart.Length : varBPart.Length;
				if (diffLen > maxDiffSubstringLength && (float)diffLen / maxDiffLength > maxDiffRatio)
					return false;
			}
			
			return true;
		}

		/// <summary>
		/// One live assignment: target node and symbol, assignment node, stored value, the
		/// conditions that read the target since, and whether it was read elsewhere.
		/// </summary>
		private class ValueInfo
		{
			public SyntaxNode ContainingVarNode;
			public SyntaxNode AssigmentNode;
			public ExpressionSyntax AssignedExpr;
			public ISymbol ContainingVarSymbol;
			public List<ExpressionSyntax> Checks = new List<ExpressionSyntax>();
			public bool IsUsed;
		}

		/// <summary>
		/// Types count as equal when one is or derives from the other, or implements the other as
		/// an interface; object equals only itself.
		/// </summary>
		private class VarTypeComparer : IEqualityComparer<ITypeSymbol>
		{
			public static VarTypeComparer Instance => _instance;

			public bool Equals(ITypeSymbol x, ITypeSymbol y)
			{
				if (x == y)
					return true;

				if ((x.SpecialType == SpecialType.System_Object) || (y.SpecialType == SpecialType.System_Object))
					return false;

				// An interface matches only types that implement it, so two unrelated interfaces
				// fail.
				if ((x.TypeKind == TypeKind.Interface) && !y.AllInterfaces.Contains(x))
					return false;

				if ((y.TypeKind == TypeKind.Interface) && !x.AllInterfaces.Contains(y))
					return false;

				// Two non-interface types need a base-type relation either way; e.g. List<int> and
				// IList<int> match, string and int do not.
				if ((x.TypeKind != TypeKind.Interface) && (y.TypeKind != TypeKind.Interface) &&
					!TypeUtils.IsEqualOrBaseType(x, y) && !TypeUtils.IsEqualOrBaseType(y, x))
					return false;

				return true;
			}

			/// <summary>
			/// A constant hash forces Dictionary to decide every lookup by Equals, so related but
			/// distinct types find the same bucket.
			/// </summary>
			public int GetHashCode(ITypeSymbol obj) => 0;

			private static VarTypeComparer _instance = new VarTypeComparer();
		}
#endregion

#region Temp methods
		internal static void SetAssignmentParameters(SyntaxNode assigmentNode, ExpressionSyntax assignedExpr, SemanticModelAdapter model, out ExpressionSyntax concreteAssignedExpr, out bool needToRememberAssigment)
		{
			needToRememberAssigment = false;
			// The stored expression keeps its casts; only the tests below look past them.
			concreteAssignedExpr = assignedExpr;
			assignedExpr = assignedExpr.SkipParenthesizeCastAndAs();

			// For a chained assignment it recurses into the inner one, so a = b = c stores c.
			if (assignedExpr is AssignmentExpressionSyntax assigment)
			{
				SetAssignmentParameters(assigment, assigment.Right, model, out concreteAssignedExpr, out needToRememberAssigment);
				return;
			}

			// A value equal to the assignment node marks ++, -- and ref/out arguments, which are
			// never remembered.
			if (assigmentNode != assignedExpr)
			{
				// Compile-time constants, readonly fields and object or array creations are not
				// tracked.
				if (!model.GetConstantValue(assignedExpr).HasValue)
				{
					if ((model.GetSymbol(assignedExpr) as IFieldSymbol)?.IsReadOnly != true)
					{
						var exp = assignedExpr.SkipParenthesizeCastAndAs();
						if (!(exp is BaseObjectCreationExpressionSyntax ||
							exp is ArrayCreationExpressionSyntax))
						{
							needToRememberAssigment = true;
						}
					}

				}
			}
		}

		/// <summary>
		/// Compares a condition variable with an assigned value after peeling parentheses, casts,
		/// prefix operators and throw guards from both.
		/// </summary>
		internal static bool AreConditionVarAndAssignmentsExpressionTheSame(SyntaxNode var1, SyntaxNode var2, SemanticModelAdapter model)
		{
			var1 = var1 is ExpressionSyntax expr1 ? expr1.SkipParenthesizeCastAndPrefixUnary() : var1;
			var2 = var2 is ExpressionSyntax expr2 ? expr2.SkipParenthesizeCastAndPrefixUnary() : var2;
			
			SyntaxNode var2SkipedOldVer;
			// Peeling repeats until nothing changes; e.g. c ? x ?? throw e : throw f reduces to x.
			do
			{
				var2SkipedOldVer = var2;
				var2 = ConditionalExpressionThrowExpressionSkip(var2);
				var2 = BinaryExpressionBinaryOrRightIsThrowExpressionSkip(var2);
			}
			while (var2SkipedOldVer != var2);

			SyntaxNode var1SkipedOldVer;
			do
			{
				var1SkipedOldVer = var1;
				var1 = ConditionalExpressionThrowExpressionSkip(var1);
				var1 = BinaryExpressionBinaryOrRightIsThrowExpressionSkip(var1);
			}
			while (var1SkipedOldVer != var1);

			return SyntaxNodeUtils.AreNodesTheSameVariable(model, var1, var2, _compareOptions);
		}

		/// <summary>
		/// Returns the non-throwing branch of a ?: whose other branch throws; e.g. ok ? v : throw e
		/// gives v.
		/// </summary>
		internal static SyntaxNode ConditionalExpressionThrowExpressionSkip(SyntaxNode var)
		{
			if (var is ConditionalExpressionSyntax conditionalExpr)
			{
				if (conditionalExpr.WhenFalse is ThrowExpressionSyntax)
					return conditionalExpr.WhenTrue.SkipParenthesizeCastAndPrefixUnary();
				else if (conditionalExpr.WhenTrue is ThrowExpressionSyntax)
					return conditionalExpr.WhenFalse.SkipParenthesizeCastAndPrefixUnary();
			}

			return var;
		}

		/// <summary>
		/// Returns the left side of a ?? whose right side is a throw expression; other nodes come
		/// back unchanged.
		/// </summary>
		internal static SyntaxNode BinaryExpressionBinaryOrRightIsThrowExpressionSkip(SyntaxNode var)
		{
			if (var.IsKind(SyntaxKind.CoalesceExpression))
				if (var is BinaryExpressionSyntax binaryExpr && binaryExpr.Right is ThrowExpressionSyntax)
					return binaryExpr.Left.SkipParenthesizeAndPrefixUnary();
			return var;
		}

#endregion		
	}
}
