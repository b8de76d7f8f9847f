/*
 * Flags loops whose body block holds a top-level return, throw, break, continue or goto, unless
 * one of several exclusions applies. Each of the five visitor methods sends its loop to
 * ApplyRuleV3020, which resets level and calls ApplyRuleV3020Impl. If ApplyRuleV3020Impl accepts
 * the loop, it stores the jump statement and its keyword in errNode through GetErrNodePair, and
 * ApplyRuleV3020 then reports that pair. The level and errNode fields are shared state between
 * these two steps on each visit. IsInComments and TransformString look for marker phrases in
 * comments, and IsGotoWithLabel and IsGotoWithCase detect gotos whose target lies inside the body.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3020CSharpRule : ISingleErrorCodeRule,
                                    IVisitForEachStatementRule,
                                    IVisitWhileStatementRule,
                                    IVisitDoStatementRule,
                                    IVisitForStatementRule,
                                    IVisitForEachVariableStatementRule
    {
        public const string errorCode = "V3020";

        /**
         * Warning level for a current rule.
         */
        private uint level = defaultLevel;

        private const uint defaultLevel = 1;
        /// <summary>
        /// Written through GetErrNodePair only when ApplyRuleV3020Impl returns true, and read
        /// straight after by ApplyRuleV3020. The key is the jump statement and the value is its
        /// keyword text, which becomes the message argument.
        /// </summary>
        private KeyValuePair<SyntaxNode, string> errNode;
        private const uint maxLinesBetweenNodes = 30;

        /// <summary>
        /// Selects which comment trivia IsInComments searches; AllComments matches both single-line
        /// and multi-line comments.
        /// </summary>
        private enum CommentType : ushort
        {
            SingleLineComment = 8541,
            MultiLineComment,
            AllComments
        }

        /**
         * Comments in body of loop stating that it is not an error
         **/
        private string[] excCommentsAfterBreak = new string[] { 
            "assume only one match", 
            "this isn't really a loop",
            "Assume there can be only one match"
        };
        /// <summary>
        /// Phrases looked for in the last single-line comment before a while keyword; a match
        /// suppresses the warning for that while loop.
        /// </summary>
        private string[] excCommentsBeforeWhile = new string[] {
            "artificial while",
            "kuenstliches while"
        };

        #region public members
        //Required members

        public AnalyzerType AnalyzerType
        {
            get { return AnalyzerType.General; }
        }

        // provide warning's code
        public string ErrorCode { get { return errorCode; } }

        // level of warning for this diagnostic
        public uint Level { get { return level; } }

        public uint CWEId => 670;

        /// <summary>
        /// The five visitor methods ignore visitInfo and share one path, differing only in the loop
        /// node type they receive.
        /// </summary>
        public void VisitForEachStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForEachStatementSyntax node, AnalysisResults results)
        {
            ApplyRuleV3020(model, node, results);
        }

        public void VisitForEachVariableStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForEachVariableStatementSyntax node, AnalysisResults results)
        {
            ApplyRuleV3020(model, node, results);
        }

        public void VisitWhileStatement(SemanticModelAdapter model, VisitInfo visitInfo, WhileStatementSyntax node, AnalysisResults results)
        {
            ApplyRuleV3020(model, node, results);
        }

        public void VisitDoStatement(SemanticModelAdapter model, VisitInfo visitInfo, DoStatementSyntax node, AnalysisResults results)
        {
            ApplyRuleV3020(model, node, results);
        }

        public void VisitForStatement(SemanticModelAdapter model, VisitInfo visitInfo, ForStatementSyntax node, AnalysisResults results)
        {
            ApplyRuleV3020(model, node, results);
        }

        #endregion

        #region private & internal methods

        private void ApplyRuleV3020(SemanticModelAdapter model, StatementSyntax node, AnalysisResults results)
        {
            // Reset on every visit because ApplyRuleV3020Impl may lower level for foreach and
            // endless for loops, and the field would otherwise carry a lowered level into the next
            // loop.
            level = defaultLevel;
            if (ApplyRuleV3020Impl(model, node))
            {
                if (errNode.Key.GetLineNumber() - node.GetLineNumber() > 30)
                {
                    results.AppendError(this, new List<SyntaxNode>() { errNode.Key, node },
                        String.Format(AnalyzerResources.V3020Message, errNode.Value));
                }
                else
                {
                    results.AppendError(this, errNode.Key,
                        String.Format(AnalyzerResources.V3020Message, errNode.Value));
                }
            }
        }

        /// <summary>
        /// Returns true when the loop should be reported, having set errNode and possibly lowered
        /// level. The checks run in order, and each exclusion returns false early.
        /// </summary>
        private bool ApplyRuleV3020Impl(SemanticModelAdapter model, StatementSyntax statement)
        {
            BlockSyntax statementsBlock;
            int returnIndex, throwIndex, breakIndex, continueIndex, gotoIndex, labelIndex;
            bool isReturn, isThrow, isBreak, isContinue, isGoto, isLabel;

            // Only a body written as a block is examined; a single-statement body such as `while
            // (x) return;` leaves statementsBlock null and is not reported.
            if (statement is ForStatementSyntax)
                statementsBlock = (statement as ForStatementSyntax).Statement as BlockSyntax;
            else if (statement is WhileStatementSyntax)
                statementsBlock = (statement as WhileStatementSyntax).Statement as BlockSyntax;
            else if (statement is DoStatementSyntax)
                statementsBlock = (statement as DoStatementSyntax).Statement as BlockSyntax;
            else if (statement is ForEachStatementSyntax)
                statementsBlock = (statement as ForEachStatementSyntax).Statement as BlockSyntax;
            else if (statement is ForEachVariableStatementSyntax)
                statementsBlock = (statement as ForEachVariableStatementSyntax).Statement as BlockSyntax;
            else
                return false;

            if (statementsBlock == null)
            {
                return false;
            }

            // Each index is the position of the first statement of that kind placed directly in
            // the block, with -1 meaning none. A jump nested inside an if or another block is not
            // counted here.
            returnIndex = statementsBlock.Statements.IndexOf(p => p.IsKind(SyntaxKind.ReturnStatement));
            throwIndex = statementsBlock.Statements.IndexOf(p => p.IsKind(SyntaxKind.ThrowStatement));
            breakIndex = statementsBlock.Statements.IndexOf(p => p.IsKind(SyntaxKind.BreakStatement));
            continueIndex = statementsBlock.Statements.IndexOf(p => p.IsKind(SyntaxKind.ContinueStatement));
            gotoIndex = statementsBlock.Statements.IndexOf(p => p.IsKind(SyntaxKind.GotoStatement));
            labelIndex = statementsBlock.Statements.IndexOf(p => p.IsKind(SyntaxKind.LabeledStatement));

            isReturn = returnIndex != -1;
            isThrow = throwIndex != -1;
            isBreak = breakIndex != -1;
            isContinue = continueIndex != -1;
            isGoto = gotoIndex != -1;
            isLabel = labelIndex != -1;

            // A label with no jump statement beside it gives nothing to report.
            if (!(isReturn || isThrow || isBreak || isContinue || isGoto))
            {
                return false;
            }

            // A top-level continue as the final statement is not reported. Because at least one
            // statement exists by this point, Count - 1 is never -1, so a missing continue can't
            // match here.
            if (continueIndex == statementsBlock.Statements.Count - 1)
            {
                return false;
            }

            // If any goto anywhere in the body targets a label or a switch case also inside the
            // body, control can stay within the loop, so it is left alone. For example, `goto
            // retry;` together with `retry:` in the same body.
            if (isLabel || isGoto)
            {
                IEnumerable<GotoStatementSyntax> gotoOps = statementsBlock.
                                                                            DescendantNodes().
                                                                            OfType<GotoStatementSyntax>();

                IEnumerable<LabeledStatementSyntax> labledStatements = statementsBlock.
                                                                                        DescendantNodes().
                                                                                        OfType<LabeledStatementSyntax>();

                IEnumerable<CaseSwitchLabelSyntax> caseSwitchLabels = statementsBlock.
                                                                                        DescendantNodes().
                                                                                        OfType<CaseSwitchLabelSyntax>();
                foreach (GotoStatementSyntax gotoOp in gotoOps)
                {
                    if (labledStatements.Any(p => IsGotoWithLabel(gotoOp, p))
                        || caseSwitchLabels.Any(p => IsGotoWithCase(gotoOp, p)))
                    {
                        return false;
                    }
                }
            }

            IEnumerable<ContinueStatementSyntax> continues = statementsBlock.
                                                             DescendantNodes().
                                                             OfType<ContinueStatementSyntax>();

            if (continues.Count() > 0)
            {
                int lineNum = continues.First().GetLineNumber();
                if (isGoto && lineNum > gotoIndex
                    || isBreak && lineNum > breakIndex
                    || isReturn && lineNum > returnIndex
                    || isThrow && lineNum > throwIndex)
                {
                    return false;
                }
                if (isGoto && lineNum < gotoIndex
                    || isBreak && lineNum < breakIndex
                    || isReturn && lineNum < returnIndex
                    || isThrow && lineNum < throwIndex)
                {
                    return false;
                }
            }
            // True only for loops whose condition is absent or literally true, so the loop has no
            // other way out than a jump.
            bool isLoop = IsLoop(statement);
            // In such an endless loop, a jump as the very last statement is taken as the intended
            // exit and is not reported.
            if (isLoop && (isGoto && gotoIndex == statementsBlock.Statements.Count - 1
                || isThrow && throwIndex == statementsBlock.Statements.Count - 1
                || isBreak && breakIndex == statementsBlock.Statements.Count - 1
                || isReturn && returnIndex == statementsBlock.Statements.Count - 1
                || isContinue && continueIndex == statementsBlock.Statements.Count - 1))
            {
                return false;
            }

            // A `do { ... } while (false)` that ends in a jump is skipped too. Here the condition
            // must be the bare literal false, since it is not unwrapped from parentheses.
            if (statement is DoStatementSyntax && (statement as DoStatementSyntax).Condition.Kind() == SyntaxKind.FalseLiteralExpression)
            {
                if (isGoto && gotoIndex == statementsBlock.Statements.Count - 1
                || isThrow && throwIndex == statementsBlock.Statements.Count - 1
                || isBreak && breakIndex == statementsBlock.Statements.Count - 1
                || isReturn && returnIndex == statementsBlock.Statements.Count - 1
                || isContinue && continueIndex == statementsBlock.Statements.Count - 1)
                {
                    return false;
                }
            }

            if (isBreak)
            {
                // The first top-level break. The trivia after its semicolon is searched with case
                // and whitespace ignored, so `break; // Assume only ONE match` matches "assume
                // only one match".
                BreakStatementSyntax breakNode = statementsBlock.Statements.ElementAt(breakIndex) as BreakStatementSyntax;

                if (excCommentsAfterBreak.Any(str => IsInComments(str, breakNode.SemicolonToken, CommentType.AllComments, false,
                                                                    isCaseSensitive: false, isWhiteSpaceSensative: false, isOnlyLastComment: false)))
                {
                    return false;
                }
            }
            if (statement is WhileStatementSyntax)
            {
                // Only the last single-line comment in the trivia before `while` is checked, such
                // as `// artificial while` on the line above the loop.
                SyntaxToken whileKeyWord = (statement as WhileStatementSyntax).WhileKeyword;
                if (excCommentsBeforeWhile.Any(str => IsInComments(str, whileKeyWord, CommentType.SingleLineComment, true,
                                                                    isCaseSensitive: false, isWhiteSpaceSensative: false, isOnlyLastComment: true)))
                {
                    return false;
                }
            }
            // For foreach loops, the warning is dropped unless the body has a top-level if, loop,
            // goto or switch. The nested tests reach return false only when all seven fail;
            // otherwise the warning stays, at a lowered level.
            if (statement is CommonForEachStatementSyntax)
            {
                if (!statementsBlock.Statements.Any(p => p is IfStatementSyntax))
                {
                    if (!statementsBlock.Statements.Any(p => p is WhileStatementSyntax))
                    {
                        if (!statementsBlock.Statements.Any(p => p is DoStatementSyntax))
                        {
                            if (!statementsBlock.Statements.Any(p => p is ForStatementSyntax))
                            {
                                if (!statementsBlock.Statements.Any(p => p is CommonForEachStatementSyntax))
                                {
                                    if (!statementsBlock.Statements.Any(p => p is GotoStatementSyntax))
                                    {
                                        if (!statementsBlock.Statements.Any(p => p is SwitchStatementSyntax))
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                SyntaxNodeUtils.DecreaseWarningLevel(ref level);
            }

            // Endless for loops that reach this point have their jump somewhere other than last
            // and are also lowered. A statement can't be both a foreach and a for, so level drops
            // at most once per visit.
            if (isLoop && statement is ForStatementSyntax)
            {
                SyntaxNodeUtils.DecreaseWarningLevel(ref level);
            }

            // The reported statement is chosen by kind priority (return, throw, break, continue,
            // goto), not by position; a body `{ break; return; }` reports the return. The final
            // else can't be reached, because the check above guarantees that one flag is set.
            if (isReturn)
                GetErrNodePair(statementsBlock, returnIndex, out errNode);
            else if (isThrow)
                GetErrNodePair(statementsBlock, throwIndex, out errNode);
            else if (isBreak)
                GetErrNodePair(statementsBlock, breakIndex, out errNode);
            else if (isContinue)
                GetErrNodePair(statementsBlock, continueIndex, out errNode);
            else if (isGoto)
                GetErrNodePair(statementsBlock, gotoIndex, out errNode);
            else
                return false;

            return true;
        }

        /// <summary>
        /// Takes the statement at index and pairs it with its keyword text, such as "return". For
        /// any other statement kind, the keyword stays empty.
        /// </summary>
        private void GetErrNodePair(BlockSyntax statementsBlock, int index, out KeyValuePair<SyntaxNode, string> errNodePair)
        {
            string keyWord = string.Empty;
            SyntaxNode errNode = statementsBlock.Statements.ElementAt(index);

            if (errNode is ReturnStatementSyntax)
            {
                keyWord = (errNode as ReturnStatementSyntax).ReturnKeyword.ValueText;
            }
            else if (errNode is ThrowStatementSyntax)
            {
                keyWord = (errNode as ThrowStatementSyntax).ThrowKeyword.ValueText;
            }
            else if (errNode is BreakStatementSyntax)
            {
                keyWord = (errNode as BreakStatementSyntax).BreakKeyword.ValueText;
            }
            else if (errNode is ContinueStatementSyntax)
            {
                keyWord = (errNode as ContinueStatementSyntax).ContinueKeyword.ValueText;
            }
            else if (errNode is GotoStatementSyntax)
            {
                keyWord = (errNode as GotoStatementSyntax).GotoKeyword.ValueText;
            }

            errNodePair = new KeyValuePair<SyntaxNode, string>(errNode, keyWord);
        }

        /// <summary>
        /// For example, `for (;;)` and `while ((true))` count, because while and do conditions are
        /// unwrapped from parentheses. A for condition is not unwrapped, and `while (flag)` is not
        /// counted.
        /// </summary>
        private bool IsLoop(StatementSyntax node)
        {
            if (node is ForStatementSyntax)
            {
                ExpressionSyntax condition = (node as ForStatementSyntax).Condition;
                return condition == null || condition.Kind() == SyntaxKind.TrueLiteralExpression;
            }
            else if (node is WhileStatementSyntax)
            {
                return (node as WhileStatementSyntax).Condition.SkipParenthesize().Kind() == SyntaxKind.TrueLiteralExpression;
            }
            return node is DoStatementSyntax
            && (node as DoStatementSyntax).Condition.SkipParenthesize().Kind() == SyntaxKind.TrueLiteralExpression;
        }

        /// <summary>
        /// Returns whether str occurs in a comment on one side of token: in the leading trivia when
        /// isLookBefore is true, in the trailing trivia otherwise.
        /// </summary>
        private bool IsInComments(string str, SyntaxToken token, CommentType commentType, bool isLookBefore,
            bool isCaseSensitive = true, bool isWhiteSpaceSensative = true, bool isOnlyLastComment = false)
        {
            if (isLookBefore && !token.HasLeadingTrivia || !isLookBefore && !token.HasTrailingTrivia)
            {
                return false;
            }
            // Asking for only the last multi-line comment always yields false.
            if (commentType == CommentType.MultiLineComment)
            {
                if (isOnlyLastComment)
                {
                    return false;
                }
            }

            // The search phrase and each comment go through the same transform, so containment
            // ignores case and spaces as requested. The comment text keeps its delimiters such as
            // //, which is harmless because only containment is tested.
            string procStr = TransformString(str, !isWhiteSpaceSensative, !isCaseSensitive);
            SyntaxTriviaList commentTriviaList = isLookBefore ? token.LeadingTrivia : token.TrailingTrivia;

            IEnumerable<SyntaxTrivia> comments = null;
            // All three CommentType values are handled, so the default branch only catches values
            // outside the enum.
            switch (commentType)
            {
                case CommentType.SingleLineComment:
                    comments = commentTriviaList.Where(p => p.Kind() == SyntaxKind.SingleLineCommentTrivia);
                    break;
                case CommentType.MultiLineComment:
                    comments = commentTriviaList.Where(p => p.Kind() == SyntaxKind.MultiLineCommentTrivia);
                    break;
                case CommentType.AllComments:
                    comments = commentTriviaList.Where(p => p.Kind() == SyntaxKind.SingleLineCommentTrivia
                                                            || p.Kind() == SyntaxKind.MultiLineCommentTrivia);
                    break;
                default:
                    throw new InvalidOperationException("Unsupported comment type.");
            }
            if (comments.Count() == 0)
            {
                return false;
            }
            string[] commentsContents = comments
                                        .Select(p => TransformString(p.ToString(), !isWhiteSpaceSensative, !isCaseSensitive))
                                        .ToArray();

            // With isOnlyLastComment, only the final comment in the list is tested; when looking
            // before a token, that is the comment closest to it.
            if (!isOnlyLastComment)
            {
                return commentsContents.Any(comment => comment.Contains(procStr));
            }
            return commentsContents.Last().Contains(procStr);

        }

        /// <summary>
        /// With both flags true, as both calls in this class pass, whitespace is removed and
        /// letters are lowercased: "Assume ONLY one" becomes "assumeonlyone".
        /// </summary>
        private string TransformString(string str, bool isDeleteWhiteSpaces, bool isMakeUnsensetive)
        {
            return 
                new string(
                    str
                    .Where(smb => isDeleteWhiteSpaces && !Char.IsWhiteSpace(smb))
                    .Select(smb => isMakeUnsensetive ? Char.ToLower(smb) : smb)
                    .ToArray()
                    );
        }
        /// <summary>
        /// True when a plain `goto name;` targets this label by identifier text. A `goto case` or
        /// `goto default` has no identifier expression, so it returns false.
        /// </summary>
        private bool IsGotoWithLabel(GotoStatementSyntax gotoNode, LabeledStatementSyntax lblNode)
        {
            if (!gotoNode.Expression.IsKind(SyntaxKind.IdentifierName))
            {
                return false;
            }
            return String.Equals(lblNode.Identifier.ValueText, (gotoNode.Expression as IdentifierNameSyntax).Identifier.ValueText);
        }

        /// <summary>
        /// Only `goto case` and `goto default` carry the extra keyword. A match needs the goto's
        /// literal text to equal the case value's text, as in `goto case 3;` and `case 3:`. A
        /// non-literal expression yields null and never matches, and because text is compared, `3`
        /// and `0x3` differ.
        /// </summary>
        private bool IsGotoWithCase(GotoStatementSyntax gotoNode, CaseSwitchLabelSyntax caseNode)
        {
            if (String.IsNullOrEmpty(gotoNode.CaseOrDefaultKeyword.ValueText))
            {
                return false;
            }
            return String.Equals((gotoNode.Expression as LiteralExpressionSyntax)?.ToString(), caseNode.Value.ToString());
        }
        #endregion
    }
}
