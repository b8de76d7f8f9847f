/*
 * Rule hook for AnonymousMethodExpressionSyntax, the delegate-keyword anonymous method form rather
 * than lambdas, with model, visit info and results.
 */
using BelraVex.ObmeRix.
	Analyzer.Core;
using BelraVex.ObmeRix.
	Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitAnonymousMethodExpressionRule : IRule {
		void VisitAnonymousMethodExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				AnonymousMethodExpressionSyntax node,
				AnalysisResults results);
	}
}
