/*
 * Rule hook for ArrayRankSpecifierSyntax, one bracket pair with its size expressions, such as [3]
 * or [,].
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitArrayRankSpecifierRule : IRule {
		void VisitArrayRankSpecifier(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ArrayRankSpecifierSyntax node,
				AnalysisResults results);
	}
}
