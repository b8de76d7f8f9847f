using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// One `{...}` hole of an interpolated string, with optional alignment and format clauses.
	/// </summary>
	public interface IVisitInterpolationRule : IRule {
		void VisitInterpolation(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				InterpolationSyntax node,
				AnalysisResults results);
	}
}
