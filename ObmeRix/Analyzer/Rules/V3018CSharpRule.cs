/*
 * Flags an if statement that starts on the same line where the block body of the preceding if, or
 * of the last if in its else-if chain, closes (as in `} if (b) {`), unless that block ends with a
 * return. VisitIfStatement runs the syntax-only check in ApplyRuleV3018 and appends one error per
 * match. DescendToLowerNode lets the check see through labels, loops and if bodies wrapped around
 * the earlier if.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Linq;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Rules.Base;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    #region metadata
    /// <summary>
    /// V3018 code representation.
    /// </summary>
    public partial class V3018CSharpRule : ISingleErrorCodeRule, IRule, IRuleInfo, IVisitIfStatementRule
    {
        public const string errorCode = "V3018";
        private const uint defaultLevel = 2;

        private uint level = defaultLevel;
        public EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType AnalyzerType => EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.General;
        public string ErrorCode => errorCode;
        public uint Level => level;
        public uint CWEId => 670;
    }
    #endregion

    #region diagnosis
    public partial class V3018CSharpRule
    {
        public void VisitIfStatement(SemanticModelAdapter model, VisitInfo visitInfo, IfStatementSyntax node, AnalysisResults results)
        {
            if (ApplyRuleV3018(node) == false)
                return;

            results.AppendError(this, node, AnalyzerResources.V3018Message);
        }

        private bool ApplyRuleV3018(IfStatementSyntax node)
        {
            // Without an enclosing Block or SwitchSection there is no statement list to search for
            // a predecessor, so nothing is reported.
            SyntaxNode blockOrSection = node.UpToKind(SyntaxKind.Block, SyntaxKind.SwitchSection);
            if (blockOrSection == null)
                return false;

            SyntaxList<StatementSyntax> statements;
            if (blockOrSection.IsKind(SyntaxKind.Block))
                statements = (blockOrSection as BlockSyntax).Statements;
            else if (blockOrSection.IsKind(SyntaxKind.SwitchSection))
                statements = (blockOrSection as SwitchSectionSyntax).Statements;
            else
                return false;

            var ifIndex = statements.IndexOf(node);

            // An index of 0 means there is no earlier sibling. A negative index means the node is
            // not a direct member of that list. Both cases are skipped.
            if (ifIndex <= 0)
                return false;

            // For a previous sibling `for (...) if (a) { }`, descent ends at the block, whose
            // parent is `if (a)`, the candidate.
            var descendedIfNode = DescendToLowerNode(statements.ElementAt(ifIndex - 1))?.Parent as IfStatementSyntax;

            if (descendedIfNode == null || descendedIfNode.GetLineNumber() == node.GetLineNumber())
                return false;

            // Only the last if of an else-if chain closes right before the next statement. A plain
            // else stops the walk.
            while (descendedIfNode.Else != null && descendedIfNode.Else.Statement.IsKind(SyntaxKind.IfStatement))
            {
                descendedIfNode = (IfStatementSyntax)descendedIfNode.Else.Statement;
            }

            var descendedBlock = (DescendToLowerNode(descendedIfNode)?.Parent as IfStatementSyntax)?.Statement as BlockSyntax;

            // A non-block body makes descendedBlock null, so the comparison fails. Example: `if
            // (a) {`, then `x();`, then `} if (b) { }` puts the brace and node on the same line,
            // so the check continues.
            if (descendedBlock?.CloseBraceToken.GetLineNumber() != node.GetLineNumber())
                return false;

            // Blocks ending in return are not reported, since then the following if runs only when
            // the earlier condition was false, as with else if.
            if (descendedBlock.Statements.Count > 0)
            {
                if (descendedBlock.Statements.Last().IsKind(SyntaxKind.ReturnStatement))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the node unless it is a labeled, for, foreach, while or if statement. In those
        /// cases it recurses into the body, never into an else. A null body yields null.
        /// </summary>
        private SyntaxNode DescendToLowerNode(SyntaxNode node)
        {
            if (node == null)
                return null;

            SyntaxNode result = node;

            if (node.IsKind(SyntaxKind.LabeledStatement))
                result = DescendToLowerNode((node as LabeledStatementSyntax)?.Statement);
            else if (node.IsKind(SyntaxKind.ForStatement))
                result = DescendToLowerNode((node as ForStatementSyntax)?.Statement);
            else if (node.IsKind(SyntaxKind.ForEachStatement) || node.IsKind(SyntaxKind.ForEachVariableStatement))
                result = DescendToLowerNode((node as CommonForEachStatementSyntax)?.Statement);
            else if (node.IsKind(SyntaxKind.WhileStatement))
                result = DescendToLowerNode((node as WhileStatementSyntax)?.Statement);
            else if (node.IsKind(SyntaxKind.IfStatement))
                result = DescendToLowerNode((node as IfStatementSyntax)?.Statement);

            return result;
        }

    }
    #endregion
}
