/*
 * Reports an if statement, or a block-bodied else clause, whose body opens with an inner if that
 * repeats all or part of an outer if's condition. Both visitor entry points go to ApplyRuleV3030,
 * which resets the shared level field, runs ApplyRuleV3030Impl and appends one error per match.
 * The Impl finds the outer if and the inner if, then rejects the pair for any of these: a call in
 * either condition not confirmed reentrant, certain literal conditions, #if/#endif between them,
 * no shared operands, or a leading statement that may change those operands.
 */
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3030CSharpRule : ISingleErrorCodeRule, IVisitIfStatementRule, IVisitElseClauseRule
    {
        /// <summary>
        /// Matched in IsModifyingExpression as lowercase substrings of the invoked method name, so
        /// a name such as WaitOne or OnExit also matches.
        /// </summary>
        private static readonly string[] SpecialFlowControlMethodNames = { "enter", "wait", "abort", "exit", "failfast" };

        public const string errorCode = "V3030";
        private const uint defaultLevel = 1;

        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public string ErrorCode => errorCode;
        public uint Level => level;
        public uint CWEId => 571;

        public void VisitIfStatement(SemanticModelAdapter model, VisitInfo visitInfo, IfStatementSyntax node, AnalysisResults results)
        {
            ApplyRuleV3030(model, node, results);
        }

        public void VisitElseClause(SemanticModelAdapter model, VisitInfo visitInfo, ElseClauseSyntax node, AnalysisResults results)
        {
            ApplyRuleV3030(model, node, results);
        }

        /// <summary>
        /// Instance state shared by every call on this rule object and exposed through Level;
        /// ApplyRuleV3030Impl may lower it for a partial match.
        /// </summary>
        private uint level = defaultLevel;

        private void ApplyRuleV3030(SemanticModelAdapter model, SyntaxNode node, AnalysisResults results)
        {
            // Reset on every visit so that a lowered level from an earlier node does not carry
            // over to this one.
            level = defaultLevel;

            if (ApplyRuleV3030Impl(model, node, out KeyValuePair<SyntaxNode, SyntaxNode> errNodes))
            {
                var messageText =
                    string.Format(
                        AnalyzerResources.V3030Message,
                        node.GetLineNumber());
                var verboseText =
                    string.Format(
                        AnalyzerResources.V3030VerboseMessage,
                        errNodes.Key.GetNormalizedText(),
                        node.GetLineNumber());

                // The two reported nodes are the repeated inner condition, or the matching inner
                // operand, followed by the outermost if statement.
                results.AppendError(
                    this,
                    new List<SyntaxNode> { errNodes.Key, errNodes.Value },
                    messageText,
                    verboseText);
            }
        }

        /// <summary>
        /// Returns true with errNodes set when the inner if's condition equals the outer condition,
        /// or shares one &amp;&amp; operand with it; every early return of false means the pair is
        /// not reported.
        /// </summary>
        private bool ApplyRuleV3030Impl(SemanticModelAdapter model, SyntaxNode node, out KeyValuePair<SyntaxNode, SyntaxNode> errNodes)
        {
            errNodes = default(KeyValuePair<SyntaxNode, SyntaxNode>);

            IfStatementSyntax firstIfStatement = null;
            IfStatementSyntax nextIfStatement = null;

            StatementSyntax topStatement = null;

            if (node.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.IfStatement))
            {
                firstIfStatement = (IfStatementSyntax)node;
                topStatement = firstIfStatement.Statement;
            }
            else
            {
                var elseClause = (ElseClauseSyntax)node;
                topStatement = elseClause.Statement;

                // A non-block else body is either a single statement or an else-if; an else-if is
                // an IfStatement of its own and gets visited separately.
                if (!topStatement.IsKind( Microsoft.CodeAnalysis.CSharp.SyntaxKind.Block))
                    return false;

                firstIfStatement = (IfStatementSyntax)elseClause.Parent;

                // Climbs an else-if chain to its outermost if, so the condition of the chain's
                // head is the one compared with the else block's inner if.
                while(firstIfStatement.Parent.IsKind( Microsoft.CodeAnalysis.CSharp.SyntaxKind.ElseClause))
                    firstIfStatement = (IfStatementSyntax)firstIfStatement.Parent.Parent;
            }

            // GetStatementAt gives back the body itself when it is not a block, or when the block
            // holds fewer statements than the index; in that case both indexes yield the same
            // node.
            var secondStatement = GetStatementAt(topStatement, 0);
            nextIfStatement = secondStatement as IfStatementSyntax;

            if (nextIfStatement == null)
            {
                // One leading statement is allowed before the inner if; IsModifyingExpression
                // later checks whether that statement can change the compared operands.
                nextIfStatement = GetStatementAt(topStatement, 1) as IfStatementSyntax;
                if (nextIfStatement == null)
                    return false;
            }

            // A false result does not end the check: the rule goes on looking for a shared &&
            // operand, but at a lowered level.
            var isSameConditionalExpression = SyntaxNodeUtils.CompareExpressions(model, firstIfStatement.Condition, nextIfStatement.Condition, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways);
            if (!isSameConditionalExpression)
                SyntaxNodeUtils.DecreaseWarningLevel(ref level);

            // IsReentrantMethod returning false or null both count here, so a call in either
            // condition whose reentrancy is not confirmed stops the rule.
            if (IsContainsNotReenterantMethods(model, firstIfStatement.Condition) ||
                IsContainsNotReenterantMethods(model, nextIfStatement.Condition))
                return false;

            // Because && binds tighter than ||, this returns false when the conditions match and
            // the outer one is a true literal, or when the outer condition is a false literal, or
            // when the inner condition is either literal.
            if (isSameConditionalExpression &&
                firstIfStatement.Condition.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.TrueLiteralExpression) ||
                firstIfStatement.Condition.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.FalseLiteralExpression) ||
                nextIfStatement.Condition.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.TrueLiteralExpression) ||
                nextIfStatement.Condition.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.FalseLiteralExpression))
                return false;

            var firstIfExprs = GetIfConditionExprs(firstIfStatement);
            var nextIfExprs = GetIfConditionExprs(nextIfStatement);

            // Only nodes before the inner if in the outer if's descendant order are scanned for
            // leading #if or #endif.
            if (AreContainsPreprocessingBlocks(firstIfStatement, nextIfStatement))
                return false;

            // For example, outer `x > 0 && s.Length > 2` and inner `s.Length > 2` give
            // firstIfExprs [x, s.Length], nextIfExprs [s.Length], and the paired lists [s.Length]
            // and [s.Length].
            GetEqualsSubExprsLists(model, firstIfExprs, nextIfExprs, out var firstExprsList, out var secondExprsList);

            if (firstExprsList.Count == 0)
                return false;

            if (topStatement.Parent.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.ElseClause))
            {
                // For an else block, the outer condition must not name more operands than the
                // inner one.
                var exprsDifferenceMoreThanOne = firstIfExprs.Count > nextIfExprs.Count;

                if (exprsDifferenceMoreThanOne || firstIfExprs.Count > 1 && !isSameConditionalExpression && nextIfStatement.Condition.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.LogicalAndExpression))
                    return false;
            }

            // secondStatement is not an if only when the inner if was found at index 1, so the
            // check applies just to the statement placed before it.
            if (secondStatement != null &&
                !secondStatement.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.IfStatement) &&
                IsModifyingExpression(model, secondStatement, firstExprsList, secondExprsList))
                return false;

            // With differing conditions this reports the first && operand of the inner condition
            // that matches any && operand of the outer one; a null result means there is no such
            // operand and no error.
            var nestedIfNode = isSameConditionalExpression ? nextIfStatement.Condition: GetFirstEqualsSubExpr(model, GetLogicalAndSubExprsOrItself(model, firstIfStatement.Condition),
                                                                                                               GetLogicalAndSubExprsOrItself(model, nextIfStatement.Condition));
            errNodes = new KeyValuePair<SyntaxNode, SyntaxNode>(nestedIfNode, firstIfStatement);

            return nestedIfNode != null;
        }

        /// <summary>
        /// Returns null only for a null input.
        /// </summary>
        private StatementSyntax GetStatementAt(StatementSyntax node, int index)
        {
            if (node == null)
                return null;

            var resultStatement = node;

            if (node.IsKind( Microsoft.CodeAnalysis.CSharp.SyntaxKind.Block))
            {
                var nodeStatements = (node as BlockSyntax).Statements;
                if (nodeStatements.Count > index)
                    resultStatement = nodeStatements.ElementAt(index);
            }

            return resultStatement;
        }

        /// <summary>
        /// Returns true, and so suppresses the report, when the statement before the inner if may
        /// change the paired operands or its effect cannot be settled.
        /// </summary>
        private bool IsModifyingExpression(SemanticModelAdapter model,  StatementSyntax firstStatement, List<ExpressionSyntax>firstEqualsExprsList, List<ExpressionSyntax> secondEqualsExprsList)
        {
            for (var i = 0; i < firstEqualsExprsList.Count; i++)
            {
                // Operands are checked in pairs by index, since GetEqualsSubExprsLists fills both
                // lists in step; a false or null result counts as a change.
                var isNodeChanged = SyntaxNodeUtils.AnalyzeUsageBetween(model, firstEqualsExprsList[i], secondEqualsExprsList[i], SyntaxNodeUtils.UsageAnalysisOptions.WriteValue, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways);

                if (isNodeChanged != true)
                    return true;
            }

            if (IsUnknownImmutableMethodFound(model, firstStatement, firstEqualsExprsList))
                return true;

            // A local declaration is accepted once the checks above pass.
            if (firstStatement.IsKind( Microsoft.CodeAnalysis.CSharp.SyntaxKind.LocalDeclarationStatement))
                return false;

            // Statements other than expression statements, such as loops or nested blocks, are
            // treated as modifying.
            if (!(firstStatement is ExpressionStatementSyntax exprStatement))
                return true;

            if (exprStatement.Expression.IsKind( Microsoft.CodeAnalysis.CSharp.SyntaxKind.AwaitExpression))
                return true;

            if (exprStatement.Expression.IsKind( Microsoft.CodeAnalysis.CSharp.SyntaxKind.InvocationExpression))
            {
                var methodName = GetMethodName((InvocationExpressionSyntax)exprStatement.Expression).ToLower();

                // An invocation with no usable name shape gives an empty string, which contains
                // none of the listed names.
                if (SpecialFlowControlMethodNames.Any(p => methodName.Contains(p)))
                    return true;

                var invokeExprSymbol = model.GetSymbol(exprStatement.Expression) as IMethodSymbol;
                if (invokeExprSymbol == null)
                    return true;

                // For a static call, any operand bound to a static symbol counts as modified; for
                // an instance call, any operand that is unresolved, a property or a field counts
                // as modified.
                if (invokeExprSymbol.IsStatic)
                {
                    if (firstEqualsExprsList.Any(p => model.GetSymbol(p)?.IsStatic ?? false))
                        return true;
                }
                else
                    foreach (var expr in firstEqualsExprsList)
                    {
                        var exprSymbol = model.GetSymbol(expr);

                        if (exprSymbol == null)
                            return true;

                        if (exprSymbol.Kind == SymbolKind.Property || exprSymbol.Kind == SymbolKind.Field)
                            return true;
                    }
            }

            // Other expression statements, such as assignments, fall through to false and depend
            // on the usage analysis above.
            return false;
        }

        /// <summary>
        /// When finishNode is not a descendant of startNode, IndexOf gives -1, Take yields nothing
        /// and the result is false.
        /// </summary>
        private bool AreContainsPreprocessingBlocks(SyntaxNode startNode, SyntaxNode finishNode)
        {
            var allNodesList = startNode.DescendantNodes().ToList();
            return allNodesList.Take(allNodesList.IndexOf(finishNode))
                .Any(currNode => currNode.HasLeadingTrivia &&
                                 currNode.GetLeadingTrivia().Any(p => p.IsKind( Microsoft.CodeAnalysis.CSharp.SyntaxKind.IfDirectiveTrivia) ||
                                                                      p.IsKind( Microsoft.CodeAnalysis.CSharp.SyntaxKind.EndIfDirectiveTrivia)));
        }

        private string GetMethodName(InvocationExpressionSyntax invExpr)
        {
            // For `obj.Run()` this returns "Run", and for `Run<T>()` it returns "Run"; other
            // callee shapes give an empty string.
            switch (invExpr.Expression.Kind())
            {
                case Microsoft.CodeAnalysis.CSharp.SyntaxKind.IdentifierName:
                    return invExpr.Expression.ToString();

                case Microsoft.CodeAnalysis.CSharp.SyntaxKind.SimpleMemberAccessExpression:
                    return (invExpr.Expression as MemberAccessExpressionSyntax).Name.ToString();

                case Microsoft.CodeAnalysis.CSharp.SyntaxKind.GenericName:
                    return (invExpr.Expression as GenericNameSyntax).Identifier.ToString();

                default:
                    return string.Empty;
            }
        }

        private ExpressionSyntax GetFirstEqualsSubExpr(SemanticModelAdapter model, List<ExpressionSyntax> firstSubExprs, List<ExpressionSyntax> secondSubExprs)
        {
            foreach (var secondExpr in secondSubExprs)
                if (firstSubExprs.Any(p => SyntaxNodeUtils.CompareExpressions(model, secondExpr, p, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways)))
                    return secondExpr;

            return null;
        }

        /// <summary>
        /// A non-binary condition is returned as a one-element list; a binary condition other than
        /// &amp;&amp; gives an empty list, so it can never supply a shared operand.
        /// </summary>
        private List<ExpressionSyntax> GetLogicalAndSubExprsOrItself(SemanticModelAdapter model, ExpressionSyntax node)
        {
            var result = new List<ExpressionSyntax>();

            if (!(node is BinaryExpressionSyntax binExpr))
            {
                result.Add(node);
                return result;
            }

            if (binExpr.IsKind( Microsoft.CodeAnalysis.CSharp.SyntaxKind.LogicalAndExpression))
            {
                var temp = new List<ExpressionSyntax>();
                // The second list that the helper fills is not used here.
                SyntaxNodeUtils.ParseBooleanBinaryExpression(model, result, temp, binExpr, binExpr.OperatorToken);
            }

            return result;
        }

        /// <summary>
        /// Collects bare identifiers, member accesses and element accesses. A nested access such as
        /// a.b.c adds both a.b.c and a.b, and a callee name such as Foo in Foo(x) is collected as
        /// well.
        /// </summary>
        private List<ExpressionSyntax> GetIfConditionExprs(IfStatementSyntax ifStatement)
        {
            return ifStatement.Condition.DescendantNodesAndSelf()
                .Where(p => p.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.IdentifierName) &&
                            !p.Parent.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.SimpleMemberAccessExpression) ||
                             p.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.SimpleMemberAccessExpression) ||
                             p.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.ElementAccessExpression))
                .Cast<ExpressionSyntax>()
                .ToList();
        }

        private void GetEqualsSubExprsLists(SemanticModelAdapter model, IEnumerable<ExpressionSyntax> firstSubExprs, IEnumerable<ExpressionSyntax> secondSubExprs, out List<ExpressionSyntax> firstEqualsExprsList, out List<ExpressionSyntax> secondEqualsExprsList)
        {
            firstEqualsExprsList = new List<ExpressionSyntax>();
            secondEqualsExprsList = new List<ExpressionSyntax>();

            // Compares every operand with every other, so an operand that matches several others
            // is added once per match, and both lists always hold the same number of entries.
            foreach (var firstExpr in firstSubExprs)
                foreach (var secondExpr in secondSubExprs)
                    if (SyntaxNodeUtils.CompareExpressions(model, firstExpr, secondExpr, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                    {
                        firstEqualsExprsList.Add(firstExpr);
                        secondEqualsExprsList.Add(secondExpr);
                    }
        }

        private bool IsContainsNotReenterantMethods(SemanticModelAdapter model, ExpressionSyntax node)
        {
            return node.DescendantNodesAndSelf()
                .OfType<InvocationExpressionSyntax>()
                .Any(p => SyntaxNodeUtils.IsReentrantMethod(model, p) != true);
        }

        /// <summary>
        /// Finds a call in the statement, not confirmed as state-preserving, whose receiver is a
        /// plain identifier that is the same variable as one named in the compared operands. For
        /// example, `list.Count &gt; 0` together with `list.Clear();` matches unless Clear is known
        /// to keep the state unchanged.
        /// </summary>
        private static bool IsUnknownImmutableMethodFound(SemanticModelAdapter model, StatementSyntax analyzedStatement, List<ExpressionSyntax> analyzedExprs)
        {
            IEnumerable<IdentifierNameSyntax> expressionIdentifierNodes = analyzedExprs
                .SelectMany(expr => expr.DescendantNodesAndSelf())
                .OfType<IdentifierNameSyntax>();


            // Only calls of the form `name.Method(...)` give a receiver; calls on longer chains,
            // or with no receiver, are dropped by the final filter.
            var analyzedObjects = analyzedStatement.DescendantNodes().OfType<InvocationExpressionSyntax>()
                .Where(invExpr => SyntaxNodeUtils.IsImmutableStateMethod(model, invExpr) != true)
                .Select(invExpr => (invExpr.Expression as MemberAccessExpressionSyntax)?.Expression)
                .Where(expr => expr?.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.IdentifierName) == true);

            return expressionIdentifierNodes.Any(
                ei => analyzedObjects.Any(
                    ao => SyntaxNodeUtils.AreNodesTheSameVariable(
                        model,
                        ei,
                        ao,
                        SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways)));
        }
    }
}
