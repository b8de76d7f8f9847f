/*
 * Rule hook for CatchClauseSyntax, one catch with its optional declaration, filter and block, plus
 * model and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitCatchClauseRule : IRule {
		void VisitCatchClause(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				CatchClauseSyntax node,
				AnalysisResults results);
	}
}
