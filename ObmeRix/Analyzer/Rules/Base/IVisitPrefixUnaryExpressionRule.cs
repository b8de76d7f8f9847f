using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect prefix unary expressions, adding findings to results.
	/// </summary>
	public interface IVisitPrefixUnaryExpressionRule : IRule {
		void VisitPrefixUnaryExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				PrefixUnaryExpressionSyntax node,
				AnalysisResults results);
	}
}
