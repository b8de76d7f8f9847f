/*
 * Converts tokens, trivia, nodes and syntax references into 1-based line numbers, taken from
 * either the start or the end of their span. Every overload funnels into one span-based helper.
 * For Razor files that helper uses the #line-mapped span and returns -1 when the span has no
 * mapping. Otherwise it uses the tree's own line span.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    internal static class LineNumberCalculation
    {
        internal static int GetLineNumber(SyntaxToken syntaxToken)
        {
            // A token that belongs to no tree has nothing to map through, so the location's own
            // line span is used and the Razor check is skipped.
            var lineSpan = syntaxToken.GetLocation();
            if (lineSpan.SourceTree == null)
            {
                return GetLineNumberFromSpan(lineSpan.GetLineSpan(), false);
            }

            return GetLineNumberFromSpan(lineSpan.SourceTree, syntaxToken.Span);
        }

        internal static int GetLineNumber(SyntaxTrivia syntaxTrivia)
        {
            return GetLineNumberFromSpan(syntaxTrivia.SyntaxTree, syntaxTrivia.Span);
        }

        internal static int GetEndingLineNumber(SyntaxTrivia syntaxTrivia)
        {
            return GetLineNumberFromSpan(syntaxTrivia.SyntaxTree, syntaxTrivia.Span, fromEnd: true);
        }

        internal static int GetLineNumber(SyntaxNode syntaxNode)
        {
            return GetLineNumberFromSpan(syntaxNode.SyntaxTree, syntaxNode.Span);
        }

        internal static int GetLineNumber(SyntaxReference syntaxReference)
        {
            return GetLineNumberFromSpan(syntaxReference.SyntaxTree, syntaxReference.Span);
        }

        internal static int GetEndingLineNumber(SyntaxNode syntaxNode)
        {
            return GetLineNumberFromSpan(syntaxNode.SyntaxTree, syntaxNode.Span, fromEnd: true);
        }

        static private int GetLineNumberFromSpan(SyntaxTree syntaxTree, TextSpan textSpan, bool fromEnd = false)
        {
            // Razor trees are read through their mapped spans; a span outside any mapping yields
            // -1 rather than a generated-code line.
            if (PathUtils.IsRazorFile(syntaxTree.FilePath))
            {
                var mappedSpan = syntaxTree.GetMappedLineSpan(textSpan);
                if (mappedSpan.HasMappedPath)
                {
                    return GetLineNumberFromSpan(mappedSpan, fromEnd);
                }

                return -1;
            }

            return GetLineNumberFromSpan(syntaxTree.GetLineSpan(textSpan), fromEnd);
        }

        static private int GetLineNumberFromSpan(FileLinePositionSpan span, bool fromEnd)
        {
            return (fromEnd ? span.EndLinePosition : span.StartLinePosition).Line + 1;
        }
    }
}
