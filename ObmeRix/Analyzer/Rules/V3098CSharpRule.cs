/*
 * Reports a do-while loop whose condition is the constant false and whose body contains a continue
 * belonging to that loop. Since continue jumps to the false condition, it ends the loop.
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

namespace BelraVex.ObmeRix.Analyzer.Rules
{
  public class V3098CSharpRule : ISingleErrorCodeRule, IVisitDoStatementRule
  {
    public const string errorCode = "V3098";

    public AnalyzerType AnalyzerType => AnalyzerType.General;

    public string ErrorCode => errorCode;

    public uint Level => 1;

    public uint CWEId => 670;

    public void VisitDoStatement(
      SemanticModelAdapter model,
      VisitInfo visitInfo,
      DoStatementSyntax node,
      AnalysisResults results)
    {
      Optional<object> constantValue = model.GetConstantValue(node.Condition);
      // Compares the constant's text with the text of false, so any other constant, or a
      // non-constant condition, is ignored.
      if (!constantValue.HasValue || constantValue.Value.ToString() != false.ToString())
        return;
      // Does not descend into nested for, foreach, do or while statements, because a continue
      // inside them belongs to the inner loop.
      SyntaxNode syntaxNode = node.Statement.DescendantNodesAndSelf(a =>
        !(a is CommonForEachStatementSyntax) && !(a is ForStatementSyntax) && !(a is DoStatementSyntax) && !(a is WhileStatementSyntax), false).FirstOrDefault<SyntaxNode>(a => a.IsKind(SyntaxKind.ContinueStatement));
      if (syntaxNode == null)
        return;
      // Points at both the first continue found and the loop condition.
      results.AppendError(this, new int[2]
      {
        syntaxNode.GetLineNumber(),
        node.Condition.GetLineNumber()
      }, AnalyzerResources.V3098Message, "", new uint?(), new uint?(), "");
    }
  }
}
