using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Only `default(T)` with an explicit type; the bare `default` literal is a different node.
	/// </summary>
	public interface IVisitDefaultExpressionRule : IRule {
		void VisitDefaultExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				DefaultExpressionSyntax node,
				AnalysisResults results);
	}
}
