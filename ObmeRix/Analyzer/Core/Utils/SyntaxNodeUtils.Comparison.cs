using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public static partial class SyntaxNodeUtils
    {
        /// <summary>
        /// Compares two nodes that CompareExpressions and AreNodesTheSameVariable found no special
        /// shape for: the same variable (the same symbol reached through the same owners), the
        /// same constant, or the same operation on the same operands.
        /// </summary>
        private static bool AreNodesTheSameVariable_Internal(SemanticModelAdapter model, SyntaxNode val1, SyntaxNode val2,
            NodesComparrisonOptions options,
            Dictionary<SyntaxNode, NodeComparisonAnnotation> val1Annotations,
            Dictionary<SyntaxNode, NodeComparisonAnnotation> val2Annotations)
        {
            // Parentheses are skipped so that `(a)` and `a` compare as the same.
            val1 = val1?.SkipParenthesize();
            val2 = val2?.SkipParenthesize();
            if (val1 == null || val2 == null)
                return false;
            if (ReferenceEquals(val1, val2))
                return true;

            // Operands go back through AreNodesTheSameVariable, not this method, so nested nodes
            // get the special shapes and the annotations too.
            bool Same(SyntaxNode left, SyntaxNode right) =>
                AreNodesTheSameVariable(model, left, right, out _, options, val1Annotations, val2Annotations);

            // The counts are checked first because Zip stops at the shorter list. ref, out and in
            // must match, so `f(ref a)` differs from `f(a)`.
            bool SameArguments(BaseArgumentListSyntax left, BaseArgumentListSyntax right) =>
                left.Arguments.Count == right.Arguments.Count
                && left.Arguments.Zip(right.Arguments, (a, b) => a.RefKindKeyword.Kind() == b.RefKindKeyword.Kind() && Same(a.Expression, b.Expression)).All(same => same);

            // When either side is a constant, both must be constants with equal values: `2`
            // matches `1 + 1`. Equals compares the boxed values, so int `1` differs from long
            // `1L`.
            var constant1 = model.GetConstantValue(val1);
            var constant2 = model.GetConstantValue(val2);
            if (constant1.HasValue || constant2.HasValue)
                return constant1.HasValue && constant2.HasValue && Equals(constant1.Value, constant2.Value);

            // A declaration (`int a = 5`, a parameter) and a name that reads it are the same variable.
            ISymbol Declared(SyntaxNode node) =>
                node is VariableDeclaratorSyntax || node is ParameterSyntax || node is SingleVariableDesignationSyntax
                    ? model.GetDeclaredSymbol(node)
                    : null;
            var declared1 = Declared(val1);
            var declared2 = Declared(val2);
            // When one side is a declaration, the other must be a declaration or a plain name.
            // `this.a` against the declarator of field `a` gives false, because its symbol is not
            // looked up.
            if (declared1 != null || declared2 != null)
            {
                var symbol1 = declared1 ?? (val1 is IdentifierNameSyntax ? model.GetSymbol(val1) : null);
                var symbol2 = declared2 ?? (val2 is IdentifierNameSyntax ? model.GetSymbol(val2) : null);
                return symbol1 != null && SymbolEqualityComparer.Default.Equals(symbol1, symbol2);
            }

            // The casts below hold only because equal kinds mean the same syntax type.
            if (val1.RawKind != val2.RawKind)
                return false;

            switch (val1)
            {
                case IdentifierNameSyntax identifier1:
                    var identifierSymbol = model.GetSymbol(identifier1);
                    return identifierSymbol != null && SymbolEqualityComparer.Default.Equals(identifierSymbol, model.GetSymbol(val2));
                case ThisExpressionSyntax:
                case BaseExpressionSyntax:
                    return true;
                case MemberAccessExpressionSyntax member1:
                    var member2 = (MemberAccessExpressionSyntax)val2;
                    return Same(member1.Name, member2.Name) && Same(member1.Expression, member2.Expression);
                case ElementAccessExpressionSyntax element1:
                    var element2 = (ElementAccessExpressionSyntax)val2;
                    return Same(element1.Expression, element2.Expression) && SameArguments(element1.ArgumentList, element2.ArgumentList);
                case InvocationExpressionSyntax invocation1:
                    var invocation2 = (InvocationExpressionSyntax)val2;
                    // Two calls with the same target and the same arguments count as the same,
                    // whatever the calls return.
                    return Same(invocation1.Expression, invocation2.Expression) && SameArguments(invocation1.ArgumentList, invocation2.ArgumentList);
                case BinaryExpressionSyntax binary1:
                    var binary2 = (BinaryExpressionSyntax)val2;
                    // Operand order matters here; swapped operands are handled by
                    // TranspositionBinaryExpression.
                    return Same(binary1.Left, binary2.Left) && Same(binary1.Right, binary2.Right);
                case PrefixUnaryExpressionSyntax prefix1:
                    return Same(prefix1.Operand, ((PrefixUnaryExpressionSyntax)val2).Operand);
                case PostfixUnaryExpressionSyntax postfix1:
                    return Same(postfix1.Operand, ((PostfixUnaryExpressionSyntax)val2).Operand);
                case CastExpressionSyntax cast1:
                    var cast2 = (CastExpressionSyntax)val2;
                    // Types are compared by symbol, so `(int)x` matches `(System.Int32)x`.
                    return SymbolEqualityComparer.Default.Equals(model.GetTypeSymbol(cast1.Type), model.GetTypeSymbol(cast2.Type))
                           && Same(cast1.Expression, cast2.Expression);
                case ConditionalAccessExpressionSyntax conditional1:
                    var conditional2 = (ConditionalAccessExpressionSyntax)val2;
                    return Same(conditional1.Expression, conditional2.Expression)
                           && conditional1.WhenNotNull.IsEquivalentTo(conditional2.WhenNotNull, topLevel: false);
                default:
                    // Every other shape is a full structural comparison of the syntax, trivia
                    // ignored.
                    return val1.IsEquivalentTo(val2, topLevel: false);
            }
        }

        /// <summary>
        /// Two binary expressions with the same operator and the same operands, in the same order
        /// or, for an operator whose operands can be swapped (+, *, ==, !=, &amp;, |, ^, &amp;&amp;, ||), in the other.
        /// </summary>
        private static bool TranspositionBinaryExpression(SemanticModelAdapter model, BinaryExpressionSyntax left, BinaryExpressionSyntax right,
            NodesComparrisonOptions options)
        {
            if (left.Kind() != right.Kind())
                return false;
            // The same order is tried first; the swapped order is tried only for the operators
            // listed below.
            if (CompareExpressions(model, left.Left, right.Left, options) && CompareExpressions(model, left.Right, right.Right, options))
                return true;
            var commutative = left.Kind() is SyntaxKind.AddExpression or SyntaxKind.MultiplyExpression
                or SyntaxKind.EqualsExpression or SyntaxKind.NotEqualsExpression
                or SyntaxKind.BitwiseAndExpression or SyntaxKind.BitwiseOrExpression or SyntaxKind.ExclusiveOrExpression
                or SyntaxKind.LogicalAndExpression or SyntaxKind.LogicalOrExpression;
            // A string + is not commutative.
            if (left.IsKind(SyntaxKind.AddExpression) && model.GetTypeSymbol(left)?.SpecialType == SpecialType.System_String)
                commutative = false;
            // `a * b` matches `b * a`, but `"x" + s` does not match `s + "x"`. `-`, `/` and `<`
            // are never swapped. `a && b` matches `b && a` even though they are evaluated in
            // another order.
            return commutative
                   && CompareExpressions(model, left.Left, right.Right, options)
                   && CompareExpressions(model, left.Right, right.Left, options);
        }

        /// <summary>
        /// All three parts must match in place; the branches are never swapped, even under a
        /// negated condition.
        /// </summary>
        private static bool CompareConditionalExpressions(SemanticModelAdapter model, ConditionalExpressionSyntax left,
            ConditionalExpressionSyntax right, NodesComparrisonOptions options) =>
            CompareExpressions(model, left.Condition, right.Condition, options)
            && CompareExpressions(model, left.WhenTrue, right.WhenTrue, options)
            && CompareExpressions(model, left.WhenFalse, right.WhenFalse, options);

        /// <summary>
        /// `a.b` against `a != null`: a member access matches a null check of its owner (reading
        /// `a.b` tells as much of `a` as the check does).
        /// </summary>
        private static bool IsBinaryNotEqualsNull(SemanticModelAdapter model, MemberAccessExpressionSyntax memberAccess,
            BinaryExpressionSyntax binary, NodesComparrisonOptions options)
        {
            // Only `!=` counts; `a == null` never matches.
            if (memberAccess == null || binary == null || !binary.IsKind(SyntaxKind.NotEqualsExpression))
                return false;
            // null may stand on either side: `null != a` works like `a != null`.
            var other = binary.Right.IsKind(SyntaxKind.NullLiteralExpression) ? binary.Left
                      : binary.Left.IsKind(SyntaxKind.NullLiteralExpression) ? binary.Right : null;
            // Only the owner of the member access is compared, so `a.b` matches `a != null`.
            return other != null && CompareExpressions(model, memberAccess.Expression, other, options);
        }

        /// <summary>
        /// Nodes are equal when they name the same variable.
        /// </summary>
        public class EqualityNodeComparer : IEqualityComparer<SyntaxNode>
        {
            private readonly SemanticModelAdapter _model;

            public EqualityNodeComparer(SemanticModelAdapter model)
            {
                _model = model;
            }

            /// <summary>
            /// null equals only null.
            /// </summary>
            public bool Equals(SyntaxNode x, SyntaxNode y) =>
                ReferenceEquals(x, y) || x != null && y != null && _model.AreNodesTheSameVariable(x, y);

            // Nodes naming the same variable end with the same name.
            public int GetHashCode(SyntaxNode obj) =>
                obj?.SkipParenthesize() switch
                {
                    MemberAccessExpressionSyntax memberAccess => memberAccess.Name.Identifier.ValueText.GetHashCode(),
                    IdentifierNameSyntax identifier => identifier.Identifier.ValueText.GetHashCode(),
                    null => 0,
                    var other => other.RawKind
                };
        }
    }
}
