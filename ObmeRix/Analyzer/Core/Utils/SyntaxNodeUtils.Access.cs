using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public static partial class SyntaxNodeUtils
    {
        /// <summary>
        /// Splits a member access into what it is taken from and the member's name: `a.b` and `a?.b`
        /// give (a, b), parentheses skipped. Unless doNotDive is set, a call is split by its callee
        /// (`a.M()` gives (a, M)). Anything else (a plain name, a literal) gives false and nulls.
        /// </summary>
        public static bool TryExplodeAccessExpression(this SyntaxNode node,
                                                      out ExpressionSyntax expression,
                                                      out SimpleNameSyntax name,
                                                      bool doNotDive = false)
        {
            expression = null;
            name = null;

            var current = (node as ExpressionSyntax)?.SkipParenthesize();
            if (!doNotDive && current is InvocationExpressionSyntax invocation)
                current = invocation.Expression.SkipParenthesize();

            switch (current)
            {
                case MemberAccessExpressionSyntax memberAccess:
                    expression = memberAccess.Expression;
                    name = memberAccess.Name;
                    return true;
                case ConditionalAccessExpressionSyntax { WhenNotNull: MemberBindingExpressionSyntax binding } conditionalAccess:
                    expression = conditionalAccess.Expression;
                    name = binding.Name;
                    return true;
                case MemberBindingExpressionSyntax binding when binding.FirstAncestorOrSelf<ConditionalAccessExpressionSyntax>() is { } conditionalAccess:
                    expression = conditionalAccess.Expression;
                    name = binding.Name;
                    return true;
                default:
                    return false;
            }
        }
    }
}
