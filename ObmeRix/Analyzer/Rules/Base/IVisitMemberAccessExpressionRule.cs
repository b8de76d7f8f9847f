using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect member access expressions, adding findings to results.
	/// </summary>
	public interface IVisitMemberAccessExpressionRule : IRule {
		void VisitMemberAccessExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				MemberAccessExpressionSyntax node,
				AnalysisResults results);
	}
}
