/*
 * Rule hook for CheckedExpressionSyntax, checked(...) or unchecked(...) around an expression, with
 * model, visit info and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitCheckedExpressionRule : IRule {
		void VisitCheckedExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				CheckedExpressionSyntax node,
				AnalysisResults results);
	}
}
