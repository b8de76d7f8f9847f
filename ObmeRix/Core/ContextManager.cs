using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Core {
  /// <summary>
  /// Manager context of syntaxnodes. Can be used when context of node influence on existence of warning.
  /// </summary>
  public class ContextManager {
    /// <summary>
    /// Add node and its context to manager's dictionary. You should call it manually, because of subclassing use.
    /// </summary>
    /// <param name="context">Context of node.</param>
    public void AddNodeContext(SyntaxNode contextRoot, IWalkerContext context) {
      // One root can hold several contexts. Adding the same context twice stores it twice.
      if(_contexts.TryGetValue(contextRoot, out var contexts)) {
        contexts.Add(context);
      } else {
        _contexts.Add(contextRoot, new List<IWalkerContext>{context});
      }
    }

    /// <summary>
    /// Remove node and its context from manager's dictionary. You should call it automatically, because of subclassing use.
    /// </summary>
    public void RemoveNodeContexts(SyntaxNode contextRoot) {
      // Removes every context stored for the root at once.
      _contexts.Remove(contextRoot);
    }

    /// <summary>
    /// Check ancestors by contexts.
    /// </summary>
    /// <param name="node">Node whos context will be analysed.</param>
    /// <param name="checkContext">Accurate availability condition.</param>
    public bool IsNodeInsideContext(SyntaxNode node, System.Predicate<IWalkerContext> checkContext) {
      // Checks every stored root whose subtree contains the node, so the cost grows with the
      // number of roots registered.
      foreach(var kvp in _contexts) {
        if(kvp.Key.Contains(node)) {
          foreach(var ctx in kvp.Value) {
            if(checkContext(ctx)) {
              return true;
            }
          }
        }
      }
      return false;
    }

    private Dictionary<SyntaxNode, List<IWalkerContext>> _contexts = new Dictionary<SyntaxNode, List<IWalkerContext>>();
  }

  public class StaticContext : IWalkerContext {
    /// <summary>
    /// Shared instance; the private constructor means it is the only StaticContext that exists.
    /// </summary>
    public static StaticContext RarelyExecutedCode {get;} = new StaticContext("RarelyExecutedCode");

    private readonly string _name;
    private StaticContext(string name) {
      _name = name;
    }

    public override string ToString() => _name;
  }
}
