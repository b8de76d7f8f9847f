/*
 * Rule hook for ArgumentListSyntax, the parenthesized arguments of a call or object creation, with
 * model, visit info and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitArgumentListRule : IRule {
		void VisitArgumentList(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ArgumentListSyntax node,
				AnalysisResults results);
	}
}
