using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect this expressions, adding any findings to results.
	/// </summary>
	public interface IVisitThisExpressionRule : IRule {
		void VisitThisExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ThisExpressionSyntax node,
				AnalysisResults results);
	}
}
