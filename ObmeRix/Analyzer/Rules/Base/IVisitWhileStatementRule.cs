using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect while statements, adding any findings to results.
	/// </summary>
	public interface IVisitWhileStatementRule : IRule {
		void VisitWhileStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				WhileStatementSyntax node,
				AnalysisResults results);
	}
}
