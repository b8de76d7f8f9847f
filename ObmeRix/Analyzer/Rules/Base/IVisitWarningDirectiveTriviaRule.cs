using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect #warning directives, adding any findings to results.
	/// </summary>
	public interface IVisitWarningDirectiveTriviaRule : IRule {
		void VisitWarningDirectiveTrivia(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				WarningDirectiveTriviaSyntax node,
				AnalysisResults results);
	}
}
