using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// An expression used as a statement, such as a call or assignment ended by `;`.
	/// </summary>
	public interface IVisitExpressionStatementRule : IRule {
		void VisitExpressionStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ExpressionStatementSyntax node,
				AnalysisResults results);
	}
}
