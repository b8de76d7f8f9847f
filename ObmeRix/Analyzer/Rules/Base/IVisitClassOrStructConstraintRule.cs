/*
 * Rule hook for ClassOrStructConstraintSyntax, a class or struct constraint in a where clause,
 * with model, visit info and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitClassOrStructConstraintRule : IRule {
		void VisitClassOrStructConstraint(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ClassOrStructConstraintSyntax node,
				AnalysisResults results);
	}
}
