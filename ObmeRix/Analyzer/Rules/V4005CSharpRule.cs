/*
 * Finds member accesses and method calls that PerformanceDecreasingAccessUtils reports as heavy,
 * and reports each as a V4005 optimization warning. The base class calls the two Visit…IfFrequent
 * overrides. Each override checks its node and hands matches to AppendIssue, which adds an
 * AccessAtHeavyMemberEvent with an estimated frequency to RuleIssues. The message builders then
 * work from the gathered events. Unlike V4004, they also tell CreateMessagePrefix whether every
 * reported member is static.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.Utils;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Rules.Base;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// The ISingleErrorCodeRule members below give the rule's identity. The base class, typed to
    /// AccessAtHeavyMemberEvent, drives the visiting and the message creation.
    /// </summary>
    public class V4005CSharpRule : PerformanceDegradationWhenAccessingRuleBase<AccessAtHeavyMemberEvent>, ISingleErrorCodeRule
    {
        public string ErrorCode => "V4005";

        public uint Level => 3;

        public uint CWEId => 0;

        public AnalyzerType AnalyzerType => AnalyzerType.Optimization;

        protected override bool FilterMatchPairEvents => true;

        protected override byte WarningNumberLimitInOneFrequentlyMethod => 3;

        protected override void VisitMemberAccessExpressionIfFrequent(SemanticModelAdapter model, VisitInfo visitInfo, MemberAccessExpressionSyntax node, AnalysisResults results)
        {
            if (!PerformanceDecreasingAccessUtils.IsHeavyProperty(model, node))
                return;

            AppendIssue(node, model);
        }

        protected override void VisitInvocationExpressionIfFrequent(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            // The 'as' cast turns a failed lookup, or any symbol that is not a method, into null
            // before the heaviness check.
            if (!PerformanceDecreasingAccessUtils.IsHeavyMethod(model.GetSymbol(node) as IMethodSymbol))
                return;

            AppendIssue(node, model);
        }
        private void AppendIssue(SyntaxNode node, SemanticModelAdapter model)
        {
            // Nodes inside a foreach expression are skipped before the symbol is resolved, so they
            // never produce an event.
            if (node.IsInsideForEachExpression())
                return;

            // The resolved symbol is kept on the event, because the message builders later read
            // its IsStatic flag. A node whose symbol is null adds no event.
            var usedSymbol = model.GetSymbol(node);
            if (usedSymbol != null)
                RuleIssues.Add(new AccessAtHeavyMemberEvent(
                    site: node,
                    eventFrequency: EstimateFrequency(node, model),
                    siteSymbol: usedSymbol));
        }

        /// <summary>
        /// Returns the rule object itself, so the identity members above act as its rule info.
        /// </summary>
        protected override IRuleInfo GetRuleInfo() => this;

        protected override void CreateMessages(
            SemanticModelAdapter model, List<AccessAtHeavyMemberEvent> resultEvents,
            out string defaultMessage, out string verboseMessage, out string verbMsgFormatString)
        {
            var nodes = resultEvents.Select(re => re.Site).ToList();

            // This is true only when every event's symbol is static. For example, one static and
            // one instance member give false. An empty list gives true, because All returns true
            // when there are no elements.
            bool isStatic = resultEvents.All(re => re.SiteSymbol.IsStatic);

            // Unlike V4004, the static flag is passed on so that the prefix can depend on it.
            CreateMessagePrefix(model, nodes, out var rootStnDirInFormMsg, out var rootStnDirInFormVerbMsg, out var otherStatementsPart, isStatic);

            defaultMessage = string.Format(
                AnalyzerResources.V4005Message,
                rootStnDirInFormMsg, otherStatementsPart);

            // Uses the same format as defaultMessage; only the root-statement argument changes to
            // its verbose form.
            verboseMessage = string.Format(
                AnalyzerResources.V4005Message,
                rootStnDirInFormVerbMsg, otherStatementsPart);

            // Only the root-statement placeholder stays unformatted; the part about other
            // statements is filled in now.
            verbMsgFormatString = string.Format(AnalyzerResources.V4005Message, "{0}", otherStatementsPart);
        }

        protected override void CreateInterproceduralMessages(
            SemanticModelAdapter model, List<AccessAtHeavyMemberEvent> resultEvents,
            InterproceduralNodeEventsInfo nodeEvents,
            out string defaultMessage, out string verboseMessage, out string verbMsgFormatString)
        {
            var nodes = resultEvents.Select(re => re.Site).ToList();

            // The static flag is computed the same way as in CreateMessages, so both paths build
            // the prefix from the same input.
            bool isStatic = resultEvents.All(re => re.SiteSymbol.IsStatic);

            CreateMessagePrefix(model, nodes, out var rootStnDirInFormMsg, out var rootStnDirInFormVerbMsg, out var otherStatementsPart, isStatic);

            defaultMessage = string.Format(
                AnalyzerResources.V4005Message,
                rootStnDirInFormMsg, otherStatementsPart);

            // The interprocedural verbose format takes four arguments: the root statement, the
            // other statements, and then the interprocedural node's name and kind string.
            verboseMessage = string.Format(
                AnalyzerResources.V4005MessageInterprocVerbose,
                rootStnDirInFormVerbMsg, otherStatementsPart, nodeEvents.InterprocNodeName, nodeEvents.InterprocNodeKindAsString);

            // A literal {0} keeps the root-statement slot open for later formatting, while the
            // other three arguments are filled now.
            verbMsgFormatString = string.Format(
                AnalyzerResources.V4005MessageInterprocVerbose,
                "{0}", otherStatementsPart, nodeEvents.InterprocNodeName, nodeEvents.InterprocNodeKindAsString);
        }
    }
}
