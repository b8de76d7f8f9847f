using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect try statements, adding findings to results.
	/// </summary>
	public interface IVisitTryStatementRule : IRule {
		void VisitTryStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				TryStatementSyntax node,
				AnalysisResults results);
	}
}
