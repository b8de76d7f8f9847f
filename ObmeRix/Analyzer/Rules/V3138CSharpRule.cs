/*
 * Flags string literals whose braced fragments, read as interpolation holes, name symbols visible
 * at the literal, which suggests a missing `$` prefix. VisitLiteralExpression drives the check.
 * GetBracesExpressions cuts out up to three braced fragments, and CanBeVariableName filters them.
 * TryBuildSyntaxTreeAndGetNodesOfType parses each fragment on its own to collect identifier names.
 * IsVariableWithNameExist resolves those names through the semantic model and drops calls that use
 * braces for their own templates. At most one error is reported per literal, and the static
 * members hold no state that changes between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3138CSharpRule : ISingleErrorCodeRule, IVisitLiteralExpressionRule
    {
        public const string errorCode = "V3138";

        public string ErrorCode => errorCode;
        public uint Level => 3;
        public uint CWEId => 0;
        public AnalyzerType AnalyzerType => AnalyzerType.General;

        /// <summary>
        /// Compared with the cached symbol string of the called method's containing symbol. A
        /// literal passed straight to a method of this logging extensions type is never reported.
        /// </summary>
        private readonly string[] ExcludedNamespaces =
        {
            "Microsoft.Extensions.Logging.LoggerExtensions"
        };

        /// <summary>
        /// Each pair is a method name and the full name of the type that must contain it. Arguments
        /// to these calls, such as regex substitution patterns, are left alone.
        /// </summary>
        private readonly (string methodName, string symbolNameCache)[] _exceptionalMethods =
        {
            ("Result", typeof(System.Text.RegularExpressions.Match).FullName),
            ("Replace", typeof(System.Text.RegularExpressions.Regex).FullName),
        };

        /// <summary>
        /// Reports the whole literal once, naming the first identifier of the first braced fragment
        /// that passes every check, then stops.
        /// </summary>
        public void VisitLiteralExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            LiteralExpressionSyntax node, AnalysisResults results)
        {
            // Attribute arguments are skipped at any depth, so literals nested deeper inside an
            // attribute argument are skipped too.
            if (node.Kind() != SyntaxKind.StringLiteralExpression
                || node.Ancestors(true).OfType<AttributeArgumentSyntax>().Any())
            {
                return;
            }

            // ValueText is the unescaped content, so braces are found the same way in regular and
            // verbatim literals.
            var literalValue = node.Token.ValueText;
            var bracesExpressions = GetBracesExpressions(literalValue);
            foreach (var braceExpression in bracesExpressions.Where(x => CanBeVariableName(x)))
            {
                // A fragment that fails to parse or yields no identifier is ignored, and the next
                // fragment is tried.
                if (!TryBuildSyntaxTreeAndGetNodesOfType(braceExpression, out var foundNodes)
                    || !foundNodes.Any()
                )
                {
                    continue;
                }
                
                // A fragment is reported if any identifier is spelled nameof or typeof, or if
                // every identifier resolves to a suitable symbol. One unresolved name is enough to
                // skip the fragment.
                if(!foundNodes.Any(x => x.Identifier.Text == "nameof" || x.Identifier.Text == "typeof")
                   && !foundNodes.All(x => IsVariableWithNameExist(model, node, x)))
                    continue;
                
                var verboseMessage = string.Format(AnalyzerResources.V3138VerboseMessage, foundNodes.First());
                results.AppendError(
                    ruleInfo: this,
                    node: node,
                    message: AnalyzerResources.V3138Message,
                    verboseMessage: verboseMessage
                );
                return;
            }
        }

        private static char[] CurlyBraces = new char[] { '{', '}' };

        /// <summary>
        /// Scans left to right and treats '{' and '}' alike. The first brace opens a fragment, and
        /// the next brace of either kind closes it, with both braces kept in the result.
        /// </summary>
        public static List<string> GetBracesExpressions(string literal)
        {
            var braceIsOpen = false;
            var bracePositions = new List<int>();
            var bracesExpressions = new List<string>();
            for (var i = 0; i < literal.Length; i++)
            {
                if (CurlyBraces.Contains(literal[i]))
                {
                    if (braceIsOpen)
                    {
                        // The substring runs from the opening brace to the current one inclusive,
                        // which is why the end index is i + 1.
                        if (TryGetSubstring(literal, bracePositions.Last(), i + 1, out var expr))
                        {
                            bracesExpressions.Add(expr);
                            // Scanning stops after three fragments, which bounds the parsing work
                            // done for long literals.
                            if (bracesExpressions.Count >= EnoughExpressionsToCheck)
                                break;
                        }
                        else
                        {
                            bracePositions.RemoveAt(bracePositions.Count - 1);
                        }
                    }
                    else
                    {
                        bracePositions.Add(i);
                    }

                    // Trace of "a{b}c": '{' at index 1 is recorded and opens a fragment. '}' at
                    // index 3 closes it, giving substring(1, 4) = "{b}", and the flag flips back
                    // to closed.
                    braceIsOpen = !braceIsOpen;
                }
            }

            return bracesExpressions;
        }

        private const int EnoughExpressionsToCheck = 3;

        /// <summary>
        /// Inserts the fragment, braces included, into an interpolated string field initializer.
        /// The braces then become a real interpolation hole, and parsing it yields the identifiers
        /// inside.
        /// </summary>
        private static bool TryBuildSyntaxTreeAndGetNodesOfType(string fieldDeclaration,
            out IEnumerable<IdentifierNameSyntax> foundNodes)
        {
            foundNodes = new List<IdentifierNameSyntax>();
            try
            {
                // Any parse error, such as an unbalanced fragment, rejects the fragment; an
                // exception from parsing is treated the same way by the catch.
                var syntaxTree = CSharpSyntaxTree.ParseText($"class C {{ string t = $\"{fieldDeclaration}\"; }}");
                if (syntaxTree.GetDiagnostics().Any(x => x.DefaultSeverity == DiagnosticSeverity.Error))
                {
                    return false;
                }

                // The class has a single field, so the first EqualsValueClause is the initializer
                // holding the fragment.
                var root = syntaxTree.GetRoot().DescendantNodes()
                    .First(x => x is EqualsValueClauseSyntax);
                // Fragments containing pointer dereference or address-of syntax are rejected.
                if (root.DescendantNodes().Any(x =>
                        x.Kind() == SyntaxKind.PointerIndirectionExpression || x.Kind() == SyntaxKind.AddressOfExpression))
                {
                    return false;
                }

                // The identifiers belong to the synthetic tree, not the analyzed file. Callers use
                // only their text and their local syntactic shape.
                foundNodes = root.DescendantNodes().OfType<IdentifierNameSyntax>();
            }
            catch (Exception)
            {
                return false;
            }

            return foundNodes.Any();
        }

        /// <summary>
        /// Returns false with an empty string when the indices fall outside the source or leave an
        /// empty range. Returns false when the piece is only whitespace. Example: ("a{b}", 1, 4)
        /// gives "{b}".
        /// </summary>
        public static bool TryGetSubstring(string source, int start, int end, out string subString)
        {
            subString = string.Empty;
            if (start >= source.Length || end > source.Length || end <= start)
            {
                return false;
            }

            subString = source.Substring(start, end - start);
            return !string.IsNullOrWhiteSpace(subString);
        }

        /// <summary>
        /// A candidate made only of digits is rejected.
        /// </summary>
        public static bool CanBeVariableName(string candidate)
        {
            if (candidate.All(x => char.IsDigit(x)))
                return false;

            return true;
        }

        /// <summary>
        /// True when the name resolves to a fitting symbol and the literal is not an argument to a
        /// call exempted below.
        /// </summary>
        private bool IsVariableWithNameExist(SemanticModelAdapter model, SyntaxNode node,
            IdentifierNameSyntax variableToCheck)
        {
            // The lookup uses the literal's position in the real tree, so only symbols in scope
            // there count.
            var symbolsFound = model.LookupSymbols(node.SpanStart, name: variableToCheck.Identifier.Text);
            // Decides whether the name is called in the fragment, as in "{Foo()}", "{x.Foo()}" or
            // "{x?.Foo()}", which switches the accepted symbol kinds.
            var isIdentifierIsMethod = IsIdentifierIsMethod(variableToCheck);
            if (!symbolsFound
                .Where(x =>
                {
                    if (!isIdentifierIsMethod)
                    {
                        if (x.Kind == SymbolKind.Field
                           || x.Kind == SymbolKind.Property
                           || x.Kind == SymbolKind.Parameter
                           || x.Kind == SymbolKind.DynamicType
                        )
                            return true;

                        if (x is ILocalSymbol localSymbol)
                        {
                            //не учитываем декларацию Func<object> describeToString = () => MinRemainingField;
                            if (localSymbol.DeclaringSyntaxReferences.First().Span.End < node.SpanStart)
                                return true;
                        }
                    }

                    // Only non-void methods count, since calling a void method cannot produce a
                    // value to interpolate.
                    if (isIdentifierIsMethod)
                    {
                        if (x is IMethodSymbol method)
                        {
                            return !method.ReturnsVoid;
                        }
                    }

                    return false;
                })
                .Any())
            {
                return false;
            }

            // Only a literal that is a direct argument, ignoring parentheses, goes through the
            // call-based exemptions. Any other literal with a resolved name passes.
            if (node.ParentSkippingParenthesized().Kind() == SyntaxKind.Argument)
            {
                // Finds the nearest enclosing invocation or object creation. Without one the
                // literal is not reported.
                var firstAncestorCall = node.FirstAncestorOrSelf(x => x is InvocationExpressionSyntax
                                                                      || x is ObjectCreationExpressionSyntax,
                    x => !(x is MethodDeclarationSyntax) && !(x is PropertyDeclarationSyntax)) as ExpressionSyntax;
                ArgumentListSyntax argumentListSyntax;
                if (firstAncestorCall is InvocationExpressionSyntax invocation)
                {
                    argumentListSyntax = invocation.ArgumentList;
                }
                else if (firstAncestorCall is ObjectCreationExpressionSyntax objectCreation)
                {
                    argumentListSyntax = objectCreation.ArgumentList;
                }
                else
                {
                    return false;
                }

                var methodName = firstAncestorCall?.GetTokenName().ToString();
                // The containing symbol of the called member is its declaring type, and that
                // type's name drives the exemptions below.
                var methodSymbol = model.GetSymbol(firstAncestorCall)?.ContainingSymbol;
                if (string.IsNullOrEmpty(methodName) || methodSymbol == null)
                    return false;

                var containerName = methodSymbol.GetCachedSymbolString();
                // Excludes a call named Replace whose declaring type is named String, where braces
                // are plain search text.
                if (
                    methodName.Equals("Replace") && methodSymbol.Name.Equals(typeof(string).Name)
                )
                {
                    return false;
                }

                foreach (var (exceptionalMethodName, exceptionalType) in _exceptionalMethods)
                {
                    if (methodName.Equals(exceptionalMethodName) && containerName.Equals(exceptionalType))
                    {
                        return false;
                    }
                }

                if (ExcludedNamespaces.Contains(methodSymbol.GetCachedSymbolString()))
                {
                    return false;
                }

                // If the same name is also passed as a separate argument, the call fills the
                // placeholder itself, so the literal is not reported.
                if (argumentListSyntax.Arguments.Any(x => x.ToString() == variableToCheck.Identifier.Text))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the syntax around the name: called directly, called as a member access name, or
        /// called as a conditional member binding. Parentheses are skipped in each case.
        /// </summary>
        private static bool IsIdentifierIsMethod(IdentifierNameSyntax variableToCheck)
        {
            if (variableToCheck.ParentSkippingParenthesized() is InvocationExpressionSyntax invocation
               && invocation.Expression == variableToCheck)
                return true;

            if (variableToCheck.ParentSkippingParenthesized() is MemberAccessExpressionSyntax invocation2
               && invocation2.ParentSkippingParenthesized().Kind() == SyntaxKind.InvocationExpression
               && invocation2.Name == variableToCheck)
                return true;

            if (variableToCheck.ParentSkippingParenthesized() is MemberBindingExpressionSyntax invocation3
               && invocation3.ParentSkippingParenthesized().Kind() == SyntaxKind.InvocationExpression
               && invocation3.Name == variableToCheck)
                return true;

            return false;
        }
    }
}
