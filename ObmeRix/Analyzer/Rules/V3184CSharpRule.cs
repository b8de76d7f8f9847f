/*
 * Reports where an index or count argument can reach past a collection's Count, through two paths.
 * Calls to annotated library methods go through ApplyRuleLibMethodInvocation, which compares the
 * integer ranges of the one constrained argument with the Count ranges of the target collection or
 * of the caller. Calls, object creations and assignments to source-declared properties go through
 * ApplyRuleInterprocedural instead. It gathers the annotated virtual values of each argument and
 * pairs reference values with integer values whose utilization annotations share a Site.
 * AppendInterproceduralError then reports each pair at the annotation's originating positions.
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
using BelraVex.ObmeRix.Core.VirtualValues;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3184CSharpRule :
        ISingleErrorCodeRule,
        IVisitInvocationExpressionRule,
        IVisitObjectCreationExpressionRule,
        IVisitAssignmentExpressionRule
    {
        public string ErrorCode => "V3184";
        public uint Level => 1;
        public uint CWEId => 687;
        public AnalyzerType AnalyzerType => AnalyzerType.UtilizationX64;

        /// <summary>
        /// Invocations that have a method annotation (looked up with the second argument true) take
        /// only the library path. All other invocations pass their argument expressions, in source
        /// order, to the interprocedural path.
        /// </summary>
        public void VisitInvocationExpression(
            SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            if (model.GetMethodAnnotation(node, true) is { } methodAnnotation)
            {
                ApplyRuleLibMethodInvocation(model, visitInfo, node, results, methodAnnotation);

                return;
            }

            ApplyRuleInterprocedural(
                model,
                visitInfo,
                node,
                node.ArgumentList.Arguments.Select(arg => arg.Expression).ToList(),
                results,
                "method");
        }

        public void VisitObjectCreationExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ObjectCreationExpressionSyntax node,
            AnalysisResults results)
        {
            // ArgumentList is null for an initializer-only creation such as new T { X = 1 }, so a
            // null list is passed and ApplyRuleInterprocedural returns at once.
            ApplyRuleInterprocedural(
                model,
                visitInfo,
                node,
                node.ArgumentList?.Arguments.Select(arg => arg.Expression).ToList(),
                results,
                "constructor");
        }

        public void VisitAssignmentExpression(
            SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
        {
            var symbol = model.GetSymbol(node.Left);

            // Only properties with at least one declaring syntax reference get past this check;
            // properties from metadata have none. Fields, locals and other symbol kinds stop at
            // the Kind test, and so does a left side whose symbol is null.
            if (symbol is not {Kind: SymbolKind.Property} || symbol.DeclaringSyntaxReferences.Length <= 0)
                return;

            // The right-hand side is checked as if it were the single argument of the setter.
            ApplyRuleInterprocedural(
                model,
                visitInfo,
                node,
                new List<ExpressionSyntax>
                {
                    node.Right
                },
                results,
                "property");
        }

        private void ApplyRuleLibMethodInvocation(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            InvocationExpressionSyntax node,
            AnalysisResults results,
            CSharpMethodAnnotation methodAnnotation)
        {
            var invocationArguments = node.GetArgumentExpressions(model);

            // Collects the positions of arguments whose annotation requires them to be less than,
            // or at most, the collection count.
            var argIndices = invocationArguments.GetAnnotatedArgsIndices(
                methodAnnotation.Arguments,
                argAnnotation =>
                    argAnnotation.ShouldBeLessThanOrEqualCollectionCount ||
                    argAnnotation.ShouldBeLessThanCollectionCount,
                out _);

            // Exactly one constrained argument is needed. With zero there is nothing to check, and
            // with two or more the rule cannot tell which one to report, so it stops.
            if (argIndices.Count != 1)
                return;

            var argumentSyntax = invocationArguments[argIndices[0]];

            // An argument annotated as TargetCollection names the collection explicitly. More than
            // one such argument is ambiguous and ends the check.
            var indexObjectIndices = invocationArguments.GetAnnotatedArgsIndices(
                methodAnnotation.Arguments,
                argAnnotation => argAnnotation.TargetCollection,
                out _);

            if (indexObjectIndices.Count > 1)
                return;

            ExpressionSyntax collectionExpr = null;

            if (indexObjectIndices.Count == 1)
            {
                collectionExpr = invocationArguments[indexObjectIndices[0]];
            }

            // Without a TargetCollection argument, the object the method is called on is the
            // collection; for list.RemoveAt(i) that is list. If neither exists, nothing is
            // checked.
            collectionExpr ??= node.GetCaller();

            if (collectionExpr is null)
                return;

            var argumentValue = VirtualValuesUtils.GetIntegerVirtualValue(
                model, visitInfo.ParentContainer, argumentSyntax);

            // The collection's reference virtual value supplies its Count as an integer virtual
            // value, which AreValuesAppopriateForException compares with the argument.
            var collectionCountValue = VirtualValuesUtils.GetReferenceVirtualValue(
                model, visitInfo.ParentContainer, collectionExpr);

            if (!AreValuesAppopriateForException(
                    argumentValue, collectionCountValue.Count, methodAnnotation.Arguments[argIndices[0]]))
            {
                return;
            }

            var argumentNum = (argIndices[0] + 1).GetIndexNumberAsString();
            var exceptionObject = GetExceptionConditionAsString(argumentAnnotation: methodAnnotation.Arguments[argIndices[0]]);

            // The message names the collection argument's text when one was annotated, otherwise
            // the caller string.
            var methodCallerString = indexObjectIndices.Count == 1
                ? collectionExpr.GetNormalizedText()
                : node.GetMethodCallerString();
            var methodName = node.GetMethodName();

            var message =
                string.Format(AnalyzerResources.V3184Message, argumentNum, exceptionObject, methodName);

            var messageVerbose = string.Format(
                AnalyzerResources.V3184MessageVerbose,
                new object[]
                {
                    argumentSyntax.GetNormalizedText(),
                    exceptionObject,
                    methodCallerString,
                    methodName
                });

            results.AppendError(
                this,
                node,
                message,
                messageVerbose,
                verboseMessageTemplate: AnalyzerResources.V3184MessageVerbose,
                sastMetrics: new[] { "SEC-BUF-OVERFLOW" });
        }

        /// <summary>
        /// The library path passes argumentAnnotation and the interprocedural path passes
        /// utilizationEvent. An index allowed to equal Count is only wrong when greater, so it gets
        /// "greater than". Every other case, including both parameters null, gets "greater than or
        /// equal to".
        /// </summary>
        private string GetExceptionConditionAsString(
            CSharpMethodArgumentAnnotation argumentAnnotation = null,
            VariableAnnotation<UtilizationEventType> utilizationEvent = null)
        {
            if (argumentAnnotation?.ShouldBeLessThanOrEqualCollectionCount == true ||
                utilizationEvent?.Type == UtilizationEventType.IndexGreaterThanCollectionCountException)
            {
                return "greater than";
            }

            return "greater than or equal to";
        }

        private void ApplyRuleInterprocedural(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ExpressionSyntax node,
            List<ExpressionSyntax> arguments,
            AnalysisResults results,
            string kindStr)
        {
            // A null or empty argument list leaves nothing to pair, so no container is built.
            if (arguments is null || arguments.Count == 0)
                return;

            // The virtual values container is computed once for the node and shared by every
            // argument lookup below.
            var container = VirtualValuesFinder
                .Create(
                    model,
                    visitInfo.ParentContainer,
                    node,
                    visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                .GetVirtualValuesContainer(node);

            uint argumentNum = 0;
            var argumentPairs = new List<(ArgumentValue argument1, ArgumentValue argument2)>();

            foreach (var argument in arguments)
            {
                argumentNum++;

                var annotatedVals =
                    VirtualValuesUtils.GetAnnotatedValuesFromArgument(
                            model,
                            container,
                            node,
                            argument,
                            visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);

                // Integer values are offered before reference values for the same argument, so an
                // argument carrying both may be matched first as the index half.
                UpdatePairs<IntegerVirtualValue>(argument, annotatedVals, argumentPairs);
                UpdatePairs<ReferenceVirtualValue>(argument, annotatedVals, argumentPairs);
            }

            AppendInterproceduralError(argumentPairs, node, kindStr, arguments, results);
        }

        private void UpdatePairs<T>(
            ExpressionSyntax argument,
            IEnumerable<IVirtualValue> annotatedVals,
            List<(ArgumentValue argument1, ArgumentValue argument2)> argumentPairs)
            where T : class, IVirtualValue
        {
            // Only the first value of type T is used; other values of the same type from this
            // argument are ignored.
            var val = annotatedVals
                .OfType<T>()
                .FirstOrDefault();

            if (val is null)
                return;

            // The annotation for the greater-than-count exception is preferred, and the
            // greater-or-equal one is looked up only when the first is absent.
            var lastIndexException =
                val.FindAnnotation(
                    UtilizationEventType.IndexGreaterThanCollectionCountException,
                    argument);
            
            lastIndexException ??= val.FindAnnotation(
                UtilizationEventType.IndexGreaterThanOrEqualCollectionCountException,
                argument);

            // Pairs are matched by Site, so a value without an annotation or without a Site cannot
            // join a pair and is dropped.
            if (lastIndexException?.Site is null)
                return;

            // A reference value completes a pair whose integer half has the same Site, and an
            // integer value completes a pair whose reference half has the same Site. For Foo(list,
            // idx) where both annotations share Site S, list first adds (list, null), then idx
            // finds that entry and makes it (list, idx).
            for (var i = 0; i < argumentPairs.Count; i++)
            {
                if (val is ReferenceVirtualValue)
                {
                    // A non-matching pair just moves the scan on. The matching slot is overwritten
                    // whether or not argument1 was already filled.
                    if (argumentPairs[i].argument2?.variableAnnotation.Site != lastIndexException.Site)
                        continue;

                    argumentPairs[i] = (
                        new ArgumentValue
                        {
                            value = val, variableAnnotation = lastIndexException
                        }, argumentPairs[i].argument2);

                    return;
                }

                if (val is not IntegerVirtualValue)
                {
                    continue;
                }

                if (argumentPairs[i].argument1?.variableAnnotation.Site == lastIndexException.Site)
                {
                    argumentPairs[i] = (argumentPairs[i].argument1,
                        new ArgumentValue
                        {
                            value = val, variableAnnotation = lastIndexException
                        });
                    return;
                }
            }

            // With no pair to complete, a half-filled pair is appended: references go into
            // argument1 and integers into argument2.
            if (val is ReferenceVirtualValue referenceVirtualValue)
            {
                argumentPairs.Add((
                    new ArgumentValue
                    {
                        value = referenceVirtualValue, variableAnnotation = lastIndexException
                    }, null));
                return;
            }

            if (val is IntegerVirtualValue integerVirtualValue)
            {
                argumentPairs.Add((null, 
                    new ArgumentValue
                    {
                        value = integerVirtualValue, variableAnnotation = lastIndexException
                    }));
            }
        }

        /// <summary>
        /// Each pair yields one error. The annotation comes from the reference half when present,
        /// otherwise the integer half.
        /// </summary>
        private void AppendInterproceduralError(
            List<(ArgumentValue argument1, ArgumentValue argument2)> argumentPairs,
            ExpressionSyntax node,
            string kindStr,
            List<ExpressionSyntax> arguments,
            AnalysisResults results)
        {
            foreach (var pair in argumentPairs)
            {
                var suspiciousArgs = pair.argument1 ?? pair.argument2;
                var allPositions = AnalysisResults.GetPositionsOfNodes(
                    suspiciousArgs.variableAnnotation.OriginatingNode, suspiciousArgs.variableAnnotation);

                // A Site that is not an invocation returns from the whole method, so pairs after
                // it in the list are not reported either.
                if (suspiciousArgs.variableAnnotation.Site is not InvocationExpressionSyntax invocationNode)
                {
                    return;
                }

                var exceptionObject = GetExceptionConditionAsString(utilizationEvent: suspiciousArgs.variableAnnotation);
                var methodName = invocationNode.GetMethodName();

                // For properties the wording depends on whether the right side is a plain
                // variable. Elsewhere "argument" is used for a half-filled pair and "arguments"
                // when both halves are present.
                var collectionArgumentString = kindStr switch
                {
                    "property" =>
                        arguments[0].IsNodeAVariable()
                            ? "variable"
                            : "expression",
                    _ when pair is not {argument1: not null, argument2: not null} => "argument",
                    _ => "arguments"
                };

                // Finds where the pair's originating nodes sit among the arguments and their
                // source texts, used for the ordinals and the quoted text below.
                var values = GetInspectingArgumentIndices(arguments, pair, out var argsStr);

                var argIndex1 = values.Item1;
                var argIndex2 = values.Item2;

                // If neither pair member's originating node is found among the arguments,
                // argIndex1 is null and no argument number is produced.
                var argumentNum = argIndex1 is null ? null : (argIndex1.Value + 1).GetIndexNumberAsString();

                // Two found positions give both ordinal strings joined by "and". With only one
                // position the property case uses the bare wording, and the other cases prefix the
                // first ordinal.
                var argumentsPlural = kindStr switch
                {
                    "property" when argIndex1 is null || argIndex2 is null =>
                        collectionArgumentString,
                    _ when argIndex1 is null || argIndex2 is null => $"{argumentNum} {collectionArgumentString}",
                    _ => $"{argumentNum} and {(argIndex2.Value + 1).GetIndexNumberAsString()} {collectionArgumentString}"
                };

                // treatedAs quotes the argument source texts instead of their ordinals.
                var treatedAs = argIndex1 is null || argIndex2 is null
                    ? $"'{argsStr.argumentNum1}' {collectionArgumentString}"
                    : $"'{argsStr.argumentNum1}' and '{argsStr.argumentNum2}' {collectionArgumentString}";

                var message = string.Format(AnalyzerResources.V3184MessageInterprocedural,
                    kindStr, exceptionObject, methodName, argumentsPlural);

                var messageVerbose =
                    string.Format(
                        AnalyzerResources.V3184MessageInterproceduralVerbose,
                        GetInterpocNodeName(node),
                        kindStr,
                        exceptionObject,
                        methodName,
                        treatedAs);

                // This copy of the verbose message leaves the node name empty. It is passed as the
                // verbose template, while messageVerbose carries the node name.
                var dopMessageVerbose = string.Format(
                    AnalyzerResources.V3184MessageInterproceduralVerbose,
                    string.Empty,
                    kindStr,
                    exceptionObject,
                    methodName,
                    argIndex1 is null || argIndex2 is null ? collectionArgumentString : "and " + collectionArgumentString);

                // The error is placed at the positions of the annotation's originating node, not
                // at the visited node.
                results.AppendError(
                    this,
                    allPositions,
                    message,
                    messageVerbose,
                    verboseMessageTemplate: dopMessageVerbose,
                    sastMetrics: new[] { "SEC-BUF-OVERFLOW" });
            }
        }

        /// <summary>
        /// Gives the visited node's name for the verbose message. For an assignment whose left side
        /// the helper can split, that is the parent part it returns, otherwise the whole left side.
        /// For calls it is the method name, for creations the type text, and for anything else the
        /// node's full text.
        /// </summary>
        private static string GetInterpocNodeName(ExpressionSyntax node) => node switch
        {
            AssignmentExpressionSyntax assignmentExpr when
                SyntaxNodeUtils.TryExplodeAccessExpression(assignmentExpr.Left, out _, out var parentNode) =>
                parentNode.GetNormalizedText(),

            AssignmentExpressionSyntax assignmentExpr =>
                assignmentExpr.Left.GetNormalizedText(),

            InvocationExpressionSyntax invocationExpr => invocationExpr.GetMethodName(),

            ObjectCreationExpressionSyntax creationExpr => creationExpr.Type.GetNormalizedText(),

            _ => node.GetNormalizedText()
        };

        /// <summary>
        /// Scans the arguments left to right. The first argument equal to either originating node
        /// becomes index1 and the next matching one becomes index2, regardless of which pair half
        /// each belongs to. For (a, b) with argument2 from a and argument1 from b, index1 is 0 and
        /// index2 is 1.
        /// </summary>
        private static (int?, int?) GetInspectingArgumentIndices(
            List<ExpressionSyntax> argumentsList,
            (ArgumentValue argument1, ArgumentValue argument2) suspiciousArgs,
            out (string argumentNum1, string argumentNum2) argsStr)
        {
            argsStr = (null, null);

            int? index1 = default;
            int? index2 = default;

            var node = suspiciousArgs.argument1?.variableAnnotation.OriginatingNode;
            var node2 = suspiciousArgs.argument2?.variableAnnotation.OriginatingNode;

            for (var i = 0; i < argumentsList.Count; i++)
            {
                var argument = argumentsList[i];

                // index1 takes the first argument matching either originating node, even when that
                // node belongs to argument2.
                if (index1 is null
                    && (argument == node || argument == node2))
                {
                    index1 = i;
                    argsStr.argumentNum1 = argument.GetNormalizedText();

                    continue;
                }

                // Arguments matching neither node are skipped. The loop breaks as soon as both
                // indices are set, and indices left unfound stay null.
                if (index2 is not null
                    || argument != node && argument != node2)
                {
                    if (index1 is not null && index2 is not null)
                        break;

                    continue;
                }

                index2 = i;
                argsStr.argumentNum2 = argument.GetNormalizedText();
            }

            return (index1, index2);
        }

        // check, whether the argument value and the collectionCount-1 value are appropriate for argument annotation
        private static bool AreValuesAppopriateForException(
            IntegerVirtualValue argumentValue, 
            IntegerVirtualValue collectionCountValue,
            CSharpMethodArgumentAnnotation argumentAnnotation)
        {
            // An empty range list on either side means the value is unknown, and nothing is
            // reported.
            var argumentRanges = argumentValue.GetRanges();
            var collectionCountRanges = collectionCountValue.GetRanges();

            if (argumentRanges.Count == 0 || collectionCountRanges.Count == 0)
            {
                return false;
            }

            if (argumentAnnotation.ShouldBeLessThanOrEqualCollectionCount)
            {
                // Definite case: the smallest possible argument exceeds the largest possible
                // count. For an argument in [5,7] and a count in [0,4], 5 > 4 gives true.
                if (argumentRanges.Min(range => range.Low) >
                    collectionCountRanges.Max(range => range.High))
                {
                    return true;
                }

                // Only ranges with a precise upper bound count as evidence here. An argument in
                // [2,10] with a precise high of 10 against a maximum count of 4 is reported,
                // although its low bound of 2 fits.
                var preciseArgumentRanges = argumentRanges.Where(range => range.IsHighPrecise);

                if (preciseArgumentRanges.Any() && preciseArgumentRanges.Min(range => range.High) >
                    collectionCountRanges.Max(range => range.High))
                {
                    return true;
                }
            }
            else if (argumentAnnotation.ShouldBeLessThanCollectionCount)
            {
                // Same checks with >=, because an index equal to Count is already out of range; a
                // low of 4 against a maximum count of 4 gives true.
                if (argumentRanges.Min(range => range.Low) >=
                    collectionCountRanges.Max(range => range.High))
                {
                    return true;
                }

                var preciseArgumentRanges = argumentRanges.Where(range => range.IsHighPrecise);

                if (preciseArgumentRanges.Any() && preciseArgumentRanges.Min(range => range.High) >=
                    collectionCountRanges.Max(range => range.High))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Holds a virtual value with the annotation that matched it. In pairs, argument1 holds a
        /// reference value and argument2 an integer value.
        /// </summary>
        public class ArgumentValue
        {
            public IVirtualValue value;
            public VariableAnnotation<UtilizationEventType> variableAnnotation;
        }
    }
}
