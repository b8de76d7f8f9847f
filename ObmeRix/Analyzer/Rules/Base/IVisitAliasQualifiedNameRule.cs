/*
 * Rule hook for AliasQualifiedNameSyntax nodes such as global::System, receiving the model, visit
 * info and results too.
 */
using BelraVex.ObmeRix.
	Analyzer.Core;
using BelraVex.ObmeRix.
	Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitAliasQualifiedNameRule : IRule {
		void VisitAliasQualifiedName(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				AliasQualifiedNameSyntax node,
				AnalysisResults results);
	}
}
