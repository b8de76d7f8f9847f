/*
 * Flags a loop, if or else whose single-statement body sits on the same line as its header when a
 * block starts on the very next line. That layout is the block-delimitation mistake of CWE 483.
 * Each visitor passes the node, the header's line, the body and a message to DetectRule.
 * DetectRule uses GetNextNode to find the sibling that follows the node in its parent.
 */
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
    public class V3172CSharpRule
        : ISingleErrorCodeRule,
        IVisitForEachStatementRule,
        IVisitForEachVariableStatementRule,
        IVisitForStatementRule,
        IVisitWhileStatementRule,
        IVisitIfStatementRule
    {
        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public string ErrorCode => "V3172";
        public uint Level => 1;
        public uint CWEId => 483;

        public void VisitForEachStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForEachStatementSyntax node, AnalysisResults results)
        {
            DetectRule(node, node.GetLineNumber(), node.Statement, results, AnalyzerResources.V3172MessageForEach);
        }

        public void VisitForEachVariableStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForEachVariableStatementSyntax node, AnalysisResults results)
        {
            DetectRule(node, node.GetLineNumber(), node.Statement, results, AnalyzerResources.V3172MessageForEach);
        }

        public void VisitForStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForStatementSyntax node, AnalysisResults results)
        {
            DetectRule(node, node.GetLineNumber(), node.Statement, results, AnalyzerResources.V3172MessageFor);
        }

        public void VisitWhileStatement(SemanticModelAdapter model, VisitInfo visitInfo, WhileStatementSyntax node, AnalysisResults results)
        {
            DetectRule(node, node.GetLineNumber(), node.Statement, results, AnalyzerResources.V3172MessageWhile);
        }

        /// <summary>
        /// When an else exists, only the else body and the else line are checked and the message
        /// mentions else; the if's own body is not examined then.
        /// </summary>
        public void VisitIfStatement(SemanticModelAdapter model, VisitInfo visitInfo, IfStatementSyntax node, AnalysisResults results)
        {
            (StatementSyntax statement, int nodeLineNumber) = (node.Else != null)
                ? (node.Else.Statement, node.Else.GetLineNumber())
                : (node.Statement, node.GetLineNumber());

            DetectRule(node, nodeLineNumber, statement, results, (node.Else == null) ? AnalyzerResources.V3172MessageIf : AnalyzerResources.V3172MessageElse);
        }

        private void DetectRule(CSharpSyntaxNode node, int nodeLineNumber, StatementSyntax statement, AnalysisResults results, string message)
        {
            // The body must begin on the header's line, as in `while (c) i++;`. A body on a later
            // line is not reported.
            if (nodeLineNumber != statement.GetLineNumber())
                return;

            // A lone `;` body and a braced body both fall outside this rule.
            if (statement is EmptyStatementSyntax)
                return;

            if (statement is BlockSyntax)
                return;

            var nextNode = GetNextNode(node);
            if ((nextNode != null) && nextNode.IsKind(SyntaxKind.Block)
                && nextNode.GetLineNumber() - nodeLineNumber == 1)
            {
                results.AppendError(this, statement, message);
            }
        }

        /// <summary>
        /// Returns the child of the node's parent that comes right after the node. It returns null
        /// when the node has no parent or is its parent's last child.
        /// </summary>
        private SyntaxNode GetNextNode(SyntaxNode node)
        {
            if (node.Parent == null)
                return null;

            var found = false;
            foreach (var child in node.Parent.ChildNodes())
            {
                if (found)
                    return child;

                found = (child == node);
            }

            return null;
        }
    }
}
