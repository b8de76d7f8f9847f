/*
 * Detects string building where two adjacent pieces join with no separator: the left piece ends
 * with a letter or digit and the right piece starts with one. Public entry points handle binary
 * '+' expressions, interpolated strings and String.Format calls. Each reduces its pieces to
 * candidate string values, taken from compile-time constants, literal source text, or a
 * caller-supplied function returning a StringVirtualValue, and tests neighbouring pairs with
 * LastCharIsLetterOrNumber and FirstCharIsLetterOrNumber. A piece matches if any one of its
 * possible values matches, so a single bad value in a set is enough to report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;

using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Core.Utils
{
    internal static class IncorrectConcatenationUtils
    {
        /// <summary>
        /// Takes normalized literal source text, allows up to two leading '@' or '$' characters,
        /// and captures what lies between the outer quotes; for $"id{x}" the captured value is
        /// id{x}, with holes and escape sequences kept exactly as written.
        /// </summary>
        private static Regex _stringValuePattern = new Regex(@"^[@$]{0,2}\""(?<value>.*)\""$");

        /// <summary>
        /// Matches a format item such as {0} or {1,5:g} and captures its index digits; any text up
        /// to the closing brace without another brace counts as alignment or format.
        /// </summary>
        private static Regex _formatArgumentPattern = new Regex(@"{(?<argNumber>\d+)[^{}]*}");

        private static string GetStringValue(ExpressionSyntax expression) => _stringValuePattern.Match(expression.GetNormalizedText()).Groups["value"].Value;

        /// <summary>
        /// Returns true if the concatenation is incorrect.
        /// Used for binary operations.
        /// </summary>
        /// <param name="leftConcatExpression">Left concatenation value</param>
        /// <param name="rightConcatExpression">Right concatenation value</param>
        /// <param name="model">Semantic model for obtaining symbol information.</param>
        /// <param name="container">Virtual value containter</param>
        public static bool IsIncorrectConcatenationOfConstant(
            ExpressionSyntax leftConcatExpression,
            ExpressionSyntax rightConcatExpression,
            SemanticModelAdapter model,
            VirtualValuesContainer container,
            out IVirtualValue? valueAtSite)
        {
            // If the left operand is itself an a + b chain whose virtual value already carries a
            // ConcatenationWithoutSeparator origin annotation, the whole expression is reported
            // without looking at constants, so a problem found earlier in the chain carries
            // forward.
            if (leftConcatExpression is BinaryExpressionSyntax leftBinaryExpression
                && leftBinaryExpression.IsKind(SyntaxKind.AddExpression)
                && VirtualValuesUtils.GetReferenceVirtualValue(model, container, leftBinaryExpression) is var value
                && value.FindAnnotation(OriginType.ConcatenationWithoutSeparator) is { } originAnnotation)
            {
                // Prefers the value recorded where the annotation arose and falls back to the
                // chain's own value.
                valueAtSite = originAnnotation.ValueAtSite ?? value;
                return true;
            }

            // Both operands must be string constants; a non-constant or non-string constant gives
            // null, and the char checks return false on null. Example: "abc" + "1" pairs 'c' with
            // '1' and returns true, while "abc " + "1" returns false.
            var firstValue = model.GetConstantValue(leftConcatExpression);
            var secondValue = model.GetConstantValue(rightConcatExpression);

            var firstValueString = firstValue.Value as string;
            var secondValueString = secondValue.Value as string;
            valueAtSite = null;

            return LastCharIsLetterOrNumber(firstValueString) && FirstCharIsLetterOrNumber(secondValueString);
        }

        /// <summary>
        /// Returns true if the concatenation is incorrect.
        /// Used for binary operations.
        /// </summary>
        /// <param name="model">Semantic model for obtaining symbol information.</param>
        /// <param name="leftConcatExpression">Left concatenation value</param>
        /// <param name="rightConcatExpression">Right concatenation value</param>
        /// <param name="getVirtualValueFunc">Returns StringVirtualValue by ExpressionSyntax</param>
        public static Boolean IsIncorrectConcatenation(
            SemanticModelAdapter model,
            ExpressionSyntax leftConcatExpression,
            ExpressionSyntax rightConcatExpression,
            Func<ExpressionSyntax, StringVirtualValue?> getVirtualValueFunc,
            out IVirtualValue? valueAtSite
        ) {
            // Nothing in this method assigns a site value later, so callers always receive null
            // here.
            valueAtSite = null;

            var firstItemValues = GetConcatenationItemValues(leftConcatExpression, getVirtualValueFunc, model, out var _);
            var secondItemValues = GetConcatenationItemValues(rightConcatExpression, getVirtualValueFunc, model, out var _);

            // Any value from each side is enough: left values {"a:", "b"} with right values {"x"}
            // return true through "b" and "x".
            if (firstItemValues.Any(LastCharIsLetterOrNumber)
                    && secondItemValues.Any(FirstCharIsLetterOrNumber)) {
                return true;
            }

            // Cases such as 'word' + "\n\r" + string.Empty + num.ToString()
            if (!firstItemValues.Any()
                    && leftConcatExpression is BinaryExpressionSyntax leftExpressionSyntax
                    && leftExpressionSyntax.IsKind(SyntaxKind.AddExpression)) {
                // Reached when the left side is an a + b chain that yields no values itself; its
                // operands are tried one level deep. For x + "abc" + y with x unknown, the inner
                // right operand "abc" ends with 'c', so a y starting with a letter returns true.
                var secondArgumentValues = GetConcatenationItemValues(leftExpressionSyntax.Right, getVirtualValueFunc, model, out var _);
                if (secondArgumentValues.Any(LastCharIsLetterOrNumber)
                        && secondItemValues.Any(FirstCharIsLetterOrNumber)) {
                    return true;
                }

                // Checked only when the inner right operand did not produce a match, so a word
                // further left can pair with the right side across a piece that has no known
                // letter-ending value.
                var firstArgumentValues = GetConcatenationItemValues(leftExpressionSyntax.Left, getVirtualValueFunc, model, out var _);
                if (firstArgumentValues.Any(LastCharIsLetterOrNumber)
                        && secondItemValues.Any(FirstCharIsLetterOrNumber)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves one operand to candidate strings in a fixed order: constant value, then a Set
        /// virtual value, then raw literal text, then the format text of a String.Format call,
        /// otherwise nothing. An empty result means unknown, and every Any check on it is false.
        /// </summary>
        private static IEnumerable<string> GetConcatenationItemValues(
            ExpressionSyntax item,
            Func<ExpressionSyntax, StringVirtualValue?> getVirtualValueFunc,
            SemanticModelAdapter model,
            out StringVirtualValue? itemValue) {
            // Tries to get the format string text of a String.Format call.
            // Restriction on the level of nesting - 3.
            Boolean TryGetFormatText(
                InvocationExpressionSyntax invocExpr,
                out String? value,
                Int32 iterNumber = 0) {
                // Only the first argument is inspected. Literal or interpolated text is returned
                // raw, including placeholders, and a nested String.Format in that position is
                // followed until iterNumber reaches 3.
                var firstArg = invocExpr.ArgumentList.Arguments.FirstOrDefault();

                if (firstArg != null) {
                    if (firstArg.Expression is LiteralExpressionSyntax
                            || firstArg.Expression is InterpolatedStringExpressionSyntax) {

                        value = GetStringValue(firstArg.Expression);
                        return true;
                    }

                    // Recursively call the method.
                    if (IsFormatInvocation(firstArg.Expression, model, out var nestedFormatInvocation)
                            && iterNumber < 3
                            && TryGetFormatText(nestedFormatInvocation!, out value, iterNumber + 1)) {
                        return true;
                    }
                }

                value = null;
                return false;
            }

            // Assigned before any return, so the out value is always set even when a constant
            // decides the result.
            itemValue = getVirtualValueFunc(item);
            // Constants come first, so a constant expression never reaches the virtual value or
            // literal paths.
            var constans = model.GetConstantValue(item);
            if (constans.Value is string constantString) {
                return new[] { constantString };
            }
            // Remove annotation 'OriginType.Join'
            if (itemValue?.State == VirtualState.Set) {
                // A Set state means the value is known to be one of the strings in Values, and all
                // of them are returned as candidates.
                return itemValue.Values;
            }

            if (item is InterpolatedStringExpressionSyntax
                    || item is LiteralExpressionSyntax) {
                // Reaches here for literal or interpolated text that is not a constant; for
                // $"{a}b" the value is {a}b, so the checked first char is '{' and the last is 'b'.
                var value = GetStringValue(item);
                return new[] { value };
            }

            // Cases such as 'string.Empty + string.Format("{0:g} : ", num)'
            if (IsFormatInvocation(item, model, out var formatInvocation)
                    && TryGetFormatText(formatInvocation!, out string? value1)) {
                // The format text keeps its placeholders: "{0:g} : " ends with a space, so it
                // never counts as ending with a letter or digit.
                return new[] { value1 };
            }

            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Returns true if the concatenation is incorrect.
        /// Used for interpolation.
        /// </summary>
        /// <param name="node">Node to analyze.</param>
        /// <param name="getVirtualValueFunc">Returns StringVirtualValue by ExpressionSyntax</param>
        public static Boolean IsIncorrectInterpolation(
            InterpolatedStringExpressionSyntax node,
            Func<ExpressionSyntax, StringVirtualValue?> getVirtualValueFunc)
        {
            // Both helpers call the local GetInterpolationItemValues declared below, which hides
            // the static method of the same name inside this method.
            Boolean IsInterpolationItemStartingWithLetterOrNumber(InterpolatedStringContentSyntax item)
                => GetInterpolationItemValues(item, getVirtualValueFunc).Any(FirstCharIsLetterOrNumber);

            Boolean IsInterpolationItemEndingWithLetterOrNumber(InterpolatedStringContentSyntax item)
                => GetInterpolationItemValues(item, getVirtualValueFunc).Any(LastCharIsLetterOrNumber);

            // Text parts contribute their literal text. Holes contribute their values only when
            // the virtual value is Set, so an unknown hole yields an empty list and never matches.
            List<String> GetInterpolationItemValues(
                InterpolatedStringContentSyntax item,
                Func<ExpressionSyntax, StringVirtualValue?> f) {

                var itemValueList = new List<String>();

                // Interpolated text item.
                if (item is InterpolatedStringTextSyntax textItem) {
                    // ValueText has escapes resolved, so "\n" is tested as a newline character
                    // rather than the letter 'n'.
                    var value = textItem.TextToken.ValueText;
                    itemValueList.Add(value);
                } else if (item is InterpolationSyntax interpolationItem
                        && f(interpolationItem.Expression) is var interpolationVirtualValue
                        && interpolationVirtualValue?.State == VirtualState.Set) {
                    // Interpolated expression item.
                    itemValueList.AddRange(interpolationVirtualValue.Values);
                }

                return itemValueList;
            }

            // Starts at 1 so each content item is paired with the one before it. For $"id{n}" with
            // n possibly "5", the pair ("id", "5") puts 'd' next to '5' and returns true.
            var index = 1;

            // Check if the item being iterated ends with a letter or number,
            // or if the previous one starts with a letter or number.
            while (index < node.Contents.Count) {
                if (IsInterpolationItemStartingWithLetterOrNumber(node.Contents[index])
                        && IsInterpolationItemEndingWithLetterOrNumber(node.Contents[index - 1])) {
                    return true;
                }
                index++;
            }

            return false;
        }

        /// <summary>
        /// Same split as the local helper in IsIncorrectInterpolation, but text parts use
        /// TextToken.Text, the raw source text, so escape sequences stay as written.
        /// </summary>
        private static List<string> GetInterpolationItemValues(
            InterpolatedStringContentSyntax item,
            Func<ExpressionSyntax, StringVirtualValue?> getVirtualValueFunc) {

            var itemValueList = new List<string>();

            // Interpolated text item.
            if (item is InterpolatedStringTextSyntax textItem) {
                var value = textItem.TextToken.Text;
                itemValueList.Add(textItem.TextToken.Text);
            }
            // Interpolated expression item.
            else if (item is InterpolationSyntax interpolationItem
                    && getVirtualValueFunc(interpolationItem.Expression) is var interpolationVirtualValue
                    && interpolationVirtualValue?.State == VirtualState.Set) {

                itemValueList.AddRange(interpolationVirtualValue.Values);
            }

            return itemValueList;
        }

        /// <summary>
        /// Maps each format-item match to its parsed index. A digit run too large for Int32 fails
        /// TryParse and that item is left out.
        /// </summary>
        private static Dictionary<Match, int> GetPatternMatches(string formatString) {
            var formatMatchDict = new Dictionary<Match, int>();

            foreach (Match match in _formatArgumentPattern.Matches(formatString)) {
                // Checks that the parameter number can be parsed.
                if (Int32.TryParse(match.Groups["argNumber"].Value, out var numArg)) {
                    formatMatchDict.Add(match, numArg);
                }
            }

            return formatMatchDict;
        }

        /// <summary>
        /// Splits a format string into an ordered list of pieces in source order: literal text
        /// segments and, for each placeholder, the possible values of its argument. For "id{0}-{1}"
        /// with args a and b, the result is ["id"], values(a), ["-"], values(b).
        /// </summary>
        private static List<List<String>> GetFormatItemList(
            string formatStr,
            List<ExpressionSyntax> formatArgs,
            Func<ExpressionSyntax, StringVirtualValue?> getVirtualValueFunc,
            out Boolean argIsIncorrectConcat,
            out IVirtualValue? valueAtSite
        ) {
            valueAtSite = null;
            argIsIncorrectConcat = false;
            // The capacity assumes one text segment around each argument plus a trailing one.
            var formatList = new List<List<String>>(formatArgs.Count * 2 + 1);

            var formatMatchDict = GetPatternMatches(formatStr);

            var orderedFormatMatches = formatMatchDict.Keys.OrderBy(match => match.Index);

            // Holds the index of the last character consumed, starting at -1 so the first segment
            // starts at 0.
            var lastIndex = -1;

            foreach (Match match in orderedFormatMatches) {
                // Trace for "id{0}x": the match at 2 has length 3, so the text before it is
                // Substring(0, 2) = "id". lastIndex becomes 4, which differs from 5, so the
                // trailing "x" is added after the loop.
                var textBeforeArg = formatStr.Substring(lastIndex + 1, match.Index - lastIndex - 1);

                if (!String.IsNullOrEmpty(textBeforeArg)) {
                    formatList.Add(new List<String>() { textBeforeArg });
                }

                var formatArgNum = formatMatchDict[match];

                // A placeholder whose index has no matching argument adds nothing, so the text
                // segments on either side of it become neighbours.
                if (formatArgNum < formatArgs.Count) {
                    var arg = formatArgs[formatArgNum];
                    var val = getVirtualValueFunc(arg);

                    // An unknown argument still adds an empty list, which keeps its position; the
                    // text on either side is then not compared directly.
                    var annotation = val?.State == VirtualState.Set ? val.Values.ToList() : new List<String>();

                    formatList.Add(annotation);
                }

                lastIndex = match.Index + match.Value.Length - 1;
            }

            if (lastIndex != formatStr.Length - 1) {
                var textAfter = formatStr.Substring(lastIndex + 1);

                formatList.Add(new List<String>() { textAfter });
            }

            return formatList;

        }

        /// <summary>
        /// Returns true if the concatenation is incorrect.
        /// Used for String.Format.
        /// </summary>
        /// <param name="node">Node to analyze.</param>
        /// <param name="model">Semantic model for obtaining symbol information.</param>
        /// <param name="getVirtualValueFunc">Returns StringVirtualValue by ExpressionSyntax</param>
        public static Boolean IsIncorrectFormatting(
            InvocationExpressionSyntax node,
            SemanticModelAdapter model,
            Func<ExpressionSyntax, StringVirtualValue?> getVirtualValueFunc,
            out IVirtualValue? valueAtSite
        ) {
            // Acts only on String.Format. Named arguments are dropped and the rest are ordered by
            // source position, so the first positional expression is the one treated as the format
            // string.
            if (model.TryGetSymbol<IMethodSymbol>(node, out var method)
                    && TypeUtils.AreMethodsEqual(method, typeof(String), nameof(String.Format))) {

                var formatArgs = SyntaxNodeUtils.GetArgumentExpressions(node, model)
                    .Where(arg => !(arg.Parent is ArgumentSyntax { NameColon: not null }))
                    .OrderBy(arg => arg.SpanStart)
                    .ToList();

                if (getVirtualValueFunc(formatArgs[0]) is var formatStringValue
                        && formatStringValue?.State == VirtualState.Set) {

                    var args = formatArgs.Skip(1).ToList();

                    // Every possible format string is checked, and empty ones are skipped. The
                    // first neighbouring pair that joins a letter or digit to a letter or digit
                    // decides the result.
                    foreach (var str in formatStringValue.Values) {
                        if (String.IsNullOrEmpty(str)) {
                            continue;
                        }

                        var formatItemList = GetFormatItemList(str, args, getVirtualValueFunc, out var argIsIncorrectConcat, out var argValueAtSite);
                        for (var i = 1; i < formatItemList.Count(); i++) {
                            var firstValues = formatItemList[i - 1];
                            var secondValues = formatItemList[i];

                            if (firstValues.Any(LastCharIsLetterOrNumber)
                                    && secondValues.Any(FirstCharIsLetterOrNumber)) {
                                // The site reported is the format string's virtual value rather
                                // than an individual argument.
                                valueAtSite = formatStringValue;
                                return true;
                            }
                        }
                    }
                }
            }

            valueAtSite = null;
            return false;
        }

        // Returns whether the expression is a String.Format method call.
        private static Boolean IsFormatInvocation(
            ExpressionSyntax expression,
            SemanticModelAdapter model,
            out InvocationExpressionSyntax? formatInvocation) {

            // Matches only an invocation whose resolved method is String.Format; the invocation is
            // handed back so TryGetFormatText can read its arguments.
            if (expression is InvocationExpressionSyntax invocExpr
                    && model.TryGetSymbol<IMethodSymbol>(invocExpr, out var method)
                    && TypeUtils.AreMethodsEqual(method, typeof(string), nameof(String.Format))) {
                    formatInvocation = invocExpr;
                    return true;
            }

            formatInvocation = null;
            return false;
        }

        /// <summary>
        /// Checks that the character is a letter or a number.
        /// </summary>
        /// <param name="c">Character.</param>
        private static bool IsLetterOrNumber(char c) => char.IsLetter(c) || char.IsNumber(c);

        /// <summary>
        /// Checks if the string ends with a letter or a number.
        /// </summary>
        /// <param name="str">String.</param>
        private static bool LastCharIsLetterOrNumber(string? str) => !string.IsNullOrEmpty(str) && IsLetterOrNumber(str[str.Length - 1]);

        /// <summary>
        /// Checks if the string starts with a letter or a number.
        /// </summary>
        /// <param name="str">String.</param>
        private static bool FirstCharIsLetterOrNumber(string? str) => !string.IsNullOrEmpty(str) && IsLetterOrNumber(str[0]);
    }
}
