using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Covers `goto label;` as well as `goto case` and `goto default` inside a switch.
	/// </summary>
	public interface IVisitGotoStatementRule : IRule {
		void VisitGotoStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				GotoStatementSyntax node,
				AnalysisResults results);
	}
}
