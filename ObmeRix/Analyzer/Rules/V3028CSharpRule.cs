/*
 * Flags a for loop whose counter starts at a non-constant value that the loop condition
 * immediately compares it against, when nothing in the loop header changes that value.
 * VisitForStatement first gathers the expressions changed by the initializers and incrementors. It
 * then pairs each initializer target with its non-constant value, and each relational or not-equal
 * comparison in the condition with its two operands in both orders. A target matching one operand
 * while its value matches the other reports V3028 once for the loop.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3028CSharpRule : ISingleErrorCodeRule, IVisitForStatementRule
    {
        public const string errorCode = "V3028";
        private const uint defaultLevel = 1;

        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public string ErrorCode => errorCode;
        public uint Level => defaultLevel;
        public uint CWEId => 691;

        /// <summary>
        /// Example: for (i = n; i &lt; n; i++) yields the initializer pair (i, n) and the condition
        /// pairs (i, n) and (n, i). The first condition pair matches, and n is not among the
        /// changed expressions, so the loop is reported. A loop with no condition yields no
        /// condition pairs and is never reported.
        /// </summary>
        public void VisitForStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForStatementSyntax node, AnalysisResults results)
        {
            // Holds the expressions that the initializers and incrementors change; a condition
            // operand found here may move away from the start value, so its match is not reported.
            var bodyChangedExpressions = new List<ExpressionSyntax>();
            
            foreach (var initializer in node.Initializers)
            {
                bodyChangedExpressions.AddRange(ChangedVariablesCollector.Collect(model, initializer, true, true));
            }
            foreach (var incrementor in node.Incrementors)
            {
                bodyChangedExpressions.AddRange(ChangedVariablesCollector.Collect(model, incrementor, true, true));
            }

            var initializers = CollectInitializers(model, node);
            var conditionValues = CollectConditionValues(model, node);

            // Every initializer pair is tried against every condition pair, and the early return
            // keeps the report to one per loop.
            foreach (var initializer in initializers)
            {
                foreach(var conditionValue in conditionValues)
                {
                    if(SyntaxNodeUtils.CheckNodesSimilarity(model, initializer.Item1, conditionValue.Item1, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways) &&
                        SyntaxNodeUtils.CompareExpressions(model, initializer.Item2, conditionValue.Item2, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways)) 
                    {
                        // Set when the compared operand is one of the changed expressions; this
                        // pair is then skipped and the search goes on.
                        bool keywordFound = false;
                        foreach (var stmt in bodyChangedExpressions)
                        {
                            if (SyntaxNodeUtils.CheckNodesSimilarity(
                                model, 
                                stmt, 
                                conditionValue.Item2, 
                                SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                            {
                                keywordFound = true;
                            }
                        }
                        if (keywordFound == false)
                        {
                            results.AppendError(this, node, AnalyzerResources.V3028Message);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns (target, value) pairs from both forms of for-header setup. Expression
        /// initializers give the assignment's left side, while declarations give the declarator
        /// node itself as the target passed to the similarity check.
        /// </summary>
        List<System.Tuple<SyntaxNode, ExpressionSyntax>> CollectInitializers(SemanticModelAdapter model, ForStatementSyntax node)
        {
            List<System.Tuple<SyntaxNode, ExpressionSyntax>> tupleList = new List<System.Tuple<SyntaxNode, ExpressionSyntax>>(4);
            
            foreach (var initializer in node.Initializers)
            {
                // Only the first assignment found in each initializer expression is used.
                var assignExpr =
                    initializer
                    .DescendantNodesAndSelf()
                    .OfType<AssignmentExpressionSyntax>()
                    .FirstOrDefault();
                
                if(!(assignExpr is null))
                {
                    // Values with a compile-time constant are left out, so for (int i = 0; i < 0;
                    // i++) produces no pair here.
                    if (model.GetConstantValue(assignExpr.Right).HasValue == false)
                    {
                        tupleList.Add(System.Tuple.Create((SyntaxNode)assignExpr.Left, (ExpressionSyntax)assignExpr.Right));
                    }
                }
            }
            
            if (!(node.Declaration is null))
            {
                foreach (var variable in node.Declaration.Variables)
                {
                    if (!(variable.Initializer is null))
                    {
                        if (model.GetConstantValue(variable.Initializer.Value).HasValue == false)
                        {
                            tupleList.Add(System.Tuple.Create((SyntaxNode)variable, (ExpressionSyntax)variable.Initializer.Value));
                        }
                    }
                }
            }

            return tupleList;
        }

        /// <summary>
        /// Returns pairs from every &lt;, &gt;, &lt;=, &gt;= and != comparison anywhere in the
        /// condition, including ones nested inside &amp;&amp; or ||; == comparisons are not taken.
        /// </summary>
        List<System.Tuple<SyntaxNode, ExpressionSyntax>> CollectConditionValues(SemanticModelAdapter model, ForStatementSyntax node)
        {
            List<System.Tuple<SyntaxNode, ExpressionSyntax>> tupleList = new List<System.Tuple<SyntaxNode, ExpressionSyntax>>(16);

            // A for loop without a condition gets an empty list, so nothing can match.
            if (node.Condition is null)
            {
                return tupleList;
            }

            IEnumerable<BinaryExpressionSyntax> conditionBinary = from binary
                                                 in node.Condition.DescendantNodesAndSelf().OfType<BinaryExpressionSyntax>()
                                                 where binary.Kind() == SyntaxKind.LessThanExpression ||
                                                 binary.Kind() == SyntaxKind.GreaterThanExpression ||
                                                 binary.Kind() == SyntaxKind.LessThanOrEqualExpression ||
                                                 binary.Kind() == SyntaxKind.GreaterThanOrEqualExpression ||
                                                 binary.Kind() == SyntaxKind.NotEqualsExpression


                                                 select binary;
            foreach (var binaryExpression in conditionBinary)
            {
                // Both orders are added so the initializer target can stand on either side, as in
                // n > i as well as i < n.
                tupleList.Add(System.Tuple.Create((SyntaxNode)binaryExpression.Left, (ExpressionSyntax)binaryExpression.Right));
                tupleList.Add(System.Tuple.Create((SyntaxNode)binaryExpression.Right, (ExpressionSyntax)binaryExpression.Left));
            }
            return tupleList;
        }
    }
}
