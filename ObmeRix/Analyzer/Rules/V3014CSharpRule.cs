/*
 * Reports a nested for loop whose incrementors change a control variable of an enclosing for loop
 * that is still recorded, such as an inner loop that steps i inside an outer loop over i.
 * VisitForStatement gathers the current loop's control variables and the variables its
 * incrementors change. It then checks them against the loops already recorded, and only after that
 * records the current loop. The after-visit handler removes a loop's control-variable entry again,
 * so the check only sees loops that handler has not yet removed.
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
    public class V3014CSharpRule : ISingleErrorCodeRule, IVisitForStatementRule
    {
        public const string errorCode = "V3014";

        /// <summary>
        /// Control variables of each visited for loop not yet removed by the after-visit handler;
        /// ApplyRuleV3014 treats every entry here as an enclosing loop.
        /// </summary>
        private Dictionary<ForStatementSyntax, List<SyntaxNode>> controlVariables = new Dictionary<ForStatementSyntax, List<SyntaxNode>>(16);
        /// <summary>
        /// Variables each visited loop changes in its incrementors; ApplyRuleV3014 indexes it with
        /// keys of controlVariables, which works because each loop gets its entry here before it is
        /// added there.
        /// </summary>
        private Dictionary<ForStatementSyntax, List<SyntaxNode>> changedVariables = new Dictionary<ForStatementSyntax, List<SyntaxNode>>(16);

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
            visitInfo.AfterNodeVisit += V3014CSharpRule_AfterBlockVisit;

            var controlVars = SyntaxNodeUtils.CollectControlVariables(model, node);
            // Must run before ApplyRuleV3014, which reads changedVariables[node] for the current
            // loop.
            CollectChangedVariables(model, node, controlVars);

            ApplyRuleV3014(model, node, controlVars, results);

            // Added only after the check, so the current loop is never compared with itself.
            controlVariables.Add(node, controlVars);
        }

        private void V3014CSharpRule_AfterBlockVisit(object sender, AfterBlockVisitEventArgs e)
        {
            ((VisitInfo)sender).AfterNodeVisit -= V3014CSharpRule_AfterBlockVisit;
            var node = (ForStatementSyntax)(e.Node);

            controlVariables.Remove(node);
        }

        #endregion

        #region Helper methods

        private void CollectChangedVariables(SemanticModelAdapter model, ForStatementSyntax node, List<SyntaxNode> currentForControlVariables)
        {
            // Dictionary.Add throws ArgumentException on a duplicate key, so each for statement
            // may pass through here only once.
            changedVariables.Add(node, new List<SyntaxNode>(4));
            foreach (var nodeIncrementor in node.Incrementors)
                changedVariables[node].AddRange(ChangedVariablesCollector.Collect(model, nodeIncrementor, true, true));
        }

        private void ApplyRuleV3014(SemanticModelAdapter model, ForStatementSyntax node, List<SyntaxNode> currentForControlVariables, AnalysisResults results)
        {
            // With no recorded enclosing loop, or a current loop without control variables, there
            // is nothing to match.
            if (controlVariables.Count == 0)
                return;

            if (currentForControlVariables.Count == 0)
                return;

            var suspiciousVariables = new List<Tuple<SyntaxNode, SyntaxNode>>();

            // For one changed variable, skip it if it is the current loop's own control variable.
            // Otherwise look for an enclosing loop that both changes it in its incrementors and
            // has it as a control variable, record that pair, and stop at the first match.
            Action<SyntaxNode> analyzeVar = (variable) =>
            {
                foreach (var ccv in currentForControlVariables)
                    if (SyntaxNodeUtils.AreNodesTheSameVariable(model, variable, ccv, SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile))
                        return;

                foreach (var cfcv in controlVariables)
                {
                    bool hasVariableInPassedForStatement = false;
                    foreach (var changedVar in changedVariables[cfcv.Key])
                        if (SyntaxNodeUtils.AreNodesTheSameVariable(model, changedVar, variable, SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile))
                            hasVariableInPassedForStatement = true;

                    // An open outer loop whose incrementors do not change the variable is skipped,
                    // so later outer loops are still searched for it.
                    if (!hasVariableInPassedForStatement)
                        continue;

                    foreach (var cnode in cfcv.Value)
                    {
                        if (SyntaxNodeUtils.AreNodesTheSameVariable(model, variable, cnode, SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile))
                        {
                            suspiciousVariables.Add(Tuple.Create(variable as SyntaxNode, cnode));
                            return;
                        }
                    }
                }
            };

            // Example, where the inner loop's control variable is j: for (i = 0; i < n; i++) { for
            // (j = 0; j < m; i++) } has the inner loop changing i. The outer loop both changes and
            // controls i, giving the pair (inner i, outer i).
            foreach (var variable in changedVariables[node])
                analyzeVar(variable);

            if (suspiciousVariables.Count == 0)
                return;

            // One pair gives the single-variable message. Several give one combined error whose
            // node list alternates changed variable and matched control variable, and whose text
            // joins the changed variables with commas.
            if (suspiciousVariables.Count == 1)
            {
                var suspiciousVariable = suspiciousVariables.First();

                results.AppendError(this,
                    new List<SyntaxNode>() { suspiciousVariable.Item1, suspiciousVariable.Item2 },
                    AnalyzerResources.V3014Message, string.Format(AnalyzerResources.V3014VerboseMessage, suspiciousVariable.Item1.GetNormalizedText()));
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
                    AnalyzerResources.V3014MessageMultiple, string.Format(AnalyzerResources.V3014VerboseMessageMultiple, string.Join(", ", suspiciousVariables.Select(item => item.Item1.GetNormalizedText()))));
            }
        }

        #endregion
    }
}
