/*
 * Reports call, constructor, attribute and property-setter arguments whose values break what the
 * callee expects. It flags integers that are not positive or are negative, strings with invalid
 * path characters, regex patterns that `Regex` rejects, and format arguments repeated later in the
 * same argument list. Calls and attributes with an argument annotation go through `ApplyRule`,
 * which reads per-parameter flags and evaluates each argument's virtual value. Unannotated calls
 * and property assignments go through `ProcessArgument`, which reads utilization-event annotations
 * carried by the argument's virtual values. Reports use `Level` 2, except that `ApplyRule` drops
 * to `highLevel` when the offending integer is a constant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Annotations;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core;
using BelraVex.ObmeRix.Core.VirtualValues;

using System.IO;
using System.Text.RegularExpressions;
using System.Numerics;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// Implements four visitor hooks that share the checks below; each hook only selects the
    /// arguments and the annotation source.
    /// </summary>
    public class V3057CSharpRule :
        ISingleErrorCodeRule,
        IVisitInvocationExpressionRule,
        IVisitObjectCreationExpressionRule,
        IVisitAttributeRule,
        IVisitAssignmentExpressionRule
    {
        public AnalyzerType AnalyzerType { get; } = AnalyzerType.General;

        public string ErrorCode { get; } = "V3057";

        public uint CWEId => 628;

        public uint Level { get; } = 2;

        /// <summary>
        /// `ApplyRule` compares against this value to choose the Level1 or Level2 verbose message.
        /// </summary>
        private uint highLevel = 1;

        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            var methodAnnotation = model.GetMethodAnnotation(node);

            // A call with an empty argument list has nothing to check, so neither path runs.
            if (node.ArgumentList is null || node.ArgumentList.Arguments.Count == 0)
                return;

            if (methodAnnotation is null)
            {
                // Without a method annotation, each argument is checked against annotations
                // attached to its values, numbered from 1.
                ProcessInvocation(model, visitInfo, node);
                return;
            }

            // Annotation entries are matched to written argument expressions by position, so the
            // i-th flag set applies to the i-th argument as it appears in the source.
            ApplyRule(
                    model,
                    visitInfo,
                    node,
                    node.GetTokenName(),
                    "function",
                    results,
                    methodAnnotation.Arguments,
                    node.ArgumentList.Arguments.Select(arg => arg.Expression).ToList());
        }

        public void VisitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, ObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            var objectCreationAnnotation = model.GetObjectCreationAnnotation(node);

            if (node.ArgumentList is null || node.ArgumentList.Arguments.Count == 0)
                return;

            if (objectCreationAnnotation is null)
            {
                ProcessInvocation(model, visitInfo, node);
                return;
            }

            ApplyRule(
                    model,
                    visitInfo,
                    node,
                    node.GetTokenName(),
                    "constructor",
                    results,
                    objectCreationAnnotation.Arguments,
                    node.ArgumentList.Arguments.Select(arg => arg.Expression).ToList());
        }
        /// <summary>
        /// Only assignments to properties are checked, and the right side is treated as the
        /// argument.
        /// </summary>
        public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
        {
            var symbol = model.GetSymbol(node.Left);
            if (symbol?.Kind == SymbolKind.Property)
            {
                // Passing -1 as the argument number makes `GetMessage` choose the property
                // wording, which has no ordinal or call site.
                ProcessArgument(
                       model,
                       visitInfo,
                       node.Left,
                       -1, // for Property
                       node.Right);
            }
        }
        public void VisitAttribute(SemanticModelAdapter model, VisitInfo visitInfo, AttributeSyntax node, AnalysisResults results)
        {
            var attributeAnnotation = model.GetObjectCreationAnnotation(node);

            // Unlike invocations and object creations, an attribute without an annotation is
            // skipped entirely and has no fallback to `ProcessArgument`.
            if (attributeAnnotation is null || node.ArgumentList is null || node.ArgumentList.Arguments.Count == 0)
                return;

            ApplyRule(
                    model,
                    visitInfo,
                    node,
                    node.Name.GetTokenName(),
                    "attribute",
                    results,
                    attributeAnnotation.Arguments,
                    node.ArgumentList.Arguments.Select(arg => arg.Expression).ToList());
        }

        private void ProcessInvocation(SemanticModelAdapter model, VisitInfo visitInfo, SyntaxNode node)
        {
            ExpressionSyntax invocationExpression = (ExpressionSyntax)node;
            // Any node kind other than an invocation or an object creation throws; only those two
            // visitors call this method.
            ArgumentListSyntax arguments = node is InvocationExpressionSyntax invoke ? invoke.ArgumentList : (node is ObjectCreationExpressionSyntax creation ? creation.ArgumentList : throw new Exception("Incorrect node type."));

            for (int i = 0; i < arguments.Arguments.Count; ++i)
            {
                // Arguments are reported with 1-based numbers, so the first argument gets number
                // 1, which `GetMessage` turns into an ordinal.
                ProcessArgument(model, visitInfo, invocationExpression, i + 1, arguments.Arguments[i].Expression);
            }
        }

        private void ProcessArgument(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax invocationExpression, int argumentNumber, ExpressionSyntax argument)
        {
            // Builds the virtual-value state for the enclosing invocation, so the argument is
            // evaluated in the context of that call.
            var hash = VirtualValuesFinder.Create(model, visitInfo.ParentContainer, invocationExpression, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);
            var annotatedValuesFromArgument = VirtualValuesUtils.GetAnnotatedValuesFromArgument(model, hash.GetVirtualValuesContainer(invocationExpression), invocationExpression, argument, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);
            // Only the first string value and the first integer value are inspected; any further
            // values of the same kind are ignored.
            var stringValue = annotatedValuesFromArgument.OfType<StringVirtualValue>().FirstOrDefault();
            var integerValue = annotatedValuesFromArgument.OfType<IntegerVirtualValue>().FirstOrDefault();

            VariableAnnotation<UtilizationEventType> badRegexPattern = stringValue?.FindAnnotation(UtilizationEventType.RegexPattern, argument);
            VariableAnnotation<UtilizationEventType> nonNegativeExpected = integerValue?.FindAnnotation(UtilizationEventType.NonNegativeExpected, argument);
            VariableAnnotation<UtilizationEventType> positiveExpected = integerValue?.FindAnnotation(UtilizationEventType.PositiveExpected, argument);
            VariableAnnotation<UtilizationEventType> filePathExpected = stringValue?.FindAnnotation(UtilizationEventType.FilePathExpected, argument);
            // The constant flag only selects the "ConstantArgument" message variants for the
            // numeric checks; it does not change whether an error is raised.
            var isConstant = model.GetConstantValue(argument).HasValue;

            var results = visitInfo.Results;
            // The regex annotation alone is not enough: the string value recorded at the
            // annotation site must also fail to compile.
            if (badRegexPattern is not null && GetRegexInvalidPattern((StringVirtualValue)badRegexPattern.ValueAtSite))
            {
                results.AppendError(this,
                        AnalysisResults.GetPositionsOfNodes(argument, badRegexPattern),
                        GetMessage(AnalyzerResources.V3057MessageRegexInterproc, AnalyzerResources.V3057MessageRegexInterprocProperty, argumentNumber, argument, badRegexPattern));
            }
            // The non-negative and positive checks report on the presence of the annotation alone,
            // because the annotation already records the offending value.
            if (nonNegativeExpected is not null)
            {
                results.AppendError(this,
                        AnalysisResults.GetPositionsOfNodes(argument, nonNegativeExpected),
                        GetMessage(isConstant ? AnalyzerResources.V3057MessageNonNegativeInterprocConstantArgument : AnalyzerResources.V3057MessageNonNegativeInterproc, isConstant ? AnalyzerResources.V3057MessageNonNegativeInterprocPropertyConstantArgument : AnalyzerResources.V3057MessageNonNegativeInterprocProperty, argumentNumber, argument, nonNegativeExpected));
            }
            if (positiveExpected is not null)
            {
                results.AppendError(this,
                        AnalysisResults.GetPositionsOfNodes(argument, positiveExpected),
                        GetMessage(isConstant ? AnalyzerResources.V3057MessagePositiveInterprocConstantArgument : AnalyzerResources.V3057MessagePositiveInterproc, isConstant ? AnalyzerResources.V3057MessagePositiveInterprocPropertyConstantArgument : AnalyzerResources.V3057MessagePositiveInterprocProperty, argumentNumber, argument, positiveExpected));
            }
            // The four checks are independent, so one argument can produce up to four separate
            // errors.
            if (filePathExpected is not null)
            {
                // If the value at the site is not a string value, no path error is reported.
                var str = filePathExpected.ValueAtSite as StringVirtualValue;
                if (str is not null && GetInvalidPathChars(str))
                    results.AppendError(this,
                        AnalysisResults.GetPositionsOfNodes(argument, filePathExpected),
                        GetMessage(AnalyzerResources.V3057MessagePathInterproc, AnalyzerResources.V3057MessagePathInterprocProperty, argumentNumber, argument, filePathExpected));
            }
        }

        /// <summary>
        /// Builds the message from either the property template or the method template.
        /// </summary>
        private string GetMessage(string msgMethod, string msgProperty, int argumentNumber, ExpressionSyntax argument, VariableAnnotation<UtilizationEventType> annotation)
        {
            // For a property, only the argument text is formatted in. Otherwise the template
            // receives the ordinal of the argument number, the argument text and the annotation
            // site text. For example, argument 2 yields the ordinal form of 2.
            if (argumentNumber < 0) // for Property
                return string.Format(msgProperty, argument.GetNormalizedText());
            else
                return string.Format(
                    msgMethod,
                    EnvironmentUtils.GetOrdinal((uint)argumentNumber),
                    argument.GetNormalizedText(),
                    annotation.Site.GetNormalizedText());
        }

        private void ApplyRule(SemanticModelAdapter model, VisitInfo visitInfo, SyntaxNode node, SyntaxToken? tokenName, string tokenType, AnalysisResults results, List<CSharpMethodArgumentAnnotation> annotationArguments, List<ExpressionSyntax> argumentExpressionList)
        {
            // If there are more annotated parameters than written arguments, the whole call is
            // skipped, so no argument of it is checked.
            if (annotationArguments.Count > argumentExpressionList.Count)
                return;

            // `resultLevel` and `resValue` are declared once for the loop, so whatever one
            // argument's check writes into them is still present when the next argument is
            // checked.
            var resultLevel = Level;
            string resValue = string.Empty;
            string errorMessage = string.Empty;
            string errorMessageVerbose = string.Empty;

            for (int i = 0; i < annotationArguments.Count; i++)
            {
                // The string value is evaluated for every annotated argument, even when only
                // numeric flags are set; the path check below needs it.
                var value = VirtualValuesUtils.GetStringVirtualValue(model, visitInfo.ParentContainer, argumentExpressionList[i]);

                if (annotationArguments[i].FilePath)
                {
                    if (GetInvalidPathChars(value))
                        results.AppendError(this,
                            node,
                            string.Format(AnalyzerResources.V3057MessagePath, tokenType, (i + 1).GetIndexNumberAsString()),
                            string.Format(AnalyzerResources.V3057VerboseMessagePath, tokenName, tokenType, (i + 1).GetIndexNumberAsString()));
                }

                if (annotationArguments[i].Positive)
                {
                    // The comparison receives the lowest value and 0. For a positive argument, `x
                    // <= y` flags a minimum of 0 or below; for example, a precise minimum of 0
                    // gives 0 <= 0, which is true.
                    if (PassingInvalidValue(model, argumentExpressionList[i], visitInfo, ref resValue, ref resultLevel, (x, y) => x <= y))
                    {
                        errorMessage = string.Format(AnalyzerResources.V3057MessagePositive, tokenType, (i + 1).GetIndexNumberAsString());
                        // Level 1 is reached only when `PassingInvalidValue` found a constant, so
                        // the verbose text can state that the value is fixed.
                        if (resultLevel == highLevel)
                        {
                            errorMessageVerbose = string.Format(AnalyzerResources.V3057VerboseMessagePositiveLevel1, tokenName, tokenType, resValue, (i + 1).GetIndexNumberAsString());
                        }
                        else
                        {
                            errorMessageVerbose = string.Format(AnalyzerResources.V3057VerboseMessagePositiveLevel2, tokenName, tokenType, resValue, (i + 1).GetIndexNumberAsString());
                        }

                        results.AppendError(this, node, errorMessage, errorMessageVerbose, resultLevel);
                    }
                }

                if (annotationArguments[i].Index)
                {
                    // For an index, `x < y` flags only negative minimums: 0 passes, and -1 is
                    // reported with `resValue` "-1".
                    if (PassingInvalidValue(model, argumentExpressionList[i], visitInfo, ref resValue, ref resultLevel, (x, y) => x < y))
                    {
                        errorMessage = string.Format(AnalyzerResources.V3057MessageNonNegative, tokenType, (i + 1).GetIndexNumberAsString());

                        if (resultLevel == highLevel)
                        {
                            errorMessageVerbose = string.Format(AnalyzerResources.V3057VerboseMessageNonNegativeLevel1, tokenName, tokenType, resValue, (i + 1).GetIndexNumberAsString());
                        }
                        else
                        {
                            errorMessageVerbose = string.Format(AnalyzerResources.V3057VerboseMessageNonNegativeLevel2, tokenName, tokenType, resValue, (i + 1).GetIndexNumberAsString());
                        }

                        results.AppendError(this, node, errorMessage, errorMessageVerbose, resultLevel);
                    }
                }

                // A format argument is reported when any later argument in the same call has the
                // same value.
                if (annotationArguments[i].Format && ContainsTheSameArgument(model, argumentExpressionList, i))
                {
                    results.AppendError(this, node, AnalyzerResources.V3057MessageItself, string.Format(AnalyzerResources.V3057VerboseMessageItself, argumentExpressionList[i]));
                }
                // The evaluated string must contain a pattern that `Regex` rejects; empty and
                // unknown values never trigger this.
                if (annotationArguments[i].Regex && GetRegexInvalidPattern(model, visitInfo, argumentExpressionList[i]))
                {
                    results.AppendError(this,
                            node,
                            string.Format(AnalyzerResources.V3057MessageRegex, tokenType, (i + 1).GetIndexNumberAsString()));
                }
            }
        }

        /// <summary>
        /// Returns true when the value is in the `Set` state and any of its non-empty candidate
        /// strings contains a character from `Path.GetInvalidPathChars`. Other states return false.
        /// The character list comes from the runtime, so it can differ between platforms.
        /// </summary>
        private bool GetInvalidPathChars(StringVirtualValue value)
        {
            if (value.State == VirtualState.Set)
            {
                foreach (var item in value.Values)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        if (item.Any(p => Path.GetInvalidPathChars().Any(s => s.Equals(p))))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Evaluates the expression's integer range and tests its lowest non-default value against
        /// 0 with the given comparison. Undefined or empty values never count as invalid.
        /// </summary>
        private bool PassingInvalidValue(SemanticModelAdapter model, ExpressionSyntax expr, VisitInfo visitInfo, ref string resvalue, ref uint level, Func<BigInteger, BigInteger, bool> @operator)
        {
            var integerValue = VirtualValuesUtils.GetIntegerVirtualValue(model, visitInfo.ParentContainer, expr);
            if (integerValue.Undefined() || integerValue.Empty())
                return false;

            var lowestValue = integerValue.GetNoDefaultMinValue();

            // Both a known minimum and a precise minimum are required. An imprecise lower bound,
            // such as one widened by a loop, is not reported.
            if (lowestValue.HasValue && integerValue.GetIsNoDefaultMinValuePrecise() && @operator(lowestValue.Value, 0))
            {
                // A constant value lowers the level to `highLevel`; `level` is otherwise left
                // untouched, so this method never raises it.
                if (integerValue.IsConstant)
                    level = highLevel;

                // The minimum is returned as text so the verbose message can quote it; for
                // example, a range of -5 to 10 gives "-5".
                resvalue = lowestValue.ToString();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares the format argument only with the arguments after it, by value, and returns at
        /// the first match. A format argument in the last position has nothing to compare with and
        /// returns false.
        /// </summary>
        private bool ContainsTheSameArgument(SemanticModelAdapter model, List<ExpressionSyntax> argumentExpressionList, int formatIndex)
        {
            for (int i = formatIndex + 1; i < argumentExpressionList.Count; i++)
            {
                if (SyntaxNodeUtils.CompareExpressions(model, argumentExpressionList[formatIndex], argumentExpressionList[i], SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Evaluates the expression to its string virtual value, then applies the set-based pattern
        /// check below.
        /// </summary>
        private bool GetRegexInvalidPattern(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax expr)
        {
            var result = false;

            var stringValue = VirtualValuesUtils.GetStringVirtualValue(model, visitInfo.ParentContainer, expr);

            result = GetRegexInvalidPattern(stringValue);

            return result;
        }

        /// <summary>
        /// Returns true as soon as any non-empty candidate string fails to compile. Values that are
        /// not in the `Set` state return false, because their contents are not known.
        /// </summary>
        private bool GetRegexInvalidPattern(StringVirtualValue value)
        {
            if (value.State == VirtualState.Set)
            {
                foreach (var item in value.Values)
                {
                    if (!string.IsNullOrEmpty(item) && !IsRegexPatternValid(item))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Compiles the pattern with default options. Any exception from the constructor, not only
        /// a parse error, makes the pattern count as invalid.
        /// </summary>
        private bool IsRegexPatternValid(string pattern)
        {
            try
            {
                _ = new Regex(pattern);

                return true;
            }
            catch
            {

            }

            return false;
        }
    }
}
