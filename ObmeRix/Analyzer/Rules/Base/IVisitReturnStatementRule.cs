using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect return statements, adding any findings to results.
	/// </summary>
	public interface IVisitReturnStatementRule : IRule {
		void VisitReturnStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ReturnStatementSyntax node,
				AnalysisResults results);
	}
}
