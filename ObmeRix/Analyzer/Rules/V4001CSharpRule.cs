/*
 * Reports calls to Enumerable.All whose receiver is an identifier typed as a List, suggesting
 * List<T>.TrueForAll instead. VisitInvocationExpression filters each invocation by its resolved
 * symbol. Apply then finds the receiver identifier, whose place depends on whether the call is
 * written as a static call or in extension form. MayUseTrueForAll decides by the identifier's type
 * name, and a match appends one error for the invocation node.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System.Linq;
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    [DisableRule]
    public sealed class V4001CSharpRule : IRule, ISingleErrorCodeRule, IVisitInvocationExpressionRule
    {
        public string ErrorCode => ErrorCodeLbl;

        public uint Level => 1;

        public uint CWEId => 0;

        private const string ErrorCodeLbl = "V4001";
        private const string EnumerableDotAll = "All";
        private const string IssueMessage = "The use of List<T>.TrueForAll() faster than the extension method Enumerable.All().";
        private static readonly string EnumerableFullTypeName = typeof(Enumerable).FullName;
        private static readonly string GenericIEnumerableFullTypeName = typeof(IEnumerable<>).FullName
                                                                         .Substring(0, typeof(IEnumerable<>).FullName.IndexOf('`'));
        /// <summary>
        /// Cutting "System.Collections.Generic.List`1" at the backtick leaves
        /// "System.Collections.Generic.List", which is later matched as a substring of type names
        /// so the generic argument does not matter.
        /// </summary>
        private static readonly string GenericListFullTypeName = typeof(List<>).FullName
                                                                         .Substring(0, typeof(List<>).FullName.IndexOf('`'));

        public AnalyzerType AnalyzerType { get; } = AnalyzerType.Optimization;
        public void VisitInvocationExpression(SemanticModelAdapter model,
                                              VisitInfo visitInfo,
                                              InvocationExpressionSyntax node,
                                              AnalysisResults results)
        {
            /*
             *  В идеале, проверять нужно выражение 'x.All()', если тип 'x' - это List, 
             *  либо реализация интерфейса IEnumerable<>, а 'x' вычисляется выражением,
             *  конвертируемым к типу List.
             *  Однако, в упрощении выбрана автоматическая проверка всех выражений x.All()
             *  С последующим убеждением, что тип 'x' может быть конвертирован в List
             */
            var expr = node.Expression;
            // For `list.All(p)` this is the member access `list.All`, and for
            // `Enumerable.All(list, p)` it is `Enumerable.All`; parentheses around it are skipped
            // so the semantic model can resolve the method.
            var maybeMethod = expr.SkipParenthesize();
            if (maybeMethod == null)
            {
                return;
            }
            var methodSymbol = model.GetSymbol(maybeMethod) as IMethodSymbol;
            // Continues only for an extension method named All declared on System.Linq.Enumerable;
            // any other method, or an unresolved symbol, ends the visit without a report.
            if (methodSymbol == null || !methodSymbol.IsExtensionMethod ||
                EnumerableFullTypeName != methodSymbol.ContainingType.FullName() ||
                EnumerableDotAll != methodSymbol.Name)
            {
                return;
            }

            Apply(model, node, results, methodSymbol, expr);
        }

        private void Apply(SemanticModelAdapter model,
                           InvocationExpressionSyntax node,
                           AnalysisResults results,
                           IMethodSymbol methodSymbol,
                           SyntaxNode invExpr)
        {
            // Ordinary is the static call form, where the source is the first argument;
            // ReducedExtension is the `x.All(...)` form, where the source is the receiver; any
            // other kind is ignored.
            switch (methodSymbol.MethodKind)
            {
                case MethodKind.Ordinary:
                    {
                        var argumentList = node.ArgumentList;
                        if (argumentList != null)
                        {
                            var arguments = argumentList.Arguments;
                            // Two arguments means source and predicate, as in
                            // `Enumerable.All(items, x => x > 0)`, where `items` is checked; a
                            // source that is not a plain identifier, such as `GetItems()`, is not
                            // reported.
                            if (arguments.Count == 2)
                            {
                                if (arguments[0].Expression.SkipParenthesize() is IdentifierNameSyntax identifier &&
                                    MayUseTrueForAll(model, identifier))
                                {
                                    results.AppendError(this, node, IssueMessage);
                                }
                            }
                        }
                    }
                    break;
                case MethodKind.ReducedExtension:
                    {
                        // In `items.All(p)` the first child of the member access is `items`; a
                        // receiver such as `this.items` or a call result is not an
                        // IdentifierNameSyntax, so nothing is reported.
                        var identifier = invExpr?.ChildNodes()?.FirstOrDefault() as IdentifierNameSyntax;
                        if (identifier != null && MayUseTrueForAll(model, identifier))
                        {
                            results.AppendError(this, node, IssueMessage);
                        }
                    }
                    break;
            }
        }

        private static bool MayUseTrueForAll(SemanticModelAdapter model, SyntaxNode identifier)
        {
            var typeSymbol = model.GetTypeSymbol(identifier);
            // A type that cannot be resolved gives null and so false; otherwise the full name only
            // has to contain the List prefix.
            return typeSymbol?.FullName().Contains(GenericListFullTypeName) ?? false;
        }
    }
}
