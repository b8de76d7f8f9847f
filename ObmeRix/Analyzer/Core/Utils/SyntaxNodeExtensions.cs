/*
 * Extension methods over Roslyn syntax nodes, used by analyzer rules to read positions, climb the
 * parent chain and inspect node shapes. Most helpers walk Parent links: some stop at the first
 * Block, some at a member or type boundary, and some go up to the root. Others peel parentheses,
 * casts and member-access chains, or compare node kinds. The symbol-based checks resolve nodes
 * through SemanticModelAdapter. GetNormalizedText rewrites trivia to give layout-independent text,
 * which IsInsideUnitTestMarked uses to match attribute names. The methods keep no shared state, so
 * they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public static class SyntaxNodeExtensions
    {
        /// <summary>
        /// Pairs the tree's file path with the 1-based start line that GetLineNumber computes.
        /// </summary>
        public static SourceFilePosition GetPosition(this SyntaxNode node)
        {
            return new SourceFilePosition(node.SyntaxTree.FilePath, node.GetLineNumber());
        }

        /// <summary>
        /// Walks upward from the node itself. At each step ascendOutOfChildren is tested first;
        /// once it returns false the walk stops, and predicate is never tried on that node. Returns
        /// the first node that satisfies predicate. If none does, or the walk stops or reaches the
        /// root, it returns the starting node itself. Callers therefore detect "not found" by
        /// comparing the result with node, not with null.
        /// </summary>
        public static SyntaxNode FirstAncestorOrSelf(this SyntaxNode node, Func<SyntaxNode, bool> predicate,
            Func<SyntaxNode, bool> ascendOutOfChildren)
        {
            var current = node;
            while (ascendOutOfChildren(current))
            {
                if (predicate(current))
                {
                    return current;
                }

                // Stops at the root rather than moving to null, which would pass null to
                // ascendOutOfChildren on the next iteration.
                if (current.Parent == null)
                {
                    break;
                }

                current = current.Parent;
            }

            // Falls back to the start node instead of null; GetContainingMemberBodyOrNull relies
            // on this to tell that nothing was found.
            return node;
        }

        /// <summary>
        /// Unwraps nested parentheses one level per recursive call: ((x)) becomes (x), then x. A
        /// node that is not parenthesized comes back unchanged.
        /// </summary>
        public static SyntaxNode SkipParenthesize(this SyntaxNode node)
        {
            if (node is ParenthesizedExpressionSyntax expr)
            {
                return expr.Expression.SkipParenthesize();
            }

            return node;
        }

        /// <summary>
        /// Looks only at the kinds of the call's parent and grandparent, without a semantic model.
        /// `list.Add(x);` has an ExpressionStatement parent, so it gives false. `() =&gt; Run()`
        /// has a lambda parent, so it also gives false. `var n = Count();` has an EqualsValueClause
        /// parent, so it gives true. A parenthesized call counts as used, because the parentheses
        /// become its parent: in `x =&gt; (Run())` the parent is the parenthesized expression.
        /// </summary>
        public static bool IsReturnedResultUsed(this InvocationExpressionSyntax node) =>
            !node.Parent.IsKind(SyntaxKind.ParenthesizedLambdaExpression) &&
            !node.Parent.IsKind(SyntaxKind.SimpleLambdaExpression) &&
            !node.Parent.IsKind(SyntaxKind.ExpressionStatement) &&
            (!node.Parent.Parent.IsKind(SyntaxKind.Block) ||
            !node.Parent.Parent.IsKind(SyntaxKind.CaseSwitchLabel));

        /// <summary>
        /// Strips parentheses and casts alternately until neither remains: ((int)(x)) becomes
        /// (int)(x), then (x), then x. Each step reassigns through `as T`, so an inner expression
        /// that is not a T becomes null.
        /// </summary>
        public static T SkipParenthesizeAndCast<T>(this T node) where T : SyntaxNode
        {
            while (true)
            {
                if (node.Kind() == SyntaxKind.ParenthesizedExpression &&
                    node is ParenthesizedExpressionSyntax parenthesized)
                {
                    node = parenthesized.Expression as T;
                    continue;
                }

                if (node.Kind() == SyntaxKind.CastExpression && node is CastExpressionSyntax cast)
                {
                    node = cast.Expression as T;
                    continue;
                }

                break;
            }

            return node;
        }

        /// <summary>
        /// Like SkipParenthesizeAndCast, but also reduces an `as` expression to its left operand,
        /// in any interleaving. For ((object)(y as Foo)) the steps are: parentheses, the cast, the
        /// inner parentheses, then the `as`, giving y.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        public static T SkipParenthesizeCastAndAs<T>(this T node) where T : SyntaxNode
        {
            while (true)
            {
                if (node is ParenthesizedExpressionSyntax parenthesized)
                {
                    node = parenthesized.Expression as T;
                    continue;
                }

                if (node is CastExpressionSyntax cast)
                {
                    node = cast.Expression as T;
                    continue;
                }

                if (node.Kind() == SyntaxKind.AsExpression && node is BinaryExpressionSyntax asExpression)
                {
                    node = asExpression.Left as T;
                    continue;
                }

                break;
            }

            return node;
        }

        /// <summary>
        /// Takes the 0-based start line of Span from Roslyn and adds one. Span excludes leading
        /// trivia, so comments or blank lines above the node do not shift the result. A node on the
        /// first line of the file gives 1.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        public static int GetLineNumber(this SyntaxNode node)
        {
            return node.SyntaxTree.GetLineSpan(node.Span).Span.Start.Line + 1;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static void BreakDebugger(
            this SyntaxNode node,
            bool enabled,
            params int[] lineNumbersToBreak
        ) {
            // Forwards to the predicate overload only when enabled is true, so the call can stay
            // in place while switched off.
            if (enabled)
                BreakDebugger(node, (Func<SyntaxNode, bool>)null, lineNumbersToBreak);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static void BreakDebugger(
            this SyntaxNode node,
            params int[] lineNumbersToBreak
        ) {
            BreakDebugger(node, (Func<SyntaxNode, bool>)null, lineNumbersToBreak);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static void BreakDebugger(
            this SyntaxNode node,
            string nodeText,
            params int[] lineNumbersToBreak
        ) {
            // A null node returns silently before ToString is reached.
            if (node == null)
                return;

            // Matches against the node's text without surrounding trivia; string.Contains compares
            // ordinally and case-sensitively.
            if (node.ToString().Contains(nodeText))
                BreakDebugger(node, (Func<SyntaxNode, bool>)null, lineNumbersToBreak);
        }

        public static void BreakDebugger(
            this SyntaxNode node,
            Func<SyntaxNode, bool> predicate,
            params int[] lineNumbersToBreak
        ) {
        }

        public static int GetEndingLineNumber(this SyntaxNode node)
        {
            return node.SyntaxTree.GetLineSpan(node.Span).Span.End.Line + 1;
        }

        /// <summary>
        /// Always moves at least one step, then keeps climbing while the parent is a parenthesized
        /// expression. For x in `((x)) + 1` it returns the binary expression. It returns null if
        /// the climb passes the root.
        /// </summary>
        public static SyntaxNode ParentSkippingParenthesized(this SyntaxNode node)
        {
            do
            {
                node = node.Parent;
            } 
            while (node is ParenthesizedExpressionSyntax);

            return node;
        }

        /// <summary>
        /// Skips any interleaving of parentheses and casts above the node. For x in `(object)(x)`,
        /// the inner call passes (x) and stops at the cast; the loop then sees a cast and climbs
        /// again, returning the cast's parent.
        /// </summary>
        public static SyntaxNode ParentSkippingCasts(this SyntaxNode node)
        {
            do
            {
                node = node.ParentSkippingParenthesized();
            } 
            while (node is CastExpressionSyntax);

            return node;
        }

        /// <summary>
        /// Returns the first ancestor that is not a Block. For a statement inside `if (c) { { s; }
        /// }`, both braces are skipped and the if statement is returned.
        /// </summary>
        public static SyntaxNode ParentSkippingBlock(this SyntaxNode node)
        {
            do
            {
                node = node.Parent;
            }
            while (node is BlockSyntax);

            return node;
        }

        /// <summary>
        /// Returns the nearest Block strictly above the node. For code with no block above it, such
        /// as a field initializer or an expression-bodied member of a type, it returns null.
        /// </summary>
        public static SyntaxNode ParentFirstBlock(this SyntaxNode node)
        {
            do
            {
                node = node.Parent;
            }
            while (node != null && !(node is BlockSyntax));

            return node;
        }

        /// <summary>
        /// Resolves the node through the adapter's GetSymbol. Only a local-variable symbol gives
        /// true; a null symbol gives false.
        /// </summary>
        public static bool IsLocal(this SyntaxNode node, SemanticModelAdapter model)
        {
            var symbol = model.GetSymbol(node);

            return symbol != null && symbol.Kind == SymbolKind.Local;
        }

        /// <summary>
        /// Same lookup as IsLocal, but matches parameter symbols, including ref, out and in
        /// parameters.
        /// </summary>
        public static bool IsParameter(this SyntaxNode node, SemanticModelAdapter model)
        {
            var symbol = model.GetSymbol(node);

            return symbol != null && symbol.Kind == SymbolKind.Parameter;
        }

        /// <summary>
        /// Narrows IsParameter to RefKind.None, so plain value parameters pass and ref, out and in
        /// parameters fail.
        /// </summary>
        public static bool IsParameterWithoutKeyword(this SyntaxNode node, SemanticModelAdapter model)
        {
            var symbol = model.GetSymbol(node);
            var parameterSymbol = symbol as IParameterSymbol;

            return parameterSymbol != null &&
                   symbol.Kind == SymbolKind.Parameter &&
                   parameterSymbol.RefKind == RefKind.None;
        }

        /// <summary>
        /// Counts only child nodes, not tokens, so an identifier name or a literal is terminal even
        /// though it contains a token.
        /// </summary>
        public static bool IsTerminal(this SyntaxNode node)
        {
            return !node.ChildNodes().Any();
        }

        public static bool IsLoop(this SyntaxNode node)
        {
            var nodeKind = node.Kind();
            return nodeKind == SyntaxKind.ForStatement
                || nodeKind == SyntaxKind.ForEachStatement
                || nodeKind == SyntaxKind.WhileStatement
                || nodeKind == SyntaxKind.DoStatement
                ;
        }

        /// <summary>
        /// Only ++ and -- written before the operand match; unary !, - and ~ are different kinds
        /// and give false.
        /// </summary>
        public static bool IsPrefixOperation(this SyntaxNode node)
        {
            return node.Kind() == SyntaxKind.PreDecrementExpression ||
                   node.Kind() == SyntaxKind.PreIncrementExpression;
        }

        /// <summary>
        /// Postfix counterpart of IsPrefixOperation: x++ and x-- give true, ++x gives false.
        /// </summary>
        public static bool IsPostfixOperation(this SyntaxNode node)
        {
            return node.Kind() == SyntaxKind.PostDecrementExpression ||
                   node.Kind() == SyntaxKind.PostIncrementExpression;
        }

        /// <summary>
        /// Namespace prefixes of test frameworks. The trailing dot makes StartsWith match types
        /// inside the namespace or its sub-namespaces, but not a namespace whose name merely begins
        /// the same way: "Xunit." does not match "XunitExtras.Foo". A new array is built on every
        /// access.
        /// </summary>
        static string[] UnitTestTypes
        {
            get
            {
                return new[]
                {
                    "Microsoft.VisualStudio.TestTools.UnitTesting.",
                    "NUnit.Framework.",
                    "Xunit.",
                    "MbUnit.Framework."
                };
            }
        }

        /// <summary>
        /// Runs in two passes. The semantic pass collects the attributes on the node and on every
        /// enclosing class, struct, method, property or event declaration. It returns true if an
        /// attribute's type symbol, or any type from GetAllBaseType, has a FullName starting with
        /// one of the UnitTestTypes prefixes. The textual fallback then checks the attribute names
        /// of the nearest enclosing method against a short word list.
        /// </summary>
        public static bool IsInsideUnitTestMarked(this SyntaxNode node, SemanticModelAdapter model)
        {
            var attributes = node.AncestorsAndSelf().Where(
                    x => x is ClassDeclarationSyntax || x is StructDeclarationSyntax ||
                        x is MethodDeclarationSyntax || x is PropertyDeclarationSyntax || x is EventDeclarationSyntax)
                .SelectMany(
                    content => {
                        // The five declaration types take their AttributeLists from
                        // MemberDeclarationSyntax, so the Where filter above must stay in step with this.
                        var attrs = new List<AttributeSyntax>();

                        foreach (var list in ((MemberDeclarationSyntax)content).AttributeLists)
                            attrs.AddRange(list.Attributes);

                        return attrs;
                    });

            foreach (var attr in attributes)
            {
                // An attribute whose type does not resolve is skipped here, not treated as a
                // failure; the textual pass below still sees its name.
                var symbol = model.GetTypeSymbol(attr);
                if (symbol != null)
                    if (UnitTestTypes.Any(x =>
                        symbol.FullName().StartsWith(x, StringComparison.InvariantCulture) ||
                        symbol.GetAllBaseType().Any(
                            y => y.FullName().StartsWith(x, StringComparison.InvariantCulture))))
                    {
                        return true;
                    }
            }

            // Matched as substrings of the attribute name, so [TestCase], [TestMethod] and [Fact]
            // all match, as does any name that merely contains one of the words, such as
            // [MyTestHelper].
            var methodNameList = new List<string> { "Test", "TestMethod", "Fact", "Theory" };

            // UpToKind includes the node itself. Outside any method, for example in a field
            // initializer or a property accessor, the fallback is skipped and false is returned.
            var method = node.UpToKind(SyntaxKind.MethodDeclaration) as MethodDeclarationSyntax;

            if (method == null)
            {
                return false;
            }

            var methodconstrs = method.GetAllAttributes();

            foreach (var constrs in methodconstrs)
            {
                // The name goes through GetNormalizedText, so a qualified name written with spaces
                // or across lines, like `NUnit . Framework . Test`, is compared as
                // "NUnit.Framework.Test".
                var mthName = constrs.Name.GetNormalizedText();

                foreach (var methodName in methodNameList)
                {
                    if (mthName.Contains(methodName))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The return type of the method the call binds to; null for a void method or a call that
        /// does not bind.
        /// </summary>
        public static ITypeSymbol GetReturnType(this InvocationExpressionSyntax node, SemanticModelAdapter model)
        {
            var method = model.GetSymbol(node) as IMethodSymbol;
            return method is null || method.ReturnsVoid ? null : method.ReturnType;
        }

        /// <summary>
        /// By default the class name is compared with string.Equals, which is ordinal and
        /// case-sensitive. The overload below takes a custom comparer, for example a prefix test.
        /// Both turn the node into a type symbol through the adapter and hand off to the symbol's
        /// own IsSubclassOf.
        /// </summary>
        public static bool IsSubclassOf(this SyntaxNode node, SemanticModelAdapter model,
            string namespaceName, string className)
        {
            return node.IsSubclassOf(model, namespaceName, className, (val1, val2) => val1.Equals(val2));
        }

        public static bool IsSubclassOf(
            this SyntaxNode node,
            SemanticModelAdapter model,
            string namespaceName,
            string className,
            Func<string, string, bool> compareClassNameFunc) {
            return model.GetTypeSymbol(node).IsSubclassOf(model, namespaceName, className, compareClassNameFunc);
        }

        /// <summary>
        /// Linear scan that returns on the first matching kind; an empty kinds array gives false.
        /// IsKindEqual(IfStatement, WhileStatement) on a while statement returns true at i = 1.
        /// </summary>
        public static bool IsKindEqual(this SyntaxNode syntaxNode, params SyntaxKind[] syntaxKinds)
        {
            var nodeKind = syntaxNode.Kind();

            for (var i = 0; i < syntaxKinds.Length; i++)
            {
                if (nodeKind == syntaxKinds[i])
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Climbs from the node itself, inclusive, to the first node that matches any of the given
        /// kinds. When the root is passed, the loop exits with node set to null, and null is
        /// returned. With several kinds, whichever occurs nearest wins, as IsInsideTryCatch relies
        /// on.
        /// </summary>
        public static SyntaxNode UpToKind(this SyntaxNode node, params SyntaxKind[] kinds)
        {
            while (node != null)
            {
                for (var i = 0; i < kinds.Length; i++)
                {
                    if (node.IsKind(kinds[i]))
                    {
                        return node;
                    }
                }

                node = node.Parent;
            }

            return node;
        }

        /// <summary>
        /// Same inclusive climb as UpToKind, but by CLR type; returns null when no ancestor is a T.
        /// </summary>
        public static T UpTo<T>(this SyntaxNode node)
            where T : SyntaxNode
        {
            while (node != null && !(node is T))
            {
                node = node.Parent;
            }

            return node as T;
        }

        /// <summary>
        /// Matches by node kind alone: character, string, numeric, true, false and null literals,
        /// plus unary plus and minus expressions, whose operand is not examined.
        /// </summary>
        public static bool IsLiteral(this SyntaxNode node)
        {
            return node.IsKindEqual(SyntaxKind.CharacterLiteralExpression, SyntaxKind.FalseLiteralExpression,
                SyntaxKind.NullLiteralExpression, SyntaxKind.NumericLiteralExpression, SyntaxKind.StringLiteralExpression,
                SyntaxKind.UnaryPlusExpression, SyntaxKind.UnaryMinusExpression, SyntaxKind.TrueLiteralExpression);
        }

        /// <summary>
        /// Parses the raw token text as an int. "0" and "00" give true; "0L", "0.0", "0x0" and '0'
        /// do not parse and give false. A non-literal node gives false, including -0, which is a
        /// prefix unary expression.
        /// </summary>
        public static bool IsZeroLiteral(this SyntaxNode node)
        {
            if (node is LiteralExpressionSyntax literal)
            {
                if (int.TryParse(literal.Token.Text, out var val))
                {
                    return val == 0;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts the indentation characters in the last whitespace trivia before the node. It
        /// returns false, with both counts zero, when the node has no leading trivia.
        /// </summary>
        public static bool TryGetTabsAndWSCount(this SyntaxNode node, out int tabsCount, out int wsCount)
        {
            tabsCount = wsCount = 0;

            if (!node.HasLeadingTrivia)
            {
                return false;
            }

            // Leading trivia "\r\n\t  " splits into an end-of-line trivia and the whitespace "\t
            // ", giving tabsCount 1 and wsCount 2. If the leading trivia holds only comments or
            // line breaks, LastOrDefault yields default trivia with empty text. Both counts then
            // stay zero, yet true is still returned.
            var pre = node.GetLeadingTrivia()
                .Where(p => p.IsKind(SyntaxKind.WhitespaceTrivia))
                .LastOrDefault()
                .ToFullString();

            tabsCount = pre.Count(p => Equals('\t', p));
            wsCount = pre.Count(p => Equals(' ', p));

            return true;
        }

        /// <summary>
        /// Walks leftward through element access, member access, binding and conditional-access
        /// chains to the innermost receiver. For `a.b[0]?.c`, the conditional access leads to
        /// a.b[0], then a.b, then a, and a is returned. A node that is not an expression is
        /// returned unchanged.
        /// </summary>
        public static SyntaxNode GetLowestDescendantByAccess(this SyntaxNode ownerNode, bool processInvocations = false)
        {
            ExpressionSyntax exp = ownerNode as ExpressionSyntax;

            while (exp != null)
            {
                // ownerNode is set before the type tests so that the last expression visited,
                // without its parentheses, is returned. Parentheses are never a step of their own,
                // so `(x.y).z` stops and returns x.y.
                ownerNode = exp.SkipParenthesize();

                if (exp is ElementAccessExpressionSyntax elementAccess)
                {
                    exp = elementAccess.Expression;
                    continue;
                }

                if (exp is MemberAccessExpressionSyntax memberAccess)
                {
                    exp = memberAccess.Expression;
                    continue;
                }

                if (exp is ElementBindingExpressionSyntax elementBinding)
                {
                    exp = elementBinding.GetExpression();
                    continue;
                }

                if (exp is MemberBindingExpressionSyntax memberBinding)
                {
                    exp = memberBinding.GetExpression();
                    continue;
                }

                if (exp is ConditionalAccessExpressionSyntax conditionalAccess)
                {
                    exp = conditionalAccess.Expression;
                    continue;
                }

                // Without processInvocations a call ends the walk, so `a.M().c` returns a.M().
                // With it, the walk goes on through the callee a.M to a.
                if (!processInvocations)
                {
                    break;
                }

                if (exp is InvocationExpressionSyntax invocation)
                {
                    exp = invocation.Expression;
                    continue;
                }

                break;
            }

            return ownerNode;
        }

        /// <summary>
        /// Follows WhenNotNull through nested conditional accesses to the final segment: `a?.b?.c`
        /// parses as a?.(b?.c), and the `.c` member binding is returned. Parentheses are removed
        /// before each test, so `(a?.b)` yields `.b`. Any other expression comes back without its
        /// outer parentheses.
        /// </summary>
        public static SyntaxNode GetUpperDescendantByAccess(this SyntaxNode ownerNode)
        {
            ExpressionSyntax exp = ownerNode as ExpressionSyntax;

            while (exp != null)
            {
                ownerNode = exp.SkipParenthesize();

                if (ownerNode is ConditionalAccessExpressionSyntax conditionalAccess)
                {
                    exp = conditionalAccess.WhenNotNull;
                    continue;
                }

                break;
            }

            return ownerNode;
        }

        /// <summary>
        /// Uses GetItemNode to find the enclosing statement or field declaration, then returns the
        /// child node just before it in its parent's ChildNodes. It returns null when no item
        /// exists or the item is the first child. The predecessor is whatever node precedes the
        /// item, which need not be a statement.
        /// </summary>
        public static SyntaxNode GetPreviousItemNode(this SyntaxNode ownerNode)
        {
            var node = ownerNode.GetItemNode();
            if (node == null)
                return null;

            SyntaxNode prev = null;

            foreach (SyntaxNode current in node.Parent.ChildNodes())
            {
                if (node == current)
                    return prev;
                prev = current;
            }

            return null;
        }

        /// <summary>
        /// Searches upward, stopping at the first class declaration, for the nearest member,
        /// accessor, operator or anonymous function. Only methods, constructors, anonymous
        /// functions, accessors and operators yield a body; for an anonymous function this is
        /// either its block or its expression body. Other containers, such as field or struct
        /// declarations, give null, as do expression-bodied members whose Body is null. Local
        /// functions are not among the matched kinds, so code inside one resolves to its enclosing
        /// member.
        /// </summary>
        public static SyntaxNode GetContainingMemberBodyOrNull(this SyntaxNode node)
        {
            var container = node.FirstAncestorOrSelf(
                x => x is MemberDeclarationSyntax ||
                       x is AnonymousFunctionExpressionSyntax ||
                       x is AccessorDeclarationSyntax ||
                       x is OperatorDeclarationSyntax,
                x => !(x is ClassDeclarationSyntax));

            // This branch also catches a node that is itself a member declaration, because
            // FirstAncestorOrSelf tests the node before its ancestors.
            if (container == node)
            {
                //We're interested in bodies, not the declaration itself
                return null;
            }

            // Checks every ancestor, not just the container. An unsafe statement, or a declaration
            // marked unsafe anywhere above the node, including an outer class, makes the result
            // null.
            if (node.Ancestors().Any(a => a is UnsafeStatementSyntax
                   || (a is DelegateDeclarationSyntax delegateDeclaration && delegateDeclaration.Modifiers.Any(m => m.IsKind(SyntaxKind.UnsafeKeyword)))
                   || (a is DestructorDeclarationSyntax destructorDeclaration && destructorDeclaration.Modifiers.Any(m => m.IsKind(SyntaxKind.UnsafeKeyword)))
                   || (a is ClassDeclarationSyntax classDeclaration && classDeclaration.Modifiers.Any(m => m.IsKind(SyntaxKind.UnsafeKeyword)))
                   || (a is ConstructorDeclarationSyntax constructorDeclaration && constructorDeclaration.Modifiers.Any(m => m.IsKind(SyntaxKind.UnsafeKeyword)))
                   || (a is EventDeclarationSyntax eventDeclaration && eventDeclaration.Modifiers.Any(m => m.IsKind(SyntaxKind.UnsafeKeyword)))
                   || (a is FieldDeclarationSyntax fieldDeclaration && fieldDeclaration.Modifiers.Any(m => m.IsKind(SyntaxKind.UnsafeKeyword)))
                   || (a is IndexerDeclarationSyntax indexerDeclaration && indexerDeclaration.Modifiers.Any(m => m.IsKind(SyntaxKind.UnsafeKeyword)))
                   || (a is InterfaceDeclarationSyntax interfaceDeclaration && interfaceDeclaration.Modifiers.Any(m => m.IsKind(SyntaxKind.UnsafeKeyword)))
                   || (a is MethodDeclarationSyntax methodDeclaration && methodDeclaration.Modifiers.Any(m => m.IsKind(SyntaxKind.UnsafeKeyword)))
                   || (a is OperatorDeclarationSyntax operatorDeclaration && operatorDeclaration.Modifiers.Any(m => m.IsKind(SyntaxKind.UnsafeKeyword)))
                   || (a is PropertyDeclarationSyntax propertyDeclaration && propertyDeclaration.Modifiers.Any(m => m.IsKind(SyntaxKind.UnsafeKeyword)))
                   || (a is StructDeclarationSyntax structDeclaration && structDeclaration.Modifiers.Any(m => m.IsKind(SyntaxKind.UnsafeKeyword)))))
            {
                return null;
            }

            SyntaxNode body = null;

            switch (container)
            {
                case MethodDeclarationSyntax method:
                    body = method.Body;
                    break;
                case ConstructorDeclarationSyntax ctor:
                    body = ctor.Body;
                    break;
                case AnonymousFunctionExpressionSyntax func:
                    body = func.Body;
                    break;
                case AccessorDeclarationSyntax accessor:
                    body = accessor.Body;
                    break;
                case OperatorDeclarationSyntax op:
                    body = op.Body;
                    break;
            }

            return body;

        }


        /// <summary>
        /// Returns the first strict ancestor that is an expression statement, local declaration,
        /// field declaration or return statement. Any other ancestor keeps the default token, whose
        /// kind is not SemicolonToken, so it never matches. For a node in a lambda, the innermost
        /// matching statement wins, even inside the lambda's body.
        /// </summary>
        public static SyntaxNode GetItemNode(this SyntaxNode ownerNode)
        {
            return ownerNode.Ancestors().FirstOrDefault(a =>
            {
                var semicolon = new SyntaxToken();
                if (a is ExpressionStatementSyntax expressionStatement)
                {
                    semicolon = expressionStatement.SemicolonToken;
                }

                if (a is LocalDeclarationStatementSyntax localDeclarationStatement)
                {
                    semicolon = localDeclarationStatement.SemicolonToken;
                }

                if (a is FieldDeclarationSyntax fieldDeclaration)
                {
                    semicolon = fieldDeclaration.SemicolonToken;
                }

                if (a is ReturnStatementSyntax returnStatement)
                {
                    semicolon = returnStatement.SemicolonToken;
                }

                return semicolon.IsKind(SyntaxKind.SemicolonToken);
            });
        }

        /// <summary>
        /// Tests the node itself and each ancestor with IsLocalMethod on its kind. It stops before
        /// reaching lowwerNode, which is excluded, or at the root; with lowwerNode null the whole
        /// chain is checked.
        /// </summary>
        public static bool IsInLambda(this SyntaxNode node, SyntaxNode lowwerNode = null)
        {
            while (node != null && node != lowwerNode)
            {
                if (node.Kind().IsLocalMethod())
                    return true;

                node = node.Parent;
            }

            return false;
        }

        /// <summary>
        /// Text-based: matches any enclosing invocation whose callee is a bare identifier spelled
        /// nameof, without a semantic check. It climbs all the way to the root, so x in
        /// `nameof(x.y)` counts. A qualified callee such as `A.nameof(x)` is not an IdentifierName
        /// and does not match.
        /// </summary>
        public static bool IsInNameOf(this SyntaxNode node)
        {
            while (node != null)
            {
                if (node is InvocationExpressionSyntax invocation && invocation.Expression is IdentifierNameSyntax nameMethod)
                {
                    if (nameMethod.Identifier.Text == "nameof")
                    {
                        return true;
                    }
                }

                node = node.Parent;
            }

            return false;
        }

        /// <summary>
        /// True when the node itself or any ancestor is a typeof(...) expression, however deep
        /// inside it the node sits.
        /// </summary>
        public static bool IsInTypeOf(this SyntaxNode node)
        {
            while (node != null)
            {
                if (node is TypeOfExpressionSyntax)
                {
                    return true;
                }

                node = node.Parent;
            }

            return false;
        }

        /// <summary>
        /// Builds single-line text for comparing code regardless of layout, in three passes.
        /// ReplaceNodes rewrites trivia per node, ReplaceTokens repeats the rules per token, and a
        /// final loop collapses whitespace. Comments and line breaks are always removed. Whitespace
        /// is removed entirely around member-access dots, `?.` and `!`; elsewhere it is kept and
        /// later collapsed to one space. Example: `a . b  +` then a new line and `  c` gives "a.b +
        /// c".
        /// </summary>
        public static string GetNormalizedText(this SyntaxNode node)
        {
            // Drops comments and end-of-line trivia but keeps whitespace, so adjacent tokens stay
            // separated until the collapse loop shrinks the gap to one space.
            var replaceCommentsSelector = new Func<SyntaxTrivia, SyntaxTrivia, SyntaxTrivia>((oldTrivia, oldTriviaMod) =>
            {
                if (oldTriviaMod.IsKind(SyntaxKind.MultiLineCommentTrivia) ||
                    oldTriviaMod.IsKind(SyntaxKind.SingleLineCommentTrivia) ||
                    oldTriviaMod.IsKind(SyntaxKind.EndOfLineTrivia))
                {
                    return new SyntaxTrivia();
                }

                return oldTriviaMod;
            });

            // Also drops whitespace; this is used where tokens must join with no gap, as around a
            // member-access dot.
            var replaceCommentsAndWhiteSpaceSelector = new Func<SyntaxTrivia, SyntaxTrivia, SyntaxTrivia>((oldTrivia, oldTriviaMod) =>
            {
                if (oldTriviaMod.IsKind(SyntaxKind.MultiLineCommentTrivia) ||
                    oldTriviaMod.IsKind(SyntaxKind.SingleLineCommentTrivia) ||
                    oldTriviaMod.IsKind(SyntaxKind.EndOfLineTrivia) ||
                    oldTriviaMod.IsKind(SyntaxKind.WhitespaceTrivia))
                {
                    return new SyntaxTrivia();
                }

                return oldTriviaMod;
            });

            // Only nodes with leading or trailing trivia are visited. Descendants are rewritten
            // before their ancestors, and the callback receives both the original node and a copy
            // that already holds the rewritten descendants.
            var newNode = node.ReplaceNodes(node.DescendantNodesAndSelf().Where(desc => desc.HasLeadingTrivia || desc.HasTrailingTrivia),
                (oldNode, oldNodeWithReplacedDesc) =>
                {
                    var newNodeWithReplacedDesc = oldNodeWithReplacedDesc;

                    var parentNode = oldNodeWithReplacedDesc.ParentSkippingParenthesized();

                    #region Leading

                    if (parentNode is PrefixUnaryExpressionSyntax && ((PrefixUnaryExpressionSyntax)parentNode).OperatorToken.IsKind(SyntaxKind.MinusToken) && ((PrefixUnaryExpressionSyntax)parentNode).Operand == newNodeWithReplacedDesc)
                    {
                        // case: "a.b" == -c;
                        // the constant should be converted to "-c", not "- c"

                        if (newNodeWithReplacedDesc.HasLeadingTrivia)
                        {
                            newNodeWithReplacedDesc = newNodeWithReplacedDesc.ReplaceTrivia(newNodeWithReplacedDesc.GetLeadingTrivia(), replaceCommentsAndWhiteSpaceSelector);
                        }
                    }
                    else if (newNodeWithReplacedDesc is IdentifierNameSyntax && parentNode is MemberAccessExpressionSyntax && ((MemberAccessExpressionSyntax)parentNode).Name == newNodeWithReplacedDesc && newNodeWithReplacedDesc.HasLeadingTrivia)
                    {
                        // case: a.b.c
                        // the "b" and "c" should be converted to "a.b.c"

                        newNodeWithReplacedDesc = newNodeWithReplacedDesc.ReplaceTrivia(newNodeWithReplacedDesc.GetLeadingTrivia(), replaceCommentsAndWhiteSpaceSelector);
                    }
                    else if(
                        newNodeWithReplacedDesc is IdentifierNameSyntax &&
                        parentNode is MemberBindingExpressionSyntax &&
                        ((MemberBindingExpressionSyntax)parentNode).Name == newNodeWithReplacedDesc &&
                        newNodeWithReplacedDesc.HasLeadingTrivia)
                    {
                        // case: a?.b
                        // the "b" should be converted to "a?.b"

                        newNodeWithReplacedDesc = newNodeWithReplacedDesc.ReplaceTrivia(newNodeWithReplacedDesc.GetLeadingTrivia(), replaceCommentsAndWhiteSpaceSelector);
                    }
                    else if (newNodeWithReplacedDesc.HasLeadingTrivia)
                    {
                        // other leading whitespace will be retained as a single white space symbol.
                        newNodeWithReplacedDesc = newNodeWithReplacedDesc.ReplaceTrivia(newNodeWithReplacedDesc.GetLeadingTrivia(), replaceCommentsSelector);
                    }

                    #endregion

                    #region Trailing

                    if (newNodeWithReplacedDesc is IdentifierNameSyntax && parentNode is MemberAccessExpressionSyntax && ((MemberAccessExpressionSyntax)parentNode).Expression == newNodeWithReplacedDesc && newNodeWithReplacedDesc.HasTrailingTrivia)
                    {
                        // case: a.b.c
                        // the "a" and "b" should be converted to "a.b.c"

                        newNodeWithReplacedDesc = newNodeWithReplacedDesc.ReplaceTrivia(newNodeWithReplacedDesc.GetTrailingTrivia(), replaceCommentsAndWhiteSpaceSelector);
                    }
                    else if (newNodeWithReplacedDesc is MemberAccessExpressionSyntax && !(oldNode.ParentSkippingParenthesized() is InvocationExpressionSyntax && ((InvocationExpressionSyntax)oldNode.ParentSkippingParenthesized()).Expression == oldNode || oldNode.ParentSkippingParenthesized() is ObjectCreationExpressionSyntax))
                    {
                        // case: a . b.c.d
                        // the "a" and "b" will be converted to "a.b.c.d"
                        // the "c" won't be converted, because it is a prefix for invocation or object creation

                        if (((MemberAccessExpressionSyntax)newNodeWithReplacedDesc).Expression.IsKind(SyntaxKind.SimpleMemberAccessExpression) ||
                            ((MemberAccessExpressionSyntax)newNodeWithReplacedDesc).Expression.IsKind(SyntaxKind.PointerMemberAccessExpression) ||
                            ((MemberAccessExpressionSyntax)newNodeWithReplacedDesc).Expression is ConditionalAccessExpressionSyntax)
                        {
                            // Strips trailing whitespace and comments from every node in the
                            // chain, removing spaces before the inner dots. This happens only when
                            // the receiver is itself a member, pointer-member or conditional
                            // access, that is, when the chain has at least two links.
                            newNodeWithReplacedDesc = newNodeWithReplacedDesc.ReplaceTrivia(newNodeWithReplacedDesc.DescendantNodesAndSelf().SelectMany(desc => desc.GetTrailingTrivia()), replaceCommentsAndWhiteSpaceSelector);
                        }
                    }
                    else if (newNodeWithReplacedDesc.HasTrailingTrivia)
                    {
                        // other trailing whitespace will be retained as a single white space symbol.
                        newNodeWithReplacedDesc = newNodeWithReplacedDesc.ReplaceTrivia(newNodeWithReplacedDesc.GetTrailingTrivia(), replaceCommentsSelector);
                    }

                    #endregion

                    return newNodeWithReplacedDesc;
                });

            // The token pass applies the same split per token. `!`, `.` and the `?` of a
            // conditional access lose all surrounding whitespace; every other token loses only
            // comments and line breaks. `&&` binds tighter than `||` here, so the Parent test
            // applies only to `?`, and a ternary's `?` keeps its spaces. `!  flag` becomes
            // "!flag", `x?. y` becomes "x?.y", and `c ? a : b` stays as it is.
            var normalizedText = newNode.ReplaceTokens(newNode.DescendantTokens().Where(desc => desc.HasLeadingTrivia || desc.HasTrailingTrivia),
                (oldToken, oldTokenWithReplacedTrivia) =>
                {
                    var newTokenWithReplacedTrivia = oldTokenWithReplacedTrivia;

                    if (newTokenWithReplacedTrivia.IsKind(SyntaxKind.ExclamationToken) ||
                        newTokenWithReplacedTrivia.IsKind(SyntaxKind.DotToken) ||
                        newTokenWithReplacedTrivia.IsKind(SyntaxKind.QuestionToken) &&
                            newTokenWithReplacedTrivia.Parent is ConditionalAccessExpressionSyntax)
                    {
                        if (newTokenWithReplacedTrivia.HasLeadingTrivia)
                        {
                            newTokenWithReplacedTrivia = newTokenWithReplacedTrivia.ReplaceTrivia(newTokenWithReplacedTrivia.LeadingTrivia, replaceCommentsAndWhiteSpaceSelector);
                        }
                    }
                    else if (newTokenWithReplacedTrivia.HasLeadingTrivia)
                    {
                        newTokenWithReplacedTrivia = newTokenWithReplacedTrivia.ReplaceTrivia(newTokenWithReplacedTrivia.LeadingTrivia, replaceCommentsSelector);
                    }

                    if (newTokenWithReplacedTrivia.IsKind(SyntaxKind.ExclamationToken) ||
                        newTokenWithReplacedTrivia.IsKind(SyntaxKind.DotToken) ||
                        newTokenWithReplacedTrivia.IsKind(SyntaxKind.QuestionToken) &&
                            newTokenWithReplacedTrivia.Parent is ConditionalAccessExpressionSyntax)
                    {
                        if (newTokenWithReplacedTrivia.HasTrailingTrivia)
                        {
                            newTokenWithReplacedTrivia = newTokenWithReplacedTrivia.ReplaceTrivia(newTokenWithReplacedTrivia.TrailingTrivia, replaceCommentsAndWhiteSpaceSelector);
                        }
                    }
                    else if (newTokenWithReplacedTrivia.HasTrailingTrivia)
                    {
                        newTokenWithReplacedTrivia = newTokenWithReplacedTrivia.ReplaceTrivia(newTokenWithReplacedTrivia.TrailingTrivia, replaceCommentsSelector);
                    }

                    return newTokenWithReplacedTrivia;
                }).ToString();

            // Collapses each run of spaces, tabs, CR and LF into one space: "a \t\r\n b" becomes
            // "a b". A run at the very start still becomes one space, because the skip test needs
            // an earlier character.
            var sb = new StringBuilder(normalizedText.Length);
            for (var i = 0; i < normalizedText.Length; i++)
            {
                var currChar = normalizedText[i];
                if (currChar == ' ' || currChar == '\t' || currChar == '\n' || currChar == '\r')
                {
                    if (sb.Length > 0 && sb[sb.Length - 1] == ' ')
                    {
                        continue;
                    }

                    currChar = ' ';
                }

                sb.Append(currChar);
            }

            return sb.ToString();
        }


        /// <summary>
        /// Climbs while tracking the child on the path, and returns true when that child is one of
        /// a for statement's incrementor expressions. The walk stops at the first Block, so nodes
        /// in a braced loop body never match. For i in `for (;; i++)`, previous becomes `i++`, its
        /// parent is the for statement, and `i++` is an incrementor, so the result is true.
        /// </summary>
        public static bool IsInsideForIncrementors(this SyntaxNode node)
        {
            var previous = node;
            node = node.Parent;

            while (node != null && node.Kind() != SyntaxKind.Block)
            {
                if (node.Kind() == SyntaxKind.ForStatement && node is ForStatementSyntax f)
                {
                    foreach (var incrementor in f.Incrementors)
                    {
                        if (previous == incrementor)
                            return true;
                    }
                }

                previous = node;
                node = node.Parent;
            }

            return false;
        }

        /// <summary>
        /// True only on the path from the collection expression of a foreach or deconstructing
        /// foreach. For items in `foreach (var x in items.Where(f))`, the climb goes through the
        /// member access to the invocation, which is the statement's Expression. The iteration
        /// variable and the body never match.
        /// </summary>
        public static bool IsInsideForEachExpression(this SyntaxNode node)
        {
            var previous = node;
            node = node.Parent;

            while (node != null && node.Kind() != SyntaxKind.Block)
            {
                if ((node.Kind() == SyntaxKind.ForEachStatement ||
                    node.Kind() == SyntaxKind.ForEachVariableStatement) &&
                    node is CommonForEachStatementSyntax f &&
                    f.Expression == previous)
                {
                    return true;
                }

                previous = node;
                node = node.Parent;
            }

            return false;
        }

        /// <summary>
        /// Same climb, matching a while statement's condition: for b in `while (a &amp;&amp; b)`,
        /// previous becomes the `&amp;&amp;` expression, which is the Condition.
        /// </summary>
        public static bool IsInsideWhileCondition(this SyntaxNode node)
        {
            var previous = node;
            node = node.Parent;

            while (node != null && node.Kind() != SyntaxKind.Block)
            {
                if (node.Kind() == SyntaxKind.WhileStatement &&
                    node is WhileStatementSyntax w &&
                    w.Condition == previous)
                {
                    return true;
                }

                previous = node;
                node = node.Parent;
            }

            return false;
        }

        /// <summary>
        /// Same climb for a do-while condition. A braced body stops at its Block, so only the
        /// condition after `while` matches.
        /// </summary>
        public static bool IsInsideDoWhileCondition(this SyntaxNode node)
        {
            var previous = node;
            node = node.Parent;

            while (node != null && node.Kind() != SyntaxKind.Block)
            {
                if (node.Kind() == SyntaxKind.DoStatement &&
                    node is DoStatementSyntax d &&
                    d.Condition == previous)
                {
                    return true;
                }

                previous = node;
                node = node.Parent;
            }

            return false;
        }

        /// <summary>
        /// Discards the loop statement the out overload finds.
        /// </summary>
        public static bool IsInsideLoop(this SyntaxNode node)
        {
            return node.IsInsideLoop(out var loop);
        }

        /// <summary>
        /// Climbs from the parent, so a loop node does not count as inside itself, and returns the
        /// nearest loop statement in loop. A method, property, constructor, lambda, local function,
        /// class or struct reached first ends the search with false, so a loop outside a lambda
        /// does not count for code inside it. Unlike the IsInside*Condition helpers, Blocks do not
        /// stop this walk, so loop bodies count.
        /// </summary>
        public static bool IsInsideLoop(this SyntaxNode node, out SyntaxNode loop)
        {
            loop = null;
            var current = node.Parent;

            while(current != null)
            {
                switch (current.Kind())
                {
                    case SyntaxKind.MethodDeclaration:
                    case SyntaxKind.PropertyDeclaration:
                    case SyntaxKind.ConstructorDeclaration:
                    case SyntaxKind.ParenthesizedLambdaExpression:
                    case SyntaxKind.SimpleLambdaExpression:
                    case SyntaxKind.LocalFunctionStatement:
                    case SyntaxKind.ClassDeclaration:
                    case SyntaxKind.StructDeclaration:
                        return false;
                }

                if (current.Kind() == SyntaxKind.ForEachStatement
                 || current.Kind() == SyntaxKind.ForEachVariableStatement
                 || current.Kind() == SyntaxKind.ForStatement
                 || current.Kind() == SyntaxKind.WhileStatement
                 || current.Kind() == SyntaxKind.DoStatement)
                {
                    loop = current;
                    return true;
                }

                current = current.Parent;
            }

            return false;
        }

        /// <summary>
        /// Finds the nearest try statement or catch clause. If the catch clause is nearer, the `as`
        /// cast gives null and the result is false, so code inside a catch does not count. A
        /// finally clause sits within the try statement, so code there does reach it. The result is
        /// true when some catch handles one of the given types per TypeUtils.AreTypesEqual, or,
        /// with the flag, when it is a bare `catch`.
        /// </summary>
        public static bool IsInsideTryCatch(this SyntaxNode node, SemanticModelAdapter model, Type[] exceptionTypesToCatch,
            bool chechCatchWithoutDeclaration = false, uint? maxStatementsInsideTry = null)
        {
            var tryStatement = node.UpToKind(SyntaxKind.TryStatement, SyntaxKind.CatchClause) as TryStatementSyntax;

            if (tryStatement != null)
            {
                var tryStatements = tryStatement.Block.Statements;

                // With maxStatementsInsideTry null, the lifted comparison is false, so no limit
                // applies. With a limit of 1, a try block holding two top-level statements gives
                // false.
                if (tryStatements.Count > maxStatementsInsideTry)
                {
                    return false;
                }

                foreach (var catchExpression in tryStatement.Catches)
                {
                    var catchDCL = catchExpression.Declaration;
                    var declarationSymbol = model.GetTypeSymbol(catchDCL?.Type);

                    //if we find empty catch, this expression
                    //catch all exception without filtering
                    if (catchDCL == null && chechCatchWithoutDeclaration)
                    {
                        return true;
                    }

                    // Catches are tested in source order against every requested type, and the
                    // first match returns true.
                    if (exceptionTypesToCatch.Any(e => TypeUtils.AreTypesEqual(declarationSymbol, e)))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True for both prefix and postfix forms of ++ and --.
        /// </summary>
        public static bool IsIncrementOrDecrement(this SyntaxNode node)
        {
            return node.Kind() == SyntaxKind.PreIncrementExpression ||
                   node.Kind() == SyntaxKind.PostIncrementExpression ||
                   node.Kind() == SyntaxKind.PreDecrementExpression ||
                   node.Kind() == SyntaxKind.PostDecrementExpression;
        }

        /// <summary>
        /// Checks the node and every ancestor for an if statement whose condition contains the
        /// node. An if reached from the body side does not match, because its condition does not
        /// hold the node, but an outer if further up is still tested.
        /// </summary>
        public static bool IsInsideIfCondition(this SyntaxNode node)
        {
            return node.AncestorsAndSelf().Any(ancestor => ancestor is IfStatementSyntax ancestorIf && ancestorIf.Condition.Contains(node));
        }

        /// <summary>
        /// Reports whether the expression is directly the condition of an if, while, do or for
        /// statement, the operand of `!`, or an operand of `||`, `&amp;&amp;`, `|`, `&amp;` or `^`.
        /// The expression is never replaced as the walk climbs, so only its direct parent can
        /// match; parentheses break the match, so a in `if ((a))` gives false. For a in `a
        /// &amp;&amp; b`, contractExpression receives the `a &amp;&amp; b` node.
        /// </summary>
        public static bool IsInsideBoolExpression(this ExpressionSyntax expression, out ExpressionSyntax contractExpression)
        {
            var isInsideBoolExpression = false;
            contractExpression = null;
            var descendants = expression.Ancestors();
            foreach (var descendant in descendants)
            {
                switch (descendant)
                {
                    case IfStatementSyntax ifStatementSyntax:
                        contractExpression = ifStatementSyntax.Condition;
                        isInsideBoolExpression = expression == ifStatementSyntax.Condition;
                        break;
                    case WhileStatementSyntax whileStatementSyntax:
                        contractExpression = whileStatementSyntax.Condition;
                        isInsideBoolExpression = expression == whileStatementSyntax.Condition;
                        break;
                    case DoStatementSyntax doStatementSyntax:
                        contractExpression = doStatementSyntax.Condition;
                        isInsideBoolExpression = expression == doStatementSyntax.Condition;
                        break;
                    case ForStatementSyntax forStatementSyntax:
                        contractExpression = forStatementSyntax.Condition;
                        isInsideBoolExpression = expression == forStatementSyntax.Condition;
                        break;
                    case PrefixUnaryExpressionSyntax negation when negation.IsKind(SyntaxKind.LogicalNotExpression):
                        contractExpression = negation;
                        isInsideBoolExpression = expression == negation.Operand;
                        break;
                    case BinaryExpressionSyntax binaryExpression
                        when binaryExpression.IsKind(SyntaxKind.LogicalOrExpression)
                             || binaryExpression.IsKind(SyntaxKind.LogicalAndExpression)
                             || binaryExpression.IsKind(SyntaxKind.BitwiseOrExpression)
                             || binaryExpression.IsKind(SyntaxKind.BitwiseAndExpression)
                             || binaryExpression.IsKind(SyntaxKind.ExclusiveOrExpression):
                        contractExpression = binaryExpression;
                        isInsideBoolExpression = expression == binaryExpression.Left
                                                 || expression == binaryExpression.Right;
                        break;
                }

                if (isInsideBoolExpression)
                    break;
                // The context is reset after each ancestor that does not match, so on a false
                // result contractExpression is always null.
                contractExpression = null;
            }

            return isInsideBoolExpression;
        }

        /// <summary>
        /// Same climb as IsInsideForIncrementors, but true for any part of a for header: the
        /// declaration, initializers, condition or incrementors. For n in `for (var i = 0; i &lt;
        /// n; i++)`, previous becomes `i &lt; n`, which equals Condition. For 0, previous becomes
        /// the variable declaration, which equals Declaration.
        /// </summary>
        public static bool IsInsideForDeclaration(this SyntaxNode node)
        {
            var previous = node;
            node = node.Parent;

            while (node != null && node.Kind() != SyntaxKind.Block)
            {
                if (node.Kind() == SyntaxKind.ForStatement && node is ForStatementSyntax f)
                {
                    if (previous == f.Condition)
                        return true;
                    if (previous == f.Declaration)
                        return true;
                    foreach (var init in f.Initializers)
                    {
                        if (previous == init)
                            return true;
                    }

                    foreach (var incrementor in f.Incrementors)
                    {
                        if (previous == incrementor)
                            return true;
                    }
                }

                previous = node;
                node = node.Parent;
            }

            return false;
        }

    }
}
