using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect type parameter constraint clauses, adding any findings to
	/// results.
	/// </summary>
	public interface IVisitTypeParameterConstraintClauseRule : IRule {
		void VisitTypeParameterConstraintClause(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				TypeParameterConstraintClauseSyntax node,
				AnalysisResults results);
	}
}
