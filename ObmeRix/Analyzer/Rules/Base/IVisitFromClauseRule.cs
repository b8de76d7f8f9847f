using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Each `from` clause of a query expression, the first and any later ones.
	/// </summary>
	public interface IVisitFromClauseRule : IRule {
		void VisitFromClause(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				FromClauseSyntax node,
				AnalysisResults results);
	}
}
