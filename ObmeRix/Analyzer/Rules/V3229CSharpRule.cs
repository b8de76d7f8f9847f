/*
 * Reports a GetHashCode override that calls GetHashCode on a mutable reference-type collection
 * which the same type also reads inside an Equals method. VisitMethodDeclaration sets a shared
 * flag when the visitor enters a GetHashCode override and clears it after that declaration's
 * subtree, so VisitInvocationExpression acts only on calls inside it. Each matching call's
 * receiver is filtered by type, then its other references are traced up through calling methods to
 * an Equals method. The argument list of the GetHashCode call opens each report's location list.
 * Set comparisons or loop headers on the path lower the report's level from 3 to 2.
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
using BelraVex.ObmeRix.Rules.RulesUtils;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3229CSharpRule : ISingleErrorCodeRule, IVisitInvocationExpressionRule, IVisitMethodDeclarationRule
	{
		/// <summary>
		/// Shared between the two visit methods, so a method declaration must be visited before the
		/// invocations in its body.
		/// </summary>
		private bool _insideGetHashCodeDeclaration;

		/// <summary>
		/// Options for matching each found reference against the receiver, so casts, `as`,
		/// volatile, and constants, enums or literals with equal values still count as the same
		/// variable.
		/// </summary>
		private const SyntaxNodeUtils.NodesComparrisonOptions _compareOptions =
			SyntaxNodeUtils.NodesComparrisonOptions.CompareByExpressionValue |
			SyntaxNodeUtils.NodesComparrisonOptions.CompareEnumsByValue |
			SyntaxNodeUtils.NodesComparrisonOptions.CompareConstByValue |
			SyntaxNodeUtils.NodesComparrisonOptions.CompareLiteralByValue |
			SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueRest |
			SyntaxNodeUtils.NodesComparrisonOptions.IgnoreCast |
			SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile |
			SyntaxNodeUtils.NodesComparrisonOptions.CompareStructConditionalAccessAndMemberAccess |
			SyntaxNodeUtils.NodesComparrisonOptions.IgnoreCastAs;

		public string ErrorCode => "V3229";

		/// <summary>
		/// Default level; a risky path or a receiver built by a call that returns a new value
		/// lowers it to Math.Max(3 - 1, 1) = 2.
		/// </summary>
		public uint Level => 3u;

		public uint CWEId => 0u;

		public AnalyzerType AnalyzerType => AnalyzerType.CSharp;

		public void VisitMethodDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, MethodDeclarationSyntax node, AnalysisResults results)
		{
			// IsGetHashCodeSymbol follows the override chain, so an override in any derived class
			// resolves to object.GetHashCode and matches.
			if (model.TryGetSymbol(node, out IMethodSymbol symbol) && IsGetHashCodeSymbol(symbol))
			{
				_insideGetHashCodeDeclaration = true;
				// The handler resets the flag once the declaration is visited, so calls in later
				// members are ignored.
				visitInfo.AfterNodeVisit += (s, e) => _insideGetHashCodeDeclaration = false;
			}
		}

		public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
		{
			if (!_insideGetHashCodeDeclaration)
			{
				return;
			}

			if (!model.TryGetSymbol(node, out IMethodSymbol nodeSymbol))
			{
				return;
			}
			// Overrides are not followed here: the invoked symbol must itself be declared on
			// object and be named GetHashCode.
			if (!IsGetHashCodeSymbol(nodeSymbol, true))
			{
				return;
			}

			var level = Level;
			var caller = (ExpressionSyntax)SyntaxNodeUtils.GetCaller(node);
			// An unqualified call or base.GetHashCode() has no collection receiver to check.
			if (caller is null || caller is BaseExpressionSyntax)
			{
				return;
			}
			var collectionTypeSymbol = model.GetTypeSymbol(caller);
			// Value types, records and receivers with no known type are skipped.
			if (collectionTypeSymbol is null || !collectionTypeSymbol.IsReferenceType || collectionTypeSymbol.IsRecord)
			{
				return;
			}
			if (!IsCollectionType(collectionTypeSymbol))
			{
				return;
			}
			if (IsImmutableCollection(collectionTypeSymbol))
			{
				return;
			}
			// ContainingType is null for a top-level type, and IsCollectionType returns false for
			// null, so only types nested inside a collection type are skipped.
			if (IsCollectionType(collectionTypeSymbol.ContainingType))
			{
				return;
			}

			bool isCorrect = false;
			bool isInterprocedural = false;
			bool isRisk = false;
			bool isRecursive = false;
			List<SyntaxNode> locations = new();

			// collection callers could be the following expressions:
			// Array, ToArray, ToList, ToHashSet, Clone, etc
			// so we ignore them
			if (caller is InvocationExpressionSyntax callerInvocation && model.IsReturnsNewValueMethod(callerInvocation) is true)
			{
				// A receiver produced by a call returning a new value is reported without
				// searching for Equals; isCorrect only lowers the level.
				locations.Add(node.ArgumentList);
				isCorrect = true;
			}
			else
			{
				foreach (var reference in CallersFindingUtils.GetCallers(caller, model))
				{
					if (reference.GetSyntax() is not ExpressionSyntax usage)
					{
						continue;
					}
					// Skips the receiver of this GetHashCode call itself.
					if (node.Contains(usage))
					{
						continue;
					}
					// GetFullVarExpression widens `x` in `this.x` or `a?.x` to the whole access,
					// so it is compared against the receiver as written.
					if (!SyntaxNodeUtils.AreNodesTheSameVariable(
									model,
									caller,
									GetFullVarExpression(usage),
									options: V3229CSharpRule._compareOptions)
					)
					{
						continue;
					}
					List<SyntaxNode> callers = new();
					List<SyntaxNode> declarations = new();
					// callers receives the path from the usage up through calling methods;
					// declarations receives each method declaration visited, the last being the
					// Equals method when this returns true.
					if (IsCalledInsideEquals(usage, model, callers, declarations))
					{
						// Each qualifying usage restarts the locations, so without a risk break
						// the last such usage decides the report.
						locations.Clear();
						locations.Add(node.ArgumentList);
						isInterprocedural = true;
						var toHighlight = declarations.Last();

						foreach (var expr in callers)
						{
							var debugTestParent = expr.Parent;
							var argOrExpr = (SyntaxNode)debugTestParent;
							// Climbs from each path node's parent while still inside an expression
							// or argument, looking for the enclosing call that consumes the value.
							while (argOrExpr is ExpressionSyntax or ArgumentSyntax or ArgumentListSyntax)
							{
								if (model.TryGetSymbol(argOrExpr, out IMethodSymbol? methodSymbol) && methodSymbol.IsOverride is false)
								{
									var argInvocation = argOrExpr.Parent as InvocationExpressionSyntax;
									// If currently analyzed node is an invocation's expression, then goto related method's symbol.
									if (argInvocation is not null && argInvocation.Expression == argOrExpr)
									{
										// The node is the callee part of an invocation, such as
										// `x.M`, so the climb moves to the invocation itself.
										argOrExpr = argOrExpr.Parent;
										continue;
									}

									// An == or != that binds to an operator method means the
									// collection is compared as an equality operand, which counts
									// as recursive rather than risky.
									if (argOrExpr.IsKindEqual(SyntaxKind.EqualsExpression, SyntaxKind.NotEqualsExpression))
									{
										isRecursive = true;
										break;
									}

									if (argOrExpr is not InvocationExpressionSyntax invocation)
									{
										break;
									}

									const string LinqEnumerable = "System.Linq.Enumerable";
									const string LinqMemoryExtensions = "System.MemoryExtensions";
									const string ICollectionExtensions = "System.Collections.Generic.ISet<T>";

									// object.Equals or object.ReferenceEquals marks the path
									// recursive; any other object method ends the climb.
									if (methodSymbol.ContainingType?.SpecialType is SpecialType.System_Object)
									{
										if (methodSymbol.Name != "Equals" && methodSymbol.Name != "ReferenceEquals")
										{
											break;
										}
										else
										{
											isRecursive = true;
											break;
										}
									}
									else if (methodSymbol.ContainingType?.OriginalDefinition.FullName() is LinqEnumerable or LinqMemoryExtensions
										&& (methodSymbol.Name is "SequenceEqual" or "Except" or "Intersect" or "Union")
									)
									{
										// The collection is passed to a LINQ or MemoryExtensions
										// sequence or set operation, so the report also points at
										// that call's arguments.
										isRisk = true;
										locations.Add(invocation.ArgumentList);
										break;
									}
									else if (methodSymbol.ContainingType?.OriginalDefinition.FullName() is ICollectionExtensions
										&& methodSymbol.Name is "SetEquals"
									)
									{
										isRisk = true;
										locations.Add(invocation.ArgumentList);
										break;
									}
									else
									{
										break;
									}
								}

								argOrExpr = argOrExpr.Parent;
							}

							// A usage in a loop's condition or a foreach's source expression is
							// also treated as a risk.
							if (!isRisk && usage.IsInsideLoop(out var looparound))
							{
								if ((looparound is ForStatementSyntax forStatement && forStatement.Condition?.Contains(usage) is true)
									|| (looparound is ForEachStatementSyntax forEachStatement
										&& forEachStatement.Expression.Contains(usage))
									|| (looparound is WhileStatementSyntax whileStatement && whileStatement.Condition.Contains(usage))
									|| (looparound is DoStatementSyntax doStatement && doStatement.Condition.Contains(usage))
								)
								{
									locations.Add(usage);
									isRisk = true;
								}
							}

							// With only the GetHashCode argument list collected so far, the path
							// node becomes the second location.
							if (locations.Count == 1)
							{
								locations.Add(expr);
							}
							if (isRisk)
							{
								break;
							}
						}
						// When the last location is outside the Equals declaration, the path node
						// added last is appended as the location inside Equals.
						if (!toHighlight.Contains(locations.Last()))
						{
							locations.Add(callers.Last());
						}
						if (isRisk)
						{
							break;
						}
					}
				}
			}

			// Example: an interprocedural path with isRecursive set but isRisk clear returns
			// without a report; a path with no Equals at all returns as well.
			if (!isCorrect)
			{
				if (!isInterprocedural)
				{
					return;
				}
				if (!isRisk && isRecursive)
				{
					return;
				}
			}
			if (isRisk || isCorrect)
			{
				level = Math.Max(level - 1, 1);
			}
			// Names the receiver's symbol kind for the message: "variable" by default, otherwise
			// "field" or "property".
			var declarationOfV3124Verbose = "variable";
			if (model.TryGetSymbol(caller, out ISymbol symbol))
			{
				if (symbol.Kind == SymbolKind.Field)
				{
					declarationOfV3124Verbose = "field";
				}
				else if (symbol.Kind == SymbolKind.Property)
				{
					declarationOfV3124Verbose = "property";
				}
			}
			string message = string.Format(AnalyzerResources.V3229Message, declarationOfV3124Verbose);
			string rawMessage = string.Format(AnalyzerResources.V3229MessageVerbose, caller.GetNormalizedText(), declarationOfV3124Verbose);
			results.AppendError(this, locations, message, rawMessage, level, verboseMessageTemplate: AnalyzerResources.V3229MessageVerbose);
		}

		/// <summary>
		/// Finds the nearest enclosing declaration of node; a non-method declaration or one already
		/// in the buffer returns false. Otherwise node is added to interprocWay and the method is
		/// tested as Equals. If it is not, each unqualified invocation of that method is searched
		/// recursively, and the buffer stops cycles between mutually calling methods.
		/// </summary>
		private bool IsCalledInsideEquals(SyntaxNode node, SemanticModelAdapter model, List<SyntaxNode> interprocWay, List<SyntaxNode>? checkedDeclarationsBuffer = null)
		{
			checkedDeclarationsBuffer ??= new List<SyntaxNode>();
			foreach (SyntaxNode parent in node.Ancestors())
			{
				SyntaxKind kind = parent.Kind();
				if (SyntaxNodeUtils.IsDeclaration(kind))
				{
					var methodDeclaration = parent as MethodDeclarationSyntax;
					if (methodDeclaration is null)
					{
						return false;
					}
					if (checkedDeclarationsBuffer.Contains(methodDeclaration))
					{
						return false;
					}
					checkedDeclarationsBuffer.Add(methodDeclaration);
					interprocWay.Add(node);
					if (model.TryGetSymbol(methodDeclaration, out IMethodSymbol symbol) && IsEqualsSymbol(symbol))
					{
						return true;
					}
					foreach (SyntaxReference reference in CallersFindingUtils.GetCallers(methodDeclaration, model))
					{
						var usage = reference.GetSyntax();
						if (usage is not InvocationExpressionSyntax invocation)
						{
							continue;
						}

						// Calls with a receiver, such as `other.M()`, are skipped; only
						// unqualified calls are followed.
						var invocationCaller = SyntaxNodeUtils.GetCaller(invocation);
						if (invocationCaller is not null)
						{
							continue;
						}
						if (IsCalledInsideEquals(usage, model, interprocWay, checkedDeclarationsBuffer))
						{
							return true;
						}
						// Drops path entries added by a failed recursive search, restoring
						// interprocWay to end with node before the next caller is tried.
						while (interprocWay.Last() != node)
						{
							interprocWay.RemoveAt(interprocWay.Count - 1);
						}
					}
					// Only the innermost declaration is examined; outer ancestors are ignored.
					break;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the outermost access that ends in varExpr: for `a.b`, given `b`, it returns
		/// `a.b`; for `a?.b?.c`, given `c`, it climbs through each conditional access whose
		/// WhenNotNull is the current node.
		/// </summary>
		private ExpressionSyntax GetFullVarExpression(ExpressionSyntax varExpr)
		{
			ExpressionSyntax expressionToCheck = varExpr;

			// a.Clear();
			if (varExpr.Parent is MemberAccessExpressionSyntax memberAcessExpression)
			{
				if (memberAcessExpression.Name == varExpr)
				{
					expressionToCheck = memberAcessExpression;
				}
			}
			// a?.Clear()
			else if (varExpr.Parent is MemberBindingExpressionSyntax memberBinding)
			{
				expressionToCheck = memberBinding;
			}

			// a?.b?.c
			while (expressionToCheck.Parent is ConditionalAccessExpressionSyntax condition)
			{
				if (condition.WhenNotNull == expressionToCheck)
				{
					expressionToCheck = condition;
					continue;
				}
				break;
			}

			return expressionToCheck;
		}

		/// <summary>
		/// Treats as immutable any interface type whose name contains "readonly" in any case, and
		/// any type that is or implements an interface from System.Collections.Immutable.
		/// </summary>
		private bool IsImmutableCollection(ITypeSymbol type)
		{
			if (type.TypeKind == TypeKind.Interface && type.Name.ToLower().Contains("readonly"))
			{
				return true;
			}
			else
			{
				var implementations = type.AllInterfaces.ToList();
				if (type.TypeKind == TypeKind.Interface)
				{
					implementations.Add(type as INamedTypeSymbol);
				}

				return implementations.Any(i => i.ContainingNamespace.ToString() == "System.Collections.Immutable");
			}
		}

		/// <summary>
		/// A collection is any non-string type that is or implements IEnumerable or
		/// IEnumerable&lt;T&gt;; an interface type is added to its own interface list because
		/// AllInterfaces does not include the type itself.
		/// </summary>
		private bool IsCollectionType(ITypeSymbol type)
		{
			if (type == null)
			{
				return false;
			}

			if (type.SpecialType == SpecialType.System_String)
			{
				// String is supposed to be immutable
				return false;
			}

			var implementations = type.AllInterfaces.ToList();
			if (type.TypeKind == TypeKind.Interface)
			{
				implementations.Add(type as INamedTypeSymbol);
			}

			return implementations.Any(i =>
			{
				switch (i.SpecialType)
				{
					case SpecialType.System_Collections_IEnumerable:
					case SpecialType.System_Collections_Generic_IEnumerable_T:
						return true;
					default:
						return false;
				}
			});
		}

		/// <summary>
		/// With overrides followed, any override resolves to its root method, which must be
		/// object.GetHashCode; a null OverriddenMethod ends the walk at the current symbol.
		/// </summary>
		private bool IsGetHashCodeSymbol(IMethodSymbol methodSymbol, bool ignoreOverrides = false)
		{
			if (methodSymbol is null)
			{
				return false;
			}
			if (!ignoreOverrides)
			{   // gets base type's method symbol if the node is an override method declaration
				while (methodSymbol.IsOverride)
				{
					if (methodSymbol.OverriddenMethod is null)
					{   // sometimes Roslyn returns incorrect value for IsOverride for methods with incorrect syntax
						break;
					}
					methodSymbol = methodSymbol.OverriddenMethod;
				}
			}
			return methodSymbol.ContainingType?.SpecialType is SpecialType.System_Object && methodSymbol.Name == "GetHashCode";
		}

		/// <summary>
		/// Matches a public bool Equals whose root is declared on object, or a one-parameter Equals
		/// on a type implementing System.IEquatable&lt;T&gt; whose T equals the parameter type; for
		/// `class P : IEquatable&lt;P&gt;`, `public bool Equals(P other)` matches.
		/// </summary>
		private bool IsEqualsSymbol(IMethodSymbol methodSymbol, bool ignoreOverrides = false)
		{
			if (!ignoreOverrides)
			{   // gets base type's method symbol if the node is an override method declaration
				while (methodSymbol.IsOverride)
				{
					if (methodSymbol.OverriddenMethod is null)
					{   // sometimes Roslyn returns incorrect value for IsOverride for methods with incorrect syntax
						break;
					}
					methodSymbol = methodSymbol.OverriddenMethod;
				}
			}

			return methodSymbol.ReturnType?.SpecialType is SpecialType.System_Boolean
				&& methodSymbol.DeclaredAccessibility is Accessibility.Public
				&& methodSymbol.Name == "Equals"
				&& ((
					methodSymbol.ContainingType?.SpecialType is SpecialType.System_Object
				) || (
					methodSymbol.Parameters.Length == 1
					&& methodSymbol.ContainingType?.AllInterfaces.FirstOrDefault(i => i.TypeParameters.Count() == 1
						&& i.ContainingNamespace.ToString() == "System"
						&& i.Name == "IEquatable"
						&& i.TypeArguments[0].Equals(methodSymbol.Parameters[0].Type)
					) != null
				));
		}
	}
}
