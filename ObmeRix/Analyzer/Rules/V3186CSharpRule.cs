/*
 * Reports calls where a start index and a count can form a section that does not fit its
 * collection, either directly at an annotated library method or after the values flow through a
 * user method, constructor or property into such a method. Invocations whose method has an
 * annotation go to ApplyRuleLibMethodInvocation, which computes integer ranges for the start,
 * count and collection size and checks the section bounds there. Other invocations, object
 * creations and assignments to properties declared in source go to ApplyRuleInterprocedural. It
 * looks for argument values that carry an InvalidSectionExceptionArgument annotation, groups those
 * arguments by the inner call site the annotation names, and reports one error per group.
 * ArgumentPackage holds each group and builds the message fragments, and every visit creates its
 * own lists, so nothing is kept between visits.
 */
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
using System;
using System.Collections.Generic;
using System.Linq;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3186CSharpRule : ISingleErrorCodeRule, IVisitInvocationExpressionRule, IVisitAssignmentExpressionRule, IVisitObjectCreationExpressionRule
    {
        public string ErrorCode => "V3186";

        public uint Level => 1;
        public uint CWEId => 687;

        public AnalyzerType AnalyzerType => AnalyzerType.Cs_TaintedData;

        /// <summary>
        /// Groups the caller's arguments whose values reach the same annotated inner invocation
        /// Site. It is created with one argument, and InflateArgumentPackageListIfNecessary appends
        /// more in the order the arguments are visited.
        /// </summary>
        private class ArgumentPackage
        {
            public InvocationExpressionSyntax Site { get; private set; }
            public List<ExpressionSyntax> Arguments { get; private set; }

            public ArgumentPackage(InvocationExpressionSyntax site, ExpressionSyntax argument)
            {
                Arguments = new List<ExpressionSyntax>() { argument };
                Site = site;
            }

            /// <summary>
            /// Text shown as the collection in verbose messages: the argument annotated
            /// TargetCollection, or the caller expression of Site when there is none, e.g. `list`
            /// in `list.GetRange(i, n)`.
            /// </summary>
            public string GetTargetCollectionName(SemanticModelAdapter model)
            {
                int argTargetCollectionIndexPos = GetTargetCollectionPos(model);

                if (argTargetCollectionIndexPos == -1)
                    return SyntaxNodeUtils.GetCaller(Site).GetNormalizedText();

                return Site.ArgumentList.Arguments[argTargetCollectionIndexPos].GetNormalizedText();
            }

            /// <summary>
            /// Returns the index of the first argument whose annotation sets TargetCollection. It
            /// returns -1 when the method has no annotation, in which case an empty annotation list
            /// is used, or when no argument has that flag.
            /// </summary>
            private int GetTargetCollectionPos(SemanticModelAdapter model)
            {
                model.GetMethodAnnotation(Site, true);
                var targetCollectionArgIndex = SyntaxNodeUtils.GetAnnotatedArgsIndices(
                    SyntaxNodeUtils.GetArgumentExpressions(Site, model),
                    model.GetMethodAnnotation(Site, true)?.Arguments ?? new List<CSharpMethodArgumentAnnotation>(),
                    argAnnotation => argAnnotation.TargetCollection,
                    out _);

                if (targetCollectionArgIndex.Count == 0)
                    return -1;

                return targetCollectionArgIndex.First();
            }

            /// <summary>
            /// For an assignment, fills the phrase from GetPropertyMsgTailFormat with the
            /// right-hand text, e.g. `obj.Size = n` gives "the 'n' variable" when `n` counts as a
            /// variable. Any other node gives an empty string.
            /// </summary>
            public string GetPropertyMsgTail(Microsoft.CodeAnalysis.SyntaxNode node)
            {
                if (node is AssignmentExpressionSyntax propertyAssignment)
                    return string.Format(GetPropertyMsgTailFormat(node), propertyAssignment.Right.GetNormalizedText());

                return "";
            }

            public string GetPropertyMsgTailFormat(Microsoft.CodeAnalysis.SyntaxNode node)
            {
                if (node is AssignmentExpressionSyntax propertyAssignment)
                {
                    if (SyntaxNodeUtils.IsNodeAVariable(propertyAssignment.Right))
                        return "the '{0}' variable";
                    else
                        return "the '{0}' expression";
                }

                return "";
            }

            /// <summary>
            /// Expects the outer node to be an invocation or an object creation, whose own argument
            /// list is matched against this package's Arguments. The verbose form quotes the
            /// argument texts, and the short form names their ordinal positions.
            /// </summary>
            public string GetArgumentsForMsg(bool isVerboseMsg, Microsoft.CodeAnalysis.SyntaxNode externalInterprocInvocNode)
            {
                ArgumentListSyntax externalInterprocInvocArgs = null;
                
                if (externalInterprocInvocNode is InvocationExpressionSyntax invocNode)
                    externalInterprocInvocArgs = invocNode.ArgumentList;
                else if (externalInterprocInvocNode is BaseObjectCreationExpressionSyntax creationNode)
                    externalInterprocInvocArgs = creationNode.ArgumentList;

                string argumentsFormatStrForMsg = GetArgumentsFormatStrForMsg();

                if (isVerboseMsg)
                    return string.Format(argumentsFormatStrForMsg, GetArgumentsList(externalInterprocInvocArgs).ToArray());
                else
                    return string.Format(argumentsFormatStrForMsg, GetArgumentsPositionNumbers(externalInterprocInvocArgs).ToArray());
            }

            /// <summary>
            /// Only one to three grouped arguments have a phrase. With four or more the format is
            /// empty, so string.Format returns an empty piece of message.
            /// </summary>
            public string GetArgumentsFormatStrForMsg() =>
                Arguments.Count switch
                {
                    1 => "the {0} argument",
                    2 => "the {0} and {1} arguments",
                    3 => "the {0}, {1}, and {2} arguments",
                    _ => "",
                };

            /// <summary>
            /// Matches by syntax-node equality against every argument of the outer call and counts
            /// positions from 1. Example: outer call `Foo(a, b, c)` with Arguments {a, c} yields
            /// ordinals for 1 and 3, which fill "the {0} and {1} arguments".
            /// </summary>
            private List<string> GetArgumentsPositionNumbers(ArgumentListSyntax externalInterprocInvocArgs)
            {
                List<string> argumentsListView = new List<string>();

                int currArgPosition = 0;

                foreach (var methodArg in externalInterprocInvocArgs.Arguments)
                {
                    if (Arguments.Any(arg => arg.Equals(methodArg.Expression)))
                        argumentsListView.Add(SyntaxNodeUtils.GetIndexNumberAsString(currArgPosition + 1));

                    currArgPosition++;
                }

                return argumentsListView;
            }

            /// <summary>
            /// Same matching as GetArgumentsPositionNumbers, but it adds quoted argument texts,
            /// e.g. "'a'" and "'c'". The order follows the outer call's argument list, not the
            /// order in which the arguments were added to the package.
            /// </summary>
            private List<string> GetArgumentsList(ArgumentListSyntax externalInterprocInvocArgs)
            {
                List<string> argumentsListView = new List<string>();

                foreach (var methodArg in externalInterprocInvocArgs.Arguments)
                {
                    if (Arguments.Any(arg => arg.Equals(methodArg.Expression)))
                        argumentsListView.Add($"'{methodArg.GetNormalizedText()}'");
                }

                return argumentsListView;
            }
        }

        public void VisitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, ObjectCreationExpressionSyntax node, AnalysisResults results)
        {
            // ArgumentList is null for a creation such as `new T { X = 1 }` with no parentheses.
            // That null list is treated as nothing to check.
            ApplyRuleInterprocedural(model, visitInfo, node, node.ArgumentList?.Arguments.Select(arg => arg.Expression).ToList(), results, "constructor");
        }

        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            // An invocation whose method has an annotation is checked only directly and never goes
            // through the interprocedural path.
            var methodAnnotations = model.GetMethodAnnotation(node, true);
            if (methodAnnotations != null)
                ApplyRuleLibMethodInvocation(model, visitInfo, node, results, methodAnnotations);
            else
                ApplyRuleInterprocedural(model, visitInfo, node, node.ArgumentList.Arguments.Select(arg => arg.Expression).ToList(), results, "method");
        }

        public void VisitAssignmentExpression(SemanticModelAdapter model, VisitInfo visitInfo, AssignmentExpressionSyntax node, AnalysisResults results)
        {
            var symbol = model.GetSymbol(node.Left);

            // Only properties declared in source have a non-empty DeclaringSyntaxReferences. The
            // right-hand side is treated as the single value passed in.
            if (symbol?.Kind == SymbolKind.Property && symbol.DeclaringSyntaxReferences.Length > 0)
                ApplyRuleInterprocedural(model, visitInfo, node, new List<ExpressionSyntax>() { node.Right }, results, "property");
        }

        /// <summary>
        /// Requires exactly one start-index argument, meaning one annotated
        /// ShouldBeLessThanOrEqualCollectionCount or ShouldBeLessThanCollectionCount, and exactly
        /// one WorkingSectionSize argument. With none or several of either, nothing is checked.
        /// </summary>
        private void ApplyRuleLibMethodInvocation(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results, CSharpMethodAnnotation methodAnnotations)
        {
            List<ExpressionSyntax> args = SyntaxNodeUtils.GetArgumentExpressions(node, model);

            var startIndexArgIndex = SyntaxNodeUtils.GetAnnotatedArgsIndices(
                    args,
                    methodAnnotations.Arguments,
                    argAnnotation => argAnnotation.ShouldBeLessThanOrEqualCollectionCount || argAnnotation.ShouldBeLessThanCollectionCount,
                    out _
                );

            var countArgIndex = SyntaxNodeUtils.GetAnnotatedArgsIndices(
                    args,
                    methodAnnotations.Arguments,
                    argAnnotation => argAnnotation.WorkingSectionSize,
                    out _
                );

            var collectionArgIndex = SyntaxNodeUtils.GetAnnotatedArgsIndices(
                    args,
                    methodAnnotations.Arguments,
                    argAnnotation => argAnnotation.TargetCollection,
                    out _
                );

            if (startIndexArgIndex.Count != 1 || countArgIndex.Count != 1)
                return;

            IntegerVirtualValue startIndexValue = VirtualValuesUtils.GetIntegerVirtualValue(model, visitInfo.ParentContainer, args[startIndexArgIndex[0]], default, true);
            IntegerVirtualValue countValue = VirtualValuesUtils.GetIntegerVirtualValue(model, visitInfo.ParentContainer, args[countArgIndex[0]], default, true);

            ExpressionSyntax site = null;
            ReferenceVirtualValue collectionValue = null;

            // Picks the collection. With no TargetCollection argument it is the expression the
            // method is called on, and the check stops if there is none. With one it is that
            // argument. With several the collection is ambiguous and the check stops.
            switch(collectionArgIndex.Count)
            {
                case 0:
                    site = SyntaxNodeUtils.GetCaller(node);
                    if (site == null)
                        return;

                    collectionValue = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, site);
                    break;
                case 1:
                    site = args[collectionArgIndex[0]];
                    collectionValue = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, args[collectionArgIndex[0]]);
                    break;
                default:
                    return;
            }

            // The annotation flags choose the check. The forward check needs the collection's
            // size, while the backward check uses only the start and count.
            if ((methodAnnotations.FormForwardSection && IsInvalidSectionExceptionForward(startIndexValue, countValue, collectionValue)) ||
                (methodAnnotations.FormBackwardSection && IsInvalidSectionExceptionBackward(startIndexValue, countValue)))
            {
                // The short message gives 1-based ordinals of the start and count arguments plus
                // the method name, and the verbose one gives their texts and the collection. The
                // last message repeats the verbose template with nulls, which string.Format
                // renders as empty, so only the method name stays specific.
                results.AppendError(
                    this,
                    node,
                    string.Format(
                        AnalyzerResources.V3186Message,
                        SyntaxNodeUtils.GetIndexNumberAsString(startIndexArgIndex[0] + 1),
                        SyntaxNodeUtils.GetIndexNumberAsString(countArgIndex[0] + 1),
                        node.GetMethodName()
                    ),
                    string.Format(
                        AnalyzerResources.V3186MessageVerbose,
                        args[startIndexArgIndex[0]].GetNormalizedText(),
                        args[countArgIndex[0]].GetNormalizedText(),
                        site.GetNormalizedText(),
                        node.GetMethodName()
                    ),
                    null,
                    null,
                    string.Format(
                        AnalyzerResources.V3186MessageVerbose,
                        null, null, null,
                        node.GetMethodName()
                    )
                );
            }
        }

        /// <summary>
        /// Reports only when even the smallest start plus the smallest count exceeds the largest
        /// possible collection count, so every combination overflows. Example: start in [5,7],
        /// count in [3,4] and size in [0,6] give 5+3=8&gt;6, which is reported; if the size could
        /// reach 8 nothing is reported. A default value or an empty range list means unknown, and
        /// the result is false.
        /// </summary>
        private bool IsInvalidSectionExceptionForward(IntegerVirtualValue startIndexVirtualValue, IntegerVirtualValue countVirtualValue, ReferenceVirtualValue collectionVirtualValue)
        {
            if (startIndexVirtualValue.IsDefault || countVirtualValue.IsDefault || collectionVirtualValue.IsDefault)
                return false;

            List<IntegerRange> startIndexValueRange = startIndexVirtualValue.GetRanges();
            List<IntegerRange> countValueRange = countVirtualValue.GetRanges();
            List<IntegerRange> collectionValueCountRange = collectionVirtualValue.Count.GetRanges();

            if (startIndexValueRange.Count == 0 || countValueRange.Count == 0 || collectionValueCountRange.Count == 0)
                return false;

            var startIndexLowestValue = startIndexValueRange.Min(range => range.Low);
            var countLowestValue = countValueRange.Min(range => range.Low);
            var collectionCountHighestValue = collectionValueCountRange.Max(range => range.High);

            return startIndexLowestValue + countLowestValue > collectionCountHighestValue;
        }

        /// <summary>
        /// Checks count &gt; start + 1, which fits a section that runs from start toward index 0
        /// and holds at most start + 1 elements. Reports when the smallest count exceeds the
        /// largest start plus one. Example: start in [0,2] and count in [5,6] give 5 &gt; 3, which
        /// is reported; a count of 3 gives 3 &gt; 3, which is false.
        /// </summary>
        private bool IsInvalidSectionExceptionBackward(IntegerVirtualValue startIndexVirtualValue, IntegerVirtualValue countVirtualValue)
        {
            if (startIndexVirtualValue.IsDefault || countVirtualValue.IsDefault)
                return false;

            List<IntegerRange> startIndexValueRange = startIndexVirtualValue.GetRanges();
            List<IntegerRange> countValueRange = countVirtualValue.GetRanges();

            if (startIndexValueRange.Count == 0 || countValueRange.Count == 0)
                return false;

            var startIndexHighestValue = startIndexValueRange.Max(range => range.High);
            var countLowestValue = countValueRange.Min(range => range.Low);

            return countLowestValue > startIndexHighestValue + 1;
        }

        /// <summary>
        /// Uses only the first annotation of the InvalidSectionExceptionArgument kind on the value.
        /// The argument joins the package that already has the same Site; otherwise it starts a new
        /// package, but only when that site is an invocation. Values without such an annotation are
        /// ignored.
        /// </summary>
        private void InflateArgumentPackageListIfNecessary(IVirtualValue argumentVal, ExpressionSyntax argument, List<ArgumentPackage> argumentPackageList)
        {
            var foundArgAnnotation = argumentVal.FindAnnotations(UtilizationEventType.InvalidSectionExceptionArgument, null).FirstOrDefault();
            if (foundArgAnnotation != null)
            {
                var targetPackage = argumentPackageList.Find(argPackage => argPackage.Site.Equals(foundArgAnnotation.Site));
                if (targetPackage != null)
                {
                    targetPackage.Arguments.Add(argument);
                    return;
                }

                if (foundArgAnnotation.Site is InvocationExpressionSyntax invocNode)
                    argumentPackageList.Add(new ArgumentPackage(invocNode, argument));
            }
        }

        /// <summary>
        /// Builds one virtual-values container for the visited node under the walker's timeout and
        /// cancellation token. Each argument's annotated values are then looked up in that
        /// container.
        /// </summary>
        private void ApplyRuleInterprocedural(SemanticModelAdapter model, VisitInfo visitInfo, ExpressionSyntax node, List<ExpressionSyntax> arguments, AnalysisResults results, string methodKindStr = null)
        {
            if (arguments == null || arguments.Count == 0)
                return;

            VirtualValuesContainer virtualValuesContainer =
                VirtualValuesFinder.Create(model, visitInfo.ParentContainer, node, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                    .GetVirtualValuesContainer(node);

            List<ArgumentPackage> argumentPackageList = new List<ArgumentPackage>();

            foreach (var argument in arguments)
            {
                var values = VirtualValuesUtils.GetAnnotatedValuesFromArgument(model, virtualValuesContainer, node, argument, visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken);
                // Integer values take precedence. A reference value is consulted only when the
                // argument has no integer value, and in each case only the first value found is
                // used.
                IVirtualValue foundVal = values.OfType<IntegerVirtualValue>().FirstOrDefault();

                if (foundVal != null)
                    InflateArgumentPackageListIfNecessary(foundVal, argument, argumentPackageList);
                else
                {
                    foundVal = values.OfType<ReferenceVirtualValue>().FirstOrDefault();
                    if (foundVal != null)
                        InflateArgumentPackageListIfNecessary(foundVal, argument, argumentPackageList);
                }
            }

            foreach (var argPackage in argumentPackageList)
            {
                // Secondary positions point at the first grouped argument and at the inner call
                // site where the section is formed.
                var secondaryPositions = AnalysisResults.GetPositionsOfNodes(new[] { argPackage.Arguments.First(), argPackage.Site });
                string methodName = null;

                // methodKindStr comes from the three visitors as "method", "constructor" or
                // "property".
                switch (methodKindStr)
                {
                    case "method":
                        methodName = (node as InvocationExpressionSyntax)?.GetMethodName();
                        break;
                    case "constructor":
                        methodName = (node as BaseObjectCreationExpressionSyntax)?.GetTokenName()?.ToString();
                        break;
                    case "property":
                        methodName = (node as AssignmentExpressionSyntax).Left.GetNormalizedText();
                        break;
                    default:
                        methodName = null;
                        break;
                }
                // A null name stops the whole method, so any remaining packages are not reported
                // either.
                if (methodName == null)
                    return;

                // Property messages describe the assigned value through GetPropertyMsgTail, while
                // method and constructor messages list the grouped arguments through
                // GetArgumentsForMsg. Both pass 1 and put nulls in their last template so that
                // only the kind, the inner method name and the phrase format remain.
                if (methodKindStr == "property")
                {
                    results.AppendError(
                        this,
                        secondaryPositions,
                        string.Format(
                            AnalyzerResources.V3186MessageInterprocProp,
                            argPackage.Site.GetMethodName()
                        ),
                        string.Format(
                            AnalyzerResources.V3186MessageInterprocPropVerbose,
                            methodName,
                            argPackage.GetTargetCollectionName(model),
                            argPackage.Site.GetMethodName(),
                            argPackage.GetPropertyMsgTail(node)
                        ),
                        1,
                        null,
                        string.Format(
                            AnalyzerResources.V3186MessageInterprocPropVerbose,
                            null,
                            null,
                            argPackage.Site.GetMethodName(),
                            argPackage.GetPropertyMsgTailFormat(node)
                        )
                    );
                }
                else
                {
                    results.AppendError(
                        this,
                        secondaryPositions,
                        string.Format(
                            AnalyzerResources.V3186MessageInterproc,
                            methodKindStr,
                            argPackage.Site.GetMethodName(),
                            argPackage.GetArgumentsForMsg(false, node)
                        ),
                        string.Format(
                            AnalyzerResources.V3186MessageInterprocVerbose,
                            methodName,
                            methodKindStr,
                            argPackage.GetTargetCollectionName(model),
                            argPackage.Site.GetMethodName(),
                            argPackage.GetArgumentsForMsg(true, node)
                        ),
                        1,
                        null,
                        string.Format(
                            AnalyzerResources.V3186MessageInterprocVerbose,
                            null,
                            methodKindStr,
                            null,
                            argPackage.Site.GetMethodName(),
                            argPackage.GetArgumentsFormatStrForMsg()
                        )
                    );
                }
            }
        }
    }
}
