using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// An `#elif` directive inside a conditional compilation block, held as structured trivia.
	/// </summary>
	public interface IVisitElifDirectiveTriviaRule : IRule {
		void VisitElifDirectiveTrivia(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ElifDirectiveTriviaSyntax node,
				AnalysisResults results);
	}
}
