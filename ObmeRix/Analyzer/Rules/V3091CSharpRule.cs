/*
 * Flags nearby string-constant assignments that share one literal while their target names hint at
 * different words, as when a copied line was not adjusted. Class, struct and block visits pass
 * their direct child nodes to ParserIdentifiers of the BaseParserWord base. SearchAntagonists and
 * GetTokensToNode override hooks of that base. SearchAntagonists pairs nearby BoxIdentifiers
 * entries and looks for a word of the shared literal that appears in one entry's target names but
 * in none of the other's. It confirms each candidate with CheckIdentifiers, drops some repeated
 * words and reports what remains.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3091CSharpRule : BaseParserWord, ISingleErrorCodeRule, IVisitBlockRule,
        IVisitClassDeclarationRule, IVisitStructDeclarationRule
    {
        public const string errorCode = "V3091";

        /// <summary>
        /// Single-letter words, whether from the literal or from split name pieces, are ignored
        /// unless they are one of these letters.
        /// </summary>
        private static List<string> oneSymbolWords = new List<string> {"x", "X", "y", "Y", "z", "Z"};

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public string ErrorCode => errorCode;

        public uint Level => 2;

        public uint CWEId => 0;

        public void VisitClassDeclaration(SemanticModelAdapter model, VisitInfo visitInfo,
            ClassDeclarationSyntax node, AnalysisResults results)
        {
            ApplyRuleV3091(model, node, node.ChildNodes(), results);
        }

        public void VisitStructDeclaration(SemanticModelAdapter model, VisitInfo visitInfo,
            StructDeclarationSyntax node, AnalysisResults results)
        {
            ApplyRuleV3091(model, node, node.ChildNodes(), results);
        }

        public void VisitBlock(SemanticModelAdapter model, VisitInfo visitInfo, BlockSyntax node,
            AnalysisResults results)
        {
            ApplyRuleV3091(model, node, node.ChildNodes(), results);
        }

        private void ApplyRuleV3091(SemanticModelAdapter model, SyntaxNode blockNode,
            IEnumerable<SyntaxNode> childNodes, AnalysisResults results)
        {
            ParserIdentifiers(model, blockNode, childNodes, results);
        }

        protected override void SearchAntagonists(SemanticModelAdapter model, SyntaxNode blockNode,
            List<BoxIdentifiers> identifiers, AnalysisResults results)
        {
            var brokenIdentifiers = new List<BoxError>();

            // Each unordered pair is tried once, in list order; with fewer than two entries
            // nothing is compared.
            for (var firstIterator = 0; firstIterator < identifiers.Count - 1; ++firstIterator)
                for (var secondIterator = firstIterator + 1; secondIterator < identifiers.Count; ++secondIterator)
                {
                    var firstIdentifier = identifiers[firstIterator];
                    var secondIdentifier = identifiers[secondIterator];

                    // The word test below reads both targets, so entries without a LeftNode are
                    // skipped.
                    if (firstIdentifier.LeftNode == null || secondIdentifier.LeftNode == null) continue;

                    // Entries whose Index values differ by more than five are treated as
                    // unrelated. The gap is second minus first, so a negative gap is not skipped
                    // here.
                    if (secondIdentifier.Index - firstIdentifier.Index > 5) continue;

                    // A pair is skipped when the second value names the same variable as the first
                    // target.
                    if (SyntaxNodeUtils.AreNodesTheSameVariable(model, firstIdentifier.LeftNode, secondIdentifier.RightNode,
                        SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null, null, true)) continue;

                    var firstConst = model.GetConstantValue(firstIdentifier.RightNode);
                    var secondConst = model.GetConstantValue(secondIdentifier.RightNode);

                    // Both values must be compile-time string constants and equal to each other;
                    // any other pair is skipped.
                    if (!firstConst.HasValue || !secondConst.HasValue || firstConst.Value == null ||
                        secondConst.Value == null ||
                        !(firstConst.Value is string) ||
                        !(secondConst.Value is string) ||
                        !firstConst.Value.Equals(secondConst.Value)) continue;

                    // Takes maximal runs of ASCII letters, so "pos_X2" yields "pos" and "X".
                    var matches = Regex.Matches(firstConst.Value as string,
                        @"(?<=^|[^a-zA-Z]+)[a-zA-Z]+(?=[^a-zA-Z]+|$)");

                    var isFound = false;
                    foreach (Match match in matches)
                    {
                        // Finds a name token of the first entry that contains the word while no
                        // token of the second entry does; the loop below tries the reverse
                        // direction.
                        foreach (var ttn in firstIdentifier.Left.Where(l =>
                            SyntaxNodeUtils.SearchSubWord(l.Text, match.Value, true)))
                        {
                            if (match.Value.Length == 1 && !oneSymbolWords.Contains(match.Value)) continue;
                            if (!secondIdentifier.Left.Any(l => SyntaxNodeUtils.SearchSubWord(l.Text, match.Value, true)))
                            {
                                if (CheckIdentifiers(secondIdentifier, firstIdentifier, ttn, match.Value,
                                    brokenIdentifiers))
                                {
                                    isFound = true;
                                    break;
                                }
                            }
                        }

                        // The first confirmed error ends the search for this pair, so a pair adds
                        // at most one error.
                        if (isFound) break;

                        foreach (var ttn in secondIdentifier.Left.Where(l =>
                            SyntaxNodeUtils.SearchSubWord(l.Text, match.Value, true)))
                        {
                            if (match.Value.Length == 1 && !oneSymbolWords.Contains(match.Value)) continue;
                            if (!firstIdentifier.Left.Any(l => SyntaxNodeUtils.SearchSubWord(l.Text, match.Value, true)))
                            {
                                if (CheckIdentifiers(firstIdentifier, secondIdentifier, ttn, match.Value,
                                    brokenIdentifiers))
                                {
                                    isFound = true;
                                    break;
                                }
                            }
                        }

                        if (isFound) break;
                    }
                }

            // Walks backwards and removes every error with the current word when both of the first
            // two entries carry that word. For words [A, A, B]: index 2 (B) matches none of the
            // first two, so nothing changes. Index 1 (A) matches both, so two entries are removed
            // and the index drops by one, leaving [B] and ending the loop.
            for (var index = brokenIdentifiers.Count - 1; index >= 0; --index)
            {
                var incorrectText = brokenIdentifiers[index].IncorrectText;
                if (brokenIdentifiers.Take(2).Count(e => e.IncorrectText == incorrectText) > 1)
                    index -= brokenIdentifiers.RemoveAll(e => e.IncorrectText == incorrectText) - 1;
            }

            // Each error reports the lines of both value nodes, and the verbose message shows the
            // first node's text and the word.
            foreach (var be in brokenIdentifiers)
                results.AppendError(this, new[] {be.FirstNode.GetLineNumber(), be.SecondNode.GetLineNumber(),},
                    string.Format(AnalyzerResources.V3091Message, be.IncorrectText),
                    string.Format(AnalyzerResources.V3091VerboseMessage,
                        be.FirstNode.GetNormalizedText(),
                        be.IncorrectText));
        }

        /// <summary>
        /// Confirms that the word is the only difference between the names. Token comes from the
        /// entry passed as secondIdentifier, and firstIdentifier is the entry whose names lack the
        /// word. The token text is split on the word, digits are removed, and blank or unwanted
        /// single-letter pieces are dropped. If no piece remains, or any piece appears in the other
        /// entry's names, an error is recorded with the other entry's value as FirstNode.
        /// </summary>
        private static bool CheckIdentifiers(BoxIdentifiers firstIdentifier, BoxIdentifiers secondIdentifier,
            TokensToNode token, string incorrectText, List<BoxError> errors)
        {
            var splitWords = token.Text.SplitSubWord(incorrectText)
                .Select(str => Regex.Replace(str, @"\d", ""))
                .Where(str => !string.IsNullOrWhiteSpace(str) && (str.Length != 1 || oneSymbolWords.Contains(str)))
                .ToArray();

            if (!splitWords.Any() ||
                splitWords.Any(sw => firstIdentifier.Left.Any(l => l.Text.Contains(sw))))
            {
                errors.Add(new BoxError
                {
                    IncorrectText = incorrectText,
                    FirstNode = firstIdentifier.RightNode,
                    SecondNode = secondIdentifier.RightNode,
                });
                return true;
            }

            return false;
        }

        /// <summary>
        /// Non-expressions yield no tokens. Otherwise the expression's member nodes are unwrapped
        /// through parentheses and element access, and only plain identifier names are kept, each
        /// paired with its first token.
        /// </summary>
        protected override IEnumerable<TokensToNode> GetTokensToNode(SemanticModelAdapter model,
            SyntaxNode expressionSyntax,
            bool isAddLiteralExpression = false)
        {
            if (!(expressionSyntax is ExpressionSyntax expression))
                return new TokensToNode[0];

            var elementNodes = from member in SyntaxNodeUtils.GetMemberNodes(model, expression,
                    SyntaxNodeUtils.FindMemberOptions.Self)
                from element in member.GetAllExpressions(WrappingExpressions.Parenthesize |
                                                         WrappingExpressions.ElementAccess,
                    AllExpressionsOptions.ReturnFirstElement | AllExpressionsOptions.GetElementaryNode)
                select element is IdentifierNameSyntax identifierNameSyntax
                    ? new TokensToNode
                    {
                        Node = element,
                        Token = identifierNameSyntax.DescendantTokens().FirstOrDefault(),
                    }
                    : null;

            return elementNodes.Where(ttn => ttn != null).ToArray();
        }

        /// <summary>
        /// A pending report: the shared word and the two value nodes whose lines are reported.
        /// </summary>
        private class BoxError
        {
            public string IncorrectText { get; set; }

            public SyntaxNode FirstNode { get; set; }

            public SyntaxNode SecondNode { get; set; }
        }
    }
}
