/*
 * Flags loops whose condition lets an index reach a collection's size (`i <= list.Count`) or stop
 * before element zero (`i > 0` after starting at `Count - 1`), where the body then indexes that
 * same collection with the loop variable. Each visitor pulls the binary condition out of the loop
 * and matches it against the two patterns. If one matches, the body is searched for unguarded
 * element accesses or index-taking calls on the collection. A hit is reported with the condition
 * first and the use second. The helpers share no state; each check only reads the syntax tree and
 * the semantic model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using static BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeExtensions;
using static BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeUtils;
using static Microsoft.CodeAnalysis.CSharp.SyntaxKind;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// Handles for, while and do loops through the three visitor interfaces. Only for loops get the
    /// lost-first-element check, because it needs the loop's declaration.
    /// </summary>
    internal class V3218CSharpRule : ISingleErrorCodeRule, IVisitForStatementRule, IVisitWhileStatementRule, IVisitDoStatementRule
    {
        /// <summary>
        /// Names of methods whose index argument is checked like an element access. Matching is by
        /// symbol name only, so any method with one of these names on the collection counts,
        /// whatever its declaring type.
        /// </summary>
        private readonly string[] OutOfBoundByIndexMethods = new string[]
        {
            "RemoveAt",
            "ElementAt",
            "RemoveRange",
            "Reverse",
            "BinarySearch",
            "GetRange"
        };

        public AnalyzerType AnalyzerType => AnalyzerType.Core;

        public string ErrorCode => "V3218";

        /// <summary>
        /// Base severity for the out-of-bounds case; the lost-first-element case reports one level
        /// higher.
        /// </summary>
        public uint Level => 1;

        /// <summary>
        /// CWE identifier attached to every report from this rule.
        /// </summary>
        public uint CWEId => 193;

        /// <summary>
        /// The for-loop entry point; it is the only one that also runs the lost-first-element
        /// check.
        /// </summary>
        public void VisitForStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForStatementSyntax node, AnalysisResults results)
        {
            CheckForCycleOnOffByOne(model, node, results);
        }

        public void VisitWhileStatement(SemanticModelAdapter model, VisitInfo visitInfo, WhileStatementSyntax node, AnalysisResults results)
        {
            CheckWhileCycleOnOffByOne(model, node, results);
        }

        public void VisitDoStatement(SemanticModelAdapter model, VisitInfo visitInfo, DoStatementSyntax node, AnalysisResults results)
        {
            CheckDoCycleOnOffByOne(model, node, results);
        }

        /// <summary>
        /// Tries the out-of-bounds pattern first and returns once it matches, so one loop yields at
        /// most one report. The lost-first-element pattern is only tried when the first one fails.
        /// </summary>
        private void CheckForCycleOnOffByOne(SemanticModelAdapter model, ForStatementSyntax node, AnalysisResults results)
        {
            // Conditions that are not a single binary expression after removing parentheses, such
            // as a method call or `!done`, are skipped entirely.
            var condition = node.Condition?.SkipParenthesize() as BinaryExpressionSyntax;
            if (condition is null)
            {
                return;
            }

            SyntaxNode? collectionIdentifier;
            IdentifierNameSyntax? cycleVar;

            if (IsBadOutOfBoundsCondition(condition, model, out collectionIdentifier, out cycleVar))
            {
                // Any exit (return, break or continue) under an if inside the loop that is not
                // recognised as a count guard silences the report.
                if (IsReturnOnBadCondition(model, node, cycleVar))
                {
                    return;
                }
                var messageResource = AnalyzerResources.V3218MessageOutOfBound;
                var verboseFormat = AnalyzerResources.V3218VerboseOutOfBound;

                AppendErrorForStatement(model, node, results, condition, collectionIdentifier, cycleVar, messageResource, verboseFormat);
                return;
            }

            SyntaxNode? checkCollection;
            IdentifierNameSyntax? checkCycle;

            // For example `for (var i = arr.Length - 1; i > 0; i--)` matches when the method never
            // reads `arr[0]` or calls First on `arr`.
            if (IsLostFirstElementOfCollection(node, condition, model, out checkCollection, out checkCycle))
            {
                var messageResource = AnalyzerResources.V3218MessageLostFirstElement;
                var verboseFormat = AnalyzerResources.V3218VerboseLostFirstElement;

                // The final true switches the message arguments and the severity, and the report
                // then highlights only the condition.
                AppendErrorForStatement(model, node, results, condition, checkCollection, checkCycle, messageResource, verboseFormat, true);
            }
        }

        /// <summary>
        /// Applies only the out-of-bounds pattern, because a while loop has no declaration to test
        /// for a descending start.
        /// </summary>
        private void CheckWhileCycleOnOffByOne(SemanticModelAdapter model, WhileStatementSyntax node, AnalysisResults results)
        {
            var condition = node.Condition?.SkipParenthesize() as BinaryExpressionSyntax;
            if (condition is null)
            {
                return;
            }

            SyntaxNode? collectionIdentifier;
            IdentifierNameSyntax? cycleVar;

            if (IsBadOutOfBoundsCondition(condition, model, out collectionIdentifier, out cycleVar))
            {
                if (IsReturnOnBadCondition(model, node, cycleVar))
                {
                    return;
                }
                var messageResource = AnalyzerResources.V3218MessageOutOfBound;
                var verboseFormat = AnalyzerResources.V3218VerboseOutOfBound;

                // Both while and do bodies are searched through their Statement node. The loop
                // condition is not part of this set, so uses inside it are not found.
                var descendantNodes = node.Statement.DescendantNodes();

                AppendErrorWhileOrDoWhileStatement(model, node, descendantNodes, results, condition, collectionIdentifier, cycleVar, messageResource, verboseFormat);
            }
        }

        /// <summary>
        /// Same flow as the while check. The condition runs after the body, but the shape tests
        /// treat it the same way.
        /// </summary>
        private void CheckDoCycleOnOffByOne(SemanticModelAdapter model, DoStatementSyntax node, AnalysisResults results)
        {
            var condition = node.Condition?.SkipParenthesize() as BinaryExpressionSyntax;
            if (condition is null)
            {
                return;
            }

            SyntaxNode? collectionIdentifier;
            IdentifierNameSyntax? cycleVar;

            if (IsBadOutOfBoundsCondition(condition, model, out collectionIdentifier, out cycleVar))
            {
                if (IsReturnOnBadCondition(model, node, cycleVar))
                {
                    return;
                }
                var messageResource = AnalyzerResources.V3218MessageOutOfBound;
                var verboseFormat = AnalyzerResources.V3218VerboseOutOfBound;

                var descendantNodes = node.Statement.DescendantNodes();

                AppendErrorWhileOrDoWhileStatement(model, node, descendantNodes, results, condition, collectionIdentifier, cycleVar, messageResource, verboseFormat);
            }
        }

        /// <summary>
        /// Looks for a use in the for body that indexes the collection with the loop variable. It
        /// gives up when the same collection is also indexed with some other expression, because
        /// that index may be adjusted and the flagged use may still be in range.
        /// </summary>
        private void AppendErrorForStatement(SemanticModelAdapter model, ForStatementSyntax node, AnalysisResults results, BinaryExpressionSyntax condition, SyntaxNode collectionIdentifier, IdentifierNameSyntax cycleVar, string messageResource, string verboseFormat, bool lostOfElementError = false)
        {
            var descendantNodes = node.Statement.DescendantNodes();

            // Index-taking calls are searched first. A hit here is preferred over an element
            // access when both exist.
            var bad = FindUsingCollectionByInvocation(model, descendantNodes, node, cycleVar, collectionIdentifier,
                out var findNext);
            // `findNext` is set when the collection is indexed with a different expression.
            // Returning here suppresses the report even if an unguarded use was also found.
            if (findNext)
            {
                return;
            }

            var accessExpressions = descendantNodes.OfType<ElementAccessExpressionSyntax>();

            var bad2 = FindUsingCollectionByElementAccess(model, accessExpressions, node, cycleVar, collectionIdentifier,
                out findNext);

            if (findNext)
            {
                return;
            }

            var badUsings = new List<SyntaxNode>();

            // A suspicious condition alone is not reported; at least one unguarded use of the
            // collection with the loop variable is needed.
            if (bad is null && bad2 is null)
            {
                return;
            }
            if (bad != null)
            {
                badUsings.Add(bad);
            }
            else
            {
                badUsings.Add(bad2!);
            }

            string? message = null;
            string? shortMessage = null;
            uint level = Level;
            if (lostOfElementError)
            {
                // For `i > 0` the operator text is ">", so the message receives ">=" as the
                // suggested operator and ">" as the one found.
                message = string.Format(messageResource, condition.OperatorToken.Text + "=", condition.OperatorToken.Text);
                shortMessage = string.Format(verboseFormat, condition.GetNormalizedText(), condition.OperatorToken.Text + "=", condition.OperatorToken.Text);
                // The lost-element case reports at Level + 1, which is 2, and replaces the list so
                // that only the condition is highlighted.
                level = Level + 1;
                badUsings = new List<SyntaxNode> {condition};
            }
            else
            {
                // For `i <= list.Count` the first character '<' is the suggested operator and "<="
                // is the one found. For `Count >= i` it suggests '>'.
                message = string.Format(messageResource, condition.OperatorToken.Text[0], condition.OperatorToken.Text);
                shortMessage = string.Format(verboseFormat, condition.GetNormalizedText(), condition.OperatorToken.Text[0], condition.OperatorToken.Text);
                // The condition goes first so the report points at it, and the offending use
                // follows.
                badUsings.Insert(0, condition);
            }

            // The verbose format is passed both as the second message source and as a separate
            // argument, along with the buffer-overflow tag.
            results.AppendError(this, badUsings, message,
                shortMessage, level, null, verboseFormat, new[] { "SEC-BUF-OVERFLOW" });
        }

        /// <summary>
        /// The while/do counterpart of the for-loop reporter. Here the flag for another index on
        /// the same collection is ignored, so such uses do not suppress the report. The
        /// lost-element branch is reachable only when a caller passes true, and the callers above
        /// use the default false.
        /// </summary>
        private void AppendErrorWhileOrDoWhileStatement(SemanticModelAdapter model, SyntaxNode node, IEnumerable<SyntaxNode> descendantNodes, AnalysisResults results, BinaryExpressionSyntax condition, SyntaxNode collectionIdentifier, IdentifierNameSyntax cycleVar, string messageFormat, string verboseFormat, bool lostOfElementError = false)
        {
            var badUsings = new List<SyntaxNode>();

            // Both searches always run; the invocation hit wins when both return a node.
            var bad0 = FindUsingCollectionByInvocation(model, descendantNodes, node, cycleVar, collectionIdentifier,
                out var _);

            var accessExpressions = descendantNodes.OfType<ElementAccessExpressionSyntax>();

            var bad = FindUsingCollectionByElementAccess(model, accessExpressions, node, cycleVar, collectionIdentifier,
                out _);

            if (bad0 is null && bad is null)
            {
                return;
            }

            if (bad0 != null)
            {
                badUsings.Add(bad0);
            }
            else
            {
                badUsings.Add(bad!);
            }

            string? message = null;
            string? shortMessage = null;
            uint level = Level;
            if (lostOfElementError)
            {
                message = string.Format(messageFormat, condition.OperatorToken.Text + "=", condition.OperatorToken.Text);
                shortMessage = string.Format(verboseFormat, condition.GetNormalizedText(), condition.OperatorToken.Text + "=", condition.OperatorToken.Text);
                level = Level + 1;
                badUsings = new List<SyntaxNode> { condition };
            }
            else
            {
                message = string.Format(messageFormat, condition.OperatorToken.Text[0], condition.OperatorToken.Text);
                shortMessage = string.Format(verboseFormat, condition.GetNormalizedText(), condition.OperatorToken.Text[0], condition.OperatorToken.Text);
                badUsings.Insert(0, condition);
            }

            results.AppendError(this, badUsings, message,
                shortMessage, level, null, verboseFormat, new[] { "SEC-BUF-OVERFLOW" });
        }

        /// <summary>
        /// Scans the given nodes for calls such as `list.RemoveAt(i)`, where the receiver is the
        /// collection and the index argument is the loop variable. It returns the first call not
        /// protected by a guard. The out flag reports whether any listed method on the collection
        /// received a different index.
        /// </summary>
        private SyntaxNode? FindUsingCollectionByInvocation(SemanticModelAdapter model, IEnumerable<SyntaxNode> descendantNodes, SyntaxNode cycleNode, IdentifierNameSyntax cycleVar, SyntaxNode collectionIdentifier, out bool hasModificatedIndexUse)
        {
            SyntaxNode? bad = null;
            hasModificatedIndexUse = false;
            foreach (var invocation in descendantNodes.OfType<InvocationExpressionSyntax>())
            {
                // The receiver is compared by value with the collection from the condition, so
                // `this.list` and `list` can match, depending on how AreNodesTheSameVariable
                // resolves them.
                if (invocation.Expression is MemberAccessExpressionSyntax memberAccess &&
                    model.AreNodesTheSameVariable(memberAccess.Expression, collectionIdentifier, NodesComparrisonOptions.CompareByValueAlways) &&
                    model.TryGetSymbol(memberAccess, out ISymbol? symbol) &&
                    OutOfBoundByIndexMethods.Contains(symbol!.Name))
                {
                    // Extracts the argument bound to a parameter named "index". For a call without
                    // such a parameter, indexArg stays null.
                    TryGetIndexFromArgs(model, invocation, out var indexArg);

                    // Any index that is not the loop variable, such as `i - 1`, `i + 1` or another
                    // variable, takes the else branch and sets the flag.
                    if (model.AreNodesTheSameVariable(cycleVar, indexArg, NodesComparrisonOptions.CompareByValueAlways))
                    {
                        // A use counts as guarded when an enclosing if ensures `i < Count`, or
                        // when it sits on the right of a `||` whose left side already ended
                        // evaluation for out-of-range values.
                        if (!IsSafeIfStatement(model, invocation, cycleNode, cycleVar) &&
                            !IsInSafeCondition(model, invocation, cycleNode, cycleVar))
                        {
                            // `??=` keeps the first unguarded call, but the loop keeps going so a
                            // later use with a different index can still set the flag.
                            bad ??= invocation;
                        }
                    }
                    else
                    {
                        // A listed call with a different index sets the flag, even when an
                        // unguarded use was already found.
                        hasModificatedIndexUse = true;
                    }
                }
            }

            return bad;
        }

        /// <summary>
        /// Works like the invocation search but for `collection[...]` accesses. Only the first
        /// index expression is compared with the loop variable, so in `grid[i, j]` only `i`
        /// matters.
        /// </summary>
        private SyntaxNode? FindUsingCollectionByElementAccess(SemanticModelAdapter model, IEnumerable<ElementAccessExpressionSyntax> accessExpressions, SyntaxNode cycleNode, IdentifierNameSyntax cycleVar, SyntaxNode collectionIdentifier, out bool hasModificatedIndexUse)
        {
            hasModificatedIndexUse = false;
            SyntaxNode? bad = null;

            if (accessExpressions is null)
            {
                return null;
            }

            foreach (var accessExpression in accessExpressions)
            {
                if (model.AreNodesTheSameVariable(accessExpression.Expression, collectionIdentifier, NodesComparrisonOptions.CompareByValueAlways))
                {
                    // `First()` assumes at least one argument in every element access list.
                    if (model.AreNodesTheSameVariable(cycleVar, accessExpression.ArgumentList.Arguments.First().Expression, NodesComparrisonOptions.CompareByValueAlways))
                    {
                        if (!IsSafeIfStatement(model, accessExpression, cycleNode, cycleVar) &&
                            !IsInSafeCondition(model, accessExpression, cycleNode, cycleVar))
                        {
                            // Records only the first unguarded access; later ones are still
                            // checked so the flag can still be set.
                            bad ??= accessExpression;
                        }
                    }
                    else
                    {
                        // For example `list[i - 1]` inside `for (i = 1; i <= list.Count; i++)`
                        // lands here and suppresses the for-loop report.
                        hasModificatedIndexUse = true;
                    }
                }
            }

            return bad;
        }

        /// <summary>
        /// Resolves which argument feeds the parameter named "index". It uses the
        /// argument-to-parameter mapping, so named and reordered arguments are handled too.
        /// </summary>
        private void TryGetIndexFromArgs(SemanticModelAdapter model, InvocationExpressionSyntax invocation, out SyntaxNode? indexOut)
        {
            indexOut = null;
            model.TryGetArgumentParametersMapping(invocation, invocation.ArgumentList, out var arguments, out _);
            foreach (var argument in arguments)
            {
                // Only the first argument mapped to a parameter named "index" is taken; methods
                // with other parameter names yield null.
                if (argument.parameter.Name == "index")
                {
                    indexOut = argument.expression;
                    return;
                }
            }
        }

        /// <summary>
        /// Recognises `i &lt;= X` and `X &gt;= i`, where `i` is a plain identifier and `X` is a
        /// collection size. It returns the collection and the loop variable.
        /// </summary>
        private bool IsBadOutOfBoundsCondition(BinaryExpressionSyntax condition, SemanticModelAdapter model, out SyntaxNode? collectionIdentifierOut, out IdentifierNameSyntax? cycleVarOut)
        {
            collectionIdentifierOut = null;
            cycleVarOut = null;
            ExpressionSyntax? leftExpression;
            ExpressionSyntax? rightExpression;

            // `>=` swaps the operands so both forms reduce to identifier-on-the-left. For example,
            // `list.Count >= i` becomes left `i` and right `list.Count`.
            if (condition.IsKind(GreaterThanOrEqualExpression))
            {
                leftExpression = condition.Right;
                rightExpression = condition.Left;
            }
            else if (condition.IsKind(LessThanOrEqualExpression))
            {
                leftExpression = condition.Left;
                rightExpression = condition.Right;
            }
            else
            {
                return false;
            }

            // Only a bare identifier qualifies as the loop variable; `this.i` or `a[k]` on the
            // left does not match.
            if (leftExpression is IdentifierNameSyntax identifier)
            {
                if (IsCollectionCountExpression(model, rightExpression, out var collectionIdentifier))
                {
                    collectionIdentifierOut = collectionIdentifier;
                    cycleVarOut = identifier;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// All three conditions must hold: the loop stops above zero, it starts at `Count - 1`, and
        /// the enclosing member never reads index zero on its own.
        /// </summary>
        private bool IsLostFirstElementOfCollection(ForStatementSyntax node, BinaryExpressionSyntax condition, SemanticModelAdapter model, out SyntaxNode? collectionIdentifier, out IdentifierNameSyntax? cycleVarOut)
        {
            collectionIdentifier = null;
            cycleVarOut = null;

            // The descending check resolves the collection from the initializer, not from the
            // condition.
            if (IsBadGreaterThanZeroCondition(condition, out var cycleVar) &&
                IsDescendingDeclaration(node, model, cycleVar!, out var identifier) &&
                !IsOuterFirstElementUsing(condition, identifier!, model))
            {
                collectionIdentifier = identifier;
                cycleVarOut = cycleVar;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matches `i &gt; 0` or `0 &lt; i`, where the zero is written as the numeric literal 0. `i
        /// &gt; 0L` or a named constant does not match.
        /// </summary>
        private bool IsBadGreaterThanZeroCondition(BinaryExpressionSyntax condition, out IdentifierNameSyntax? cycleVarOut)
        {
            cycleVarOut = null;
            ExpressionSyntax? leftExpression;
            ExpressionSyntax? rightExpression;

            // `<` swaps the operands so that `0 < i` is treated like `i > 0`.
            if (condition.IsKind(LessThanExpression))
            {
                leftExpression = condition.Right;
                rightExpression = condition.Left;
            }
            else if (condition.IsKind(GreaterThanExpression))
            {
                leftExpression = condition.Left;
                rightExpression = condition.Right;
            }
            else
            {
                return false;
            }

            if (leftExpression is IdentifierNameSyntax cycleVar)
            {
                if (rightExpression is LiteralExpressionSyntax literal && literal.IsKind(NumericLiteralExpression))
                {
                    if (literal.Token.ValueText == "0")
                    {
                        cycleVarOut = cycleVar;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the method, property or constructor containing the loop reads the
        /// first element some other way, in which case skipping index 0 in the loop is treated as
        /// deliberate. Recognised forms are First/FirstOrDefault, a listed method or Insert with
        /// index literal 0, and `collection[0]`.
        /// </summary>
        private bool IsOuterFirstElementUsing(BinaryExpressionSyntax condition, SyntaxNode collectionExpression, SemanticModelAdapter model)
        {
            // The member is looked up in order: method, then property, then constructor. Loops
            // inside other members find no body, which returns false and lets the report go ahead.
            var outerMethodBody = condition.UpTo<MethodDeclarationSyntax>()?.DescendantNodes();
            outerMethodBody ??= condition.UpTo<PropertyDeclarationSyntax>()?.DescendantNodes();
            outerMethodBody ??= condition.UpTo<ConstructorDeclarationSyntax>()?.DescendantNodes();

            if (outerMethodBody is null)
            {
                return false;
            }

            foreach (var invocation in outerMethodBody.OfType<InvocationExpressionSyntax>())
            {
                if (invocation.Expression is MemberAccessExpressionSyntax memberAccess &&
                    model.AreNodesTheSameVariable(memberAccess.Expression, collectionExpression, NodesComparrisonOptions.CompareByValueAlways) &&
                    model.TryGetSymbol(memberAccess, out ISymbol? symbol) &&
                    symbol is not null)
                {
                    // First or FirstOrDefault called on the collection counts as a first-element
                    // read, whatever its arguments.
                    if (symbol.Name == "First" || symbol.Name == "FirstOrDefault")
                    {
                        return true;
                    }

                    // The index is resolved before the name check. It is only used when the method
                    // is a listed one or Insert.
                    TryGetIndexFromArgs(model, invocation, out var indexArg);
                    // Insert is added here because `list.Insert(0, x)` addresses position zero
                    // even though it does not read it.
                    if (OutOfBoundByIndexMethods.Contains(symbol.Name) || symbol.Name == "Insert")
                    {
                        if (indexArg is LiteralExpressionSyntax literalExpression &&
                            literalExpression.IsKind(NumericLiteralExpression))
                        {
                            if (literalExpression.Token.ValueText == "0")
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            // Element access with literal 0 as the first index, such as `arr[0]`, also counts as
            // reading the first element.
            foreach (var access in outerMethodBody.OfType<ElementAccessExpressionSyntax>())
            {
                if (model.AreNodesTheSameVariable(access.Expression, collectionExpression, NodesComparrisonOptions.CompareByValueAlways))
                {
                    if (access.ArgumentList.Arguments.First().Expression is LiteralExpressionSyntax literalExpression &&
                        literalExpression.IsKind(NumericLiteralExpression))
                    {
                        if (literalExpression.Token.ValueText == "0")
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks that the loop variable is the first declared variable and that it starts at `X -
        /// 1`, where X is a collection size. For example `var i = list.Count - 1` yields `list`.
        /// </summary>
        private bool IsDescendingDeclaration(ForStatementSyntax node, SemanticModelAdapter model, IdentifierNameSyntax cycleVar, out SyntaxNode? collectionIdentifierOut)
        {
            collectionIdentifierOut = null;
            var declaration = node.Declaration?.Variables.FirstOrDefault();
            // Only the first declarator is checked, so in `for (int j = 0, i = n - 1; ...)` the
            // match fails. An initializer is assumed to exist.
            if (declaration != null && model.AreNodesTheSameVariable(cycleVar, declaration, NodesComparrisonOptions.CompareByValueAlways) &&
                declaration.Initializer!.Value is BinaryExpressionSyntax descending)
            {
                // Only subtraction with the size on the left matches; `-1 + list.Count` does not.
                if (descending.IsKind(SubtractExpression) && IsCollectionCountExpression(model, descending.Left, out var collectionIdentifier))
                {
                    if (descending.Right is LiteralExpressionSyntax literal)
                    {
                        // The literal is compared by its text, so "1" matches but "1L" or "0x1"
                        // does not.
                        if (literal.Token.ValueText == "1")
                        {
                            collectionIdentifierOut = collectionIdentifier;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Decides whether an expression is a collection's size. The first form is a `.Count` or
        /// `.Length` member on a receiver whose type implements an interface named ICollection. The
        /// second form is a `.Count()` call on a receiver whose type implements an interface named
        /// IEnumerable.
        /// </summary>
        private bool IsCollectionCountExpression(SemanticModelAdapter model, SyntaxNode expression, out ExpressionSyntax? collectionIdentifier)
        {
            collectionIdentifier = null;
            // When the expression splits into receiver and member, only the first form is
            // considered. The call form is never tried for it.
            if (SyntaxNodeUtils.TryExplodeAccessExpression(expression, out var memberName, out var propertyIdentifier, doNotDive: true))
            {
                // Interface names are compared without type arguments, so both ICollection and
                // ICollection<T> match. Arrays implement ICollection, which covers `arr.Length`.
                if (model.GetTypeSymbol(memberName!)?.AllInterfaces.Any(interfaceN => interfaceN.Name == "ICollection") == true &&
                    propertyIdentifier!.GetNormalizedText() is "Length" or "Count")
                {
                    collectionIdentifier = memberName;
                    return true;
                }
                // A member access on a non-collection, such as `s.Length` on a string, is rejected
                // here.
                return false;
            }

            // Arguments are not inspected, so `seq.Count(x => x > 0)` also counts as a size.
            if (expression is InvocationExpressionSyntax invocation)
            {
                if (invocation.Expression is MemberAccessExpressionSyntax memberAccess)
                {
                    if (model.GetTypeSymbol(memberAccess.Expression)?.AllInterfaces.Any(interfaceN => interfaceN.Name == "IEnumerable") == true &&
                        memberAccess.Name.GetNormalizedText() == "Count")
                    {
                        collectionIdentifier = memberAccess.Expression;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Walks outward through the if statements between the use and the loop. It returns true as
        /// soon as one of them guards the branch that contains the use.
        /// </summary>
        private bool IsSafeIfStatement(SemanticModelAdapter model, SyntaxNode node, SyntaxNode loopNode, IdentifierNameSyntax cycleVar)
        {
            // The first predicate finds an if other than the node itself. The second keeps the
            // loop node out of the search, so ifs outside the loop are not considered.
            var anc = node.FirstAncestorOrSelf(n => n.IsKind(IfStatement) && n != node,
                n => n != loopNode);

            // Returning the node itself means no enclosing if was found.
            if (anc == node)
            {
                return false;
            }

            if (anc is not IfStatementSyntax ifstatement)
            {
                return false;
            }

            var expressions = ifstatement.Condition.DescendantNodesAndSelf().OfType<BinaryExpressionSyntax>();

            GetIsSafeIfBlocks(model, cycleVar, expressions, out var safeThen, out var safeElse);

            // The node counts as being in the then part unless it lies in the else clause, so a
            // use inside the if's own condition is treated as then.
            if (IsInThenBlock(node, ifstatement))
            {
                if (safeThen)
                {
                    return true;
                }

                // An unsafe branch does not end the search. The next if further out is tried,
                // starting from this if statement.
                return IsSafeIfStatement(model, anc, loopNode, cycleVar);
            }
            else if (safeElse)
            {
                return true;
            }

            // Reached for an else branch that is not guarded; the search continues outward just as
            // for the then branch.
            return IsSafeIfStatement(model, anc, loopNode, cycleVar);
        }

        /// <summary>
        /// Anything outside the else clause, including the condition and the then statement, counts
        /// as the then part.
        /// </summary>
        private bool IsInThenBlock(SyntaxNode node, IfStatementSyntax ifStatement)
        {
            if (ifStatement.Else is not null && ifStatement.Else.Contains(node))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Scans every comparison in an if condition between the loop variable and a collection
        /// size. It records whether the then branch or the else branch can only run with the index
        /// in range.
        /// </summary>
        private void GetIsSafeIfBlocks(SemanticModelAdapter model, IdentifierNameSyntax cycleVar, IEnumerable<BinaryExpressionSyntax> expressions, out bool isSafeThen, out bool isSafeElse)
        {
            isSafeThen = false;
            isSafeElse = false;

            foreach (var binaryCondition in expressions)
            {
                // This branch handles the variable on the left: `i < Count` or `i != Count`
                // protects the then branch, and `i >= Count` or `i == Count` protects the else
                // branch.
                if (model.AreNodesTheSameVariable(cycleVar, binaryCondition.Left, NodesComparrisonOptions.CompareByValueAlways) &&
                    IsCollectionCountExpression(model, binaryCondition.Right, out _))
                {
                    // Any matching comparison anywhere in the condition sets a flag, including one
                    // nested under `||` or `!`, because every binary node is scanned.
                    if (binaryCondition.OperatorToken.IsKind(LessThanToken) || binaryCondition.OperatorToken.IsKind(ExclamationEqualsToken))
                    {
                        isSafeThen = true;
                    }
                    if (binaryCondition.OperatorToken.IsKind(GreaterThanEqualsToken) || binaryCondition.OperatorToken.IsKind(EqualsEqualsToken))
                    {
                        isSafeElse = true;
                    }
                }
                else if (model.AreNodesTheSameVariable(cycleVar, binaryCondition.Right, NodesComparrisonOptions.CompareByValueAlways) &&
                    IsCollectionCountExpression(model, binaryCondition.Left, out _))
                {
                    // This branch handles the mirrored form with the variable on the right: `Count
                    // > i` or `Count != i` protects the then branch, and `Count <= i` or `Count ==
                    // i` protects the else branch.
                    if (binaryCondition.OperatorToken.IsKind(GreaterThanToken) || binaryCondition.OperatorToken.IsKind(ExclamationEqualsToken))
                    {
                        isSafeThen = true;
                    }
                    if (binaryCondition.OperatorToken.IsKind(LessThanEqualsToken) || binaryCondition.OperatorToken.IsKind(EqualsEqualsToken))
                    {
                        isSafeElse = true;
                    }
                }
            }
        }

        /// <summary>
        /// Treats a use as guarded when it sits inside an if condition, on the right side of `||`,
        /// with a size check on the left. For example, `if (i &gt;= list.Count || list[i] == null)`
        /// evaluates `list[i]` only when `i &lt; list.Count`.
        /// </summary>
        private bool IsInSafeCondition(SemanticModelAdapter model, SyntaxNode node, SyntaxNode loopNode, IdentifierNameSyntax cycleVar)
        {
            // Only the nearest if inside the loop is checked, and the use has to be in its
            // condition rather than its body.
            var ifAncestor = node.FirstAncestorOrSelf(n => n.IsKind(IfStatement), n => n != loopNode) as IfStatementSyntax;
            if (ifAncestor is null || !ifAncestor.Condition.Contains(node))
            {
                return false;
            }

            // Nodes come in pre-order, so the outermost `||` that contains the use is chosen.
            var rightPartCondition = ifAncestor.Condition.DescendantNodesAndSelf().Where(
                n => n.IsKind(LogicalOrExpression) && n.Contains(node)).FirstOrDefault() as BinaryExpressionSyntax;
            if (rightPartCondition is null)
            {
                return false;
            }

            // The left side is searched with DescendantNodesAndSelf, which also covers comparisons
            // nested inside `&&` or parentheses.
            foreach (var binaryCondition in rightPartCondition.Left.DescendantNodesAndSelf().OfType<BinaryExpressionSyntax>())
            {
                if (model.AreNodesTheSameVariable(cycleVar, binaryCondition.Left, NodesComparrisonOptions.CompareByValueAlways) &&
                    IsCollectionCountExpression(model, binaryCondition.Right, out _) ||
                    model.AreNodesTheSameVariable(cycleVar, binaryCondition.Right, NodesComparrisonOptions.CompareByValueAlways) &&
                    IsCollectionCountExpression(model, binaryCondition.Left, out _))
                {
                    // Any operator other than `<`, `>` and `!=` is accepted here. For example, `i
                    // >= list.Count` and `list.Count <= i` on the left of `||` both count.
                    if (!binaryCondition.OperatorToken.IsKind(LessThanToken) &&
                        !binaryCondition.OperatorToken.IsKind(GreaterThanToken) &&
                        !binaryCondition.OperatorToken.IsKind(ExclamationEqualsToken))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Scans every if statement inside the loop, nested loops included. It returns true when a
        /// branch that is not recognised as a count guard contains return, break or continue.
        /// </summary>
        private bool IsReturnOnBadCondition(SemanticModelAdapter model, SyntaxNode cycleNode, IdentifierNameSyntax cycleVar)
        {
            foreach (var ifStatement in cycleNode.DescendantNodes().OfType<IfStatementSyntax>())
            {
                var expressions = ifStatement.Condition.DescendantNodesAndSelf().OfType<BinaryExpressionSyntax>();

                GetIsSafeIfBlocks(model, cycleVar, expressions, out var safeThen, out var safeElse);

                // A then branch that is not a count guard and holds an exit suppresses the report.
                // For example, `if (item == null) continue;` produces no flags, so the report is
                // suppressed.
                if (!safeThen)
                {
                    if (ifStatement.Statement.DescendantNodesAndSelf().Any(n => n.IsKind(ReturnStatement) || n.IsKind(BreakStatement) || n.IsKind(ContinueStatement)))
                    {
                        return true;
                    }
                }

                // The else clause is checked the same way, but only when it exists and its flag is
                // unset.
                if (!safeElse && ifStatement.Else is not null)
                {
                    if (ifStatement.Else.DescendantNodes().Any(n => n.IsKind(ReturnStatement) || n.IsKind(BreakStatement) || n.IsKind(ContinueStatement)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
