using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// A brace-enclosed list used for object, collection, array or complex element initializers.
	/// </summary>
	public interface IVisitInitializerExpressionRule : IRule {
		void VisitInitializerExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				InitializerExpressionSyntax node,
				AnalysisResults results);
	}
}
