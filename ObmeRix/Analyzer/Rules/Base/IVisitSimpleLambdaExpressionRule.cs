using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect simple lambda expressions, adding findings to results.
	/// </summary>
	public interface IVisitSimpleLambdaExpressionRule : IRule {
		void VisitSimpleLambdaExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				SimpleLambdaExpressionSyntax node,
				AnalysisResults results);
	}
}
