/*
 * Rule contract for target-typed `new(...)` expressions; the walker context, semantic model
 * adapter and results object arrive alongside each visited node.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;

namespace BelraVex.ObmeRix.Analyzer.Rules.Base
{
	public interface IVisitImplicitObjectCreationExpressionRule : IRule
	{
		void VisitImplicitObjectCreationExpression(SemanticModelAdapter model, VisitInfo visitInfo, ImplicitObjectCreationExpressionSyntax node, AnalysisResults results);
	}
}
