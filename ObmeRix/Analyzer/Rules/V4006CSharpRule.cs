/*
 * Collects unoptimized math operations in frequently executed code and reports them with a
 * severity derived from estimated execution frequency. VisitBinaryExpressionIfFrequent adds events
 * to RuleIssues through AppendIssue, and ApplyRule reports each using its local frequency.
 * ApplyRuleInterprocedurally reports events reached through calls, scaling each event's global
 * frequency by the frequency of the calling node.
 */
using System.Collections.Generic;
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
	public class V4006CSharpRule : FrequentlyExecutedCodeRuleBase<UnoptimizedMathOperationEvent>, ISingleErrorCodeRule
	{
		public string ErrorCode => "V4006";
		public uint Level => 3;
		public uint CWEId => 0;
		public AnalyzerType AnalyzerType => AnalyzerType.Optimization;
		
		/// <summary>
		/// Inclusive upper bounds of the frequency bands that GetLevel maps to levels 3 and 2.
		/// </summary>
		private Dictionary<string, float> _frequencyThresholds = new () {{"MediumHigh", 2f}, {"LowMedium", 0.5f}};

		protected override void ApplyRule(SemanticModelAdapter model, VisitInfo visitInfo, AnalysisResults results) {
			foreach (UnoptimizedMathOperationEvent rootEvent in RuleIssues) {
				uint level = GetLevel(rootEvent.LocalEventFrequency);
				AppendError(rootEvent, level, results);
			}
		}

		protected override void ApplyRuleInterprocedurally(SemanticModelAdapter model, VisitInfo visitInfo,
			AnalysisResults results) {
			foreach (var nodeEvents in NodesWithInterproceduralEvents) {
				foreach (var possibleEvent in nodeEvents.Events) {
					if (possibleEvent is UnoptimizedMathOperationEvent issue && issue != null) {
						// Example: a global frequency of 0.4 at a call node with frequency 3 gives
						// 1.2, which GetLevel maps to level 2.
						uint level = GetLevel(issue.GlobalEventFrequency * nodeEvents.InterproceduralNodeFrequency);
						AppendError(issue, level, results, nodeEvents.InterproceduralNode);
					}
				}
			}
		}
		
		protected override bool IsAppropriateEvent(IEvent @event, SemanticModelAdapter model) {
			return @event is UnoptimizedMathOperationEvent;
		}

		protected override void VisitBinaryExpressionIfFrequent(SemanticModelAdapter model, VisitInfo visitInfo,
			BinaryExpressionSyntax node, AnalysisResults results) {
			// The event stores the binary expression's parent as its site and its left operand as
			// the value named in the message. AppendIfNecessary decides whether any event is
			// created.
			UnoptimizedMathOperationEvent.AppendIfNecessary(node, model, () => AppendIssue(node.Parent, node.Left, model));
		}
		
		private void AppendIssue(SyntaxNode operationNode, SyntaxNode complexValNode, 
			SemanticModelAdapter model) {
			RuleIssues.Add(new UnoptimizedMathOperationEvent(operationNode, complexValNode, EstimateFrequency(operationNode, model)));
		}
		
		private uint GetLevel(float frequency)
		{
			// Frequencies up to 0.5 give level 3, those above 0.5 up to 2 give level 2, and
			// anything above 2 gives level 1. Because the comparisons are inclusive, exactly 2
			// gives level 2.
			if (_frequencyThresholds["LowMedium"] >= frequency) {
				return 3;
			}
			else if (_frequencyThresholds["MediumHigh"] >= frequency) {
				return 2;
			}
			else {
				return 1;
			}
		}
		
		private void AppendError(UnoptimizedMathOperationEvent @event, uint level, AnalysisResults results, SyntaxNode interproceduralNode = null)
		{
			List<SyntaxNode> sites = new List<SyntaxNode> {@event.Site};
			if (interproceduralNode != null) {
				// The interprocedural call node goes first in the site list, ahead of the
				// operation itself.
				sites.Insert(0, interproceduralNode);
			}

			var messageVerbose = string.Format(AnalyzerResources.V4006MessageVerbose, @event.ComplexValNode.GetNormalizedText());
			
			results.AppendError(this, sites, AnalyzerResources.V4006Message, messageVerbose, level, verboseMessageTemplate: AnalyzerResources.V4006MessageVerbose);
		}
	}
}
