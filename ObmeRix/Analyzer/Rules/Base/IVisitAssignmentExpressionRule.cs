/*
 * Rule hook for AssignmentExpressionSyntax, covering simple and compound assignments such as = and
 * +=, with model, visit info and results.
 */
using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	public interface IVisitAssignmentExpressionRule : IRule {
		void VisitAssignmentExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				AssignmentExpressionSyntax node,
				AnalysisResults results);
	}
}
