using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect type constraints, adding any findings to results.
	/// </summary>
	public interface IVisitTypeConstraintRule : IRule {
		void VisitTypeConstraint(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				TypeConstraintSyntax node,
				AnalysisResults results);
	}
}
