/*
 * Reports string variables that are built up by repeated concatenation in frequently executed
 * code. The visit step records an event for each string assignment shaped like `s += x` or `s =
 * ... + s + ...`, along with its estimated frequency. ApplyRule groups these events by the
 * variable they assign, adds up the frequencies in each group and reports a group when the total
 * passes a threshold. ApplyRuleInterprocedurally does the same for events reached through a call
 * node, scaling each event by that node's frequency. IsAppropriateEvent repeats the visit step's
 * shape test.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using System.Collections.Generic;
using System.Linq;
using BelraVex.ObmeRix.Rules.Base;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V4002CSharpRule : FrequentlyExecutedCodeRuleBase<StringConcatinationEvent>, ISingleErrorCodeRule
    {
        public string ErrorCode => "V4002";

        public uint Level => 3;

        public uint CWEId => 0;

        public AnalyzerType AnalyzerType => AnalyzerType.Optimization;

        protected override void VisitAssignmentExpressionIfFrequent(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
        {
            // A null type symbol, such as an unresolved target, also fails the string check, so
            // the method returns early.
            var nodeTypeInfo = model.GetTypeSymbol(node.Left);
            var isDestinationRightTypeInfo = nodeTypeInfo?.SpecialType == SpecialType.System_String;

            if (!isDestinationRightTypeInfo)
                return;

            StringConcatinationEvent currentEvent = null;
            if (node.IsKind(SyntaxKind.AddAssignmentExpression))
            {
                currentEvent = new StringConcatinationEvent(node, EstimateFrequency(node, model));
            }
            else if (node.IsKind(SyntaxKind.SimpleAssignmentExpression))
            {
                // Parentheses are stripped so that `s = (s + t)` is matched the same as `s = s +
                // t`.
                var right = node.Right.SkipParenthesize();
                if (right.IsKind(SyntaxKind.AddExpression) && CheckOperandPresenceInAddExpression(model, right, node.Left))
                {
                    currentEvent = new StringConcatinationEvent(node, EstimateFrequency(node, model));
                }
            }

            if (currentEvent != null)
                RuleIssues.Add(currentEvent);
        }

        /// <summary>
        /// Walks a chain of `+` operators, checking the right side before the left, and returns
        /// true if any leaf is the same variable as operand. A binary node of any other kind, such
        /// as `*`, returns false without looking inside it. For `s = a + (b + s)`, the search goes
        /// Right to `(b + s)`, then Right again to `s`, which matches.
        /// </summary>
        private bool CheckOperandPresenceInAddExpression(SemanticModelAdapter model, SyntaxNode node, SyntaxNode operand)
        {
            node = node.SkipParenthesize();
            if (node is BinaryExpressionSyntax binaryNode)
            {
                if (binaryNode.IsKind(SyntaxKind.AddExpression))
                {
                    if (CheckOperandPresenceInAddExpression(model, binaryNode.Right, operand)
                        || CheckOperandPresenceInAddExpression(model, binaryNode.Left, operand))
                    {
                        return true;
                    }
                }
                else
                    return false;
            }

            // This is reached for leaves and for an add node whose children both failed, in which
            // case the whole add node is compared with operand.
            return SyntaxNodeUtils.AreNodesTheSameVariable(model, node, operand,
                SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null, null, true);
        }

        protected override void ApplyRule(SemanticModelAdapter model, VisitInfo visitInfo, AnalysisResults results)
        {
            var groupedByLeftOperandEvents = new Dictionary<SyntaxNode, List<StringConcatinationEvent>>();

            foreach (var issue in RuleIssues)
            {
                // Keys are matched by variable identity rather than by reference, so this is a
                // linear search. For example, `s += a` at frequency 2 and `s = s + b` at frequency
                // 3 end up in one group.
                SyntaxNode currentEventKey = groupedByLeftOperandEvents.Keys.FirstOrDefault(
                    (key) => SyntaxNodeUtils.AreNodesTheSameVariable(model, key, issue.LeftOperand,
                        SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null, null, true));

                if (currentEventKey != null)
                {
                    groupedByLeftOperandEvents[currentEventKey].Add(issue);
                    continue;
                }

                // The first event seen for a variable supplies the key, and later matching events
                // join its list.
                groupedByLeftOperandEvents.Add(issue.LeftOperand, new List<StringConcatinationEvent> { issue });
            }


            foreach (var group in groupedByLeftOperandEvents.Values)
            {
                // For the example above, the total is 2 + 3 = 5, which TryGetLevel maps to level
                // 2.
                var frequency = group.Select(info => info.LocalEventFrequency).Sum();

                uint currentLevel;
                if (TryGetLevel(frequency, out currentLevel))
                {
                    // Only the three sites with the highest frequency are listed, to keep the
                    // report short.
                    var eventsSites = group.OrderByDescending(info => info.LocalEventFrequency).Select(info => info.Site).Take(3);
                    AppendError(results, eventsSites, currentLevel);
                }
            }
        }

        protected override void ApplyRuleInterprocedurally(SemanticModelAdapter model, VisitInfo visitInfo, AnalysisResults results)
        {
            foreach (var interprocEventsInfo in NodesWithInterproceduralEvents)
            {
                var groupedByLeftOperandEvents = new Dictionary<SyntaxNode, List<StringConcatinationEvent>>();

                foreach (var event1 in interprocEventsInfo.Events)
                {
                    // Events of other types in the same list are skipped.
                    if (!(event1 is StringConcatinationEvent issue))
                        continue;

                    // Sites that are not assignments are dropped, because they have no Left to
                    // group by.
                    if (issue.Site is AssignmentExpressionSyntax siteAsAssignment)
                    {
                        var currentEventKey = groupedByLeftOperandEvents.Keys.FirstOrDefault(
                            (key) => SyntaxNodeUtils.AreNodesTheSameVariable(model, key, siteAsAssignment.Left,
                                SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null, null, true));
                        
                        if (currentEventKey != null)
                        {
                            groupedByLeftOperandEvents[currentEventKey].Add(issue);
                            continue;
                        }

                        groupedByLeftOperandEvents.Add(siteAsAssignment.Left, new List<StringConcatinationEvent> { issue });
                    }
                }

                // Nodes with no string concatenation events produce no report.
                if (groupedByLeftOperandEvents.Count == 0)
                    continue;


                foreach (var group in groupedByLeftOperandEvents.Values)
                {
                    // Each event's global frequency is multiplied by the frequency of the
                    // interprocedural node. For example, 1.5 × 4 = 6 gives level 2.
                    var frequency = group
                        .Select(ev => ev.GlobalEventFrequency * interprocEventsInfo.InterproceduralNodeFrequency)
                        .Sum();

                    uint currentLevel;
                    if (TryGetLevel(frequency, out currentLevel))
                    {
                        var eventsSites = group.OrderByDescending(
                            ev => ev.GlobalEventFrequency
                        ).Take(3).Select(e => e.Site);

                        AppendError(results, eventsSites, currentLevel, interprocEventsInfo.InterproceduralNode);
                    }
                }
            }
        }

        protected override bool IsAppropriateEvent(IEvent @event, SemanticModelAdapter model)
        {
            // A site must pass the same assignment shape test as in
            // VisitAssignmentExpressionIfFrequent to count as a concatenation event.
            if (!(@event.Site is AssignmentExpressionSyntax))
                return false;

            if (@event.Site.IsKind(SyntaxKind.AddAssignmentExpression))
                return true;

            if (@event.Site.IsKind(SyntaxKind.SimpleAssignmentExpression))
            {
                var right = (@event.Site as AssignmentExpressionSyntax).Right.SkipParenthesize();
                if (right.IsKind(SyntaxKind.AddExpression) && CheckOperandPresenceInAddExpression(model, right, (@event.Site as AssignmentExpressionSyntax).Left))
                    return true;
            }

            return false;
        }

        private void AppendError(AnalysisResults results, IEnumerable<SyntaxNode> eventNodes, uint level, SyntaxNode interprocNode = null)
        {
            var locations = new List<SyntaxNode>();
            // When present, the interprocedural node comes first in the location list, ahead of
            // the concatenation sites.
            if (interprocNode != null)
                locations.Add(interprocNode);

            locations.AddRange(eventNodes);
            results.AppendError(this, locations, AnalyzerResources.V4002Message, level: level);
        }

        /// <summary>
        /// Maps frequency to a level as follows: above 8 gives 1, above 4 gives 2, and above 2
        /// gives 3. A smaller number means a hotter spot. The bounds are strict, so exactly 8 gives
        /// level 2, and 2 or less returns false with level 0, meaning nothing is reported.
        /// </summary>
        private bool TryGetLevel(float frequency, out uint level)
        {
            level = 0;

            if (frequency > 8)
            {
                level = 1;
            }
            else if (frequency > 4)
            {
                level = 2;
            }
            else if (frequency > 2)
            {
                level = 3;
            }

            return level != 0;
        }
    }
}
