/*
 * Flags a for loop whose header reads a member of some expression while the body indexes that same
 * expression only with constant indices, so each pass touches the same element. ApplyRule collects
 * the outermost member accesses from the condition and declaration. It then scans the body without
 * entering nested loops and sorts matching element accesses into good ones (some non-constant
 * index) and bad ones (all indices constant and no "Remove" call on that expression). A report
 * needs exactly one bad access, no good ones, and every header-initialized variable among the
 * incrementor targets.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3102CSharpRule : ISingleErrorCodeRule, IVisitForStatementRule
    {
        public const string errorCode = "V3102";

        public AnalyzerType AnalyzerType { get; } = AnalyzerType.General;

        public string ErrorCode { get; } = errorCode;

        public uint Level { get; } = 1;

        public uint CWEId => 0;

        public void VisitForStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForStatementSyntax node, AnalysisResults results)
        {
            // Both locals are overwritten through ApplyRule's out parameters; on a report they
            // hold the line and text of the bad element access.
            int maxLineNumber = node.GetLineNumber();
            string lastElementName = String.Empty;

            if (ApplyRule(model, node, out maxLineNumber, out lastElementName))
            {
                results.AppendError(this,
                    new int[] { maxLineNumber },
                    AnalyzerResources.V3102Message,
                    String.Format(AnalyzerResources.V3102VerboseMessage, lastElementName),
                    null,
                    null,
                    "");
            }
        }

        private bool ApplyRule(SemanticModelAdapter model, ForStatementSyntax node, out int lastErrorLine, out string lastElementName)
        {
            lastErrorLine = node.GetLineNumber();
            lastElementName = String.Empty;
            var lookingExpressions = new List<MemberAccessExpressionSyntax>();

            if (node.Condition != null)
            {
                // The descend predicate stops at simple member accesses but DescendantNodesAndSelf
                // still yields them, so only outermost accesses are taken: in `i < a.b.Count` only
                // `a.b.Count` is collected, not `a.b`.
                lookingExpressions.AddRange(node.Condition
                    .DescendantNodesAndSelf(x => !x.IsKind(SyntaxKind.SimpleMemberAccessExpression))
                    .OfType<MemberAccessExpressionSyntax>()
                    );
            }
            if (node.Declaration != null)
            {
                // Scanning the declaration too catches forms like `for (int i = 0, n = list.Count;
                // i < n; i++)`, where the condition itself has no member access.
                lookingExpressions.AddRange(node.Declaration
                    .DescendantNodesAndSelf(x => !x.IsKind(SyntaxKind.SimpleMemberAccessExpression))
                    .OfType<MemberAccessExpressionSyntax>()
                    );
            }
            if (lookingExpressions.Count == 0)
                return false;

            // Nested for, foreach, while and do loops are yielded but not entered, so indexing
            // inside an inner loop does not count for this loop.
            var bodyStatements = node.Statement.DescendantNodesAndSelf(x => 
                (
                    !x.IsKind(SyntaxKind.ForStatement) &&
                    !x.IsKind(SyntaxKind.ForEachStatement) &&
                    !x.IsKind(SyntaxKind.ForEachVariableStatement) &&
                    !x.IsKind(SyntaxKind.WhileStatement) &&
                    !x.IsKind(SyntaxKind.DoStatement)
                )
                ).ToList();
            var bodyElems = bodyStatements.OfType<ElementAccessExpressionSyntax>().ToList();

            int badUsageCount = 0;
            int goodUsageCount = 0;
            // Only element accesses whose indexed expression matches, by value, the expression
            // taken from some header member access are classified; all others are ignored.
            foreach (ElementAccessExpressionSyntax elem in bodyElems)
            {
                if (lookingExpressions.Any(
                    x => SyntaxNodeUtils.CompareExpressions(model, x.GetExpression(), elem.Expression, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways)
                    ))
                {
                    // Stays true only when every index argument has a constant value, as in
                    // `list[0]` or `arr[1, 2]`; the first non-constant index marks the access good
                    // and ends the scan.
                    bool khm_its_hard_to_find_a_good_name_for_it = true;
                    for (int i = 0; i < elem.ArgumentList.Arguments.Count; i++)
                    {
                        var result = model.GetConstantValue(elem.ArgumentList.Arguments[i].Expression);
                        if (!result.HasValue)
                        {
                            khm_its_hard_to_find_a_good_name_for_it = false;
                            goodUsageCount += 1;
                            break;
                        }
                    }

                    if (khm_its_hard_to_find_a_good_name_for_it)
                    {
                        // A constant-index access is excused when the body calls, on the same
                        // variable, a method whose name contains "Remove", e.g. `list.RemoveAt(0)`
                        // next to `list[0]`.
                        var callingElements = bodyStatements.OfType<InvocationExpressionSyntax>();
                        if (!callingElements.Any(x =>
                        {
                            var memExp = x.Expression as MemberAccessExpressionSyntax;
                            if (!SyntaxNodeUtils.AreNodesTheSameVariable(model, memExp?.Expression, elem.Expression,
                                SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null, null, true))
                                return false;
                            if (!(new[] { "Remove" }.Any(str => memExp.Name.GetNormalizedText().Contains(str))))
                                return false;
                            return true;
                        })
                        )
                        {
                            // Each bad access overwrites these, so they describe the last one
                            // found; the count check below lets a report through only when there
                            // was exactly one.
                            lastElementName = elem.Expression.GetNormalizedText();
                            lastErrorLine = elem.GetLineNumber();
                            badUsageCount += 1;
                        }
                    }
                }
            }

            // Example: `for (int i = 0; i < list.Count; i++) Use(list[0]);` gives one bad and no
            // good access and goes on; adding `list[i]` makes a good access, and `list[0]` plus
            // `list[1]` make two bad ones, either of which suppresses the warning.
            if (badUsageCount != 1 || goodUsageCount > 0)
                return false;

            // Each initialized loop variable must also be an incrementor target under the
            // model-aware comparer; with no initialized variables the loop below has nothing to
            // reject and the rule reports.
            var loopIniters = GetLoopInitVars(model, node);
            var loopCounters = GetLoopCounters(model, node);

            var comparer = new SyntaxNodeUtils.EqualityNodeComparer(model);
            foreach (var initer in loopIniters)
                if (!loopCounters.Contains(initer, comparer))
                    return false;
            return true;
        }

        /// <summary>
        /// Uses the declared variables, or else the identifier targets of the leading assignment
        /// initializers; scanning stops at the first initializer that is not an assignment, and
        /// targets like `a.i = 0` are skipped.
        /// </summary>
        private List<SyntaxNode> GetLoopInitVars(SemanticModelAdapter model, ForStatementSyntax node)
        {
            List<SyntaxNode> loopIniters = new List<SyntaxNode>();

            if (node.Declaration != null)
            {
                foreach (var decl in node.Declaration.Variables)
                    loopIniters.Add(decl);
            }
            else if (node.Initializers.Count > 0)
            {
                for (int i = 0; i < node.Initializers.Count; i++)
                {
                    if (node.Initializers[i] is AssignmentExpressionSyntax assign)
                    {
                        if (assign.Left is IdentifierNameSyntax)
                            loopIniters.Add(assign.Left);
                    }
                    else
                        break;
                }
            }
            return loopIniters;
        }

        /// <summary>
        /// Takes identifiers changed by prefix or postfix operators or by assignments such as `i +=
        /// 2`; other incrementors such as method calls add nothing, and `i++, i += 1` yields `i`
        /// once.
        /// </summary>
        private List<SyntaxNode> GetLoopCounters(SemanticModelAdapter model, ForStatementSyntax node)
        {
            var comparer = new SyntaxNodeUtils.EqualityNodeComparer(model);
            List<SyntaxNode> loopCounters = new List<SyntaxNode>();

            foreach (var counter in node.Incrementors)
            {
                IdentifierNameSyntax id = null;
                if (counter is PostfixUnaryExpressionSyntax postExp)
                    id = postExp.Operand as IdentifierNameSyntax;
                else if (counter is PrefixUnaryExpressionSyntax preExp)
                    id = preExp.Operand as IdentifierNameSyntax;
                else if (counter is AssignmentExpressionSyntax assignExp)
                    id = assignExp.Left as IdentifierNameSyntax;

                if (id != null)
                {
                    if (!loopCounters.Contains(id, comparer))
                        loopCounters.Add(id);
                }
            }
            return loopCounters;
        }
    }
}
