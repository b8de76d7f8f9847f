using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
    public static partial class SyntaxNodeUtils
    {
        /// <summary>
        /// The events of a body put in order along each path its control flow can take: an if
        /// takes its statement or its else, a switch one of its sections (or none without a
        /// default), a conditional expression one of its arms. Each path gives the events met on
        /// it, in the order of their nodes in the text; at most captacity paths, identical
        /// sequences once.
        /// </summary>
        public static List<List<T>> DistributeEventsAlongExecutionFlow<T>(this IEnumerable<T> events, SyntaxNode root,
            Func<T, SyntaxNode> getNode, int captacity)
        {
            var located = events
                .Select(ev => (Event: ev, Node: getNode(ev)))
                .Where(e => e.Node != null && root.Contains(e.Node))
                .OrderBy(e => e.Node.SpanStart)
                .Select(e => (e.Event, Arms: GetArmsUpTo(e.Node, root)))
                .ToList();

            // The branchings the events stand in, outer ones first.
            var branchings = located
                .SelectMany(e => e.Arms.Select(arm => arm.Branching))
                .Distinct()
                .OrderBy(b => b.SpanStart).ThenByDescending(b => b.Span.Length)
                .ToList();

            var sequences = new List<List<T>>();
            var chosen = new Dictionary<SyntaxNode, int>();

            void Walk(int index)
            {
                if (sequences.Count >= captacity)
                    return;

                if (index == branchings.Count)
                {
                    var sequence = located
                        .Where(e => e.Arms.All(arm => chosen.TryGetValue(arm.Branching, out var taken) && taken == arm.Index))
                        .Select(e => e.Event)
                        .ToList();
                    if (!sequences.Any(s => s.SequenceEqual(sequence)))
                        sequences.Add(sequence);
                    return;
                }

                var branching = branchings[index];
                // A branching inside an arm the path does not take is not reached on it.
                if (GetArmsUpTo(branching, root).Any(arm => !chosen.TryGetValue(arm.Branching, out var taken) || taken != arm.Index))
                {
                    Walk(index + 1);
                    return;
                }

                for (int arm = 0; arm < CountArms(branching); arm++)
                {
                    chosen[branching] = arm;
                    Walk(index + 1);
                }
                chosen.Remove(branching);
            }

            Walk(0);
            return sequences;
        }

        /// <summary>
        /// The arms the node stands in, from the node up to the root: the branching and the index
        /// of its arm.
        /// </summary>
        private static List<(SyntaxNode Branching, int Index)> GetArmsUpTo(SyntaxNode node, SyntaxNode root)
        {
            var arms = new List<(SyntaxNode, int)>();
            for (var child = node; child != root && child.Parent != null; child = child.Parent)
            {
                switch (child.Parent)
                {
                    case IfStatementSyntax ifStatement when child == ifStatement.Statement:
                        arms.Add((ifStatement, 0));
                        break;
                    case ElseClauseSyntax elseClause when elseClause.Parent is IfStatementSyntax ifWithElse:
                        arms.Add((ifWithElse, 1));
                        break;
                    case SwitchStatementSyntax switchStatement when child is SwitchSectionSyntax section:
                        arms.Add((switchStatement, switchStatement.Sections.IndexOf(section)));
                        break;
                    case ConditionalExpressionSyntax conditional when child == conditional.WhenTrue:
                        arms.Add((conditional, 0));
                        break;
                    case ConditionalExpressionSyntax conditional when child == conditional.WhenFalse:
                        arms.Add((conditional, 1));
                        break;
                }
            }
            return arms;
        }

        private static int CountArms(SyntaxNode branching)
        {
            if (branching is SwitchStatementSyntax switchStatement)
                return switchStatement.Sections.Count
                    + (switchStatement.Sections.Any(s => s.Labels.Any(l => l is DefaultSwitchLabelSyntax)) ? 0 : 1);

            return 2;
        }
    }
}
