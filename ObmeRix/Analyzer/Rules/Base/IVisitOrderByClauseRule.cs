using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect LINQ orderby clauses, adding findings to results.
	/// </summary>
	public interface IVisitOrderByClauseRule : IRule {
		void VisitOrderByClause(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				OrderByClauseSyntax node,
				AnalysisResults results);
	}
}
