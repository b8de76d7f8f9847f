/*
 * Reports a || or && chain in which two operands test the same non-constant value against
 * different constants, one with == and the other with !=. VisitBinaryExpression passes each binary
 * node to ApplyRuleV3023. ApplyRuleV3023 splits the chain with
 * SyntaxNodeUtils.ParseBooleanBinaryExpression and tries every pair of operands with
 * IsExcessExprs. IsExcessExprs uses TryGetExprAndConstVal to separate each comparison into its
 * varying side and its constant side. The first matching pair produces one report on the whole
 * node.
 */
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.CommonTypes;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.CSharp;
using System.Collections.Generic;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3023CSharpRule :
          ISingleErrorCodeRule
        , IVisitBinaryExpressionRule
    {
        public const string errorCode = "V3023";
        const uint defaultLevel = 1;
        uint             level          = defaultLevel;
        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public string   ErrorCode => errorCode;
        public uint     Level     => level;
        public uint     CWEId     => 571;

        public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo, BinaryExpressionSyntax node, AnalysisResults results)
        {
            if (ApplyRuleV3023(model, node))
            {
                // The verbose message receives the normalized text of the whole chain, not only of
                // the pair that matched.
                results.AppendError(this, node, AnalyzerResources.V3023Message, string.Format(AnalyzerResources.V3023VerboseMessage, node.GetNormalizedText()));
            }
        }

        private bool ApplyRuleV3023(SemanticModelAdapter model, BinaryExpressionSyntax node)
        {
            // Other operators, including the bitwise | and &, are ignored.
            if (node.Kind() != SyntaxKind.LogicalOrExpression && node.Kind() != SyntaxKind.LogicalAndExpression)
                return false;

            var binExprs = new List<ExpressionSyntax>();
            var opList = new List<ExpressionSyntax>();
            SyntaxNodeUtils.ParseBooleanBinaryExpression(model, binExprs, opList, node, node.OperatorToken);
            // Each unordered pair is tried once, with j always after i. For operands a, b and c
            // the pairs are (a,b), (a,c) and (b,c). With fewer than two operands neither loop runs
            // and the result is false.
            for (int i = 0; i < binExprs.Count - 1; i++)
            {
                for (int j = i + 1; j < binExprs.Count; j++)
                {
                    if (IsExcessExprs(model, binExprs[i], binExprs[j]))
                        return true;
                }
            }
            return false;
        }

        private bool IsExcessExprs(SemanticModelAdapter model, ExpressionSyntax firstExpr, ExpressionSyntax secondExpr)
        {
            // В соответствии с документацией разрешим анализировать только простые условия с одной операцией.
            var firstBinExpr = firstExpr as BinaryExpressionSyntax;
            var secondBinExpr = secondExpr as BinaryExpressionSyntax;
            if (firstBinExpr == null || secondBinExpr == null)
                return false;
            // One comparison must use == and the other !=, in either order; two == tests or two !=
            // tests are not reported.
            bool firstCheck = firstExpr.Kind() == SyntaxKind.EqualsExpression && secondExpr.Kind() == SyntaxKind.NotEqualsExpression;
            bool secondCheck = firstExpr.Kind() == SyntaxKind.NotEqualsExpression && secondExpr.Kind() == SyntaxKind.EqualsExpression;
            if (!firstCheck && !secondCheck)
                return false;

            ExpressionSyntax firstOperand;
            ExpressionSyntax firstConstVal;
            ExpressionSyntax secondOperand;
            ExpressionSyntax secondConstVal;
            if (!TryGetExprAndConstVal(model, firstBinExpr, out firstOperand, out firstConstVal) ||
                !TryGetExprAndConstVal(model, secondBinExpr, out secondOperand, out secondConstVal))
                return false;

            // Сравним сначала только не константую часть условий.
            bool isEqual = SyntaxNodeUtils.CompareExpressions(model, firstOperand, secondOperand, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways);
            // Different non-constant sides, such as x == 1 and y != 2, mean no report.
            if (!isEqual)
                return false;

            // Если обнаружен метод, то он должен быть реентерабельным.
            if (firstOperand is InvocationExpressionSyntax)
            {
                var isRecMethod = SyntaxNodeUtils.IsReentrantMethod(model, firstOperand as InvocationExpressionSyntax);
                // Only an explicit true lets a call through, so a call is compared only when the
                // helper confirms it is reentrant.
                if (isRecMethod != true)
                    return false;
            }

            // A comparison against a null literal on either side ends the check before the
            // constants are compared.
            if (firstConstVal.Kind() == SyntaxKind.NullLiteralExpression || secondConstVal.Kind() == SyntaxKind.NullLiteralExpression)
                return false;

            // Теперь сравним константные значения проверок (константы не может принимать значения null).
            isEqual = SyntaxNodeUtils.CompareExpressions(model, firstConstVal, secondConstVal, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways);

            // Different constants mean one test settles the other. In x == 1 || x != 2 the first
            // operand adds nothing, and in x == 1 && x != 2 the second adds nothing. Equal
            // constants, as in x == 1 || x != 1, are not reported.
            return !isEqual;
        }

        private bool TryGetExprAndConstVal(SemanticModelAdapter model, BinaryExpressionSyntax binExpr,
            out ExpressionSyntax expr, out ExpressionSyntax constVal)
        {
            expr = null;
            constVal = null;
            // Parentheses are stripped, so the operand and constant returned are the inner
            // expressions that the later comparisons and the null-literal check see.
            var lNode = binExpr.Left.SkipParenthesize();
            var rNode = binExpr.Right.SkipParenthesize();
            bool isLConst = model.GetConstantValue(lNode).HasValue;
            bool isRConst = model.GetConstantValue(rNode).HasValue;

            // Exactly one side must be constant. With both constant (1 == 2) or neither (a == b),
            // both outputs stay null and the method returns false.
            if (isLConst && !isRConst)
            {
                constVal = lNode;
                expr = rNode;
            }
            else if (!isLConst && isRConst)
            {
                constVal = rNode;
                expr = lNode;
            }
            return constVal != null && expr != null;
        }
    }
}
