/*
 * Rule hook for AnonymousObjectMemberDeclaratorSyntax, one member initializer inside new { ... },
 * alongside the semantic model adapter, visit info and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitAnonymousObjectMemberDeclaratorRule : IRule {
		void VisitAnonymousObjectMemberDeclarator(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				AnonymousObjectMemberDeclaratorSyntax node,
				AnalysisResults results);
	}
}
