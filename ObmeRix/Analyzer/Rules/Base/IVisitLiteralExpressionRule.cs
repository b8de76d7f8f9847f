using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect literal expressions, adding any findings to results.
	/// </summary>
	public interface IVisitLiteralExpressionRule : IRule {
		void VisitLiteralExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				LiteralExpressionSyntax node,
				AnalysisResults results);
	}
}
