/*
 * Reports an if statement whose body statement is laid out in a misleading way, judged from the
 * line breaks around the body and its indentation. VisitIfStatement passes the body to
 * NeedAppendError, which compares the body's indentation with that of the if, or of the else
 * clause for an else-if. The report marks both the body and the if. It uses a separate message
 * when the body is itself an if.
 */
using System.Collections.Generic;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3183CSharpRule 
        : ISingleErrorCodeRule
        , IVisitIfStatementRule
    {
        public string ErrorCode => "V3183";

        public uint Level => 2;

        public uint CWEId => 670;

        public AnalyzerType AnalyzerType => AnalyzerType.CSharp;

        public void VisitIfStatement(SemanticModelAdapter model, VisitInfo visitInfo, IfStatementSyntax node, AnalysisResults results)
        {
            if (NeedAppendError(node.Statement))
            {
                results.AppendError(this,
                    nodes: new List<SyntaxNode>()
                    {
                        node.Statement,
                        node
                    }, 
                    message: node.Statement is IfStatementSyntax ? AnalyzerResources.V3183MessageIf : AnalyzerResources.V3183Message
                );
            }
        }

        private bool NeedAppendError(SyntaxNode node)
        {
            // Zero means no report. More than two always means a report. One or two leads on to
            // the indentation check.
            var endOfLineTriviaCount = node.GetEndOfLineTriviaCount();
            if (endOfLineTriviaCount == 0)
                return false;

            if (endOfLineTriviaCount > 2)
                return true;

            // The body's parent is the if statement. For an else-if, the else clause is the line
            // that sets the expected indentation.
            var previousNode = node.Parent.Parent is ElseClauseSyntax ? node.Parent.Parent : node.Parent;
            if (!IsShiftIncreased(previousNode, node))
            {
                // When the indentation is not deeper, only a nested if body is reported. Any other
                // statement gives false.
                if (node is IfStatementSyntax)
                    return true;
            }

            return false;
        }

        private int GetWhiteSpaceShift(SyntaxNode node)
        {
            // A tab counts as four columns, so one tab and two spaces give 6. When the counts
            // cannot be read the shift is 0.
            if (!node.TryGetTabsAndWSCount(out var numberOfTabs, out var numberOfWhiteSpaces))
                return 0;

            return numberOfWhiteSpaces + numberOfTabs * 4;
        }

        private bool IsShiftIncreased(SyntaxNode previousNode, SyntaxNode currentNode)
        {
            return GetWhiteSpaceShift(previousNode) < GetWhiteSpaceShift(currentNode);
        }
    }
}
