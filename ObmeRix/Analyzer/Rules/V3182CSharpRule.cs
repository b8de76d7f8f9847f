/*
 * Reports bitwise AND expressions of enum type whose computed integer value is exactly zero.
 * VisitBinaryExpression keeps only `&` nodes of enum type and subscribes
 * AfterVisitBinaryExpression to the visitor's AfterNodeVisit event, which evaluates the operands
 * and the whole expression as integer virtual values. _immersionLevel and _alreadyProcessedNodes
 * are shared across nested `&` expressions. An expression is not reported when it contains an
 * expression already recorded in the list.
 */
using System;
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
using BelraVex.ObmeRix.Core.VirtualValues;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3182CSharpRule
        : ISingleErrorCodeRule
        , IVisitBinaryExpressionRule
    {
        public const string errorCode = @"V3182";

        public string ErrorCode => errorCode;

        public uint Level => 1;

        public uint CWEId => 480;

        public AnalyzerType AnalyzerType => AnalyzerType.CSharp;

        /// <summary>
        /// Holds `&amp;` expressions that were either reported or had a zero operand, so that an
        /// enclosing expression containing one of them is not reported as well.
        /// </summary>
        private List<ExpressionSyntax> _alreadyProcessedNodes = new List<ExpressionSyntax>();

        /// <summary>
        /// Depth of nested `&amp;` enum expressions between the visit and its after-visit callback;
        /// zero means the next one starts a new outermost expression.
        /// </summary>
        private int _immersionLevel;

        public void VisitBinaryExpression(SemanticModelAdapter model, VisitInfo visitInfo, BinaryExpressionSyntax node, AnalysisResults results)
        {
            if (node == null)
                return;

            if (!node.OperatorToken.IsKind(SyntaxKind.AmpersandToken))
                return;

            var nodeType = visitInfo.Model.GetTypeSymbol(node);
            if (nodeType == null || nodeType.TypeKind != TypeKind.Enum)
                return;

            // The list is reset only when entering an outermost expression, so records made for
            // inner expressions survive until the enclosing expression is judged.
            if (_immersionLevel == 0)
                _alreadyProcessedNodes = new List<ExpressionSyntax>();

            _immersionLevel++;
            visitInfo.AfterNodeVisit += AfterVisitBinaryExpression;
        }

        private void AfterVisitBinaryExpression(object sender, AfterBlockVisitEventArgs e)
        {
            // The depth is decremented before the type checks, so it stays balanced with the
            // increment in VisitBinaryExpression even when the callback returns early.
            _immersionLevel--;

            if (!(sender is VisitInfo visitInfo))
                return;

            if (!(e.Node is BinaryExpressionSyntax node))
                return;

            var leftValue = VirtualValuesUtils.GetIntegerVirtualValue(visitInfo.Model, visitInfo.ParentContainer, node.Left, default(System.Threading.CancellationToken), true);
            var rightValue = VirtualValuesUtils.GetIntegerVirtualValue(visitInfo.Model, visitInfo.ParentContainer, node.Right, default(System.Threading.CancellationToken), true);

            // A zero operand makes the result zero in an obvious way, for example `x & 0`. Such a
            // node is recorded without a report, which also keeps enclosing expressions from being
            // flagged.
            var potentialZeroIntersection = IsEqualToZero(leftValue) | IsEqualToZero(rightValue);
            if (potentialZeroIntersection)
            {
                _alreadyProcessedNodes.Add(node);
                return;
            }

            var val = VirtualValuesUtils.GetIntegerVirtualValue(visitInfo.Model, visitInfo.ParentContainer, node, default(System.Threading.CancellationToken), true);
            // Reported only when the whole expression is known to be zero and does not contain a
            // node recorded earlier.
            if (IsEqualToZero(val) && !ContainsProcessedNodes(node))
            {
                var results = visitInfo.Results;
                results.AppendError(
                    ruleInfo: this,
                    node: node,
                    message: AnalyzerResources.V3182Message,
                    verboseMessage: string.Format(AnalyzerResources.V3182MessageVerbose, node.GetNormalizedText()),
                    verboseMessageTemplate: AnalyzerResources.V3182MessageVerbose
                );
                _alreadyProcessedNodes.Add(node);
            }
        }

        /// <summary>
        /// True only for a set value whose single range is [0, 0]. A range [0, 3], two ranges, or a
        /// value in any other state gives false.
        /// </summary>
        private bool IsEqualToZero(IntegerVirtualValue val)
        {
            if (val.State == VirtualState.Set)
            {
                var ranges = val.GetRanges();
                return ranges.Count == 1 && ranges[0].High == 0 && ranges[0].Low == 0;
            }

            return false;
        }

        private bool ContainsProcessedNodes(ExpressionSyntax node)
        {
            foreach (var processed in _alreadyProcessedNodes)
            {
                if (node.Contains(processed))
                    return true;
            }

            return false;
        }
    }
}
