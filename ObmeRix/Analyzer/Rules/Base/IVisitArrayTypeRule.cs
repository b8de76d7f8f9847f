/*
 * Rule hook for ArrayTypeSyntax, an element type followed by one or more rank specifiers, like
 * int[][].
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitArrayTypeRule : IRule {
		void VisitArrayType(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ArrayTypeSyntax node,
				AnalysisResults results);
	}
}
