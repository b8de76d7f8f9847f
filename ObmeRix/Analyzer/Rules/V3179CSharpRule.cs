/*
 * Reports calls that may run on an empty collection. When an invocation's method carries an
 * annotation, its receiver's reference virtual value is checked directly. Unannotated invocations,
 * constructor calls and assignments to source-declared properties are checked argument by argument
 * instead, each argument being tested for an empty-collection annotation recorded for the callee.
 * Both paths use IsCollectionPotentiallyEmpty for the emptiness test and the report level. Both
 * also add each reported node to TargetNodes, so the same variable is reported once until the next
 * method declaration clears the list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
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
    public class V3179CSharpRule :
        ISingleErrorCodeRule,
        IVisitInvocationExpressionRule,
        IVisitObjectCreationExpressionRule,
        IVisitAssignmentExpressionRule,
        IVisitMethodDeclarationRule
    {
        /// <summary>
        /// Holds receivers and arguments already reported, and later candidates that compare as the
        /// same variable by value are skipped. The list lives across visits and is emptied only in
        /// VisitMethodDeclaration.
        /// </summary>
        private List<SyntaxNode> TargetNodes { get; } = new List<SyntaxNode>();
        
        public string ErrorCode => "V3179";
        public uint Level => 1;
        public uint CWEId => 628;
        public AnalyzerType AnalyzerType => AnalyzerType.All;

        public void VisitInvocationExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            InvocationExpressionSyntax node,
            AnalysisResults results)
        {
            // Whether an annotation exists decides the path: annotated methods are checked here on
            // their receiver, and only unannotated ones go to the per-argument check in the else
            // branch.
            var annotation = model.GetMethodAnnotation(node, true);
            if (annotation != null)
            {
                // Annotated methods without the empty-collection flag end here and are not checked
                // argument by argument either.
                if (!annotation.EmptyCollectionException)
                    return;

                var caller = node.GetCaller();
                // A call with no receiver expression has nothing to check.
                if (caller == null)
                    return;

                var refVV = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, caller, true);
                // Stops when the receiver cannot be empty or matches a variable already reported.
                // Level comes back as 1 for a receiver that is definitely empty and 3 otherwise.
                if (!IsCollectionPotentiallyEmpty(refVV, out uint level)
                    || TargetNodes.Any(target => SyntaxNodeUtils.AreNodesTheSameVariable(model, target, caller,
                        SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null, null, true)))
                    return;

                var callerString = node.GetMethodCallerString();
                var message = string.Format(AnalyzerResources.V3179Message, node.GetMethodName());
                // Without a caller string, the verbose text falls back to the short message.
                var verboseMessage = string.IsNullOrEmpty(callerString)
                    ? message
                    : string.Format(AnalyzerResources.V3179MessageVerbose, node.GetMethodName(), callerString);

                results.AppendError(this, node,
                    message,
                    verboseMessage,
                    level: level,
                    verboseMessageTemplate: AnalyzerResources.V3179MessageVerbose);
                // Recording the receiver suppresses repeat reports for the same variable until
                // TargetNodes is cleared.
                TargetNodes.Add(caller);
            }
            else
            {
                InterproceduralRuleV3179(model, visitInfo, node,
                    node.ArgumentList.Arguments.Select(arg => arg.Expression).ToList(),
                    results, methodKindStr: "method");
            }
        }

        public void VisitObjectCreationExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ObjectCreationExpressionSyntax node,
            AnalysisResults results)
        {
            // ArgumentList is null for a creation written without parentheses, such as one with
            // only an initializer. The null reaches InterproceduralRuleV3179, which returns early.
            InterproceduralRuleV3179(model, visitInfo, node,
                node.ArgumentList?.Arguments.Select(arg => arg.Expression).ToList(),
                results, methodKindStr: "constructor");
        }

        public void VisitAssignmentExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            AssignmentExpressionSyntax node,
            AnalysisResults results)
        {
            var symbol = model.GetSymbol(node.Left);
            // Only properties with a source declaration are checked. The right-hand side is passed
            // as the sole argument with isProperty set, so the message uses property wording
            // instead of an argument position.
            if (symbol?.Kind == SymbolKind.Property && symbol.DeclaringSyntaxReferences.Length > 0)
            {
                InterproceduralRuleV3179(model, visitInfo, node, new List<ExpressionSyntax> { node.Right },
                    results, isProperty: true);
            }
        }

        public void VisitMethodDeclaration(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            MethodDeclarationSyntax node,
            AnalysisResults results)
        {
            // Resets deduplication so that reports made in one method do not suppress reports in
            // the next.
            TargetNodes.Clear();
        }

        public void InterproceduralRuleV3179(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            ExpressionSyntax node,
            List<ExpressionSyntax> arguments,
            AnalysisResults results,
            bool isProperty = false,
            string methodKindStr = null
            )
        {
            // Null covers object creations without an argument list, and zero arguments leave
            // nothing to check.
            if (arguments == null || arguments.Count == 0)
                return;

            var container = VirtualValuesFinder.Create(model, visitInfo.ParentContainer, node,
                visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken).GetVirtualValuesContainer(node);
            // One-based position of the current argument, used in the message; e.g. the third
            // argument gives 3. It is incremented before any continue, so skipped arguments still
            // count.
            uint numberOfArgument = 0;

            foreach (var argument in arguments)
            {
                ++numberOfArgument;
                // Takes the first reference virtual value among those annotated for this argument,
                // and arguments with none are skipped.
                var refValue = VirtualValuesUtils
                               .GetAnnotatedValuesFromArgument(
                                   model, container, node, argument,
                                   visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken)
                               .OfType<ReferenceVirtualValue>()
                               .FirstOrDefault();
                if (refValue == null)
                    continue;

                var annotation = refValue.FindAnnotation(
                    UtilizationEventType.EmptyCollectionException,
                    argument);

                if (annotation == null)
                    continue;

                // The annotation shows the callee may throw on an empty collection. This separate
                // lookup gets the argument's own value at the call site to test whether it can
                // actually be empty there.
                ReferenceVirtualValue caller = VirtualValuesUtils.GetReferenceVirtualValue(
                    model, container, argument, true, default(CancellationToken), true, true);
                if (!IsCollectionPotentiallyEmpty(caller, out uint level))
                    continue;

                if (TargetNodes.Any(target => SyntaxNodeUtils.AreNodesTheSameVariable(model, target, argument,
                        SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null, null, true)))
                    continue;
                var positions = AnalysisResults.GetPositionsOfNodes(argument, annotation);

                // Reports only when the annotation's site is an invocation, whose name goes into
                // the message. Other sites are passed over with no report and no entry in
                // TargetNodes.
                if (annotation.Site is InvocationExpressionSyntax invocation)
                {
                    string methodName = invocation.GetMethodName();
                    if (isProperty)
                    {
                        results.AppendError(this, positions,
                            string.Format(AnalyzerResources.V3179MessageInterproceduralProperty, methodName),
                            string.Format(AnalyzerResources.V3179MessageInterproceduralPropertyVerbose,
                                methodName, argument.GetNormalizedText()),
                            level: level,
                            verboseMessageTemplate: AnalyzerResources.V3179MessageInterproceduralPropertyVerbose);
                    }
                    else
                    {
                        results.AppendError(this, positions,
                            string.Format(AnalyzerResources.V3179MessageInterprocedural, methodName, methodKindStr,
                                SyntaxNodeUtils.GetIndexNumberAsString((int)numberOfArgument)),
                            string.Format(AnalyzerResources.V3179MessageInterproceduralVerbose, methodName,
                                methodKindStr,
                                SyntaxNodeUtils.GetIndexNumberAsString((int)numberOfArgument), argument.GetNormalizedText()),
                            level: level,
                            verboseMessageTemplate: AnalyzerResources.V3179MessageInterproceduralVerbose);
                    }

                    TargetNodes.Add(argument);
                }
            }
        }

        /// <summary>
        /// Returns true when the collection count may be zero. Level starts at 3 and drops to 1
        /// only when the count is exactly zero.
        /// </summary>
        public static bool IsCollectionPotentiallyEmpty(
            ReferenceVirtualValue collectionVirtualValue, out uint level)
        {
            level = 3;

            var ranges = collectionVirtualValue.Count.GetRanges();

            // A single range 0..0 means definitely empty, e.g. ranges [0..0] give true with level
            // 1.
            if (ranges.Count == 1 && ranges[0].Low == 0 && ranges[0].High == 0)
            {
                level = 1;
                return true;
            }

            foreach (var range in ranges)
            {
                // Any range starting at 0 with a precise upper bound counts, unless the value
                // carries a HasBeenReset origin. For example, 0..5 returns true at level 3, while
                // 1..5 or an empty range list returns false.
                if (range.Low == 0 && range.IsHighPrecise
                    && !collectionVirtualValue.ContainsAnnotation(OriginType.HasBeenReset))
                    return true;
            }

            return false;
        }
    }
}
