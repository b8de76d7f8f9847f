/*
 * Rule hook for ArrayCreationExpressionSyntax, an explicit new T[...] expression, with the
 * semantic model adapter, visit info and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitArrayCreationExpressionRule : IRule {
		void VisitArrayCreationExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ArrayCreationExpressionSyntax node,
				AnalysisResults results);
	}
}
