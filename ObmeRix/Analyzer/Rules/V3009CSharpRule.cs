/*
 * Reports methods whose top-level return statements all yield the same value even though the body
 * branches or loops, and supplies the syntax and symbol helpers that check needs.
 * VisitMethodDeclaration resets the level, runs ApplyRule, and on a match appends an error at the
 * method name's line with the shared value in the message. ApplyRule first runs a chain of early
 * exits, then picks how to compare the returns from the method's return type and the kinds of the
 * returned expressions. After a match, a throw in the body and a virtual method each lower the
 * level. The instance field _level carries that level from ApplyRule to the error report.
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

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public sealed class V3009CSharpRule : ISingleErrorCodeRule, IVisitMethodDeclarationRule
    {
        private const string ErrorCodeLabel = "V3009";

        #region Interface properties

        public string ErrorCode => ErrorCodeLabel;

        /// <summary>
        /// Starting level, copied into _level at the start of every visit before ApplyRule may
        /// lower it.
        /// </summary>
        private uint _defaultLevel = 2;

        public uint Level => _level;

        public EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType AnalyzerType => EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.General;

        public uint CWEId => 393;

        #endregion

        /// <summary>
        /// Lives on the rule instance, so a level lowered for one method would carry over to the
        /// next unless each visit resets it.
        /// </summary>
        private uint _level;

        /// <summary>
        /// Matched case-insensitively as a substring of the method name, so a method named
        /// OnCallbackReady is skipped.
        /// </summary>
        private static readonly string[] excludeNames = { "callback" };

        #region IVisitMethodDeclarationRule Methods

        public void VisitMethodDeclaration(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            MethodDeclarationSyntax node,
            AnalysisResults results)
        {
            // Must come before ApplyRule, which may pass _level to DecreaseWarningLevel up to
            // twice.
            _level = _defaultLevel;
            if (!ApplyRule(model, node, out string returnValue))
                return;

            // returnValue is the text of the shared return, such as "false" or "Color.Red", filled
            // in only when ApplyRule returns true.
            results.AppendError(this, new[] { node.Identifier.GetLineNumber() },
                string.Format(AnalyzerResources.V3009Message, returnValue));
        }

        private bool ApplyRule(
            SemanticModelAdapter model,
            MethodDeclarationSyntax method,
            out string returnValue)
        {
            BlockSyntax methodBody = method.Body;
            IEnumerable<SyntaxNode> syntaxNodes = methodBody?.DescendantNodes();

            // Body is null for methods without a block body, such as abstract, extern or
            // expression-bodied ones, which leaves syntaxNodes null and ends the check here.
            if (syntaxNodes == null)
            {
                returnValue = string.Empty;
                return false;
            }

            // With an #if inside the body, the returns in this tree may not be every return the
            // method has in other builds, so the method is skipped.
            if (SuspiciousMethodUtils.HaveSyntaxTrivia(
                methodBody.DescendantTrivia(), trivia => trivia.IsKind(SyntaxKind.IfDirectiveTrivia)))
            {
                returnValue = string.Empty;
                return false;
            }

            if (excludeNames.Any(name => method.Identifier.ToString().ToLower().IndexOf(name.ToLower()) != -1))
            {
                returnValue = string.Empty;
                return false;
            }

            if (method.IsOverrideOrImplementationForInterface(model))
            {
                returnValue = string.Empty;
                return false;
            }

            // Materialises the descendants once, so the later OfType passes and the helper checks
            // all scan the same array.
            SyntaxNode[] descendants = syntaxNodes as SyntaxNode[] ?? syntaxNodes.ToArray();

            // Only a body with at least one loop (while, for, foreach) or branch (if, switch, ?.,
            // ?:) goes on.
            if (!descendants.HaveCycles() && !descendants.HaveConditions())
            {
                returnValue = string.Empty;
                return false;
            }

            // Collects a symbol for every node inside each if and while condition. Nodes that
            // resolve to no symbol drop out in the OfType filter below.
            IEnumerable<ISymbol> conditions = descendants.OfType<IfStatementSyntax>()
                .Select(syntax => syntax.Condition)
                .Union(descendants.OfType<WhileStatementSyntax>().Select(syntax => syntax.Condition))
                .SelectMany(syntax => syntax.DescendantNodes())
                .Select(model.GetSymbol);

            // A volatile field in a condition means the branch may depend on another thread's
            // writes, so such methods are not reported.
            if (conditions.OfType<IFieldSymbol>().Any(fieldSymbol => fieldSymbol.IsVolatile))
            {
                returnValue = string.Empty;
                return false;
            }

            // Returns inside lambdas belong to those lambdas, not to this method, so they are left
            // out of the comparison.
            ReturnStatementSyntax[] returnStatements = descendants
                .OfType<ReturnStatementSyntax>()
                .Where(ret => !ret.IsInLambda(methodBody))
                .ToArray();

            // Fewer than two returns leaves nothing to compare.
            if (returnStatements.Length < 2)
            {
                returnValue = string.Empty;
                return false;
            }

            bool sameReturnValues;

            // Enum methods compare member accesses such as Color.Red. Otherwise, all-identifier
            // returns compare constant values, all-binary returns compare expressions, and any
            // other mix is compared as literals.
            if (method.ReturnType.IsEnum(model))
                sameReturnValues = SuspiciousMethodUtils.AreSameReturnValues<MemberAccessExpressionSyntax>(model, out returnValue, returnStatements);
            else if (SuspiciousMethodUtils.AreAllOfTheSameTypeSyntax<IdentifierNameSyntax>(returnStatements))
            {
                returnStatements
                    .Select(syntax => syntax.Expression)
                    .Cast<IdentifierNameSyntax>();

                // Only identifiers with a non-null constant value survive. With const int Max = 5
                // and const int Limit = 5, returning Max and Limit gives ["5", "5"].
                string[] returnList = returnStatements.Select(statement => statement.Expression)
                    .Select(expression => model.GetConstantValue(expression)).Where(optional => optional.HasValue && optional.Value != null)
                    .Select(optional => optional.Value.ToString()).ToArray();

                // A shorter list means some identifier was not a constant or was null, so the
                // values can't all be shown equal.
                if (returnStatements.Length == returnList.Length)
                {
                    bool sameValues = SuspiciousMethodUtils.AreSameValues(returnList, EqualityComparer<string>.Default);
                    returnValue = sameValues ? returnList[0] : string.Empty;
                    sameReturnValues = sameValues;
                }
                else
                {
                    returnValue = string.Empty;
                    sameReturnValues = false;
                }
            }
            else if (SuspiciousMethodUtils.AreAllOfTheSameTypeSyntax<BinaryExpressionSyntax>(returnStatements))
            {
                sameReturnValues = SuspiciousMethodUtils
                    .AreSameReturnValues<BinaryExpressionSyntax>(model, out returnValue, returnStatements);
            }
            else
            {
                // Mixed kinds fall through here. With return true and return x, x is not a
                // literal, so the comparison fails and nothing is reported.
                sameReturnValues = SuspiciousMethodUtils
                    .AreSameReturnValues<LiteralExpressionSyntax>(model, out returnValue, returnStatements);
            }

            if (!sameReturnValues)
                return false;

            // A throw in the body lowers the level, and being virtual lowers it again, so both
            // together lower it twice.
            if (descendants.OfType<ThrowStatementSyntax>().ToArray().Length != 0)
                SyntaxNodeUtils.DecreaseWarningLevel(ref _level);

            if (SuspiciousMethodUtils.IsVirtual(method, model))
                SyntaxNodeUtils.DecreaseWarningLevel(ref _level);

            return true;
        }

        #endregion
    }

    public static class SuspiciousMethodUtils
    {
        public static bool IsEnum(this SyntaxNode node, SemanticModelAdapter model)
        {
            // True when the type's base type is System.Enum. A nullable enum has System.ValueType
            // as its base type, so it does not count.
            return node != null && model.GetTypeSymbol(node)?.BaseType?.GetCachedSymbolString() == typeof(Enum).FullName;
        }

        public static bool IsVirtual(this MethodDeclarationSyntax method, SemanticModelAdapter model)
        {
            var modifiers = ((MemberDeclarationSyntax)method).Modifiers;
            var declaredMethod = method.WithModifiers(modifiers);
            // An unresolved symbol counts as not virtual.
            return model.GetSymbol(declaredMethod)?.IsVirtual ?? false;
        }

        public static bool IsOverrideOrImplementationForInterface(
            this MethodDeclarationSyntax method,
            SemanticModelAdapter model)
        {
            var modifiers = ((MemberDeclarationSyntax)method).Modifiers;
            var methodWithModifiers = method.WithModifiers(modifiers);
            var declaredSymbol = model.GetSymbol(methodWithModifiers);

            if (declaredSymbol == null)
                return false;

            // For a non-override, asks the containing type which of its members implements each
            // interface method and checks whether that member is this one. For example, a public
            // Dispose on a class that implements IDisposable returns true, even without explicit
            // interface syntax.
            if (!declaredSymbol.IsOverride)
                return declaredSymbol.ContainingType.AllInterfaces
                    .SelectMany(@interface => @interface.GetMembers().OfType<IMethodSymbol>())
                    .Any(declaredMethod => declaredSymbol.EqualsSymbol(declaredSymbol.ContainingType
                        .FindImplementationForInterfaceMember(declaredMethod)));

            return true;
        }

        /// <summary>
        /// Stops at the second distinct value. For ["5","5","6"], the set reaches two entries on
        /// "6" and the result is false. An empty input returns true.
        /// </summary>
        public static bool AreSameValues<T>(IEnumerable<T> returnList, IEqualityComparer<T> equalityComparer)
        {
            var sameValues = true;
            var hashSet = new HashSet<T>(equalityComparer);

            foreach (T parameter in returnList)
            {
                hashSet.Add(parameter);
                if (hashSet.Count <= 1)
                    continue;

                sameValues = false;
                break;
            }

            return sameValues;
        }

        public static bool AreSameReturnValues<TNode>(SemanticModelAdapter model, out string sameReturnValue,
            params ReturnStatementSyntax[] returnStatements)
            where TNode : SyntaxNode
        {
            // One return or none can't show a repeated value.
            if (returnStatements == null || returnStatements.Length <= 1)
            {
                sameReturnValue = string.Empty;
                return false;
            }

            // Parentheses are removed, so return (a + b) and return a + b compare alike.
            List<ExpressionSyntax> nodes = returnStatements.Select(returnStatement => returnStatement.Expression.SkipParenthesize()).ToList();

            // With exactly two returns, both must cast to TNode and match by value. Example: two
            // returns of false give "false".
            if (nodes.Count == 2)
            {
                var left = nodes[0] as TNode;
                var right = nodes[1] as TNode;
                var same = left != null && right != null && SyntaxNodeUtils.CheckNodesSimilarity(model, left, right,
                               SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways);

                sameReturnValue = same ? left.GetNormalizedText() : string.Empty;
                return same;
            }

            var first = nodes[0] as TNode;

            if (first == null)
            {
                sameReturnValue = string.Empty;
                return false;
            }

            // Each later return is compared with the first only, and the loop exits on the first
            // cast failure or mismatch.
            for (int i = 1; i < nodes.Count; i++)
            {
                var nextNode = nodes[i] as TNode;

                if (nextNode == null)
                {
                    sameReturnValue = string.Empty;
                    return false;
                }

                if (SyntaxNodeUtils.CheckNodesSimilarity(model, first, nextNode,
                    SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                    continue;

                sameReturnValue = string.Empty;
                return false;
            }

            // The first return's normalized text becomes the value shown in the message.
            sameReturnValue = first.GetNormalizedText();
            return true;
        }

        public static bool HaveCycles(this IEnumerable<SyntaxNode> syntaxNodes)
        {
            var descendants = syntaxNodes as SyntaxNode[] ?? syntaxNodes.ToArray();

            var whileStatements = descendants.OfType<WhileStatementSyntax>().ToArray();
            // CommonForEachStatementSyntax covers both the plain foreach and the deconstructing
            // foreach (var (a, b) in ...).
            var forEachStatements = descendants.OfType<CommonForEachStatementSyntax>().ToArray();
            var forStatements = descendants.OfType<ForStatementSyntax>().ToArray();

            return whileStatements.Length != 0 || forEachStatements.Length != 0 || forStatements.Length != 0;
        }

        public static bool HaveConditions(this IEnumerable<SyntaxNode> syntaxNodes)
        {
            var descendants = syntaxNodes as SyntaxNode[] ?? syntaxNodes.ToArray();

            var ifStatements = descendants.OfType<IfStatementSyntax>().ToArray();
            var switchStatements = descendants.OfType<SwitchStatementSyntax>().ToArray();
            var conditionalAccessStatements = descendants.OfType<ConditionalAccessExpressionSyntax>().ToArray();
            var conditionalStatements = descendants.OfType<ConditionalExpressionSyntax>().ToArray();

            return ifStatements.Length != 0 || switchStatements.Length != 0 ||
                   conditionalAccessStatements.Length != 0 || conditionalStatements.Length != 0;
        }

        public static bool HaveSyntaxTrivia(this IEnumerable<SyntaxTrivia> syntaxTrivias,
            Func<SyntaxTrivia, bool> syntaxTriviaFilter)
        {
            return syntaxTrivias.Any(syntaxTriviaFilter);
        }

        public static bool AreAllOfTheSameTypeSyntax<T>(
            IReadOnlyCollection<ReturnStatementSyntax> returnStatements)
        {
            // False for a null or empty collection. A bare return has a null Expression, which
            // fails the type test, so the result is false.
            return returnStatements != null && returnStatements.Count != 0 &&
                   returnStatements.All(returnStatement => returnStatement.Expression is T);
        }

        private static bool IsFieldOrPropertyModified(SemanticModelAdapter model,
            IEnumerable<SyntaxNode> expressions)
        {
            return expressions
                .OfType<IdentifierNameSyntax>()
                .Select(model.GetSymbol)
                .Any(symbol => symbol != null && (symbol.Kind == SymbolKind.Field || symbol.Kind == SymbolKind.Property));
        }
    }
}
