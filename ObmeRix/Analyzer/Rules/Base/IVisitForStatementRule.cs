using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// A classic `for` loop with initializer, condition and incrementor parts.
	/// </summary>
	public interface IVisitForStatementRule : IRule {
		void VisitForStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ForStatementSyntax node,
				AnalysisResults results);
	}
}
