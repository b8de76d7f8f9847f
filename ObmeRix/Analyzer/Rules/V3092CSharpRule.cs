/*
 * Reports an if/else-if chain in which a later condition's integer range overlaps or repeats an
 * earlier one. VisitIfStatement turns each condition into comparison checks and files them under
 * the if itself and under every if above it in the else-if chain. ifVirtualValues is shared across
 * visits. When an if finishes visiting, the handler compares the first recorded condition with
 * each later one. Checks are grouped by the expressions they mention, reduced to min/max bounds on
 * constants, and tested for intersection or equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
  public class V3092CSharpRule : ISingleErrorCodeRule, IVisitIfStatementRule
  {
    /// <summary>
    /// Maps each visited if to the condition boxes of itself and of every else-if nested below it,
    /// in visit order.
    /// </summary>
    private Dictionary<IfStatementSyntax, List<V3092CSharpRule.NodeBox>> ifVirtualValues = new Dictionary<IfStatementSyntax, List<V3092CSharpRule.NodeBox>>();
    /// <summary>
    /// Rewrites each check so that it reads as "key operator other side", whichever side the key
    /// was written on. For key x, the check x &gt; 0 becomes (0, &gt;) and the check 0 &lt; x
    /// becomes (0, &gt;).
    /// </summary>
    private Func<SemanticModelAdapter, ExpressionSyntax, List<V3092CSharpRule.ValueBox>, IEnumerable<V3092CSharpRule.ValueBox>> GetValues = (model, expression, values) => values.Select<V3092CSharpRule.ValueBox, V3092CSharpRule.ValueBox>(v =>
    {
      // Mirrors a relational operator so the operands can swap sides; == and != are symmetric, and
      // every other kind maps to None.
      Func<SyntaxKind, SyntaxKind> invertOperator = compareOperator =>
      {
        switch (compareOperator)
        {
          case SyntaxKind.GreaterThanToken:
            return SyntaxKind.LessThanToken;
          case SyntaxKind.GreaterThanEqualsToken:
            return SyntaxKind.LessThanEqualsToken;
          case SyntaxKind.LessThanToken:
            return SyntaxKind.GreaterThanToken;
          case SyntaxKind.LessThanEqualsToken:
            return SyntaxKind.GreaterThanEqualsToken;
          case SyntaxKind.EqualsEqualsToken:
            return SyntaxKind.EqualsEqualsToken;
          case SyntaxKind.ExclamationEqualsToken:
            return SyntaxKind.ExclamationEqualsToken;
          default:
            return SyntaxKind.None;
        }
      };
      // If the key is not the left operand, it must be the right one, so the left side becomes the
      // "other" side and the operator is mirrored.
      return !SyntaxNodeUtils.CompareExpressions(model, expression, v.Exprs, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways) ? new V3092CSharpRule.ValueBox(v.Exprs, v.Value, invertOperator(v.Operator)) : new V3092CSharpRule.ValueBox(v.RigthExprs, v.RigthValue, v.Operator);
    });

    public const string errorCode = "V3092";

    public AnalyzerType AnalyzerType => AnalyzerType.General;

    public string ErrorCode => errorCode;

    public uint Level => 1;

    public uint CWEId => 670;

    /// <summary>
    /// Records this if's condition, shares it with the enclosing else-if ancestors, and defers the
    /// comparison until the node has been visited.
    /// </summary>
    public void VisitIfStatement(
      SemanticModelAdapter model,
      VisitInfo visitInfo,
      IfStatementSyntax node,
      AnalysisResults results)
    {
      V3092CSharpRule.NodeBox nodeBox = this.ApplyRuleV3092(model, visitInfo, node);
      // Dictionary.Add throws if the same if statement is visited twice. An if with no usable
      // condition still gets an empty list so that its descendants can append to it.
      this.ifVirtualValues.Add(node, nodeBox != null ? new List<V3092CSharpRule.NodeBox>()
      {
        nodeBox
      } : new List<V3092CSharpRule.NodeBox>());
      if (nodeBox != null)
      {
        ElseClauseSyntax elseClauseSyntax;
        // Climbs while this if is the direct statement of an else clause, moving to the owning if
        // each time, so the box reaches every if in the chain above.
        for (elseClauseSyntax = node.Parent as ElseClauseSyntax; elseClauseSyntax?.Statement == node; elseClauseSyntax = node.Parent as ElseClauseSyntax)
        {
          node = (IfStatementSyntax) elseClauseSyntax.Parent;
          // The ancestor's entry must already exist, which needs the outer if to be visited before
          // its else-if; otherwise the indexer throws KeyNotFoundException.
          this.ifVirtualValues[node].Add(nodeBox);
        }
      }
      // One handler is attached per visited if, and it reads the list stored for the node it
      // receives.
      visitInfo.AfterNodeVisit += new AfterBlockVisitHandler(this.VisitInfo_AfterIfStatementVisit);
    }

    /// <summary>
    /// Builds a NodeBox from the if condition with parentheses removed. Each check produced by
    /// splitting the top operator becomes a ValueBox holding both operands and their integer
    /// virtual values.
    /// </summary>
    private V3092CSharpRule.NodeBox ApplyRuleV3092(
      SemanticModelAdapter model,
      VisitInfo visitInfo,
      IfStatementSyntax node)
    {
      V3092CSharpRule.NodeBox nodeBox = new V3092CSharpRule.NodeBox();
      nodeBox.Expression = node.Condition.RetrieveExpression(WrappingExpressions.Parenthesize) as BinaryExpressionSyntax;
      // A non-binary condition or a top-level || gives no box, so this if takes part in no
      // comparison as the source.
      if (nodeBox.Expression == null || nodeBox.Expression.OperatorToken.IsKind(SyntaxKind.BarBarToken))
        return null;
      List<ExpressionSyntax> cheksNodes = new List<ExpressionSyntax>();
      List<ExpressionSyntax> nonCheksNodes = new List<ExpressionSyntax>();
      SyntaxNodeUtils.ParseBooleanBinaryExpression(model, cheksNodes, nonCheksNodes, nodeBox.Expression, nodeBox.Expression.OperatorToken);
      foreach (ExpressionSyntax expressionSyntax in cheksNodes)
      {
        V3092CSharpRule.ValueBox vb = new V3092CSharpRule.ValueBox();
        BinaryExpressionSyntax binaryExpression = expressionSyntax as BinaryExpressionSyntax;
        // A check that is not binary keeps only Exprs, with Operator left as None, so GetMin and
        // GetMax never treat it as a bound.
        if (binaryExpression != null)
        {
          vb.Exprs = binaryExpression.Left;
          vb.Value = VirtualValuesUtils.GetIntegerVirtualValue(model, visitInfo.ParentContainer, binaryExpression.Left);
          vb.Operator = binaryExpression.OperatorToken.Kind();
          vb.RigthExprs = binaryExpression.Right;
          vb.RigthValue = VirtualValuesUtils.GetIntegerVirtualValue(model, visitInfo.ParentContainer, binaryExpression.Right);
        }
        else
          vb.Exprs = expressionSyntax;
        nodeBox.Values.Add(vb);
      }
      return nodeBox;
    }

    /// <summary>
    /// Index 0 is the first box recorded for this if, which is its own box when its condition
    /// produced one. Each later entry comes from an else-if below it, and every match is reported
    /// with both line numbers.
    /// </summary>
    private void VisitInfo_AfterIfStatementVisit(object sender, AfterBlockVisitEventArgs e)
    {
      List<V3092CSharpRule.NodeBox> nodeBoxList = this.ifVirtualValues[e.Node as IfStatementSyntax];
      for (int index = 1; index < nodeBoxList.Count; ++index)
      {
        if (this.CheckVariableValue(e.Model, nodeBoxList[0], nodeBoxList[index]))
          e.Results.AppendError(this, new int[2]
          {
            nodeBoxList[0].Expression.GetLineNumber(),
            nodeBoxList[index].Expression.GetLineNumber()
          }, string.Format(AnalyzerResources.V3092Message), string.Format(AnalyzerResources.V3092VerboseMessage, nodeBoxList[0].Expression.GetNormalizedText(), nodeBoxList[index].Expression.GetNormalizedText()), new uint?(), new uint?(), "");
      }
    }

    /// <summary>
    /// Returns false when either side has no checks, when the first condition is joined by ||, or
    /// when &amp;&amp; is compared against ||. Otherwise the grouped checks are compared.
    /// </summary>
    private bool CheckVariableValue(
      SemanticModelAdapter model,
      V3092CSharpRule.NodeBox mainNode,
      V3092CSharpRule.NodeBox iteratorNode)
    {
      if (mainNode.Values.Count == 0 || iteratorNode.Values.Count == 0 || mainNode.Expression.OperatorToken.IsKind(SyntaxKind.BarBarToken) || mainNode.Expression.OperatorToken.IsKind(SyntaxKind.AmpersandAmpersandToken) && iteratorNode.Expression.OperatorToken.IsKind(SyntaxKind.BarBarToken))
        return false;
      return this.CheckSegmentsValues(model, this.GetDictionaryValues(model, mainNode), this.GetDictionaryValues(model, iteratorNode));
    }

    /// <summary>
    /// Groups checks by every operand they mention, left and right, with keys merged by value
    /// equality. For x &gt;= 0 &amp;&amp; x &lt;= 10 with checks A and B, this gives x → [A, B], 0
    /// → [A] and 10 → [B].
    /// </summary>
    private Dictionary<ExpressionSyntax, List<V3092CSharpRule.ValueBox>> GetDictionaryValues(
      SemanticModelAdapter model,
      V3092CSharpRule.NodeBox nodeBox)
    {
      Dictionary<ExpressionSyntax, List<V3092CSharpRule.ValueBox>> dictionaryValues = new Dictionary<ExpressionSyntax, List<V3092CSharpRule.ValueBox>>();
      Action<V3092CSharpRule.ValueBox, ExpressionSyntax> putIndictionaryValue = (value, Expr) =>
      {
        if (Expr == null)
          return;
        // Reuses an existing key that compares equal by value, so operands written separately but
        // equal by value share one list.
        ExpressionSyntax key = dictionaryValues.Keys.FirstOrDefault<ExpressionSyntax>(k => SyntaxNodeUtils.CompareExpressions(model, k, Expr, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways)) ?? Expr;
        if (!dictionaryValues.ContainsKey(key))
          dictionaryValues.Add(key, new List<V3092CSharpRule.ValueBox>());
        dictionaryValues[key].Add(value);
      };
      nodeBox.Values.ForEach(value =>
      {
        putIndictionaryValue(value, value.Exprs);
        putIndictionaryValue(value, value.RigthExprs);
      });
      return dictionaryValues;
    }

    /// <summary>
    /// For each main key, looks for an equal iterator key whose checks match one of two patterns. A
    /// single check on each side must match exactly. Two checks on each side must form overlapping
    /// integer segments.
    /// </summary>
    private bool CheckSegmentsValues(
      SemanticModelAdapter model,
      Dictionary<ExpressionSyntax, List<V3092CSharpRule.ValueBox>> mainDictionaryValues,
      Dictionary<ExpressionSyntax, List<V3092CSharpRule.ValueBox>> iteratorDictionaryValues)
    {
      Dictionary<V3092CSharpRule.ValueBox, bool> resultAnalize = new Dictionary<V3092CSharpRule.ValueBox, bool>();
      bool isFindSegments = false;
      using (Dictionary<ExpressionSyntax, List<V3092CSharpRule.ValueBox>>.Enumerator enumerator = mainDictionaryValues.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          KeyValuePair<ExpressionSyntax, List<V3092CSharpRule.ValueBox>> mv = enumerator.Current;
          bool commonResult = iteratorDictionaryValues.Any<KeyValuePair<ExpressionSyntax, List<V3092CSharpRule.ValueBox>>>(iv =>
          {
            if (!SyntaxNodeUtils.CompareExpressions(model, mv.Key, iv.Key, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
              return false;
            // With one check each, such as x == 5 in both conditions, the operator and the other
            // side must match.
            if (mv.Value.Count == 1 && iv.Value.Count == 1)
              return this.Equals(model, mv, iv);
            // Only exactly two checks per key are treated as a segment; three or more on either
            // side never match.
            if (mv.Value.Count != 2 || iv.Value.Count != 2)
              return false;
            V3092CSharpRule.ValueBox mainMin = this.GetMin(model, mv.Key, mv.Value);
            V3092CSharpRule.ValueBox mainMax = this.GetMax(model, mv.Key, mv.Value);
            V3092CSharpRule.ValueBox iteratorMin = this.GetMin(model, iv.Key, iv.Value);
            V3092CSharpRule.ValueBox iteratorMax = this.GetMax(model, iv.Key, iv.Value);
            // All four bounds must exist and be constant. Reaching this point marks that at least
            // one segment was compared.
            if (mainMin?.Value.IsConstant != true || iteratorMin?.Value.IsConstant != true || (mainMax?.Value.IsConstant != true || iteratorMax?.Value.IsConstant != true))
              return false;
            isFindSegments = true;
            BigInteger mainMinBound = mainMin.Value.GetMinBound();
            BigInteger iteratorMinBound = iteratorMin.Value.GetMinBound();
            BigInteger mainMaxBound = mainMax.Value.GetMaxBound();
            BigInteger iteratorMaxBound = iteratorMax.Value.GetMaxBound();
            // The iterator segment starts after the main one and ends at or beyond it. For main
            // [0,10] and iterator [5,20], CheckIntersect(10, <=, 5, >=) gives 10 >= 5, so they
            // overlap.
            if (iteratorMinBound > mainMinBound && iteratorMaxBound >= mainMaxBound)
              return this.CheckIntersect(mainMaxBound, mainMax.Operator, iteratorMinBound, iteratorMin.Operator);
            // The iterator starts at or before main and ends before it, so the roles swap. In any
            // remaining case, a match needs main to contain the iterator, which for an iterator
            // that covers main means the two are equal.
            return iteratorMinBound <= mainMinBound && iteratorMaxBound < mainMaxBound ? this.CheckIntersect(iteratorMaxBound, iteratorMax.Operator, mainMinBound, mainMin.Operator) : mainMinBound <= iteratorMinBound && mainMaxBound >= iteratorMaxBound;
          });
          // Each check is marked true if any key it is filed under matched. With the example
          // above, A stays true after x even though key 0 finds no partner.
          mv.Value.ForEach(v =>
          {
            if (!resultAnalize.ContainsKey(v))
              resultAnalize.Add(v, false);
            resultAnalize[v] |= commonResult;
          });
        }
      }
      // Reports only when some segment was compared and every main check was satisfied through at
      // least one key.
      return isFindSegments && resultAnalize.All<KeyValuePair<V3092CSharpRule.ValueBox, bool>>(ra => ra.Value);
    }

    /// <summary>
    /// Turns strict bounds into inclusive integer bounds before comparing. For x &lt; 10 against x
    /// &gt; 9, this gives 9 &gt;= 10, which is false.
    /// </summary>
    private bool CheckIntersect(
      BigInteger leftRangeMax,
      SyntaxKind leftMaxBoundOperator,
      BigInteger rightRangeMin,
      SyntaxKind rightMaxBoundOperator)
    {
      if (leftMaxBoundOperator == SyntaxKind.LessThanToken)
        --leftRangeMax;
      if (rightMaxBoundOperator == SyntaxKind.GreaterThanToken)
        ++rightRangeMin;
      return leftRangeMax >= rightRangeMin;
    }

    /// <summary>
    /// Compares the first normalized check from each side by operator and by other-side expression.
    /// </summary>
    private bool Equals(
      SemanticModelAdapter model,
      KeyValuePair<ExpressionSyntax, List<V3092CSharpRule.ValueBox>> mv,
      KeyValuePair<ExpressionSyntax, List<V3092CSharpRule.ValueBox>> iv)
    {
      V3092CSharpRule.ValueBox mainNodeBox = this.GetValues(model, mv.Key, mv.Value).First<V3092CSharpRule.ValueBox>();
      V3092CSharpRule.ValueBox iteratorNodeBox = this.GetValues(model, iv.Key, iv.Value).First<V3092CSharpRule.ValueBox>();
      return mainNodeBox.Operator == iteratorNodeBox.Operator && SyntaxNodeUtils.CompareExpressions(model, mainNodeBox.Exprs, iteratorNodeBox.Exprs, SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways);
    }

    /// <summary>
    /// Picks, among &gt; and &gt;= checks, the one whose value has the smallest GetMinBound. On a
    /// tie, a &gt;= check replaces the current pick. Returns null if there is none.
    /// </summary>
    private V3092CSharpRule.ValueBox GetMin(
      SemanticModelAdapter model,
      ExpressionSyntax expression,
      List<V3092CSharpRule.ValueBox> values)
    {
      V3092CSharpRule.ValueBox result = null;
      foreach (V3092CSharpRule.ValueBox candidate in this.GetValues(model, expression, values))
      {
        if (candidate.Operator == SyntaxKind.GreaterThanToken && (result == null || candidate.Value.GetMinBound() < result.Value.GetMinBound()) || candidate.Operator == SyntaxKind.GreaterThanEqualsToken && (result == null || candidate.Value.GetMinBound() <= result.Value.GetMinBound()))
          result = candidate;
      }
      return result;
    }

    /// <summary>
    /// Picks, among &lt; and &lt;= checks, the one whose value has the largest GetMaxBound. On a
    /// tie, a &lt;= check replaces the current pick. Returns null if there is none.
    /// </summary>
    private V3092CSharpRule.ValueBox GetMax(
      SemanticModelAdapter model,
      ExpressionSyntax expression,
      List<V3092CSharpRule.ValueBox> values)
    {
      V3092CSharpRule.ValueBox result = null;
      foreach (V3092CSharpRule.ValueBox candidate in this.GetValues(model, expression, values))
      {
        if (candidate.Operator == SyntaxKind.LessThanToken && (result == null || candidate.Value.GetMaxBound() > result.Value.GetMaxBound()) || candidate.Operator == SyntaxKind.LessThanEqualsToken && (result == null || candidate.Value.GetMaxBound() >= result.Value.GetMaxBound()))
          result = candidate;
      }
      return result;
    }

    /// <summary>
    /// One if condition: its unparenthesized binary expression and the checks taken from it.
    /// </summary>
    private class NodeBox
    {
      public List<V3092CSharpRule.ValueBox> Values { get; set; } = new List<V3092CSharpRule.ValueBox>();

      public BinaryExpressionSyntax Expression { get; set; }
    }

    /// <summary>
    /// One check taken from a condition: its left operand, operator and right operand, each operand
    /// with its integer virtual value.
    /// </summary>
    private class ValueBox
    {
      public ExpressionSyntax Exprs { get; set; }

      public IntegerVirtualValue Value { get; set; }

      public SyntaxKind Operator { get; set; }

      public ExpressionSyntax RigthExprs { get; set; }

      public IntegerVirtualValue RigthValue { get; set; }

      public ValueBox()
      {
      }

      /// <summary>
      /// Used by GetValues to hold a normalized check, with the right-side fields left null.
      /// </summary>
      public ValueBox(ExpressionSyntax exprs, IntegerVirtualValue value, SyntaxKind oper)
      {
        this.Exprs = exprs;
        this.Value = value;
        this.Operator = oper;
      }
    }
  }
}
