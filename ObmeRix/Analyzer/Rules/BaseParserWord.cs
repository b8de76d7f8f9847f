/*
 * Pairs the left and right sides of declarations and assignments found among sibling statements
 * and hands them to a subclass for analysis. ParserIdentifiers makes two passes over the same
 * child nodes: first local and field declarations that have initializers, then assignment
 * statements. It sends each pass's list separately to SearchAntagonists. FilterNodes turns an
 * expression into tokens by walking its nodes and asking the subclass's GetTokensToNode about each
 * one.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.CSharp;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public abstract class BaseParserWord
    {
        protected void ParserIdentifiers(SemanticModelAdapter model, SyntaxNode blockNode, IEnumerable<SyntaxNode> childNodes, AnalysisResults results)
        {
            if (childNodes == null || !childNodes.Any())
            {
                return;
            }

            // Index is the statement's zero-based position in childNodes and is shared by both
            // passes, so in { int a = b; a = c; } the declaration gets 0 and the assignment gets
            // 1. A statement like int x = 1, y; yields one entry per declarator, all with the same
            // index. The entry for y is then dropped, because its missing initializer leaves
            // RightNode null.
            List<BoxIdentifiers> identifires = childNodes.SelectMany((n, index) =>
            {
                var declaration = (n as LocalDeclarationStatementSyntax)?.Declaration ?? (n as FieldDeclarationSyntax)?.Declaration;
                if (declaration == null)
                {
                    return new List<BoxIdentifiers>();
                }
                return declaration.Variables.Select(v =>
                        new BoxIdentifiers(
                            index,
                            new[] { new TokensToNode { Node = v, Token = v.Identifier } },
                            FilterNodes(model, v.Initializer),
                            v,
                            v.Initializer?.Value
                        )
                    );
            }).Where(n => n != null && n.LeftNode != null && n.RightNode != null).ToList();

            // Declarations and assignments are analysed in separate calls, so a subclass never
            // receives both kinds in one list.
            SearchAntagonists(model, blockNode, identifires, results);

            identifires = childNodes.Select((n, index) =>
            {
                var expression = (n as ExpressionStatementSyntax)?.Expression as AssignmentExpressionSyntax;
                if (expression == null)
                {
                    return null;
                }
                // Unlike declarations, the left side here is also run through FilterNodes, so a
                // target such as arr[i] or obj.Prop yields whatever tokens GetTokensToNode returns
                // rather than a single identifier.
                return new BoxIdentifiers(
                    index,
                    FilterNodes(model, expression.Left),
                    FilterNodes(model, expression.Right),
                    expression.Left,
                    expression.Right
                    );
            }).Where(n => n != null && n.LeftNode != null && n.RightNode != null).ToList();

            SearchAntagonists(model, blockNode, identifires, results);
        }

        /// <summary>
        /// Returns null for a null source, because the null-conditional covers the whole chain. The
        /// descend predicate stops the walk at lambdas, member and element access, invocations,
        /// initializers and identifier names: these nodes are still yielded, but their children are
        /// not, so for a.b(c) only the invocation node reaches GetTokensToNode. Entries with a
        /// default Token are discarded, including entries whose Text was set after Token.
        /// </summary>
        private IEnumerable<TokensToNode> FilterNodes(SemanticModelAdapter model, SyntaxNode sourceNode)
        {
            return sourceNode?.DescendantNodesAndSelf(dn =>
                !(dn is SimpleLambdaExpressionSyntax) &&
                !(dn is MemberAccessExpressionSyntax) &&
                !(dn is ElementAccessExpressionSyntax) &&
                !(dn is InvocationExpressionSyntax) &&
                !(dn is InitializerExpressionSyntax) &&
                !(dn is IdentifierNameSyntax)).SelectMany(dn => GetTokensToNode(model, dn, false))
                .Where(dn => dn != null && dn.Token != default(SyntaxToken));
        }

        protected abstract void SearchAntagonists(SemanticModelAdapter model, SyntaxNode blockNode, List<BoxIdentifiers> identifiers, AnalysisResults results);

        protected abstract IEnumerable<TokensToNode> GetTokensToNode(SemanticModelAdapter model, SyntaxNode expressionSyntax, bool isAddLiteralExpression);

        protected class TokensToNode
        {
            private SyntaxToken token;
            public SyntaxToken Token
            {
                get => token;
                set
                {
                    token = value;
                    text = Token.Text;
                }
            }

            private string text;
            public string Text
            {
                get => text;
                // Setting Text clears Token to default, so whichever of Token and Text is assigned
                // last decides the state.
                set
                {
                    text = value;
                    token = default;
                }
            }

            public SyntaxNode Node { get; set; }
        }

        protected class BoxIdentifiers
        {
            public int Index { get; }
            public ImmutableArray<TokensToNode> Left { get; }
            public List<TokensToNode> Right { get; }
            public SyntaxNode LeftNode { get; }
            public SyntaxNode RightNode { get; }

            public BoxIdentifiers(int index, IEnumerable<TokensToNode> left, IEnumerable<TokensToNode> right, SyntaxNode leftNode, SyntaxNode rightNode)
            {
                Index = index;
                // Null token sequences become empty collections, so Left and Right are never null;
                // Left cannot change once built, while Right is a mutable list.
                Left = left?.ToImmutableArray() ?? ImmutableArray<TokensToNode>.Empty;
                Right = right?.ToList() ?? new List<TokensToNode>();
                LeftNode = leftNode;
                RightNode = rightNode;
            }
        }
    }
}
