/*
 * Gives the one-based first and last source line of a trivia by adding one to Roslyn's zero-based
 * line positions, so trivia on the first line gives 1.
 */
using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    internal static class SyntaxTriviaExtension
    {
        public static int GetLineNumber(this SyntaxTrivia trivia)
        {
            return trivia.GetLocation().GetLineSpan().StartLinePosition.Line + 1;
        }

        public static int GetEndingLineNumber(this SyntaxTrivia trivia)
        {
            return trivia.GetLocation().GetLineSpan().EndLinePosition.Line + 1;
        }
    }
}
