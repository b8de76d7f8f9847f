/*
 * Rule hook for BaseListSyntax, the colon-introduced base class and interface list of a type
 * declaration.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitBaseListRule : IRule {
		void VisitBaseList(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				BaseListSyntax node,
				AnalysisResults results);
	}
}
