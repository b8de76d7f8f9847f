/*
 * Flags Unity API members that the analyzer treats as costly: listed property and method names,
 * and members whose type or return type is an array. A symbol counts only if the string of its
 * containing namespace starts with UnityEngine. Name lookups match the containing type's simple
 * name and the member's name.
 */
using System;
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.Utils
{
	public static class PerformanceDecreasingAccessUtils
	{
		/// <summary>
		/// Keyed by the containing type's simple name, so any type with that name in a UnityEngine
		/// namespace matches.
		/// </summary>
		static readonly Dictionary<string, List<string>> _heavyProperties = new Dictionary<string, List<string>>
		{
			{"Camera", new List<string>{"main"} },
			{"NavMeshAgent", new List<string>{"destination"}}
		};
		static readonly Dictionary<string, List<string>> _heavyMethods = new Dictionary<string, List<string>>
		{
			{"GameObject", new List<string>{ "AddComponent", "Find", "FindGameObjectWithTag", "FindWithTag", "GetComponent" } },
			{"Component", new List<string>{ "GetComponent", "GetComponentInChildren", "GetComponentInParent" } },
			{"Transform", new List<string>{ "Find" } },
			{"Object", new List<string>{ "FindObjectOfType" } }
		};

		/// <summary>
		/// Returns false for a null symbol or one with no containing type; names are compared
		/// exactly and case-sensitively.
		/// </summary>
		static bool IsHeavyMember(ISymbol symb, Dictionary<string, List<string>> heavyMembers)
		{
			if (symb?.ContainingType == null)
				return false;
			return heavyMembers.TryGetValue(symb.ContainingType.Name, out var methodNames) && methodNames.Contains(symb.Name);
		}

		static bool IsHeavyPropertyInternal(IPropertySymbol symb)
		{
			return IsHeavyMember(symb, _heavyProperties);
		}

		public static bool IsPropertyThatCreatesNewArray(SemanticModelAdapter model, MemberAccessExpressionSyntax node)
		{
			return IsAppropriateProperty(model, node, symbol => symbol.Type?.TypeKind == TypeKind.Array);
		}

		public static bool IsHeavyProperty(SemanticModelAdapter model, MemberAccessExpressionSyntax node)
		{
			return IsAppropriateProperty(model, node, IsHeavyPropertyInternal);
		}

		private static bool IsAppropriateProperty(SemanticModelAdapter model, MemberAccessExpressionSyntax node, Func<IPropertySymbol, bool> checkProperty)
		{
			if (!(model.GetSymbol(node) is IPropertySymbol symbol))
			{
				return false;
			}

			// Assignment expression. Example: camera.main = 2;
			if (node.Parent is AssignmentExpressionSyntax referenceOfSelfOnLeft && referenceOfSelfOnLeft.Left == node)
			{
				return false;
			}

			// The `is true` pattern turns a null namespace into false.
			return symbol.ContainingNamespace?.GetCachedSymbolString().StartsWith("UnityEngine") is true
				&& checkProperty(symbol);
		}

		public static bool IsHeavyMethod(IMethodSymbol symb)
		{
			return IsAppropriateMethod(symb, IsHeavyMethodInternal);
		}

		static bool IsHeavyMethodInternal(IMethodSymbol symb)
		{
			return IsHeavyMember(symb, _heavyMethods);
		}

		public static bool IsMethodThatCreatesNewArray(IMethodSymbol methodSymbol)
		{
			// Any Unity method that returns an array counts, whatever its name.
			return IsAppropriateMethod(methodSymbol, (method) => method.ReturnType?.TypeKind == TypeKind.Array);
		}

		private static bool IsAppropriateMethod(IMethodSymbol methodSymbol, Func<IMethodSymbol, bool> checkMethod)
		{
			if (methodSymbol == null)
			{
				return false;
			}

			return methodSymbol.ContainingNamespace?.GetCachedSymbolString().StartsWith("UnityEngine") is true
				&& checkMethod(methodSymbol);
		}
	}
}
