/*
 * Tests whether a parameter's RefKind equals any of the given kinds; an empty kind list gives
 * false.
 */
using Microsoft.CodeAnalysis;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    internal static class ParameterSymbolExtensions
    {
        public static bool IsRefKindEqual(this IParameterSymbol symbol, params RefKind[] refKinds)
            => refKinds.Any(rk => symbol.RefKind == rk);
    }
}
