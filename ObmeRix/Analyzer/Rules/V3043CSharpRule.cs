/*
 * Flags a loop, if or else whose body is one unbraced statement when the statement after the
 * construct is indented like that body, so it looks as if it were inside. Each visitor passes the
 * body and the construct to ApplyRuleV3043, which finds the following statement with GetNextNode
 * and applies a series of exclusions. It then compares the indentation that
 * CheckAndCollectLeadingTrivias gathers for the construct, the body and the following statement.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System.Linq;
using System.Text;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public sealed class V3043CSharpRule :
        ISingleErrorCodeRule,
        IVisitIfStatementRule,
        IVisitForStatementRule,
        IVisitWhileStatementRule,
        IVisitForEachStatementRule,
        IVisitElseClauseRule,
        IVisitForEachVariableStatementRule
    {
        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public string ErrorCode => "V3043";
        public uint Level => 1;
        public uint CWEId => 483;

        /// <summary>
        /// Passes the owning if statement as the construct, so indentation is measured from the if
        /// line; the level is lowered once more than for the other constructs.
        /// </summary>
        public void VisitElseClause(SemanticModelAdapter model, VisitInfo visitInfo, ElseClauseSyntax node, AnalysisResults results)
        {
            if (ApplyRuleV3043(model, node.Statement, node.Parent, out int lineNumber, out uint level))
            {
                SyntaxNodeUtils.DecreaseWarningLevel(ref level);
                results.AppendError(this, new[] { lineNumber }, AnalyzerResources.V3043Message, level: level);
            }
        }

        public void VisitForEachStatement(
            SemanticModelAdapter model, VisitInfo visitInfo, ForEachStatementSyntax node, AnalysisResults results)
        {
            if (ApplyRuleV3043(model, node.Statement, node, out int lineNumber, out uint level))
            {
                results.AppendError(this, new[] { lineNumber }, AnalyzerResources.V3043Message, level: level);
            }
        }

        public void VisitForEachVariableStatement(
            SemanticModelAdapter model, VisitInfo visitInfo, ForEachVariableStatementSyntax node, AnalysisResults results)
        {
            if (ApplyRuleV3043(model, node.Statement, node, out int lineNumber, out uint level))
            {
                results.AppendError(this, new[] { lineNumber }, AnalyzerResources.V3043Message, level: level);
            }
        }

        public void VisitForStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForStatementSyntax node, AnalysisResults results)
        {
            if (ApplyRuleV3043(model, node.Statement, node, out int lineNumber, out uint level))
            {
                results.AppendError(this, new[] { lineNumber }, AnalyzerResources.V3043Message, level: level);
            }
        }

        /// <summary>
        /// An if with an else is handled by VisitElseClause, since the statement after it follows
        /// the else branch, not this one.
        /// </summary>
        public void VisitIfStatement(SemanticModelAdapter model, VisitInfo visitInfo, IfStatementSyntax node, AnalysisResults results)
        {
            if (node.Else != null)
            {
                return;
            }

            if (ApplyRuleV3043(model, node.Statement, node, out int lineNumber, out uint level))
            {
                results.AppendError(this, new[] { lineNumber }, AnalyzerResources.V3043Message, level: level);
            }
        }

        public void VisitWhileStatement(SemanticModelAdapter model, VisitInfo visitInfo, WhileStatementSyntax node, AnalysisResults results)
        {
            if (ApplyRuleV3043(model, node.Statement, node, out int lineNumber, out uint level))
            {
                results.AppendError(this, new[] { lineNumber }, AnalyzerResources.V3043Message, level: level);
            }
        }

        /// <summary>
        /// Returns true with lineNumber set to the following statement's line when the layout looks
        /// misleading; condition is the whole construct, used for its start line and indent. level
        /// starts at Level and may be lowered on the way, and lineNumber stays -1 whenever the
        /// result is false.
        /// </summary>
        private bool ApplyRuleV3043(
            SemanticModelAdapter model, StatementSyntax statement, SyntaxNode condition, out int lineNumber, out uint level)
        {
            level = Level;
            lineNumber = -1;
            // Braced bodies and bodies that are a lone return, continue or break are never
            // flagged.
            if (statement is BlockSyntax || statement is ReturnStatementSyntax || statement is ContinueStatementSyntax || statement is BreakStatementSyntax)
            {
                return false;
            }

            int startLine = statement.GetLineNumber();
            int endLine = statement.GetEndingLineNumber();
            int statementSize = endLine - startLine + 1;
            if (statementSize > 5)
            {
                return false;
            }

            SyntaxNode nextNode = GetNextNode(condition);
            if (nextNode == null)
            {
                return false;
            }

            // An #if or #endif in the body or the next statement makes the layout depend on
            // conditional compilation, so the pair is not judged.
            if (
                statement.DescendantTrivia().Any(t =>
                    t.IsKind(SyntaxKind.IfDirectiveTrivia) || t.IsKind(SyntaxKind.EndIfDirectiveTrivia)) ||
                nextNode.DescendantTrivia().Any(t =>
                    t.IsKind(SyntaxKind.IfDirectiveTrivia) || t.IsKind(SyntaxKind.EndIfDirectiveTrivia)))
            {
                return false;
            }

            if (statement is GotoStatementSyntax && !(nextNode is GotoStatementSyntax))
            {
                return false;
            }

            // A return that closes the body of a method, lambda, anonymous method, operator,
            // constructor or destructor is exempt even when it lines up with the body.
            if (nextNode is ReturnStatementSyntax &&
                GetNextNode(nextNode) == null &&
                nextNode.Parent is BlockSyntax)
            {
                var parent = nextNode.Parent.Parent;
                if (
                    parent is ParenthesizedLambdaExpressionSyntax ||
                    parent is AnonymousMethodExpressionSyntax ||
                    parent is MethodDeclarationSyntax ||
                    parent is OperatorDeclarationSyntax ||
                    parent is ConstructorDeclarationSyntax ||
                    parent is DestructorDeclarationSyntax)
                {
                    return false;
                }
            }

            // An empty statement after the construct still counts, but the level goes through
            // DecreaseWarningLevel twice, and a throw body below lowers it once more.
            if (nextNode is EmptyStatementSyntax)
            {
                SyntaxNodeUtils.DecreaseWarningLevel(ref level);
                SyntaxNodeUtils.DecreaseWarningLevel(ref level);
            }

            int expressionLine = condition.GetLineNumber();
            int returnLine = nextNode.GetLineNumber();
            if (statement is ThrowStatementSyntax)
            {
                SyntaxNodeUtils.DecreaseWarningLevel(ref level);
            }

            if (expressionLine == startLine && expressionLine == returnLine)
            {
                return false;
            }

            // A body ending on the line where the next statement starts, as in b(); c(); written
            // under an if, is reported without any indentation checks.
            if (endLine == returnLine)
            {
                lineNumber = returnLine;
                return true;
            }
            // Otherwise the next statement must start on the line right after the body ends.
            if (endLine != returnLine - 1)
            {
                return false;
            }

            // Indentation is read only from whitespace on each node's start line; other trivia
            // there, such as a comment, ends the check, though the construct may carry multi-line
            // comments.
            if (!CheckAndCollectLeadingTrivias(condition, out string expressionString, true))
            {
                return false;
            }
            if (!CheckAndCollectLeadingTrivias(statement, out string statementString))
            {
                return false;
            }
            if (!CheckAndCollectLeadingTrivias(nextNode, out string returnString))
            {
                return false;
            }

            bool expressionHasTab = expressionString.Contains('\t');
            bool expressionHasSpace = expressionString.Contains(' ');
            bool statementHasTab = statementString.Contains('\t');
            bool statementHasSpace = statementString.Contains(' ');
            bool returnHasTab = returnString.Contains('\t');
            bool returnHasSpace = returnString.Contains(' ');

            // Any tab in one of the three indents combined with any space in one of them, the same
            // one included, stops the check, so lengths are compared only when all three use one
            // kind of character.
            if (
                expressionHasTab && expressionHasSpace ||
                expressionHasTab && statementHasSpace ||
                expressionHasTab && returnHasSpace ||
                statementHasTab && expressionHasSpace ||
                statementHasTab && statementHasSpace ||
                statementHasTab && returnHasSpace ||
                returnHasTab && expressionHasSpace ||
                returnHasTab && statementHasSpace ||
                returnHasTab && returnHasSpace)
                return false;

            // Body and next statement must both be indented deeper than the construct; a next
            // statement at the construct's own depth is clearly outside it.
            if (
                expressionString.Length >= statementString.Length ||
                expressionString.Length >= returnString.Length)
                return false;

            // Equal depths make the next statement look like part of the body: construct at 4
            // spaces, body at 8 and next statement at 8 is reported, while a next statement at 12
            // is not.
            if (statementString.Length == returnString.Length)
            {
                lineNumber = returnLine;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the statement that follows currentNode in its enclosing statement list, or null
        /// when it is last there or has no parent.
        /// </summary>
        private SyntaxNode GetNextNode(SyntaxNode currentNode)
        {
            SyntaxNode immediateParent = currentNode;
            SyntaxNode parent = currentNode.Parent;
            if (parent == null)
            {
                return null;
            }

            // Climbs past every parent that is not a block or switch section, or has at most one
            // child node, or stops at the root. For an if that is the unbraced body of a while
            // inside a block, this ends at the block with immediateParent on the while.
            while (parent.Parent != null &&
                (parent.ChildNodes()?.Count() <= 1 ||
                !(parent is BlockSyntax || parent is SwitchSectionSyntax)))
            {
                immediateParent = parent;
                parent = parent.Parent;
            }

            return
                parent
                    .ChildNodes()
                    .SkipWhile(child => child != immediateParent)
                    .Skip(1)
                    .FirstOrDefault();
        }

        /// <summary>
        /// Returns false, leaving leadingString null, when the node's start line holds leading
        /// trivia other than whitespace, or multi-line comments if allowComments is set; otherwise
        /// it concatenates that trivia.
        /// </summary>
        private bool CheckAndCollectLeadingTrivias(SyntaxNode node, out string leadingString, bool allowComments = false)
        {
            leadingString = null;
            int startLine = node.GetLineNumber();

            // Only trivia starting and ending on the start line counts, so comments and line
            // breaks on earlier lines are ignored.
            var startLineTrivias = node.GetLeadingTrivia().Where(t => t.GetLineNumber() == startLine && t.GetEndingLineNumber() == startLine);
            if (startLineTrivias.Any(t => !t.IsKind(SyntaxKind.WhitespaceTrivia) && !(allowComments && t.IsKind(SyntaxKind.MultiLineCommentTrivia))))
                return false;

            leadingString = string.Empty;
            StringBuilder sb = new StringBuilder();
            foreach (SyntaxTrivia trivia in startLineTrivias)
            {
                sb.Append(trivia.ToFullString());
            }
            leadingString = sb.ToString();
            return true;
        }
    }
}
