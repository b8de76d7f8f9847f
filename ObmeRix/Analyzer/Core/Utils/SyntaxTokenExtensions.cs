/*
 * Extension helpers on Roslyn SyntaxToken values: a one-based line lookup, comparisons by text or
 * kind, and category tests for operator tokens. The category tests parallel the SyntaxKind
 * predicates but check the operator token itself rather than the expression node.
 */
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{

    internal static class SyntaxTokenExtensions
    {
        /// <summary>
        /// Roslyn line positions are zero-based, so a token on the file's first line yields 0 + 1 =
        /// 1.
        /// </summary>
        public static int GetLineNumber(this SyntaxToken token) => token.GetLocation().GetLineSpan().StartLinePosition.Line + 1;
        /// <summary>
        /// Matches on the token's trimmed text, so callers pass operator spellings such as "+=";
        /// with no strings given it returns false.
        /// </summary>
        public static bool IsOperatorEqual(this SyntaxToken token, params string[] operations)
            => operations.Contains(token.Text.Trim());
        /// <summary>
        /// Compares only RawKind, so any two + tokens match regardless of their position or trivia.
        /// </summary>
        public static bool IsOperatorEqual(this SyntaxToken syntaxToken1, SyntaxToken syntaxToken2) => syntaxToken1.RawKind == syntaxToken2.RawKind;
        public static bool IsBitwiseOperation(this SyntaxToken syntaxToken) =>
            syntaxToken.IsKind(SyntaxKind.BarToken) || syntaxToken.IsKind(SyntaxKind.CaretToken) || syntaxToken.IsKind(SyntaxKind.AmpersandToken);
        /// <summary>
        /// The token kind alone cannot tell unary from binary use, so the minus in -x also returns
        /// true.
        /// </summary>
        public static bool IsArithmeticOperation(this SyntaxToken syntaxToken) =>
            syntaxToken.IsKind(SyntaxKind.MinusToken) || syntaxToken.IsKind(SyntaxKind.PercentToken) || syntaxToken.IsKind(SyntaxKind.SlashToken) || syntaxToken.IsKind(SyntaxKind.AsteriskToken) || syntaxToken.IsKind(SyntaxKind.PlusToken);
        public static bool IsBoolOperation(this SyntaxToken syntaxToken) =>
            syntaxToken.IsKind(SyntaxKind.ExclamationEqualsToken) || syntaxToken.IsKind(SyntaxKind.BarBarToken) || syntaxToken.IsKind(SyntaxKind.EqualsEqualsToken) || syntaxToken.IsKind(SyntaxKind.AmpersandAmpersandToken) ||
            syntaxToken.IsKind(SyntaxKind.GreaterThanToken) || syntaxToken.IsKind(SyntaxKind.GreaterThanEqualsToken) || syntaxToken.IsKind(SyntaxKind.LessThanToken) || syntaxToken.IsKind(SyntaxKind.LessThanEqualsToken);
        public static bool IsAssignmentOperation(this SyntaxToken syntaxToken) =>
            syntaxToken.IsKind(SyntaxKind.SlashEqualsToken) || syntaxToken.IsKind(SyntaxKind.PlusEqualsToken) || syntaxToken.IsKind(SyntaxKind.MinusEqualsToken) ||
            syntaxToken.IsKind(SyntaxKind.AsteriskEqualsToken) || syntaxToken.IsKind(SyntaxKind.PercentEqualsToken) || syntaxToken.IsKind(SyntaxKind.BarEqualsToken) ||
            syntaxToken.IsKind(SyntaxKind.LessThanLessThanEqualsToken) || syntaxToken.IsKind(SyntaxKind.GreaterThanGreaterThanEqualsToken) || syntaxToken.IsKind(SyntaxKind.AmpersandEqualsToken) ||
            syntaxToken.IsKind(SyntaxKind.CaretEqualsToken);
        /// <summary>
        /// Returns false when no kinds are passed, because Any over an empty array is false.
        /// </summary>
        public static bool IsKindEqual(this SyntaxToken syntaxToken, params SyntaxKind[] syntaxKinds) => syntaxKinds.Any(sk => syntaxToken.IsKind(sk));
    }

}
