/*
 * Flags a C# statement whose token uses one word of an opposed pair, such as X and Y or Width and
 * Height, where the neighbouring statement's pattern calls for the other word, and reports it
 * under V3056. VisitBlock hands each block to the base ParserIdentifiers, and the rule overrides
 * two base hooks: SearchAntagonists, which compares groups of identifiers, and GetTokensToNode,
 * which splits expressions into tokens. For two neighbouring identifier groups of the same type,
 * each entry of the static Antagonists table is tried in turn. ContainsSubName filters on the
 * left-hand names, and SearchSubName fills a token table and a code matrix for each statement.
 * CheckMatrix maps that matrix to a suspect token, and AppendError reports it only if the
 * corrected name exists and both tokens address the same object.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3056CSharpRule : BaseParserWord, ISingleErrorCodeRule, IVisitBlockRule
    {
        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public const string errorCode = "V3056";

        public string ErrorCode { get { return errorCode; } }
        public uint Level => 3;
        public uint CWEId => 682;

        /// <summary>
        /// Built once in the static constructor and only read afterwards. Entry order matters,
        /// because SearchAntagonists stops at the first entry that produces a report for a
        /// statement pair.
        /// </summary>
        private static ImmutableArray<Antagonist> Antagonists;

        private const int _0 = 0;
        private const int _A = 1;
        private const int _B = 2;
        private const int _AB = 3;

        static V3056CSharpRule()
        {
            // Math-operation names that are added to the exclusions of the two digit pairs below.
            var tempStrArray = new[] { "Sin", "Tan", "Cos", "Add", "Sub", "Mul", "Umul", "Udiv", "Div", "Sqrt", "Pow" };
            var listAntagonist = ImmutableArray.CreateBuilder<Antagonist>();
            // Each entry holds two opposed words and optional exclusions. If any right-hand token
            // of either statement contains an exclusion, case-sensitively, SearchSubName rejects
            // the pair. For example, with X/Y, a right side mentioning Z is skipped.
            listAntagonist.AddRange(new[]
            {
                new Antagonist("X","Y", new[]{"Z"}),
                new Antagonist("X","Z", new[]{"Y"}),
                new Antagonist("Y","Z", new[]{"X"}),
                new Antagonist("DX","DY", new[]{"DZ"}),
                new Antagonist("DX","DZ", new[]{"DY"}),
                new Antagonist("DY","DZ", new[]{"DX"}),
                new Antagonist("Left","Up"),
                new Antagonist("Right","Down"),
                new Antagonist("Left","Down"),
                new Antagonist("Right","Up"),
                new Antagonist("Left","Top"),
                new Antagonist("Left","Height"),
                new Antagonist("Left","Bottom"),
                new Antagonist("Right","Top"),
                new Antagonist("Right","Height"),
                new Antagonist("X","Height"),
                new Antagonist("Y","Width"),
                new Antagonist("Width","Height", new[]{ "Ratio", "Aspect" }),
                new Antagonist("Height","Vertical"),
                new Antagonist("Width","Horizontal"),
                new Antagonist("0","1", new[]{ "2", "3", "4", "5", "6", "7", "8", "9" }.Concat(tempStrArray)),
                new Antagonist("1","2", new[]{ "0", "3", "4", "5", "6", "7", "8", "9" }.Concat(tempStrArray))
            });
            Antagonists = listAntagonist.ToImmutableArray();
        }

        /// <summary>
        /// Called once per block. The block is passed both as the report scope and, through its
        /// direct child nodes, as the statements to scan.
        /// </summary>
        public void VisitBlock(SemanticModelAdapter model, VisitInfo visitInfo, BlockSyntax node, AnalysisResults results)
        {
            ApplyRuleV3056(model, node, node.ChildNodes(), results);
        }

        private void ApplyRuleV3056(SemanticModelAdapter model, BlockSyntax blockNode, IEnumerable<SyntaxNode> childNodes, AnalysisResults results)
        {
            // Identifier grouping happens in the base class, which comes back into this rule
            // through the overridden hooks below.
            ParserIdentifiers(model, blockNode, childNodes, results);
        }

        /// <summary>
        /// Compares each identifier group with the next one. For every antagonist entry that fits
        /// both groups, it builds their match matrix and may report one token.
        /// </summary>
        protected override void SearchAntagonists(SemanticModelAdapter model, SyntaxNode blockNode, List<BoxIdentifiers> identifiers, AnalysisResults results)
        {
            // Stops one short of the end because element i+1 is read. Lists of zero or one element
            // are never compared.
            for (var i = 0; i < identifiers.Count - 1; i++)
            {
                // Only groups whose Index values differ by exactly one, and which both have a left
                // node, are compared.
                if (identifiers[i].Index + 1 != identifiers[i + 1].Index ||
                    identifiers[i].LeftNode == null || identifiers[i + 1].LeftNode == null)
                {
                    continue;
                }

                // Both left nodes must have a resolvable, equal type. A pair involving Sin or Cos
                // calls is also skipped.
                var variableType = model.GetTypeSymbol(identifiers[i].LeftNode);
                if (variableType == null || !variableType.EqualsSymbol(model.GetTypeSymbol(identifiers[i + 1].LeftNode), false) ||
                    CheckInvocationCosOrSin(identifiers, i))
                {
                    continue;
                }

                foreach (var antagonist in Antagonists)
                {
                    // Cheap name prefilter before any tokens are collected for this entry.
                    if (!ContainsSubName(antagonist, identifiers[i], identifiers[i + 1]))
                        continue;

                    // Per statement there are four slots: left token with word 1, right token with
                    // word 1, left token with word 2, right token with word 2.
                    var syntaxTokens = new TokensToNode[2][];
                    syntaxTokens[0] = new TokensToNode[4];
                    syntaxTokens[1] = new TokensToNode[4];

                    // Per statement there are two codes, for left and right: 0 neither word, 1
                    // word 1 only, 2 word 2 only, 3 both.
                    var matrix = new[] { new int[2], new int[2] };

                    // Either statement may reject the entry, through an exclusion or too many
                    // right-side matches. If so, the next entry is tried.
                    if (!SearchSubName(identifiers[i], antagonist, matrix[0], syntaxTokens[0]) ||
                        !SearchSubName(identifiers[i + 1], antagonist, matrix[1], syntaxTokens[1]))
                    {
                        continue;
                    }

                    string incorrectAntagonist = null;
                    string correctAntagonist = null;
                    TokensToNode antagonistToken = null;
                    TokensToNode incorrectToken = null;

                    // CheckMatrix returns true to suppress. On false, AppendError decides whether
                    // to report, and a report ends the entry loop, so each pair yields at most one
                    // error.
                    if (!CheckMatrix(model, syntaxTokens, matrix, antagonist, identifiers[i], ref incorrectAntagonist,
                            ref correctAntagonist, ref incorrectToken, ref antagonistToken) &&
                        AppendError(model, blockNode, incorrectToken, antagonistToken, incorrectAntagonist,
                            correctAntagonist, results))
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if either statement's right side contains a call named Sin or Cos. A pair
        /// such as x = r * Cos(a); y = r * Sin(a); is therefore never examined.
        /// </summary>
        private static bool CheckInvocationCosOrSin(List<BoxIdentifiers> identifiers, int i)
        {
            if (!identifiers[i].RightNode.DescendantNodesAndSelf().OfType<InvocationExpressionSyntax>()
                .Any(ie => ie.GetTokenName()?.Text is "Sin" or "Cos"))
            {
                return identifiers[i + 1].RightNode.DescendantNodesAndSelf().OfType<InvocationExpressionSyntax>().Any(ie => ie.GetTokenName()?.Text is "Sin" or "Cos");
            }
            return true;
        }

        /// <summary>
        /// Matches the matrix against eight fixed patterns. On a match it sets the suspect token,
        /// its counterpart and the word to swap, and returns false unless a guard suppresses the
        /// case. If no pattern matches, it returns false with all outputs left null.
        /// </summary>
        private bool CheckMatrix(SemanticModelAdapter model, TokensToNode[][] syntaxTokens, int[][] matrix, Antagonist antagonist, BoxIdentifiers identifier, 
                                             ref string incorrectAntagonist, ref string correctAntagonist, ref TokensToNode incorrectToken, ref TokensToNode antagonistToken)
        {
            // Builds a predicate that asks whether a left-side declarator of the first statement
            // is the same variable as the suspect token.
            Func<TokensToNode, Func<TokensToNode, bool>> checkVariableInDeclaration = temporaryIncorrectToken =>
            {
                return ln => SyntaxNodeUtils.AreNodesTheSameVariable(model, temporaryIncorrectToken.Node, ln.Node as VariableDeclaratorSyntax,
                    SyntaxNodeUtils.NodesComparrisonOptions.None, null, null, true);
            };

            // Pattern: the first statement uses word 1 on both sides. The second has word 2 on the
            // left and word 1 on the right. For x1 = p.X; y1 = p.X; the second p.X is the suspect.
            if (matrix[0][0] == 1 && //a
                matrix[0][1] == 1 && //b
                matrix[1][0] == 2 && //c
                (matrix[1][1] == 1 || matrix[1][1] == 3)) //d
            {
                // Unless the second right side holds both words, both right tokens must be equal
                // once word 1 is removed, ignoring case, so p.X and q.X do not match.
                if (matrix[1][1] != 3 && 
                    syntaxTokens[0][1].Text.ToLower().Replace(antagonist.Antagonist1.ToLower(), "") !=
                    syntaxTokens[1][1].Text.ToLower().Replace(antagonist.Antagonist1.ToLower(), ""))
                    return true;

                incorrectAntagonist = antagonist.Antagonist1;
                correctAntagonist = antagonist.Antagonist2;

                // The suspect is the right-side word-1 token of the second statement. The
                // counterpart is the one from the first statement.
                incorrectToken = syntaxTokens[1][1];
                antagonistToken = syntaxTokens[0][1];

                // Suppressed when exactly one of the two tokens is a call argument.
                if (incorrectToken.Node?.Parent is ArgumentSyntax != antagonistToken.Node.Parent is ArgumentSyntax)
                    return true;

                // Suppressed when the suspect names a variable declared on the first statement's
                // left side.
                if (identifier.Left.Any(checkVariableInDeclaration(incorrectToken)))
                    return true;

            }
            else if (matrix[0][0] == 1 && //a
                matrix[0][1] == 1 && //b
                (matrix[1][0] == 1 || matrix[1][0] == 3) && //c
                matrix[1][1] == 2) //d
            {
                // Pattern: word 1 on both sides first, then word 1 (or both words) on the left and
                // word 2 on the right. The second statement's left token becomes the suspect.
                if (matrix[1][0] != 3 &&
                    syntaxTokens[0][1].Text.ToLower().Replace(antagonist.Antagonist1.ToLower(), "") !=
                    syntaxTokens[1][3].Text.ToLower().Replace(antagonist.Antagonist2.ToLower(), ""))
                    return true;

                incorrectAntagonist = antagonist.Antagonist1;
                correctAntagonist = antagonist.Antagonist2;

                incorrectToken = syntaxTokens[1][0];
                antagonistToken = syntaxTokens[0][0];

                if (incorrectToken.Node?.Parent is ArgumentSyntax != antagonistToken.Node.Parent is ArgumentSyntax)
                    return true;

                if (identifier.Left.Any(checkVariableInDeclaration(incorrectToken)))
                    return true;
            }
            else if (matrix[0][0] == 1 && //a
                (matrix[0][1] == 2 || matrix[0][1] == 3) && //b
                matrix[1][0] == 2 && //c
                matrix[1][1] == 2) //d
            {
                // Pattern: word 1 on the left and word 2 on the right first, then word 2 on both
                // sides. The first statement's right token is the suspect, and no argument or
                // declaration guard applies.
                if (matrix[0][1] != 3 &&
                    syntaxTokens[0][3].Text.ToLower().Replace(antagonist.Antagonist2.ToLower(), "") !=
                    syntaxTokens[1][3].Text.ToLower().Replace(antagonist.Antagonist2.ToLower(), ""))
                    return true;

                incorrectAntagonist = antagonist.Antagonist2;
                correctAntagonist = antagonist.Antagonist1;

                incorrectToken = syntaxTokens[0][3];
                antagonistToken = syntaxTokens[1][3];
            }
            else if (matrix[0][0] == 2 && //a
                matrix[0][1] == 2 && //b
                matrix[1][0] == 1 && //c
                (matrix[1][1] == 2 || matrix[1][1] == 3)) //d
            {
                // Mirror of the first pattern with the two words swapped: word 2 throughout first,
                // then word 1 on the left with word 2 on the right.
                if (matrix[1][1] != 3 && 
                    syntaxTokens[0][3].Text.ToLower().Replace(antagonist.Antagonist2.ToLower(), "") !=
                    syntaxTokens[1][3].Text.ToLower().Replace(antagonist.Antagonist2.ToLower(), ""))
                    return true;

                incorrectAntagonist = antagonist.Antagonist2;
                correctAntagonist = antagonist.Antagonist1;

                incorrectToken = syntaxTokens[1][3];
                antagonistToken = syntaxTokens[0][3];

                if (incorrectToken.Node?.Parent is ArgumentSyntax != antagonistToken.Node.Parent is ArgumentSyntax)
                    return true;

                if (identifier.Left.Any(checkVariableInDeclaration(incorrectToken)))
                    return true;
            }
            else if (matrix[0][0] == 2 && //a
                matrix[0][1] == 2 && //b
                (matrix[1][0] == 2 || matrix[1][0] == 3) && //c
                matrix[1][1] == 1) //d
            {
                // Word 2 throughout first, then word 2 (or both words) on the left and word 1 on
                // the right. The left-side word-2 tokens of the two statements are compared.
                if (matrix[1][0] != 3 && 
                    syntaxTokens[0][3].Text.ToLower().Replace(antagonist.Antagonist2.ToLower(), "") !=
                    syntaxTokens[1][1].Text.ToLower().Replace(antagonist.Antagonist1.ToLower(), ""))
                    return true;

                incorrectAntagonist = antagonist.Antagonist2;
                correctAntagonist = antagonist.Antagonist1;
                incorrectToken = syntaxTokens[1][2];
                antagonistToken = syntaxTokens[0][2];

                if (incorrectToken.Node?.Parent is ArgumentSyntax != antagonistToken.Node.Parent is ArgumentSyntax)
                    return true;

                if (identifier.Left.Any(checkVariableInDeclaration(incorrectToken)))
                    return true;
            }
            else if (matrix[0][0] == 2 && //a
                (matrix[0][1] == 1 || matrix[0][1] == 3) && //b
                matrix[1][0] == 1 && //c
                matrix[1][1] == 1) //d
            {
                // Word 2 on the left and word 1 on the right first, then word 1 on both sides. The
                // first statement's right token is the suspect, without argument or declaration
                // guards.
                if (matrix[0][1] != 3 && 
                    syntaxTokens[0][1].Text.ToLower().Replace(antagonist.Antagonist1.ToLower(), "") !=
                    syntaxTokens[1][1].Text.ToLower().Replace(antagonist.Antagonist1.ToLower(), ""))
                    return true;

                incorrectAntagonist = antagonist.Antagonist1;
                correctAntagonist = antagonist.Antagonist2;
                incorrectToken = syntaxTokens[0][1];
                antagonistToken = syntaxTokens[1][1];
            }
            else if (matrix[0][0] == 2 && //a
                (matrix[0][1] == 1 || matrix[0][1] == 3) && //b
                matrix[1][0] == 2 && //c
                matrix[1][1] == 2) //d
            {

                // Word 2 on the left and word 1 on the right first, then word 2 throughout. The
                // first statement's left word-2 token is the suspect, with word 2 to be swapped
                // for word 1.
                if (matrix[0][1] != 3 && 
                    syntaxTokens[0][1].Text.ToLower().Replace(antagonist.Antagonist1.ToLower(), "") !=
                    syntaxTokens[1][3].Text.ToLower().Replace(antagonist.Antagonist2.ToLower(), ""))
                    return true;

                incorrectAntagonist = antagonist.Antagonist2;
                correctAntagonist = antagonist.Antagonist1;

                incorrectToken = syntaxTokens[0][2];
                antagonistToken = syntaxTokens[1][2];
            }
            else if (matrix[0][0] == 1 && //a
                (matrix[0][1] == 2 || matrix[0][1] == 3) && //b
                matrix[1][0] == 1 && //c
                matrix[1][1] == 1) //d
            {
                // Word 1 on the left and word 2 on the right first, then word 1 throughout. The
                // first statement's left word-1 token is the suspect, paired with word 2 as the
                // text to swap.
                if (matrix[0][1] != 3 && 
                    syntaxTokens[0][3].Text.ToLower().Replace(antagonist.Antagonist2.ToLower(), "") !=
                    syntaxTokens[1][1].Text.ToLower().Replace(antagonist.Antagonist1.ToLower(), ""))
                    return true;

                incorrectAntagonist = antagonist.Antagonist2;
                correctAntagonist = antagonist.Antagonist1;
                incorrectToken = syntaxTokens[0][0];
                antagonistToken = syntaxTokens[1][0];
            }
            else
            {
                // No pattern fits. The null outputs make AppendError return false, so nothing is
                // reported.
                return false;
            }

            return false;
        }

        /// <summary>
        /// Reports the suspect token only if the corrected name exists in scope and both tokens
        /// reach into the same object, array slot or call. Returns true exactly when an error was
        /// appended.
        /// </summary>
        private bool AppendError(SemanticModelAdapter model, SyntaxNode blockNode, 
                                 TokensToNode incorrectToken, TokensToNode antagonistToken,
                                 string incorrectAntagonist, string correctAntagonist,
                                 AnalysisResults results)
        {
            // Reached with a null token when CheckMatrix found no pattern.
            if (incorrectToken == null)
            {
                return false;
            }

            var expression = incorrectToken.Node;
            // For an element access such as arr[i], the symbol is looked up on arr.
            expression = (expression as ElementAccessExpressionSyntax)?.Expression ?? expression;

            var incorrectSymbol = model.GetSymbol(expression);

            var dataFlow = model.AnalyzeDataFlow(blockNode);

            // When the token is exactly as long as the word, the whole text is replaced: X becomes
            // Y. Otherwise the word is substituted inside the text: posX becomes posY.
            var correctTextToken = incorrectToken.Text.Length == incorrectAntagonist.Length
                ? correctAntagonist
                : incorrectToken.Text.Replace(incorrectAntagonist, correctAntagonist);

            if (incorrectSymbol != null && dataFlow != null)
            {
                // For locals and parameters, the corrected name must be declared in the block or
                // written outside it, compared without case. If symbol or data flow is missing,
                // this existence check is skipped.
                if (incorrectSymbol.Kind == SymbolKind.Local || incorrectSymbol.Kind == SymbolKind.Parameter)
                {
                    if (!dataFlow.VariablesDeclared.Concat(dataFlow.WrittenOutside)
                            .Any(vd => vd.Name.ToLower() == correctTextToken.ToLower()))
                    {
                        return false;
                    }
                }
                else
                {
                    // For other symbols, such as fields, properties or methods, the containing
                    // type must have a member with the corrected name.
                    var members = model.GetSymbol(incorrectToken.Node)?.ContainingType?.GetMembers();
                    if (!members.HasValue || !members.Value.Any(m => m.Name.ToLower() == correctTextToken.ToLower()))
                    {
                        return false;
                    }
                }
            }

            // Each token resolves to the invocation it is an argument of, skipping parentheses, or
            // null otherwise.
            var leftInvocation = ((incorrectToken.Node.ParentSkippingParenthesized() as ArgumentSyntax)?.Parent as ArgumentListSyntax)?.Parent as InvocationExpressionSyntax;
            var rightInvocation = ((antagonistToken.Node.ParentSkippingParenthesized() as ArgumentSyntax)?.Parent as ArgumentListSyntax)?.Parent as InvocationExpressionSyntax;

            if (leftInvocation != null && rightInvocation != null)
            {
                // Calls with different argument counts are not treated as a repeated pattern.
                if (leftInvocation.ArgumentList.Arguments.Count !=
                    rightInvocation.ArgumentList.Arguments.Count)
                {
                    return false;
                }
            }

            // то же самое обращение
            var compareVariable = (antagonistToken.Node is IdentifierNameSyntax
                || (antagonistToken.Node as MemberAccessExpressionSyntax)?.Expression is ThisExpressionSyntax
                || (antagonistToken.Node as MemberAccessExpressionSyntax)?.Expression is BaseExpressionSyntax)
                && (incorrectToken.Node is IdentifierNameSyntax
                || (incorrectToken.Node as MemberAccessExpressionSyntax)?.Expression is ThisExpressionSyntax
                || (incorrectToken.Node as MemberAccessExpressionSyntax)?.Expression is BaseExpressionSyntax);
            // Also accepts member accesses whose receivers compare equal, as in p.X and p.Y.
            compareVariable = compareVariable ||
                              SyntaxNodeUtils.CompareExpressions(
                                  model,
                                  (antagonistToken.Node as MemberAccessExpressionSyntax)?.Expression,
                                  (incorrectToken.Node as MemberAccessExpressionSyntax)?.Expression);

            if (antagonistToken.Node is ElementAccessExpressionSyntax && incorrectToken.Node is ElementAccessExpressionSyntax)
            {
                // For two indexers, any equal index argument counts as the same access, so a[i].X
                // and b[i].Y match on i.
                compareVariable = compareVariable || ((antagonistToken.Node as ElementAccessExpressionSyntax).ArgumentList.Arguments
                                      .Any(at => (incorrectToken.Node as ElementAccessExpressionSyntax).ArgumentList.Arguments
                                          .Any(it => SyntaxNodeUtils.CompareExpressions(model, at.Expression, it.Expression))));
            }

            var antagonistTokenInvExpr = antagonistToken.Node as InvocationExpressionSyntax;
            var incorrectTokenInvExpr = incorrectToken.Node as InvocationExpressionSyntax;

            // Two invocations also match when their target expressions compare equal.
            compareVariable = compareVariable || (antagonistTokenInvExpr != null && incorrectTokenInvExpr != null &&
                                                 ((antagonistTokenInvExpr.Expression == null &&
                                                  incorrectTokenInvExpr.Expression == null) ||
                                                  SyntaxNodeUtils.CompareExpressions(model,
                                                      (antagonistToken.Node as InvocationExpressionSyntax)?.Expression,
                                                      (incorrectToken.Node as InvocationExpressionSyntax)?.Expression)));

            if (!compareVariable)
                return false;

            // The report cites the suspect token's line and the counterpart's line, and the
            // message uses the suspect's text.
            results.AppendError(this,
                new List<int>
                {
                    incorrectToken.Token.GetLineNumber(),
                    antagonistToken.Node.GetLineNumber(),
                },
                string.Format(AnalyzerResources.V3056Message, incorrectToken.Token.Text));

            return true;
        }

        /// <summary>
        /// True if some left token of the first group and some left token of the second become
        /// equal, ignoring case, after removing either word from each. For example, posX and posY
        /// both reduce to pos.
        /// </summary>
        private bool ContainsSubName(Antagonist antagonist, BoxIdentifiers boxIdentifiers1, BoxIdentifiers boxIdentifiers2)
        {
            return boxIdentifiers1.Left.Any(i1 => boxIdentifiers2.Left.Any(i2 =>
            {
                // Lower-cased once per token pair so that the four comparisons below are
                // case-insensitive.
                var tempAntagonist1 = antagonist.Antagonist1.ToLower();
                var tempAntagonist2 = antagonist.Antagonist2.ToLower();

                return i1.Text.ToLower().Replace(tempAntagonist1, "") == i2.Text.ToLower().Replace(tempAntagonist1, "") ||
                       i1.Text.ToLower().Replace(tempAntagonist2, "") == i2.Text.ToLower().Replace(tempAntagonist2, "") ||
                       i1.Text.ToLower().Replace(tempAntagonist2, "") == i2.Text.ToLower().Replace(tempAntagonist1, "") ||
                       i1.Text.ToLower().Replace(tempAntagonist1, "") == i2.Text.ToLower().Replace(tempAntagonist2, "");
            }));
        }

        /// <summary>
        /// Fills the four token slots and the two-code row for one statement. It returns false when
        /// an exclusion appears on the right side or when the right side matches the words too
        /// often.
        /// </summary>
        private bool SearchSubName(BoxIdentifiers boxIdentifier, Antagonist antagonist, int[] row, TokensToNode[] syntaxTokens)
        {
            if (boxIdentifier.Right.Any(ti => antagonist.Exclude.Any(a => ti.Text.Contains(a))))
            {
                return false;
            }

            Func<string, Func<TokensToNode, bool>> compareIdentifier = antStr =>
                    ti => SyntaxNodeUtils.SearchSubWord(ti.Text, antStr, true);

            const int Index10 = 0;
            const int Index11 = 1;
            const int Index20 = 2;
            const int Index21 = 3;

            // Each slot keeps only the first matching token, while the right-side lists keep every
            // match so they can be counted.
            syntaxTokens[Index10] = boxIdentifier.Left.FirstOrDefault(compareIdentifier(antagonist.Antagonist1));
            var rightTokens1 = boxIdentifier.Right.Where(compareIdentifier(antagonist.Antagonist1)).ToList();
            syntaxTokens[Index11] = rightTokens1.FirstOrDefault();
            syntaxTokens[Index20] = boxIdentifier.Left.FirstOrDefault(compareIdentifier(antagonist.Antagonist2));
            var rightTokens2 = boxIdentifier.Right.Where(compareIdentifier(antagonist.Antagonist2)).ToList();
            syntaxTokens[Index21] = rightTokens2.FirstOrDefault();

            // For example, a = p.X + q.X + r.Y gives two word-1 matches plus one word-2 match,
            // which is three, so the statement is rejected.
            if (rightTokens1.Count + rightTokens2.Count > 2)
            {
                return false;
            }

            // Encodes two presence flags as 3 for both, 1 for the first only, 2 for the second
            // only, and 0 for neither.
            int getIndexDn(bool val1, bool val2) =>
                val1 & val2 ? 3 :
                val1 ? 1 :
                val2 ? 2 : 0;

            // Left side from slots 0 and 2, right side from slots 1 and 3.
            row[0] = getIndexDn(syntaxTokens[0] != null, syntaxTokens[2] != null);
            row[1] = getIndexDn(syntaxTokens[1] != null, syntaxTokens[3] != null);

            return true;
        }

        /// <summary>
        /// Turns an expression into the tokens that the word matching runs on. Each entry pairs the
        /// node used for symbol and location checks with the token whose text is matched.
        /// </summary>
        protected override IEnumerable<TokensToNode> GetTokensToNode(SemanticModelAdapter model, SyntaxNode expressionSyntax, bool isAddLiteralExpression)
        {
            SyntaxNode node = null;

            // Literals are kept only when the caller asks, which happens for indexer arguments.
            // This lets a[0] and a[1] be compared by the digit entries.
            if (isAddLiteralExpression && expressionSyntax is LiteralExpressionSyntax literalExpressionSyntax)
            {
                node = literalExpressionSyntax;
                return new[] { new TokensToNode
                {
                    Node = expressionSyntax,
                    Token = expressionSyntax.DescendantTokens().FirstOrDefault()
                } };
            }

            // For a member access, the text comes from the member name, as with X in p.X, but the
            // node stays the full p.X for the receiver comparison in AppendError.
            if ((node = (expressionSyntax as MemberAccessExpressionSyntax)?.Name) != null)
            {
                return new[] { new TokensToNode
                {
                    Node = expressionSyntax,
                    Token = node.DescendantTokens().FirstOrDefault()
                } };
            }

            // Yields the array's first token, then recurses into every index with literals
            // allowed. For arr[0], that gives arr and 0.
            if (expressionSyntax is ElementAccessExpressionSyntax elementAccessExpressionSyntax)
            {
                var list = new List<TokensToNode>()
                {
                    new()
                    {
                        Node = expressionSyntax,
                        Token = elementAccessExpressionSyntax.Expression.DescendantTokens().FirstOrDefault()
                    }
                };

                foreach (var argumentSyntax in elementAccessExpressionSyntax.ArgumentList.Arguments)
                {
                    list.AddRange(GetTokensToNode(model, argumentSyntax.Expression, true));
                }

                return list;
            }

            if ((node = expressionSyntax as IdentifierNameSyntax) != null)
            {
                return new[] { new TokensToNode
                {
                    Node = expressionSyntax,
                    Token = node.DescendantTokens().FirstOrDefault()
                } };
            }

            // Only assignments inside initializers contribute, through their right-hand values;
            // other initializer elements are ignored.
            if (expressionSyntax is InitializerExpressionSyntax)
            {
                var list = new List<TokensToNode>();
                foreach (var initializerExpression in (expressionSyntax as InitializerExpressionSyntax).Expressions)
                {
                    if ((node = (initializerExpression as AssignmentExpressionSyntax)?.Right) != null)
                        list.AddRange(GetTokensToNode(model, node, false));
                }
                return list;
            }

            // Arguments come first, then the call target. For Math.Sin(a), this yields a and then
            // Sin.
            if (expressionSyntax is InvocationExpressionSyntax)
            {
                var invocationExpressionSyntax = expressionSyntax as InvocationExpressionSyntax;

                var list = new List<TokensToNode>();

                foreach (var argumentSyntax in invocationExpressionSyntax.ArgumentList.Arguments)
                {
                    list.AddRange(GetTokensToNode(model, argumentSyntax.Expression, false));
                }

                list.AddRange(GetTokensToNode(model, invocationExpressionSyntax.Expression, false));

                return list;
            }

            // Any other expression kind contributes no tokens.
            return Array.Empty<TokensToNode>();
        }

        /// <summary>
        /// One opposed word pair from the table, with the words whose presence disqualifies it.
        /// </summary>
        public class Antagonist
        {
            public string Antagonist1 { get; }
            public string Antagonist2 { get; }
            public ImmutableArray<string> Exclude { get; }

            public Antagonist(string antagonist1, string antagonist2, IEnumerable<string> exclude = null)
            {
                Antagonist1 = antagonist1;
                Antagonist2 = antagonist2;
                // A missing exclusion list becomes an empty array, so Exclude can be enumerated
                // without a null check.
                Exclude = exclude != null ? exclude.ToImmutableArray() : ImmutableArray<string>.Empty;
            }
        }
    }
}
