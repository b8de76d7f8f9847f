/*
 * Rule hook for BracketedArgumentListSyntax, the square-bracketed arguments of an element access
 * or indexer, with model, visit info and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitBracketedArgumentListRule : IRule {
		void VisitBracketedArgumentList(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				BracketedArgumentListSyntax node,
				AnalysisResults results);
	}
}
