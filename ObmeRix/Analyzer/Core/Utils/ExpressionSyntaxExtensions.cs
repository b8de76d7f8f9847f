/*
 * Syntax helpers for Roslyn expressions that move from an outer expression to its receiver or
 * inner operand. GetExpression takes one step, and returns null when the node has no receiver, so
 * repeated calls walk a chain such as a.b.c() down to a. The GetAllExpressions overloads run that
 * walk lazily: they can peel chosen wrappers through RetrieveExpression, drop the starting node,
 * or reduce member accesses to their names. IsMemberThisClass and IsMemberStatic combine the walk
 * with symbol lookups from a SemanticModelAdapter to classify where a chain begins. Flag arguments
 * are tested with AreEqual, which needs every requested bit to be set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    internal static class ExpressionSyntaxExtensions
    {
        /// <summary>
        /// Because this default includes ReturnFirstElement, walks that take the default yield the
        /// starting node itself before its receivers.
        /// </summary>
        public const AllExpressionsOptions DefaultAllExpressionsOptions
            = AllExpressionsOptions.ReturnFirstElement;

        /// <summary>
        /// Unwraps any depth of nesting, so ((x)) yields x; a node that is not parenthesized comes
        /// back unchanged.
        /// </summary>
        public static ExpressionSyntax SkipParenthesize(this ExpressionSyntax node)
        {
            while (node is ParenthesizedExpressionSyntax parenthesized)
            {
                node = parenthesized.Expression;
            }
            
            return node;
        }

        /// <summary>
        /// Strips repeated postfix null-forgiving operators, so x!! yields x; other postfix
        /// operators such as x++ are left in place.
        /// </summary>
        public static ExpressionSyntax SkipSuppressNullable(this ExpressionSyntax node)
        {
            while (
                node is PostfixUnaryExpressionSyntax postfixUnary
                && postfixUnary.Kind() == SyntaxKind.SuppressNullableWarningExpression
                )
            {
                node = postfixUnary.Operand;
            }

            return node;
        }

        /// <summary>
        /// Invocations are first reduced to their callee. The token is then taken from a simple
        /// name, from a member-access or member-binding name, or from the type of an object
        /// creation. For example, x.Foo&lt;int&gt;() reaches the generic branch and gives Foo, and
        /// new List&lt;int&gt;() gives List. A qualified creation type such as new A.B() gives
        /// null.
        /// </summary>
        public static SyntaxToken? GetTokenName(this ExpressionSyntax node)
        {
            node = (node as InvocationExpressionSyntax)?.Expression ?? node;
            SyntaxToken? syntaxToken = ((node as IdentifierNameSyntax)
                                        ?? (node as MemberAccessExpressionSyntax)?.Name
                                        as IdentifierNameSyntax
                                        ?? (node as MemberBindingExpressionSyntax)?.Name
                                        as IdentifierNameSyntax)?.Identifier;

            return syntaxToken
                ?? ((node as GenericNameSyntax) ?? (node as MemberAccessExpressionSyntax)?.Name
                    as GenericNameSyntax
                    ?? (node as MemberBindingExpressionSyntax)?.Name as GenericNameSyntax)?.Identifier
                ?? ((((node as ObjectCreationExpressionSyntax)?.Type as IdentifierNameSyntax)
                     ?.Identifier))
                ?? ((((node as ObjectCreationExpressionSyntax)?.Type as GenericNameSyntax)
                     ?.Identifier));
        }

        /// <summary>
        /// Decides whether an expression refers to a member of the enclosing instance, either
        /// directly or through this or base. The node is classified on its own first. If that gives
        /// no answer, the receiver chain is walked and its innermost element is classified.
        /// isOnlyTopLevel limits acceptance to a single step from this or base.
        /// </summary>
        public static bool IsMemberThisClass(this ExpressionSyntax node, SemanticModelAdapter model,
                                             bool isOnlyTopLevel)
        {
            // Returns null when the expression is neither a name nor this/base, so that the caller
            // falls back to walking the chain.
            bool? LiteralExpressionSyntaxAnalyze(ExpressionSyntax expression)
            {
                ISymbol symbol = model.GetSymbol(expression);
                if (symbol is null)
                {
                    // With no symbol, the result is the negation of the adapter's validity check
                    // for the node.
                    return !model.IsValidForNode(expression);
                }

                if (expression is IdentifierNameSyntax)
                {
                    // A name whose containing symbol matches a using directive that has a static
                    // keyword with trailing trivia is an imported member, not one of this class.
                    if (model.UsingDirectives.Any(usingDirective
                        => usingDirective.StaticKeyword.HasTrailingTrivia
                        && symbol.ContainingSymbol?.GetCachedSymbolString()
                        == usingDirective.Name.ToString()))
                    {
                        return false;
                    }

                    // Locals, parameters and types are not members, so only fields, methods and
                    // properties count.
                    return symbol.Kind is SymbolKind.Field or SymbolKind.Method
                        or SymbolKind.Property;
                }

                if (expression is ThisExpressionSyntax or BaseExpressionSyntax)
                {
                    return true;
                }

                return null;
            }

            bool? literalExpressionSyntaxAnalyze = LiteralExpressionSyntaxAnalyze(node);

            if (literalExpressionSyntaxAnalyze is { } syntax)
            {
                return syntax;
            }

            bool isInvocation = node is InvocationExpressionSyntax;

            // The walk excludes the starting node and stops at the first nested invocation. Casts,
            // as-expressions and parentheses are skipped, so ((Foo)this).x still reaches this.
            var allExpressions = node.GetAllExpressions(
                e => e is InvocationExpressionSyntax,
                WrappingExpressions.Cast | WrappingExpressions.CastAs | WrappingExpressions.Parenthesize,
                AllExpressionsOptions.None)
                .ToList();

            // An empty list means the node has no receiver to inspect.
            if (!allExpressions.Any() || allExpressions.Last() is InvocationExpressionSyntax)
            {
                return false;
            }

            if (isOnlyTopLevel)
            {
                // For a non-invocation such as this.x the list is [this], giving true. For
                // this.a.x the list is [this.a, this], so the count check rejects it.
                if (!isInvocation)
                {
                    return allExpressions.Count == 1 &&
                           (allExpressions.Last() is ThisExpressionSyntax
                            || allExpressions.Last() is BaseExpressionSyntax);
                }

                // For this.M() the list is [this.M, this]: two entries ending in this means a
                // direct call on the instance.
                if (allExpressions.Count == 2)
                {
                    return allExpressions.Last() is ThisExpressionSyntax
                           || allExpressions.Last() is BaseExpressionSyntax;
                }

                // For M() the list is just [M], which is classified as a bare name. That gives
                // true for an instance method unless it is imported statically.
                if (allExpressions.Count == 1)
                {
                    return LiteralExpressionSyntaxAnalyze(allExpressions.First()) is true;
                }

                return false;
            }

            // Without the top-level restriction, only the innermost receiver decides, so
            // this.a.b.x is accepted.
            return LiteralExpressionSyntaxAnalyze(allExpressions.Last()) is true;
        }

        /// <summary>
        /// Returns null when no symbol resolves. It returns true as soon as any member along the
        /// chain is static. For Foo.Inst.X with a static Inst and an instance X, the recursion
        /// reaches Foo.Inst and returns true. A bare non-static name gives false. If no receiver
        /// remains, the result is false.
        /// </summary>
        public static bool? IsMemberStatic(this ExpressionSyntax node, SemanticModelAdapter model)
        {
            ISymbol symbol = model.GetSymbol(node);

            if (symbol is null)
            {
                return null;
            }

            if (symbol.IsStatic)
            {
                return true;
            }

            if (node is IdentifierNameSyntax)
            {
                if (model.UsingDirectives.Any(usingDirective
                    => usingDirective.StaticKeyword.HasTrailingTrivia
                    && symbol.ContainingSymbol?.GetCachedSymbolString()
                    == usingDirective.Name.ToString()))
                {
                    return false;
                }

                return false;
            }

            // An invocation is replaced by its callee before stepping to the receiver, so M().X is
            // evaluated through M.
            node = (node as InvocationExpressionSyntax)?.Expression ?? node;
            ExpressionSyntax expression = node.GetExpression();

            return expression is not null
                ? expression.IsMemberStatic(model)
                : default(bool);
        }

        /// <summary>
        /// Treats a signed literal as a literal too. For example, -1 and +(2) give true, while -x
        /// and !true give false.
        /// </summary>
        public static bool IsLiteralExpression(this ExpressionSyntax node)
        {
            bool isLiteral = node is LiteralExpressionSyntax;

            if (!isLiteral && node is PrefixUnaryExpressionSyntax potentialNumberLiteral)
            {
                bool isMinusOrPlus = node.IsKind(SyntaxKind.UnaryPlusExpression)
                    || node.IsKind(SyntaxKind.UnaryMinusExpression);

                if (isMinusOrPlus)
                {
                    isLiteral
                        = potentialNumberLiteral.Operand.SkipParenthesize() is LiteralExpressionSyntax;
                }
            }

            return isLiteral;
        }

        /// <summary>
        /// True only when every bit in options is also set in source. An argument with no bits set
        /// therefore matches any source.
        /// </summary>
        private static bool AreEqual(this AllExpressionsOptions source, AllExpressionsOptions options)
        {
            return (source & options) == options;
        }

        /// <summary>
        /// With GetElementaryNode, a member access or member binding is replaced by its Name, so
        /// a.b is yielded as b. Any other node is returned as is.
        /// </summary>
        private static ExpressionSyntax GetExpressionWithOptions(ExpressionSyntax expression,
                                                                 AllExpressionsOptions options)
        {
            if (options.AreEqual(AllExpressionsOptions.GetElementaryNode))
            {
                if (expression is MemberAccessExpressionSyntax memberAccessExpression)
                {
                    expression = GetExpressionWithOptions(memberAccessExpression.Name, options);
                }

                if (expression is MemberBindingExpressionSyntax memberBindingExpression)
                {
                    expression = GetExpressionWithOptions(memberBindingExpression.Name, options);
                }
            }

            return expression;
        }

        /// <summary>
        /// Lazily yields the chain from the outer expression inward. Before each node is tested,
        /// wrappers selected by skipWrappingExpressions are peeled off. When notReturnExpression
        /// matches, the walk ends and the matching node is not yielded. Without ReturnFirstElement,
        /// the starting node is stepped past before anything is yielded. For a.b.c() that gives
        /// a.b.c, a.b, a instead of beginning with the invocation.
        /// </summary>
        public static IEnumerable<ExpressionSyntax> GetAllExpressions(this ExpressionSyntax expression,
            Func<ExpressionSyntax, bool> notReturnExpression,
            WrappingExpressions skipWrappingExpressions = WrappingExpressions.None,
            AllExpressionsOptions options = DefaultAllExpressionsOptions)
        {
            if (options.AreEqual(AllExpressionsOptions.ReturnFirstElement))
            {
                do
                {
                    expression = expression.RetrieveExpression(skipWrappingExpressions);

                    // break leaves the do-while loop, so this ends the whole sequence, not just
                    // the current element.
                    if (notReturnExpression?.Invoke(expression) == true)
                    {
                        break;
                    }

                    // The next step uses the unreduced node, so GetElementaryNode changes only
                    // what is yielded and not the path of the walk.
                    yield return GetExpressionWithOptions(expression, options);
                    expression = expression.GetExpression();
                }
                while (expression is not null);
            }
            else
            {
                expression = expression.RetrieveExpression(skipWrappingExpressions);
                // A starting node with no receiver leaves null here, and the sequence is then
                // empty.
                expression = expression.GetExpression();

                while (expression is not null)
                {
                    expression = expression.RetrieveExpression(skipWrappingExpressions);

                    if (notReturnExpression?.Invoke(expression) == true)
                    {
                        yield break;
                    }

                    yield return GetExpressionWithOptions(expression, options);
                    expression = expression.GetExpression();
                }
            }
        }

        /// <summary>
        /// This overload is like the first, except that a node GetExpression cannot step into is
        /// passed to customParserExpression to get the next node. The walk stops when that function
        /// returns null or the same node. Inside the loop, a node matching notReturnExpression is
        /// skipped but the walk continues. Only the initial step stops outright on a match.
        /// </summary>
        public static IEnumerable<ExpressionSyntax> GetAllExpressions(this ExpressionSyntax expression,
            Func<ExpressionSyntax, bool> notReturnExpression,
            Func<ExpressionSyntax, ExpressionSyntax> customParserExpression,
            WrappingExpressions skipWrappingExpressions = WrappingExpressions.None,
            AllExpressionsOptions options = DefaultAllExpressionsOptions)
        {
            if (!options.AreEqual(AllExpressionsOptions.ReturnFirstElement))
            {
                expression = expression.RetrieveExpression(skipWrappingExpressions);

                if (notReturnExpression?.Invoke(expression) == true)
                {
                    yield break;
                }

                // CheckExpression selects the built-in step. A non-null parser handles any other
                // node, and returning the same node would loop forever, so that case ends the
                // sequence.
                if (expression.CheckExpression())
                {
                    expression = expression.GetExpression();
                }
                else if (customParserExpression is not null)
                {
                    var expr = customParserExpression(expression);

                    if (expr == expression)
                    {
                        yield break;
                    }

                    expression = expr;
                }
            }

            // Catches a parser that returned null during the initial skip.
            if (expression is null)
            {
                yield break;
            }

            while (expression is not null)
            {
                expression = expression.RetrieveExpression(skipWrappingExpressions);

                if (notReturnExpression?.Invoke(expression) != true)
                {
                    yield return GetExpressionWithOptions(expression, options);

                    // After yielding an unrecognised node, the parser supplies its successor.
                    // continue bypasses GetExpression, which would return null for such a node.
                    if (customParserExpression is not null
                        && !expression.CheckExpression())
                    {
                        var expr = customParserExpression(expression);

                        if (expr is null || expr == expression)
                        {
                            yield break;
                        }

                        expression = expr;

                        continue;
                    }
                }

                // Reached for recognised nodes and for skipped ones. A skipped unrecognised node
                // gets null here, which ends the loop.
                expression = expression.GetExpression();
            }
        }

        /// <summary>
        /// The same walk as the first overload, but with no stopping predicate: every node down to
        /// the innermost receiver is yielded.
        /// </summary>
        public static IEnumerable<ExpressionSyntax> GetAllExpressions(
            this ExpressionSyntax expressionSyntax,
            WrappingExpressions skipWrappingExpressions = WrappingExpressions.None,
            AllExpressionsOptions options
                = DefaultAllExpressionsOptions)
        {
            if (options.AreEqual(AllExpressionsOptions.ReturnFirstElement))
            {
                do
                {
                    expressionSyntax = expressionSyntax.RetrieveExpression(skipWrappingExpressions);
                    yield return GetExpressionWithOptions(expressionSyntax, options);
                    expressionSyntax = expressionSyntax.GetExpression();
                }
                while (expressionSyntax is not null);
            }
            else
            {
                expressionSyntax = expressionSyntax.RetrieveExpression(skipWrappingExpressions);
                expressionSyntax = expressionSyntax.GetExpression();

                while (expressionSyntax is not null)
                {
                    expressionSyntax = expressionSyntax.RetrieveExpression(skipWrappingExpressions);
                    yield return GetExpressionWithOptions(expressionSyntax, options);
                    expressionSyntax = expressionSyntax.GetExpression();
                }
            }
        }

        /// <summary>
        /// True for exactly the node kinds for which GetExpression can return a receiver or
        /// operand. It lets callers know beforehand whether a step is possible.
        /// </summary>
        public static bool CheckExpression(this ExpressionSyntax expressionSyntax)
        {
            return expressionSyntax is InvocationExpressionSyntax
                or MemberAccessExpressionSyntax
                or ElementAccessExpressionSyntax
                or ElementBindingExpressionSyntax
                or MemberBindingExpressionSyntax
                or ConditionalAccessExpressionSyntax
                or ParenthesizedExpressionSyntax
                or CastExpressionSyntax
                or AwaitExpressionSyntax;
        }

        /// <summary>
        /// Returns the immediate receiver or inner operand, or null for any other kind such as
        /// names, literals or this. Null input throws NullReferenceException rather than returning
        /// null.
        /// </summary>
        public static ExpressionSyntax GetExpression(this ExpressionSyntax expressionSyntax)
        {
            //https://docs.microsoft.com/en-us/dotnet/api/microsoft.codeanalysis.csharp.syntaxkind

            if (expressionSyntax is null)
            {
                throw new NullReferenceException();
            }

            //x.method()
            if (expressionSyntax is InvocationExpressionSyntax)
            {
                return (expressionSyntax as InvocationExpressionSyntax).Expression;
            }

            //x.value
            //x.method()
            //x.method().value
            if (expressionSyntax is MemberAccessExpressionSyntax)
            {
                return (expressionSyntax as MemberAccessExpressionSyntax).Expression;
            }

            if (expressionSyntax is ElementAccessExpressionSyntax)
            {
                return (expressionSyntax as ElementAccessExpressionSyntax).Expression;
            }

            //?[0]
            if (expressionSyntax is ElementBindingExpressionSyntax)
            {
                // A binding such as .value in a?.value has no receiver of its own, so the receiver
                // is found through the enclosing conditional access.
                return expressionSyntax.GetExpressionInConditionalAccess();
            }

            //?.value
            if (expressionSyntax is MemberBindingExpressionSyntax)
            {
                return expressionSyntax.GetExpressionInConditionalAccess();
            }

            if (expressionSyntax is ConditionalAccessExpressionSyntax)
            {
                // The step goes to the last part of the conditional chain and then one step
                // further. For a?.b this yields a. For a?.b?.c it yields .b, which then leads to
                // a.
                return (expressionSyntax as ConditionalAccessExpressionSyntax)
                    .GetEndElementConditionalAccess()
                    .GetExpression();
            }

            if (expressionSyntax is ParenthesizedExpressionSyntax)
            {
                return (expressionSyntax as ParenthesizedExpressionSyntax).Expression;
            }

            if (expressionSyntax is CastExpressionSyntax)
            {
                return (expressionSyntax as CastExpressionSyntax).Expression;
            }

            if (expressionSyntax is AwaitExpressionSyntax)
            {
                return (expressionSyntax as AwaitExpressionSyntax).Expression;
            }

            return default(ExpressionSyntax);
        }

        /// <summary>
        /// Walks up from the binding while tracking the previous node. The answer is the Expression
        /// of the first conditional access whose WhenNotNull is the branch that was just left. For
        /// .b in a?.b.c, the path is .b, .b.c, then the access whose WhenNotNull is .b.c, giving a.
        /// If no match is found, the nearest enclosing conditional access's Expression is used.
        /// </summary>
        private static ExpressionSyntax GetExpressionInConditionalAccess(this SyntaxNode expressionSyntax)
        {
            SyntaxNode prevNode = default(SyntaxNode);
            ConditionalAccessExpressionSyntax startSyntax = default(ConditionalAccessExpressionSyntax);

            foreach (var expression in expressionSyntax.AncestorsAndSelf())
            {
                if (expression is ConditionalAccessExpressionSyntax cae)
                {
                    startSyntax ??= cae;

                    if (cae.WhenNotNull == prevNode)
                    {
                        return cae.Expression;
                    }
                }

                prevNode = expression;
            }

            return startSyntax?.Expression;
        }

        /// <summary>
        /// Follows nested WhenNotNull conditional accesses, as in a?.b?.c, down to the innermost
        /// WhenNotNull, which is .c in that case.
        /// </summary>
        private static ExpressionSyntax GetEndElementConditionalAccess(
            this ConditionalAccessExpressionSyntax conditionalAccessExpression)
        {
            if (conditionalAccessExpression.WhenNotNull is ConditionalAccessExpressionSyntax)
            {
                return (conditionalAccessExpression.WhenNotNull as ConditionalAccessExpressionSyntax)
                    .GetEndElementConditionalAccess();
            }

            return conditionalAccessExpression.WhenNotNull;
        }

        /// <summary>
        /// Peels the wrappers enabled in wrappingExpressions, in any mix and order, by recursing
        /// until none applies. With Cast, CastAs and Parenthesize set, ((Foo)(x as Bar)) goes
        /// through the cast, the parentheses and the as-expression to x. A null expression matches
        /// no branch and is returned as null.
        /// </summary>
        public static ExpressionSyntax RetrieveExpression(this ExpressionSyntax expression,
                                                          WrappingExpressions wrappingExpressions)
        {
            if (wrappingExpressions.AreEqual(WrappingExpressions.Cast)
                && expression is CastExpressionSyntax)
            {
                return RetrieveExpression(
                    (expression as CastExpressionSyntax).Expression,
                    wrappingExpressions);
            }

            if (wrappingExpressions.AreEqual(WrappingExpressions.CastAs)
                && expression != null
                && expression.IsKind(SyntaxKind.AsExpression))
            {
                return RetrieveExpression(
                    (expression as BinaryExpressionSyntax).Left,
                    wrappingExpressions);
            }

            if (wrappingExpressions.AreEqual(WrappingExpressions.ElementAccess)
                && expression is ElementAccessExpressionSyntax)
            {
                return RetrieveExpression(
                    (expression as ElementAccessExpressionSyntax).Expression,
                    wrappingExpressions);
            }

            if (wrappingExpressions.AreEqual(WrappingExpressions.Parenthesize)
                && expression is ParenthesizedExpressionSyntax)
            {
                return RetrieveExpression(
                    expression.SkipParenthesize(),
                    wrappingExpressions);
            }

            return expression;
        }

        /// <summary>
        /// Flag test for WrappingExpressions with the same rule as the AllExpressionsOptions
        /// overload: every bit of husk must be present in source.
        /// </summary>
        private static bool AreEqual(this WrappingExpressions source, WrappingExpressions husk)
        {
            return (source & husk) == husk;
        }
    }
}
