/*
 * Reports calls to Enumerable.OfType<T> whose type argument shares no inheritance line with the
 * element type of the source sequence, so the filter can let no item through.
 * VisitInvocationExpression resolves the call and takes T from the method. It takes the element
 * type from the IEnumerable<X> that the source expression is or implements, then hands both types
 * to the ContainsError overloads. When either side is a type parameter, its constraint types stand
 * in for it. Every pairing must test as incompatible in OfTypeReturnsEmptyCollection before an
 * error is appended at the method name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
	public class V3194CSharpRule : ISingleErrorCodeRule, IVisitInvocationExpressionRule
	{
		public string ErrorCode => "V3194";

		public uint Level => 1;

		public uint CWEId => 704;

		public EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType AnalyzerType => EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.Csharp;

		public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
		{
			// Only member-access calls go on; collectionNode is the expression before the dot and
			// maybeNameNode is the called name, which later carries the report.
			if (!SyntaxNodeUtils.TryExplodeAccessExpression(node.Expression, out var collectionNode, out var maybeNameNode))
			{
				return;
			}

			if (!model.TryGetSymbol<IMethodSymbol>(node, out var methodSymbol))
			{
				return;
			}

			// The resolved symbol, not the name in the syntax, decides that this is
			// System.Linq.Enumerable.OfType, so a user method that happens to be named OfType is
			// ignored.
			if (!methodSymbol.IsGenericMethod || !methodSymbol.ContainingType.AreTypesEqual(typeof(Enumerable)) || methodSymbol.Name != nameof(Enumerable.OfType))
			{
				return;
			}

			if (!TryGetTypeForOfTypeFilter(methodSymbol, out var typeForOfType))
			{
				return;
			}

			SyntaxNode typeForCollectionItemNode = collectionNode;

			// When the resolved method is static and gets a single argument, that argument is the
			// source sequence, as in Enumerable.OfType<int>(items); otherwise the receiver before
			// the dot is used.
			if (methodSymbol.IsStatic && node.ArgumentList?.Arguments.Count == 1)
			{
				typeForCollectionItemNode = node.ArgumentList?.Arguments[0]?.Expression;
			}

			if (!TryGetTypeForCollectionItem(model, typeForCollectionItemNode, out var typeForCollectionItem))
			{
				return;
			}

			// Each flag is true only when the type is a type parameter, and the out array then
			// holds its declared constraint types.
			var thereIsConstraintsOnTypeForOfType = TryGetConstraintTypesGeneric(typeForOfType, out var constraintTypesForOfType);
			var thereIsConstraintsOnTypeForCollectionItem = TryGetConstraintTypesGeneric(typeForCollectionItem, out var constraintTypesForCollectionItem);

			// A type parameter with no constraint types can be bound to anything, so no verdict is
			// possible and nothing is reported.
			if (thereIsConstraintsOnTypeForOfType && constraintTypesForOfType.IsEmpty || thereIsConstraintsOnTypeForCollectionItem && constraintTypesForCollectionItem.IsEmpty)
			{
				return;
			}

			// The branches use single types or constraint lists for each side; the ContainsError
			// overloads wrap single types in one-item lists, so one pairwise loop handles every
			// case.
			if (thereIsConstraintsOnTypeForOfType && thereIsConstraintsOnTypeForCollectionItem)
			{
				if (!ContainsError(constraintTypesForOfType, constraintTypesForCollectionItem))
				{
					return;
				}
			} 
			else if (thereIsConstraintsOnTypeForOfType)
			{
				if (!ContainsError(constraintTypesForOfType, typeForCollectionItem))
				{
					return;
				}
			}
			else if (thereIsConstraintsOnTypeForCollectionItem)
			{
				if (!ContainsError(typeForOfType, constraintTypesForCollectionItem))
				{
					return;
				}
			}
			else
			{
				if (!ContainsError(typeForOfType, typeForCollectionItem))
				{
					return;
				}
			}

			results.AppendError(this, maybeNameNode, AnalyzerResources.V3194Message, string.Format(AnalyzerResources.V3194MessageVerbose, typeForCollectionItemNode.ToString().Trim('.'), typeForOfType), verboseMessageTemplate: AnalyzerResources.V3194MessageVerbose);
		}

		/// <summary>
		/// Extract T type for IEnumerable type
		/// </summary>
		private bool TryGetTypeForOfTypeFilter(IMethodSymbol methodSymbol, out ITypeSymbol typeForOfType)
		{
			typeForOfType = null;

			var methodTypeArguments = methodSymbol.TypeArguments;

			if (methodTypeArguments.Length != 1)
			{
				return false;
			}

			typeForOfType = methodTypeArguments[0];

			return true;
		}

		/// <summary>
		/// Extract type of collection item (не IEnumerable)
		/// </summary>
		private bool TryGetTypeForCollectionItem(SemanticModelAdapter model, SyntaxNode node, out ITypeSymbol typeCollectionItem)
		{
			typeCollectionItem = null;

			var typeSymbol = model.GetTypeSymbol(node);

			if (typeSymbol == null)
			{
				return false;
			}

			// A source typed directly as IEnumerable<X> yields X here, because the AllInterfaces
			// of an interface does not list the interface itself.
			if (typeSymbol is INamedTypeSymbol namedTypeSymbol && IsIEnumerable(namedTypeSymbol))
			{
				if (namedTypeSymbol.TypeArguments.Length == 1)
				{
					typeCollectionItem = namedTypeSymbol.TypeArguments[0];
					return true;
				}
			}

			// Otherwise the first implemented IEnumerable<X> found is used, so a type implementing
			// it for several element types is judged by that one only; a source with none, such as
			// a non-generic collection, stops the check.
			var iEnumerableType = typeSymbol.AllInterfaces.FirstOrDefault(IsIEnumerable);

			if (iEnumerableType == null || iEnumerableType.TypeArguments.Length != 1)
			{
				return false;
			}

			typeCollectionItem = iEnumerableType.TypeArguments.First();

			return true;
		}

		/// <summary>
		/// Matches on namespace and name without checking arity; the callers then require exactly
		/// one type argument.
		/// </summary>
		private bool IsIEnumerable(INamedTypeSymbol type)
		{
			return SymbolNameCache.GetCachedSymbolString(type.ContainingNamespace) == "System.Collections.Generic" &&
				   type.Name == "IEnumerable";
		}

		private bool ContainsError(ITypeSymbol typeOfType, ITypeSymbol typeCollectionItem)
		{
			return ContainsError(new List<ITypeSymbol> { typeOfType }, new List<ITypeSymbol> { typeCollectionItem });
		}

		private bool ContainsError(ITypeSymbol typeOfType, IEnumerable<ITypeSymbol> constraintTypesForCollectionItem)
		{
			return ContainsError(new List<ITypeSymbol> { typeOfType }, constraintTypesForCollectionItem);
		}

		private bool ContainsError(IEnumerable<ITypeSymbol> constraintTypesForOfType, ITypeSymbol typeCollectionItem)
		{
			return ContainsError(constraintTypesForOfType, new List<ITypeSymbol> { typeCollectionItem });
		}

		/// <summary>
		/// Returns true only if every pairing of an OfType candidate with an item candidate is
		/// incompatible; the first compatible pair ends the search with false. Empty input gives
		/// true, which is why the visitor returns early on empty constraint lists.
		/// </summary>
		private bool ContainsError(IEnumerable<ITypeSymbol> constraintTypesForOfType, IEnumerable<ITypeSymbol> constraintTypesForCollectionItem)
		{
			foreach (var currentTypeForOfType in constraintTypesForOfType)
			{
				foreach (var currentTypeForCollectionItem in constraintTypesForCollectionItem)
				{
					if (!OfTypeReturnsEmptyCollection(currentTypeForOfType, currentTypeForCollectionItem))
					{
						return false;
					}
				}
			}

			return true;
		}

		private bool OfTypeReturnsEmptyCollection(ITypeSymbol typeForOfType, ITypeSymbol typeForCollectionItem)
		{
			// Every value is an object, so object on either side leaves a match possible.
			if (IsObjectType(typeForOfType) || IsObjectType(typeForCollectionItem))
			{
				return false;
			}

			// IsAbstract is also true for interfaces, so an abstract or interface type facing an
			// unsealed type is assumed reachable through some derived class; the next check
			// mirrors this the other way round.
			if (typeForOfType.IsAbstract && !typeForCollectionItem.IsSealed)
			{
				return false;
			}

			if (typeForCollectionItem.IsAbstract && !typeForOfType.IsSealed)
			{
				return false;
			}

			// Each list holds the type itself, its base types and its interfaces; finding either
			// type in the other's list means a match is possible.
			var collectionItemsBaseTypes = typeForCollectionItem.GetAllBaseTypesInterfacesAndSelf().ToList();
			var typeForOfTypeBaseTypes = typeForOfType.GetAllBaseTypesInterfacesAndSelf().ToList();

			ITypeSymbol typeForCollectionItemExcludingNullable;
			// For Nullable<U>, the hierarchy of U is added and U becomes the comparison target.
			// Example: with int? items and OfType<int>, the item list then contains int, so the
			// result is false.
			if(typeForCollectionItem is INamedTypeSymbol namedCollectionItem && namedCollectionItem.IsNullable())
			{
				typeForCollectionItemExcludingNullable = namedCollectionItem.TypeArguments.First();
				collectionItemsBaseTypes.AddRange(typeForCollectionItemExcludingNullable.GetAllBaseTypesInterfacesAndSelf());
			} 
			else
			{
				typeForCollectionItemExcludingNullable = typeForCollectionItem;
			}

			ITypeSymbol typeForOfTypeExcludingNullable;
			if(typeForOfType is INamedTypeSymbol namedOfType && namedOfType.IsNullable())
			{
				typeForOfTypeExcludingNullable = namedOfType.TypeArguments.First();
				typeForOfTypeBaseTypes.AddRange(typeForOfTypeExcludingNullable.GetAllBaseTypesInterfacesAndSelf());
			}
			else
			{
				typeForOfTypeExcludingNullable = typeForOfType;
			}

			var collectionItemContainsTypeForOfType = collectionItemsBaseTypes.Any(currentCoolItemType => currentCoolItemType.Equals(typeForOfTypeExcludingNullable, SymbolEqualityComparer.Default));
			var typeForOfTypeContainsCollectionItem = typeForOfTypeBaseTypes.Any(currentTypeForOfType => currentTypeForOfType.Equals(typeForCollectionItemExcludingNullable, SymbolEqualityComparer.Default));

			// Example: with string items and OfType<int>, string's list (string, object, its
			// interfaces) lacks int and int's list lacks string, so the result is true.
			return !collectionItemContainsTypeForOfType && !typeForOfTypeContainsCollectionItem;
		}

		private bool IsObjectType(ITypeSymbol typeSymbol)
		{
			return typeSymbol.SpecialType == SpecialType.System_Object;
		}


		/// <summary>
		/// Returns false if type is not a generic type
		/// </summary>
		private bool TryGetConstraintTypesGeneric(ITypeSymbol typeSymbol, out ImmutableArray<ITypeSymbol> constraintTypesGeneric)
		{
			// A true result with an empty array means an unconstrained type parameter, which the
			// visitor treats as matching anything.
			constraintTypesGeneric = default;

			if (typeSymbol is not ITypeParameterSymbol typeParameterSymbol)
			{
				return false;
			}

			constraintTypesGeneric = typeParameterSymbol.ConstraintTypes;

			return true;
		}
	}
}
