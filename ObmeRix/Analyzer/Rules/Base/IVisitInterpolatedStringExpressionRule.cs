using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// A whole `$"..."` string; its text and holes are separate child nodes.
	/// </summary>
	public interface IVisitInterpolatedStringExpressionRule : IRule {
		void VisitInterpolatedStringExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				InterpolatedStringExpressionSyntax node,
				AnalysisResults results);
	}
}
