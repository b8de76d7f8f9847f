using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect labeled statements, adding any findings to results.
	/// </summary>
	public interface IVisitLabeledStatementRule : IRule {
		void VisitLabeledStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				LabeledStatementSyntax node,
				AnalysisResults results);
	}
}
