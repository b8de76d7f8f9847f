using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// An `#else` directive of a conditional compilation block, held as structured trivia.
	/// </summary>
	public interface IVisitElseDirectiveTriviaRule : IRule {
		void VisitElseDirectiveTrivia(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ElseDirectiveTriviaSyntax node,
				AnalysisResults results);
	}
}
