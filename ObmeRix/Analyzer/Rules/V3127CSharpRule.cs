/*
 * Flags two adjacent runs of statements in a block that are shaped alike but differ in one
 * variable, where the naming of the neighbouring variables suggests the second run was copied and
 * not fully renamed. Local declarations are recorded per enclosing block as they are visited. When
 * a block's visit ends, ApplyLogic compares each pair of equal-length neighbouring statement
 * windows through CheckForRepeat, which returns the lines to report and a deferred action that
 * writes the error. The alerts found in a block are written only if no two of them lie within
 * MinLinesDistance lines of each other. The remaining methods are text and symbol comparisons used
 * by CheckForRepeat.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// V3127: Two similar code fragments were found. Perhaps, this is a typo.
    /// </summary>
    public class V3127CSharpRule : ISingleErrorCodeRule, IVisitBlockRule, IVisitLocalDeclarationStatementRule
    {
        public const string errorCode = "V3127";

        /// <summary>
        /// Upper bound on the window size, counted in statements, so a block is compared in windows
        /// of 1 to 25 statements at most.
        /// </summary>
        private int MaxAnalyzedBlockLines = 25;

        /// <summary>
        /// Pairs each enclosing block with the variable declarators declared directly in its
        /// statements; entries are added by VisitLocalDeclarationStatement and removed once that
        /// block's analysis has run.
        /// </summary>
        private List<Tuple<SyntaxNode, SyntaxNode[]>> _subLocalVars = new List<Tuple<SyntaxNode, SyntaxNode[]>>();

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public string ErrorCode => errorCode;

        /// <summary>
        /// Severity level reported with each V3127 error.
        /// </summary>
        public uint Level => 2u;
        public uint CWEId => 682u;
        /// <summary>
        /// Minimum number of source lines each compared window must span.
        /// </summary>
        private int MinCheckLinesCount => 1;
        /// <summary>
        /// Minimum number of differing identifier pairs, and minimum word-match count, a candidate
        /// needs.
        /// </summary>
        private int MinNotEqualsCount => 1;
        /// <summary>
        /// Limit on how many shared-variable pairs may refer to the same variable as the pair under
        /// test before that pair is skipped.
        /// </summary>
        private int MaxEqualsVars => 99;
        /// <summary>
        /// Two alerts whose lines are closer than this many lines count as conflicting.
        /// </summary>
        private int MinLinesDistance => 4;

        /// <summary>
        /// Splitting options passed to SplitStringByStyle when identifier text is cut into words
        /// for GetPatternMatchs.
        /// </summary>
        private SyntaxNodeUtils.SplitStringByStyleOptions SplitStringOptions =>
            SyntaxNodeUtils.SplitStringByStyleOptions.OnlyLetters |
            SyntaxNodeUtils.SplitStringByStyleOptions.AppendIgnoredNumbers;

        /// <summary>
        /// Variables visible at the visit point plus every declarator still recorded in
        /// _subLocalVars; used only to resolve a name that has no containing type.
        /// </summary>
        private IEnumerable<SyntaxNode> GetCurrentVariables(VisitInfo vi) =>
            vi.VisibleVariables.Concat(_subLocalVars.SelectMany(x => x.Item2));

        /// <summary>
        /// Slides two adjacent windows of `state` statements over the block's children, tests each
        /// pair with CheckForRepeat, and writes the collected alerts only if none are too close
        /// together.
        /// </summary>
        private void ApplyLogic(SemanticModelAdapter model, VisitInfo visitInfo, BlockSyntax node, AnalysisResults results)
        {
            // Direct children of the block; for a BlockSyntax these are its statements in source
            // order.
            var nodes = node.ChildNodes().ToArray();

            var alerts = new List<Tuple<int[], Action>>();
            //тестируем начиная с единичного блока
            for (int state = 1; state <= nodes.Length / 2; state++)
            {
                // Window sizes only go up to half the statement count, so two windows always fit;
                // this caps them at MaxAnalyzedBlockLines.
                if (state > MaxAnalyzedBlockLines)
                    break;

                // The bound keeps the second window inside the array: with 5 statements and state
                // 2, i takes 0 and 1, giving [0,1] vs [2,3] and [1,2] vs [3,4].
                for (int i = 0; i < nodes.Count() - (state - 1 + state); i++)//no collections /LoopCanBeConvertedToQuery
                {
                    // Start and end indices of the main window and the directly following sub
                    // window.
                    int mainId = i;
                    int mainFinalId = i + state - 1;
                    int subId = i + state;
                    int subFinalId = i + state + state - 1;
                    //main block
                    var main = new SyntaxNode[state];
                    // Both windows are copied so CheckForRepeat sees them as separate sequences.
                    Array.Copy(nodes, mainId, main, 0, state);
                    //subblock
                    var sub = new SyntaxNode[state];
                    Array.Copy(nodes, subId, sub, 0, state);

                    //Возможные варианты многочисленны. 
                    //Но стоит брать только однострочные или разделенные пустой строкой блоки
                    if (
                        //Условия: Одинаковые строки, я - чертов одиночка!
                        IsOnceSimilar(main, sub) ||

                        //Основной блок
                        nodes[mainFinalId].GetEndingLineNumber() + 1 < nodes[subId].GetLineNumber() &&

                        //Предшествующая строка в основном блоке
                        (mainId == 0 || nodes[mainId - 1].GetEndingLineNumber() + 1 < nodes[mainId].GetLineNumber()) &&

                        //Подблок
                        (subFinalId == nodes.Length - 1 || nodes[subFinalId].GetEndingLineNumber() + 1 < nodes[subFinalId + 1].GetLineNumber()))
                    {
                        // The pair is tested when it is a single-statement match accepted by
                        // IsOnceSimilar, or when the two windows are separated by a blank line and
                        // each is also bounded by a blank line (or the block edge) on its outer
                        // side; && binds tighter than ||, so the blank-line checks form one
                        // alternative.
                        var alert = CheckForRepeat(model, visitInfo, main, sub, results);
                        // A tuple with a null action carries no report and is dropped.
                        if (alert != null && alert.Item2 != null)
                        {
                            alerts.Add(alert);
                        }
                    }
                }
            }

            // Удаляем ошибки, поддерживая минимальную дистанцию
            if (alerts.Any() && !alerts.Any(x => alerts.Any(y => x != y && x.Item1.Any
                (lx => y.Item1.Any(ly => lx > ly - MinLinesDistance && lx < ly + MinLinesDistance)))))
            {
                // All alerts of this block are written together only when no line of one alert is
                // within MinLinesDistance of a line of another; if any two are that close, none of
                // the block's alerts is written.
                alerts.ForEach(x => x.Item2.Invoke());
            }
        }

        /// <summary>
        /// Returns null unless the two windows match statement by statement in kind and node shape
        /// and differ only in identifiers, and a differing identifier pair can be matched, by word
        /// similarity and type, to a variable shared by both windows; otherwise returns the two
        /// reported line numbers and an action that appends the V3127 error.
        /// </summary>
        private Tuple<int[], Action> CheckForRepeat(SemanticModelAdapter model, VisitInfo visitInfo, IEnumerable<SyntaxNode> mainNodes, IEnumerable<SyntaxNode> subNodes, AnalysisResults results)
        {
            //Dont need bad analyze
            bool classCheck(params IEnumerable<SyntaxNode>[] args)
            {
                // Returns true when consecutive statements inside either window are separated by a
                // blank line; such windows are not compared.
                foreach (var block in args)
                {
                    SyntaxNode lastNode = null;
                    foreach (var n in block)
                    {
                        // Consecutive nodes are adjacent when the next starts on the line right
                        // after the previous ends; a larger gap means an empty line in between.
                        if (lastNode != null && lastNode.GetEndingLineNumber() + 1 < n.GetLineNumber())
                        {
                            return true;
                        }
                        lastNode = n;
                    }
                }

                return false;
            }

            // Windows must have equal counts, share no node and contain no internal blank line.
            if (mainNodes.Count() != subNodes.Count() || mainNodes.Any(mn => subNodes.Any(sn => mn == sn)) || classCheck(mainNodes, subNodes))
                return null;

            //Отбрасываем, если состояние равно нулю или не равно.
            var mainLenght = mainNodes.Sum(x => x.GetEndingLineNumber() - x.GetLineNumber() + 1);
            // Line spans of both windows, summing each statement's lines; they must be equal and
            // at least MinCheckLinesCount.
            var subLength = subNodes.Sum(x => x.GetEndingLineNumber() - x.GetLineNumber() + 1);
            if (mainLenght != subLength || mainLenght < MinCheckLinesCount)
                return null;

            // mainVars collects identifier pairs at the same position that refer to the same
            // variable in both windows; subVars collects pairs that refer to different variables.
            var mainVars = new List<Tuple<SyntaxNode, SyntaxNode>>();
            var subVars = new List<Tuple<SyntaxNode, SyntaxNode>>();

            var z1 = mainNodes.GetEnumerator();
            var z2 = subNodes.GetEnumerator();
            // Walks the two windows in lockstep; equal counts were checked above, so both end
            // together.
            while (z1.MoveNext() && z2.MoveNext())//нет коллекций
            {
                if (z1.Current.Kind() != z2.Current.Kind())
                    return null;

                // Descendant nodes are compared position by position, so both statements must have
                // the same number of nodes and the same node type at each index.
                var desMain = z1.Current.DescendantNodes().ToArray();
                var desSub = z2.Current.DescendantNodes().ToArray();
                if (desMain.Length != desSub.Length)
                    return null;

                // Only identifier names resolving to a field, local, parameter or property are
                // recorded; other identifiers are skipped, but a kind mismatch between the two
                // symbols rejects the whole pair.
                for (int i = 0; i < desMain.Length; i++)
                {
                    var node1 = desMain[i];
                    var node2 = desSub[i];
                    if (node1.GetType() != node2.GetType())
                        return null;

                    if (node1.IsKindEqual(SyntaxKind.IdentifierName))
                    {
                        var sym1 = model.GetSymbol(node1);
                        var sym2 = model.GetSymbol(node2);

                        // An identifier without a resolved symbol on either side is ignored, not
                        // rejected.
                        if (sym1 == null || sym2 == null)
                            continue;

                        if (!sym1.IsKindEqual(SymbolKind.Field, SymbolKind.Local, SymbolKind.Parameter, SymbolKind.Property))
                            continue;

                        if (sym1.Kind != sym2.Kind)
                            return null;

                        // Same variable on both sides goes to mainVars, otherwise the pair is a
                        // renamed identifier for subVars.
                        if (AreNodesSomeVariable(model, node1, node2))
                        {
                            mainVars.Add(new Tuple<SyntaxNode, SyntaxNode>(node1, node2));
                            continue;
                        }
                        else
                        {
                            subVars.Add(new Tuple<SyntaxNode, SyntaxNode>(node1, node2));
                            continue;
                        }
                    }
                }
            }

            // At least one renamed pair and one shared variable are needed to find a fix
            // candidate.
            if (subVars.Count < MinNotEqualsCount || mainVars.Count <= 0)
                return null;

            var firstNodes = mainVars;

            //Сопоставляем блоки
            var isFirstNodesWron = false;

            Tuple<SyntaxNode, SyntaxNode> fixesLeft = null;
            Tuple<SyntaxNode, SyntaxNode> fixesRight = null;
            int fixes = 0;
            var lastPatternMatch = 0;

            // Text of every renamed identifier on either side, deduplicated;
            // GeneratePatternFromNode strips these from the statements.
            var patterns = subVars.SelectMany(x => new string[] { x.Item1.ToString(), x.Item2.ToString() }).Distinct();

            foreach (var fv in firstNodes)
            {
                // Counts renamed pairs whose left (or right) identifier shares a word with the
                // shared variable's left (or right) node; the larger count is the match strength
                // for this shared pair.
                var firstPatternMatch = subVars.Where(x => HasPattern(x.Item1, fv.Item1)).Count();
                var secondPatternMatch = subVars.Where(x => HasPattern(x.Item2, fv.Item2)).Count();
                var curentPatternMatch = Math.Max(firstPatternMatch, secondPatternMatch);

                // Candidates weaker than the best so far are skipped, so lastPatternMatch only
                // rises and later, stronger shared variables override earlier ones.
                if (curentPatternMatch < MinNotEqualsCount || lastPatternMatch > curentPatternMatch)
                    continue;
                // After this, a shared pair is skipped if more than MaxEqualsVars shared pairs
                // name the same variable; then each statement of the main window is compared with
                // its sub counterpart after operators and renamed identifiers are removed.
                lastPatternMatch = curentPatternMatch;

                //придется парится с перменными
                if (firstNodes.Where(x => AreNodesSomeVariable(model, x.Item1, fv.Item1) || AreNodesSomeVariable(model, x.Item2, fv.Item2)).Count() > MaxEqualsVars)
                    continue;

                //проверка на особые случаи
                foreach (var (mainPattern, subPattern) in mainNodes.Select(x => GeneratePatternFromNode(x, patterns)).Zip(subNodes.Select(x => GeneratePatternFromNode(x, patterns)), (x, y) => (x, y)))
                {
                    // If any statement pair still differs once renamed names and operators are
                    // gone, the windows differ in more than naming and no alert is produced.
                    if (!mainPattern.Equals(subPattern, StringComparison.InvariantCulture))
                    {
                        return null;
                    }
                }

                int maxBracketsMatch = -1;

                // The side with more word matches is the one whose identifiers are examined
                // against the shared variable.
                var isFirstBlock = firstPatternMatch > secondPatternMatch;

                // Groups renamed pairs by the word-match count between the shared variable and the
                // pair's node on the chosen side, first case-sensitively; if no group has a
                // positive key it regroups with case ignored.
                var valueMatches = subVars.GroupBy(x => GetPatternMatchs(isFirstBlock ? fv.Item1 : fv.Item2, isFirstBlock ? x.Item1 : x.Item2, false)); if (valueMatches.Count() == 0 || (maxBracketsMatch = valueMatches.Max(x => x.Key)) <= 0) valueMatches = subVars.GroupBy(x => GetPatternMatchs(isFirstBlock ? fv.Item1 : fv.Item2, isFirstBlock ? x.Item1 : x.Item2));

                //найден совпадающий в условии, вероятно здесь лежит ошибка, можно будет сэкономить много времени, но так лучше.
                if (valueMatches.Count() == 0 || (maxBracketsMatch = valueMatches.Max(x => x.Key)) <= 0)
                {
                    // No renamed identifier shares a word with this shared variable on the chosen
                    // side.
                    continue;
                }

                // successValues are the renamed pairs with the highest match count; badValues
                // those whose word count differs from the shared variable's (key -1).
                var successValues = valueMatches.First(y => y.Key == maxBracketsMatch);
                var badValues = valueMatches.FirstOrDefault(y => y.Key == -1);

                //Перепиленное условие
                if (badValues != null)
                {
                    // If a best-matching pair and a mismatched pair have their two texts swapped
                    // and their ending lines mirrored, the check ends with no alert.
                    foreach (var i in successValues)
                    {
                        foreach (var j in badValues)
                        {
                            if (i == j)
                                continue;

                            if (!(i.Item1.GetNormalizedText().Equals(j.Item2.GetNormalizedText(), StringComparison.InvariantCulture) &&
                                i.Item2.GetNormalizedText().Equals(j.Item1.GetNormalizedText(), StringComparison.InvariantCulture) &&
                                i.Item1.GetEndingLineNumber() - j.Item2.GetEndingLineNumber() == j.Item1.GetEndingLineNumber() - i.Item2.GetEndingLineNumber()))
                                continue;

                            //classic copy paste bug
                            return null;
                        }
                    }
                }

                // Picks, from the best-matching pairs, one whose chosen-side node has the same
                // type and text as the shared variable's chosen side, trying case-sensitive before
                // case-insensitive and the opposite side (passed through Inverse) after the chosen
                // side.
                var fixeInstances = successValues.FirstOrDefault(x => AreNodesDirtyVariable(model, isFirstBlock ? x.Item1 : x.Item2, isFirstBlock ? fv.Item1 : fv.Item2, true)) ??
                                    successValues.FirstOrDefault(x => AreNodesDirtyVariable(model, !isFirstBlock ? x.Item1 : x.Item2, isFirstBlock ? fv.Item1 : fv.Item2, true))?.Inverse() ??
                                    successValues.FirstOrDefault(x => AreNodesDirtyVariable(model, isFirstBlock ? x.Item1 : x.Item2, isFirstBlock ? fv.Item1 : fv.Item2, false)) ??
                                    successValues.FirstOrDefault(x => AreNodesDirtyVariable(model, !isFirstBlock ? x.Item1 : x.Item2, isFirstBlock ? fv.Item1 : fv.Item2, false))?.Inverse();

                if (fixeInstances == null)
                {
                    continue;
                }

                // Set when the picked pair came from an opposite-side branch; after the loop it
                // decides whether fixesLeft is passed through Inverse.
                isFirstNodesWron = !successValues.Contains(fixeInstances);
                // Type of the picked pair's node on the side opposite the chosen one; both shared
                // nodes must have this exact type name.
                var t = isFirstBlock ? fixeInstances.Item2 : fixeInstances.Item1;
                var fixType = model.GetTypeSymbol(t);

                if (new ITypeSymbol[]{
                    model.GetTypeSymbol(fv.Item2), model.GetTypeSymbol(fv.Item1)}.All(x => x?.FullName().Equals(fixType?.FullName(), StringComparison.InvariantCulture) ?? false))
                {
                    // Proceeds only if the shared node and the picked node sit at the same
                    // descendant index in their statements and are the same variable
                    // (IsTreeNotEqual is false), and one side of the picked pair equals the shared
                    // node in type and text.
                    if (!IsTreeNotEqual(model, (isFirstBlock ? subNodes : mainNodes).GetEnumerator(), (isFirstBlock ? mainNodes : subNodes).GetEnumerator(), isFirstBlock ? fv.Item2 : fv.Item1, isFirstBlock ? fv.Item1 : fv.Item2, isFirstBlock ? fixeInstances.Item1 : fixeInstances.Item2))
                        if (AreNodesDirtyVariable(model, fixeInstances.Item1, isFirstBlock ? fv.Item2 : fv.Item1) ||
                            AreNodesDirtyVariable(model, fixeInstances.Item2, isFirstBlock ? fv.Item2 : fv.Item1))
                        {
                            //Ситуации, когда во второй блоке фикс определяется как ошибка
                            var dirty = !AreNodesSomeVariable(model, isFirstBlock ? fv.Item2 : fv.Item1, fixeInstances.Item1);

                            //Проверка на одинаковые условия
                            if (fixes > 0 && (dirty ? fixeInstances.Item2 : fixeInstances.Item1).GetNormalizedText().Equals(fixesRight.Item1.GetNormalizedText(), StringComparison.InvariantCulture))
                                return null;
                            // A second accepted fix whose text equals the first recorded fix's
                            // text ends the check; otherwise the pair is kept unless renamed pairs
                            // sharing words with the fix map to other-side names that do not all
                            // share a word with each other.
                            fixes++;

                            //найденный рандом
                            var key = isFirstBlock || !dirty ? fv.Inverse() : fv;

                            //фиксируем рандом
                            var value = dirty ? fixeInstances : fixeInstances.Inverse();

                            //проводим проверку на спорные, но верные условия
                            var collisions = subVars.Where(x => HasPattern(isFirstBlock ? x.Item1 : x.Item2, isFirstBlock ? fixeInstances.Item1 : fixeInstances.Item2)).Select(x => isFirstBlock ? x.Item2 : x.Item1);
                            //есть расхождения в связях с переменными
                            if (collisions.Any() && !collisions.All(x => HasPattern(x, collisions.First())))
                                return null;

                            //фиксируем ошибку
                            fixesLeft = key;
                            // Only the last accepted shared pair is reported; earlier ones are
                            // overwritten.
                            fixesRight = value;
                        }
                }
            }


            // Nothing qualified as a mis-renamed identifier.
            if (fixesLeft == null || fixesRight == null)
                return null;

            if (isFirstNodesWron)
                fixesLeft = fixesLeft.Inverse();

            // a is the name the code points to as intended, b the identifier found in the code;
            // names equal ignoring case are not reported.
            var a = fixesRight.Item1;
            var b = fixesLeft.Item1;
            var aStr = a.GetNormalizedText();
            var bStr = b.GetNormalizedText();

            if (aStr.Equals(bStr, StringComparison.InvariantCultureIgnoreCase))
                return null;

            // b must resolve to a symbol with a containing symbol so the intended name can be
            // looked up beside it.
            var symbol = model.GetSymbol(b);

            if (symbol?.ContainingSymbol == null)
                return null;

            //Проверка имен на "глупое" копирование
            ISymbol copy = null;
            // With a containing type, the intended name is searched among that type's members;
            // otherwise among variables visible here and locals recorded for enclosing blocks.
            var type = symbol.ContainingSymbol.GetTypeSymbol();
            if (type != null)
            {
                copy = type.GetMembers().FirstOrDefault(x => x.Name.Equals(aStr, StringComparison.InvariantCultureIgnoreCase));
            }
            else
            {
                copy = model.GetSymbol(GetCurrentVariables(visitInfo).FirstOrDefault(x => model.GetSymbol(x)?.Name.Equals(aStr, StringComparison.InvariantCultureIgnoreCase) ?? false));
            }

            // Reports only if a symbol named like a exists and has the same kind as b; aStr then
            // takes that symbol's exact spelling.
            if (copy == null || copy.Kind != symbol.Kind || (aStr = copy.Name) == null)
                return null;

            string msg = AnalyzerResources.V3127Message;
            string verb = string.Format(AnalyzerResources.V3127VerboseMessage, aStr, bStr);

            // Ending lines of the shared pair are the reported lines and also the positions
            // ApplyLogic uses for its distance filter.
            var lines = new int[] { fixesLeft.Item1.GetEndingLineNumber(), fixesLeft.Item2.GetEndingLineNumber() };
            // The error is not written now; ApplyLogic invokes this action only after checking all
            // alerts of the block.
            return new Tuple<int[], Action>(lines, () => results.AppendError(this, lines, msg, verb, null, null, ""));
        }


        //Generate code pattern
        private string GeneratePatternFromNode(SyntaxNode node, IEnumerable<string> matchs)
        {
            // Builds lowercase token text with comparison, logical, arithmetic and bitwise
            // operators dropped, then deletes every renamed name; e.g. Use(x1 < limit); and Use(x2
            // < limit); with names x1, x2 both become use(limit);.
            var patternStr = string.Empty;
            var toks = node.DescendantTokens();

            foreach (var t in toks)
            {
                if (t.IsArithmeticOperation() ||
                    t.IsBitwiseOperation() ||
                    t.IsOperatorEqual("<") ||
                    t.IsOperatorEqual(">") ||
                    t.IsOperatorEqual("!") ||
                    t.IsOperatorEqual("<=") ||
                    t.IsOperatorEqual(">=") ||
                    t.IsOperatorEqual("==") ||
                    t.IsOperatorEqual("!=") ||
                    t.IsOperatorEqual("&") ||
                    t.IsOperatorEqual("&&") ||
                    t.IsOperatorEqual("||") ||
                    t.IsOperatorEqual("|")) continue;

                patternStr += t.ValueText.ToLower();
            }

            // Removal is plain substring replacement in list order, so a name that occurs inside a
            // longer token is removed from it as well.
            foreach (var current in matchs)
            {
                patternStr = patternStr.Replace(current.ToLower(), string.Empty);
            }

            return patternStr;
        }

        /// <summary>
        /// Есть ли здесь ошибка в коде?
        /// </summary>
        private bool IsOnceSimilar(SyntaxNode[] nodes1, SyntaxNode[] nodes2)
        {
            // Only single-statement windows qualify as a one-line match.
            if (nodes1.Length != 1 || nodes2.Length != 1)
                return false;

            if (nodes1[0].Kind() != nodes2[0].Kind())
                return false;

            //Для однострочных кейсов, которые генерируются при копипасте.
            if (nodes1[0] is ExpressionStatementSyntax)
            {
                // Expression statements are judged by their expression, so an assignment statement
                // matches, while other expression kinds fail the list below.
                return IsOnceSimilar(new SyntaxNode[] { (nodes1[0] as ExpressionStatementSyntax).Expression }, new SyntaxNode[] { (nodes2[0] as ExpressionStatementSyntax).Expression });
            }

            if (nodes1[0] is AssignmentExpressionSyntax)
            {
                return true;
            }

            // Besides assignments, only compound statements, blocks, lambdas, case labels and
            // local declarations of the same kind count as a match.
            if (!nodes1[0].IsKindEqual(SyntaxKind.DoStatement,
                                       SyntaxKind.ForEachStatement,
                                       SyntaxKind.ForEachVariableStatement,
                                       SyntaxKind.ForStatement,
                                       SyntaxKind.IfStatement,
                                       SyntaxKind.LockStatement,
                                       SyntaxKind.SwitchStatement,
                                       SyntaxKind.TryStatement,
                                       SyntaxKind.UsingStatement,
                                       SyntaxKind.WhileStatement,
                                       SyntaxKind.CaseSwitchLabel,
                                       SyntaxKind.Block,
                                       SyntaxKind.SimpleLambdaExpression,
                                       SyntaxKind.ParenthesizedLambdaExpression,
                                       SyntaxKind.AnonymousMethodExpression,
                                       SyntaxKind.LocalDeclarationStatement))
                return false;

            return true;
        }

        /// <summary>
        /// Joins each node's token texts, splits them into words with SplitStringOptions, returns
        /// -1 when the word counts differ, and otherwise counts a's words that also occur in b.
        /// </summary>
        private int GetPatternMatchs(SyntaxNode a, SyntaxNode b, bool ignoreCase = true)
        {
            var aStrs = SyntaxNodeUtils.SplitStringByStyle(
                String.Join(string.Empty, a.DescendantTokens().Select(x => x.ValueText)),
                SplitStringOptions);
            var bStrs = SyntaxNodeUtils.SplitStringByStyle(
                String.Join(string.Empty, b.DescendantTokens().Select(x => x.ValueText)),
                SplitStringOptions);

            if (aStrs.Count() != bStrs.Count())
                return -1;

            return aStrs.Count(x => bStrs.Any(y => x.Equals(y, ignoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture)));
        }

        /// <summary>
        /// True when at least one word is shared; the -1 count-mismatch result also reads as false.
        /// </summary>
        private bool HasPattern(SyntaxNode a, SyntaxNode b, bool ignoreCase = true) => GetPatternMatchs(a, b, ignoreCase) > 0;

        /// <summary>
        /// Same-variable test that ignores volatile access and treats conditional and plain member
        /// access of structs alike.
        /// </summary>
        private bool AreNodesSomeVariable(SemanticModelAdapter model, SyntaxNode node1, SyntaxNode node2) => SyntaxNodeUtils.AreNodesTheSameVariable(model, node1, node2, SyntaxNodeUtils.NodesComparrisonOptions.IgnoreVolatile | SyntaxNodeUtils.NodesComparrisonOptions.CompareStructConditionalAccessAndMemberAccess);
        //Копирование выражений вида cx2 = cy и потом AreNodesDirtyVariable(cx2, cx1)
        private bool AreNodesDirtyVariable(SemanticModelAdapter model, SyntaxNode node1, SyntaxNode node2, bool nameCaseSencetive = false)
        {
            // True when both nodes have types with the same full name and equal normalized text,
            // case-sensitive only when asked; a node without a type gives false.
            var t1 = model.GetTypeSymbol(node1);
            var t2 = model.GetTypeSymbol(node2);

            if (t1 == null || t2 == null || !t1.FullName().Equals(t2.FullName(), StringComparison.InvariantCulture))
                return false;

            var text1 = node1.GetNormalizedText();
            var text2 = node2.GetNormalizedText();
            if (!text1.Equals(text2, nameCaseSencetive ? StringComparison.InvariantCulture : StringComparison.InvariantCultureIgnoreCase))
                return false;

            return true;
        }

        /// <summary>
        /// Returns true when the target and fix nodes are not both found at the same descendant
        /// index in their window's statements, or are not the same variable.
        /// </summary>
        private bool IsTreeNotEqual(SemanticModelAdapter model, IEnumerator<SyntaxNode> targetOwns, IEnumerator<SyntaxNode> fixOwns, SyntaxNode targetNode, SyntaxNode fixNode, SyntaxNode fixMirror)
        {
            //проблема в таком случае: ip => ip1, cx1 => cx2, x == x2 -> x * cx1 ?= x2 * cx1 = x * cx2 && x2 * cx1 = x2 * cx2
            int tId = -1;
            int fId = -1;
            // Stops at the shorter sequence; each index is captured only in the first statement
            // that contains the node.
            while (targetOwns.MoveNext() && fixOwns.MoveNext())//нет коллекций
            {
                // Any stops at the first match, so tId ends as the zero-based index of targetNode
                // among the statement's descendants.
                if (tId == -1 && targetOwns.Current.Contains(targetNode))
                    targetOwns.Current.DescendantNodes().Any(x => { tId++; return x == targetNode; });
                if (fId == -1 && fixOwns.Current.Contains(fixNode))
                    fixOwns.Current.DescendantNodes().Any(x => { fId++; return x == fixNode; });
            }

            // An index left at -1 means the node was not found in its window.
            return tId == -1 || fId == -1 || tId != fId || !AreNodesSomeVariable(model, targetNode, fixNode);
        }
        #region IVisitorBlock

        /// <summary>
        /// Registers a handler that analyses the block once its visit ends, when every local
        /// declaration inside it has been recorded.
        /// </summary>
        public void VisitBlock(SemanticModelAdapter model, VisitInfo visitInfo, BlockSyntax node, AnalysisResults results)
        {
            visitInfo.AfterNodeVisit += (object s, AfterBlockVisitEventArgs a) =>
            {
                // Analysis runs before the block's entries are removed, so its own locals are
                // still available to GetCurrentVariables.
                ApplyLogic(a.Model, a.VisitInfo, (BlockSyntax)a.Node, a.Results);
                // Drops the declarators recorded for this block so they are not seen in later
                // lookups.
                _subLocalVars.RemoveAll(x => x.Item1 == a.Node);
            };
        }

        #endregion

        #region IVisitLocalDeclarationStatementRule

        public void VisitLocalDeclarationStatement(SemanticModelAdapter model, VisitInfo visitInfo, LocalDeclarationStatementSyntax node, AnalysisResults results)
        {
            // Nearest enclosing block; declarations outside any block are not recorded.
            var parentBlock = node.Ancestors(true).FirstOrDefault(x => x is BlockSyntax);
            if (parentBlock != null)
                _subLocalVars.Add(new Tuple<SyntaxNode, SyntaxNode[]>(parentBlock, node.Declaration.Variables.ToArray()));
        }

        #endregion

    }
}
