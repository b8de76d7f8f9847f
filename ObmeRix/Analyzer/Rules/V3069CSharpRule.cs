/*
 * Flags an if statement that has no else and whose single, non-block statement starts on a later
 * line at the same indentation as the if, with a comment in between that looks like code.
 * ApplyRuleV3069 rejects candidates in a fixed order: cheap syntax checks, preprocessor
 * directives, indentation, line distance and finally the comment text. VisitIfStatement appends an
 * error on the if when every check passes.
 */
using System;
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
  public class V3069CSharpRule: ISingleErrorCodeRule, IVisitIfStatementRule
  {
    public const string errorCode = "V3069";

    private const uint defaultLevel = 1;
    private uint level = defaultLevel;
    private const int MaxCommentSize = 100;

    public string ErrorCode { get { return errorCode; } }
    public uint Level { get { return level; } }

    public AnalyzerType AnalyzerType { get { return AnalyzerType.General; } }

    public uint CWEId { get { return 670; } }

    public void VisitIfStatement(SemanticModelAdapter model, VisitInfo visitInfo, IfStatementSyntax node,
      AnalysisResults results)
    {
      if (ApplyRuleV3069(model, node))
        results.AppendError(this, node, AnalyzerResources.V3069Message);
    }

    #region Implementation code...
    /// <summary>
    /// Characters taken as a sign that a comment holds code; any one of them in any comment is
    /// enough.
    /// </summary>
    readonly static char[] CodeFragments = new [] { '{', '=', ';', '(' };
    private bool ApplyRuleV3069(SemanticModelAdapter model, IfStatementSyntax node)
    {
      if (!node.Statement.HasLeadingTrivia)
        return false;
      if (node.Else != null)
        return false;
      if (node.Statement.IsKind(SyntaxKind.Block))
        return false;

      // Any #if, #else, #elif or #endif in the if statement's trivia rejects it; only the trivia
      // in front of the if itself is excluded.
      if (node.DescendantTrivia().Except(node.GetLeadingTrivia()).Any(p =>
          p.IsKind(SyntaxKind.IfDirectiveTrivia) ||
          p.IsKind(SyntaxKind.EndIfDirectiveTrivia) ||
          p.IsKind(SyntaxKind.ElseDirectiveTrivia) ||
          p.IsKind(SyntaxKind.ElifDirectiveTrivia)))
      {
        return false;
      }

      int tabs, WS, tabs1, WS1;
      if (!node.TryGetTabsAndWSCount(out tabs, out WS))
        return false;
      if (!node.Statement.TryGetTabsAndWSCount(out tabs1, out WS1))
        return false;
      // Both the if and its statement must start with the same count of tabs and the same count of
      // spaces.
      if (tabs != tabs1 || WS != WS1)
        return false;

      var conditionLine = node.GetLineNumber();
      var statementLine = node.Statement.GetLineNumber();
      if (conditionLine == statementLine ||
          conditionLine == statementLine - 1 ||
          statementLine - conditionLine > MaxCommentSize)
        return false;

      // Only comment trivia directly before the statement is read, and whitespace and newlines are
      // left out. E.g. '// x = 1;' matches through '=' and ';'.
      var commentText = node.Statement.GetLeadingTrivia()
        .Where(p => p.IsKind(SyntaxKind.SingleLineCommentTrivia) ||
                    p.IsKind(SyntaxKind.MultiLineCommentTrivia) ||
                    p.IsKind(SyntaxKind.SingleLineDocumentationCommentTrivia) ||
                    p.IsKind(SyntaxKind.MultiLineDocumentationCommentTrivia))
        .Select(p => p.ToString())
        .ToArray();

      return CodeFragments.Any(p => commentText.Any(s => s.Contains(p)));
    }

    #endregion
  }
}
