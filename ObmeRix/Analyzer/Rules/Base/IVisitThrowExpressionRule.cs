using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect throw expressions, adding any findings to results.
	/// </summary>
	public interface IVisitThrowExpressionRule : IRule {
		void VisitThrowExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ThrowExpressionSyntax node,
				AnalysisResults results);
	}
}
