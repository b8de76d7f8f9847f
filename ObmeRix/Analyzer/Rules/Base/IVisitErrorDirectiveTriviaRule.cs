using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// An `#error` directive, which makes compilation fail when its branch is active.
	/// </summary>
	public interface IVisitErrorDirectiveTriviaRule : IRule {
		void VisitErrorDirectiveTrivia(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ErrorDirectiveTriviaSyntax node,
				AnalysisResults results);
	}
}
