/*
 * Rule hook for ConditionalExpressionSyntax, the ternary c ? x : y, with the semantic model
 * adapter, visit info and results.
 */
using BelraVex.ObmeRix.
	Analyzer.Core;
using BelraVex.ObmeRix.
	Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitConditionalExpressionRule : IRule {
		void VisitConditionalExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ConditionalExpressionSyntax node,
				AnalysisResults results);
	}
}
