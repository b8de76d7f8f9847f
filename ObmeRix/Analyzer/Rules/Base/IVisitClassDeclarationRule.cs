/*
 * Rule hook for ClassDeclarationSyntax, a whole class declaration, with the semantic model
 * adapter, visit info and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitClassDeclarationRule : IRule {
		void VisitClassDeclaration(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ClassDeclarationSyntax node,
				AnalysisResults results);
	}
}
