/*
 * Rule hook for each AccessorDeclarationSyntax, a single get, set, init, add or remove accessor,
 * with model, visit info and results.
 */
using BelraVex.ObmeRix.
	Analyzer.Core;
using BelraVex.ObmeRix.
	Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitAccessorDeclarationRule : IRule {
		void VisitAccessorDeclaration(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				AccessorDeclarationSyntax node,
				AnalysisResults results);
	}
}
