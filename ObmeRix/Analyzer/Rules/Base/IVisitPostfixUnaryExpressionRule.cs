using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect postfix unary expressions, adding findings to results.
	/// </summary>
	public interface IVisitPostfixUnaryExpressionRule : IRule {
		void VisitPostfixUnaryExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				PostfixUnaryExpressionSyntax node,
				AnalysisResults results);
	}
}
