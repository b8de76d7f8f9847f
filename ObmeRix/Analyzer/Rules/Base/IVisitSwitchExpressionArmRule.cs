using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect switch expression arms, adding findings to results.
	/// </summary>
	public interface IVisitSwitchExpressionArmRule : IRule {
		void VisitSwitchExpressionArm(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				SwitchExpressionArmSyntax node,
				AnalysisResults results);
	}
}
