/*
 * Reports an if/else-if chain in which a later condition matches the first if's condition, using
 * SyntaxNodeUtils.CompareExpressions with the semantic model. VisitIfStatement calls
 * ApplyRuleV3003, which follows else clauses that are directly if statements. That method returns
 * the line of the first matching condition, or -1 when none matches, and the error then names both
 * the if's line and that line.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    using CommonTypes;

    public class V3003CSharpRule : ISingleErrorCodeRule, IVisitIfStatementRule
    {
        public const string errorCode = "V3003";

        #region diagnostic info
        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public string ErrorCode => errorCode;
        public uint Level => 1;
        public uint CWEId => 570;
        #endregion

        public void VisitIfStatement(SemanticModelAdapter model, VisitInfo visitInfo, IfStatementSyntax node, AnalysisResults results)
        {
            // -1 means no later condition matched.
            int lineOfSimilarCondition = ApplyRuleV3003(model, node);

            if (lineOfSimilarCondition > -1)
            {
                var lineOfIf = node.GetLineNumber();
                // Both line numbers go into the error so the duplicate pair is shown together.
                results.AppendError(this, new List<int>() { lineOfIf, lineOfSimilarCondition },
                                          AnalyzerResources.V3003Message,
                                          string.Format(AnalyzerResources.V3003VerboseMessage,
                                             lineOfIf, lineOfSimilarCondition)
                                        );
            }
        }

        /// <summary>
        /// Apply the V3003 diagnostic rule.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="node">The syntax node.</param>
        /// <returns>Line of similar condition</returns>
        private int ApplyRuleV3003(SemanticModelAdapter model,
                                   IfStatementSyntax node)
        {
            // The same three flags are passed to every comparison along the chain.
            var options = SyntaxNodeUtils.NodesComparrisonOptions.CompareByExpressionValue |
                          SyntaxNodeUtils.NodesComparrisonOptions.CompareLiteralByValue   |
                          SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueRest;

            #region Check (expression). Issue only one message if find a similar/identical condition
            // The walk stops at an else whose statement is not itself an if, such as a plain else
            // or an if wrapped in braces.
            var myElse = node.Else?.Statement as IfStatementSyntax;

            while (myElse != null)
            {
                // Each step compares with node's own condition: if (a) .. else if (b) .. else if
                // (a) returns the third if's line.
                if (SyntaxNodeUtils.CompareExpressions(model, node.Condition, myElse.Condition, options))
                {
                    return myElse.GetLineNumber();
                }

                myElse = myElse.Else?.Statement as IfStatementSyntax;
            }
            #endregion

            return -1;
        }
    }
}
