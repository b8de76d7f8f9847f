using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect LINQ query expressions, adding findings to results.
	/// </summary>
	public interface IVisitQueryExpressionRule : IRule {
		void VisitQueryExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				QueryExpressionSyntax node,
				AnalysisResults results);
	}
}
