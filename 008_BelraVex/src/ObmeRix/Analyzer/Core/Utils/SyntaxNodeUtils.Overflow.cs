using System.Collections.Generic;
using System.Collections.Immutable;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public static partial class SyntaxNodeUtils
    {
        /// <summary>
        /// Splits a chain of binary expressions, parentheses skipped, into its operands (left to
        /// right) and the binary nodes joining them: (a + 1) * b gives a, 1, b and the * and +.
        /// </summary>
        public static (List<ExpressionSyntax> operands, List<BinaryExpressionSyntax> operators) ExpandBinaryExpression(BinaryExpressionSyntax binary)
        {
            var operands = new List<ExpressionSyntax>();
            var operators = new List<BinaryExpressionSyntax>();
            var pending = new Stack<ExpressionSyntax>();
            pending.Push(binary);
            while (pending.Count > 0)
            {
                var expression = pending.Pop().SkipParenthesize();
                if (expression is BinaryExpressionSyntax inner)
                {
                    operators.Add(inner);
                    pending.Push(inner.Right);
                    pending.Push(inner.Left);
                }
                else
                    operands.Add(expression);
            }

            return (operands, operators);
        }

        /// <summary>
        /// True when the symbol is declared in source, i.e. has at least one declaring syntax.
        /// </summary>
        public static bool TryGetDeclaringSyntaxReferences(this ISymbol symbol, out ImmutableArray<SyntaxReference> references)
        {
            references = symbol.DeclaringSyntaxReferences;
            return !references.IsDefaultOrEmpty;
        }
    }
}
