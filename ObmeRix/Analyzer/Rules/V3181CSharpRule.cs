/*
 * Reports enum-typed bitwise AND operations where one operand is known to be exactly zero, for
 * both the binary & operator and the &= compound assignment. For &, VisitBinaryExpression only
 * screens the node and subscribes AfterVisitBinaryExpression to visitInfo.AfterNodeVisit, and the
 * zero check and report happen in that handler. Both paths compute integer virtual values for the
 * operands and test them with IsEqualToZero. The fields _immersionLevel and _alreadyProcessedNodes
 * are shared across & visits, so an enclosing & whose operand contains an already reported & is
 * not reported again.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <inheritdoc />
    [RuleType(RuleType.Rule)]
    [RuleDiagnostic(
        type: EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.GeneralAnalysis,
        messageFormat: "V3181_Message_CSharp",
        messageFormatVerbose: "V3181_MessageVerbose_CSharp",
        shortDescription: "V3181_ShortDescription_CSharp",
        longDescription: "V3181_LongDescription_CSharp",
        diagnosticType: EvbenorReportsLibrary.AnalyzerReport.Enums.RuleType.ProblemMajor,
        level: 1,
        warningLevel: AnalysisMode.Off
    )]
    public class V3181CSharpRule
        : ISingleErrorCodeRule
        , IVisitBinaryExpressionRule
        , IVisitAssignmentExpressionRule
    {
        /// <summary>
        /// Whole &amp; nodes already reported. It is replaced only when a &amp; visit starts with
        /// _immersionLevel at 0.
        /// </summary>
        private List<ExpressionSyntax> _alreadyProcessedNodes = new List<ExpressionSyntax>();
        /// <summary>
        /// Number of &amp; nodes accepted by VisitBinaryExpression whose handler has not yet run.
        /// While it is nonzero, the processed list is kept.
        /// </summary>
        private int _immersionLevel;
        public const string errorCode = "V3181";

        public string ErrorCode => errorCode;

        public uint Level => 1;

        public uint CWEId => 682;

        public EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType AnalyzerType => EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.GeneralAnalysis;

        public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo, BinaryExpressionSyntax node, AnalysisResults results)
        {
            // Get operator node.
            if(node == null)
            {
                return;
            }
            var operatorNode = node.OperatorToken;
            // Exit if operation != "&"
            if (!operatorNode.IsKind(SyntaxKind.AmpersandToken))
            {
                return;
            }
            // Exit if the operands are not of an enum type
            var typeLeft = visitInfo.Model.GetTypeSymbol(node);
            if (typeLeft == null || typeLeft.TypeKind != TypeKind.Enum)
            {
                return;
            }
            if (_immersionLevel == 0)
            {
                _alreadyProcessedNodes = new List<ExpressionSyntax>();
            }
            _immersionLevel += 1;

            // Each accepted node adds one subscription. The handler's decrement balances the
            // increment above.
            visitInfo.AfterNodeVisit += AfterVisitBinaryExpression;
        }

        /// <summary>
        /// Decrements _immersionLevel before any early return, so the counter stays balanced even
        /// when the node is not a binary expression.
        /// </summary>
        private void AfterVisitBinaryExpression(object sender, AfterBlockVisitEventArgs e)
        {
            _immersionLevel -= 1;

            var visitInfo = sender as VisitInfo;
            if (visitInfo is null)
                return;

            if (!(e.Node is BinaryExpressionSyntax node))
            {
                return;
            }

            // For example, a local whose only possible value is 0 yields the single range 0..0.
            var left = VirtualValuesUtils.GetIntegerVirtualValue(visitInfo.Model, visitInfo.ParentContainer, node.Left);
            var right = VirtualValuesUtils.GetIntegerVirtualValue(visitInfo.Model, visitInfo.ParentContainer, node.Right);
            var leftIsZero = IsEqualToZero(left);
            var rightIsZero = IsEqualToZero(right);

            if (leftIsZero && rightIsZero)
            {
                return;
            }
            // An operand is reported only if it is not itself a binary expression (parentheses
            // skipped) and contains no reported node. At most one side is reported per node, and
            // left is checked first.
            if (leftIsZero 
                && !ContainsProcessedNodes(node.Left) 
                && !(node.Left.SkipParenthesize() is BinaryExpressionSyntax))
            {
                visitInfo.Results.AppendError(
                    this,
                    node.Left,
                    string.Format(AnalyzerResources.V3181Message, "left"),
                    string.Format(AnalyzerResources.V3181MessageVerbose, node.Left.GetNormalizedText()),
                    verboseMessageTemplate: AnalyzerResources.V3181MessageVerbose
                );
                // The & node itself is recorded, not the operand, so an enclosing & whose operand
                // contains it is skipped.
                _alreadyProcessedNodes.Add(node);
                return;
            }
            if (rightIsZero 
                && !ContainsProcessedNodes(node.Right) 
                && !(node.Right.SkipParenthesize() is BinaryExpressionSyntax))
            {
                visitInfo.Results.AppendError(
                    this,
                    node.Right,
                    string.Format(AnalyzerResources.V3181Message, "right"),
                    string.Format(AnalyzerResources.V3181MessageVerbose, node.Right.GetNormalizedText()),
                    verboseMessageTemplate: AnalyzerResources.V3181MessageVerbose
                );
                _alreadyProcessedNodes.Add(node);
                return;
            }

        }

        /// <summary>
        /// Handles target &amp;= value with an enum target. It reports immediately, with no
        /// after-visit event or processed list.
        /// </summary>
        public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
        {
            if (!node.IsKind(SyntaxKind.AndAssignmentExpression))
            {
                return;
            }
            // A null symbol leaves type null, which fails the enum test and exits.
            var type = model.GetTypeSymbol(node.Left)?.TypeKind;
            if (!(type == TypeKind.Enum)) return;
            var leftVal = VirtualValuesUtils.GetIntegerVirtualValue(visitInfo.Model, visitInfo.ParentContainer, node.Left);
            var rightVal = VirtualValuesUtils.GetIntegerVirtualValue(visitInfo.Model, visitInfo.ParentContainer, node.Right);
            var leftIsZero = IsEqualToZero(leftVal);
            var rightIsZero = IsEqualToZero(rightVal);

            if (leftIsZero && rightIsZero)
            {
                return;
            }
            if (leftIsZero)
            {
                visitInfo.Results.AppendError(
                    this,
                    node.Left,
                    AnalyzerResources.V3181MessageAssertionLeft,
                    string.Format(AnalyzerResources.V3181MessageVerboseAssertionLeft, node.Left.GetNormalizedText()),
                    verboseMessageTemplate: AnalyzerResources.V3181MessageVerboseAssertionLeft
                );
            }
            // For example, flags &= 0 always leaves flags equal to 0.
            if (rightIsZero && !(node.Right.SkipParenthesize() is BinaryExpressionSyntax))
            {
                if (node.Right.SkipParenthesize().IsKind(SyntaxKind.BitwiseAndExpression))
                {
                    return;
                }
                visitInfo.Results.AppendError(
                    this,
                    node.Right,
                    AnalyzerResources.V3181MessageAssertionRight,
                    string.Format(AnalyzerResources.V3181MessageVerboseAssertionRight, node.Left.GetNormalizedText(), node.Right.GetNormalizedText()),
                    verboseMessageTemplate: AnalyzerResources.V3181MessageVerboseAssertionRight
                );
            }
        }

        /// <summary>
        /// True only for a Set value with exactly one range whose bounds are both 0. A known 0
        /// gives 0..0 and returns true, a value that may be 0 or 4 returns false, and any other
        /// state returns false.
        /// </summary>
        private bool IsEqualToZero(IntegerVirtualValue val)
        {
            if (val.State == VirtualState.Set)
            {
                var val_ranges = val.GetRanges();
                return val_ranges.Count == 1 &&
                    val_ranges[0].High == 0
                    && val_ranges[0].Low == 0;
            }
            return false;
        }

        /// <summary>
        /// Uses SyntaxNode.Contains, so the operand matches when it is, or encloses, a recorded
        /// node.
        /// </summary>
        private bool ContainsProcessedNodes(ExpressionSyntax node)
        {
            foreach (var processed_node in _alreadyProcessedNodes)
            {
                if (node.Contains(processed_node))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
