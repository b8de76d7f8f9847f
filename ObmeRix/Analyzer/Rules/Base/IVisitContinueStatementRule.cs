using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Implemented by rules that inspect `continue;` statements inside loops.
	/// </summary>
	public interface IVisitContinueStatementRule : IRule {
		void VisitContinueStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				ContinueStatementSyntax node,
				AnalysisResults results);
	}
}
