using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Plain indexing such as `a[i]`; the null-conditional `a?[i]` uses an element binding
	/// expression.
	/// </summary>
	public interface IVisitElementAccessExpressionRule : IRule {
		void VisitElementAccessExpression(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ElementAccessExpressionSyntax node,
				AnalysisResults results);
	}
}
