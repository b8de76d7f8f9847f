using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Implemented by rules that inspect the `new()` constraint inside a generic `where` clause.
	/// </summary>
	public interface IVisitConstructorConstraintRule : IRule {
		void VisitConstructorConstraint(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ConstructorConstraintSyntax node,
				AnalysisResults results);
	}
}
