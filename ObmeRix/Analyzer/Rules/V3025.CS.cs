/*
 * Reports calls whose format string and supplied arguments disagree, meaning format items with no
 * matching argument or arguments that no item references. For a direct call to a method annotated
 * as formatting, each possible value of the format argument is compared with the arguments that
 * follow it. Other calls, and assignments to properties, take an interprocedural path instead.
 * That path follows a value into a callee where it is used as a format pattern and checks it at
 * that site. Both paths share PrintWarning for the comparison, GetFormatIndexes for parsing items,
 * and the message builders.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;


namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3025CSharpRule : ISingleErrorCodeRule, IVisitInvocationExpressionRule, IVisitAssignmentExpressionRule
    {
        /// <summary>
        /// Severity exposed through Level; nothing in this class changes it.
        /// </summary>
        private uint defaultLevel = 1;
        public string ErrorCode { get; } = V3025CSharpRule.errorCode;
        public AnalyzerType AnalyzerType => AnalyzerType.General;
        public uint Level => defaultLevel;
        public uint CWEId => 685;

        public const string errorCode = "V3025";

        /// <summary>
        /// PrintWarning returns false for patterns longer than this many characters, so the regex
        /// never runs on them.
        /// </summary>
        public const int MaxPatternFormatLength = 5000;

        public void VisitInvocationExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            InvocationExpressionSyntax node,
            AnalysisResults results)
        {
            ApplyRuleV3025(model, visitInfo, node, results);
        }

        private void ApplyRuleV3025(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            InvocationExpressionSyntax node,
            AnalysisResults results)
        {
            // Reports only if every non-empty candidate pattern yields a mismatch; the first
            // pattern that fits its arguments returns without reporting. The lists from the last
            // checked pattern feed the message. If all candidates are empty, the lists stay null
            // and nothing is reported.
            void ProcessFormatValue(StringVirtualValue value, int formatArgIndex, InvocationExpressionSyntax invocation, string baseMessage)
            {
                var formatArgumentsList = (List<Tuple<int, string>>)null;
                var formatIndexes = (List<int>)null;

                foreach (var formatPattern in value.Values)
                {
                    if (!string.IsNullOrEmpty(formatPattern))
                    {
                        if (PrintWarning(model, invocation, formatPattern, formatArgIndex, out formatArgumentsList, out formatIndexes))
                        {
                            continue;
                        }
                        else
                        {
                            return;
                        }
                    }
                }

                if (formatArgumentsList != null && formatIndexes != null)
                {
                    results.AppendError(
                        this,
                        node,
                        GetV3025Message(baseMessage, formatArgumentsList, formatIndexes),
                        GetV3025VerboseMessage(baseMessage, formatArgumentsList, formatIndexes)
                    );
                }
            }

            // Calls to methods without a format annotation are not compared directly; each
            // argument is traced interprocedurally instead, with a message naming its 1-based
            // ordinal, its text and the called name.
            if (!model.CheckMethodAnnotation(node, method => method.IsFormat, out var methodAnnotation))
            {
                var argumentList = node.ArgumentList;

                if (argumentList is null)
                {
                    return;
                }

                for (var i = 0; i < argumentList.Arguments.Count; i++)
                {
                    var argument = argumentList.Arguments[i].Expression;

                    CheckInterprocedual(
                        model,
                        visitInfo,
                        node,
                        argument,
                        string.Format(AnalyzerResources.V3025MessageInterproc, EnvironmentUtils.GetOrdinal((ulong)i + 1UL), argument.GetNormalizedText(), node.GetTokenName())
                    );
                }
                return;
            }

            // Scans annotated parameters from the last one down and stops at the first flagged as
            // a format string, so n ends as the highest such index, or -1 if there is none.
            var n = -1;
            for (int i = methodAnnotation.Arguments.Count - 1; i >= 0 && n < 0; i--)
            {
                if (methodAnnotation.Arguments[i].Format)
                {
                    n = i;
                }
            }
            int structArgIndex = n + 1;

            // Requires a format parameter and at least one argument after it; a format at index 0
            // needs two or more arguments, so a call passing only the format string is not checked
            // here.
            if (n < 0 || structArgIndex < 0 || node.ArgumentList.Arguments.Count <= structArgIndex)
            {
                return;
            }

            // The format argument may have several possible values; they are checked only when the
            // state is Set, so an unresolved string never produces a warning.
            var formatValue = model.GetStringVirtualValue(visitInfo.ParentContainer, node.ArgumentList.Arguments[n].Expression);

            if (formatValue.State == VirtualState.Set)
            {
                ProcessFormatValue(formatValue, n, node, string.Format(AnalyzerResources.V3025Message, node.GetTokenName()));
            }
        }

        /// <summary>
        /// Returns item numbers in match order, possibly repeated. The regex takes one to three
        /// digits right after '{', then an optional alignment such as ", -5" and an optional
        /// ":format" before '}'. A match counts only if the braces wrapping it form an odd number
        /// of pairs, so "{0}" and "{{{0}}}" yield 0 while the escaped "{{0}}" yields nothing.
        /// </summary>
        public static List<int> GetFormatIndexes(string stringBuffer)
        {
            var result = new List<int>();
            Regex regex = new Regex(@"(?<=\{)\d{1,3}(?=(, *-?\d{1,3} *)?(:.+)?\})", RegexOptions.IgnoreCase);

            MatchCollection m = regex.Matches(stringBuffer);

            foreach (Match match in m)
            {
                int index = 0;
                if (Int32.TryParse(match.Value, out index) && WrappedInCurlyBracesCount(match, stringBuffer) % 2 != 0)
                {
                    result.Add(index);
                }
            }
            return result;
        }

        /// <summary>
        /// Starts at the character before the digits and at the first '}' after them, then steps
        /// outward one character on each side while both are braces. For "{{0}}" the match is at 2
        /// and the first close is at 3. Two pairs are counted before the left edge ends the scan.
        /// </summary>
        private static int WrappedInCurlyBracesCount(Match match, string stringBuffer)
        {
            var countParenthesesPair = 0;
            var closeParenthesesIndex = stringBuffer.IndexOf('}', match.Index);

            for (var (openParenthesesIndex, closeParenthesesIndexTemp) = (match.Index - 1, closeParenthesesIndex);
                openParenthesesIndex >= 0 && openParenthesesIndex < closeParenthesesIndexTemp && closeParenthesesIndexTemp < stringBuffer.Length;
                openParenthesesIndex--, closeParenthesesIndexTemp++)
            {
                var (openChar, closeChar) = (stringBuffer[openParenthesesIndex], stringBuffer[closeParenthesesIndexTemp]);

                if (openChar != '{' || closeChar != '}')
                {
                    break;
                }
                
                ++countParenthesesPair;
            }

            return countParenthesesPair;
        }

        /// <summary>
        /// Builds two lists for one pattern and returns true when they disagree: formatIndexes
        /// keeps item numbers with no argument, and formatArgumentsList keeps arguments no item
        /// uses. It returns false with both lists empty in four cases: the pattern is too long,
        /// there is no argument list, no argument follows the format, or the arguments come as an
        /// array whose length cannot be seen.
        /// </summary>
        private bool PrintWarning(SemanticModelAdapter model,
            InvocationExpressionSyntax node,
            string formatPattern,
            int formatArgIndex,
            out List<Tuple<int, string>> formatArgumentsList,
            out List<int> formatIndexes)
        {
            formatArgumentsList = new List<Tuple<int, string>>();
            formatIndexes = new List<int>();

            if (formatPattern.Length > V3025CSharpRule.MaxPatternFormatLength)
            {
                return false;
            }
            if (node?.ArgumentList == null)
            {
                return false;
            }

            var arguments = node.ArgumentList.Arguments;
            var realCountArguments = arguments.Count - 1 - formatArgIndex;
            if (arguments.Count <= formatArgIndex + 1)
            {
                return false;
            }
           
            // The first argument after the format decides the shape: an inline array creation
            // supplies the items itself, and anything else counts as one value per remaining
            // argument.
            var firstArgument = arguments[formatArgIndex + 1].Expression;
            var variableArray = firstArgument as ArrayCreationExpressionSyntax;
            if (variableArray != null)
            {
                // The realCountArguments > 0 guard keeps the loop from touching a missing
                // Initializer, so new object[n] leaves the list empty and every item in the
                // pattern counts as unmatched.
                realCountArguments = variableArray.Initializer?.Expressions.Count ?? 0;
                for (var index = 0; realCountArguments > 0 && index < variableArray.Initializer.Expressions.Count; index++)
                {
                    formatArgumentsList.Add(new Tuple<int, string>(index, variableArray.Initializer.Expressions[index].ToString()));
                }
            }
            else
            {
                // A variable whose base type is System.Array may hold any number of elements, so
                // the pattern cannot be checked.
                if (firstArgument.IsKind(SyntaxKind.IdentifierName))
                {
                    var firstArgumentType = model.GetTypeSymbol(firstArgument);
                    if (firstArgumentType != null)
                    {
                        var baseType = firstArgumentType.BaseType;
                        if (baseType?.FullName() == typeof(Array).ToString())
                        {
                            return false;
                        }
                    }

                    // Item1 keeps the argument's position in the whole call, used only for the
                    // ordinal in the short message; the position within the list stands for the
                    // format item number.
                    for (var index = formatArgIndex + 1; index < arguments.Count; index++)
                    {
                        formatArgumentsList.Add(new Tuple<int, string>(index, arguments[index].Expression.ToString()));
                    }
                }
                else
                {
                    // A call returning an array is skipped for the same reason; any other call,
                    // like any other expression, counts as a single argument.
                    var invocationExpression = firstArgument as InvocationExpressionSyntax;
                    if (invocationExpression != null)
                    {
                        var type = invocationExpression.GetReturnType(model);
                        if (type != null && type.IsSubclassOf(model, "System", "Array"))
                        {
                            return false;
                        }

                        for (var index = formatArgIndex + 1; index < arguments.Count; index++)
                        {
                            formatArgumentsList.Add(new Tuple<int, string>(index, arguments[index].Expression.ToString()));
                        }
                    }
                    else
                    {
                        for (var index = formatArgIndex + 1; index < arguments.Count; index++)
                        {
                            formatArgumentsList.Add(new Tuple<int, string>(index, arguments[index].Expression.ToString()));
                        }
                    }
                }
            }

            // Duplicates are dropped and the numbers sorted, so an item used twice needs only one
            // argument.
            formatIndexes.AddRange(GetFormatIndexes(formatPattern).Distinct().ToList());
            formatIndexes.Sort();

            // Walks list positions from the end so RemoveAt never shifts a position still to be
            // visited; position p matches item {p}. For "{0} {2}" with arguments a and b, position
            // 1 finds no {1} and b stays, then position 0 removes {0} and a. That leaves {2}
            // unmatched and b unused.
            for (var index = formatArgumentsList.Count; index-- > 0;)
            {
                var i = formatIndexes.FindIndex(x => x == index);
                if (i >= 0)
                {
                    formatIndexes.RemoveAt(i);
                    formatArgumentsList.RemoveAt(index);
                }
            }

            return formatIndexes.Any() || formatArgumentsList.Any();
        }


        /// <summary>
        /// Short form: unmatched items are listed as {n} and unused arguments are named by ordinal
        /// from Item1, each joined with ", " with the trailing separator trimmed. A section is
        /// added only when its list is non-empty.
        /// </summary>
        private string GetV3025Message(string res, List<Tuple<int, string>> formatArgumentsList, List<int> formatIndexes)
        {
            var args = new StringBuilder();

            if (formatIndexes.Any())
            {
                for (int i = 0; i < formatIndexes.Count; i++)
                {
                    args.Append("{" + formatIndexes[i] + "}" + ", ");
                }

                res += ' ' + string.Format(AnalyzerResources.V3025FormatItems, args.ToString().TrimEnd(' ', ','));
            }

            if (formatArgumentsList.Any())
            {
                args.Clear();
                for (int i = 0; i < formatArgumentsList.Count; i++)
                {
                    args.Append(EnvironmentUtils.GetOrdinal((ulong)formatArgumentsList[i].Item1) + ", ");
                }

                res += ' ' + string.Format(AnalyzerResources.V3025FormatArgs, args.ToString().TrimEnd(' ', ','));
            }

            return res;
        }

        /// <summary>
        /// Same layout as GetV3025Message, but unused arguments are shown by their source text
        /// instead of their ordinal.
        /// </summary>
        private string GetV3025VerboseMessage(string res, List<Tuple<int, string>> formatArgumentsList, List<int> formatIndexes)
        {
            var args = new StringBuilder();

            if (formatIndexes.Any())
            {
                for (int i = 0; i < formatIndexes.Count; i++)
                {
                    args.Append("{" + formatIndexes[i] + "}" + ", ");
                }

                res += ' ' + string.Format(AnalyzerResources.V3025FormatItems, args.ToString().TrimEnd(' ', ','));
            }

            if (formatArgumentsList.Any())
            {
                args.Clear();
                for (int i = 0; i < formatArgumentsList.Count; i++)
                {
                    args.Append(formatArgumentsList[i].Item2 + ", ");
                }

                res += ' ' + string.Format(AnalyzerResources.V3025FormatArgs, args.ToString().TrimEnd(' ', ','));
            }

            return res;
        }

        /// <summary>
        /// A property assignment is checked like a call: the property access acts as the call site
        /// and the right side as the argument traced interprocedurally.
        /// </summary>
        public void VisitAssignmentExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            AssignmentExpressionSyntax node,
            AnalysisResults results)
        {
            if (model.GetSymbol(node.Left)?.Kind == SymbolKind.Property)
            {
                CheckInterprocedual(
                    model,
                    visitInfo,
                    node.Left,
                    node.Right,
                    string.Format(AnalyzerResources.V3025InterprocMessageProperty, node.Right)
                );
            }
        }

        /// <summary>
        /// Finds where the argument's value reaches a use annotated as a format pattern, then
        /// checks each non-empty candidate pattern against the arguments at that site. Unlike
        /// ProcessFormatValue, it reports every mismatching pattern separately, at the positions of
        /// the argument and the annotation, with an empty verbose message.
        /// </summary>
        private void CheckInterprocedual(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ExpressionSyntax invocation,
            ExpressionSyntax argument,
            string baseMessage)
        {
            var container = VirtualValuesFinder.Create(model, visitInfo.ParentContainer, invocation, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);

            var stringVirtualValue = VirtualValuesUtils.GetAnnotatedValuesFromArgument(model, container.GetVirtualValuesContainer(invocation), invocation, argument, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                .OfType<StringVirtualValue>()
                .FirstOrDefault();

            // Only the first string value found is examined. If the annotation's site is not an
            // invocation, the cast gives null and PrintWarning returns false.
            var annotation = (AnnotatedArgumentAnnotation)stringVirtualValue?.FindAnnotation(UtilizationEventType.FormatPattern, argument);

            if (annotation?.ValueAtSite is StringVirtualValue { State: VirtualState.Set } virtualValue)
            {
                foreach (var formatPattern in virtualValue.Values)
                {
                    if (!string.IsNullOrEmpty(formatPattern) && PrintWarning(model, annotation.Site as InvocationExpressionSyntax, formatPattern, annotation.ArgumentIndex, out var formatArgumentsList, out var formatIndexes))
                    {
                        visitInfo.Results.AppendError(this, AnalysisResults.GetPositionsOfNodes(argument, annotation), GetV3025Message(baseMessage, formatArgumentsList, formatIndexes), "");
                    }
                }
            }
        }
    }
}
