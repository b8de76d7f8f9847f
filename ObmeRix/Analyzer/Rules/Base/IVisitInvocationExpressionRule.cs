using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect invocation expressions, adding any findings to results.
	/// </summary>
	public interface IVisitInvocationExpressionRule : IRule {
		void VisitInvocationExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				InvocationExpressionSyntax node,
				AnalysisResults results);
	}
}
