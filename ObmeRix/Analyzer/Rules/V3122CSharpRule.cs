/*
 * Reports string comparisons whose two sides are known to differ in letter case, so a
 * case-sensitive match between them cannot succeed. Two visitor entry points feed it: == and !=
 * expressions, and calls to string methods matched by name. The invocation path first works out
 * which two expressions are compared and which argument, if any, may make the comparison
 * case-insensitive. It drops the call when such an option is present. Both paths then take each
 * side's case class from VirtualValuesUtils.GetStringVirtualValue, test the pair with IsError and
 * report through AppendError.
 */
using System;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Globalization;
using System.Threading;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Core.Utils;

namespace BelraVex.ObmeRix.Analyzer.Rules {
    /// <summary>
    /// Registered for both binary-expression and invocation visits; the rule keeps no per-node
    /// state, so each visit is decided only from the node and the semantic model.
    /// </summary>
    public class V3122CSharpRule : ISingleErrorCodeRule, IVisitBinaryExpressionRule, IVisitInvocationExpressionRule {
        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public string ErrorCode => errorCode;

        public const string errorCode = "V3122";

        /// <summary>
        /// Severity level passed with every reported error; the setter is private and nothing in
        /// this class changes it, so it stays 1.
        /// </summary>
        public uint Level { get; private set; } = 1;

        public uint CWEId => 570;

        private const string UpperMsg = "Uppercase";
        private const string LowerMsg = "Lowercase";
        private const string MixedMsg = "Mixed case";

        /// <summary>
        /// Method names checked against the simple name of the called member, whatever the receiver
        /// is; whether the receiver and argument are strings is checked later with IsStringType.
        /// </summary>
        private string[] _invocationsForAnalyse = new[] {
            InvocationForAnalyseCompareTo,
            InvocationForAnalyseContains,
            InvocationForAnalyseReplace,
            InvocationForAnalyseEndsWith,
            InvocationForAnalyseStartsWith,
            InvocationForAnalyseEquals,
            InvocationForAnalyseIndexOf,
            InvocationForAnalyseLastIndexOf,
            InvocationForAnalyseCompare,
            InvocationForAnalyseCompareOrdinal
        };

        private const string InvocationForAnalyseCompareTo = nameof(string.CompareTo);
        private const string InvocationForAnalyseContains = nameof(string.Contains);
        private const string InvocationForAnalyseReplace = nameof(string.Replace);
        private const string InvocationForAnalyseEndsWith = nameof(string.EndsWith);
        private const string InvocationForAnalyseStartsWith = nameof(string.StartsWith);
        private const string InvocationForAnalyseEquals = nameof(string.Equals);
        private const string InvocationForAnalyseIndexOf = nameof(string.IndexOf);
        private const string InvocationForAnalyseLastIndexOf = nameof(string.LastIndexOf);
        private const string InvocationForAnalyseCompare = nameof(string.Compare);
        private const string InvocationForAnalyseCompareOrdinal = nameof(string.CompareOrdinal);

        public void VisitInvocationExpression(SemanticModelAdapter model, Analyzer.Core.Walkers.VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results) {
            ApplyRuleV3122_Invocation(model, visitInfo, node, results);
        }

        public void VisitBinaryExpression(SemanticModelAdapter model, Analyzer.Core.Walkers.VisitInfo visitInfo, BinaryExpressionSyntax node, AnalysisResults results) {
            ApplyRuleV3122_Binary(model, visitInfo, node, results);
        }

        /// <summary>
        /// Maps each supported overload, by argument count, onto the two compared expressions and
        /// up to three option arguments, then applies the same case test as the binary path. By
        /// default the receiver is compared with the first argument. isBidirectional marks methods
        /// where a mismatch in either direction matters, while for Contains, StartsWith and the
        /// like only the receiver-versus-argument order is tested.
        /// </summary>
        private void ApplyRuleV3122_Invocation(SemanticModelAdapter model, Analyzer.Core.Walkers.VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            var count = node.ArgumentList.Arguments.Count;
            // Every listed method needs at least one argument to supply the second operand.
            if (count == 0)
            {
                return;
            }

            // Only the form receiver.Method(...) is analysed; conditional access and calls without
            // a receiver are left alone.
            if (node.Expression.Kind() != SyntaxKind.SimpleMemberAccessExpression)
            {
                return;
            }

            var memberAccess = node.Expression as MemberAccessExpressionSyntax;
            if (memberAccess == null)
            {
                return;
            }

            if (!_invocationsForAnalyse.Any(invocationName => memberAccess.Name.Identifier.Text == invocationName))
            {
                return;
            }

            // True for string.X(...) and String.X(...), since both lowercase to "string"; a
            // qualified System.String receiver does not match and is handled as an instance call.
            var isStatic = (memberAccess.Expression.GetNormalizedText().ToLower() == typeof(string).Name.ToLower());
            var expression1 = memberAccess.Expression;
            var expression2 = node.ArgumentList.Arguments[0].Expression;
            ExpressionSyntax? stringComparison = null;
            ExpressionSyntax? ignoreCase = null;
            ExpressionSyntax? compareOptions = null;
            var isBidirectional = false;
            switch (memberAccess.Name.Identifier.Text.ToString())
            {
                case InvocationForAnalyseCompareTo:
                    isBidirectional = true;
                    break;

                case InvocationForAnalyseContains:
                    // Contains(value, comparisonType) carries the option as its second argument.
                    if (count == 2)
                    {
                        stringComparison = node.ArgumentList.Arguments[1].Expression;
                    }
                    break;

                case InvocationForAnalyseReplace:
                    // Replace(oldValue, newValue, comparisonType) takes three arguments, and
                    // (oldValue, newValue, ignoreCase, culture) takes four with the bool third.
                    if (count == 3)
                    {
                        stringComparison = node.ArgumentList.Arguments[2].Expression;
                    }
                    else if (count == 4)
                    {
                        ignoreCase = node.ArgumentList.Arguments[2].Expression;
                    }
                    break;

                case InvocationForAnalyseEndsWith:
                case InvocationForAnalyseStartsWith:
                    // StartsWith(value, comparisonType) has two arguments, while (value,
                    // ignoreCase, culture) has three with the bool second.
                    if (count == 2)
                    {
                        stringComparison = node.ArgumentList.Arguments[1].Expression;
                    }
                    else if (count == 3)
                    {
                        ignoreCase = node.ArgumentList.Arguments[1].Expression;
                    }
                    break;

                case InvocationForAnalyseEquals:
                    isBidirectional = true;
                    // The static form compares its first two arguments instead of the receiver;
                    // the instance form compares the receiver with the first argument and may
                    // carry the option second.
                    if (isStatic && (count >= 2))
                    {
                        expression1 = node.ArgumentList.Arguments[0].Expression;
                        expression2 = node.ArgumentList.Arguments[1].Expression;
                        if (count == 3)
                        {
                            stringComparison = node.ArgumentList.Arguments[2].Expression;
                        }
                    }
                    else if (count == 2)
                    {
                        stringComparison = node.ArgumentList.Arguments[1].Expression;
                    }
                    break;

                case InvocationForAnalyseIndexOf:
                case InvocationForAnalyseLastIndexOf:
                    // The last argument is taken as the candidate option; when it is an int index
                    // instead, IsExceptionStringComparison rejects it by type, so no exception
                    // applies.
                    if (count >= 2 && count <= 4)
                    {
                        stringComparison = node.ArgumentList.Arguments[count - 1].Expression;
                    }
                    break;

                case InvocationForAnalyseCompare:
                    isBidirectional = true;
                    if (!isStatic)
                    {
                        return;
                    }

                    if (count < 2)
                    {
                        return;
                    }

                    expression1 = node.ArgumentList.Arguments[0].Expression;
                    // From five arguments on, the overloads are (strA, indexA, strB, indexB,
                    // length, ...), so the second string sits at index 2.
                    expression2 = (count >= 5) ? node.ArgumentList.Arguments[2].Expression : node.ArgumentList.Arguments[1].Expression;
                    // The third argument may be a bool or a StringComparison, so it is stored in
                    // both slots; each exception check accepts only its own type, so at most one
                    // of them can match.
                    if (count == 3)
                    {
                        ignoreCase = node.ArgumentList.Arguments[2].Expression;
                        stringComparison = node.ArgumentList.Arguments[2].Expression;
                    }
                    else if (count == 4)
                    {
                        // Four arguments hold either (bool, culture) or (culture, CompareOptions)
                        // after the strings; the type checks again pick whichever applies.
                        ignoreCase = node.ArgumentList.Arguments[2].Expression;
                        compareOptions = node.ArgumentList.Arguments[3].Expression;
                    }
                    else if (count == 6)
                    {
                        // The sixth argument follows the same bool-or-StringComparison pattern as
                        // the three-argument form.
                        ignoreCase = node.ArgumentList.Arguments[5].Expression;
                        stringComparison = node.ArgumentList.Arguments[5].Expression;
                    }
                    else if(count == 7)
                    {
                        ignoreCase = node.ArgumentList.Arguments[5].Expression;
                        compareOptions = node.ArgumentList.Arguments[6].Expression;
                    }
                    break;

                case InvocationForAnalyseCompareOrdinal:
                    // Ordinal comparison takes no case option, so only the operand positions are
                    // extracted.
                    isBidirectional = true;

                    if (!isStatic)
                    {
                        return;
                    }

                    if (count < 2)
                    {
                        return;
                    }

                    expression1 = node.ArgumentList.Arguments[0].Expression;
                    expression2 = (count >= 5) ? node.ArgumentList.Arguments[2].Expression : node.ArgumentList.Arguments[1].Expression;
                    break;
            }

            // Operands that are not string-typed, for example an object passed to Equals, end the
            // check.
            if (expression1 == null || !IsStringType(model, expression1) || expression2 == null || !IsStringType(model, expression2))
            {
                return;
            }

            // A case-insensitive option makes the case mismatch irrelevant, so no error is
            // reported.
            if (IsExceptionStringComparison(model, stringComparison))
            {
                return;
            }

            if (IsExceptionCompareOptions(model, compareOptions))
            {
                return;
            }

            if (IsExceptionIgnoreCase(model, ignoreCase))
            {
                return;
            }

            var value1 = VirtualValuesUtils.GetStringVirtualValue(model, visitInfo.ParentContainer, expression1);
            var value2 = VirtualValuesUtils.GetStringVirtualValue(model, visitInfo.ParentContainer, expression2);
            // Example: "abc".StartsWith("X") gives receiver Lower and argument Upper, so IsError
            // returns true and the call is reported.
            if (IsError(value1, value2, isBidirectional))
            {
                AppendError(node, results, value1, value2, expression1, expression2);
            }
        }

        /// <summary>
        /// Handles == and != between two strings, always as a bidirectional test since neither side
        /// plays a special role.
        /// </summary>
        private void ApplyRuleV3122_Binary(SemanticModelAdapter model, Analyzer.Core.Walkers.VisitInfo visitInfo, BinaryExpressionSyntax node, AnalysisResults results) {
            if (node.Kind() != SyntaxKind.EqualsExpression && node.Kind() != SyntaxKind.NotEqualsExpression) {
                return;
            }

            if (!IsStringType(model, node.Left) || !IsStringType(model, node.Right)) {
                return;
            }
            // When both sides are compile-time constants, nothing is reported.
            if (model.GetConstantValue(node.Left, CancellationToken.None).HasValue) {
                if (model.GetConstantValue(node.Right, CancellationToken.None).HasValue) {
                    return;
                }
            }

            var value1 = VirtualValuesUtils.GetStringVirtualValue(model, visitInfo.ParentContainer, node.Left);
            var value2 = VirtualValuesUtils.GetStringVirtualValue(model, visitInfo.ParentContainer, node.Right);
            if (IsError(value1, value2, true)) {
                AppendError(node, results, value1, value2, node.Left, node.Right);
            }
        }
        /// <summary>
        /// Builds the short message from the two case names and a verbose one that also quotes both
        /// expressions' normalized text. Any case other than Upper or Lower, including NeverLower
        /// and NeverUpper, is worded as mixed case. The first name keeps its capital in the short
        /// message; the second is lowercased in both messages.
        /// </summary>
        private void AppendError(SyntaxNode node, AnalysisResults results, StringVirtualValue value1, StringVirtualValue value2, ExpressionSyntax expression1, ExpressionSyntax expression2) {
            var strCase1 = (value1.Case == StringVirtualValueCase.Upper) ? UpperMsg
                         : (value1.Case == StringVirtualValueCase.Lower) ? LowerMsg : MixedMsg;
            var strCase2 = (value2.Case == StringVirtualValueCase.Upper) ? UpperMsg.ToLower()
                         : (value2.Case == StringVirtualValueCase.Lower) ? LowerMsg.ToLower() : MixedMsg.ToLower();
            var msg = string.Format(AnalyzerResources.V3122Message, strCase1, strCase2);
            var verboseMsg = string.Format(AnalyzerResources.V3122VerboseMessage, expression1.GetNormalizedText(), strCase1.ToLower(), expression2.GetNormalizedText(), strCase2);

            results.AppendError(this, node, msg, verboseMsg, Level);
        }
        /// <summary>
        /// Uses the semantic model's type of the expression, so the check follows resolved types
        /// rather than spelling.
        /// </summary>
        private bool IsStringType(SemanticModelAdapter model, ExpressionSyntax expression) {
            return model.GetTypeSymbol(expression).GetSpecialType() == SpecialType.System_String;
        }
        /// <summary>
        /// Example: value1 Mixed and value2 Lower fails IsErrorPart(Mixed, Lower); with
        /// IsBidirectional the swapped call IsErrorPart(Lower, Mixed) returns true, so an equality
        /// test reports it while Contains does not.
        /// </summary>
        private bool IsError(StringVirtualValue value1, StringVirtualValue value2, bool IsBidirectional) {
            if (IsErrorPart(value1.Case, value2.Case)) {
                return true;
            }
            if (IsBidirectional && IsErrorPart(value2.Case, value1.Case)) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Directional test: only a Lower or Upper first side can trigger it, and only when the
        /// second side is of the opposite single case, Mixed, or NeverLower or NeverUpper
        /// respectively. Any other first-side case returns false.
        /// </summary>
        private bool IsErrorPart(StringVirtualValueCase case1, StringVirtualValueCase case2) {
            if (case1 == StringVirtualValueCase.Lower) {
                if (case2 == StringVirtualValueCase.Upper ||
                    case2 == StringVirtualValueCase.Mixed ||
                    case2 == StringVirtualValueCase.NeverLower) {
                    return true;
                }
            }
            if (case1 == StringVirtualValueCase.Upper) {
                if (case2 == StringVirtualValueCase.Lower ||
                    case2 == StringVirtualValueCase.Mixed ||
                    case2 == StringVirtualValueCase.NeverUpper) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Exempts only a field of type StringComparison with a constant value, such as
        /// StringComparison.OrdinalIgnoreCase written directly; a local or parameter holding the
        /// option does not resolve to such a field, so the call stays case-sensitive for this rule.
        /// </summary>
        private bool IsExceptionStringComparison(SemanticModelAdapter model, ExpressionSyntax? optionExpression) {
            if (optionExpression is null)
            {
                return false;
            }

            var symbol = model.GetSymbol(optionExpression) as IFieldSymbol;
            if (symbol is null)
            {
                return false;
            }

            if (symbol.Type.FullName() != typeof(StringComparison).FullName)
            {
                return false;
            }

            if (symbol.ConstantValue is null)
            {
                return false;
            }

            var value = (StringComparison)symbol.ConstantValue;

            return (value == StringComparison.CurrentCultureIgnoreCase) ||
                    (value == StringComparison.InvariantCultureIgnoreCase) ||
                    (value == StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Same pattern for CompareOptions; the constant is tested as flags, so any named member
        /// that includes IgnoreCase or OrdinalIgnoreCase exempts the call.
        /// </summary>
        private bool IsExceptionCompareOptions(SemanticModelAdapter model, ExpressionSyntax? optionExpression)
        {
            if (optionExpression is null)
            {
                return false;
            }

            if (!(model.GetSymbol(optionExpression) is IFieldSymbol symbol))
            {
                return false;
            }

            if (symbol.Type.FullName() != typeof(CompareOptions).FullName)
            {
                return false;
            }

            if (symbol.ConstantValue is null)
            {
                return false;
            }

            var value = (CompareOptions)symbol.ConstantValue;
            return value.HasFlag(CompareOptions.IgnoreCase) || value.HasFlag(CompareOptions.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Exempts only an argument of type bool whose normalized text is the literal true; a bool
        /// variable or any other expression is not treated as ignoring case.
        /// </summary>
        private bool IsExceptionIgnoreCase(SemanticModelAdapter model, ExpressionSyntax? optionExpression)
        {
            if (optionExpression is null)
            {
                return false;
            }

            // The type check keeps StringComparison, CompareOptions or culture arguments that
            // share an option slot from being read here.
            if (model.GetTypeSymbol(optionExpression)?.FullName() != typeof(bool).FullName)
            {
                return false;
            }

            return (optionExpression.GetNormalizedText() == "true");
        }
    }
}
