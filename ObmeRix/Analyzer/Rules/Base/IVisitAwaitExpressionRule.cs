/*
 * Rule hook for AwaitExpressionSyntax, an await applied to an operand, with the semantic model
 * adapter, visit info and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitAwaitExpressionRule : IRule {
		void VisitAwaitExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				AwaitExpressionSyntax node,
				AnalysisResults results);
	}
}
