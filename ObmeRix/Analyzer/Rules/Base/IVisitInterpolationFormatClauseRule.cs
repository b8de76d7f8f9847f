using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// The format part of a hole, the `:N2` in `{x:N2}`.
	/// </summary>
	public interface IVisitInterpolationFormatClauseRule : IRule {
		void VisitInterpolationFormatClause(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				InterpolationFormatClauseSyntax node,
				AnalysisResults results);
	}
}
