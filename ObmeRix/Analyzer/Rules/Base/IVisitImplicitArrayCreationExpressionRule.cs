using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// An array creation without an element type, such as `new[] { 1, 2 }`.
	/// </summary>
	public interface IVisitImplicitArrayCreationExpressionRule : IRule {
		void VisitImplicitArrayCreationExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ImplicitArrayCreationExpressionSyntax node,
				AnalysisResults results);
	}
}
