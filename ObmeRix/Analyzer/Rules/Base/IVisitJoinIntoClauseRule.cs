using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect join-into clauses, adding any findings to results.
	/// </summary>
	public interface IVisitJoinIntoClauseRule : IRule {
		void VisitJoinIntoClause(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				JoinIntoClauseSyntax node,
				AnalysisResults results);
	}
}
