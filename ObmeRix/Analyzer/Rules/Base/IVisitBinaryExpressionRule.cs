/*
 * Rule hook for BinaryExpressionSyntax, two operands joined by an operator such as +, == or &&,
 * with model and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitBinaryExpressionRule : IRule {
		void VisitBinaryExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				BinaryExpressionSyntax node,
				AnalysisResults results);
	}
}
