/*
 * Rule hook for BadDirectiveTriviaSyntax, a preprocessor directive the parser did not recognize,
 * with model, visit info and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitBadDirectiveTriviaRule : IRule {
		void VisitBadDirectiveTrivia(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				BadDirectiveTriviaSyntax node,
				AnalysisResults results);
	}
}
