/*
 * Rule hook for CheckedStatementSyntax, a checked or unchecked block statement, with the semantic
 * model adapter, visit info and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitCheckedStatementRule : IRule {
		void VisitCheckedStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				CheckedStatementSyntax node,
				AnalysisResults results);
	}
}
