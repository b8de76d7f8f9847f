/*
 * Reports an if statement with an else branch where an integer value used as a divisor in one
 * branch is compared with zero in the other. AfterIfStatementCheckError pairs every
 * division-annotated integer variable with every zero-compared one. It draws them from the visit's
 * main values and its when-false values, in an order set by isDivisionFirst. GetCorrectOriginNode
 * maps each division to a node in the if statement's own member body, and IsNodeInForCondition
 * drops comparisons in a for loop header. Matching pairs whose divisor range includes zero go to
 * the appendError callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Analyzer.Core;

namespace BelraVex.ObmeRix.Rules.Base
{
  public abstract class CompareWithZeroBaseRule
  {
    /// <summary>
    /// Uses the annotation's own origin when it lies in the same member body as node. Otherwise it
    /// returns the first invocation-origin annotation of the value located in that body, or null
    /// when there is none.
    /// </summary>
    protected SyntaxNode GetCorrectOriginNode(VariableAnnotation<UtilizationEventType> virtualAnn, SyntaxNode node,
      IVirtualValue virtualValue)
    {
      var containingMethod = node.GetContainingMemberBodyOrNull();
      var annBodyNode = virtualAnn.OriginatingNode.GetContainingMemberBodyOrNull();
      if (containingMethod == annBodyNode)
      {
        return virtualAnn.OriginatingNode;
      }

      return virtualValue
        .FindAnnotations(OriginType.Invocation)
        .FirstOrDefault(x => x.OriginatingNode.GetContainingMemberBodyOrNull() == containingMethod)
        ?.OriginatingNode;
    }

    /// <summary>
    /// A null node, or a node outside any member body, yields false.
    /// </summary>
    protected bool IsNodeInForCondition(SyntaxNode node)
    {
      if (node == null)
      {
        return false;
      }

      var containingBody = node.GetContainingMemberBodyOrNull();
      if (containingBody == null)
      {
        return false;
      }

      // The second predicate stops the upward search at the member body, so a for loop outside
      // that body is never found.
      var parent =
        node.FirstAncestorOrSelf(x => x is ForStatementSyntax,
            x => containingBody != x) as
          ForStatementSyntax;
      if (parent == null)
      {
        return false;
      }

      // Only the condition and incrementors count; a node in the initializer or loop body gives
      // false.
      return (parent.Condition?.Contains(node) ?? false) ||
             parent.Incrementors.Any(x => x.Contains(node));
    }

    internal void AfterIfStatementCheckError(AfterBlockVisitEventArgs eventArgs, bool isDivisionFirst,
      Func<AnalysisResults, AnalyzeInfo, int?, IEnumerable<SourceFilePosition>, SyntaxNode[], bool> appendError)
    {
      var model = eventArgs.Model;
      var ifStatement = (IfStatementSyntax)eventArgs.Node;
      var visitInfoProp = eventArgs.VisitInfo;
      var results = eventArgs.Results;

      // Without an else branch there is no second branch to hold the opposite use, so nothing is
      // reported.
      if (ifStatement.Else?.Statement == null)
      {
        return;
      }

      if (!(visitInfoProp is IfVisitInfo visitInfo))
      {
        return;
      }

      // With isDivisionFirst true, divisions come from the main values and zero comparisons from
      // the when-false values; false swaps the two sources.
      var divVariables = isDivisionFirst
        ? visitInfo.VirtualValues.IntegerVariables
          .Where(x => x.Value.ContainsAnnotation(UtilizationEventType.Division))
        : visitInfo.WhenFalseVirtualValues.IntegerVariables
          .Where(x => x.Value.ContainsAnnotation(UtilizationEventType.Division));
      var zeroCompareVariables = isDivisionFirst
        ? visitInfo.WhenFalseVirtualValues.IntegerVariables
          .Where(x => x.Value.ContainsAnnotation(UtilizationEventType.ComparedToZero))
        : visitInfo.VirtualValues.IntegerVariables
          .Where(x => x.Value.ContainsAnnotation(UtilizationEventType.ComparedToZero));

      foreach (var divVariable in divVariables.Where(x => x != null))
      {
        foreach (var comparrisonVariable in zeroCompareVariables.Where(x => x != null))
        {
          var comparrisonNode = comparrisonVariable.Value
            .FindAnnotation(UtilizationEventType.ComparedToZero)
            ?.OriginatingNode;
          var divisionAnnotation = divVariable.Value
            .FindAnnotation(UtilizationEventType.Division);
          if (divisionAnnotation == null)
          {
            continue;
          }

          var divisionNode = GetCorrectOriginNode(divisionAnnotation, ifStatement, divVariable.Value);
          // A null comparison node is not skipped here, because IsNodeInForCondition returns false
          // for null.
          if (IsNodeInForCondition(comparrisonNode))
          {
            continue;
          }

          // Division first requires the division in the then-branch and the comparison in the
          // else-branch; the other mode requires the reverse placement.
          if (isDivisionFirst)
          {
            if (!ifStatement.Statement.Contains(divisionNode)
                || !ifStatement.Else.Contains(comparrisonNode))
            {
              continue;
            }

            // Skips divisions whose value carries an invocation, explicit or throw contract whose
            // expression lies inside the visited if's else branch.
            var contractType = divisionAnnotation.ValueAtSite.ContractType;
            if ((contractType == ContractType.Invocation
                 || contractType == ContractType.Explicit
                 || contractType == ContractType.Throw)
                && visitInfo.Node is IfStatementSyntax visitedIf
                && visitedIf.Else?.Contains(divisionAnnotation.ValueAtSite.ContractExpression) == true)
            {
              continue;
            }
          }
          else if (!ifStatement.Else.Contains(divisionNode)
                   || !ifStatement.Statement.Contains(comparrisonNode))
          {
            continue;
          }

          // Reports only when the divisor's range still includes zero and both nodes resolve to
          // the same variable. For example, a range of -5..5 passes, while 1..10 is skipped.
          var divisor = divisionAnnotation.ValueAtSite as IntegerVirtualValue;
          if (divisor != null
              && divisor.IsInRange(BigInteger.Zero)
              && SyntaxNodeUtils.AreNodesTheSameVariable(model, divisionNode, comparrisonNode,
                SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null, null, true))
          {
            var positions = AnalysisResults.GetPositionsOfNodes(divisionNode,
              comparrisonNode, divisionAnnotation.Site);
            // A single-value variable selects the "should be checked" message; otherwise the
            // "fails to check condition" message is used.
            appendError(results,
              divVariable.Value.IsSingleValue
                ? AnalyzeInfo.V3022_StatementA_should_be_checked_for_statementB_on_null
                : AnalyzeInfo.V3022_StatementA_fails_to_check_condition_statementB_on_null, null, positions,
              new[] { divisionNode, comparrisonNode });
          }
        }
      }
    }
  }
}
