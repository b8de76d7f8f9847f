using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public static partial class SyntaxNodeUtils
    {
        /// <summary>
        /// Whether the property is an auto-property (accessors without bodies), which reads and
        /// writes like a field; null when the node is no property declared in source.
        /// </summary>
        public static bool? IsFieldLikeProperty(SyntaxNode node, SemanticModelAdapter model)
        {
            if (!(model.GetSymbol(node) is IPropertySymbol property)
                || !(property.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax() is PropertyDeclarationSyntax declaration))
                return null;

            return declaration.ExpressionBody == null && declaration.AccessorList != null
                && declaration.AccessorList.Accessors.All(accessor => accessor.Body == null && accessor.ExpressionBody == null);
        }

        /// <summary>
        /// The accesses an expression goes through, root first: a.b[i].M() gives a, b, [i], M and
        /// (). Two chains are equal when their chunks read the same.
        /// </summary>
        public class AccessChain
        {
            public List<SyntaxNode> Chunks { get; } = new List<SyntaxNode>();

            /// <summary>
            /// The chain of the node. With outermost, the node is first widened to the whole access
            /// it is part of (a in a.b.c gives a.b.c); without receivers the chain is that
            /// expression alone. The walk stops at a receiver naming a type or namespace.
            /// </summary>
            public static AccessChain Parse(SyntaxNode node, SemanticModelAdapter model, bool withReceivers = true, bool outermost = true)
            {
                var chain = new AccessChain();
                if (!(node is ExpressionSyntax expression))
                    return chain;

                while (outermost && (expression.Parent is MemberAccessExpressionSyntax
                                     || expression.Parent is ParenthesizedExpressionSyntax
                                     || expression.Parent is ElementAccessExpressionSyntax element && element.Expression == expression
                                     || expression.Parent is InvocationExpressionSyntax invocation && invocation.Expression == expression))
                    expression = (ExpressionSyntax)expression.Parent;

                if (!withReceivers)
                {
                    chain.Chunks.Add(expression);
                    return chain;
                }

                while (expression != null)
                {
                    expression = expression.SkipParenthesize();
                    ExpressionSyntax receiver = null;
                    switch (expression)
                    {
                        case MemberAccessExpressionSyntax access:
                            chain.Chunks.Add(access.Name);
                            receiver = access.Expression;
                            break;
                        case ConditionalAccessExpressionSyntax conditional:
                            chain.Chunks.Add(conditional.WhenNotNull);
                            receiver = conditional.Expression;
                            break;
                        case ElementAccessExpressionSyntax element:
                            chain.Chunks.Add(element.ArgumentList);
                            receiver = element.Expression;
                            break;
                        case InvocationExpressionSyntax invocation:
                            chain.Chunks.Add(invocation.ArgumentList);
                            receiver = invocation.Expression;
                            break;
                        default:
                            chain.Chunks.Add(expression);
                            break;
                    }

                    expression = receiver != null && model.GetSymbol(receiver) is INamespaceOrTypeSymbol ? null : receiver;
                }

                chain.Chunks.Reverse();
                return chain;
            }

            /// <summary>
            /// This chain followed by the other: the call-site chain a with the callee's x.f gives
            /// a, x, f.
            /// </summary>
            public AccessChain ConcatWith(AccessChain other)
            {
                var chain = new AccessChain();
                chain.Chunks.AddRange(Chunks);
                chain.Chunks.AddRange(other.Chunks);
                return chain;
            }

            public override bool Equals(object obj)
                => obj is AccessChain other && Chunks.Select(Text).SequenceEqual(other.Chunks.Select(Text));

            public override int GetHashCode()
                => Chunks.Aggregate(17, (hash, chunk) => hash * 31 + Text(chunk).GetHashCode());

            private static string Text(SyntaxNode chunk) => chunk.GetNormalizedText();
        }
    }
}
