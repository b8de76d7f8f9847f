using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// The literal text between interpolation holes of an interpolated string.
	/// </summary>
	public interface IVisitInterpolatedStringTextRule : IRule {
		void VisitInterpolatedStringText(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				InterpolatedStringTextSyntax node,
				AnalysisResults results);
	}
}
