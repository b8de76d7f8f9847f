/*
 * Flags a logical OR in which one operand is an AND whose part contradicts another OR operand, as
 * in `a == b || a != b && c`, and reports that pair of nodes. VisitBinaryExpression hands each
 * binary node to ApplyRuleV3031, which flattens the OR and tests every operand pair through
 * IsLogicalAndContainsAntiExpr. That method flattens the AND side with IsExprPartOfBinExpr, and
 * IsAntiExpressions decides whether two expressions are opposites. IsAbsoluteAntiOperations
 * supplies the complementary operator pairs.
 */
using System.Collections.Generic;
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
    /// <summary>
    /// Rule object for code V3031, reached through IVisitBinaryExpressionRule once per binary
    /// expression.
    /// </summary>
    public class V3031CSharpRule: ISingleErrorCodeRule, IVisitBinaryExpressionRule
    {
        public const string errorCode = "V3031";
        /// <summary>
        /// Starting value for the level field, which Level returns.
        /// </summary>
        private const uint defaultLevel = 2;

        public AnalyzerType AnalyzerType
        {
            get
            {
                return AnalyzerType.General;
            }
        }

        public string ErrorCode
        {
            get
            {
                return errorCode;
            }
        }

        public uint Level
        {
            get
            {
                return level;
            }
        }

        /// <summary>
        /// No CWE identifier is attached to this rule, so it reports 0.
        /// </summary>
        public uint CWEId
        {
            get { return 0; }
        }

        /// <summary>
        /// Appends at most one error per visited node, naming both contradicting expressions in the
        /// verbose message.
        /// </summary>
        public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo, BinaryExpressionSyntax node, AnalysisResults results)
        {
            KeyValuePair<SyntaxNode, SyntaxNode> errNodes;
            if (ApplyRuleV3031(model, node, out errNodes))
            {
                results.AppendError(this, new List<SyntaxNode> { errNodes.Key, errNodes.Value }, AnalyzerResources.V3031Message,
                string.Format(AnalyzerResources.V3031VerboseMessage, errNodes.Key.GetNormalizedText(), errNodes.Value.GetNormalizedText()));
            }
        }

        /// <summary>
        /// On success, errNodes holds the two contradicting expressions: the inner AND part on the
        /// side that matched, or the whole OR operand on the other side.
        /// </summary>
        private bool ApplyRuleV3031(SemanticModelAdapter model, BinaryExpressionSyntax node, out KeyValuePair<SyntaxNode, SyntaxNode> errNodes)
        {
            errNodes = new KeyValuePair<SyntaxNode, SyntaxNode>();

            // Only OR nodes start a search, and AND nodes are examined only as operands of an OR.
            if (!node.IsKind(SyntaxKind.LogicalOrExpression))
                return false;

            var expressionsContainer = new List<ExpressionSyntax>();
            var operatorsContainer = new List<ExpressionSyntax>();
            // Splits the OR at its operator token into the operands that each pair test walks.
            SyntaxNodeUtils.ParseBooleanBinaryExpression(model, expressionsContainer, operatorsContainer, node, node.OperatorToken);

            // Span starts of invocations for which IsReentrantMethod does not return true, so both
            // false and null count. The query is lazy and is evaluated again on every Any call.
            var reentrantMethodsListPosition = node.DescendantNodes().OfType<InvocationExpressionSyntax>().
                                                         Where(invExpr => SyntaxNodeUtils.IsReentrantMethod(model, invExpr) != true).
                                                         Select(invExpr => invExpr.SpanStart);

            // Checks every unordered pair once (i < j); the first contradicting pair ends the
            // search.
            for (int i = 0; i < expressionsContainer.Count - 1; i++)
            {
                for (int j = i + 1; j < expressionsContainer.Count; j++)
                {
                    var firstExpr = expressionsContainer[i] as BinaryExpressionSyntax;
                    var secondExpr = expressionsContainer[j] as BinaryExpressionSyntax;

                    ExpressionSyntax firstExprToErrs = null;
                    ExpressionSyntax secondExprToErrs = null;

                    // Both orientations are tried because either operand of the pair may be the
                    // AND that holds the opposite expression.
                    var isFirstCase = firstExpr != null && IsLogicalAndContainsAntiExpr(model, expressionsContainer[j],
                                                                                        firstExpr, out firstExprToErrs);
                    var isSecCase = secondExpr != null && IsLogicalAndContainsAntiExpr(model, expressionsContainer[i],
                                                                                       secondExpr, out secondExprToErrs);

                    if (isFirstCase || isSecCase)
                    {
                        // Start of whichever of the two operands comes first in source.
                        var firstExprPos = expressionsContainer[i].SpanStart < expressionsContainer[j].SpanStart
                                           ? expressionsContainer[i].SpanStart : expressionsContainer[j].SpanStart;

                        // The operator of the AND that matched; when both cases hold, the first
                        // operand's AND is used.
                        var logicalOpPos = isFirstCase ? firstExpr.OperatorToken.SpanStart : secondExpr.OperatorToken.SpanStart;
                        // A counted invocation between the earlier operand and that AND operator
                        // stops the whole check with false, not just this pair.
                        if (reentrantMethodsListPosition.Any(pos => firstExprPos <= pos && logicalOpPos > pos))
                            return false;

                        errNodes = new KeyValuePair<SyntaxNode, SyntaxNode>(isFirstCase ? firstExprToErrs : expressionsContainer[i],
                                                                            isSecCase ? secondExprToErrs : expressionsContainer[j]);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Requires binExpr to be an AND, then searches binExpr's parts for the opposite of expr.
        /// If expr is binary, it also tries the reverse direction.
        /// </summary>
        private bool IsLogicalAndContainsAntiExpr(SemanticModelAdapter model, ExpressionSyntax expr, BinaryExpressionSyntax binExpr, out ExpressionSyntax expAntiPart)
        {

            if (!binExpr.IsKind(SyntaxKind.LogicalAndExpression))
            {
                expAntiPart = null;

                return false;
            }

            // Named for an AND, but it holds any binary form of expr; its operator is checked only
            // in the reverse branch.
            var binExprWithLogicalAnd = expr as BinaryExpressionSyntax;

            if (binExprWithLogicalAnd != null)
            {
                // The reverse test, where a part of expr is the opposite of the whole binExpr,
                // counts only when expr is itself an AND. If the first call fails, expAntiPart
                // comes from the second call.
                return IsExprPartOfBinExpr(model, binExprWithLogicalAnd, binExpr, out expAntiPart) ||
                    IsExprPartOfBinExpr(model, binExpr, binExprWithLogicalAnd, out expAntiPart) &&
                       binExprWithLogicalAnd.IsKind(SyntaxKind.LogicalAndExpression);
            }
            
            // A non-binary expr, such as an identifier or a negation, is matched only against
            // binExpr's parts.
            return IsExprPartOfBinExpr(model, expr, binExpr, out expAntiPart);
        }

        /// <summary>
        /// Two expressions are opposites when one is the negation of the other, or when both
        /// compare the same operands with complementary operators.
        /// </summary>
        private bool IsAntiExpressions(SemanticModelAdapter model, ExpressionSyntax first, ExpressionSyntax second)
        {
            var isNodeEqualbyValue = false;
            var isNodeWithSwappedOperandsEqual = false;

            // Parentheses are removed first so `(a == b)` and `a == b` are compared alike.
            first = first.SkipParenthesize();
            second = second.SkipParenthesize();

            // If either side is `!x`, the other side must equal x by value. When both are
            // negations, the first is taken as the negated one.
            if (first.IsKind(SyntaxKind.LogicalNotExpression) || second.IsKind(SyntaxKind.LogicalNotExpression))
            {

                var binExprWithLogicalNot = (PrefixUnaryExpressionSyntax)(first.IsKind(SyntaxKind.LogicalNotExpression)
                                                                                 ? first : second);

                var anotherBinaryExpr = first.IsKind(SyntaxKind.LogicalNotExpression) ? second : first;

                var subBinExpr = binExprWithLogicalNot.Operand.SkipParenthesize();

                return SyntaxNodeUtils.CompareExpressions(model, anotherBinaryExpr, subBinExpr,
                                                          SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways);
            }

            // Only binary-to-binary pairs get the operator test; every other shape is not an
            // opposite.
            if ((first is BinaryExpressionSyntax) && (second is BinaryExpressionSyntax))
            {
                var firstBinExr = first as BinaryExpressionSyntax;
                var seconBinExr = second as BinaryExpressionSyntax;

                isNodeEqualbyValue =
                    SyntaxNodeUtils.CompareExpressions(model, firstBinExr.Left, seconBinExr.Left,
                                                       SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways) &&
                    SyntaxNodeUtils.CompareExpressions(model, firstBinExr.Right, seconBinExr.Right,
                                                       SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways);

                // The swapped-operand comparison runs only when the straight comparison fails.
                if (!isNodeEqualbyValue)
                    isNodeWithSwappedOperandsEqual =
                        SyntaxNodeUtils.CompareExpressions(model, firstBinExr.Left, seconBinExr.Right,
                                                           SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways) &&
                        SyntaxNodeUtils.CompareExpressions(model, firstBinExr.Right, seconBinExr.Left,
                                                           SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways);

                // This is false when neither order matches, or when both do, as in `a == a`
                // against `a != a`, where operand order can't tell the sides apart.
                if (isNodeEqualbyValue == isNodeWithSwappedOperandsEqual)
                    return false;

                var isAbsoulteAntiByValue = isNodeEqualbyValue &&
                                            IsAbsoluteAntiOperations(firstBinExr.OperatorToken, seconBinExr.OperatorToken);
                // With swapped operands, only == and != stay complementary. `a == b` against `b !=
                // a` matches, but `a < b` against `b >= a` does not, because `b >= a` means `a <=
                // b`.
                var isAbsoluteAntiBySwappedOp = isNodeWithSwappedOperandsEqual &&
                                                IsAbsoluteAntiOperations(firstBinExr.OperatorToken, seconBinExr.OperatorToken)
                                                && (firstBinExr.OperatorToken.IsOperatorEqual("==")
                                                    || firstBinExr.OperatorToken.IsOperatorEqual("!="));

                return isAbsoulteAntiByValue || isAbsoluteAntiBySwappedOp;
            }

            return false;
        }

        /// <summary>
        /// binExpPart receives the first part of binExpr that is the opposite of expr, or null if
        /// there is none.
        /// </summary>
        private bool IsExprPartOfBinExpr(SemanticModelAdapter model, ExpressionSyntax expr, BinaryExpressionSyntax binExpr, out ExpressionSyntax binExpPart)
        {
            var expressionsContainer = new List<ExpressionSyntax>();
            var operatorsContainer = new List<ExpressionSyntax>();

            SyntaxNodeUtils.ParseBooleanBinaryExpression(model, expressionsContainer, operatorsContainer, binExpr, binExpr.OperatorToken);

            return (binExpPart = expressionsContainer.FirstOrDefault(subExpr => IsAntiExpressions(model, expr, subExpr))) != null;
        }

        /// <summary>
        /// True for the pairs (==, !=), (&lt;, &gt;=) and (&gt;, &lt;=) in either order, and false
        /// for any other pair, including equal operators.
        /// </summary>
        private bool IsAbsoluteAntiOperations(SyntaxToken fOp, SyntaxToken sOp)
        {

            if (!fOp.IsOperatorEqual("==") || !sOp.IsOperatorEqual("!="))
            {
                if (!sOp.IsOperatorEqual("==") || !fOp.IsOperatorEqual("!="))
                {
                    if (!fOp.IsOperatorEqual("<") || !sOp.IsOperatorEqual(">="))
                    {
                        if (!sOp.IsOperatorEqual("<") || !fOp.IsOperatorEqual(">="))
                        {
                            if (!fOp.IsOperatorEqual(">") || !sOp.IsOperatorEqual("<="))
                            {
                                return sOp.IsOperatorEqual(">") && fOp.IsOperatorEqual("<=");
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Defaults to defaultLevel and is only read by Level.
        /// </summary>
        private uint level = defaultLevel;
    }
}
