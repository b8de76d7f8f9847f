using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect switch statements, adding any findings to results.
	/// </summary>
	public interface IVisitSwitchStatementRule : IRule {
		void VisitSwitchStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				SwitchStatementSyntax node,
				AnalysisResults results);
	}
}
