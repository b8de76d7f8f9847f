/*
 * Reports a switch over an enum-typed value that has no default label and leaves a few of the
 * enum's constants without a case. ApplyRuleV3002 first discards non-enums, enums with fewer than
 * three fields, switches with enum cases inside disabled preprocessor text, and enums with
 * repeated values. It then compares the field names with label texts built by GetCases. The number
 * of missing names decides the outcome, and IsConstantNone and IsConstantEnd excuse
 * placeholder-like names. The missing names are joined into the verbose message. The level field
 * is reset on each visit and may be raised while the rule runs, so Level reflects the most recent
 * switch checked.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    using CommonTypes;
    using System.Runtime.CompilerServices;
    using Microsoft.CodeAnalysis.CSharp.Syntax;

    public class V3002CSharpRule : ISingleErrorCodeRule, IVisitSwitchStatementRule
    {
        public const string errorCode = "V3002";
        private const uint defaultLevel = (uint)WarningLevel.Low;
        /// <summary>
        /// Mutable severity behind Level; it starts each visit at Low and is raised only in the
        /// single-missing-constant case.
        /// </summary>
        private uint level = (uint)WarningLevel.Low;

        #region diagnostic info
        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public string ErrorCode => errorCode;
        public uint Level => level;
        public uint CWEId => 0;
        #endregion
        

        public void VisitSwitchStatement(SemanticModelAdapter model, VisitInfo visitInfo, SwitchStatementSyntax node, AnalysisResults results)
        {
            // Reset first, because the previous switch may have left the level raised.
            level = (uint)WarningLevel.Low;

            // enumName and enumConsts hold message text only when this returns true.
            if (ApplyRuleV3002(model, node, out string enumName, out string enumConsts))
            {
                results.AppendError(this, node, string.Format(AnalyzerResources.V3002Message,
                                                              enumName),
                                               string.Format(AnalyzerResources.V3002VerboseMessage,
                                                             enumName,
                                                             enumConsts)
                                    );
            }
        }

        private bool ApplyRuleV3002(SemanticModelAdapter model, SwitchStatementSyntax node, out string enumName, out string enumConsts)
        {
            const int minCountOfConsts = 3;
            var exprNode = node.Expression;
            var typeSymbol = model.GetTypeSymbol(exprNode);

            enumConsts = string.Empty;
            enumName = string.Empty;

            // Ends here when the switch expression has no resolved type or when that type has no
            // base type.
            if (typeSymbol?.BaseType == null)
            {
                return false;
            }

            // Only types whose base type is named Enum qualify, which are enum declarations.
            if (typeSymbol.BaseType.Name != typeof(Enum).Name)
            {
                return false;
            }

            enumName = typeSymbol.Name;

            // For an enum, the field members are its named constants. The query is lazy and is
            // re-enumerated by each Count() call below.
            var members = typeSymbol.GetMembers()
                                    .Where(member => member.Kind == SymbolKind.Field);

            // Enums with zero, one or two constants are never reported.
            if (members.Count() < minCountOfConsts)
            {
                return false;
            }

            // Skipped when an #if-excluded region holds a case for this enum, since such labels
            // are not among the parsed sections.
            if (SwitchContainsDisabledSections(node, enumName))
            {
                return false;
            }

            //If our enum contains two or more constants with the same value, we don't issue a warning.
            if (ContainsDuplicateConstants(members))
            {
                return false;
            }

            // Constant names, kept in the same order as the fields and later compared with the
            // label texts.
            var consts = members.Select(p => p.Name).ToList();

            var sectionLabels = node.Sections.Select(p => p.Labels);
            var caseLabels = new List<string>();
            // Each label becomes one string: the constant name for a case label, or the whole
            // label text for a label such as default:. A section with stacked labels adds one
            // entry per label.
            foreach (var item in sectionLabels)
            {
                //Because of the fall based constructions
                if (item.Count == 1)
                {
                    caseLabels.Add(GetCases(item.Single()));
                    continue;
                }
                caseLabels.AddRange(item.Select(p => GetCases(p)));
            }

            //If default is present in switch consruct, then don't issue.
            if (caseLabels.Any(lbl => string.Equals(lbl.Replace(" ", ""), "default:")))
                return false;

            // Lazy list of names that have no exactly equal label text. For example, enum {Red,
            // Green, Blue, Black} with cases Red and Green yields Blue, Black.
            var notInCasesConst = consts.Where(eMember => !caseLabels.Any(lbl => String.Equals(eMember, lbl)));

            var notInCasesCount = notInCasesConst.Count();

            // Silences switches that miss at least as many constants as they have labels. Five
            // constants with two cases gives 2 <= 3, so no warning; three cases with two missing
            // passes on.
            if (caseLabels.Count <= notInCasesCount)
                return false;

            // The count of missing constants picks the branch; zero, and five or more, are silent.
            switch (notInCasesCount)
            {
                case 0:
                    return false;
                case 1:
                    var oneAbsentConstant = notInCasesConst.Single();

                    // A lone missing placeholder name such as None or Unknown is not reported.
                    if (IsConstantNone(oneAbsentConstant))
                    {
                        return false;
                    }
                    else if (IsConstantEnd(oneAbsentConstant)  && String.Equals(oneAbsentConstant, consts.Last()))
                    {
                        // Also excused when the lone missing constant has an end-like name and is
                        // the last one declared.
                        return false;
                    }
                    else if (node.Parent.IsKind(SyntaxKind.Block))
                    {
                        // If the switch is followed in its block by a return, and every section is
                        // exactly one return statement, the missing value reaches that trailing
                        // return, so no warning is given.
                        var node_parent = (BlockSyntax)node.Parent;
                        var nodeIndex = node_parent.Statements.IndexOf(node);

                        // An index below the last one means another statement follows the switch.
                        if (nodeIndex < node_parent.Statements.Count - 1)
                        {
                            if (node_parent.Statements.ElementAt(nodeIndex + 1).IsKind(SyntaxKind.ReturnStatement)
                                && node.Sections.All(p => p.Statements.Count == 1 && p.Statements.Single().IsKind(SyntaxKind.ReturnStatement)))
                            {
                                return false;
                            }
                        }
                    }
                    //if two conditions are true
                    //1) there are more than three constants in enum
                    //2) only one constant is not in cases.
                    // then  increase warning level

                    if (members.Count() > minCountOfConsts)
                        SyntaxNodeUtils.IncreaseWarningLevel(ref level);

                    // Here enumConsts holds just the one missing name.
                    enumConsts = GetAbsentEnumConstsForMessage(notInCasesConst);

                    return true;
                case 2:
                    // Both names come from notInCasesConst, which keeps the order of consts.
                    var firstAbsentConst = notInCasesConst.First();
                    var secondAbsentConst = notInCasesConst.Last();

                    if (IsConstantNone(firstAbsentConst) && IsConstantEnd(secondAbsentConst)
                        && String.Equals(firstAbsentConst, consts.First()) && String.Equals(secondAbsentConst, consts.Last()))
                    {
                        // Excused when one name is none-like and the other end-like, and they are
                        // the first and last constants, in either order.
                        return false;
                    }
                    else if (IsConstantNone(secondAbsentConst) && IsConstantEnd(firstAbsentConst)
                        && String.Equals(secondAbsentConst, consts.First()) && String.Equals(firstAbsentConst, consts.Last()))
                    {
                        return false;
                    }

                    // Also excused when the end-like name is second to last and the none-like name
                    // is last, e.g. {A, B, C, Count, None}.
                    if (IsConstantNone(firstAbsentConst) && IsConstantEnd(secondAbsentConst)
                        && String.Equals(consts.ElementAt(consts.Count - 2), secondAbsentConst)
                        && String.Equals(consts.Last(), firstAbsentConst))
                    {
                        return false;
                    }

                    else if (IsConstantNone(secondAbsentConst) && IsConstantEnd(firstAbsentConst)
                        && String.Equals(consts.ElementAt(consts.Count - 2), firstAbsentConst)
                        && String.Equals(consts.Last(), secondAbsentConst))
                    {
                        return false;
                    }

                    enumConsts = GetAbsentEnumConstsForMessage(notInCasesConst);

                    return true;
                //If 3 or 4 constants were missed in switch statement.
                case 3:
                case 4:

                    // Three or four missing constants are reported with no name-based exceptions.
                    enumConsts = GetAbsentEnumConstsForMessage(notInCasesConst);

                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Case-insensitive substring test, so NotSet and UnknownValue both match; "na" must match
        /// the whole name.
        /// </summary>
        private bool IsConstantNone(string name)
        {
            var loweredName = name.ToLower();

            return loweredName.Contains("none")
                || loweredName.Contains("unknown")
                || loweredName.Contains("notavailable")
                || loweredName.Contains("any")
                || loweredName.Contains("invalid")
                || loweredName.Contains("never")
                || loweredName.Contains("undetermined")
                || loweredName.Contains("default")
                || loweredName.Contains("empty")
                || loweredName.Contains("notset")
                || loweredName.Contains("noset")
                || loweredName.Equals("na");
        }

        /// <summary>
        /// Case-insensitive substring test for sentinel-like names such as Count, MaxValue or
        /// EndMarker.
        /// </summary>
        private bool IsConstantEnd(string name)
        {
            var loweredName = name.ToLower();

            return loweredName.Contains("end") || loweredName.Contains("num")
                || loweredName.Contains("count") || loweredName.Contains("silent")
                || loweredName.Contains("all") || loweredName.Contains("max");
        }

        /// <summary>
        /// Looks for #if-excluded text containing "case EnumName", such as a disabled case
        /// Color.Blue:. It checks the leading trivia of every section and of the closing brace,
        /// which catches a disabled region after the last section.
        /// </summary>
        private bool SwitchContainsDisabledSections(SwitchStatementSyntax node, string enumName)
        {
            var switchSections = node.Sections;

            var enumCase = $"case {enumName}";

            Func<SyntaxTriviaList, bool> checkTrivia = ((SyntaxTriviaList trivia) =>
            {
                var disabledSectionTrivia = trivia.Where(p => p.Kind() == SyntaxKind.DisabledTextTrivia);

                return disabledSectionTrivia.Count() != 0 && disabledSectionTrivia.Any(p => p.ToString().Contains(enumCase));
            });

            if (switchSections.Any((p => checkTrivia(p.GetLeadingTrivia()))))
                return true;

            return checkTrivia(node.CloseBraceToken.LeadingTrivia);
        }

        /// <summary>
        /// True when two constant fields share a value, e.g. values 0, 1, 1. Fields without a
        /// constant value are ignored. Each value is counted against all the others, so the work
        /// grows with the square of the field count.
        /// </summary>
        private bool ContainsDuplicateConstants(IEnumerable<ISymbol> symbols)
        {
            var constants = symbols.Select(symbol => new { Symbol = symbol, field = (IFieldSymbol)symbol })
                                   .Where(a => a.field.HasConstantValue)
                                   .Select(a => a.field.ConstantValue);

            //This check looks for duplicate enum constants. If there are duplicates, the method will exit.
            foreach (var item in constants)
            {
                if (constants.Count(p => item.Equals(p)) > 1)
                {
                    return true;
                }
            }
            return false;
        }

        private string GetCases(SwitchLabelSyntax item)
        {
            if (item.IsTerminal())
                return item.ToString();

            // The last child is the label's value. For a qualified name such as Color.Red, its own
            // last child gives Red; a plain identifier is used as it stands.
            var children = item.ChildNodes().Last();
            var result = String.Empty;

            if (children.IsTerminal())
                result = children.ToString();
            else
                result = children.ChildNodes().Last().ToString();

            // A leading @ of an escaped identifier is dropped so the text matches the symbol name.
            return result.TrimStart('@');
        }

        /// <summary>
        /// Joins the names with ", ", e.g. "Blue, Black".
        /// </summary>
        private string GetAbsentEnumConstsForMessage(IEnumerable<string> notInSwitch)
        {
            const string separator = ", ";

            return String.Join(separator, notInSwitch);
        }
        
    }
}
