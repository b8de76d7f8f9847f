using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// An `#endregion` directive closing a `#region` block, held as structured trivia.
	/// </summary>
	public interface IVisitEndRegionDirectiveTriviaRule : IRule {
		void VisitEndRegionDirectiveTrivia(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				EndRegionDirectiveTriviaSyntax node,
				AnalysisResults results);
	}
}
