/*
 * Finds member accesses and method calls that PerformanceDecreasingAccessUtils reports as creating
 * a new array, and reports each as a V4004 optimization warning. The inherited base class calls
 * the two Visit…IfFrequent overrides. Each override tests its node with a utility check and passes
 * matches to AppendIssue. AppendIssue records an ArrayCreationAtAccessEvent, with a frequency from
 * EstimateFrequency, in RuleIssues. Later the base hands the gathered events to CreateMessages or
 * CreateInterproceduralMessages, which build the warning text around a prefix produced by
 * CreateMessagePrefix.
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
    /// ArrayCreationAtAccessEvent, supplies the node visiting and the message handling.
    /// </summary>
    public class V4004CSharpRule : PerformanceDegradationWhenAccessingRuleBase<ArrayCreationAtAccessEvent>, ISingleErrorCodeRule
    {
        public string ErrorCode => "V4004";

        public uint Level => 3;

        public uint CWEId => 0;

        public AnalyzerType AnalyzerType => AnalyzerType.Optimization;

        protected override bool FilterMatchPairEvents => true;

        protected override byte WarningNumberLimitInOneFrequentlyMethod => 3;

        protected override void VisitMemberAccessExpressionIfFrequent(SemanticModelAdapter model, VisitInfo visitInfo, MemberAccessExpressionSyntax node, AnalysisResults results)
        {
            if (!PerformanceDecreasingAccessUtils.IsPropertyThatCreatesNewArray(model, node))
                return;

            AppendIssue(node, model);
        }

        protected override void VisitInvocationExpressionIfFrequent(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            // The 'as' cast turns a failed lookup, or any symbol that is not a method, into null
            // before the check runs.
            if (!PerformanceDecreasingAccessUtils.IsMethodThatCreatesNewArray(model.GetSymbol(node) as IMethodSymbol))
                return;

            AppendIssue(node, model);
        }

        private void AppendIssue(SyntaxNode node, SemanticModelAdapter model)
        {
            // Sites inside a foreach expression are dropped before any symbol lookup, so they
            // never become events.
            if (node.IsInsideForEachExpression())
                return;

            // The symbol is looked up again here and stored on the event. If it cannot be
            // resolved, the node is skipped and no event is recorded.
            var usedSymbol = model.GetSymbol(node);
            if (usedSymbol != null)
                RuleIssues.Add(new ArrayCreationAtAccessEvent(
                    site: node,
                    eventFrequency: EstimateFrequency(node, model),
                    siteSymbol: usedSymbol));
        }

        /// <summary>
        /// Returns the rule object itself, so the ErrorCode, Level, CWEId and AnalyzerType members
        /// above serve as its rule info.
        /// </summary>
        protected override IRuleInfo GetRuleInfo() => this;

        protected override void CreateMessages(
            SemanticModelAdapter model, List<ArrayCreationAtAccessEvent> resultEvents,
            out string defaultMessage, out string verboseMessage, out string verbMsgFormatString)
        {
            // Only the syntax site of each event goes into the prefix. For example, three events
            // give three nodes, from which CreateMessagePrefix derives the root-statement text in
            // short and verbose form plus a part about the other statements.
            var nodes = resultEvents.Select(re => re.Site).ToList();
            CreateMessagePrefix(model, nodes, out var rootStnDirInFormMsg, out var rootStnDirInFormVerbMsg, out var otherStatementsPart);

            defaultMessage = string.Format(
                AnalyzerResources.V4004Message,
                rootStnDirInFormMsg, otherStatementsPart);

            // Uses the same format as defaultMessage; only the root-statement argument changes to
            // its verbose form.
            verboseMessage = string.Format(
                AnalyzerResources.V4004Message,
                rootStnDirInFormVerbMsg, otherStatementsPart);

            // Only the root-statement placeholder stays unformatted; the part about other
            // statements is filled in now.
            verbMsgFormatString = string.Format(AnalyzerResources.V4004Message, "{0}", otherStatementsPart);
        }

        protected override void CreateInterproceduralMessages(
            SemanticModelAdapter model, List<ArrayCreationAtAccessEvent> resultEvents,
            InterproceduralNodeEventsInfo nodeEvents,
            out string defaultMessage, out string verboseMessage, out string verbMsgFormatString)
        {
            var nodes = resultEvents.Select(re => re.Site).ToList();
            CreateMessagePrefix(model, nodes, out var rootStnDirInFormMsg, out var rootStnDirInFormVerbMsg, out var otherStatementsPart);

            // In the interprocedural case the default text is still the plain V4004 message, built
            // the same way as in CreateMessages.
            defaultMessage = string.Format(
                AnalyzerResources.V4004Message,
                rootStnDirInFormMsg, otherStatementsPart);

            // The interprocedural verbose format takes four arguments: the root statement, the
            // other statements, and then the name and kind string of the interprocedural node from
            // nodeEvents.
            verboseMessage = string.Format(
                AnalyzerResources.V4004MessageInterprocVerbose,
                rootStnDirInFormVerbMsg, otherStatementsPart, nodeEvents.InterprocNodeName, nodeEvents.InterprocNodeKindAsString);

            // As in CreateMessages, a literal {0} is passed so the root-statement slot stays open,
            // while the other three arguments are filled now.
            verbMsgFormatString = string.Format(
                AnalyzerResources.V4004MessageInterprocVerbose,
                "{0}", otherStatementsPart, nodeEvents.InterprocNodeName, nodeEvents.InterprocNodeKindAsString);
        }
    }
}
