/*
 * Reports compound assignments and increment or decrement operations whose target is a volatile
 * field, unless the operation sits inside a lock statement or between Monitor.Enter and
 * Monitor.Exit calls in the same block. The three visitor methods filter the operator kind and
 * pass the target expression to ApplyRuleV3147. That method resolves the field, checks that it is
 * volatile and that no lock encloses it, then asks CheckNodeBetweenMonitor, reporting only when
 * the answer is false.
 */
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
    public class V3147CSharpRule : ISingleErrorCodeRule, IVisitPostfixUnaryExpressionRule
      , IVisitPrefixUnaryExpressionRule
      , IVisitAssignmentExpressionRule
    {
        public string ErrorCode => "V3147"; 
        public uint Level => 2;
        public uint CWEId => 567;

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public void VisitAssignmentExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            AssignmentExpressionSyntax node,
            AnalysisResults results
        )
        {
            // A plain '=' is skipped, while every other assignment kind, such as += or ??=, reads
            // and writes its left side and is checked.
            if (node.Kind() == SyntaxKind.SimpleAssignmentExpression)
            {
                return;
            }

            ApplyRuleV3147(model, node.Left, results);
        }

        public void VisitPostfixUnaryExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            PostfixUnaryExpressionSyntax node,
            AnalysisResults results
        )
        {
            // Other postfix kinds, such as the ! suppression operator, are ignored.
            if (node.Kind() == SyntaxKind.PostDecrementExpression ||
                node.Kind() == SyntaxKind.PostIncrementExpression)
            {
                ApplyRuleV3147(model, node.Operand, results);
            }
        }

        public void VisitPrefixUnaryExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            PrefixUnaryExpressionSyntax node,
            AnalysisResults results
        )
        {
            // Unary minus, !, ~ and similar prefixes do not write their operand, so they are
            // ignored.
            if (node.Kind() == SyntaxKind.PreDecrementExpression ||
                node.Kind() == SyntaxKind.PreIncrementExpression)
            {
                ApplyRuleV3147(model, node.Operand, results);
            }
        }

        private void ApplyRuleV3147(
            SemanticModelAdapter model,
            ExpressionSyntax node,
            AnalysisResults results
        )
        {
            // The cast yields null for locals, properties and anything else that is not a field,
            // which ends the check.
            var symbol = model.GetSymbol(node) as IFieldSymbol;

            if (symbol == null)
            {
                return;
            }

            if (!symbol.IsVolatile)
            {
                return;
            }

            // An enclosing lock statement at any depth suppresses the report.
            if (node.UpToKind(SyntaxKind.LockStatement) != null)
            {
                return;
            }

            var check = CheckNodeBetweenMonitor(model, node);

            // Both true (inside a monitor region) and null (undecided) suppress the report, and
            // only a definite false reports.
            if (check != false)
            {
                return;
            }

            results.AppendError(
                this,
                node,
                AnalyzerResources.V3147Message,
                string.Format(AnalyzerResources.V3147MessageVerbose, node)
            );
        }

        /// <summary>
        /// Walks the expression statements directly in the nearest enclosing block in order,
        /// tracking whether an Enter is open and whether the statement holding node was seen while
        /// it was open.
        /// </summary>
        bool? CheckNodeBetweenMonitor(SemanticModelAdapter model, ExpressionSyntax node)
        {
            var block = node.UpToKind(SyntaxKind.Block) as BlockSyntax;

            if (block == null)
            {
                return false;
            }

            var expressionStatement = node.UpTo<ExpressionStatementSyntax>();

            // Without an enclosing expression statement, as in a for-loop iterator, the result is
            // false and the operation is reported.
            if (expressionStatement == null)
            {
                return false;
            }

            (System.Type, string)[] 
                monitorEnterInvocation = new[] { (typeof(System.Threading.Monitor), nameof(System.Threading.Monitor.Enter)) },
                monitorExitInvocation = new[] { (typeof(System.Threading.Monitor), nameof(System.Threading.Monitor.Exit))  }
            ;

            bool found_monitor_enter = false;
            bool found_monitor_exit = false;

            foreach (var monitorCallOrNode in block.Statements.OfType<ExpressionStatementSyntax>())
            {
                var invocation = monitorCallOrNode.Expression as InvocationExpressionSyntax;

                var enterresult = SyntaxNodeUtils.IsCalleeMethodAnyOf(invocation, model, monitorEnterInvocation);
                if (enterresult == true)
                {
                    found_monitor_enter = true;
                    continue;
                }

                var exitresult = SyntaxNodeUtils.IsCalleeMethodAnyOf(invocation, model, monitorExitInvocation);
                if (exitresult == true)
                {
                    // An Exit closes the open region, so Enter; x++; Exit returns true here.
                    if (found_monitor_enter && found_monitor_exit)
                    {
                        return true;
                    }
                    else if (found_monitor_enter && !found_monitor_exit)
                    {
                        // An Exit before the target closes the region, so a later occurrence of
                        // the target counts as outside it.
                        found_monitor_enter = false;
                        continue;
                    }
                    else if (found_monitor_enter)
                    {
                        continue;
                    }
                    // An Exit with no preceding Enter leaves the region unknown, so null is
                    // returned and nothing is reported.
                    return null;
                }

                // Each statement's expression is compared with the expression of the statement
                // holding node.
                var areSame = SyntaxNodeUtils.AreNodesTheSameVariable(
                    model, expressionStatement.Expression,
                    monitorCallOrNode.Expression,
                    SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways);

                if (areSame)
                {
                    if (!found_monitor_enter)
                    {
                        // With x++; Monitor.Enter(o); the first statement matches with no Enter
                        // open, so false is returned and the update is reported.
                        return false;
                    }

                    // found_monitor_exit here records that the target was seen while an Enter was
                    // open.
                    found_monitor_exit = true;
                }
            }

            // This is reached when no closing Exit follows, so Enter followed by the target counts
            // as synchronized, and a target that never matched gives false.
            return found_monitor_enter && found_monitor_exit;
        }
    }
}
