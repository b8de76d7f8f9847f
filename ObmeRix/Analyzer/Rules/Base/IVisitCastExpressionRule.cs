/*
 * Rule hook for CastExpressionSyntax, a parenthesized type applied to an operand like (int)x, with
 * model, visit info and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitCastExpressionRule : IRule {
		void VisitCastExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				CastExpressionSyntax node,
				AnalysisResults results);
	}
}
