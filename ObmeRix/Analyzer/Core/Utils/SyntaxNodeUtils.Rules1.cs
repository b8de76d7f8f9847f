using System;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public static partial class SyntaxNodeUtils
    {
        /// <summary>
        /// Widens a variable's name to the whole member chain it ends: the accessed member of
        /// `this.a` or `x.a`, the binding of `x?.a`, and the conditional accesses of `x?.a?.b`.
        /// </summary>
        public static ExpressionSyntax GetFullVarExpression(ExpressionSyntax varExpr)
        {
            ExpressionSyntax expression = varExpr;

            if (varExpr.Parent is MemberAccessExpressionSyntax memberAccess)
            {
                if (memberAccess.Name == varExpr)
                    expression = memberAccess;
            }
            else if (varExpr.Parent is MemberBindingExpressionSyntax memberBinding)
            {
                expression = memberBinding;
            }

            while (expression.Parent is ConditionalAccessExpressionSyntax conditionalAccess && conditionalAccess.WhenNotNull == expression)
                expression = conditionalAccess;

            return expression;
        }

        /// <summary>
        /// Removes parentheses and prefix operators (`-`, `!`, `~`, `++`, …) in any order, so `-(x)`
        /// gives `x`; casts stay.
        /// </summary>
        public static ExpressionSyntax SkipParenthesizeAndPrefixUnary(this ExpressionSyntax node)
        {
            while (true)
            {
                switch (node)
                {
                    case ParenthesizedExpressionSyntax parenthesized:
                        node = parenthesized.Expression;
                        continue;
                    case PrefixUnaryExpressionSyntax prefixUnary:
                        node = prefixUnary.Operand;
                        continue;
                }

                return node;
            }
        }

        /// <summary>
        /// The part of a conditional access that runs when its object is not null, going through
        /// the chained accesses: `.C()` for `a?.b?.C()`.
        /// </summary>
        public static ExpressionSyntax GetWhenNotNullSkippingConditionalAccess(this ConditionalAccessExpressionSyntax node)
        {
            var whenNotNull = node.WhenNotNull;
            while (whenNotNull is ConditionalAccessExpressionSyntax chained)
                whenNotNull = chained.WhenNotNull;
            return whenNotNull;
        }

        /// <summary>
        /// How the value (a name or a member access inside the block) is used where it stands: with
        /// WriteValue, the node that changes it (the assignment it is the target of, its `++`/`--`,
        /// or the argument passing it by ref, out, or as a reference other than a string); with
        /// ReadValue, the value itself unless it is only assigned or passed out. False, and a null
        /// usage, when it is not used that way or lies outside the block.
        /// </summary>
        public static bool AnalyzeUsageValueInBlock(this SemanticModelAdapter model, SyntaxNode value, SyntaxNode block,
                                                    out SyntaxNode usage, UsageAnalysisOptions usageAnalysisOptions)
        {
            usage = null;
            if (value == null || block == null || !block.Span.Contains(value.Span))
                return false;

            var outer = value;
            while (outer.Parent is ParenthesizedExpressionSyntax)
                outer = outer.Parent;
            var parent = outer.Parent;

            SyntaxNode written = null;
            var isOnlyWritten = false;
            switch (parent)
            {
                case AssignmentExpressionSyntax assignment when assignment.Left == outer:
                    written = assignment;
                    isOnlyWritten = true;
                    break;
                case PrefixUnaryExpressionSyntax prefix when prefix.IsKind(SyntaxKind.PreIncrementExpression) || prefix.IsKind(SyntaxKind.PreDecrementExpression):
                    written = prefix;
                    break;
                case PostfixUnaryExpressionSyntax postfix when postfix.IsKind(SyntaxKind.PostIncrementExpression) || postfix.IsKind(SyntaxKind.PostDecrementExpression):
                    written = postfix;
                    break;
                case ArgumentSyntax argument:
                    var type = model.GetTypeSymbol(argument.Expression);
                    if (argument.RefKindKeyword.IsKind(SyntaxKind.OutKeyword))
                    {
                        written = argument;
                        isOnlyWritten = true;
                    }
                    else if (argument.RefKindKeyword.IsKind(SyntaxKind.RefKeyword)
                             || type != null && type.IsReferenceType && type.SpecialType != SpecialType.System_String)
                    {
                        written = argument;
                    }
                    break;
            }

            if ((usageAnalysisOptions & UsageAnalysisOptions.WriteValue) == UsageAnalysisOptions.WriteValue)
                usage = written;
            else if ((usageAnalysisOptions & UsageAnalysisOptions.ReadValue) == UsageAnalysisOptions.ReadValue && !isOnlyWritten)
                usage = value;

            return usage != null;
        }
    }

    internal static class TupleExtensions
    {
        /// <summary>
        /// The pair with its two items swapped.
        /// </summary>
        public static Tuple<T2, T1> Inverse<T1, T2>(this Tuple<T1, T2> pair) => Tuple.Create(pair.Item2, pair.Item1);
    }
}
