using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect local function statements, adding findings to results.
	/// </summary>
	public interface IVisitLocalFunctionStatementRule : IRule {
		void VisitLocalFunctionStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				LocalFunctionStatementSyntax node,
				AnalysisResults results);
	}
}
