/*
 * Reports frequently executed invocations that AllocCastEvent.AppendIfNecessary selects, groups
 * them by swap name, and grades each group by its summed estimated frequency.
 * VisitInvocationExpressionIfFrequent records one event per selected call into RuleIssues.
 * ApplyRule then emits one error per swap name for those local events. ApplyRuleInterprocedurally
 * does the same for events reached through an interprocedural node, scaling each event by that
 * node's frequency. GetLevel turns each total into level 3, 2 or 1 using _frequencyThresholds.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;
using BelraVex.ObmeRix.Rules.Base;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V4008CSharpRule : FrequentlyExecutedCodeRuleBase<AllocCastEvent>, ISingleErrorCodeRule
    {
        public string ErrorCode => "V4008";

        public uint Level => 3;

        public uint CWEId => 0;

        public AnalyzerType AnalyzerType => AnalyzerType.Optimization;

        /// <summary>
        /// Inclusive upper bounds: LowMedium for level 3 and MediumHigh for level 2. The keys must
        /// match the lookups in GetLevel, or the indexer throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, float> _frequencyThresholds = new Dictionary<string, float>
        {
            { "MediumHigh", 2.5f },
            { "LowMedium", 0.5f }
        };
        protected override void VisitInvocationExpressionIfFrequent(SemanticModelAdapter model, VisitInfo visitInfo,
            InvocationExpressionSyntax node, AnalysisResults results)
        {
            // The as cast yields null for a non-method symbol, and that null is passed on as is.
            // The callback runs only if AppendIfNecessary calls it, and it supplies the swap name
            // that later serves as the grouping key. The invocation node becomes the event's Site,
            // which ApplyRule casts back to InvocationExpressionSyntax.
            AllocCastEvent.AppendIfNecessary(model.GetSymbol(node) as IMethodSymbol, swapName =>
            {
                RuleIssues.Add(new AllocCastEvent(node, EstimateFrequency(node, model), swapName));
            });
        }

        protected override bool IsAppropriateEvent(IEvent @event, SemanticModelAdapter model) => @event is AllocCastEvent;

        protected override void ApplyRuleInterprocedurally(SemanticModelAdapter model, VisitInfo visitInfo, AnalysisResults results)
        {
            // Groups are built anew for each interprocedural entry, so the same swap name in two
            // entries yields two separate errors.
            foreach (var eventsInfo in NodesWithInterproceduralEvents)
            {
                var EventsBySwapName = new Dictionary<string, List<IEvent>>();
                foreach (var e in eventsInfo.Events)
                {
                    // Only AllocCastEvent instances are grouped; any other event in the list is
                    // ignored.
                    if (e is AllocCastEvent castEvent)
                    {
                        if (EventsBySwapName.TryGetValue(castEvent.AllocCastSwapName, out var valueList))
                            valueList.Add(e);
                        else
                            EventsBySwapName.Add(castEvent.AllocCastSwapName, new List<IEvent> { e });
                    }
                }
                foreach (var swapName in EventsBySwapName.Keys.ToArray())
                {
                    float fullFrequency = 0;
                    // The callee expression text of the group's first site names the method in the
                    // message, e.g. x.Foo for the call x.Foo(a).
                    string methodName = ((InvocationExpressionSyntax)EventsBySwapName[swapName][0].Site).Expression.ToString();
                    string interprocNodeName = eventsInfo.InterprocNodeName;
                    List<SyntaxNode> positions = new List<SyntaxNode>();
                    // The interprocedural node comes first. The check below admits sites while the
                    // list holds at most 3 entries, so at most 5 positions are reported.
                    positions.Add(eventsInfo.InterproceduralNode);
                    for (var i = 0; i < EventsBySwapName[swapName].Count; i++)
                    {
                        if (positions.Count <= 3)
                            positions.Add(EventsBySwapName[swapName][i].Site);
                        if (EventsBySwapName[swapName][i] is AllocCastEvent castEvent)
                            fullFrequency += castEvent.GlobalEventFrequency * eventsInfo.InterproceduralNodeFrequency;
                    }
                    var level = GetLevel(fullFrequency);
                    results.AppendError(this, positions, string.Format(AnalyzerResources.V4008MessageInterproc, methodName,
                        swapName, interprocNodeName), level: level);
                }
            }
        }

        /// <summary>
        /// A lower total gives a higher level number. A total of 0.5 or less gives 3, a total up to
        /// 2.5 gives 2, and anything above gives 1; so 0.5 maps to 3 and 2.6 maps to 1.
        /// </summary>
        private uint GetLevel(float frequency)
        {
            if (_frequencyThresholds["LowMedium"] >= frequency)
                return 3;
            if (_frequencyThresholds["MediumHigh"] >= frequency)
                return 2;
            return 1;
        }

        protected override void ApplyRule(SemanticModelAdapter model, VisitInfo visitInfo, AnalysisResults results)
        {
            var EventsBySwapName = new Dictionary<string, List<AllocCastEvent>>();
            foreach (var e in RuleIssues)
            {
                if (EventsBySwapName.ContainsKey(e.AllocCastSwapName))
                {
                    EventsBySwapName[e.AllocCastSwapName].Add(e);
                }
                else
                {
                    EventsBySwapName.Add(e.AllocCastSwapName, new List<AllocCastEvent> { e });
                }
            }
            foreach (var swapName in EventsBySwapName.Keys.ToArray())
            {
                float fullFrequency = 0;
                string methodName = ((InvocationExpressionSyntax)EventsBySwapName[swapName][0].Site).Expression.ToString();
                List<SyntaxNode> positions = new List<SyntaxNode>();
                for (var i = 0; i < EventsBySwapName[swapName].Count; i++)
                {
                    // Sites are added while fewer than 6 are held, which caps the error at 6
                    // positions. The frequency still sums over every event in the group.
                    if (positions.Count <= 5)
                        positions.Add(EventsBySwapName[swapName][i].Site);
                    // Local frequency is used here, unlike the interprocedural pass, which scales
                    // global frequency by the node frequency.
                    fullFrequency += EventsBySwapName[swapName][i].LocalEventFrequency;
                }
                var level = GetLevel(fullFrequency);
                results.AppendError(this, positions, string.Format(AnalyzerResources.V4008Message, methodName, swapName)
                    , level: level);
            }
        }
    }
}
