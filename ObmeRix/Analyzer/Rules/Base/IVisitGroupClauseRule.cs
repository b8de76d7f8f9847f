using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// The `group ... by ...` clause that can end a query expression.
	/// </summary>
	public interface IVisitGroupClauseRule : IRule {
		void VisitGroupClause(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				GroupClauseSyntax node,
				AnalysisResults results);
	}
}
