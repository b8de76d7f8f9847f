/*
 * Records a use of a potentially thread-unsafe Unity API member, identified by its syntax node.
 * AppendIfNecessary resolves the expression's symbol and runs the caller's callback only for
 * qualifying members. Equality and hashing use Site alone, so events at the same node compare
 * equal whatever their OriginatingNode.
 */
using System;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues {
  public class UsingPotentialThreadUnsafeUnityAPIEvent : IEvent {
    private const string _targetAttributeName = "RequiredByNativeCodeAttribute";

    public SyntaxNode OriginatingNode { get; set; }

    public SyntaxNode Site {get; private set;}

    public UsingPotentialThreadUnsafeUnityAPIEvent(SyntaxNode site) {
      Site = OriginatingNode = site;
    }

    /// <summary>
    /// The callback is skipped when the symbol cannot be resolved, so the caller decides what
    /// appending means.
    /// </summary>
    public static void AppendIfNecessary(ExpressionSyntax apiNode, SemanticModelAdapter model, Action appendFunc) {
      if(model.TryGetSymbol<ISymbol>(apiNode, out var symbol) && IsPotentialThreadUnsafe(symbol)) {
        appendFunc();
      }
      
      bool IsPotentialThreadUnsafe(ISymbol symbol) {
        // Only property and method symbols qualify. Fields, events, types and other symbols always
        // return false.
        if(symbol is IPropertySymbol or IMethodSymbol) {
          var containingType = symbol.ContainingType;
          // Members of value types, and symbols without a containing type, are excluded, so only
          // members of reference types can match.
          if(containingType is null || containingType.IsValueType) {
            return false;
          }

          var namespaceName = SymbolNameCache.GetCachedSymbolString(containingType.ContainingNamespace);

          // StartsWith also accepts nested namespaces such as UnityEngine.UI.
          if(namespaceName.StartsWith("UnityEngine")) {
            return true;
          }
        }
        return false;
      }
    }

    public override string ToString() {
      return $"Using thread-unsafe Unity API at '{Site.GetNormalizedText()}'.";
    }

    public override int GetHashCode() {
      return Site.GetHashCode();
    }

    public override bool Equals(object obj) {
      return obj is UsingPotentialThreadUnsafeUnityAPIEvent unityAPIEvent &&
        Site.Equals(unityAPIEvent.Site);
    }

    /// <summary>
    /// OriginatingNode is copied explicitly because the constructor would otherwise set it to Site.
    /// </summary>
    public IEvent Clone() {
      return new UsingPotentialThreadUnsafeUnityAPIEvent(Site){
        OriginatingNode = OriginatingNode,
      };
    }
  }
}
