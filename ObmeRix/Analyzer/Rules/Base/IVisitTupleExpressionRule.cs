/*
 * Rule contract for tuple literals such as `(a, b)`, receiving the semantic model adapter, visit
 * context, node and analysis results.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Analyzer.Rules.Base
{
	public interface IVisitTupleExpressionRule : IRule
	{
		void VisitTupleExpression(SemanticModelAdapter model, VisitInfo visitInfo, TupleExpressionSyntax node, AnalysisResults results);
	}
}
