/*
 * Reports Enum.HasFlag calls whose single argument is known to be zero, since HasFlag with a zero
 * flag returns true for any value. The invocation visitor filters by member-access form, argument
 * count and the resolved method. It then evaluates the argument as an integer virtual value and
 * reports only when IsEqualToZero confirms it.
 */
using System;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3180CSharpRule : IVisitInvocationExpressionRule, ISingleErrorCodeRule
    {
        public const string errorCode = "V3180";

        public string ErrorCode => errorCode;
        public uint Level => 1;
        public uint CWEId => 687;
        public AnalyzerType AnalyzerType => AnalyzerType.All;

        public void VisitInvocationExpression(
            SemanticModelAdapter model,
            VisitInfo visitInfo,
            InvocationExpressionSyntax node,
            AnalysisResults results)
        {
            // Only calls written as receiver.Method(...) are considered.
            if (!(node.Expression is MemberAccessExpressionSyntax mae))
                return;

            var arguments = node.ArgumentList.Arguments;
            if (arguments.Count != 1)
                return;

            var method = model.GetSymbol(mae);
            // Matches by name among methods whose containing type is System.Enum.
            if (method?.ContainingType?.SpecialType != Microsoft.CodeAnalysis.SpecialType.System_Enum 
                || !string.Equals(method.Name, "HasFlag"))
                return;

            arguments = node.ArgumentList.Arguments;
            var arg = arguments[0].Expression;
            // The decision rests on the integer value the analysis holds for the argument, not on
            // its literal text.
            var flagVV = VirtualValuesUtils.GetIntegerVirtualValue(
                model, visitInfo.ParentContainer, arg,
                visitInfo.ParentContainer.Walker.TimeoutAndGlobalCancellationToken, true);

            if (!IsEqualToZero(flagVV))
                return;

            results.AppendError(this, node,
                AnalyzerResources.V3180Message,
                string.Format(AnalyzerResources.V3180MessageVerbose, arg.GetNormalizedText()),
                verboseMessageTemplate: AnalyzerResources.V3180MessageVerbose);
        }

        /// <summary>
        /// Returns true only when the value is Set and its ranges are exactly one 0..0 range. For
        /// example, 0..1 or an unset value returns false, so uncertain values are not reported.
        /// </summary>
        private bool IsEqualToZero(IntegerVirtualValue val)
        {
            if (val.State == VirtualState.Set)
            {
                var ranges = val.GetRanges();
                return ranges.Count == 1 && ranges[0].Low == 0 && ranges[0].High == 0;
            }
            return false;
        }
    }
}
