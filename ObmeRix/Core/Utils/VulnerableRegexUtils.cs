/*
 * Checks regex pattern strings found in analyzed C# code against two fixed lists of detector
 * regexes, and returns shortened excerpts of the parts that matched. The public entry points find
 * the pattern text for a call in one of three places: the analysis's string virtual values, an
 * origin annotation on the Regex receiver, or, when the value is unknown, the literal initializer
 * of the receiver's or argument's declaration. Each candidate string goes to IsUnsafeRegex, which
 * tries PatternList1 and then PatternList2. For each detector, PatternPreparation flattens it and
 * FindUnsafePatternsRecursive collects matches in the input and in pieces of those matches.
 * GetMatchesGroups keeps only matches whose first '(' is closed by their last ')' and splits each
 * into numbered groups, which CheckPatternList1 or CheckPatternList2 join into a display string.
 * The static regex fields are built once and the shown methods only read them, so calls share no
 * changing state.
 */
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Core.VirtualValues;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.Core.Utils
{
    internal static class VulnerableRegexUtils
    {
        private const int MessageAccuracy = 7;
        /// <summary>
        /// Detector matches longer than this many characters are neither collected nor split
        /// further in CollectPotentialUnsafeExpressions.
        /// </summary>
        private const int MaxPatternStringLength = 150;

        /// <summary>
        /// Check for static invocation
        /// </summary>
        /// <param name="invocation">Expression to check</param>
        /// <param name="model">Semantic model</param>
        public static bool IsStaticInvocation(InvocationExpressionSyntax invocation, SemanticModelAdapter model)
        {
            // If the invocation's symbol cannot be resolved, the call is treated as not static.
            var methodSymbol = model.GetSymbol(invocation);
            if (methodSymbol == null || !methodSymbol.IsStatic)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check for unsafe regex in not static invocation
        /// </summary>
        /// <param name="invocation">Expression to check</param>
        /// <param name="model">Semantic model</param>
        /// <param name="container"> Virtual Values </param>
        /// <param name="unsafeRegexes">Found unsafe regex </param>
        /// <param name="token"> issue's cancellation token </param>
        /// <returns>true if unsafe regex founded</returns>
        public static bool IsUnsafeNotStaticInvocation(InvocationExpressionSyntax invocation, SemanticModelAdapter model,
            VirtualValuesContainer container, CancellationToken token, out List<string> unsafeRegexes)
        {
            // The out list stays null when there is no receiver, when the origin annotation or its
            // string value is missing or unknown, and when the declaration fallback finds no
            // declaration.
            unsafeRegexes = null;
            // The receiver expression of the call. When GetCaller gives null, the method returns
            // false.
            var caller = invocation.GetCaller();
            if (caller != null)
            {
                // Resolves the virtual value that the receiver refers to. For example, a local
                // holding a Regex created earlier in the analyzed method.
                var reference = VirtualValuesUtils.GetReferenceVirtualValue(model, container, caller, cancellationToken: token);
                if (reference.State != VirtualState.Unknown)
                {
                    // Only the first annotation with origin VulnerableRegexPattern is used. The
                    // strings stored in its ValueAtSite are reported as they are; IsUnsafeRegex is
                    // not run on them again.
                    var annRegex = reference.Annotations.OfType<VariableAnnotation<OriginType>>()
                        .FirstOrDefault(ann => ann.Type == OriginType.VulnerableRegexPattern);
                    // A known reference without this annotation, or with an unknown string value,
                    // ends in false. The declaration fallback below is reached only when the
                    // reference itself is unknown.
                    if (!(annRegex?.ValueAtSite is StringVirtualValue strValue) || strValue.State == VirtualState.Unknown)
                    {
                        return false;
                    }

                    unsafeRegexes = new List<string>();
                    foreach (var annRegexValue in strValue.Values)
                    {
                        // Null entries in the value set are skipped. If every entry is null, the
                        // result is an empty list and false.
                        if(annRegexValue == null)
                        {
                            continue;
                        }
                        unsafeRegexes.Add(annRegexValue);
                    }

                    return unsafeRegexes.Count > 0;
                }

                // The reference state is unknown, so the literal initializer of the receiver's
                // field, variable or property is inspected instead.
                if (IsDefaultValueVulnerable(caller, model, out unsafeRegexes))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Check static invocations
        /// </summary>
        /// <param name="expression">Expression to check</param>
        /// <param name="unsafeRegexes">Found unsafe regex </param>
        /// <param name="model">Semantic model</param>
        /// <param name="container"> Virtual Values </param>
        /// <param name="token"> issue's cancellation token </param>
        /// <returns>true if unsafe regex founded</returns>
        public static bool IsUnsafeStaticInvocation(InvocationExpressionSyntax expression, SemanticModelAdapter model,
            VirtualValuesContainer container, CancellationToken token, out List<string> unsafeRegexes)
        {
            // Set as soon as any annotated argument yields an unsafe pattern. Later arguments are
            // still examined, so their results are gathered too.
            var founded = false;
            unsafeRegexes = null;
            // Calls to methods without an annotation are never checked, even when they take a
            // pattern string.
            var methodAnnotation = model.GetMethodAnnotation(expression);
            if (methodAnnotation == null)
            {
                return false;
            }

            var arguments = expression.GetArgumentExpressions(model);
            // Calls passing more than three arguments are skipped entirely and report nothing.
            if(arguments.Count > 3)
            {
                return false;
            }

            // Picks the positions of arguments whose annotation has the Regex flag set. The second
            // out value is not needed here.
            var indices = SyntaxNodeUtils.GetAnnotatedArgsIndices(arguments,
                methodAnnotation.Arguments, annotation => annotation.Regex, out _);
            foreach (var argumentIndex in indices)
            {
                // An annotated position past the last passed argument, such as an omitted optional
                // parameter, ends the loop. Positions after it are not examined.
                if (argumentIndex >= arguments.Count)
                {
                    break;
                }

                var regexArg = arguments[argumentIndex];
                var regexValue = VirtualValuesUtils.GetStringVirtualValue(model, container, regexArg, cancellationToken: token);
                // When the argument's string value is unknown, the initializer of the declaration
                // it names is checked instead. The continue keeps Values from being read for an
                // unknown value.
                if (regexValue.State == VirtualState.Unknown)
                {
                    if (IsDefaultValueVulnerable(regexArg, model, out unsafeRegexes))
                    {
                        founded = true;
                    }
                    continue;
                }

                // Every possible value of the argument is checked, and one unsafe value is enough
                // to report the call. The out list gathers what every unsafe value produced.
                foreach (var value in regexValue.Values)
                {
                    // Null members of the value set are skipped. Each non-null value is checked
                    // separately, so one constant among several possible values is enough.
                    if (value != null && IsUnsafeRegex(value, out var valueRegexes))
                    {
                        founded = true;
                        // The out list starts as null and is only created when the first unsafe
                        // value is found.
                        unsafeRegexes = unsafeRegexes ?? new List<string>();
                        unsafeRegexes.AddRange(valueRegexes);
                    }
                }
            }

            return founded;
        }

        /// <summary>
        /// Convert unsafe regexes to string, for example: 'regex1', 'regex2'
        /// </summary>
        /// <param name="unsafeRegexes">List of unsafe regexes</param>
        public static string UnsafeRegexesToString(List<string> unsafeRegexes)
        {
            // For an empty list the result is an empty string. For example, ["a+", "(b)*"] becomes
            // 'a+', '(b)*' with a comma and space only between items.
            string res = "";
            if (unsafeRegexes.Count == 0)
            {
                return res;
            }
            for (int i = 0; i < unsafeRegexes.Count; i++)
            {
                res += "'" + unsafeRegexes[i] + "'";
                if (i != unsafeRegexes.Count - 1)
                {
                    res += ", ";
                }
            }
            return res;
        }

        /// <summary>
        /// Check regex for possible vulnerable expressions
        /// </summary>
        /// <param name="regexStr">Regex pattern string to check</param>
        /// <param name="unsafeRegexes">List of potential unsafe regexes</param>
        public static bool IsUnsafeRegex(string regexStr, out List<string> unsafeRegexes)
        {
            // A null pattern gives false with a null out list. A non-null pattern that passes both
            // checks gives false with an empty list, taken from CheckPatternList2.
            if (regexStr == null)
            {
                unsafeRegexes = null;
                return false;
            }

            // PatternList2 is consulted only when PatternList1 found nothing. A string that both
            // lists would flag is therefore reported only in the PatternList1 form.
            if (CheckPatternList1(regexStr, out unsafeRegexes))
            {
                return true;
            }

            if (CheckPatternList2(regexStr, out unsafeRegexes))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check string virtual value for unsafe regexes
        /// </summary>
        /// <param name="value">String virtual value</param>
        /// <param name="unsafeRegexes">List of potential unsafe regexes</param>
        public static bool IsPotentiallyVulnerablePattern(StringVirtualValue value, out List<string> unsafeRegexes)
        {
            // Null input leaves the out list null. Any other input gets a fresh list, even when
            // nothing is found.
            unsafeRegexes = null;
            if (value == null)
            {
                return false;
            }

            unsafeRegexes = new List<string>();
            // The value's State is not checked. An empty or unknown value set simply gives an
            // empty list and false.
            foreach (var pattern in value.Values)
            {
                if(pattern == null)
                {
                    continue;
                }
                // Results from every pattern in the set are appended in order. Excerpts that
                // repeat across different patterns are not removed.
                if (IsUnsafeRegex(pattern, out var unsafePatterns))
                {
                    unsafeRegexes.AddRange(unsafePatterns);
                }
            }

            if (unsafeRegexes.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check expressions literal and conditional expressions for unsafe regex
        /// </summary>
        /// <param name="expression">Expression for check</param>
        /// <param name="model">Semantic model</param>
        /// <param name="unsafeRegexes">List of potential unsafe regexes</param>
        /// <returns>true if expression is literal or conditional expressions with unsafe regex</returns>
        public static bool IsDefaultValueVulnerable(ExpressionSyntax expression, SemanticModelAdapter model, out List<string> unsafeRegexes)
        {
            // Null is returned in the out list when no declaration is found. A declaration of
            // another kind leaves an empty list.
            unsafeRegexes = null;
            // Resolves the syntax that declares what the expression refers to. Expressions without
            // such a declaration, such as literals, end here with false.
            var declaration = SyntaxNodeUtils.GetDeclaringSyntax(expression, model);
            if (declaration == null)
            {
                return false;
            }

            unsafeRegexes = new List<string>();
            // The variable-declarator reader is tried first. It returns true for any declarator,
            // even one that yields no strings, so the property reader runs only for other kinds of
            // node.
            if (TryGetStringsFromField(declaration, out var regexValues)
                || TryGetStringsFromProperty(declaration, out regexValues))
            {
                foreach (var text in regexValues)
                {
                    // IsUnsafeRegex handles each collected string on its own, and every excerpt it
                    // returns is kept.
                    if (IsUnsafeRegex(text, out var regexes))
                    {
                        unsafeRegexes.AddRange(regexes);
                    }
                }

                if (unsafeRegexes.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds display excerpts from the PatternList1 detectors. Within a detector, excerpts are
        /// deduplicated; the loop stops at the first detector that yields any excerpt.
        /// </summary>
        private static bool CheckPatternList1(string regexString, out List<string> unsafeRegexes)
        {
            // Groups 1 to 7 are read. Group 8 of the PatternList1 detectors is matched but never
            // extracted.
            int[] groupNumbers = { 1, 2, 3, 4, 5, 6, 7 };
            unsafeRegexes = new List<string>();
            foreach (var pattern in PatternList1)
            {
                // Each entry of the list holds the texts of groups 1 to 7 for one candidate, at
                // positions 0 to 6.
                var list = GetMatchesGroups(regexString, groupNumbers, pattern, recursiveCheck: true);
                foreach (var groups in list)
                {
                    var str = "";
                    // The loop variable is the group number, so the text of group i sits at
                    // position i - 1.
                    for (int i = 1; i <= groups.Count; i++)
                    {
                        switch (i)
                        {
                            // Group 2 is never copied whole. At most its last few characters show
                            // up through the group 3 case below.
                            case 2:
                                continue;
                            case 3:
                                // A long group 3 keeps only its last 7 characters. For example, a
                                // 10-character group becomes "..." followed by its final 7
                                // characters.
                                if (groups[i - 1].Length > 7)
                                {
                                    str += "..." + groups[i - 1].Substring(groups[i - 1].Length - 7, 7);
                                    break;
                                }
                                else if (groups[1].Length > 0 && groups[i - 1].Length < 7)
                                {
                                    // L is how many characters of group 2 still fit before group 3
                                    // within a 7-character window. Example: group 2 "abcdefgh" and
                                    // group 3 "\d" give L = 5, so the text "...defgh\d" is added.
                                    int L = 7 - groups[i - 1].Length;
                                    if (groups[1].Length > L && L > 0)
                                    {
                                        str += "..." + groups[1].Substring(groups[1].Length - L, L) + groups[i - 1];
                                    }
                                    else
                                    {
                                        str += groups[1] + groups[i - 1];
                                    }
                                    break;
                                }
                                str += groups[i - 1];
                                break;
                            case 5:
                                // A non-empty group 5 is collapsed to "..." and an empty one adds
                                // nothing. Group 5's own text is never shown.
                                str += groups[i - 1].Length > 0 ? "..." : groups[i - 1];
                                break;
                            default:
                                str += groups[i - 1];
                                break;
                        }
                    }

                    // Empty excerpts are dropped, and identical excerpts from different candidates
                    // are kept once.
                    if (str.Length > 0 && !unsafeRegexes.Contains(str))
                    {
                        unsafeRegexes.Add(str);
                    }
                }

                // The first detector that produces any excerpt wins, and the later detectors in
                // PatternList1 are not run.
                if (unsafeRegexes.Count > 0)
                {
                    break;
                }
            }
            return unsafeRegexes.Count > 0;
        }

        /// <summary>
        /// Builds display excerpts from the PatternList2 detectors, with the same deduplication and
        /// first-detector-wins rule as CheckPatternList1.
        /// </summary>
        private static bool CheckPatternList2(string regexString, out List<string> unsafeRegexes)
        {
            // Groups 1 to 10 are read. Group 11 of the PatternList2 detectors is matched but never
            // extracted.
            int[] groupNumbers = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
            unsafeRegexes = new List<string>();
            foreach (var pattern in PatternList2)
            {
                var listArrStr = GetMatchesGroups(regexString, groupNumbers, pattern, recursiveCheck: true);
                foreach (var groups in listArrStr)
                {
                    // trimmingStr[i - 1] records that group i ended in "...". Later cases use it
                    // so that two ellipses never follow each other.
                    var trimmingStr = new bool[groups.Count];
                    var str = "";
                    for (var i = 1; i <= groups.Count; i++)
                    {
                        switch (i)
                        {
                            case 2:
                                // A non-empty group 2 collapses to "...".
                                if (groups[i - 1].Length > 0)
                                {
                                    str += "...";
                                    trimmingStr[i - 1] = true;
                                }

                                break;
                            case 3:
                                // Group 3 adds its own "..." only when group 2 did not already add
                                // one, so groups 2 and 3 together show at most one ellipsis.
                                if (groups[i - 1].Length > 0 && !trimmingStr[1])
                                {
                                    str += "...";
                                    trimmingStr[i - 1] = true;
                                }
                                break;
                            case 7:
                                // trimmingStr[5] belongs to group 6. If group 6 was cut short, a
                                // non-empty group 7 adds nothing.
                                if (groups[i - 1].Length > 0 && !trimmingStr[5])
                                {
                                    str += "...";
                                    trimmingStr[i - 1] = true;
                                }

                                break;
                            case 8:
                                // Group 8 collapses to "..." only when neither group 6 nor group 7
                                // already ended in one.
                                if (groups[i - 1].Length > 0 && !trimmingStr[6] && !trimmingStr[5])
                                {
                                    str += "...";
                                    trimmingStr[i - 1] = true;
                                }

                                break;
                            case 4:
                            case 6:
                                // Groups 4 and 6 keep their first 7 characters. For example,
                                // "abcdefghij" becomes "abcdefg..." and sets the flag for that
                                // group.
                                if (groups[i - 1].Length > 7)
                                {
                                    str += groups[i - 1].Substring(0, 7) + "...";
                                    trimmingStr[i - 1] = true;
                                    break;
                                }

                                str += groups[i - 1];
                                break;
                            case 5:
                                // Group 5 shows its first and last character around an ellipsis.
                                // For example, "|ab|" becomes "|...|", a single character is shown
                                // as is, and an empty group adds nothing.
                                if (groups[i - 1].Length == 1)
                                {
                                    str += groups[i - 1];
                                }
                                else if (groups[i - 1].Length > 1)
                                {
                                    str += groups[i - 1][0] + "..." + groups[i - 1].Last();
                                }

                                break;
                            default:
                                // Groups 1, 9 and 10 are copied unchanged. For example, groups
                                // "(", "a+", "|", "a+", ")", "*" with the others empty give
                                // "(a+|a+)*".
                                str += groups[i - 1];
                                break;
                        }
                    }

                    if (str.Length > 0 && !unsafeRegexes.Contains(str))
                    {
                        unsafeRegexes.Add(str);
                    }
                }

                // Stops at the first PatternList2 detector that yields an excerpt, as in
                // CheckPatternList1.
                if (unsafeRegexes.Count > 0)
                {
                    break;
                }
            }

            return unsafeRegexes.Count > 0;
        }

        /// <summary>
        /// Returns one list of group texts per candidate substring, ordered as groupNumbers. Only
        /// candidates that pass CheckFirstAndLastRoundBracketInPair are kept.
        /// </summary>
        private static List<List<string>> GetMatchesGroups(string regexString, int[] groupNumbers, Regex unsafePattern, bool recursiveCheck = false, char groupsSeparator = ' ')
        {
            // A flattened copy of the detector is built on every call, with the detector's options
            // and timeout.
            var pattern = PatternPreparation(unsafePattern);

            var potentialUnsafeExpressions = new List<string>();
            // Collects the candidate substrings of the input that the detector matches, after
            // nested repeats are removed.
            FindUnsafePatternsRecursive(regexString, pattern, potentialUnsafeExpressions);

            var list = new List<List<string>>();
            foreach (var match in potentialUnsafeExpressions)
            {
                var groupsList = new List<string>();

                string strMatch = "";
                foreach (var i in groupNumbers)
                {
                    try
                    {
                        // The substitution ${i} replaces each detector match inside the candidate
                        // with the text of group i. Any part of the candidate that the detector
                        // does not match on its own is copied unchanged into every group's text.
                        string str = pattern.Replace(match, string.Format("${{{0}}}", i));
                        groupsList.Add(str);
                        strMatch += str;
                    }
                    catch
                    {
                
                        // If Replace throws, for example on the half-second match timeout, an
                        // empty entry is added so that positions still line up with groupNumbers.
                        groupsList.Add("");
                    }
                }
                // The bracket check runs on all extracted group texts joined together, not on the
                // candidate itself.
                if(CheckFirstAndLastRoundBracketInPair(strMatch))
                    list.Add(groupsList);
            }

            return list;
        }

        /// <summary>
        /// Adds every detector match of at most MaxPatternStringLength characters to the shared
        /// list. It then recurses on the part after the match's first '(' and on the part before
        /// its last ')'. For example, the match "(a+)+b" leads to checks of "a+)+b" and "(a+".
        /// </summary>
        internal static void CollectPotentialUnsafeExpressions(string regexStr, Regex pattern, List<string> potentialUnsafeExpressions, int stopCount = 10)
        {
            try
            {
                // MatchCollection runs the matching lazily while the loop enumerates it. A timeout
                // raised there is therefore still inside the try.
                MatchCollection matches = pattern.Matches(regexStr);
                // A depth limit: the top call starts at 10 and each nested call passes one less,
                // so at most ten levels add matches.
                if (stopCount == 0)
                {
                    return;
                }
                foreach (Match match in matches)
                {
                    if (match.Success && match.Value.Length <= MaxPatternStringLength)
                    {
                        potentialUnsafeExpressions.Add(match.Value);
                        var idx = match.Value.IndexOf('(');
                        if (idx >= 0)
                        {
                            CollectPotentialUnsafeExpressions(match.Value.Substring(idx + 1), pattern, potentialUnsafeExpressions, stopCount-1);
                        }

                        idx = -1;
                        // Finds the last ')' in the match. The text before it drops the outer
                        // closing part so that an inner construct can match on its own.
                        for (int i = match.Value.Length - 1; i >= 0; i--)
                        {
                            if (match.Value[i] == ')')
                            {
                                idx = i;
                                break;
                            }
                        }

                        if (idx >= 0)
                        {
                            CollectPotentialUnsafeExpressions(match.Value.Substring(0, idx), pattern, potentialUnsafeExpressions, stopCount - 1);
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Adds candidates to regexUnsafeExpressions in reverse order of collection. A candidate is
        /// skipped when an already kept expression contains it.
        /// </summary>
        private static void FindUnsafePatternsRecursive(string regexStr, Regex pattern, List<string> regexUnsafeExpressions)
        {
            var potentialUnsafeExpressions = new List<string>();
            CollectPotentialUnsafeExpressions(regexStr, pattern, potentialUnsafeExpressions);
            // Collection adds an outer match before the pieces found inside it, so reversing puts
            // the last-found pieces first.
            potentialUnsafeExpressions.Reverse();
            foreach (var expr in potentialUnsafeExpressions)
            {
                // A candidate equal to, or a substring of, any expression already kept is skipped.
                // Repeated matches from the recursion are therefore added only once.
                bool notIncluded = regexUnsafeExpressions.All(x => !x.Contains(expr));
                if (notIncluded)
                {
                    regexUnsafeExpressions.Add(expr);
                }
            }
        }

        /// <summary>
        /// The detector sources are laid out over many indented lines, and none uses
        /// RegexOptions.IgnorePatternWhitespace. That layout would be matched literally unless each
        /// line is trimmed and the lines are joined back together.
        /// </summary>
        private static Regex PatternPreparation(Regex pattern)
        {
            // ToString returns the pattern text the Regex was built from. Splitting on '\n' gives
            // one entry per source line.
            var strings = pattern.ToString().Split('\n').ToArray();
            for (int i = 0; i < strings.Length ; i++)
            {
                strings[i] = strings[i].Trim();
                strings[i] = strings[i].Trim('\r');
            }
            var sb = new StringBuilder();
            foreach (var str in strings)
            {
                sb.Append(str);
            }

            // The joined text is compiled with the source's options and timeout, so the
            // half-second limit still applies.
            return new Regex(sb.ToString(), pattern.Options, pattern.MatchTimeout);
        }

        /// <summary>
        /// Checks that the '(' opening the string is the one closed by the last ')'. For example,
        /// "(a(b))" gives true and "(a)(b)" gives false, because the last ')' closes the '(' at
        /// index 3, not index 0.
        /// </summary>
        private static bool CheckFirstAndLastRoundBracketInPair(string str)
        {
            // The two starting values differ, so a string without any round bracket gives false.
            int lastBracketsPairIdx = -2;
            int firstBracketsPairIdx = -1;

            var openBracketsList = new List<int>();
            for (int i = 0; i < str.Length; i++)
            {
                // A character right after a backslash is not treated as a bracket.
                if (i != 0 && str[i - 1] == '\\')
                    continue;
                if (str[i] == '(')
                {
                    openBracketsList.Add(i);
                    if (firstBracketsPairIdx < 0)
                        firstBracketsPairIdx = i;
                }
                else if (str[i] == ')')
                {
                    // A ')' with no open '(' left before it gives false at once. An unclosed '('
                    // does not on its own change the result.
                    if (openBracketsList.Count > 0)
                    {
                        lastBracketsPairIdx = openBracketsList.Last();
                        openBracketsList.Remove(lastBracketsPairIdx);
                    }
                    else
                        return false;
                }
            }
            // lastBracketsPairIdx holds the opening index matched by the most recent ')'. It
            // equals the first '(' only when that ')' closed the outermost group.
            return lastBracketsPairIdx == firstBracketsPairIdx;
        }

        /// <summary>
        /// Reads pattern strings from any variable declarator, whether field or local. Returns true
        /// for every declarator, even when its initializer yields nothing.
        /// </summary>
        private static bool TryGetStringsFromField(SyntaxNode declaration, out List<string> values)
        {
            values = new List<string>();

            if (declaration is VariableDeclaratorSyntax fieldDeclaration)
            {
                // The initializer is tried as a string literal, then as new Regex(...), then as a
                // conditional expression. A missing initializer yields no strings.
                if (TryGetStringFromLiteral(fieldDeclaration.Initializer?.Value, out var value))
                {
                    values.Add(value);
                }
                else if (TryGetStringFromCreationObject(fieldDeclaration.Initializer?.Value, out var createdObjectValues))
                {
                    values.AddRange(createdObjectValues);
                }
                else if (TryGetStringsFromConditional(fieldDeclaration.Initializer?.Value, out var conditionalValues))
                {
                    values.AddRange(conditionalValues);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads pattern strings from a property, looking first at an expression body and then at
        /// the get accessor. Returns false for non-properties and for properties with neither a
        /// usable expression body nor a get accessor.
        /// </summary>
        private static bool TryGetStringsFromProperty(SyntaxNode declaration, out List<string> values)
        {
            values = new List<string>();

            if (declaration is PropertyDeclarationSyntax propertyDeclaration)
            {
                // An expression-bodied property (=> "...") returns the literal at once.
                if (TryGetStringFromLiteral(propertyDeclaration.ExpressionBody?.Expression, out var regexValue))
                {
                    values.Add(regexValue);
                    return true;
                }

                // A conditional is tried before a Regex creation. Both write the same out list, so
                // it holds whichever reader succeeded.
                if (TryGetStringsFromConditional(propertyDeclaration.ExpressionBody?.Expression, out var conditionalValues)
                    || TryGetStringFromCreationObject(propertyDeclaration.ExpressionBody?.Expression, out conditionalValues))
                {
                    values.AddRange(conditionalValues);
                    return true;
                }

                // An accessor list is only consulted when the property has no usable expression
                // body. An auto-property's getter counts as found but yields no strings.
                var getAccessor = propertyDeclaration.AccessorList?.Accessors
                    .FirstOrDefault(accessor => accessor.IsKind(SyntaxKind.GetAccessorDeclaration));
                if (getAccessor != null)
                {
                    if (getAccessor.Body != null)
                    {
                        // Only return statements written directly in the getter's block are read.
                        // Returns nested inside if blocks or loops are not seen.
                        foreach (var returnStatement in getAccessor.Body.Statements.OfType<ReturnStatementSyntax>())
                        {
                            if (TryGetStringFromLiteral(returnStatement.Expression, out regexValue))
                            {
                                values.Add(regexValue);
                            }
                            else if (TryGetStringsFromConditional(returnStatement.Expression, out conditionalValues)
                                || TryGetStringFromCreationObject(returnStatement.Expression, out conditionalValues))
                            {
                                values.AddRange(conditionalValues);
                            }
                        }
                    }
                    else if (getAccessor.ExpressionBody?.Expression != null)
                    {
                        if (TryGetStringFromLiteral(getAccessor.ExpressionBody.Expression, out regexValue))
                        {
                            values.Add(regexValue);
                        }
                        else if (TryGetStringsFromConditional(getAccessor.ExpressionBody.Expression, out conditionalValues)
                            || TryGetStringFromCreationObject(getAccessor.ExpressionBody.Expression, out conditionalValues))
                        {
                            values.AddRange(conditionalValues);
                        }
                    }
                    // Any get accessor makes the result true, even when no string was extracted.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Recognises only new Regex(...) written with the simple name Regex. Qualified names and
        /// target-typed new(...) do not match, so false is returned.
        /// </summary>
        private static bool TryGetStringFromCreationObject(ExpressionSyntax expression, out List<string> values)
        {
            values = new List<string>();
            if (expression is ObjectCreationExpressionSyntax objectCreation
                && objectCreation.Type is IdentifierNameSyntax createdIdentifier)
            {
                if(createdIdentifier.Identifier.Text == "Regex")
                {
                    // A Regex creation with three or more arguments gives false, so the caller
                    // falls through to its next reader.
                    if(objectCreation.ArgumentList?.Arguments.Count >= 3)
                    {
                        return false;
                    }
                    // The pattern is taken from the first argument only. A literal is tried first,
                    // then a conditional; anything else yields an empty list.
                    var arg = objectCreation.ArgumentList?.Arguments.FirstOrDefault()?.Expression;
                    if (TryGetStringFromLiteral(arg, out var regexValue))
                    {
                        values.Add(regexValue);
                    }
                    else if (TryGetStringsFromConditional(arg, out var conditionalValues))
                    {
                        values.AddRange(conditionalValues);
                    }

                    // A recognised Regex creation returns true even when the first argument
                    // yielded no string.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only string literal expressions give a value. Numeric, character and null literals
        /// return false with a null value.
        /// </summary>
        private static bool TryGetStringFromLiteral(ExpressionSyntax expression, out string value)
        {
            value = null;
            if (expression is LiteralExpressionSyntax literalExpression
                && literalExpression.IsKind(SyntaxKind.StringLiteralExpression))
            {
                value = GetStringValueFromToken(literalExpression.Token);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Takes both branches of a conditional when they are literals of any kind. A non-string
        /// literal such as null goes through GetStringValueFromToken and comes back as its raw text
        /// "null".
        /// </summary>
        private static bool TryGetStringsFromConditional(ExpressionSyntax expression, out List<string> values)
        {
            values = new List<string>();
            if (expression is ConditionalExpressionSyntax conditional)
            {
                if (conditional.WhenTrue is LiteralExpressionSyntax thenLiteral)
                {
                    values.Add(GetStringValueFromToken(thenLiteral.Token));
                }

                if (conditional.WhenFalse is LiteralExpressionSyntax elseLiteral)
                {
                    values.Add(GetStringValueFromToken(elseLiteral.Token));
                }

                // Any conditional returns true, even when neither branch is a literal. Nested
                // conditionals in a branch are not followed.
                return true;
            }

            return false;
        }

        /// <summary>
        /// A non-empty string literal token yields its compiled value, with escape sequences
        /// resolved. Otherwise strips up to two leading @ or $ characters and the enclosing
        /// quotes. When the captured value is empty, the full
        /// raw token text is returned instead. A token without quotes matches nothing and comes
        /// back unchanged.
        /// </summary>
        private static string GetStringValueFromToken(SyntaxToken token)
        {
            if (token.IsKind(SyntaxKind.StringLiteralToken) && !string.IsNullOrEmpty(token.ValueText))
            {
                return token.ValueText;
            }

            string value = stringValuePattern.Replace(token.Text, "${value}");
            if (string.IsNullOrEmpty(value))
            {
                return token.Text;
            }

            return value;
        }

        /// <summary>
        /// The value capture is greedy, so it runs from the first quote to the last quote on the
        /// same line. Without RegexOptions.Singleline it cannot cross a line break.
        /// </summary>
        private static Regex stringValuePattern = new Regex(@"[@$]{0,2}\""(?<value>.*)\""");

        /// <summary>
        /// The first detector set, used by CheckPatternList1. Each entry defines numbered groups 1
        /// to 8, of which groups 1 to 7 are extracted. Each is compiled with Singleline,
        /// CultureInvariant and a half-second timeout, and is flattened by PatternPreparation
        /// before use.
        /// </summary>
        static List<Regex> PatternList1 = new List<Regex> {
            new Regex(@"
                (?<1>(((?!\\)\((?!\?>))))

                (?<2>((((\((?<!\\\S).+?\)(?<!\\\S))
                        |((\[(?<!\\\S))([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S)))
                        |(\\k\<.+?\>(?<!\\\S))
                        |(\\\S)
                        |([^\(\)\[\]]|\\(?<!\\\S)[\(\)\[\]]))
                        ((([*?](?<!\\\S))\??)|(\{(?<!\\\S)0\,\})))
                    |((\((?<!\\\S)\?(=|<=|<!|!)([^\(\)\[\]]|\\(?<!\\\S)[\(\)\[\]])+?(\)(?<!\\\S))))
                    |((\.(?<!\\\S))((([+*?](?<!\\\S)\??)|(\{\d+?\,\d*?\})))?)
                    |((\\[wWdDS])(([+*?](?<!\\\S)\??)|(\{\d+\,\d*\}))))*)

                (?<3>((\((.+)
                        (?<!(.*((\[(?<!\\\S))\^([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S))).*)
                        |(\((?<!\\\S)\?(<!|!)([^\(\)\[\]]|\\(?<!\\\S)[\(\)\[\]])*?(\)(?<!\\\S))))
                    (\)(?<!\\\S)))
                    |((\[(?<!\\\S))(?!\^)([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S)))
                    |((\\\S)(?<!\\[ns]))
                    |(\\k\<.+?\>(?<!\\\S))
                    |([^\(\)\[\]]|\\(?<!\\\S)[\(\)\[\]])))

                (?<4>(([+*](?<=[^\\]))|(\{\d+?\,\d*?\}))\??)

                (?<5>((((\((?<!\\\S).+?\)(?<!\\\S))
                        |((\[(?<!\\\S))([^\[\]]|[\[\]](?<=[\\]))+(\](?<!\\\S)))
                        |(\\k\<.+?\>(?<!\\\S))
                        |(\\\S)
                        |([^\(\)\[\]]|\\(?<!\\\S)[\(\)\[\]]))
                        ((([*?](?<!\\\S))\??)|(\{(?<!\\\S)0\,\})))
                    |((\((?<!\\\S)\?(=|<=|<!|!)([^\(\)\[\]]|\\(?<!\\\S)[\(\)\[\]])+?(\)(?<!\\\S))))
                    |((\.(?<!\\\S))((([+*?](?<!\\\S)\??)|(\{\d+?\,\d*?\})))?)
                    |((\\[wWdDS])(([+*?](?<!\\\S)\??)|(\{\d+\,\d*\}))))*)

                (?<6>(\)(?<=[^\\])))

                (?<7>([+*]|(\{\d+(\,\d*)?\})))

                (?<8>.*([^*?{\(\)]|[*?{\(\)](?<=\\\S))(?!(([*?](?<!\\\S))\??)
                    |(\{(?<!\\\S)0\,\})
                    |((((([^\(]|\((?<=\\\S)|\((?=.*\).*\)))*\)(?<!\\\S)))
                        |(([^\[]|\[(?<=\\\S))*?\](?<!\\\S))
                        |(([^\<]|\<(?<=\\\S))*?\>(?<!\\\S)))
                    ((([*?](?<!\\\S))\??)|(\{(?<!\\\S)0\,\})))))
            ", RegexOptions.Singleline | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(0.5)),
            new Regex(@"
                (?<1>(((?!\\)\((?!\?>))))

                (?<2>((((\((?<!\\\S).+?\)(?<!\\\S))
                        |((\[(?<!\\\S))([^\[\]]|[\[\]](?<=[\\]))+(\](?<!\\\S)))
                        |(\\k\<.+?\>(?<!\\\S))
                        |(\\\S)
                        |([^\(\)\[\]]|\\(?<!\\\S)[\(\)\[\]]))
                        ((([*?](?<!\\\S))\??)|(\{(?<!\\\S)0\,\})))
                    |(((\\(?<!\\\S)[dwS])
                        |(\d)
                        |(\.(?<!\\\S))
                        |((\[(?<!\\\S))(?!\^)([^\[\]]|[\[\]](?<=[\\]))*?\d([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S)))
                        |(\((?<!\\\S)((\.(?<!\\\S)|\\[dwS]|\d
                            |((\[(?<!\\\S))(?!\^)([^\[\]]|[\[\]](?<=[\\]))*?\d([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S))))
                            (([+*?]\??)|(\{\d+?(\,\d*?)?\}))?)+\)(?<!\\\S)))
                        ((([+*?](?<!\\\S)\??)|(\{\d+?\,\d*?\})))?)
                    |((\\(?<!\\\S)[WD])((([+*?](?<!\\\S)\??)|(\{\d+?\,\d*?\}))))
                    |((\((?<!\\\S)\?(=|<=|<!|!).+?(\)(?<!\\\S)))))*)

                (?<3>(\\[dwS]|\.))

                (?<4>(([+*](?<=[^\\]))|(\{\d+?\,\d*?\}))\??)

                (?<5>((((\((?<!\\\S).+?\)(?<!\\\S))
                        |((\[(?<!\\\S))([^\[\]]|[\[\]](?<=[\\]))+(\](?<!\\\S)))
                        |(\\k\<.+?\>(?<!\\\S))
                        |(\\\S)
                        |([^\(\)\[\]]|\\(?<!\\\S)[\(\)\[\]]))
                        ((([*?](?<!\\\S))\??)|(\{(?<!\\\S)0\,\})))
                    |(((\\(?<!\\\S)[dwS])
                        |(\d)
                        |(\.(?<!\\\S))
                        |((\[(?<!\\\S))(?!\^)([^\[\]]|[\[\]](?<=[\\]))*?\d([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S)))
                        |(\((?<!\\\S)((\.(?<!\\\S)|\\[dwS]|\d
                            |((\[(?<!\\\S))(?!\^)([^\[\]]|[\[\]](?<=[\\]))*?\d([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S))))
                            (([+*?]\??)|(\{\d+?(\,\d*?)?\}))?)+\)(?<!\\\S)))
                        ((([+*?](?<!\\\S)\??)|(\{\d+?\,\d*?\})))?)
                    |((\\(?<!\\\S)[WD])((([+*?](?<!\\\S)\??)|(\{\d+?\,\d*?\}))))
                    |((\((?<!\\\S)\?(=|<=|<!|!).+?(\)(?<!\\\S)))))*)

                (?<6>(\)(?<=[^\\])))

                (?<7>([+*]|(\{\d+(\,\d*)?\})))

                (?<8>.*([^*?{\(\)]|[*?{\(\)](?<=\\\S))(?!(([*?](?<!\\\S))\??)
                    |(\{(?<!\\\S)0\,\})
                    |((((([^\(]|\((?<=\\\S)|\((?=.*\).*\)))*\)(?<!\\\S)))
                        |(([^\[]|\[(?<=\\\S))*?\](?<!\\\S))
                        |(([^\<]|\<(?<=\\\S))*?\>(?<!\\\S)))
                    ((([*?](?<!\\\S))\??)|(\{(?<!\\\S)0\,\})))))
            ", RegexOptions.Singleline | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(0.5)),
            new Regex(@"
                (?<1>(((?!\\)\((?!\?>))))

                (?<2>((((\((?<!\\\S).+?\)(?<!\\\S))
                        |((\[(?<!\\\S))([^\[\]]|[\[\]](?<=[\\]))+(\](?<!\\\S)))
                        |(\\k\<.+?\>(?<!\\\S))
                        |(\\\S)
                        |([^\(\)\[\]]|\\(?<!\\\S)[\(\)\[\]]))
                        ((([*?](?<!\\\S))\??)|(\{(?<!\\\S)0\,\})))
                    |(((\\(?<!\\\S)[dwS])
                        |(\w)
                        |(\.(?<!\\\S))
                        |((\[(?<!\\\S))(?!\^)([^\[\]]|[\[\]](?<=[\\]))*?\w([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S)))
                        |(\(((\.|\\[dwS]|\w
                            |((\[(?<!\\\S))(?!\^)([^\[\]]|[\[\]](?<=[\\]))*?\w([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S))))
                            (([+*?]\??)|(\{\d+?(\,\d*?)?\}\??))?)+\)(?<!\\\S)))
                        ((([+*?](?<!\\\S)\??)|(\{\d+?\,\d*?\})))?)
                    |((\\(?<!\\\S)[WD])((([+*?](?<!\\\S)\??)|(\{\d+?\,\d*?\}))))
                    |((\((?<!\\\S)\?(=|<=|<!|!).+?(\)(?<!\\\S)))))*)

                (?<3>(\\[wS]|\.))

                (?<4>(([+*](?<=[^\\]))|(\{\d+?\,\d*?\}))\??)

                (?<5>((((\((?<!\\\S).+?\)(?<!\\\S))
                        |((\[(?<!\\\S))([^\[\]]|[\[\]](?<=[\\]))+(\](?<!\\\S)))
                        |(\\k\<.+?\>(?<!\\\S))
                        |(\\\S)
                        |([^\(\)\[\]]|\\(?<!\\\S)[\(\)\[\]]))
                        ((([*?](?<!\\\S))\??)|(\{(?<!\\\S)0\,\})))
                    |(((\\(?<!\\\S)[dwS])
                        |(\w)
                        |(\.(?<!\\\S))
                        |((\[(?<!\\\S))(?!\^)([^\[\]]|[\[\]](?<=[\\]))*?\w([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S)))
                        |(\(((\.|\\[dwS]|\w
                            |((\[(?<!\\\S))(?!\^)([^\[\]]|[\[\]](?<=[\\]))*?\w([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S))))
                            (([+*?]\??)|(\{\d+?(\,\d*?)?\}\??))?)+\)(?<!\\\S)))
                        ((([+*?](?<!\\\S)\??)|(\{\d+?\,\d*?\})))?)
                    |((\\(?<!\\\S)[WD])((([+*?](?<!\\\S)\??)|(\{\d+?\,\d*?\}))))
                    |((\((?<!\\\S)\?(=|<=|<!|!).+?(\)(?<!\\\S)))))*)

                (?<6>(\)(?<=[^\\])))

                (?<7>([+*]|(\{\d+(\,\d*)?\})))

                (?<8>.*([^*?{\(\)]|[*?{\(\)](?<=\\\S))(?!(([*?](?<!\\\S))\??)
                    |(\{(?<!\\\S)0\,\})
                    |((((([^\(]|\((?<=\\\S)|\((?=.*\).*\)))*\)(?<!\\\S)))
                        |(([^\[]|\[(?<=\\\S))*?\](?<!\\\S))
                        |(([^\<]|\<(?<=\\\S))*?\>(?<!\\\S)))
                    ((([*?](?<!\\\S))\??)|(\{(?<!\\\S)0\,\})))))
            ", RegexOptions.Singleline | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(0.5)),
            new Regex(@"
                (?<1>((?!\\)\((?!\?>)))

                (?<2>((((\((?<!\\\S).+?\)(?<!\\\S))
                        |((\[(?<!\\\S))([^\[\]]|[\[\]](?<=[\\]))+(\](?<!\\\S)))
                        |(\\k\<.+?\>(?<!\\\S))
                        |(\\\S)
                        |\S)
                        ((([*?](?<!\\\S))\??)|(\{(?<!\\\S)0\,\})))
                    |(((\\(?<!\\\S)[dwSDW])
                        |\S(?<!\\[ns])
                        |(\.(?<!\\\S))
                        |((\[(?<!\\\S))(?!\^)([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S)))
                        |(\(((\.|\\[dwSDW]|([^\(\)\[\]]|\\(?<!\\\S)[\(\)\[\]])
                            |((\[(?<!\\\S))(?!\^)([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S))))
                            (([+*?]\??)|(\{\d+?(\,\d*?)?\}\??))?)+\)(?<!\\\S)))
                        ((([+*?](?<!\\\S)\??)|(\{\d+?\,\d*?\})))?)
                    |((\((?<!\\\S)\?(=|<=|<!|!).+?(\)(?<!\\\S)))))*)

                (?<3>((\.)|(\\S)))

                (?<4>(([+*])|(\{\d+?\,\d*?\})))

                (?<5>((((\((?<!\\\S).+?\)(?<!\\\S))
                        |((\[(?<!\\\S))([^\[\]]|[\[\]](?<=[\\]))+(\](?<!\\\S)))
                        |(\\k\<.+?\>(?<!\\\S))
                        |(\\\S)
                        |\S)
                        ((([*?](?<!\\\S))\??)|(\{(?<!\\\S)0\,\})))
                    |(((\\(?<!\\\S)[dwSDW])
                        |\S(?<!\\[ns])
                        |(\.(?<!\\\S))
                        |((\[(?<!\\\S))(?!\^)([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S)))
                        |(\(((\.|\\[dwSDW]|([^\(\)\[\]]|\\(?<!\\\S)[\(\)\[\]])
                            |((\[(?<!\\\S))(?!\^)([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S))))
                            (([+*?]\??)|(\{\d+?(\,\d*?)?\}\??))?)+\)(?<!\\\S)))
                        ((([+*?](?<!\\\S)\??)|(\{\d+?\,\d*?\})))?)
                    |((\((?<!\\\S)\?(=|<=|<!|!).+?(\)(?<!\\\S)))))*)

                (?<6>(\)(?<!\\\S)))

                (?<7>([+*]|(\{\d+?(\,\d*?)?\})))

                (?<8>.*([^*?{\(\)]|[*?{\(\)](?<=\\\S))(?!(([*?](?<!\\\S))\??)
                    |(\{(?<!\\\S)0\,\})
                    |((((([^\(]|\((?<=\\\S)|\((?=.*\).*\)))*\)(?<!\\\S)))
                        |(([^\[]|\[(?<=\\\S))*?\](?<!\\\S))
                        |(([^\<]|\<(?<=\\\S))*?\>(?<!\\\S)))
                    ((([*?](?<!\\\S))\??)|(\{(?<!\\\S)0\,\})))))
            ", RegexOptions.Singleline | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(0.5)),
        };

        /// <summary>
        /// The second detector set, used by CheckPatternList2. Each entry defines numbered groups 1
        /// to 11 and a named group x that group 6 refers back to with \k&lt;x&gt;. Several entries
        /// define groups 4 to 6 in two alternative branches; .NET allows such repeated names, and
        /// the branch that matched supplies the captures.
        /// </summary>
        static List<Regex> PatternList2 = new List<Regex> {
            new Regex(@"
                (?<1>(\((?<!\\.)(?!\?>)))

                (?<2>(.*?(?<=\((?<!\\\S)))?)

                (?<3>(((\((?<!\\\S))(.+?([\|](?<!\\\S)))*)|([\(](?<!\\\S)))?)

                (?<4>((?<x>((\((?<=[^\\])).+?(\)(?<!\\\S)))
                    |((\[(?<!\\\S))(?!\^)([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S)))
                    |(\\(\S))
                    |(\\k\<(?<!\\\S).+?\>(?<!\\\S))
                    |(.))
                    ((([*?+])\??)|(\{(?<!\\\S)\d+?\,\d*?\}(?<!\\\S))\??))
                    (?=(\|)))

                (?<5>((\|(?<!\\\S).+\|(?<!\\\S))*|(\|(?<!\\\S))?))

                (?<6>((\k<x>
                    ((([*?+](?<!\\\S))?(\?(?<!\\\S))?)
                        |((\{(?<!\\\S)\d+?\,\d*?\}(?<!\\\S))\??)?))
                    (?=(\))|(\|))))

                (?<7>(((\|(?<!\\\S).+?([\)](?<!\\\S)))*)|([\)](?<!\\\S)))?)

                (?<8>(.*(?=[\)](?<!\\\S)))?)

                (?<9>(\)(?<!\\\S)))

                (?<10>(([+*](?<!\\\S))|(\{(?<!\\\S)[1-9]\d+(\,\d*)?\}(?<!\\\S))))

                (?<11>.*([^*?{\(\)]|[*?{\(\)](?<=\\\S))(?!(([*?](?<!\\\S))\??)
                    |(\{(?<!\\\S)0\,\})
                    |((((([^\(]|\((?<=\\\S)|\((?=.*\).*\)))*\)(?<!\\\S)))
                        |(([^\[]|\[(?<=\\\S))*?\](?<!\\\S))
                        |(([^\<]|\<(?<=\\\S))*?\>(?<!\\\S)))
                    ((([*?](?<!\\\S))\??)|(\{(?<!\\\S)0\,\})))))
            ", RegexOptions.Singleline | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(0.5)),

            new Regex(@"
                (?<1>(\((?<!\\\S)(?!\?>)))

                (?<2>(.*?(?<=\((?<!\\\S)))?)

                (?<3>(((\((?<!\\\S))(.+?(\|(?<!\\\S)))*)|(\((?<!\\\S)))?)

                (?<4>((?<x>((\((?<!\\\S)).+?(\)(?<!\\\S)))
                    |((\[(?<!\\\S))(?!\^)([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S)))
                    |(\\(\S))
                    |(\\k\<(?<!\\\S)\S+?\>(?<!\\\S))
                    |(.))
                    ((([*?+](?<!\\\S))\??)?
                        |(\{(?<!\\\S)\d+?\,\d*?\})?))
                    (?=(\|)))

                (?<5>((\|\S+\|(?<!\\\S))*|(\|(?<!\\\S))?))

                (?<6>((\k<x>((([*?+](?<!\\\S))\??)
                        |(\{(?<!\\\S)\d+?\,\d*?\})))
                    (?=(\))|(\|))))

                (?<7>(((\|.+?(\)(?<!\\\S)))*)|([\)]))?)

                (?<8>(.*(?=\)(?<=[^\\])))?)

                (?<9>(\)(?<=[^\\])))

                (?<10>([+*]|(\{[1-9]\d+?(\,\d*?)?\})))

                (?<11>.*([^*?{\(\)]|[*?{\(\)](?<=\\\S))(?!(([*?](?<!\\\S))\??)
                    |(\{(?<!\\\S)0\,\})
                    |((((([^\(]|\((?<=\\\S)|\((?=.*\).*\)))*\)(?<!\\\S)))
                        |(([^\[]|\[(?<=\\\S))*?\](?<!\\\S))
                        |(([^\<]|\<(?<=\\\S))*?\>(?<!\\\S)))
                    ((([*?](?<!\\\S))\??)|(\{(?<!\\\S)0\,\})))))
            ", RegexOptions.Singleline | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(0.5)),

            new Regex(@"
                (?<1>(\((?<!\\\S)(?!\?>)))

                (?<2>(.*?(?<=\((?<!\\\S)))?)

                (?<3>(((\((?<!\\\S))(.+?([\|](?<!\\\S)))*)|([\(](?<!\\\S)))?)

                    (((?<4>((?<x>(\\[dwS])|(\.)
                        |((\[(?<!\\\S)(?!\^))([^\[\]]|[\[\]](?<=[\\]))*?\d([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S))))
                        ((([*?+])\??)
                            |(\{(?<!\\\S)\d+?\,\d*?\}(?<!\\\S))\??))
                        (?=(\|)))

                    (?<5>((\|(?<!\\\S).+\|(?<!\\\S))*|(\|(?<!\\\S))?))

                    (?<6>((((\k<x>)|(\\[dwS])|(\.))
                        (([*?+](?<!\\\S)\??)?
                            |((\{(?<!\\\S)\d+?\,\d*?\}(?<!\\\S))\??)?))
                        (?=(\))|(\|)))))

                    |((?<4>((?<x>(\\[dwS])|(\.))
                        ((([*?+])\??)
                            |(\{(?<!\\\S)\d+?\,\d*?\}(?<!\\\S))\??))
                        (?=(\|)))

                    (?<5>((\|(?<!\\\S).+\|(?<!\\\S))*|(\|(?<!\\\S))?))

                    (?<6>((((\[(?<!\\\S)(?!\^))([^\[\]]|[\[\]](?<=[\\]))*?\d([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S)))
                        (([*?+](?<!\\\S)\??)?
                            |((\{(?<!\\\S)\d+?\,\d*?\}(?<!\\\S))\??)?))
                        (?=(\))|(\|))))))

                (?<7>(((\|(?<!\\\S).+?([\)](?<!\\\S)))*)|([\)](?<!\\\S)))?)

                (?<8>(.*(?=[\)](?<!\\\S)))?)

                (?<9>(\)(?<!\\\S)))

                (?<10>(([+*](?<!\\\S))|(\{(?<!\\\S)[1-9]\d+(\,\d*)?\}(?<!\\\S))))

                (?<11>.*([^*?{\(\)]|[*?{\(\)](?<=\\\S))(?!(([*?](?<!\\\S))\??)
                    |(\{(?<!\\\S)0\,\})
                    |((((([^\(]|\((?<=\\\S)|\((?=.*\).*\)))*\)(?<!\\\S)))
                        |(([^\[]|\[(?<=\\\S))*?\](?<!\\\S))
                        |(([^\<]|\<(?<=\\\S))*?\>(?<!\\\S)))
                    ((([*?](?<!\\\S))\??)|(\{(?<!\\\S)0\,\})))))
            ", RegexOptions.Singleline | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(0.5)),

            new Regex(@"
                (?<1>(\((?<!\\\S)(?!\?>)))

                (?<2>(.*?(?<=\((?<!\\\S)))?)

                (?<3>(((\((?<!\\\S))(.+?(\|(?<!\\\S)))*)|(\((?<!\\\S)))?)

                    (((?<4>((?<x>(\\[dwS])|(\.)
                            |((\[(?<!\\\S)(?!\^))([^\[\]]|[\[\]](?<=[\\]))*?(\d)([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S))))
                        ((([*?+](?<!\\\S))\??)?
                            |(\{(?<!\\\S)\d+?\,\d*?\})?))
                        (?=(\|)))

                    (?<5>((\|.+\|(?<!\\\S))*|(\|(?<!\\\S))?))

                    (?<6>((((\k<x>)|(\\[dwS])|(\.))
                        ((([*?+](?<!\\\S))\??)
                            |(\{(?<!\\\S)\d+?\,\d*?\})))
                        (?=(\))|(\|)))))

                    |((?<4>((?<x>(\\[dwS])|(\.))
                        ((([*?+](?<!\\\S))\??)?
                            |(\{(?<!\\\S)\d+?\,\d*?\})?))
                        (?=(\|)))

                    (?<5>((\|.+\|(?<!\\\S))*|(\|(?<!\\\S))?))

                    (?<6>((((\[(?<!\\\S)(?!\^))([^\[\]]|[\[\]](?<=[\\]))*?\d([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S)))
                        ((([*?+](?<!\\\S))\??)
                            |(\{(?<!\\\S)\d+?\,\d*?\})))
                        (?=(\))|(\|))))))

                (?<7>(((\|.+?(\)(?<!\\\S)))*)|([\)]))?)

                (?<8>(.*(?=\)(?<=[^\\])))?)

                (?<9>(\)(?<=[^\\])))

                (?<10>([+*]|(\{[1-9]\d+(\,\d*)?\})))

                (?<11>.*([^*?{\(\)]|[*?{\(\)](?<=\\\S))(?!(([*?](?<!\\\S))\??)
                    |(\{(?<!\\\S)0\,\})
                    |((((([^\(]|\((?<=\\\S)|\((?=.*\).*\)))*\)(?<!\\\S)))
                        |(([^\[]|\[(?<=\\\S))*?\](?<!\\\S))
                        |(([^\<]|\<(?<=\\\S))*?\>(?<!\\\S)))
                    ((([*?](?<!\\\S))\??)|(\{(?<!\\\S)0\,\})))))
            ", RegexOptions.Singleline | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(0.5)),

            new Regex(@"
                (?<1>(\((?<!\\\S)(?!\?>)))

                (?<2>(.*?(?<=\((?<!\\\S)))?)

                (?<3>(((\((?<!\\\S))(.+?([\|](?<!\\\S)))*)|([\(](?<!\\\S)))?)

                    (((?<4>((?<x>(\\[wS])|(\.)
                        |((\[(?<!\\\S)(?!\^))([^\[\]]|[\[\]](?<=[\\]))*?\w([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S))))
                        ((([*?+])\??)
                            |(\{(?<!\\\S)\d+?\,\d*?\}(?<!\\\S))\??))
                        (?=(\|)))

                    (?<5>((\|(?<!\\\S).+\|(?<!\\\S))*|(\|(?<!\\\S))?))

                    (?<6>((((\k<x>)|(\\[wS])|(\.))
                        (([*?+](?<!\\\S)\??)?
                            |((\{(?<!\\\S)\d+?\,\d*?\}(?<!\\\S))\??)?))
                        (?=(\))|(\|)))))

                    |((?<4>((?<x>(\\[wS])|(\.))
                        ((([*?+])\??)
                            |(\{(?<!\\\S)\d+?\,\d*?\}(?<!\\\S))\??))
                        (?=(\|)))

                    (?<5>((\|(?<!\\\S).+\|(?<!\\\S))*|(\|(?<!\\\S))?))

                    (?<6>((((\[(?<!\\\S)(?!\^))([^\[\]]|[\[\]](?<=[\\]))*?\w([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S)))
                        (([*?+](?<!\\\S)\??)?
                            |((\{(?<!\\\S)\d+?\,\d*?\}(?<!\\\S))\??)?))
                        (?=(\))|(\|))))))

                (?<7>(((\|(?<!\\\S).+?([\)](?<!\\\S)))*)|([\)](?<!\\\S)))?)

                (?<8>(.*(?=[\)](?<!\\\S)))?)

                (?<9>(\)(?<!\\\S)))

                (?<10>(([+*](?<!\\\S))|(\{(?<!\\\S)[1-9]\d+(\,\d*)?\}(?<!\\\S))))

                (?<11>.*([^*?{\(\)]|[*?{\(\)](?<=\\\S))(?!(([*?](?<!\\\S))\??)
                    |(\{(?<!\\\S)0\,\})
                    |((((([^\(]|\((?<=\\\S)|\((?=.*\).*\)))*\)(?<!\\\S)))
                        |(([^\[]|\[(?<=\\\S))*?\](?<!\\\S))
                        |(([^\<]|\<(?<=\\\S))*?\>(?<!\\\S)))
                    ((([*?](?<!\\\S))\??)|(\{(?<!\\\S)0\,\})))))
            ", RegexOptions.Singleline | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(0.5)),

            new Regex(@"
                (?<1>(\((?<!\\\S)(?!\?>)))

                (?<2>(.*?(?<=\((?<!\\\S)))?)

                (?<3>(((\((?<!\\\S))(.+?(\|(?<!\\\S)))*)|(\((?<!\\\S)))?)

                    (((?<4>((?<x>(\\[wS])|(\.)
                            |((\[(?<!\\\S)(?!\^))([^\[\]]|[\[\]](?<=[\\]))*?\w([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S))))
                        ((([*?+](?<!\\\S))\??)?
                            |(\{(?<!\\\S)\d+?\,\d*?\})?))
                        (?=(\|)))

                    (?<5>((\|.+\|(?<!\\\S))*|(\|(?<!\\\S))?))

                    (?<6>((((\k<x>)|(\\[wS])|(\.))
                        ((([*?+](?<!\\\S))\??)
                            |(\{(?<!\\\S)\d+?\,\d*?\})))
                        (?=(\))|(\|)))))

                    |((?<4>((?<x>(\\[wS])|(\.))
                        ((([*?+](?<!\\\S))\??)?
                            |(\{(?<!\\\S)\d+?\,\d*?\})?))
                        (?=(\|)))

                    (?<5>((\|.+\|(?<!\\\S))*|(\|(?<!\\\S))?))

                    (?<6>((((\[(?<!\\\S)(?!\^))([^\[\]]|[\[\]](?<=[\\]))*?\w([^\[\]]|[\[\]](?<=[\\]))*?(\](?<!\\\S)))
                        ((([*?+](?<!\\\S))\??)
                            |(\{(?<!\\\S)\d+?\,\d*?\})))
                        (?=(\))|(\|))))))

                (?<7>(((\|.+?(\)(?<!\\\S)))*)|([\)]))?)

                (?<8>(.*(?=\)(?<=[^\\])))?)

                (?<9>(\)(?<=[^\\])))

                (?<10>([+*]|(\{[1-9]\d+(\,\d*)?\})))

                (?<11>.*([^*?{\(\)]|[*?{\(\)](?<=\\\S))(?!(([*?](?<!\\\S))\??)
                    |(\{(?<!\\\S)0\,\})
                    |((((([^\(]|\((?<=\\\S)|\((?=.*\).*\)))*\)(?<!\\\S)))
                        |(([^\[]|\[(?<=\\\S))*?\](?<!\\\S))
                        |(([^\<]|\<(?<=\\\S))*?\>(?<!\\\S)))
                    ((([*?](?<!\\\S))\??)|(\{(?<!\\\S)0\,\})))))
            ", RegexOptions.Singleline | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(0.5)),

            new Regex(@"
                (?<1>(\((?<!\\\S)(?!\?>)))

                (?<2>(.*?(?<=\((?<!\\\S)))?)

                (?<3>(((\((?<!\\\S))(.+?(\|(?<!\\\S)))*)|(\((?<!\\\S)))?)

                    (((?<4>((?<x>(\\S)|(\.)
                            |((\[(?<!\\\S)(?!\^))([^\[\]]|[\[\]](?<=[\\]))+?(\](?<!\\\S))))
                        ((([*?+](?<!\\\S))\??)?
                            |(\{(?<!\\\S)\d+?\,\d*?\})?))
                        (?=(\|)))

                    (?<5>((\|.+\|(?<!\\\S))*|(\|(?<!\\\S))?))

                    (?<6>((((\k<x>)|(\\S)|(\.))
                        ((([*?+](?<!\\\S))\??)
                            |(\{(?<!\\\S)\d+?\,\d*?\})))
                        (?=(\))|(\|)))))

                    |((?<4>((?<x>(\\S)|(\.))
                        ((([*?+](?<!\\\S))\??)?
                            |(\{(?<!\\\S)\d+?\,\d*?\})?))
                        (?=(\|)))

                    (?<5>((\|.+\|(?<!\\\S))*|(\|(?<!\\\S))?))

                    (?<6>((((\[(?<!\\\S)(?!\^))([^\[\]]|[\[\]](?<=[\\]))+?(\](?<!\\\S)))
                        ((([*?+](?<!\\\S))\??)
                            |(\{(?<!\\\S)\d+?\,\d*?\})))
                        (?=(\))|(\|))))))

                (?<7>(((\|.+?(\)(?<!\\\S)))*)|([\)]))?)

                (?<8>(.*(?=\)(?<=[^\\])))?)

                (?<9>(\)(?<=[^\\])))

                (?<10>([+*]|(\{[1-9]\d+(\,\d*)?\})))

                (?<11>.*([^*?{\(\)]|[*?{\(\)](?<=\\\S))(?!(([*?](?<!\\\S))\??)
                    |(\{(?<!\\\S)0\,\})
                    |((((([^\(]|\((?<=\\\S)|\((?=.*\).*\)))*\)(?<!\\\S)))
                        |(([^\[]|\[(?<=\\\S))*?\](?<!\\\S))
                        |(([^\<]|\<(?<=\\\S))*?\>(?<!\\\S)))
                    ((([*?](?<!\\\S))\??)|(\{(?<!\\\S)0\,\})))))
            ", RegexOptions.Singleline | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(0.5)),

            new Regex(@"
                (?<1>(\((?<!\\\S)(?!\?>)))

                (?<2>(.*?(?<=\((?<!\\\S)))?)

                (?<3>(((\((?<!\\\S))(.+?([\|](?<!\\\S)))*)|([\(](?<!\\\S)))?)

                    (((?<4>((?<x>(\\S)|(\.)
                        |((\[(?<!\\\S)(?!\^))([^\[\]]|[\[\]](?<=[\\]))+?(\](?<!\\\S))))
                        ((([*?+])\??)
                            |(\{(?<!\\\S)\d+?\,\d*?\}(?<!\\\S))\??))
                        (?=(\|)))

                    (?<5>((\|(?<!\\\S).+\|(?<!\\\S))*|(\|(?<!\\\S))?))

                    (?<6>((((\k<x>)|(\\S)|(\.))
                        (([*?+](?<!\\\S)\??)?
                            |((\{(?<!\\\S)\d+?\,\d*?\}(?<!\\\S))\??)?))
                        (?=(\))|(\|)))))

                    |((?<4>((?<x>(\\S)|(\.))
                        ((([*?+])\??)
                            |(\{(?<!\\\S)\d+?\,\d*?\}(?<!\\\S))\??))
                        (?=(\|)))

                    (?<5>((\|(?<!\\\S).+\|(?<!\\\S))*|(\|(?<!\\\S))?))

                    (?<6>((((\[(?<!\\\S)(?!\^))([^\[\]]|[\[\]](?<=[\\]))+?(\](?<!\\\S)))
                        (([*?+](?<!\\\S)\??)?
                            |((\{(?<!\\\S)\d+?\,\d*?\}(?<!\\\S))\??)?))
                        (?=(\))|(\|))))))

                (?<7>(((\|(?<!\\\S).+?([\)](?<!\\\S)))*)|([\)](?<!\\\S)))?)

                (?<8>(.*(?=[\)](?<!\\\S)))?)

                (?<9>(\)(?<!\\\S)))

                (?<10>(([+*](?<!\\\S))|(\{(?<!\\\S)[1-9]\d+(\,\d*)?\}(?<!\\\S))))

                (?<11>.*([^*?{\(\)]|[*?{\(\)](?<=\\\S))(?!(([*?](?<!\\\S))\??)
                    |(\{(?<!\\\S)0\,\})
                    |((((([^\(]|\((?<=\\\S)|\((?=.*\).*\)))*\)(?<!\\\S)))
                        |(([^\[]|\[(?<=\\\S))*?\](?<!\\\S))
                        |(([^\<]|\<(?<=\\\S))*?\>(?<!\\\S)))
                    ((([*?](?<!\\\S))\??)|(\{(?<!\\\S)0\,\})))))
            ", RegexOptions.Singleline | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(0.5)),
        };


    }
}
