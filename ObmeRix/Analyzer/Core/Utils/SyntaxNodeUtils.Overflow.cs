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

        /// <summary>
        /// True when one node lies inside the other (or they are the same node); a null node is
        /// connected to nothing.
        /// </summary>
        public static bool AreConnectedNodes(SyntaxNode first, SyntaxNode second) =>
            first != null && second != null &&
            (first.Span.Contains(second.Span) || second.Span.Contains(first.Span)) &&
            first.SyntaxTree == second.SyntaxTree;

        /// <summary>
        /// An expression passed to a method called in an if condition, as in
        /// if (IsInRange(a + b)), is left to that method: the call is the check.
        /// </summary>
        public static bool IsExcludedMethodInIfConditionV3217Case(SemanticModelAdapter model, SyntaxNode node)
        {
            var argument = node.UpTo<ArgumentSyntax>();
            var ifStatement = node.UpTo<IfStatementSyntax>();
            return argument != null && ifStatement != null &&
                   ifStatement.Condition.Span.Contains(argument.Span) &&
                   argument.Parent?.Parent is InvocationExpressionSyntax invocation &&
                   model.TryGetSymbol(invocation, out IMethodSymbol _);
        }
    }
}
