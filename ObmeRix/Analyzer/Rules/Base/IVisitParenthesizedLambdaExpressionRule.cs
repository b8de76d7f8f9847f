using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect parenthesized lambda expressions, adding any findings to
	/// results.
	/// </summary>
	public interface IVisitParenthesizedLambdaExpressionRule : IRule {
		void VisitParenthesizedLambdaExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ParenthesizedLambdaExpressionSyntax node,
				AnalysisResults results);
	}
}
