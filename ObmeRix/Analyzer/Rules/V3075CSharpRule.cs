/*
 * Reports a prefix unary operator applied to an operand of the same prefix kind, such as -(-x),
 * ~~x or !!x. VisitPrefixUnaryExpression runs ApplyRule on each prefix node, and ApplyRule may
 * change the level through its ref parameter before AppendError receives it.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Operations;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3075CSharpRule : ISingleErrorCodeRule, IVisitPrefixUnaryExpressionRule
    {
        public AnalyzerType AnalyzerType { get; } = AnalyzerType.General;
        public string ErrorCode { get; } = "V3075";
        public uint Level { get; set; } = 2;
        public uint CWEId => 0;

        public uint lowLevel = 3;

        public void VisitPrefixUnaryExpression(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo,
            PrefixUnaryExpressionSyntax node, AnalysisResults results)
        {
            // A local copy keeps the lowLevel change confined to this one report, so Level itself
            // never changes.
            uint level = Level;
            if (ApplyRule(model, node, ref level))
            {
                results.AppendError(this, node, 
                    string.Format(AnalyzerResources.V3075Message, node.OperatorToken), 
                    string.Format(AnalyzerResources.V3075VerboseMessage, 
                        node.OperatorToken, node.GetNormalizedText()), level);
            }
        }

        private bool ApplyRule(SemanticModelAdapter model, PrefixUnaryExpressionSyntax node, ref uint level)
        {
            // Parentheses are skipped so that -(-x) matches just as - -x does.
            var operand = node.Operand.SkipParenthesize();
            var outerUnary = node;
            var innerUnary = operand;
            if(outerUnary.Kind() == innerUnary.Kind())
            {
                // For "!!", a null or reference operand type means no report. Value-type cases are
                // still reported, but with the level of this report raised to lowLevel.
                if(innerUnary.IsKind(SyntaxKind.LogicalNotExpression))
                {
                    var unaryExpr = innerUnary.SkipParenthesize() as PrefixUnaryExpressionSyntax;
                    if(unaryExpr is null)
                        return false;
                    var operandType = model.GetTypeSymbol(unaryExpr.Operand);
                    if(operandType is null || operandType.IsReferenceType)
                        return false;
                    // Example: with a bool flag, !!flag is reported at level 3 instead of 2, while
                    // ~~n for an int n keeps level 2.
                    level = lowLevel;
                }

                return true;
            }
            return false;
        }
    }
}
