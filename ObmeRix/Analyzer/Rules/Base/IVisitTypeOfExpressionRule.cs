using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect typeof expressions, adding any findings to results.
	/// </summary>
	public interface IVisitTypeOfExpressionRule : IRule {
		void VisitTypeOfExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				TypeOfExpressionSyntax node,
				AnalysisResults results);
	}
}
