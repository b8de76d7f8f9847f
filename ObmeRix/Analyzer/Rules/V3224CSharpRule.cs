/*
 * Flags invocations and object creations that have an overload taking an IEqualityComparer<T> but
 * are made without one, when most comparable calls do pass a comparer. At the start of each
 * compilation unit, CollectStatistics counts such calls per item type, or per collection symbol
 * and item type for general item types, and records the current tree's calls with and without a
 * comparer. The block, invocation and creation visitors then discount calls: comparer calls whose
 * comparer traces back to a parameter, and no-comparer calls near a comparer call or on a
 * collection built with one. After the unit is walked, each remaining no-comparer call is judged
 * by ProcessStatistics, and all per-file dictionaries are cleared.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Threading;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.CSharp;

using EvbenorReportsLibrary.AnalyzerReport.Enums;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Rules.RulesUtils;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public partial class V3224CSharpRule : ISingleErrorCodeRule, IVisitCompilationUnitRule, IVisitInvocationExpressionRule, IVisitObjectCreationExpressionRule, IVisitImplicitObjectCreationExpressionRule, IVisitBlockRule
	{
		/// <summary>
		/// Calls in the current tree made without a comparer, mapped to their item type; discounted
		/// calls are removed, and what is left is checked for reports.
		/// </summary>
		private Dictionary<ExpressionSyntax, ITypeSymbol> _targetExprWithoutComparerAndItemTypes = new Dictionary<ExpressionSyntax, ITypeSymbol>();
		/// <summary>
		/// Calls in the current tree that pass a comparer, with their item type and the comparer
		/// argument's type; used as evidence for reports and as secondary positions.
		/// </summary>
		private Dictionary<ExpressionSyntax, (ITypeSymbol itemType, ITypeSymbol comparerType)> _targetExprWithComparerAndItemTypes = new Dictionary<ExpressionSyntax, (ITypeSymbol, ITypeSymbol)>();
		//key is type of item that calls some method in collection
		//value[0] contains the number of calls that use comparer, value[1] contains number of total calls
		private Dictionary<ITypeSymbol, int[]> _statistics = new Dictionary<ITypeSymbol, int[]>();
		//key is symbol whose Type is ICollection and itemtype
		//value[0] contains the number of calls that use comparer, value[1] contains number of total calls
		private Dictionary<(ISymbol collectionSymbol, ITypeSymbol itemType), int[]> _accurateStatistics = new Dictionary<(ISymbol, ITypeSymbol), int[]>();

		public string ErrorCode
		{
			get
			{
				return "V3224";
			}
		}

		/// <summary>
		/// Base level for reports; ProcessStatistics uses it or one step higher, capped at 3.
		/// </summary>
		public uint Level
		{
			get
			{
				return 2;
			}
		}

		public uint CWEId
		{
			get
			{
				return 685;
			}
		}

		public AnalyzerType AnalyzerType
		{
			get
			{
				return AnalyzerType.CSharp;
			}
		}

		public void VisitCompilationUnit(SemanticModelAdapter model, VisitInfo visitInfo, CompilationUnitSyntax node, AnalysisResults results)
		{
			// Counts must exist before the walk, because the invocation and creation visitors
			// adjust the numbers gathered here.
			CollectStatistics(model, node);

			// Runs once the whole compilation unit has been visited, so every discount made by the
			// other visitors is already applied.
			visitInfo.AfterNodeVisit += (s, e) =>
			{
				foreach (var kvp in _targetExprWithoutComparerAndItemTypes)
				{
					if (kvp.Value != null)
					{
						// Lazy query over comparer calls of the same item type; it is evaluated
						// inside ProcessStatistics.
						var filteredCollection = from kvp2 in _targetExprWithComparerAndItemTypes
												   where kvp2.Value.itemType.Equals(kvp.Value)
												   select kvp2.Key;
						// First tries counts keyed by item type alone; a false result (no counts,
						// no matching calls, ratio too low, or no method symbol) falls back to the
						// counts kept for this specific collection.
						if (!ProcessStatistics(_statistics.TryGetValue(kvp.Value, out var statistic) ? statistic : null, 
							model, kvp.Key, filteredCollection, results))
						{
							ISymbol collectionSymbol;
							var collectionVariableNode = GetCollectionVariable(kvp.Key, model);
							if (collectionVariableNode != null && model.TryGetSymbol(collectionVariableNode, out collectionSymbol))
							{
								// Narrows the evidence to comparer calls acting on the same
								// collection symbol, matching the per-collection counts.
								filteredCollection = filteredCollection.Where(expr =>
								{
									return model.TryGetSymbol(GetCollectionVariable(expr, model), out ISymbol symbol)
										&& symbol.Equals(collectionSymbol, SymbolEqualityComparer.Default);
								});
								ProcessStatistics(
									_accurateStatistics.TryGetValue((collectionSymbol, kvp.Value), out statistic)
										? statistic
										: null, 
									model,
									kvp.Key, filteredCollection, results);
							}
						}
					}
				}

				// Per-file state is cleared after the file is walked.
				_targetExprWithoutComparerAndItemTypes.Clear();
				_targetExprWithComparerAndItemTypes.Clear();

				_statistics.Clear();
				_accurateStatistics.Clear();
			};
		}

		/// <summary>
		/// Innermost body block of a declaration, local function or arrow clause being walked; the
		/// nearby-call check in CorrectStatistics only looks inside it.
		/// </summary>
		private BlockSyntax _mainBlock;

		public void VisitBlock(SemanticModelAdapter model, VisitInfo visitInfo, BlockSyntax node, AnalysisResults results)
		{
			var parentKind = node.Parent.Kind();
			var prevMainBlock = _mainBlock;
			// Blocks under statements such as if or loops keep the enclosing main block; only body
			// blocks replace it.
			if (parentKind.IsDeclaration() || node.Parent is LocalFunctionStatementSyntax
				|| node.Parent is ArrowExpressionClauseSyntax)
			{
				_mainBlock = node;
			}

			// Restores the outer value after this block's subtree, so a nested local function does
			// not leave its block set for the rest of the method.
			visitInfo.AfterNodeVisit += (_, _) =>
			{
				_mainBlock = prevMainBlock;
			};
		}

		public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
		{
			// The argument-based correction runs first; if it removes the call from the
			// no-comparer map, the receiver-based correction finds nothing to do.
			CorrectStatistics(node, node.ArgumentList.Arguments.Select(a => a.Expression), model, visitInfo);
			CorrectStatistics(node, model, visitInfo);
		}

		public void VisitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, Microsoft.CodeAnalysis.CSharp.Syntax.ObjectCreationExpressionSyntax node, AnalysisResults results)
		{
			CorrectStatistics(node, node.ArgumentList?.Arguments.Select(a => a.Expression) ?? Enumerable.Empty<ExpressionSyntax>(), model, visitInfo);
		}

		public void VisitImplicitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, Microsoft.CodeAnalysis.CSharp.Syntax.ImplicitObjectCreationExpressionSyntax node, AnalysisResults results)
		{
			CorrectStatistics(node, node.ArgumentList?.Arguments.Select(a => a.Expression) ?? Enumerable.Empty<ExpressionSyntax>(), model, visitInfo);
		}

		/// <summary>
		/// Returns true only when an error was appended; the caller uses false to retry with the
		/// per-collection counts.
		/// </summary>
		private bool ProcessStatistics(int[] statistics,
			SemanticModelAdapter model,
			ExpressionSyntax expressionWithoutComparer, IEnumerable<ExpressionSyntax> expressionsWithComparer,
			AnalysisResults results)
		{
			if (statistics == null)
			{
				return false;
			}

			if (!expressionsWithComparer.Any())
			{
				return false;
			}

			// d is the number of counted calls without a comparer and percOfErr equals 2d/3d, so
			// for any d above zero the threshold is two thirds. Example: 10 calls, 8 with a
			// comparer: d = 2, n = 4, percOfErr = 4/6 ≈ 0.67, and 8/10 = 0.8 passes. When d is
			// zero the float division gives NaN and the comparison is false.
			var d = statistics[1] - statistics[0];
			var n = d * 2;
			var percOfErr = (float)n / (n + d);

			if ((float)statistics[0] / statistics[1] >= percOfErr)
			{
				// Sorted by position so the secondary locations picked below are the earliest
				// comparer calls.
				expressionsWithComparer = expressionsWithComparer.OrderBy(expr => expr.Span.Start).ToArray();

				var expressionsWithComparerInt = new List<ExpressionSyntax>();
				var expressionsWithComparerIEqualityComaparerString = new List<ExpressionSyntax>();

				foreach (var expr in expressionsWithComparer)
				{
					if (_targetExprWithComparerAndItemTypes.TryGetValue(expr, out var types))
					{
						// Roslyn gives symbols declared in source a zero MetadataToken, so this
						// splits comparers from referenced assemblies from comparers defined in
						// the analyzed code.
						if (types.comparerType.MetadataToken != 0)
						{
							expressionsWithComparerIEqualityComaparerString.Add(expr);
						}
						else
						{
							expressionsWithComparerInt.Add(expr);
						}
					}
				}

				// The level stays at the base value only when some comparer passed is defined in
				// source; otherwise it is one step higher. With Level 2 that gives 2 or 3.
				var level = expressionsWithComparerInt.Any()
					? Level
					: Math.Min(Level + 1, 3);

				if (_targetExprWithoutComparerAndItemTypes.TryGetValue(expressionWithoutComparer, out var t))
				{
					// Item types implementing IEquatable<T> get the higher level whatever
					// comparers were seen.
					if (t.AllInterfaces.Any(i => i.OriginalDefinition.FullName() == "System.IEquatable<T>"))
					{
						level = Math.Min(Level + 1, 3);
					}

					// At most three secondary positions, source-defined comparer calls first, then
					// the others.
					var expressions = expressionsWithComparerInt.Take(3).Concat(expressionsWithComparerIEqualityComaparerString.Take(3)).Take(3);
					// The flagged call is the first position, ahead of the comparer examples.
					var secondaryNodes = new List<SyntaxNode>(1 + expressions.Count()) { GetPositionNode(expressionWithoutComparer) };
					secondaryNodes.AddRange(expressions.Select(GetPositionNode).ToArray());

					if (model.TryGetSymbol(expressionWithoutComparer, out IMethodSymbol expressionSymbol))
					{
						string member = null;
						// The message names the containing type for constructors and the method
						// name otherwise, e.g. 'HashSet' constructor or 'Contains' method.
						if (expressionSymbol.MethodKind == MethodKind.Constructor)
						{
							member = "\'" + expressionSymbol.ContainingType.Name + "\' constructor";
						}
						else
						{
							member = "\'" + expressionSymbol.Name + "\' method";
						}

						var message = string.Format(AnalyzerResources.V3224Message);
						var extendedMessage = string.Format(AnalyzerResources.V3224MessageVerbose, member, "\'" + t.Name + "\'");
						results.AppendError(this,
								secondaryNodes,
								message, extendedMessage,
								level, null, AnalyzerResources.V3224Message);

						return true;
					}
				}
			}

			return false;

			// Picks the node to highlight: the method name for obj.M(...), the identifier for
			// M(...), otherwise GetExpression of the callee; object creations are returned whole.
			ExpressionSyntax GetPositionNode(ExpressionSyntax origin)
			{
				if (origin is InvocationExpressionSyntax invocation)
				{
					if (invocation.Expression is MemberAccessExpressionSyntax member)
					{
						return member.Name;
					}
					if (invocation.Expression is IdentifierNameSyntax)
					{
						return invocation.Expression;
					}
					return invocation.Expression?.GetExpression() ?? origin;
				}
				return origin;
			}
		}

		private void CorrectStatistics(ExpressionSyntax node, IEnumerable<ExpressionSyntax> arguments, SemanticModelAdapter model, VisitInfo visitInfo)
		{
			// A comparer call whose comparer argument traces back to a parameter of the enclosing
			// code is taken out of both counts and out of the evidence map.
			if (_targetExprWithComparerAndItemTypes.ContainsKey(node))
			{
				var vvValues = VirtualValuesFinder.Create(model, visitInfo.ParentContainer, node, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken).GetVirtualValuesContainer(node);
				foreach (var arg in arguments)
				{
					var argType = model.GetTypeSymbol(arg);
					if (argType != null && (IsIEqualityComparerInterface(argType) || argType.AllInterfaces.Any(IsIEqualityComparerInterface)))
					{
						// Visits every identifier in the argument except those inside nested
						// argument lists.
						foreach (var identifier in arg.DescendantNodesAndSelf(n => !(n is ArgumentListSyntax)).OfType<IdentifierNameSyntax>())
						{
							// Each origin site of the identifier's virtual value, plus the
							// identifier itself, is checked for binding to a parameter.
							var ids = VirtualValuesUtils
								.GetReferenceVirtualValue(model, vvValues, identifier, true, default(CancellationToken), true, true)
								.FindAnnotations(OriginType.Value)
								.Select(a => a.Site)
								.ToList();

							ids.Add(identifier);

							foreach (var nodeSymbol in ids)
							{
								if (model.TryGetSymbol(nodeSymbol, out IParameterSymbol parameterSym) && !parameterSym.IsThis)
								{
									//problem here is that we consider just call and pass GetComparer in this call
									//such thing as not using the comparer is not taken into account
									var statistics = FindStatistic(_targetExprWithComparerAndItemTypes[node].itemType, node, model);
									if (statistics != null)
									{
										// Both counts drop because CollectStatistics counted this
										// call as a comparer call.
										statistics[0]--;
										statistics[1]--;
									}

									_targetExprWithComparerAndItemTypes.Remove(node);
									// One parameter-sourced identifier is enough; the call is
									// already gone from the map, so remaining arguments are not
									// examined.
									return;
								}
							}
						}
					}
				}
			}
			else if (_targetExprWithoutComparerAndItemTypes.ContainsKey(node))
			{
				// Outside any tracked body block there is nothing to compare against, so the call
				// stays counted.
				if (_mainBlock == null)
				{
					return;
				}

				var areAllFewLinesBefore = _targetExprWithComparerAndItemTypes
					.Where(
						kvp => kvp.Value.itemType.Equals(_targetExprWithoutComparerAndItemTypes[node]))
					.Select(kvp => kvp.Key)
					.Any(expr =>
				{
					if (_mainBlock.Contains(expr))
					{
						var line = expr.GetLineNumber();
						if (line >= node.GetLineNumber() - 75
							&& line <= node.GetLineNumber() + 75)
						{
							return true;
						}
					}

					return false;
				});

				if (areAllFewLinesBefore)
				{
					var statistics = FindStatistic(_targetExprWithoutComparerAndItemTypes[node], node, model);
					if (statistics != null)
					{
						// Only the total drops, since this call was never counted as using a
						// comparer; removal also keeps it from being reported.
						statistics[1]--;
					}

					_targetExprWithoutComparerAndItemTypes.Remove(node);
				}
			}
		}

		/// <summary>
		/// Discounts a no-comparer invocation whose collection variable is the same, compared by
		/// value, as the target of a constructor call that passed a comparer.
		/// </summary>
		private void CorrectStatistics(InvocationExpressionSyntax invocation, SemanticModelAdapter model, VisitInfo visitInfo)
		{
			if (_targetExprWithoutComparerAndItemTypes.TryGetValue(invocation, out var type))
			{
				var statistics = FindStatistic(type, invocation, model);
				if (statistics == null)
				{
					return;
				}

				var collection = GetCollectionVariable(invocation, model);
				if (collection == null)
				{
					return;
				}
				if (_targetExprWithComparerAndItemTypes.Keys.Any(expr1 =>
				{
					if (expr1 is BaseObjectCreationExpressionSyntax)
					{
						var otherCollection = GetCollectionVariable(expr1, model);
						if (otherCollection != null)
						{
							return SyntaxNodeUtils.AreNodesTheSameVariable(
								model, otherCollection, collection,
								SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways,
								null, null, true);
						}
					}

					return false;
				}))
				{
					_targetExprWithoutComparerAndItemTypes.Remove(invocation);
					// Only the total decreases, as for calls near comparer calls.
					statistics[1]--;
				}
			}
		}

		/// <summary>
		/// Looks up counts by item type first, then per collection; returns null when neither has
		/// an entry. The returned array is the stored one, so callers' decrements change the
		/// counts.
		/// </summary>
		private int[] FindStatistic(ITypeSymbol collectionItemType, ExpressionSyntax expression, SemanticModelAdapter model)
		{
			int[] statistic = null;
			if (!_statistics.TryGetValue(collectionItemType, out statistic))
			{
				var collectionVarNode = GetCollectionVariable(expression, model);
				if (!model.TryGetSymbol(collectionVarNode, out ISymbol collectionSymbol))
				{
					return null;
				}

				if (!_accurateStatistics.TryGetValue((collectionSymbol, collectionItemType), out statistic))
				{
					return null;
				}
			}

			return statistic;
		}

		private void CollectStatistics(SemanticModelAdapter model, CompilationUnitSyntax node)
		{
			// Each entry holds the references to one method; the first reference decides whether
			// an overload with an IEqualityComparer<T> parameter exists, and only then are all
			// references counted.
			var callersFound = CallersFindingUtils.GetFilteredCallers(
								model,
								SymbolKind.Method,
								null);

			foreach (var methodSymbolCaller in callersFound)
			{
				var reference = methodSymbolCaller.Value.FirstOrDefault();

				if (!(reference?.GetSyntax() is ExpressionSyntax syntaxNode))
				{
					continue;
				}

				if (!HasOverloadWithIEqualityComparerParameter(syntaxNode, model))
				{
					continue;
				}

				foreach (var syntaxReference in methodSymbolCaller.Value)
				{
					if (!(syntaxReference.GetSyntax() is ExpressionSyntax caller))
					{
						continue;
					}

					// Only invocations and object creations are counted; other reference forms are
					// skipped.
					if (!((caller is InvocationExpressionSyntax) || (caller is BaseObjectCreationExpressionSyntax)))
					{
						continue;
					}

					var callerModel = model.GetModelAdapter(caller);
					if (callerModel == null)
					{
						continue;
					}

					// Later symbol lookups in this loop use the adapter for the caller's own tree.
					model = callerModel;
					if (caller.IsInsideUnitTestMarked(model))
					{
						continue;
					}

					// Calls whose item type cannot be determined are not counted at all.
					var itemType = GetCollectionItemType(caller, model);
					if (itemType == null)
					{
						continue;
					}

					ISymbol collectionSymbol = null;
					// String, object, interface, type-parameter, abstract and base item types are
					// counted per collection symbol, and such calls with no resolvable collection
					// are skipped; other item types share one count per type.
					if (itemType.SpecialType == SpecialType.System_String
						|| itemType.SpecialType == SpecialType.System_Object
						|| itemType.TypeKind == TypeKind.Interface
						|| itemType.TypeKind == TypeKind.TypeParameter
						|| itemType.IsAbstract
						|| itemType.IsBaseType())
					{
						var collectionVariableNode = GetCollectionVariable(caller, model);
						if (collectionVariableNode == null
							|| !model.TryGetSymbol(collectionVariableNode, out collectionSymbol))
						{
							continue;
						}

						var key = (collectionSymbol, itemType);
						if (!_accurateStatistics.ContainsKey(key))
						{
							_accurateStatistics.Add(key, new int[2]);
						}

						// Totals include callers from every tree returned, while comparer counts
						// below grow only for callers in the current tree.
						_accurateStatistics[key][1]++;
					}
					else
					{
						if (!_statistics.ContainsKey(itemType))
						{
							_statistics.Add(itemType, new int[2]);
						}

						_statistics[itemType][1]++;
					}

					var argExpressions = caller.GetArgumentExpressions(model, false);
					// The first argument typed as IEqualityComparer<T>, or implementing it, is
					// taken as the comparer.
					ITypeSymbol comparerType = null;
					foreach (var arg in argExpressions)
					{
						var argType = model.GetTypeSymbol(arg);
						if (argType != null && (IsIEqualityComparerInterface(argType) || argType.AllInterfaces.Any(IsIEqualityComparerInterface)))
						{
							comparerType = argType;
							break;
						}
					}

					// Only calls in the tree being analyzed become candidates or evidence.
					if (caller.SyntaxTree == node.SyntaxTree)
					{
						if (comparerType != null)
						{
							// A caller already recorded is not counted again as a comparer call.
							if (!_targetExprWithComparerAndItemTypes.ContainsKey(caller))
							{
								// Follows the classification above: item types in _statistics are
								// counted there, and collectionSymbol is set only in the
								// per-collection case.
								if (_statistics.ContainsKey(itemType))
								{
									_statistics[itemType][0]++;
								}
								else if (collectionSymbol != null)
								{
									var key = (collectionSymbol, itemType);
									if (_accurateStatistics.ContainsKey(key))
									{
										_accurateStatistics[key][0]++;
									}
								}
								_targetExprWithComparerAndItemTypes.Add(caller, (itemType, comparerType));
							}
						}
						else
						{
							if (!_targetExprWithoutComparerAndItemTypes.ContainsKey(caller))
							{
								_targetExprWithoutComparerAndItemTypes.Add(caller, itemType);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Matches only the generic IEqualityComparer&lt;T&gt; in System.Collections.Generic; the
		/// non-generic one in System.Collections is rejected.
		/// </summary>
		private bool IsIEqualityComparerInterface(ITypeSymbol type)
		{
			return type is INamedTypeSymbol nts
				&& nts.TypeKind == TypeKind.Interface
				&& nts.Name == "IEqualityComparer"
				&& nts.ContainingNamespace.ToString() == "System.Collections.Generic"
				&& nts.TypeArguments.Length == 1;
		}

		/// <summary>
		/// Tries three sources in order, returning null if none fits: the return type of a method
		/// passed as first argument, the first type argument of the expression's own type, and the
		/// first type argument of the collection the call targets.
		/// </summary>
		private ITypeSymbol GetCollectionItemType(ExpressionSyntax expression, SemanticModelAdapter model)
		{
			if (expression is InvocationExpressionSyntax invocationExpression)
			{
				ExpressionSyntax firstArgumentExpression = invocationExpression.ArgumentList.Arguments.FirstOrDefault()?.Expression;
				// A first argument resolving to a method that returns neither bool nor void gives
				// its return type; predicates and void-returning methods fall through.
				if (firstArgumentExpression != null
					&& model.TryGetSymbol(firstArgumentExpression, out IMethodSymbol argSym)
					&& argSym.ReturnType.SpecialType != SpecialType.System_Boolean
					&& argSym.ReturnType.SpecialType != SpecialType.System_Void)
				{
					return argSym.ReturnType;
				}
			}

			var nameSym = model.GetTypeSymbol(expression) as INamedTypeSymbol;
			if (nameSym != null)
			{
				// For example new HashSet<Foo>() yields Foo, and a Dictionary<K, V> yields K.
				if (nameSym.TypeArguments.Length > 0)
				{
					return nameSym.TypeArguments[0];
				}
			}

			if (expression is InvocationExpressionSyntax innerInvocationExpression)
			{
				// Reached when the call's own result has no type arguments, such as a bool result;
				// the targeted collection's type then supplies the item type.
				var target = GetTargetCollectionExpression(innerInvocationExpression, model);
				if (target != null)
				{
					var invocationNameSyntax = model.GetTypeSymbol(target) as INamedTypeSymbol;
					if (invocationNameSyntax != null)
					{
						if (invocationNameSyntax.TypeArguments.Length > 0)
						{
							return invocationNameSyntax.TypeArguments[0];
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the expression from GetCaller when its type implements the non-generic
		/// IEnumerable, otherwise the first argument whose type does; null if neither.
		/// </summary>
		private ExpressionSyntax GetTargetCollectionExpression(InvocationExpressionSyntax invocation, SemanticModelAdapter model)
		{
			var caller = invocation.GetCaller();
			if (caller != null)
			{
				var typeSymbol = model.GetTypeSymbol(caller);
				if (typeSymbol != null)
				{
					if (typeSymbol.AllInterfaces.Any(i => i.SpecialType == SpecialType.System_Collections_IEnumerable))
					{
						return caller;
					}
				}
			}

			foreach (var arg in invocation.ArgumentList.Arguments.Select(a => a.Expression))
			{
				var argTypeSymbol = model.GetTypeSymbol(arg);
				if (argTypeSymbol != null)
				{
				  if (argTypeSymbol.AllInterfaces.Any(i => i.SpecialType == SpecialType.System_Collections_IEnumerable))
					{
						return arg;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Resolves the syntax naming the collection a call or creation works on: calls follow
		/// their target collection expressions, creations climb to the enclosing assignment target
		/// or variable declarator.
		/// </summary>
		private SyntaxNode GetCollectionVariable(ExpressionSyntax expression, SemanticModelAdapter model)
		{
			bool inInvocation = false;
			// Each pass replaces a call with its target collection expression, so a chain of calls
			// is followed until a non-call expression, or null, remains.
			for (; expression is InvocationExpressionSyntax invocation;)
			{
				inInvocation = true;
				var newExpr = GetTargetCollectionExpression(invocation, model);
				if (newExpr == null)
				{
					SyntaxNode newParent = invocation;
					for (; newParent != null && !(newParent is StatementSyntax || newParent is ArgumentSyntax); newParent = newParent.Parent) ;
					expression = (newParent as AssignmentExpressionSyntax)?.Left;
				}
				else
				{
					expression = newExpr;
				}
			}

			// After any invocation was followed, whatever the loop ended on is the answer, which
			// may be null.
			if (inInvocation)
			{
				return expression;
			}

			if (expression is BaseObjectCreationExpressionSyntax objectCreation)
			{
				SyntaxNode collection = null;
				// Stops at the enclosing statement or argument, so a creation passed directly as
				// an argument yields null. Example: var s = new HashSet<T>(cmp); gives the
				// declarator s, and field = new HashSet<T>(cmp) gives field.
				for (SyntaxNode parent = objectCreation; parent != null && !(parent is StatementSyntax || parent is ArgumentSyntax); parent = parent.Parent)
				{
					if (parent is AssignmentExpressionSyntax assignment)
					{
						collection = assignment.Left;
						break;
					}
					if (parent is VariableDeclaratorSyntax variableDecl)
					{
						collection = variableDecl;
						break;
					}
				}

				return collection;
			}

			// Other expression kinds have no collection variable.
			return null;
		}
	}
}
