using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Core.VirtualValues
{
    public static partial class VirtualValuesUtils
    {
        /// <summary>
        /// The object a member is reached through: `a` for `a.b`, `a[i]`, `a?.b` and the call
        /// `a.M()`; null for a plain name.
        /// </summary>
        public static ExpressionSyntax GetOwner(this SyntaxNode node)
        {
            switch (node)
            {
                case ParenthesizedExpressionSyntax parenthesized:
                    return GetOwner(parenthesized.Expression);
                case MemberAccessExpressionSyntax memberAccess:
                    return memberAccess.Expression;
                case ElementAccessExpressionSyntax elementAccess:
                    return elementAccess.Expression;
                case InvocationExpressionSyntax invocation:
                    return GetOwner(invocation.Expression);
                case MemberBindingExpressionSyntax or ElementBindingExpressionSyntax:
                    return node.FirstAncestorOrSelf<ConditionalAccessExpressionSyntax>()?.Expression;
                default:
                    return null;
            }
        }

        public static bool IsFieldOrProperty(ISymbol symbol) =>
            symbol is IFieldSymbol || symbol is IPropertySymbol;

        /// <summary>
        /// A volatile field can be changed by another thread at any time: no value tracked for it holds.
        /// </summary>
        public static bool IsVolatile(SemanticModelAdapter model, ExpressionSyntax expression) =>
            model.GetSymbol(expression) is IFieldSymbol { IsVolatile: true };

        public static bool IsVolatile(this ExpressionSyntax expression, SemanticModelAdapter model) =>
            IsVolatile(model, expression);

        /// <summary>
        /// The outermost expression the node is evaluated in (a whole condition, the right side of
        /// an assignment, a whole call): the evaluator walks it from its start up to the node, so
        /// that what happens before the node in it (`a != null &amp;&amp; a.b`) is known at the node.
        /// Going up out of a call's argument or out of an assignment can be turned off.
        /// </summary>
        public static ExpressionSyntax GetFullExpression(this SyntaxNode node, bool descendOutOfInvocation = true, bool descendOutOfAssignment = true)
        {
            var full = node as ExpressionSyntax;
            for (var parent = node.Parent; parent != null; parent = parent.Parent)
            {
                if (parent is ArgumentSyntax || parent is ArgumentListSyntax || parent is BracketedArgumentListSyntax)
                {
                    if (!descendOutOfInvocation)
                        break;
                    continue;
                }
                if (parent is AnonymousFunctionExpressionSyntax)
                    break;
                if (parent is AssignmentExpressionSyntax && !descendOutOfAssignment)
                    break;
                if (parent is ExpressionSyntax expression)
                {
                    full = expression;
                    continue;
                }
                break;
            }
            return full;
        }

        /// <summary>
        /// A variable passed by ref or out earlier in the same expression (`M(out x) &amp;&amp; x &gt; 0`)
        /// may have been changed by the call: its value is no longer known.
        /// </summary>
        public static void ResetByRefOutArguments(SemanticModelAdapter model, ExpressionSyntax fullExpression, ExpressionSyntax expression, IVirtualVariable variable)
        {
            var symbol = model.GetSymbol(expression);
            if (symbol is null)
                return;
            var changedByCall = fullExpression.DescendantNodesAndSelf().OfType<ArgumentSyntax>()
                .Any(argument => (argument.RefKindKeyword.IsKind(SyntaxKind.RefKeyword) || argument.RefKindKeyword.IsKind(SyntaxKind.OutKeyword))
                                 && argument.Span.End <= expression.SpanStart
                                 && SymbolEqualityComparer.Default.Equals(model.GetSymbol(argument.Expression), symbol));
            if (changedByCall)
                variable.GetValue().ResetToDefault();
        }

        /// <summary>
        /// `a?.b == null` holds also when `a` is not null (b may be null), so a null found for the
        /// conditional access does not make `a` null (see https://github.com/dotnet/roslyn/issues/43382):
        /// true when the variable is what a `?.` giving a reference or nullable value tests.
        /// </summary>
        public static bool CheckConditionalAccessMergeException(ReferenceVariable referenceVariable, SemanticModelAdapter model)
        {
            var root = referenceVariable.Node;
            var parent = root.Parent;
            while (parent.IsKind(SyntaxKind.SimpleMemberAccessExpression))
            {
                root = parent;
                parent = parent.Parent;
            }
            return parent is ConditionalAccessExpressionSyntax conditionalAccess
                   && root == conditionalAccess.Expression
                   && model.GetTypeSymbol(conditionalAccess.WhenNotNull).IsReferenceTypeOrNullable();
        }
    }
}
