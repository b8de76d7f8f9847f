/*
 * Reports a chained assignment such as 'a = b = c' when the inner assignment starts on a later
 * line than the outer target, both in assignment statements and in local variable initializers.
 * Each visitor first runs DetectRule to test the lines, then a series of suppression checks, and
 * calls AppendError only if none of them returns true. The suppressions skip nested assignments,
 * initializers indented deeper than their declaration, chains that spread over three or more
 * lines, an '=' placed off the target's line, and code where neighbouring statements repeat the
 * pattern.
 */
using System;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.CSharp;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <remarks>Diagnostic message example: <para>V3173. The expression of the form 'a = b = c' is suspicious. Its behavior in C# differs from its behavior in C/C++.</para></remarks>
    public class V3173CSharpRule : ISingleErrorCodeRule,
        IVisitAssignmentExpressionRule,
        IVisitVariableDeclaratorRule
    {
        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public string ErrorCode => "V3173";
        public uint Level => 2;
        public uint CWEId => 0;

        public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
        {
            if (!DetectRule(node.Right, GetLeftLineNumber(node)))
                return;

            // If any of these checks returns true, the line break is treated as deliberate layout
            // and nothing is reported.
            if (AlreadyInAssignment(node) || HasShift(node.Left, node.Right) || HasMoreAssignments(node) || EqualsTokenOnNextLine(node) || HasMoreIssuesBeforeOrAfter(node))
                return;

            AppendError(results, node, node.Left.GetTokenName()?.ValueText);
        }

        public void VisitVariableDeclarator(SemanticModelAdapter model, VisitInfo visitInfo, VariableDeclaratorSyntax node, AnalysisResults results)
        {
            // A declarator without an initializer cannot form a chain; otherwise the declarator's
            // own line is used as the target's line.
            if (node.Initializer == null || !DetectRule(node.Initializer.Value, node.GetLineNumber()))
                return;

            // Field declarators are never reported; Initializer is known to be non-null at this
            // point, which HasShift(VariableDeclaratorSyntax) relies on.
            if (HasShift(node) || IsFieldDeclaration(node) || HasMoreAssignments(node) || EqualsTokenOnNextLine(node) || HasMoreIssuesBeforeOrAfter(node))
                return;

            AppendError(results, node, node.Identifier.ValueText);
        }

        /// <summary>
        /// Returns true only when right is an assignment that starts at least one line after
        /// leftLineNumber; a right side on the same line or an earlier line returns false.
        /// </summary>
        private bool DetectRule(ExpressionSyntax right, int leftLineNumber)
        {
            if (!(right is AssignmentExpressionSyntax))
                return false;

            var rightLineNumber = right.GetLineNumber();

            if (rightLineNumber - leftLineNumber < 1)
                return false;

            return true;
        }

        private bool IsFieldDeclaration(CSharpSyntaxNode node)
        {
            if (node.Parent?.IsKind(SyntaxKind.VariableDeclaration) == true &&
                node.Parent.Parent?.IsKind(SyntaxKind.FieldDeclaration) == true)
                return true;

            return false;
        }

        /// <summary>
        /// For a member access target, the line of its final name is used, so with 'obj' on one
        /// line and '.Prop = ...' on the next, the comparison starts from '.Prop'.
        /// </summary>
        private int GetLeftLineNumber(AssignmentExpressionSyntax node)
        {
            if (!(node.Left is MemberAccessExpressionSyntax leftMemberAccess))
                return node.GetLineNumber();

            return leftMemberAccess.Name.GetLineNumber();
        }

        /// <summary>
        /// Only the outermost assignment of a chain is reported; the inner 'b = c' of 'a = b = c'
        /// has an assignment as its parent.
        /// </summary>
        private bool AlreadyInAssignment(AssignmentExpressionSyntax node)
        {
            if (node.Parent is AssignmentExpressionSyntax)
                return true;

            return false;
        }

        private bool HasMoreAssignments(AssignmentExpressionSyntax node)
        {
            return HasMoreAssignmentsCommon(node.Right);
        }

        private bool HasMoreAssignments(VariableDeclaratorSyntax node)
        {
            return (node.Initializer != null) && HasMoreAssignmentsCommon(node.Initializer.Value);
        }

        /// <summary>
        /// Takes the inner assignment of a chain and returns true when that assignment's own right
        /// side starts on another line, as in 'a =', 'b =', 'c;' written on three lines.
        /// </summary>
        private bool HasMoreAssignmentsCommon(ExpressionSyntax right)
        {
            if (!(right is AssignmentExpressionSyntax rightAssign))
                return false;

            var lineNumber = rightAssign.GetLineNumber();
            var moreLineNumber = rightAssign.Right.GetLineNumber();
            if (lineNumber == moreLineNumber)
                return false;

            return true;

        }

        /// <summary>
        /// Suppresses the report when the pattern repeats nearby: in the previous or the next
        /// statement of the same block, or as the single statement of both the then-block and the
        /// else-block of the if that owns this block.
        /// </summary>
        private bool HasMoreIssuesBeforeOrAfter(SyntaxNode node)
        {
            StatementSyntax parentStatement;
            BlockSyntax parentBlock;

            if (node is AssignmentExpressionSyntax)
            {
                // An assignment sits directly inside its expression statement, while a declarator
                // sits two levels below its local declaration statement.
                parentStatement = node.Parent as StatementSyntax;
                parentBlock = parentStatement?.Parent as BlockSyntax;
            }
            else
            {
                parentStatement = node.Parent?.Parent as StatementSyntax;
                parentBlock = parentStatement?.Parent as BlockSyntax;
            }


            // A statement that is not inside a block has no neighbours to compare, so the report
            // stands.
            if (parentBlock == null)
                return false;

            var statements = parentBlock.Statements;
            var index = statements.IndexOf(parentStatement);

            if (index > 0 && СheckRule(statements[index - 1]))
                return true;

            if (index < statements.Count - 1 && СheckRule(statements[index + 1]))
                return true;

            // A then-block is the direct child of the if; an else-block sits under an ElseClause,
            // which is why a second Parent step is needed.
            var parentIf = (parentBlock.Parent as IfStatementSyntax) ?? (parentBlock.Parent.Parent as IfStatementSyntax);

            if (parentIf == null)
                return false;

            var ifCond = false;
            var elseCod = false;

            if (parentIf.Statement is BlockSyntax condBlock)
            {
                statements = condBlock.Statements;

                if (statements.Count == 1 && СheckRule(statements[0]))
                    ifCond = true;
            }

            if (parentIf.Else?.Statement is BlockSyntax elseBlock)
            {
                statements = elseBlock.Statements;

                if (statements.Count == 1 && СheckRule(statements[0]))
                    elseCod = true;
            }

            // Both branches must match; a match in only one branch still allows the report.
            if (ifCond && elseCod)
                return true;

            return false;
        }

        /// <summary>
        /// Applies DetectRule to a neighbouring statement, using either the assignment of an
        /// expression statement or any initializer in a local declaration.
        /// </summary>
        private bool СheckRule(StatementSyntax parentStatement)
        {
            if (parentStatement is ExpressionStatementSyntax expressionParentStatement)
            {
                if (expressionParentStatement.Expression is AssignmentExpressionSyntax parentExpression)
                    return DetectRule(parentExpression.Right, GetLeftLineNumber(parentExpression));
            }
            else if (parentStatement is LocalDeclarationStatementSyntax declarationParentStatement)
            {
                foreach (var item in declarationParentStatement.Declaration.Variables)
                    if (item.Initializer != null && DetectRule(item.Initializer.Value, item.GetLineNumber()))
                        return true;
            }

            return false;
        }

        /// <summary>
        /// Gives the indentation in columns, counting each tab as four; e.g. two tabs and three
        /// spaces give 11. Returns 0 when TryGetTabsAndWSCount fails.
        /// </summary>
        private int GetWhiteSpaceShift(CSharpSyntaxNode node)
        {
            if (!node.TryGetTabsAndWSCount(out var tabsCount, out var whitespaceCount))
                return 0;

            return whitespaceCount + (tabsCount * 4);
        }

        private bool HasShift(VariableDeclaratorSyntax node)
        {
            if (node.Parent is VariableDeclarationSyntax declaration)
                return HasShift(declaration, node.Initializer.Value);

            return false;
        }

        /// <summary>
        /// True when the right node is indented deeper than the left one, which is read as an
        /// intended continuation line.
        /// </summary>
        private bool HasShift(CSharpSyntaxNode leftNode, CSharpSyntaxNode rightNode)
        {
            return (GetWhiteSpaceShift(leftNode) < GetWhiteSpaceShift(rightNode));
        }

        /// <summary>
        /// True when the '=' is on a different line from where the target starts.
        /// </summary>
        private bool EqualsTokenOnNextLine(AssignmentExpressionSyntax node)
        {
            return node.Left.GetLineNumber() != node.OperatorToken.GetLineNumber();
        }

        private bool EqualsTokenOnNextLine(VariableDeclaratorSyntax node)
        {
            return node.Initializer?.EqualsToken.GetLineNumber() != node.Identifier.GetLineNumber();
        }

        /// <summary>
        /// The verbose message names the target when one is known; if identifierName is null, the
        /// short message is used for both texts.
        /// </summary>
        private void AppendError(AnalysisResults results, SyntaxNode node, string identifierName)
        {
            results.AppendError(
                ruleInfo: this,
                node: node,
                message: AnalyzerResources.V3173Message,
                verboseMessage: identifierName == null ?
                    AnalyzerResources.V3173Message :
                    string.Format(AnalyzerResources.V3173MessageVerbose, identifierName),
                verboseMessageTemplate: AnalyzerResources.V3173MessageVerbose);
        }
    }
}
