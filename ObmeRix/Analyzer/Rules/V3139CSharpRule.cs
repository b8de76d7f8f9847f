/*
 * Reports a switch statement in which two or three sections have equivalent bodies. Each eligible
 * section body is flattened into syntax nodes and joins the first group whose body is equivalent,
 * or else starts a new group. Every group of two or three sections then gets a warning level from
 * its comments, line span and labels. The lowest level not above three is reported once, on the
 * first meaningful line of each section in that group. A #if in a new group, or more than two
 * repeated groups, ends the visit with no report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Analyzer.Rules
{		
    public class V3139CSharpRule : ISingleErrorCodeRule, IVisitSwitchStatementRule
    {
        private class CaseRepeatDescription
        {
            public bool IsHaveIfDef {get; private set;}
            public bool IsHaveTodo {get; private set;}
            
            public bool IsOneLine {get; private set;}

            public readonly List<SwitchSectionSyntax> Sections = new List<SwitchSectionSyntax>();
            public IEnumerable<SyntaxNode> RepeatedNodes { get; private set; }
            /// <summary>
            /// Gets one entry per section that has a comment, so its count can be below
            /// Sections.Count.
            /// </summary>
            public readonly List<IEnumerable<string>> TriviasText = new List<IEnumerable<string>>();

            public uint WarningLevel;

            /// <summary>
            /// If the section holds #if, the constructor stops before adding it, which leaves
            /// Sections empty and RepeatedNodes null.
            /// </summary>
            public CaseRepeatDescription(SwitchSectionSyntax section, IEnumerable<SyntaxNode> blocklessCase)
            {
                CheckTrivias(section);

                if (IsHaveIfDef)
                    return;

                this.Sections.Add(section);
                this.RepeatedNodes = blocklessCase;
                // "x = 1; break;" written on one line counts as one-line, because break is cut as
                // meaningless; "Log(); x = 1;" on one line does not.
                this.IsOneLine = blocklessCase.First().GetLineNumber() == blocklessCase.Last().GetEndingLineNumber() && V3139CSharpRule.CutMeanlessNodes(blocklessCase).Count() == 1;
            }

            private void CheckTrivias(SwitchSectionSyntax section)
            {
                var trivias = section.DescendantTrivia();
                IsHaveIfDef = trivias.Any(x => x.Kind() == SyntaxKind.IfDirectiveTrivia);

                if (IsHaveIfDef)
                    return;

                var texts = GetStringsFromTrivia(trivias);

                if (!texts.Any())
                    return;

                IsHaveTodo = IsHaveTodo || texts.Any(x => x.IndexOf(TodoLiteral, 0, StringComparison.OrdinalIgnoreCase) > 0);

                TriviasText.Add(texts);
            }

            public bool CheckRepeatContainsCase(SwitchSectionSyntax section, IEnumerable<SyntaxNode> blocklessCase)
            {
                // The caller's Any stops at the first group that accepts the section, so a section
                // joins at most one group.
                if (!V3139CSharpRule.AreEquivalent(this.RepeatedNodes, blocklessCase))
                    return false;

                this.Sections.Add(section);
                this.IsOneLine &= blocklessCase.First().GetLineNumber() == blocklessCase.Last().GetEndingLineNumber();
               
                CheckTrivias(section);

                return true;
            }
        }
             
        public const string errorCode = "V3139";
        public const string unitTestErrorCode = "+V3139";
        private const string TodoLiteral = "todo";
        private const int MaxRepeatsToExit = 3;
        private const int MaxBlockRepeatsToExit = 2;
        private const int MaxRepeatsToReduceLevel = 2;
        public const uint MaxLevelToShow = 3;       
       
        public string ErrorCode => V3139CSharpRule.errorCode;
        public uint Level => 2;
        public uint CWEId => 0;
        public AnalyzerType AnalyzerType => AnalyzerType.General;       

        public void VisitSwitchStatement(SemanticModelAdapter model, Core.Walkers.VisitInfo visitInfo, SwitchStatementSyntax node, AnalysisResults results)
        {            
            var taigedCases = new List<CaseRepeatDescription>();           

            // Sections with a default label, or with a pattern label that has a when clause, are
            // never grouped.
            foreach (var section in node.Sections.Where(x => !x.Labels.Any(y => y is DefaultSwitchLabelSyntax
                                                                                || (y as CasePatternSwitchLabelSyntax)?.WhenClause != null)))
            {
                // With pattern labels, top-level returns stay as ReturnStatementSyntax nodes and
                // are later cut as meaningless. Otherwise the returned expression itself is kept
                // and compared.
                var blockless = CollectStatements(section.Statements, isReturnNeed: !section.Labels.Any(x => x is CasePatternSwitchLabelSyntax));
                // Skips sections made only of break, continue, bare returns, blocks or return
                // true/false, such as "case 1: return true;".
                if (!CutMeanlessNodes(blockless).Any())
                    continue;

                if (blockless.CountEqualTo(1) && IsThrowIgnoredException(model, blockless.First()))
                    continue;

                // CheckRepeatContainsCase adds the section to the matching group as a side effect,
                // so no new group may be created after it succeeds.
                if (taigedCases.Any(x => x.CheckRepeatContainsCase(section, blockless)))
                    continue;

                var caseDescription = new CaseRepeatDescription(section, blockless);
                if (caseDescription.IsHaveIfDef)
                    return;

                taigedCases.Add(caseDescription);
            }

            // With more than two groups of repeats, the switch is not reported.
            if (taigedCases.Count(x => x.Sections.Count > 1) > 2)
            {
                return;
            }

            // Only groups of two or three sections are candidates. This lazy query is enumerated
            // by both loops below, and both loops see the same group objects.
            var potentialErrors = taigedCases.Where(x => x.Sections.Count > 1 && x.Sections.Count < 4);

            foreach (var section in potentialErrors)
            {
                section.WarningLevel = this.GetWarningLevels(section, node);
            }

            CaseRepeatDescription errorCase = null;
            // uint.MaxValue marks a suppressed group. On a tie the earlier group wins, because the
            // comparison is strict.
            foreach (var section in potentialErrors)
            {
                if (section.WarningLevel <= MaxLevelToShow)
                {
                    if (errorCase == null || section.WarningLevel < errorCase.WarningLevel)
                    {
                        errorCase = section;
                    }
                }
            }

            if (errorCase != null)
            {
                // The list is never empty, because each grouped section passed the
                // meaningless-node check.
                var lines = errorCase.Sections.Select(x => V3139CSharpRule.CollectStatements(x.Statements, true).First().GetLineNumber());

                results.AppendError(this, lines, AnalyzerResources.V3139Message, "", errorCase.WarningLevel);
            }
        }

        /// <summary>
        /// Проверка на наличие инструкции, означающей, что в случае сработки исключение нам не понадобится и его отсутствие полностью намеренное
        /// </summary>
        /// <param name="model">Модель для проверки семантики</param>
        /// <param name="node">Node на проверку</param>
        private static bool IsThrowIgnoredException(SemanticModelAdapter model, SyntaxNode node)
        {
            // Only a throw that creates its exception in place qualifies, so "throw ex;" returns
            // false. The type is matched by simple name only.
            if (node is ThrowStatementSyntax throwStatement)
            {
                if (throwStatement.Expression is ObjectCreationExpressionSyntax creationExpression)
                {
                    var exceptionName = model.GetTypeSymbol(creationExpression)?.Name;
                    return exceptionName == "NotSupportedException" || exceptionName == "NotImplementedException";
                }
            }
            return false;
        }

        private uint GetWarningLevels(CaseRepeatDescription repeatToAnalyze, SwitchStatementSyntax node)
        {
            bool dublicateTodoInBlockls = false;
            // True when any section's comment list differs from the first one, for example "//
            // red" above one copy and "// blue" above another.
            var dublicatedTriviaInBlockless = repeatToAnalyze.TriviasText.Any() && !repeatToAnalyze.TriviasText.All(x => repeatToAnalyze.TriviasText.First().SequenceEqual(x));

            if (!(repeatToAnalyze.IsHaveTodo || dublicateTodoInBlockls))
            {
                if (dublicatedTriviaInBlockless || repeatToAnalyze.TriviasText.Count == 1)
                {
                    if (repeatToAnalyze.IsOneLine || CutMeanlessNodes(repeatToAnalyze.RepeatedNodes).Count(x => x is StatementSyntax) < 2)
                        return uint.MaxValue;
                }
            }

            // A one-line body shared by every section of the switch is not reported.
            if (repeatToAnalyze.Sections.Count == node.Sections.Count && repeatToAnalyze.IsOneLine)
                return uint.MaxValue;

            if (repeatToAnalyze.Sections.All(x => x.Labels.Count > 1))
            {
                return 3;
            }

            // Groups reaching this point have at most three sections, so this case means exactly
            // three.
            if (repeatToAnalyze.Sections.Count > 2)
                return MaxLevelToShow;

            // Two sections with one label each and no comments, such as "case 1: x = 1; break;"
            // and "case 5: x = 1; break;", get Level 2.
            return Level;
        }

        public static IEnumerable<string> GetStringsFromTrivia(IEnumerable<SyntaxTrivia> statements)
        {
            if (statements == null)
                return new List<string>();

            // Keeps only single-line and multi-line comment trivia. The result is lazy and is
            // evaluated again on each enumeration.
            return statements.Where(x => x.Kind() == SyntaxKind.SingleLineCommentTrivia || x.Kind() == SyntaxKind.MultiLineCommentTrivia).Select(x => x.ToString());
        }

        private static IEnumerable<SyntaxNode> CollectStatements(IEnumerable<SyntaxNode> statements, bool isReturnNeed = true)
        {
            var result = new List<SyntaxNode>();

            foreach(var node in statements)
            {
                result.AddRange(CollectStatements(node, isReturnNeed));
            }

            return result;
        }

        /// <summary>
        /// Функция, которая конструирует выражения, чтобы в дальнейшем сделать анализ на такие вещи как:
        /// 1) В случае ReturnStatement с выражением (если isReturnNeed) берём само возвращаемое выражение
        /// 2) В случае если мы внутри какого - то блока или фигурных скобок ( Switch ( x ) { Case 1: { Cons.writeln("Lol"); break; } }, то обходим блок
        /// 3) В случае с IfStatement обходим условие, if блок и else
        /// 4) В случае с foreach Statement обходим блок и саму его конструкцию
        /// 5) В случае ForStatement обходим его блок, объявления, условие и инкременты
        /// 6)В остальных случаях мы возрашаем конструкцию сразу таковой
        /// </summary>
        /// <param name="statement">Statement на анализ</param>
        /// <param name="isReturnNeed">Нужно ли проверять конструкцию возврата или нет</param>
        private static IEnumerable<SyntaxNode> CollectStatements(SyntaxNode statement, bool isReturnNeed = true)
        {
            var statements = new List<SyntaxNode>();

            if (statement is BlockSyntax block)
            {
                // Nested blocks always use isReturnNeed true, so only a section's own top-level
                // returns follow the caller's choice.
                statements.AddRange(CollectStatements(block.Statements, isReturnNeed: true));
            }
            else if ((statement is ReturnStatementSyntax returnStatement && returnStatement.Expression != null) && isReturnNeed)
            {
                // A return without an expression, or one reached with isReturnNeed false, falls
                // through to the last branch and is added as the statement itself.
                statements.Add(returnStatement.Expression);
            }                       
            else if(statement is IfStatementSyntax ifStatement)
            {
                if(ifStatement.Condition != null)
                    statements.Add(ifStatement.Condition);
                if (ifStatement.Statement != null)
                    statements.AddRange(CollectStatements(ifStatement.Statement, isReturnNeed: true));
                // Else is an ElseClauseSyntax and matches no branch here, so the whole clause is
                // added as one node and is not flattened.
                if (ifStatement.Else != null)
                    statements.AddRange(CollectStatements(ifStatement.Else, isReturnNeed: true));
            }
            else if(statement is ForEachStatementSyntax forEachStatement)
            {
                if(forEachStatement.Statement!=null)
                    statements.AddRange(CollectStatements(forEachStatement.Statement, isReturnNeed: true));
                if (forEachStatement.Expression != null)
                    statements.Add(forEachStatement.Expression);
            }
            else if(statement is ForStatementSyntax forStatement)
            {
                if(forStatement.Statement!=null)
                    statements.AddRange(CollectStatements(forStatement.Statement, isReturnNeed: true));
                if(forStatement.Declaration!=null)
                    statements.Add(forStatement.Declaration);
                if (forStatement.Condition != null)
                    statements.Add(forStatement.Condition);
                // For example, "for (int i = 0; i < n; i++) Do(i);" yields the statement Do(i);,
                // then int i = 0, then i < n, then i++.
                statements.AddRange(forStatement.Incrementors);
            }
            else
            {
                // Any other node, such as an expression statement or a while loop, is kept whole
                // and compared with its full subtree.
                if(statement!=null)
                    statements.Add(statement);
            }

            return statements;
        }

        /// <summary>
        /// Удаляет бесмысленные конструкции
        /// </summary>
        /// <param name="statements">То что нужно удалить бесмысленного, к примеру возврат голого статемента</param>
        private static IEnumerable<SyntaxNode> CutMeanlessNodes(IEnumerable<SyntaxNode> statements)
        {
            // The true/false literal case catches expressions that CollectStatements lifted out of
            // "return true;". Their parent is still the return statement.
            return statements.Where(x => !(x is ReturnStatementSyntax || x is ContinueStatementSyntax || x is BreakStatementSyntax || x is BlockSyntax ||
            (x.Parent is ReturnStatementSyntax && (x.Kind() == SyntaxKind.TrueLiteralExpression || x.Kind() == SyntaxKind.FalseLiteralExpression))));
        }

        private static bool AreEquivalent(IEnumerable<SyntaxNode> first, IEnumerable<SyntaxNode> second)
        {
            // An empty first list never matches, and neither do lists of different length.
            if (!first.Any() || first.Count() != second.Count())
                return false;

            for(int line = 0; line < first.Count(); line++)
            {
                // With topLevel false, whole subtrees are compared. SyntaxFactory.AreEquivalent
                // ignores trivia, so comments and spacing do not affect the match.
                if (!SyntaxFactory.AreEquivalent(first.ElementAt(line), second.ElementAt(line), topLevel: false))
                    return false;
            }
            return true;
        }   
    }
}
