/*
 * Rule hook for CatchDeclarationSyntax, the parenthesized exception type and optional variable of
 * a catch clause, with model and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitCatchDeclarationRule : IRule {
		void VisitCatchDeclaration(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				CatchDeclarationSyntax node,
				AnalysisResults results);
	}
}
