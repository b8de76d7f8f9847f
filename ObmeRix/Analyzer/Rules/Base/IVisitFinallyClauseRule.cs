using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// The `finally` block of a try statement, which runs whether or not an exception occurs.
	/// </summary>
	public interface IVisitFinallyClauseRule : IRule {
		void VisitFinallyClause(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				FinallyClauseSyntax node,
				AnalysisResults results);
	}
}
