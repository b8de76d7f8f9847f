/*
 * Rule hook for BreakStatementSyntax, a break that leaves a loop or switch section, with model,
 * visit info and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitBreakStatementRule : IRule {
		void VisitBreakStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				BreakStatementSyntax node,
				AnalysisResults results);
	}
}
