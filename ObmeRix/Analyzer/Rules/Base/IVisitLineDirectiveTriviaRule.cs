using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect #line directives, adding any findings to results.
	/// </summary>
	public interface IVisitLineDirectiveTriviaRule : IRule {
		void VisitLineDirectiveTrivia(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				LineDirectiveTriviaSyntax node,
				AnalysisResults results);
	}
}
