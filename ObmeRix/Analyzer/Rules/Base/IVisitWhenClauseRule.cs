using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect when clauses, adding findings to results.
	/// </summary>
	public interface IVisitWhenClauseRule : IRule {
		void VisitWhenClause(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				WhenClauseSyntax node,
				AnalysisResults results);
	}
}
