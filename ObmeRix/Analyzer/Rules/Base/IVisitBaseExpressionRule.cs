/*
 * Rule hook for BaseExpressionSyntax, the base keyword used as an expression, with model, visit
 * info and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitBaseExpressionRule : IRule {
		void VisitBaseExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				BaseExpressionSyntax node,
				AnalysisResults results);
	}
}
