/*
 * Rule contract for collection expressions: an implementer is handed the semantic model adapter,
 * visit context, the node and the shared results.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Analyzer.Rules.Base
{
	public interface IVisitCollectionExpressionRule : IRule
	{
		void VisitCollectionExpression(SemanticModelAdapter model, VisitInfo visitInfo, CollectionExpressionSyntax node, AnalysisResults results);
	}
}
