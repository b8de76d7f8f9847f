namespace BelraVex.ObmeRix.Core {
  /// <summary>
  /// Context of a syntax node that ContextManager stores for the node's subtree (e.g. StaticContext).
  /// </summary>
  public interface IWalkerContext {
  }
}
