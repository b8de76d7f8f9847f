using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public static partial class SyntaxNodeUtils
    {
        /// <summary>
        /// The expression under its parentheses, casts and prefix unary operators, all skipped in a
        /// row: <c>(-(int)(x))</c> gives <c>x</c>.
        /// </summary>
        public static ExpressionSyntax SkipParenthesizeCastAndPrefixUnary(this ExpressionSyntax node)
        {
            while (true)
            {
                switch (node)
                {
                    case ParenthesizedExpressionSyntax parenthesized:
                        node = parenthesized.Expression;
                        break;
                    case CastExpressionSyntax cast:
                        node = cast.Expression;
                        break;
                    case PrefixUnaryExpressionSyntax prefixUnary:
                        node = prefixUnary.Operand;
                        break;
                    default:
                        return node;
                }
            }
        }
    }
}
