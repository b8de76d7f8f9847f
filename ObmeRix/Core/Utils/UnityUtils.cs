/*
 * Tells whether a namespace, API symbol or type belongs to Unity, either by namespace name or by
 * MonoBehaviour and UnityEngine.Object ancestry.
 */
using System;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.Utils
{
    internal static class UnityUtils
    {
        static string[] _baseUnityNamespaces = {"Unity", "UnityEngine"};

        /// <summary>
        /// Only the first dotted segment counts: UnityEngine.UI yields UnityEngine and matches,
        /// while UnityEditor equals neither listed name.
        /// </summary>
        public static bool IsUnityNamespace(this INamespaceSymbol namespaceSymbol)
        {
            var chunks = namespaceSymbol.GetCachedSymbolString().Split('.');
            return _baseUnityNamespaces.Any(chunk => chunk == chunks.First());
        }
        /// <summary>
        /// Decided by the namespace of the symbol's containing type, not by the symbol's own
        /// namespace.
        /// </summary>
        public static bool IsUnityEngineAPI(ISymbol apiSymbol)
        {
            return IsUnityNamespace(apiSymbol.ContainingType.ContainingNamespace);
        }
        /// <summary>
        /// True when the namespace enclosing the symbol has a direct child namespace whose first
        /// segment is Unity or UnityEngine.
        /// </summary>
        public static bool IsIntoUnityScript(ISymbol symbol) =>
            symbol.ContainingNamespace.GetNamespaceMembers().Any(IsUnityNamespace);

        /// <summary>
        /// Returns false for a node that isn't an expression.
        /// </summary>
        public static bool IsUnityEngineObject(SyntaxNode objNode, SemanticModelAdapter model)
        {
            return (objNode as ExpressionSyntax)?.IsSubclassOf(model, "UnityEngine", "Object") ?? false;
        }
        public static bool IsUnityEngineObject(this ITypeSymbol symbol)
        {
            return TypeUtils.IsEqualOrBaseType("UnityEngine.Object", symbol);
        }
        /// <summary>
        /// A type symbol is checked directly; for a member, its containing type is used, and a
        /// symbol with neither returns false.
        /// </summary>
        public static bool IsMonoBehaviour(ISymbol nodeSymbol)
        {
            var type = nodeSymbol as INamedTypeSymbol ?? nodeSymbol.ContainingType;

            if (type == null)
                return false;

            return TypeUtils.IsEqualOrBaseType("UnityEngine.MonoBehaviour", type);
        }
        public static bool IsUnityEngineObject(this ITypeSymbol typeSymbol, SemanticModelAdapter model)
        {
            return typeSymbol.IsSubclassOf(model, "UnityEngine", "Object");
        }
    }
}
