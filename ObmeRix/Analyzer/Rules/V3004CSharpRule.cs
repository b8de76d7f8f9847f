using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    using CommonTypes;

    public class V3004CSharpRule : ISingleErrorCodeRule, IVisitIfStatementRule
    {
        public const string errorCode = "V3004";
        private const uint defaultLevel = (uint)WarningLevel.High;
        /// <summary>
        /// Mutable severity behind Level; it is reset to High on every visit and only lowered
        /// inside ApplyRuleV3004.
        /// </summary>
        private uint level = (uint)WarningLevel.High;

        #region diagnostic info
        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public string ErrorCode => errorCode;
        public uint Level => level;
        public uint CWEId => 691;
        #endregion

        public void VisitIfStatement(SemanticModelAdapter model, VisitInfo visitInfo, IfStatementSyntax node, AnalysisResults results)
        {
            // Reset first, because the previous if may have left the level lowered.
            level = (uint)WarningLevel.High;

            if (ApplyRuleV3004(node))
            {
                results.AppendError(this, new List<SyntaxNode>() { node, node.Else },
                                    AnalyzerResources.V3004Message, "");
            }
        }

        private bool ApplyRuleV3004(IfStatementSyntax node)
        {
            // Without an else there is nothing to compare.
            if (node.Else == null)
            {
                return false;
            }

            var ifBlock = node.Statement;
            var elseBlock = node.Else.Statement;

            if (ifBlock.IsTerminal() && elseBlock.IsTerminal())
            {
                return false;
            }

            // Compares the full subtrees of both branches, ignoring trivia such as whitespace and
            // comments.
            if (!SyntaxFactory.AreEquivalent(ifBlock, elseBlock))
            {
                return false;
            }

            // The search covers the whole if, including its condition.
            if (node.DescendantNodes()
                    .Any(syntaxNode => syntaxNode is InterpolatedStringExpressionSyntax))
            {
                return false;
            }

            // Branches that look the same here may differ under other preprocessor symbols.
            if (node.DescendantTrivia().Any(tr => tr.Kind() == SyntaxKind.IfDirectiveTrivia ||
                                                  tr.Kind() == SyntaxKind.EndIfDirectiveTrivia))
            {
                return false;
            }

            // Applies when this if is the else-if of an outer if and ends in a final else that is
            // not another if, e.g. if (a) X else if (b) Y else Y.
            if (!(elseBlock is IfStatementSyntax) && node.Parent is ElseClauseSyntax
                && node.Parent.Parent is IfStatementSyntax if_node)
            {
                // When the outer if is itself an else branch, the chain has three or more links
                // and nothing is reported.
                if (if_node.Parent is ElseClauseSyntax)
                {
                    return false;
                }

                // A two-link chain is still reported, but at Low.
                level = (uint)WarningLevel.Low;
            }

            var ifBlockHasTodoComment = ContainsCommentInTrivia(ifBlock.DescendantTrivia(), "todo ") ||
                                        ContainsCommentInTrivia(ifBlock.DescendantTrivia(), "todo:");

            var elseBlockHasTodoComment = ContainsCommentInTrivia(elseBlock.DescendantTrivia(), "todo ") ||
                                          ContainsCommentInTrivia(elseBlock.DescendantTrivia(), "todo:");

            if (elseBlockHasTodoComment != ifBlockHasTodoComment)
            {
                SyntaxNodeUtils.DecreaseWarningLevel(ref level);
            }

            return true;
        }

        /// <summary>
        /// True when any single-line or block comment, lowercased, contains str.
        /// </summary>
        private bool ContainsCommentInTrivia(IEnumerable<SyntaxTrivia> trivias, string str) =>
            trivias.Where(tr => tr.Kind() == SyntaxKind.SingleLineCommentTrivia ||
                                tr.Kind() == SyntaxKind.MultiLineCommentTrivia)
                   .Select(comment => comment.ToString())
                   .Any(p => p.ToLower().Contains(str));
    }
}
