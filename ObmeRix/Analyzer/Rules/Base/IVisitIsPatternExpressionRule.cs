/*
 * Rule contract for `is` pattern expressions, receiving the semantic model adapter, visit context,
 * node and the analysis results to add to.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Analyzer.Rules.Base
{
	public interface IVisitIsPatternExpressionRule : IRule
	{
		void VisitIsPatternExpression(SemanticModelAdapter model, VisitInfo visitInfo, IsPatternExpressionSyntax node, AnalysisResults results);
	}
}
