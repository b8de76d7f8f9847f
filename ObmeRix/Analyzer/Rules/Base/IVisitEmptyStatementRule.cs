using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// A lone `;` statement, such as an empty loop body.
	/// </summary>
	public interface IVisitEmptyStatementRule : IRule {
		void VisitEmptyStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				EmptyStatementSyntax node,
				AnalysisResults results);
	}
}
