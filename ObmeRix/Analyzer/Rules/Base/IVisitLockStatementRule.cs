using BelraVex.ObmeRix.
		Analyzer.Core;
using BelraVex.ObmeRix.
		Analyzer.Core.Walkers;

using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace BelraVex.ObmeRix.
		Analyzer.Rules.Base {
	/// <summary>
	/// Rules implement this to inspect lock statements, adding any findings to results.
	/// </summary>
	public interface IVisitLockStatementRule : IRule {
		void VisitLockStatement(
				SemanticModelAdapter model,
				VisitInfo visitInfo,
				LockStatementSyntax node,
				AnalysisResults results);
	}
}
