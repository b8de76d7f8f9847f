using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect #undef directives, adding any findings to results.
	/// </summary>
	public interface IVisitUndefDirectiveTriviaRule : IRule {
		void VisitUndefDirectiveTrivia(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				UndefDirectiveTriviaSyntax node,
				AnalysisResults results);
	}
}
