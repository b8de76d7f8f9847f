using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    /// <summary>
    /// Whether a catch clause swallows the exception it caught: it throws another object that
    /// does not carry the caught one (V3052).
    /// </summary>
    public static class SwallowedExtensions
    {
        /// <summary>
        /// True when the catch throws no object of its own (no throw, or only "throw;"): nothing
        /// can be swallowed.
        /// </summary>
        public static bool SuppressionFilter(CatchClauseSyntax node, SemanticModelAdapter model)
        {
            return !GetThrownExpressions(node).Any();
        }

        /// <summary>
        /// True when every object the catch throws carries the caught exception: the variable
        /// itself, or an exception read from it (e.g. its InnerException), is part of the thrown
        /// expression.
        /// </summary>
        public static bool LegalThrowPredicate(CatchClauseSyntax node, SemanticModelAdapter model, SyntaxToken errorObject)
        {
            var caught = node.Declaration == null ? null : model.GetDeclaredSymbol(node.Declaration);
            return caught != null &&
                   GetThrownExpressions(node).All(thrown => CarriesAny(thrown, model, new HashSet<ISymbol> { caught }));
        }

        /// <summary>
        /// True when the caught exception reaches every thrown object through locals of the catch:
        /// a local set from it (<c>var inner = e;</c>) or a collection it is added to
        /// (<c>errors.Add(e);</c>) is part of the thrown expression.
        /// </summary>
        public static bool AggrFalsePositive(CatchClauseSyntax node, SemanticModelAdapter model, SyntaxToken errorObject,
            CatchDeclarationSyntax declaration)
        {
            var caught = model.GetDeclaredSymbol(declaration);
            if (caught == null || node.Block == null)
                return false;

            var carriers = new HashSet<ISymbol> { caught };
            var carrierCount = 0;
            // Locals set from a carrier become carriers; repeated until no new one is found.
            while (carrierCount != carriers.Count)
            {
                carrierCount = carriers.Count;
                foreach (var descendant in node.Block.DescendantNodes())
                {
                    ISymbol target = null;
                    ExpressionSyntax value = null;
                    if (descendant is VariableDeclaratorSyntax declarator && declarator.Initializer != null)
                    {
                        target = model.GetDeclaredSymbol(declarator);
                        value = declarator.Initializer.Value;
                    }
                    else if (descendant is AssignmentExpressionSyntax assignment)
                    {
                        target = model.GetSymbol(assignment.Left);
                        value = assignment.Right;
                    }
                    else if (descendant is InvocationExpressionSyntax invocation &&
                             invocation.Expression is MemberAccessExpressionSyntax memberAccess)
                    {
                        target = model.GetSymbol(memberAccess.Expression);
                        value = invocation;
                    }

                    if (target is ILocalSymbol && value != null && CarriesAny(value, model, carriers))
                        carriers.Add(target);
                }
            }

            carriers.Remove(caught);
            return carriers.Count > 0 &&
                   GetThrownExpressions(node).All(thrown => CarriesAny(thrown, model, carriers));
        }

        /// <summary>
        /// The expressions thrown by the catch's own code (not by the lambdas, local functions or
        /// inner catch clauses in it).
        /// </summary>
        private static IEnumerable<ExpressionSyntax> GetThrownExpressions(CatchClauseSyntax node)
        {
            if (node.Block == null)
                return Enumerable.Empty<ExpressionSyntax>();

            return node.Block
                .DescendantNodes(child => !(child is AnonymousFunctionExpressionSyntax ||
                                            child is LocalFunctionStatementSyntax ||
                                            child is CatchClauseSyntax))
                .Select(child => (child as ThrowStatementSyntax)?.Expression ?? (child as ThrowExpressionSyntax)?.Expression)
                .Where(expression => expression != null);
        }

        /// <summary>
        /// True when one of the symbols is used in the expression as a value: passed on whole, or
        /// an exception read from it; reading only its message or other data does not count.
        /// </summary>
        private static bool CarriesAny(ExpressionSyntax expression, SemanticModelAdapter model, HashSet<ISymbol> symbols)
        {
            foreach (var identifier in expression.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>())
            {
                var symbol = model.GetSymbol(identifier);
                if (symbol == null || !symbols.Contains(symbol))
                    continue;

                if (!(identifier.Parent is MemberAccessExpressionSyntax access) || access.Expression != identifier ||
                    IsException(model.GetTypeSymbol(access)))
                    return true;
            }

            return false;
        }

        private static bool IsException(ITypeSymbol type)
        {
            for (var current = type; current != null; current = current.BaseType)
            {
                if (current.ToDisplayString() == "System.Exception")
                    return true;
            }

            return false;
        }
    }
}
