/*
 * Reports two adjacent if statements without else that share a parent and whose conditions compare
 * equal by value, when nothing between the two checks appears to change what the condition reads.
 * VisitIfStatement runs ApplyRuleV3029 for the visited if, which finds the else-less if directly
 * after it among the parent's child nodes. It then applies a series of exits: calls in the
 * condition not known to preserve state, jump-like statements in the first body, #endif,
 * #endregion or long comments before the second if, literal true or false conditions, and writes
 * to condition operands. When only unresolved answers remain, the report still goes out with its
 * level lowered once, listing both condition lines.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3029CSharpRule : ISingleErrorCodeRule, IVisitIfStatementRule
    {
        public const string errorCode = "V3029";

        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public string ErrorCode => errorCode;
        public uint Level => defaultLevel;
        public uint CWEId => 0u;

        /// <summary>
        /// line1, line2 and level are filled by ApplyRuleV3029 only when it returns true; level
        /// starts from Level, which reads the defaultLevel field.
        /// </summary>
        public void VisitIfStatement(SemanticModelAdapter model, VisitInfo visitInfo, IfStatementSyntax node, AnalysisResults results)
        {
            int line1 = 0;
            int line2 = 0;

            uint level = Level;
            if (ApplyRuleV3029(model, node, ref line1, ref line2, ref level))
            {
                results.AppendError(this, new List<int> { line1, line2 }, message: AnalyzerResources.V3029Message, verboseMessage: string.Format(AnalyzerResources.V3029VerboseMessage, line1, line2), level: level);
            }
        }

        /// <summary>
        /// Returns true when node and the if right after it form a reportable pair; node is always
        /// the first of the pair, so each pair is reported only from its upper if.
        /// </summary>
        bool ApplyRuleV3029(SemanticModelAdapter model, IfStatementSyntax node, ref int line1, ref int line2, ref uint level)
        {
            (int NodeTupleIndex, IfStatementSyntax ifStatementSyntax)[] ends = GetIfsWithoutElse(node.Parent.ChildNodes());
            if (ends.Length < 2)
            {
                return false;
            }

            (int NodeTupleIndex, IfStatementSyntax ifStatementSyntax)? current = ends.Where(x => ReferenceEquals(x.ifStatementSyntax, node)).Select(x => ((int NodeTupleIndex, IfStatementSyntax ifStatementSyntax)?)x).FirstOrDefault();

            for (int i = 0; current is not null && i < ends.Length - 1; i++)
            {
                // Matches only when ends[i] is node and ends[i+1] sits at the very next child
                // position. With children if at 0, x++ at 1 and if at 2, the positions 0 and 2 are
                // not adjacent, so no pair is formed.
                if (current?.NodeTupleIndex == ends[i].NodeTupleIndex && current?.NodeTupleIndex == ends[i + 1].NodeTupleIndex - 1)
                {
                    (int NodeTupleIndex, IfStatementSyntax ifStatementSyntax) next = ends[i + 1];

                    if (SyntaxNodeUtils.CompareExpressions(model, current?.ifStatementSyntax.Condition, next.ifStatementSyntax.Condition, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                    {
                        bool haveChanged = false;

                        List<InvocationExpressionSyntax>? currentInvocations = ((SyntaxNode)current?.ifStatementSyntax.Condition).DescendantNodesAndSelf().OfType<InvocationExpressionSyntax>().ToList();
                        for (var j = 0; j < currentInvocations.Count; j++)
                        {
                            // Any call in the condition whose result here is not true, including
                            // null, ends the check without a report.
                            bool? isReadOnly = SyntaxNodeUtils.IsImmutableStateMethod(model, currentInvocations[j]);
                            const bool trueValue = true;
                            if(isReadOnly != trueValue)
                            {
                                return false;
                            }
                        }

                        // A goto, break, continue, await or throw anywhere in the first body ends
                        // the check without a report.
                        if (HaveJumpControlFlowStatements(current?.ifStatementSyntax.Statement.DescendantNodesAndSelf()))
                        {
                            return false;
                        }

                        int pragmaCount = 0;
                        bool skipThisStep = false;
                        // Only the trivia attached to the second if keyword is scanned, which
                        // takes in the comments and directives written just before it.
                        SyntaxToken ifKeyword = next.ifStatementSyntax.IfKeyword;

                        foreach (var item in ifKeyword.GetAllTrivia().ToList())
                        {
                            if (item.IsKind(SyntaxKind.SingleLineCommentTrivia) || item.IsKind(SyntaxKind.MultiLineCommentTrivia))
                            {
                                LinePositionSpan span = item.SyntaxTree.GetLineSpan(item.Span).Span;
                                // Each comment counts the lines it spans, so a single-line comment
                                // adds 1 and a block comment over three lines adds 3.
                                pragmaCount += (span.End.Line - span.Start.Line) + 1;
                            }
                            else if (item.IsKind(SyntaxKind.EndIfDirectiveTrivia))
                            {
                                skipThisStep = true;
                                break;
                            }
                            else if (item.IsKind(SyntaxKind.EndRegionDirectiveTrivia))
                            {
                                skipThisStep = true;
                                break;
                            }
                        }

                        if (skipThisStep)
                        {
                            return false;
                        }
                        // More than four comment lines, such as a three-line block plus two
                        // single-line comments (5), end the check.
                        if (pragmaCount > 4)
                        {
                            return false;
                        }

                        SyntaxNode? skipedConditionNode = current?.ifStatementSyntax.Condition.SkipParenthesize();
                        if (skipedConditionNode is not null)
                        {
                            // Conditions that are a literal true or false, after removing
                            // parentheses, are never reported.
                            if (skipedConditionNode.IsKind(SyntaxKind.TrueLiteralExpression) || skipedConditionNode.IsKind(SyntaxKind.FalseLiteralExpression))
                            {
                                return false;
                            }
                        }

                        // Operands of each condition, reduced to distinct nodes, for the write
                        // check below.
                        List<SyntaxNode> currentNodes = GetVerifyNodes(current?.ifStatementSyntax.Condition);
                        List<SyntaxNode> nextNodes = GetVerifyNodes(next.ifStatementSyntax.Condition);
                        currentNodes = currentNodes.Distinct().ToList();
                        nextNodes = nextNodes.Distinct().ToList();

                        for (int j = 0; j < currentNodes.Count; j++)
                        {
                            for (int k = 0; k < nextNodes.Count; k++)
                            {
                                // For each similar pair of operands, a false result from
                                // AnalyzeUsageBetween ends the check without a report, while a
                                // null result only marks the level for lowering.
                                if (SyntaxNodeUtils.CheckNodesSimilarity(model, currentNodes[j], nextNodes[k], SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                                {
                                    bool? anailizeWriteBetween =
                                        SyntaxNodeUtils.AnalyzeUsageBetween(model, currentNodes[j], nextNodes[k],
                                        SyntaxNodeUtils.UsageAnalysisOptions.WriteValue, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways);
                                    const bool falseValue = false;

                                    if (anailizeWriteBetween == falseValue)
                                    {
                                        return false;
                                    }
                                    else
                                    {
                                        if (anailizeWriteBetween == null)
                                        {
                                            haveChanged = true;
                                        }
                                    }
                                }
                            }
                        }

                        // When a condition operand resolves to a field, property or
                        // reference-typed value, every call in the first body is checked. A call
                        // known not to preserve state ends the check, and an unresolved one marks
                        // the level for lowering; a null from HaveFiedsOrRefInList also marks it,
                        // and false skips the call check.
                        var invocationExpresions = ((SyntaxNode)current?.ifStatementSyntax.Statement).DescendantNodesAndSelf().OfType<InvocationExpressionSyntax>().ToList();
                        bool? haveFieldsInList = HaveFiedsOrRefInList(model, currentNodes);

                        for (int j = 0; haveFieldsInList == true && j < invocationExpresions.Count; j++)
                        {
                            bool? res = SyntaxNodeUtils.IsImmutableStateMethod(model, invocationExpresions[j]);
                            const bool falseValue = false;
                            if (res == falseValue)
                            {
                                return false;
                            }
                            else
                            {
                                if (res == null)
                                {
                                    haveChanged = true;
                                }
                            }
                        }
                        if (haveFieldsInList == null)
                        {
                            haveChanged = true;
                        }
                        if (haveChanged)
                        {
                            // Lowered once, however many unresolved answers were seen.
                            SyntaxNodeUtils.DecreaseWarningLevel(ref level);
                        }
                        // The lines reported are those of the two conditions.
                        line1 = current?.ifStatementSyntax.Condition.GetLineNumber() ?? 0;
                        line2 = next.ifStatementSyntax.Condition.GetLineNumber();
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns one node per identifier in the expression, widened to the whole member-access
        /// chain it belongs to, or to the invocation that chain is called as. Example: in
        /// a.b.Count() &gt; x, the identifiers a, b and Count all climb to a.b.Count and yield the
        /// same invocation node, while x is kept as itself. The repeated invocation entries are
        /// removed by the caller with Distinct.
        /// </summary>
        private List<SyntaxNode> GetVerifyNodes(ExpressionSyntax? expression)
        {
            List<SyntaxNode> resultList = new List<SyntaxNode>();
            if (expression is null)
            {
                return resultList;
            }

            List<IdentifierNameSyntax>? identifiers = expression.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>().ToList();
            foreach (var identifier in identifiers)
            {
                if (identifier.Parent is null)
                {
                    resultList.Add(identifier);
                    continue;
                }

                if (identifier.Parent.IsKind(SyntaxKind.SimpleMemberAccessExpression))
                {
                    SyntaxNode node = identifier;
                    SyntaxNode? parent = identifier.Parent;

                    while (parent is not null && parent.IsKind(SyntaxKind.SimpleMemberAccessExpression))
                    {
                        node = parent;
                        parent = node.Parent;
                    }

                    // When the outermost member access is being invoked, the whole invocation is
                    // taken instead of the access.
                    if (parent is not null && parent.IsKind(SyntaxKind.InvocationExpression))
                    {
                        resultList.Add(node.Parent);
                    }
                    else
                    {
                        resultList.Add(node);
                    }
                }
                else
                {
                    resultList.Add(identifier);
                }
            }
            return resultList;
        }

        /// <summary>
        /// Returns true as soon as the node found by GetLowestDescendantByAccess resolves to a
        /// field or property, or to another symbol of reference type. Returns null if none did but
        /// some symbol or its type could not be resolved, and false otherwise, including for an
        /// empty list. Example: for [i, list] with i a local int and list a local List&lt;int&gt;,
        /// i passes and list returns true.
        /// </summary>
        private bool? HaveFiedsOrRefInList(SemanticModelAdapter model, List<SyntaxNode> nodeList)
        {
            bool isNullExist = false;

            for (int i = 0; i < nodeList.Count; i++)
            {
                SyntaxNode lowerNode = nodeList[i].GetLowestDescendantByAccess(false);
                ISymbol? symbol = model.GetSymbol(lowerNode);
                ITypeSymbol? typeSymbol = model.GetTypeSymbol(lowerNode);
                // An unresolved symbol does not stop the scan, so a later field, property or
                // reference-typed value still returns true.
                if (symbol is null)
                {
                    isNullExist = true;
                    continue;
                }

                if (symbol.Kind == SymbolKind.Field)
                {
                    return true;
                }
                else if (symbol.Kind == SymbolKind.Property)
                {
                    return true;
                }
                else
                {
                    if (typeSymbol is null)
                    {
                        isNullExist = true;
                        continue;
                    }

                    if (typeSymbol.IsReferenceType)
                    {
                        return true;
                    }
                }
            }

            if (isNullExist)
            {
                return null;
            }

            return false;
        }

        /// <summary>
        /// Keeps each child's position among all sibling nodes, not only among the ifs, so the
        /// caller can tell whether two ifs are adjacent.
        /// </summary>
        private static (int NodeTupleIndex, IfStatementSyntax? ifStatementSyntax)[] GetIfsWithoutElse(IEnumerable<SyntaxNode> sourceNodes)
        {
            return sourceNodes
                .Select((nodeValue, nodeIndex) => (nodeIndex, nodeValue)).Select(nodeTuple => (nodeTuple, ifStatementSyntax: nodeTuple.nodeValue as IfStatementSyntax))
                .Where(a => a.ifStatementSyntax is not null && a.ifStatementSyntax.Else is null).Select(a => (a.nodeTuple.nodeIndex, a.ifStatementSyntax))
                .ToArray();
        }

        /// <summary>
        /// Returns true for any goto, break, continue, throw or await among the given nodes; nested
        /// bodies count because the caller passes all descendants.
        /// </summary>
        private static bool HaveJumpControlFlowStatements(IEnumerable<SyntaxNode>? rangeSiblingNodes)
        {
            return rangeSiblingNodes.Any(rsn => rsn is GotoStatementSyntax || rsn is BreakStatementSyntax || rsn is ContinueStatementSyntax || rsn is AwaitExpressionSyntax || rsn is ThrowStatementSyntax);
        }
        /// <summary>
        /// Starting level read through Level; a report with unresolved answers passes a copy of it
        /// to DecreaseWarningLevel.
        /// </summary>
        private uint defaultLevel = 2;
    }
}
