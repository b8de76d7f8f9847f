/*
 * Rule hook for ConditionalAccessExpressionSyntax, null-conditional access like a?.b or a?[i],
 * with model, visit info and results.
 */
using BelraVex.ObmeRix.
	Analyzer.Core;
using BelraVex.ObmeRix.
	Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitConditionalAccessExpressionRule : IRule {
		void VisitConditionalAccessExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ConditionalAccessExpressionSyntax node,
				AnalysisResults results);
	}
}
