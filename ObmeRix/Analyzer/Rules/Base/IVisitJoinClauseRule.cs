using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect LINQ join clauses, adding findings to results.
	/// </summary>
	public interface IVisitJoinClauseRule : IRule {
		void VisitJoinClause(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				JoinClauseSyntax node,
				AnalysisResults results);
	}
}
