using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// The `= value` part of an initializer on variables, default parameter values, enum members or
	/// properties.
	/// </summary>
	public interface IVisitEqualsValueClauseRule : IRule {
		void VisitEqualsValueClause(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				EqualsValueClauseSyntax node,
				AnalysisResults results);
	}
}
