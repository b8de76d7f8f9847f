/*
 * Reports an argument-less SingleOrDefault call on a generic enumerable when the tracked element
 * count of the source collection can exceed one, which is the case where that LINQ method throws.
 * VisitInvocationExpression filters calls by argument count, method name and receiver type.
 * ApplyRule3166 then reads the count ranges of the collection's virtual value, and AppendError
 * records at most one warning for the invocation.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.VirtualValues;
using System.Collections.Generic;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3166CSharpRule : ISingleErrorCodeRule, IVisitInvocationExpressionRule
    {
        public string ErrorCode => "V3166";

        public uint Level => 2;

        public uint CWEId => 628;

        public AnalyzerType AnalyzerType => AnalyzerType.General;

        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            // The null-conditional turns a missing argument list into a null-versus-0 comparison,
            // so such calls are skipped, and the receiver's type name must match the
            // IEnumerable<TSource> string exactly.
            if (node.ArgumentList?.Arguments.Count == 0 &&
                node.GetMethodName() == "SingleOrDefault" &&
                model.GetTypeSymbol(node.Expression)?.FullName() == "System.Collections.Generic.IEnumerable<TSource>")
            {
                ApplyRule3166(model, visitInfo, results, node.Expression?.GetExpression(), node);
            }
        }

        private void ApplyRule3166(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            AnalysisResults results,
            ExpressionSyntax collection,
            InvocationExpressionSyntax invocation)
        {
            if (collection == null)
                return;

            // When the Count is null or has no ranges, nothing is known about the size, so no
            // warning is given.
            var ranges = VirtualValuesUtils.GetReferenceVirtualValue(model, visitInfo.ParentContainer, collection, true)
                                   .Count?.GetRanges();

            if (ranges is null || ranges.Count == 0)
                return;

            // For example, a range 2..5 is reported through Low, and 0..3 with a precise upper
            // bound through High, while 0..1 or an upper bound of long.MaxValue is not reported;
            // the loop stops at the first report.
            foreach (var range in ranges)
            {
                if (range.Low > 1)
                {
                    AppendError(results, collection, invocation);
                    break;
                }
                else if (range.High > 1 &&
                    range.High != long.MaxValue && // we won't ever have such a collection in runtime
                    range.IsHighPrecise)
                {
                    AppendError(results, collection, invocation);
                    break;
                }
            }

        }

        private void AppendError(
            AnalysisResults results,
            ExpressionSyntax collection,
            InvocationExpressionSyntax invocation)
        {
            var message = AnalyzerResources.V3166Message;
            var verbose = string.Format(AnalyzerResources.V3166MessageVerbose, collection.GetNormalizedText());
            results.AppendError(
                this,
                invocation,
                message: message,
                verboseMessage: verbose,
                verboseMessageTemplate: AnalyzerResources.V3166MessageVerbose);
        }
    }
}
