using Microsoft.CodeAnalysis;

using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    public sealed partial class SemanticModelAdapter
    {
        /// <summary>
        /// The type of an expression; for a declaration (a variable, parameter, field or property,
        /// or a type), the type it declares. A node of another tree is answered by that tree's
        /// adapter. Results are cached per node, null included.
        /// </summary>
        public ITypeSymbol GetTypeSymbol(SyntaxNode node)
        {
            if (node == null)
            {
                return null;
            }

            if (!CheckModel(node, out SemanticModelAdapter model))
            {
                return model?.GetTypeSymbol(node);
            }

            if (_cacheTypeSymbols.TryGetValue(node, out var cachedTypeSymbol))
            {
                return cachedTypeSymbol;
            }

            ITypeSymbol typeSymbol;
            try
            {
                typeSymbol = _model.GetTypeInfo(node, _cancellationToken).Type
                             ?? GetSymbol(node).GetTypeSymbol();
            }
            catch (System.ArgumentException)
            {
                // The node does not belong to the model's tree (e.g. a speculative node).
                return null;
            }

            _ = _cacheTypeSymbols.TryAdd(node, typeSymbol);
            return typeSymbol;
        }
    }
}
