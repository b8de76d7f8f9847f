using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// An `#if` directive opening a conditional compilation block, held as structured trivia.
	/// </summary>
	public interface IVisitIfDirectiveTriviaRule : IRule {
		void VisitIfDirectiveTrivia(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				IfDirectiveTriviaSyntax node,
				AnalysisResults results);
	}
}
