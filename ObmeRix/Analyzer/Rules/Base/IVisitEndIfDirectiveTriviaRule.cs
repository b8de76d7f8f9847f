using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// An `#endif` directive closing a conditional compilation block, held as structured trivia.
	/// </summary>
	public interface IVisitEndIfDirectiveTriviaRule : IRule {
		void VisitEndIfDirectiveTrivia(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				EndIfDirectiveTriviaSyntax node,
				AnalysisResults results);
	}
}
