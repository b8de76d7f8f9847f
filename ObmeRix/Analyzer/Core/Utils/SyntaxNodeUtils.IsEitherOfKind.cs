using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public static partial class SyntaxNodeUtils
    {
        /// <summary>
        /// Whether at least one of the two kinds is the given one.
        /// </summary>
        public static bool IsEitherOfKind(SyntaxKind first, SyntaxKind second, SyntaxKind kind)
        {
            return first == kind || second == kind;
        }

        /// <summary>
        /// Whether exactly one of the two nodes is a T.
        /// </summary>
        public static bool IsOnlyOneOfType<T>(SyntaxNode first, SyntaxNode second) where T : SyntaxNode
        {
            return first is T != second is T;
        }
    }
}
