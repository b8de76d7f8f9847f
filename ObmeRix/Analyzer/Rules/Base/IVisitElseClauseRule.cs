using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// The `else` of an if statement; `else if` is an else clause holding another if.
	/// </summary>
	public interface IVisitElseClauseRule : IRule {
		void VisitElseClause(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ElseClauseSyntax node,
				AnalysisResults results);
	}
}
