/*
 * Reports a nested for loop whose condition tests a control variable of an enclosing recorded for
 * loop while testing none of its own, such as an inner j loop whose condition is i < n.
 * VisitForStatement collects the loop's control variables, checks the condition against loops
 * already in controlVariables, and then records the current loop. The after-visit handler detaches
 * itself and removes that entry again.
 */
using System;
using Microsoft.CodeAnalysis.CSharp;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Core;
using System.Collections.Generic;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.CommonTypes;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3015CSharpRule : ISingleErrorCodeRule, IVisitForStatementRule
    {
        public const string errorCode = "V3015";

        /// <summary>
        /// Control variables per visited for loop until the after-visit handler removes them;
        /// entries present during a check are treated as enclosing loops.
        /// </summary>
        private Dictionary<ForStatementSyntax, List<SyntaxNode>> controlVariables = new Dictionary<ForStatementSyntax, List<SyntaxNode>>();

        //
        // Interface methods
        //

        #region Public fields

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public string ErrorCode => errorCode;

        private const uint defaultLevel = 1;
        public uint Level => defaultLevel;

        public uint CWEId { get; } = 691;

        #endregion

        #region Visit methods

        public void VisitForStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForStatementSyntax node, AnalysisResults results)
        {
            // The handler detaches itself on its first call, so each visit subscribes once and
            // cleans up once.
            visitInfo.AfterNodeVisit += V3015CSharpRule_AfterBlockVisit;

            var controlVars = SyntaxNodeUtils.CollectControlVariables(model, node);
            ApplyRuleV3015(model, node, controlVars, results);

            // Added after the check so the loop is never compared with itself; Dictionary.Add
            // throws if the same for statement is already present.
            controlVariables.Add(node, controlVars);
        }

        private void V3015CSharpRule_AfterBlockVisit(object sender, AfterBlockVisitEventArgs e)
        {
            ((VisitInfo)sender).AfterNodeVisit -= V3015CSharpRule_AfterBlockVisit;
            var node = (ForStatementSyntax)(e.Node);

            controlVariables.Remove(node);
        }

        #endregion

        #region Helper methods

        private void ApplyRuleV3015(SemanticModelAdapter model, ForStatementSyntax node, List<SyntaxNode> currentForControlVariables, AnalysisResults results)
        {
            if (controlVariables.Count == 0)
                return;

            if (currentForControlVariables.Count == 0)
                return;

            // A loop without a condition, such as for (;;), has nothing to compare.
            if (node.Condition == null)
                return;

            // Distinct variables mentioned in the condition, where duplicates are judged by
            // AreNodesTheSameVariable rather than by text or node identity.
            var conditionVariables = new List<SyntaxNode>();

            Action<IEnumerable<SyntaxNode>> getVariables = (variables) =>
                {
                    foreach (var variable in variables)
                    {
                        bool variableAlreadyExists = false;
                        foreach (var cv in conditionVariables)
                            if (SyntaxNodeUtils.AreNodesTheSameVariable(model, variable, cv, SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile))
                                variableAlreadyExists = true;

                        if (!variableAlreadyExists)
                            conditionVariables.Add(variable);
                    }
                };

            // Identifiers, member accesses and element accesses are gathered in that order. A
            // member access such as a.b also contributes its identifier parts a and b as separate
            // candidates.
            getVariables(node.Condition.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>());
            getVariables(node.Condition.DescendantNodesAndSelf().OfType<MemberAccessExpressionSyntax>());
            getVariables(node.Condition.DescendantNodesAndSelf().OfType<ElementAccessExpressionSyntax>());

            // Holds at most one pair per condition variable, hence the capacity.
            var suspiciousVariables = new List<Tuple<SyntaxNode, SyntaxNode>>(conditionVariables.Count);

            // Returns false as soon as the variable is one of the current loop's own control
            // variables. Otherwise it records a pair with the first matching enclosing control
            // variable and returns true, also returning true when nothing matches.
            Func<SyntaxNode, bool> findControlVariable = (variable) =>
            {
                foreach (var ccv in currentForControlVariables)
                    if (SyntaxNodeUtils.AreNodesTheSameVariable(model, variable, ccv, SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile))
                        return false;

                foreach (var cfcv in controlVariables)
                {
                    foreach (var cnode in cfcv.Value)
                    {
                        if (SyntaxNodeUtils.AreNodesTheSameVariable(model, variable, cnode, SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile))
                        {
                            suspiciousVariables.Add(Tuple.Create(variable as SyntaxNode, cnode));
                            return true;
                        }
                    }
                }

                return true;
            };

            // Any use of the loop's own control variable in the condition clears every pair found
            // so far and skips the rest. Take for (i...) { for (j = 0; i < n; j++) } with inner
            // control variable j: i matches the outer i and n matches nothing, so one pair is
            // reported, whereas j < n would clear the list.
            foreach (var variable in conditionVariables)
            {
                if (!findControlVariable(variable))
                {
                    suspiciousVariables.Clear();
                    break;
                }
            }

            if (suspiciousVariables.Count == 0)
                return;

            // One pair gives the single-variable message. Several give one combined error whose
            // nodes alternate condition variable and outer control variable, with the variable
            // names joined by commas.
            if (suspiciousVariables.Count == 1)
            {
                var suspiciousVariable = suspiciousVariables.First();

                results.AppendError(this,
                    new List<SyntaxNode>() { suspiciousVariable.Item1, suspiciousVariable.Item2 },
                    AnalyzerResources.V3015Message, string.Format(AnalyzerResources.V3015VerboseMessage, suspiciousVariable.Item1.GetNormalizedText()));
            }
            else
            {
                var nodes = new List<SyntaxNode>();
                foreach (var suspiciousVariable in suspiciousVariables)
                {
                    nodes.Add(suspiciousVariable.Item1);
                    nodes.Add(suspiciousVariable.Item2);
                }

                results.AppendError(this,
                    nodes,
                    AnalyzerResources.V3015MessageMultiple, string.Format(AnalyzerResources.V3015VerboseMessageMultiple, string.Join(", ", suspiciousVariables.Select(item => item.Item1.GetNormalizedText()))));
            }
        }

        #endregion
    }
}
