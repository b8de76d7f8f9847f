/*
 * Rule hook for AnonymousObjectCreationExpressionSyntax, a new { ... } anonymous type instance,
 * with the semantic model adapter, visit info and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitAnonymousObjectCreationExpressionRule :
			IRule {
		void VisitAnonymousObjectCreationExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				AnonymousObjectCreationExpressionSyntax node,
				AnalysisResults results);
	}
}
