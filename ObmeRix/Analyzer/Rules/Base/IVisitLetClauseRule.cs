using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect LINQ let clauses, adding findings to results.
	/// </summary>
	public interface IVisitLetClauseRule : IRule {
		void VisitLetClause(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				LetClauseSyntax node,
				AnalysisResults results);
	}
}
