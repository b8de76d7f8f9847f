/*
 * Collects, for the top-level classes, structs and records of the analysed file, the syntax
 * references to fields, locals, methods, parameters and properties found inside them, keyed by the
 * source definition of each referenced symbol. The public lookups first get the file's root types,
 * cached per file path, then ask a per-type cache that builds its dictionary once through
 * CallersWalker. The walker records references while visiting each declaring part of the type,
 * then adds references of overriding members to the virtual, abstract or override members they
 * override, and sorts each list by line number. Both caches are static and shared across threads,
 * and a failed build is evicted so a later call runs it again.
 */
#nullable enable

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;


namespace BelraVex.ObmeRix.Rules.RulesUtils
{
	internal static class CallersFindingUtils
	{
		/// <summary>
		/// Root type symbols per file path; an entry is added once and returned on every later
		/// request for that path.
		/// </summary>
		private static ConcurrentDictionary<string, ConcurrentBag<ISymbol>> _rootTypeDeclarationsOfDocuments = new ConcurrentDictionary<string, ConcurrentBag<ISymbol>>();
		/// <summary>
		/// Lazy makes concurrent requests for the same root type share one walk; the key comparer
		/// lets equal-looking symbols from different compilations reach the same entry.
		/// </summary>
		private static readonly ConcurrentDictionary<ISymbol, Lazy<ConcurrentDictionary<ISymbol, List<SyntaxReference>>>> _callersCache
						= new ConcurrentDictionary<ISymbol, Lazy<ConcurrentDictionary<ISymbol, List<SyntaxReference>>>>(SimpleSymbolComparer.Instance);

		public class SimpleSymbolComparer : IEqualityComparer<ISymbol>
		{
			private static SimpleSymbolComparer _instance;
			public static SimpleSymbolComparer Instance
			{
				get
				{
					return _instance ?? (_instance = new SimpleSymbolComparer());
				}
			}

			/// <summary>
			/// Null on either side counts as unequal, even when both are null; otherwise symbols
			/// match on display string and on every location of x also appearing among y's
			/// locations.
			/// </summary>
			public bool Equals(ISymbol x, ISymbol y)
			{
				if (x is null || y is null)
					return false;
				if (x == y)
					return true;

				if (x.ToString() != y.ToString())
					return false;

				if (!x.Locations.All(l1 => y.Locations.Any(l2 => l1.ToString() == l2.ToString())))
					return false;

				return true;
			}

			/// <summary>
			/// Location strings are sorted before joining, so a partial type declared in two places
			/// hashes the same whatever order Locations returns.
			/// </summary>
			public int GetHashCode(ISymbol symbol)
			{
				var locations = symbol.Locations;
				if (locations.Length == 0)
				{
					return symbol.ToString().GetHashCode();
				}
				else if (locations.Length == 1)
				{
					return (locations[0].ToString() + symbol.ToString()).GetHashCode();
				}
				else
				{
					var locationsAndName = locations.Select(location => location.ToString()).ToList();
					locationsAndName.Sort();
					locationsAndName.Add(symbol.ToString());
					return string.Join("", locationsAndName).GetHashCode();
				}
			}
		}

		private class CallersWalker : CSharpSyntaxWalker
		{
			/// <summary>
			/// Keys on the exact symbol instance, so the source-definition memo below never merges
			/// distinct symbols.
			/// </summary>
			private static readonly IEqualityComparer<ISymbol> SymbolReferenceComparer =
					new GenericEqualityComparer<ISymbol>(ReferenceEquals, RuntimeHelpers.GetHashCode);

			/// <summary>
			/// Memo from original definition to source definition; it belongs to the current model
			/// and is cleared when the model changes.
			/// </summary>
			private readonly Dictionary<ISymbol, ISymbol> _sourceSymbols = new Dictionary<ISymbol, ISymbol>(SymbolReferenceComparer);

			private readonly Dictionary<ISymbol, List<SyntaxReference>> _callers = new Dictionary<ISymbol, List<SyntaxReference>>(SimpleSymbolComparer.Instance);
			private SemanticModelAdapter _model;

			public ConcurrentDictionary<ISymbol, List<SyntaxReference>> FindCallers(ISymbol rootType, SemanticModelAdapter model)
			{
				foreach (var declaring_reference in rootType.DeclaringSyntaxReferences)
				{
					var syntax = declaring_reference.GetSyntax();
					// A failure on one declaring part is swallowed so the remaining parts of a
					// partial type are still walked.
					try
					{
						var new_model = model.GetModelAdapter(syntax);
						if (new_model is null)
							continue;
						// Parts of a partial type may sit in other trees with another model, and
						// the memoized lookups would be stale for it.
						if (_model != new_model)
							_sourceSymbols.Clear();
						_model = new_model;
						Visit(syntax);
					}
					catch
					{ }
				}
				// Built only once a virtual, override or abstract member turns up; it holds
				// override entries only, grouped by kind and name, with copied lists so appending
				// to a base list cannot feed back into a list being read.
				ILookup<(SymbolKind, string), KeyValuePair<ISymbol, List<SyntaxReference>>>? nameLocationLookup = null;
				foreach (var caller in _callers)
				{
					var callerSymbol = caller.Key;

					if (callerSymbol.IsVirtual || callerSymbol.IsOverride || callerSymbol.IsAbstract)
					{
						if (nameLocationLookup == null)
							nameLocationLookup = _callers.Where(entry => entry.Key.IsOverride).ToLookup(entry => (entry.Key.Kind, entry.Key.Name),
								entry => new KeyValuePair<ISymbol, List<SyntaxReference>>(entry.Key, entry.Value.ToList()));

						foreach (var relatedEntry in nameLocationLookup[(callerSymbol.Kind, callerSymbol.Name)])
						{
							// Worked case: virtual A.M has 2 references and B.M overrides it with
							// 3, so A.M ends with 5 and B.M keeps 3; the equality check keeps a
							// member from adding its own references.
							if (IsBaseSymbol(callerSymbol, relatedEntry.Key) && !SimpleSymbolComparer.Instance.Equals(relatedEntry.Key, callerSymbol))
							{
								caller.Value.AddRange(relatedEntry.Value);
							}
						}
					}
				}

				var locationsSortedCallers = new ConcurrentDictionary<ISymbol, List<SyntaxReference>>(SimpleSymbolComparer.Instance);
				foreach (var entry in _callers)
				{
					var referenceList = entry.Value;

					// Lists of zero or one item are kept as they are; longer ones are ordered by
					// line number.
					locationsSortedCallers.TryAdd(entry.Key, referenceList.Count <= 1 ?
						referenceList :
						referenceList.OrderBy(LineNumberCalculation.GetLineNumber).ToList());
				}

				return locationsSortedCallers;
			}

			/// <summary>
			/// Follows the overridden chain upward: for C.M overriding B.M overriding A.M,
			/// IsBaseSymbol(A.M, C.M) matches on the second step; only methods and properties are
			/// followed.
			/// </summary>
			private bool IsBaseSymbol(ISymbol baseSymbol, ISymbol overrideSymbol)
			{
				ISymbol GetOverriddenSymbol(ISymbol symbol)
				{
					if (symbol is IMethodSymbol methodSymbol && methodSymbol.OverriddenMethod != null)
					{
						return methodSymbol.OverriddenMethod;
					}

					if (symbol is IPropertySymbol propertySymbol && propertySymbol.OverriddenProperty != null)
					{
						return propertySymbol.OverriddenProperty;
					}

					return null;
				}

				var currentOverrideSymbol = GetOverriddenSymbol(overrideSymbol);
				while(currentOverrideSymbol != null)
				{  
					if(currentOverrideSymbol.Equals(baseSymbol))
					{
						return true;
					}

					currentOverrideSymbol = GetOverriddenSymbol(currentOverrideSymbol);
				}

				return false;
			}

			public override void VisitImplicitObjectCreationExpression(ImplicitObjectCreationExpressionSyntax node)
			{
				ProcessCaller(node);
				base.VisitImplicitObjectCreationExpression(node);
			}

			public override void VisitObjectCreationExpression(ObjectCreationExpressionSyntax node)
			{
				ProcessCaller(node);
				// The created type's syntax is not visited; the constructor itself is recorded by
				// ProcessCaller above.
				foreach (var child in node.ChildNodes())
				{
					if (child != node.Type)
						Visit(child);
				}
			}

			public override void VisitInvocationExpression(InvocationExpressionSyntax node)
			{
				ProcessCaller(node);

				foreach (var child in node.ChildNodes())
				{
					// The callee expression is not walked as written; only the node returned by
					// GetExpression is, and nothing when it is null, while arguments are walked
					// normally.
					if (child == node.Expression)
					{
						var expression = node.Expression.GetExpression();
						if (expression != null)
							Visit(expression);
						continue;
					}

					Visit(child);
				}
			}

			/// <summary>
			/// Names are leaves here: they are recorded and their children are not visited.
			/// </summary>
			public override void VisitIdentifierName(IdentifierNameSyntax node)
			{
				ProcessCaller(node);
			}

			public override void VisitGenericName(GenericNameSyntax node)
			{
				ProcessCaller(node);
			}

			private void ProcessCaller(ExpressionSyntax node)
			{
				if (!_model.TryGetSymbol<ISymbol>(node, out var symbol))
					return;

				if (!IsTargetSymbolKind(symbol.Kind))
					return;

				// Of the methods, only ordinary ones, delegate Invoke, reduced extension calls and
				// constructors are recorded, so operators, accessors and local functions are
				// dropped.
				if(symbol is IMethodSymbol methodSymbol 
					&& (methodSymbol.MethodKind != MethodKind.Ordinary
						&& methodSymbol.MethodKind != MethodKind.DelegateInvoke
						&& methodSymbol.MethodKind != MethodKind.ReducedExtension
						&& methodSymbol.MethodKind != MethodKind.Constructor))
				{
					return;
				}

				// Maps a constructed member such as List<int>.Add to List<T>.Add, so every
				// instantiation shares one key.
				var originalDefinition = symbol.OriginalDefinition;

				if (!_sourceSymbols.TryGetValue(originalDefinition, out var source))
				{
					source = _model.GetSourceDefinitionSymbol(originalDefinition);
					_sourceSymbols.Add(originalDefinition, source);
				}


				if (!_callers.TryGetValue(source, out var list))
				{
					list = new List<SyntaxReference>();
					_callers.Add(source, list);
				}

				// Each reference stays in the list under its source symbol, so a name met twice
				// gives two entries.
				list.Add(node.GetReference());
			}

			/// <summary>
			/// These empty overrides stop descent, so nothing inside them is recorded, parameter
			/// default values and type arguments included.
			/// </summary>
			public override void VisitInterfaceDeclaration(InterfaceDeclarationSyntax node)
			{ }

			public override void VisitParameterList(ParameterListSyntax node)
			{ }

			public override void VisitBaseList(BaseListSyntax node)
			{ }

			public override void VisitAliasQualifiedName(AliasQualifiedNameSyntax node)
			{ }

			public override void VisitArrayType(ArrayTypeSyntax node)
			{ }

			public override void VisitTypeArgumentList(TypeArgumentListSyntax node)
			{ }

			public override void VisitDelegateDeclaration(DelegateDeclarationSyntax node)
			{ }

			public override void VisitBracketedParameterList(BracketedParameterListSyntax node)
			{ }

			public override void VisitCrefParameterList(CrefParameterListSyntax node)
			{ }

			public override void VisitFunctionPointerParameterList(FunctionPointerParameterListSyntax node)
			{ }

			public override void VisitTypeParameterList(TypeParameterListSyntax node)
			{ }

			public override void VisitCrefBracketedParameterList(CrefBracketedParameterListSyntax node)
			{ }
		}

		[SuppressMessage("", "RSECS0003")]
		private static bool IsTargetSymbolKind(SymbolKind kind) 
			=> kind == SymbolKind.Field
			|| kind == SymbolKind.Local 
			|| kind == SymbolKind.Method 
			|| kind == SymbolKind.Parameter 
			|| kind == SymbolKind.Property;

		/// <summary>
		/// Returns an empty list when the node has no symbol or is not a target kind; only root
		/// types of the model's own file are searched, and lists from several root types are
		/// concatenated without a further sort.
		/// </summary>
		public static List<SyntaxReference> GetCallers(SyntaxNode node, SemanticModelAdapter model)
		{
			if (!model.TryGetSymbol<ISymbol>(node, out var symbol) || !IsTargetSymbolKind(symbol.Kind))
				return new List<SyntaxReference>();

			var definitions = GetSymbolsOfRootTypeDeclarations(model);

			var result = new List<SyntaxReference>();
			var wantedSymbolOriginalDefinition = model.GetSourceDefinitionSymbol(symbol.OriginalDefinition);

			foreach (var definition in definitions)
			{
				if (GetOrFindCallers(definition, model)!.TryGetValue(wantedSymbolOriginalDefinition, out var reference_uses))
					result.AddRange(reference_uses);
			}

			return result;
		}


		/// <summary>
		/// Every symbol of the requested kind gets an entry, even when the containing-node filter
		/// keeps none of its references, so empty lists are possible.
		/// </summary>
		public static Dictionary<ISymbol, List<SyntaxReference>> GetFilteredCallers(SemanticModelAdapter model,
																					SymbolKind kind,
																					SyntaxNode? containingNode = null)
		{
			var definitions = GetSymbolsOfRootTypeDeclarations(model);

			var result = new Dictionary<ISymbol, List<SyntaxReference>>(SimpleSymbolComparer.Instance);

			foreach (var definition in definitions)
			{
				var callersDictNode = GetOrFindCallers(definition, model);

				foreach (var call in callersDictNode)
				{
					if (call.Key.Kind != kind)
						continue;

					if (!result.TryGetValue(call.Key, out var set))
					{
						set = new List<SyntaxReference>();
						result.Add(call.Key, set);
					}

					if (containingNode == null)
						set.AddRange(call.Value);
					else
					{
						foreach (var reference in call.Value)
						{
							// The cheap path and span checks run before GetSyntax, which resolves
							// the node.
							if (reference.SyntaxTree.FilePath == containingNode.SyntaxTree.FilePath &&
								containingNode.FullSpan.Contains(reference.Span) &&
								containingNode.Contains(reference.GetSyntax()))
							{
								set.Add(reference);
							}
						}
					}
				}
			}

			return result;
		}

		private static ConcurrentDictionary<ISymbol, List<SyntaxReference>> GetOrFindCallers(ISymbol rootType, SemanticModelAdapter model)
		{
			// TryGetValue first avoids allocating a Lazy on the common hit; GetOrAdd decides which
			// Lazy wins a race, and the model captured by the winner is the one used.
			if (!_callersCache.TryGetValue(rootType, out var lazy))
			{
				var newLazy = new Lazy<ConcurrentDictionary<ISymbol, List<SyntaxReference>>>(() => new CallersWalker().FindCallers(rootType, model));
				lazy = _callersCache.GetOrAdd(rootType, newLazy);
			}

			// Lazy keeps a thrown exception and would rethrow it forever, so the entry is removed
			// by key and value together, leaving alone any newer Lazy another thread has added.
			try
			{
				return lazy.Value;
			}
			catch
			{
				((ICollection<KeyValuePair<ISymbol, Lazy<ConcurrentDictionary<ISymbol, List<SyntaxReference>>>>>)_callersCache)
					.Remove(new KeyValuePair<ISymbol, Lazy<ConcurrentDictionary<ISymbol, List<SyntaxReference>>>>(rootType, lazy));
				throw;
			}
		}

		/// <summary>
		/// Both symbols are reduced to source definitions before the comparer runs, so a
		/// constructed generic member and its definition compare equal.
		/// </summary>
		public static bool AreEqualsSourceSymbols(ISymbol x, ISymbol y, SemanticModelAdapter model)
		{
			if (x is null || y is null)
				return false;

			x = model.GetSourceDefinitionSymbol(x.OriginalDefinition);
			y = model.GetSourceDefinitionSymbol(y.OriginalDefinition);

			return SimpleSymbolComparer.Instance.Equals(x, y);
		}

		/// <summary>
		/// Only direct children of the root and of namespaces, block or file-scoped, are roots;
		/// nested types are covered by walking their parent, and the set drops duplicates from
		/// several parts in one file.
		/// </summary>
		private static ConcurrentBag<ISymbol> GetSymbolsOfRootTypeDeclarations(SemanticModelAdapter model)
		{
			ConcurrentBag<ISymbol> FindRootTypeDeclarations(SyntaxNode rootNode)
			{
				HashSet<ISymbol> foundedSymbols = new HashSet<ISymbol>(SimpleSymbolComparer.Instance);

				foreach (var rootChild in rootNode.ChildNodes())
				{
					if(rootChild is ClassDeclarationSyntax || rootChild is StructDeclarationSyntax || rootChild is RecordDeclarationSyntax)
					{
						if (model.TryGetSymbol<INamedTypeSymbol>(rootChild, out var rootChildSymbol))
						{
							foundedSymbols.Add(rootChildSymbol);
						}
					}
					else if(rootChild is BaseNamespaceDeclarationSyntax)
					{
						foreach(var namespaceChildSymbol in FindRootTypeDeclarations(rootChild))
						{
							foundedSymbols.Add(namespaceChildSymbol);
						}
					}
				}

				var result = new ConcurrentBag<ISymbol>();
				foreach(var symbol in foundedSymbols)
				{
					result.Add(symbol);
				}

				return result;
			}

			var root = model.SyntaxTree.GetRoot();
			var filePath = root.SyntaxTree.FilePath;

			if (_rootTypeDeclarationsOfDocuments.TryGetValue(filePath, out var bag))
			{
				return bag;
			}

			// Two threads may both compute here; TryAdd keeps the first stored bag, and the other
			// thread still returns its own equal result.
			var result = FindRootTypeDeclarations(root);

			_rootTypeDeclarationsOfDocuments.TryAdd(filePath, result);
			return result;
		}
	}
}
