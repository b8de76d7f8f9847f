using System.Collections.Concurrent;
using BelraVex.ObmeRix.Core.Utils;
using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Analyzer.Core
{
    public sealed partial class SemanticModelAdapter
    {
        /// <summary>
        /// The dependencies gathered for each declaration (DeclarationInfoUtils), kept for the
        /// adapter's life.
        /// </summary>
        public ConcurrentDictionary<ISymbol, DeclarationInfo> DependencesInfoOfDeclarationsCache { get; }
            = new ConcurrentDictionary<ISymbol, DeclarationInfo>(SymbolEqualityComparer.Default);
    }
}
