using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect LINQ where clauses, adding findings to results.
	/// </summary>
	public interface IVisitWhereClauseRule : IRule {
		void VisitWhereClause(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				WhereClauseSyntax node,
				AnalysisResults results);
	}
}
