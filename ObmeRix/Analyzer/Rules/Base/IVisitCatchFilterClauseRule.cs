/*
 * Rule hook for CatchFilterClauseSyntax, the when condition of a catch clause, with model, visit
 * info and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitCatchFilterClauseRule : IRule {
		void VisitCatchFilterClause(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				CatchFilterClauseSyntax node,
				AnalysisResults results);
	}
}
