using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// The `[i]` part of a null-conditional access `a?[i]`, bound to the receiver before `?`.
	/// </summary>
	public interface IVisitElementBindingExpressionRule : IRule {
		void VisitElementBindingExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ElementBindingExpressionSyntax node,
				AnalysisResults results);
	}
}
