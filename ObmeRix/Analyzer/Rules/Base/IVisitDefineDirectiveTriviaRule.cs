using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// A `#define` directive, which Roslyn represents as structured trivia, not as an ordinary
	/// node.
	/// </summary>
	public interface IVisitDefineDirectiveTriviaRule : IRule {
		void VisitDefineDirectiveTrivia(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				DefineDirectiveTriviaSyntax node,
				AnalysisResults results);
	}
}
