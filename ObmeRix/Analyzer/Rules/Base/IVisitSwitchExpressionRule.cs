using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect switch expressions, adding any findings to results.
	/// </summary>
	public interface IVisitSwitchExpressionRule : IRule {
		void VisitSwitchExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				SwitchExpressionSyntax node,
				AnalysisResults results);
	}
}
