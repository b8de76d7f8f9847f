/*
 * Rule hook for ArrowExpressionClauseSyntax, the => body of an expression-bodied member, with
 * model, visit info and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitArrowExpressionClauseRule : IRule {
		void VisitArrowExpressionClause(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ArrowExpressionClauseSyntax node,
				AnalysisResults results);
	}
}
