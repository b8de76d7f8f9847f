using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public partial class V3223CSharpRule
    {
        /// <summary>
        /// A [ThreadStatic] field has one copy per thread, so its accesses need no lock.
        /// </summary>
        static bool ContainsThreadStatic(IFieldSymbol fieldSymbol)
            => fieldSymbol.GetAttributes().Any(x => x.AttributeClass?.FullName() == "System.ThreadStaticAttribute");

        /// <summary>
        /// The operands of a chain of binary expressions, parentheses skipped, left to right:
        /// (x + 1) * y gives x, 1 and y.
        /// </summary>
        static List<ExpressionSyntax> ExpandBinaryExpression(BinaryExpressionSyntax binary)
        {
            var operands = new List<ExpressionSyntax>();
            var pending = new Stack<ExpressionSyntax>();
            pending.Push(binary);
            while (pending.Count > 0)
            {
                var expression = pending.Pop().SkipParenthesize();
                if (expression is BinaryExpressionSyntax inner)
                {
                    pending.Push(inner.Right);
                    pending.Push(inner.Left);
                }
                else
                    operands.Add(expression);
            }

            return operands;
        }
    }
}
