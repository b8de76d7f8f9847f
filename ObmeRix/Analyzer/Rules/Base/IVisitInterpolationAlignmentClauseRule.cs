using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// The alignment part of a hole, the `,10` in `{x,10}`; negative values left-align.
	/// </summary>
	public interface IVisitInterpolationAlignmentClauseRule : IRule {
		void VisitInterpolationAlignmentClause(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				InterpolationAlignmentClauseSyntax node,
				AnalysisResults results);
	}
}
