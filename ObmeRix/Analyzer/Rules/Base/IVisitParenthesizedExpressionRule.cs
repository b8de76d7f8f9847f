using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect parenthesized expressions, adding any findings to results.
	/// </summary>
	public interface IVisitParenthesizedExpressionRule : IRule {
		void VisitParenthesizedExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ParenthesizedExpressionSyntax node,
				AnalysisResults results);
	}
}
