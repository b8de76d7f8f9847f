using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect object creation expressions, adding findings to results.
	/// </summary>
	public interface IVisitObjectCreationExpressionRule : IRule {
		void VisitObjectCreationExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ObjectCreationExpressionSyntax node,
				AnalysisResults results);
	}
}
